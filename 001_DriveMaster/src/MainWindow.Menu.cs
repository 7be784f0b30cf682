/*
 * Handles clicks routed to MenuClick from menu items, buttons and tree-view items of the main
 * window. The clicked control's Name becomes a key, Global.gOperLock.Check decides with the
 * current port, axis and window list whether the action may run, and a switch on the key carries
 * it out. Most branches follow one pattern: reuse the stored tool window while it is still loaded,
 * or build a new one titled with the drive's remark text and 1-based axis number. The window is
 * then restored from minimized, passed to AddToWindowInfo and SetControlAuthority, and shown.
 * Other branches await commands on the current drive CDX, such as EEPROM initialisation, fault
 * reset, quick stop, software reset and connection, and report failures in message boxes. Tool
 * windows are kept either in the win holder or on CDX itself, while dicSvr and listTrac track
 * per-axis servo windows and opened trace windows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Threading.Tasks;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;

using System.Management;
using Newtonsoft.Json;

using System.Windows.Threading;
using DriveMaster.Src.FailureTrace;
using MotorDatabaseLib;
using static CommunicationProtocol;
using System.Dynamic;

using System.Windows.Media.Animation;
using DriveMaster.Src.EtherCATMonitor;

namespace DriveMaster
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Being async void, the handler hands control back to the WPF dispatcher at each await, so
        /// the UI keeps running while drive commands are pending. The same handler can therefore be
        /// entered again by another click before an earlier call has finished. Branches that test a
        /// stored window, await, and then use it again have to allow for that.
        /// </summary>
        private async void MenuClick(object sender, RoutedEventArgs e)
        {
            // Holds the operation-lock result first, then is reused as the success flag of
            // whichever drive command or dialog a branch runs. Any value other than true,
            // including null, counts as not allowed or not successful.
            Nullable<bool> gOpLock = false;
            string winKey = string.Empty;
            string tips = string.Empty;
            string StrSender = string.Empty;

            // The runtime type's full name is compared with exact strings, so a control derived
            // from MenuItem, Button or TreeViewItem yields a different name and falls to the
            // default case, which leaves without doing anything.
            StrSender = sender.GetType().ToString();

            switch (StrSender)
            {
                case "System.Windows.Controls.MenuItem":
                    if (sender is MenuItem)
                    {
                        // The key is the control's x:Name. A control without a name gives an empty
                        // string, which then goes through the lock check and matches no case
                        // below.
                        winKey = (sender as MenuItem).Name.ToString();
                    }
                    break;
                case "System.Windows.Controls.Button":
                    if (sender is Button)
                    {
                        winKey = (sender as Button).Name.ToString();
                    }
                    break;
                case "System.Windows.Controls.TreeViewItem":
                    // For tree items the key comes from the TreeViewItem that VisualUpwardSearch
                    // returns for e.OriginalSource, not from sender. If that search yields null,
                    // winKey stays empty.
                    TreeViewItem curTreeView = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
                    if (curTreeView != null) { winKey = curTreeView.Name; }
                    break;
                // Senders of any other type end the handler here, before the lock check and before
                // any window is touched.
                default: return;
            }

            // CheckWindowInfo runs before the lock reads lsWinInfo, so whatever it does to the
            // window records is already in place when Check sees them.
            CheckWindowInfo();
            // Check receives the key, the current port and axis, and the window list, and fills
            // tips by reference. Only a result of exactly true lets the click continue; otherwise
            // tips is shown as a warning and nothing else happens.
            gOpLock = Global.gOperLock.Check(winKey, CDX.PortNumber, CDX.Axis, lsWinInfo, ref tips);
            if (gOpLock != true)
            {
                MessageBox.Show(tips, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            // Several keys share one branch so that the menu entry, the toolbar button and the
            // tree item of one feature do the same thing. A key not listed here passes the lock
            // check and then does nothing.
            switch (winKey)
            {
                #region 系统菜单
                #region 退出
                //退出
                case "mnuExit":
                    // Closing the main window ends the handler here; nothing after the switch
                    // depends on it.
                    this.Close();
                    break;
                #endregion

                #region 系统设置
                //系统设置
                case "mnuSysSetup":
                    // A closed WPF window cannot be shown again, so a new instance is built
                    // whenever the stored reference is null or no longer loaded. Otherwise the
                    // existing window is reused as is, keeping its title from when it was made.
                    if ((Global.Main.win.wSetup == null) || !(Global.Main.win.wSetup.IsLoaded))
                    {
                        win.wSetup = new WinSetup(this);
                        if (CDX.isDriveProOnLine)
                        {
                            // Title layout used by most branches: the formatted resource text with
                            // the remark value, then " [", the axis label and CDX.Axis + 1. For
                            // example, with Axis 0 the suffix ends in "1]", because axes are
                            // stored zero-based and shown one-based.
                            win.wSetup.Title = String.Format(Properties.Resources.系统设置_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            // When the drive is not online, the axis number in the title is
                            // replaced by "???", while the remark value is still read from CDX.
                            win.wSetup.Title = String.Format(Properties.Resources.系统设置_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    // A minimized window would not come forward by being shown again, so it is
                    // first put back to Normal before being registered and displayed.
                    if (win.wSetup.WindowState == WindowState.Minimized) win.wSetup.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wSetup, true, CDX.PortNumber, CDX.Axis);
                    // ShowDialog blocks this handler until the setup window closes.
                    // AppConfigure(true) is called only when the dialog returns true; false or
                    // null leave the configuration untouched.
                    if (win.wSetup.ShowDialog() == true) AppConfigure(true);

                    break;
                #endregion

                #endregion

                #region 运行
                #region 伺服参数

                //btnServoParam|mnuSvrParam|tviServoParam
                case "btnServoParam":
                case "mnuSvrParam":
                case "tviServoParam":
                    // dicSvr maps an axis number to its servo parameter window, so each axis gets
                    // at most one such window from this branch. The empty-dictionary case below
                    // does the same creation steps as the missing-key case.
                    if (dicSvr.Count > 0)
                    {
                        // The Where/Count test is true exactly when CDX.Axis is already a key. In
                        // that case the existing window for this axis is only focused, and no new
                        // window is created.
                        if (dicSvr.Where(x => x.Key == CDX.Axis).ToList().Count > 0)
                        {
                            dicSvr.Where(x => x.Key == CDX.Axis).FirstOrDefault().Value.Focus();
                        }
                        else
                        {
                            // A new WinServoParam is built for this axis and also stored in
                            // win.wServo. That field therefore refers to the most recently opened
                            // axis, while dicSvr keeps every axis's window.
                            win.wServo = new WinServoParam(this, CDX, true);
                            if (win.wServo.WindowState == WindowState.Minimized) win.wServo.WindowState = WindowState.Normal;
                            // The servo initialisation window is created alongside when none is
                            // loaded, but it is not shown here.
                            if ((Global.Main.win.wServoInit == null) || !(Global.Main.win.wServoInit.IsLoaded))
                            {
                                win.wServoInit = new WinServoInit(this, false);
                            }
                            AddToWindowInfo(win.wServo, true, CDX.PortNumber, CDX.Axis);
                            Global.gUser.SetControlAuthority(win.wServo, CDX, (int)gLogin.User.UserType);
                            Global.Main.win.wServo.Focus();
                            win.wServo.Show();
                            // Add throws on a duplicate key, but this line is reached only after
                            // the test above found no entry for the axis, or when the dictionary
                            // was empty.
                            dicSvr.Add(CDX.Axis, Global.Main.win.wServo);
                        }
                    }
                    else
                    {
                        win.wServo = new WinServoParam(this, CDX, true);
                        if (win.wServo.WindowState == WindowState.Minimized) win.wServo.WindowState = WindowState.Normal;
                        if ((Global.Main.win.wServoInit == null) || !(Global.Main.win.wServoInit.IsLoaded))
                        {
                            win.wServoInit = new WinServoInit(this, false);
                        }
                        AddToWindowInfo(win.wServo, true, CDX.PortNumber, CDX.Axis);
                        Global.gUser.SetControlAuthority(win.wServo, CDX, (int)gLogin.User.UserType);
                        Global.Main.win.wServo.Focus();
                        win.wServo.Show();
                        dicSvr.Add(CDX.Axis, Global.Main.win.wServo);
                    }
                    break;
                #endregion

                #region 对象字典
                case "btnObjDict":
                case "tviObjDict":
                case "mnuObjDict":
                    // Object dictionary window for the current drive. It uses the reuse-or-create
                    // pattern, and the user's authority is applied to it before it is shown.
                    if ((Global.Main.win.wObjDic == null) || !(Global.Main.win.wObjDic.IsLoaded))
                    {
                        win.wObjDic = new WinObjDic(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wObjDic.Title = String.Format(Properties.Resources.对象字典_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wObjDic.Title = Properties.Resources.对象字典_0 + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wObjDic.WindowState == WindowState.Minimized) win.wObjDic.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wObjDic, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(win.wObjDic, CDX, (int)gLogin.User.UserType);
                    Global.Main.win.wObjDic.Focus();
                    win.wObjDic.Show();
                    break;
                #endregion

                #region ADC参数设置
                case "mnuAdcParam":

                    // ADC parameter window, opened without a modal block; like the others it is
                    // recreated only after the previous instance is closed.
                    if ((win.wAdc == null) || !(win.wAdc.IsLoaded))
                    {
                        win.wAdc = new WinAdcParam(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wAdc.Title = String.Format(Properties.Resources.ADC参数设置_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wAdc.Title = Properties.Resources.ADC参数设置 + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wAdc.WindowState == WindowState.Minimized) win.wAdc.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wAdc, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wAdc, CDX, (int)gLogin.User.UserType);
                    Global.Main.win.wAdc.Focus();
                    win.wAdc.Show();

                    break;
                #endregion

                #region 产品信息
                case "mnuProductInfo":
                    // The product ID is read from the drive before the info window opens. The
                    // result goes into gOpLock, but the window is created and shown whether or not
                    // the read succeeded.
                    bool _Status = await CDX.IDRead();

                    gOpLock = _Status;
                    if ((Global.Main.win.wInfo == null) || !(Global.Main.win.wInfo.IsLoaded))
                    {
                        win.wInfo = new WinDevInfo(this, CDX, false);
                    }
                    if (win.wInfo.WindowState == WindowState.Minimized) win.wInfo.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wInfo, true, CDX.PortNumber, CDX.Axis);
                    win.wInfo.Focus();
                    win.wInfo.Show();

                    break;
                #endregion

                #region 故障代码与告警代码
                //故障代码
                case "mnuErrorCode":
                    // Fault code lookup window. Unlike the object dictionary, its constructor
                    // takes only the drive, and SetControlAuthority is applied before it is shown.
                    if ((Global.Main.win.wErrCode == null) || !(Global.Main.win.wErrCode.IsLoaded))
                    {
                        win.wErrCode = new WinErrCode(CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wErrCode.Title = String.Format(Properties.Resources.故障代码查询_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wErrCode.Title = String.Format(Properties.Resources.故障代码查询_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wErrCode.WindowState == WindowState.Minimized) win.wErrCode.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wErrCode, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wErrCode, CDX, (int)gLogin.User.UserType);
                    win.wErrCode.Focus();
                    win.wErrCode.Show();
                    break;

                //告警代码
                case "mnuAlarmCode":

                    // Alarm code lookup window, built like the fault code window but shown without
                    // a SetControlAuthority call.
                    if ((Global.Main.win.wAlarmCode == null) || !(Global.Main.win.wAlarmCode.IsLoaded))
                    {
                        win.wAlarmCode = new WinAlarmCode(CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wAlarmCode.Title = String.Format(Properties.Resources.告警代码查询_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wAlarmCode.Title = String.Format(Properties.Resources.告警代码查询_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wAlarmCode.WindowState == WindowState.Minimized) win.wAlarmCode.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wAlarmCode, true, CDX.PortNumber, CDX.Axis);
                    win.wAlarmCode.Focus();
                    win.wAlarmCode.Show();

                    break;
                #endregion

                #region 故障历史
                //故障代码·故障历史
                case "mnuAlarmHis":
                    // Fault history is a tab of the main window rather than a separate window, so
                    // only the tab selection changes.
                    tabMain.SelectedIndex = 1;
                    break;
                #endregion

                #region 通用监视
                //通用监视
                case "mnuMoniter":
                    // The monitor view is refreshed with its own numY value before switching to
                    // tab 0.
                    win.wMon.Ref_Click(win.wMon.numY);
                    tabMain.SelectedIndex = 0;
                    break;
                #endregion

                #region 输入输出监视
                //输入输出监视
                case "mnuIoMon":
                    // The same refresh call is given the literal "1" here, and tab 2 is selected
                    // afterwards.
                    win.wMon.Ref_Click("1");
                    tabMain.SelectedIndex = 2;
                    break;
                #endregion

                #region 控制操作
                #region 控制权选择
                //控制权选择 ctrlRight|mnuCtrlRight|tviCtrlRight
                case "btnCtlRight":
                case "mnuCtrlRight":
                case "tviCtlRight":
                    // Control source selection is shown with ShowDialog, so this handler waits
                    // until that window closes before the click is finished.
                    if ((win.wCtrlSource == null) || !(win.wCtrlSource.IsLoaded))
                    {
                        win.wCtrlSource = new WinCtrlSource(this, CDX, false);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wCtrlSource.Title = String.Format(Properties.Resources.控制权选择_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wCtrlSource.Title = String.Format(Properties.Resources.控制权选择_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wCtrlSource.WindowState == WindowState.Minimized) win.wCtrlSource.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wCtrlSource, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wCtrlSource, CDX, (int)gLogin.User.UserType);
                    win.wCtrlSource.Focus();
                    win.wCtrlSource.ShowDialog();
                    break;
                #endregion

                #region Servo Control
                case "mnuCMD":
                    if ((win.wSeroCtrl == null) || !(win.wSeroCtrl.IsLoaded))
                    {
                        win.wSeroCtrl = new WinServoControl(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            // This title uses a literal English format string rather than a
                            // resource, so it is not translated with the rest of the interface.
                            win.wSeroCtrl.Title = String.Format("Servo Control[{0}]", CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wSeroCtrl.Title = String.Format("Servo Control[{0}]", CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wSeroCtrl.WindowState == WindowState.Minimized) win.wSeroCtrl.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wSeroCtrl, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wSeroCtrl, CDX, (int)gLogin.User.UserType);
                    win.wSeroCtrl.Focus();
                    win.wSeroCtrl.Show();
                    break;
                #endregion

                #region 编码器控制
                case "tviEncoder":
                case "btnEncoder":
                case "mnuEncoder":
                    // Encoder window; reached from the tree item, the toolbar button or the menu,
                    // which all share this branch.
                    if ((win.wEncoder == null) || !(win.wEncoder.IsLoaded))
                    {
                        win.wEncoder = new WinEncoder(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wEncoder.Title = String.Format(Properties.Resources.编码器控制_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wEncoder.Title = String.Format(Properties.Resources.编码器控制_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wEncoder.WindowState == WindowState.Minimized) win.wEncoder.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wEncoder, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wEncoder, CDX, (int)gLogin.User.UserType);
                    win.wEncoder.Focus();
                    win.wEncoder.Show();
                    break;
                #endregion

                #region 电机运行模式
                //电机运行模式，电磁制动
                case "tviMotorMode":
                case "btnMotorMode":
                case "mnuMotorMode":
                    // Motor run mode window, shown modally like the control source window, so the
                    // click completes only when it closes.
                    if ((win.wMotorMode == null) || !(win.wMotorMode.IsLoaded))
                    {
                        win.wMotorMode = new WinMotorMode(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wMotorMode.Title = String.Format(Properties.Resources.电机运行模式_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wMotorMode.Title = String.Format(Properties.Resources.电机运行模式_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wMotorMode.WindowState == WindowState.Minimized) win.wMotorMode.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wMotorMode, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wMotorMode, CDX, (int)gLogin.User.UserType);
                    win.wMotorMode.Focus();
                    win.wMotorMode.ShowDialog();
                    break;
                #endregion

                #region 磁极相位角
                //磁极相位角
                case "tviRotorAngle":
                case "btnRotorAngle":
                case "mnuRotorAngle":
                    try
                    {
                        // The loading indicator is raised while the rotor angle window is
                        // constructed; the finally block clears it on every way out of the try,
                        // including after an exception.
                        IsDisplayLoadingDialog = true;
                        if ((win.wRotor == null) || !(win.wRotor.IsLoaded))
                        {
                            win.wRotor = new WinRotorAngle(this, CDX);
                            if (CDX.isDriveProOnLine)
                            {
                                // WinRotorAngle exposes Title as an element with a Text property,
                                // so the caption is set through Title.Text rather than the
                                // window's Title string.
                                win.wRotor.Title.Text = String.Format(Properties.Resources.磁极相位角_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                            }
                            else
                            {
                                win.wRotor.Title.Text = String.Format(Properties.Resources.磁极相位角_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                            }
                        }
                        if (win.wRotor.WindowState == WindowState.Minimized) win.wRotor.WindowState = WindowState.Normal;

                        AddToWindowInfo(win.wRotor, true, CDX.PortNumber, CDX.Axis);
                        Global.gUser.SetControlAuthority(Global.Main.win.wRotor, CDX, (int)gLogin.User.UserType);
                        win.wRotor.Focus();
                        win.wRotor.Closed += delegate { this.Activate(); };  // 主窗体激活，恢复顺序
                        win.wRotor.Show();
                    }
                    catch (Exception aaa)
                    {
                        IsDisplayLoadingDialog = false;
                    }
                    finally
                    {
                        IsDisplayLoadingDialog = false;

                    }
                    break;
                #endregion

                #region 电机配置向导
                case "mnuWizards":
                case "btnWizards":
                case "tviWizards":
                    // Drives whose database name contains any of the three listed strings get an
                    // information message and the handler returns. For every other drive this
                    // branch ends without further action.
                    if (CDX.dbName.Contains("CDRA") || CDX.dbName.Contains("CDRD") || CDX.dbName.Contains("CCR"))
                    {
                        MessageBox.Show(DriveMaster.Properties.Res.Helper.当前驱动器不支持电机配置向导功能, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    break;
                #endregion

                #region 试运行演示
                case "mnuTryRun":
                case "btnTryRun":
                case "tviTryRun":
                    try
                    {
                        // The loading indicator is switched on, and the 50 ms delay returns
                        // control to the dispatcher so it can process the change before the checks
                        // and drive commands below run.
                        IsDisplayLoadingDialog = true;
                        await Task.Delay(50);
                        string tips1 = "";
                        string tips2 = "";
                        // Only a missing or unloaded trial-run window goes through the checks and
                        // drive write. A window that is still loaded goes to the else branch,
                        // which just makes it visible again.
                        if (CDX.wTryRun == null || !CDX.wTryRun.IsLoaded)   //试运行界面为空或者没加载
                        {
                            if (CDX.isDriveProOnLine)
                            {
                                // When the drive is online but ControlRight is not 1, the first
                                // reason text is set. An offline drive skips this check entirely.
                                if (ControlRight != 1)
                                {
                                    tips1 = Properties.Resources.非DrivePro模式;
                                }
                            }

                            // The motor state is consulted only when the monitored IO list has
                            // entries. With an empty list, the enabled-motor reason is never set.
                            if (CDX.Data.MonSta.InterIO.IO.Count > 0)
                            {
                                if (CDX.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中) //伺服使能为出力状态
                                {
                                    tips2 = Properties.Resources.伺服使能中;
                                }
                            }

                            // Reasons are joined with commas in front of the final sentence. For
                            // example, with both set the message reads tips1 + "," + tips2 + "," +
                            // the cannot-run text; with only the second set it is tips2 + "," +
                            // the cannot-run text.
                            if (tips1.Length + tips2.Length > 0)
                            {
                                if (tips1.Length > 0)
                                {
                                    tips1 += ",";
                                }
                                if (tips2.Length > 0)
                                {
                                    tips2 += ",";
                                }

                                MessageBox.Show(tips1 + tips2 + Properties.Resources.不能进行试运行操作, Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                            else
                            {
                                if (CDX.isDriveProOnLine)
                                {
                                    // Before the trial-run window opens for an online drive, a
                                    // trial-run write with the arguments 0, 1 and 6 is sent and
                                    // awaited. The window opens only if that write reports
                                    // success.
                                    var ret = await CDX.TrialRun(TRIAL_RUN_RW.WRITE, 0, 1, 6);

                                    // The log line reads the first TryRun entry with ElementAt(0),
                                    // which requires CDX.Data.TryRun to hold at least one element.
                                    // ret may be null, so its status is logged with the
                                    // null-conditional operator.
                                    Logger.Info($"TrialRun: 0. {CDX.Data.TryRun.ElementAt(0).Name[0]}, Value:6, Sta:{ret?.bResult}");

                                    // A null result counts as failure through "?? false", which
                                    // leads to the failure message below.
                                    if (ret?.bResult ?? false)
                                    {
                                        // After an await in a UI event handler, the continuation
                                        // normally resumes on the dispatcher thread, so this
                                        // branch is the usual path. The else branch marshals the
                                        // same work onto the dispatcher with Invoke when the code
                                        // is running on another thread.
                                        if (Thread.CurrentThread == System.Windows.Application.Current.Dispatcher.Thread)
                                        {
                                            try
                                            {
                                                // A hidden trial-run window is made visible again,
                                                // and the handler returns; the finally block still
                                                // clears the loading indicator.
                                                if (CDX.wTryRun?.Visibility == Visibility.Hidden)
                                                {
                                                    CDX.wTryRun.Visibility = Visibility.Visible;
                                                    return;
                                                }
                                                else
                                                {
                                                    CDX.wTryRun = new WinTryRun(this, CDX);
                                                    CDX.wTryRun.WindowState = (CDX.wTryRun.WindowState == WindowState.Minimized) ? WindowState.Normal : CDX.wTryRun.WindowState;
                                                    AddToWindowInfo(CDX.wTryRun, true, CDX.PortNumber, CDX.Axis);
                                                    Global.gUser.SetControlAuthority(CDX.wTryRun, CDX, (int)gLogin.User.UserType);
                                                    CDX.wTryRun.Focus();
                                                    CDX.wTryRun.Show();
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Error($"{ex?.StackTrace}");
                                            }
                                        }
                                        else
                                        {
                                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                                            {
                                                Debug.WriteLine(Thread.CurrentThread.ManagedThreadId);
                                                Debug.WriteLine(Dispatcher.Thread.ManagedThreadId);
                                                Debug.WriteLine(System.Windows.Application.Current.Dispatcher.Thread.ManagedThreadId);
                                                // In the marshalled path, the window is shown
                                                // modally. When it closes, CDX.wTryRun is set back
                                                // to null, so the next click builds a fresh window
                                                // and repeats the checks.
                                                CDX.wTryRun = new WinTryRun(this, CDX);
                                                CDX.wTryRun.WindowState = (CDX.wTryRun.WindowState == WindowState.Minimized) ? WindowState.Normal : CDX.wTryRun.WindowState;
                                                AddToWindowInfo(CDX.wTryRun, true, CDX.PortNumber, CDX.Axis);
                                                Global.gUser.SetControlAuthority(CDX.wTryRun, CDX, (int)gLogin.User.UserType);
                                                CDX.wTryRun.Focus();
                                                CDX.wTryRun.ShowDialog();
                                                CDX.wTryRun = null;
                                            });

                                        }

                                    }
                                    else
                                    {
                                        MessageBox.Show(DriveMaster.Properties.Resources.试运行设置简易速度模式失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    }
                                }
                                else
                                {
                                    // For a drive that is not online, the window opens directly
                                    // without writing to the drive. Only the ControlRight and
                                    // motor-state checks above apply.
                                    CDX.wTryRun = new WinTryRun(this, CDX);
                                    CDX.wTryRun.WindowState = (CDX.wTryRun.WindowState == WindowState.Minimized) ? WindowState.Normal : CDX.wTryRun.WindowState;
                                    AddToWindowInfo(CDX.wTryRun, true, CDX.PortNumber, CDX.Axis);
                                    Global.gUser.SetControlAuthority(CDX.wTryRun, CDX, (int)gLogin.User.UserType);
                                    CDX.wTryRun.Focus();
                                    CDX.wTryRun.Show();
                                }

                            }

                        }
                        else   //试运行界面不为空
                        {
                            // An already loaded trial-run window is only made visible and restored
                            // from minimized. No checks and no drive write are repeated.
                            CDX.wTryRun.Visibility = Visibility.Visible;
                            if (CDX.wTryRun.WindowState == WindowState.Minimized) CDX.wTryRun.WindowState = WindowState.Normal;
                        }
                    }
                    catch (Exception ex)
                    {
                        IsDisplayLoadingDialog = false;
                    }
                    finally
                    {
                        IsDisplayLoadingDialog = false;
                    }
                    break;
                #endregion
                #endregion
                #endregion

                #region 测试
                #region EEPROM数据
                case "mnuEeprom":
                    // EEPROM data window; it takes only the main window in its constructor, and no
                    // authority is applied before it is shown.
                    if ((win.wEeprom == null) || !(win.wEeprom.IsLoaded))
                    {
                        win.wEeprom = new WinEEPROM(this);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wEeprom.Title = String.Format(Properties.Resources.EEPROM数据_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wEeprom.Title = String.Format(Properties.Resources.EEPROM数据_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wEeprom.WindowState == WindowState.Minimized) win.wEeprom.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wEeprom, true, CDX.PortNumber, CDX.Axis);
                    win.wEeprom.Focus();
                    win.wEeprom.Show();
                    break;
                #endregion

                #region EEPROM初始化
                case "mnuEepromInit":
                    //对EEPROM初始化操作时弹出确认提示框（确认、取消）
                    if (MessageBox.Show(DriveMaster.Properties.Resources.确定需要进行初始化整个EEPROM操作吗, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The whole-EEPROM initialisation command is sent only after the user
                        // answers Yes. Any other answer leaves the drive untouched.
                        gOpLock = await CDX.EepromReadOrWrite(EVM_CODE.INIT_EEPROM);
                        // Monitor address 209 is put on the temporary-refresh list before the
                        // command result is tested. It comes off the list only in the completed
                        // case below.
                        CDX.Data.lstMonRefreshNeedTempUpdate.Add(209);
                        if (gOpLock == true)
                        {
                            // A single monitor read of address 209 refreshes CDX.Data.Mon[209]
                            // before its bytes are decoded.
                            await CDX.Monitor(MON_CODE.NONE, 1, new ushort[] { 209 }, false);

                            string temp = "";
                            string[] strRslt = { Properties.Resources.未开始, Properties.Resources.进行中, Properties.Resources.完成 };
                            string[] rslt = { Properties.Resources.未开始, Properties.Resources.成功0, Properties.Resources.失败0 };
                            // The 16-bit monitor value is split into two bytes: the high byte
                            // indexes rslt and the low byte selects the status text. For example,
                            // 0x0102 gives result 1 and sta 2, which selects the completed text
                            // with the second rslt entry. The result byte must be 0, 1 or 2, or
                            // the rslt lookup throws.
                            byte result = (byte)(((ushort)(CDX.Data.Mon[209].Value) >> 8) & 0xFF);
                            byte sta = (byte)(((ushort)(CDX.Data.Mon[209].Value)) & 0xFF);

                            if (sta == 1)
                            {
                                temp = Properties.Resources.EEPROM恢复出厂值中_请稍后;
                            }
                            else if (sta == 2)
                            {
                                temp = string.Format(Properties.Resources.EEPROM恢复出厂_0_执行_1, strRslt[2], rslt[result]);   //恢复成功执行成功
                                // Only in the completed state is 209 removed from the
                                // temporary-refresh list. In the other two states it stays there.
                                if (CDX.Data.lstMonRefreshNeedTempUpdate.Contains(209))
                                {
                                    CDX.Data.lstMonRefreshNeedTempUpdate.Remove(209);
                                }

                                // The soft-reset prompt appears only when the rslt text chosen by
                                // the result byte equals the Helper success string.
                                if (rslt[result] == Properties.Res.Helper.成功)
                                {
                                    if (MessageBox.Show(Properties.Resources.恢复参数出厂值成功_需要软复位按_Yes, Properties.Resources.伺服参数, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                                    {
                                        // The wait is started only when the software reset reports
                                        // true. It is given the 1-based axis number, so axis 0 is
                                        // passed as 1.
                                        if (await CDX.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2) == true)
                                        {
                                            await Global.Main.WaitSoftwareReset(CDX.Axis + 1);
                                        }
                                    }
                                }



                            }
                            else
                            {
                                temp = Properties.Resources.EEPROM恢复出厂值未开始_请稍后;
                            }
                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.初始化整个EEPROM失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                        }
                    }

                    break;
                #endregion

                #region 清除EEPROM历史时间记录
                case "mnuEepromClrTime":

                    //对清除EEPROM历史时间记录操作时弹出确认提示框（确认、取消）
                    if (MessageBox.Show(DriveMaster.Properties.Resources.确定需要清除EEPROM历史时间记录操作吗, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        break;
                    }

                    // Clearing the EEPROM history time runs only when the user did not answer No.
                    // Any result other than true shows the failure message.
                    gOpLock = await CDX.EepromReadOrWrite(EVM_CODE.CLEAR_HIS_TIME);
                    if (gOpLock != true)
                    {
                        MessageBox.Show(Properties.Resources.清除EEPROM历史时间记录失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    }
                    break;
                #endregion

                #region 生产测试
                case "mnuProdTest":
                    // The production test window is stored on CDX, so each drive object keeps its
                    // own instance. When it is already loaded, the branch only restores it from
                    // minimized.
                    if ((CDX.wMachineTest == null) || !(CDX.wMachineTest.IsLoaded))
                    {
                        //电机使能为出力状态则提示（电机使能中不能进行生产测试操作,建议先关闭电机使能,再进行生产测试。  确定 OK）
                        if (CDX.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
                        {
                            MessageBox.Show(DriveMaster.Properties.Resources.伺服使能中不能进行生产测试操作, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                            break;
                        }

                        // TestWrite is called with the arguments 5 and 2u. Only a true result
                        // selects tab 3 and opens the test window; any other result shows the
                        // failure message.
                        if (await CDX.TestWrite(5, 2u) == true)
                        {
                            tabMain.SelectedIndex = 3;
                            // The window is tested again after the await because the handler can
                            // be re-entered while TestWrite is pending, and the window may have
                            // been created in the meantime.
                            if ((CDX.wMachineTest == null) || !(CDX.wMachineTest.IsLoaded))
                            {
                                CDX.wMachineTest = new WinMachineTest(this, CDX);
                                if (CDX.isDriveProOnLine)
                                {
                                    CDX.wMachineTest.Title.Text = String.Format(Properties.Resources.整机测试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                                }
                                else
                                {
                                    CDX.wMachineTest.Title.Text = String.Format(Properties.Resources.整机测试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                                }
                            }
                            AddToWindowInfo(CDX.wMachineTest, true, CDX.PortNumber, CDX.Axis);
                            Global.gUser.SetControlAuthority(CDX.wMachineTest, CDX, (int)gLogin.User.UserType);
                            CDX.wMachineTest.Focus();
                            CDX.wMachineTest.Show();
                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.设置硬件过流保护测试失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                        }

                    }
                    else
                    {
                        if (CDX.wMachineTest.WindowState == WindowState.Minimized) CDX.wMachineTest.WindowState = WindowState.Normal;
                    }
                    break;
                #endregion

                #region ID信息设置
                //ID信息设置
                case "mnuIDset":
                    // ID information setup window, shown modally after SetControlAuthority, so the
                    // handler waits for it to close.
                    if ((win.wIDSet == null) || !(win.wIDSet.IsLoaded))
                    {
                        win.wIDSet = new WinIDSet(this, CDX, false);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wIDSet.Title = String.Format(Properties.Resources.ID信息设置_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wIDSet.Title = String.Format(Properties.Resources.ID信息设置_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wIDSet.WindowState == WindowState.Minimized) win.wIDSet.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wIDSet, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wIDSet, CDX, (int)gLogin.User.UserType);
                    win.wIDSet.Focus();
                    win.wIDSet.ShowDialog();
                    break;
                #endregion

                #region 电机抱闸测试
                case "mnuHoldingBrakeTest":
                    // The holding brake test window is stored on CDX like the production test
                    // window, giving one per drive rather than one per main window.
                    if ((CDX.wBandbrake == null) || !(CDX.wBandbrake.IsLoaded))
                    {
                        CDX.wBandbrake = new Src.MotorHoldingBrake.WinBandbrake(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            CDX.wBandbrake.Title = String.Format("电机抱闸测试", CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            CDX.wBandbrake.Title = String.Format("电机抱闸测试", CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (CDX.wBandbrake.WindowState == WindowState.Minimized) CDX.wBandbrake.WindowState = WindowState.Normal;
                    AddToWindowInfo(CDX.wBandbrake, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(CDX.wBandbrake, CDX, (int)gLogin.User.UserType);
                    CDX.wBandbrake.Focus();
                    CDX.wBandbrake.Show();
                    break;
                #endregion

                #region 驱动器产品信息导出
                case "mnuDevInfoExport":
                    // The error code and initialisation state are read from monitor entries whose
                    // addresses are looked up by name in dicSpecificMonitorAddr.
                    double errCode = CDX.Data.Mon[CDX.Data.dicSpecificMonitorAddr["ErrorCode"]].Value;    //报错代码
                    double initState = CDX.Data.Mon[CDX.Data.dicSpecificMonitorAddr["InitState"]].Value;    //初始化状态

                    //先做判断是否有故障，有故障则提示不能进行导出操作，请先处理当前故障。
                    if (errCode != 0 || initState != 0)
                    {
                        MessageBox.Show(Properties.Resources.当前伺服驱动器有故障尚未处理_不能进行产品信息导出_请先处理, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    //AD调零
                    gOpLock = await CDX.AdcalRead(CDX.dbName);

                    //检测AD模拟量调零状态
                    gOpLock = await CDX.TestRead(0, 2);

                    //读取产品信息
                    gOpLock = await CDX.IDRead();
                    string msg = string.Empty;
                    // The export is done by File_DevInfo with true as its first argument; msg
                    // receives any message by reference and is not shown here.
                    gOpLock = global::DorveDor.Database.File_DevInfo(true, CDX, ref msg);
                    break;
                #endregion

                #region 驱动器产品信息导入
                case "mnuDevInfoImport":
                    //电机使能为出力状态则提示（伺服使能中不能进行驱动器产品信息导入操作。确定 OK）
                    if (CDX.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
                    {
                        MessageBox.Show(DriveMaster.Properties.Resources.伺服使能中不能进行产品信息导入操作, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                        break;
                    }

                    if (CDX.isDriveProOnLine)
                    {
                        var wProImport = new WinDevInfoImport(this, CDX);
                        wProImport.Title = string.Format(DriveMaster.Properties.Resources.产品信息导入_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        wProImport.ShowDialog();
                    }
                    else
                    {
                        var wProImport = new WinDevInfoImport(this, CDX);
                        wProImport.Title = string.Format(DriveMaster.Properties.Resources.产品信息导入_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        wProImport.ShowDialog();
                    }
                    break;
                #endregion

                #region 辨识

                case "tviPrmIdentify":
                case "btnPrmIdentify":
                case "mnuPrmIdentify":
                    // On drives whose database name contains CDS7L, a zero value at monitor index
                    // 140 stops the identification window from opening, unless the drive is a
                    // CDRA. The Count > 140 guard keeps index 140 within range.
                    if (CDX.dbName.Contains("CDS7L"))
                    {
                        if (CDX.Data.Mon.Count > 140)
                        {
                            if (((CDX.isCurDeviceCDRA == false) && (CDX.Data.Mon[140].Value == 0)))
                            {
                                MessageBox.Show(Properties.Res.Helper.驱动器未寻相请先进行寻相);
                                return;
                            }
                        }
                    }
                    if ((Global.Main.win.wSysParamIdent == null) || !(Global.Main.win.wSysParamIdent.IsLoaded))
                    {
                        // WinSysParamIdent is built from the drive alone. Its caption, like the
                        // rotor angle window, is set through Title.Text.
                        win.wSysParamIdent = new WinSysParamIdent(CDX);
                        {
                            if (CDX.isDriveProOnLine)
                            {
                                win.wSysParamIdent.Title.Text = String.Format(Properties.Resources.系统参数辨识_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                            }
                            else
                            {
                                win.wSysParamIdent.Title.Text = String.Format(Properties.Resources.系统参数辨识_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                            }
                        }
                    }
                    if (win.wSysParamIdent.WindowState == WindowState.Minimized) win.wSysParamIdent.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wSysParamIdent, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(win.wSysParamIdent, CDX, (int)gLogin.User.UserType);
                    win.wSysParamIdent.Focus();
                    win.wSysParamIdent.Show();
                    break;

                #endregion 辨识

                #region 故障数据追踪
                case "mnuFailureTrace":
                    if ((win.wFailureTrace == null) || !(win.wFailureTrace.IsLoaded))
                    {
                        // The number of axes on the current port, taken from dic_CDX for that
                        // port, is passed to the fault trace window.
                        int cdxNumOfAxis = dic_CDX[CDX.PortNumber].Count;
                        win.wFailureTrace = new Src.FailureTrace.WinFaultTrace(this, CDX, cdxNumOfAxis);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wFailureTrace.Title = String.Format(Properties.Resources.故障数据追踪_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wFailureTrace.Title = String.Format(Properties.Resources.故障数据追踪_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wFailureTrace.WindowState == WindowState.Minimized) win.wFailureTrace.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wFailureTrace, true, CDX.PortNumber, CDX.Axis);
                    // Here the window is shown before SetControlAuthority is applied, which is the
                    // reverse of most other branches.
                    win.wFailureTrace.Show();
                    Global.gUser.SetControlAuthority(win.wFailureTrace, CDX, (int)gLogin.User.UserType);
                    break;
                #endregion

                #region EtherCAT监控
                case "mnuEtherCATMonitor":
                case "btnEtherCATMonitor":
                case "tviEtherCATMonitor":
                case "mnuCANopenMonitor":
                case "btnCANopenMonitor":
                case "tviCANopenMonitor":
                    // Both the EtherCAT and the CANopen keys arrive here. The choice is made by
                    // the drive's database name: a name containing CCR_C loads the CANopen
                    // monitor, and every other drive gets the EtherCAT monitor.
                    if ((CDX?.dbName.Contains("CCR_C") == true))
                    {
                        LoadCANopenMonitorWindow(false);
                    }
                    else
                    {
                        // The negated test is true when the window is null or not loaded, the same
                        // condition the other branches write directly. This path calls neither
                        // AddToWindowInfo nor SetControlAuthority.
                        if (!(win.wEtherCATMonitor2 != null && win.wEtherCATMonitor2.IsLoaded))
                        {
                            // The EtherCAT monitor receives readPdoAll from the main window
                            // together with the drive.
                            win.wEtherCATMonitor2 = new DriveMaster.Src.EtherCATMonitor.WinEtherCATMonitor2(this, readPdoAll, CDX);
                            if (CDX.isDriveProOnLine)
                            {
                                win.wEtherCATMonitor2.Title = String.Format(Properties.Resources.EtherCAT监控_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                            }
                            else
                            {
                                win.wEtherCATMonitor2.Title = String.Format(Properties.Resources.EtherCAT监控_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                            }
                        }

                        if (win.wEtherCATMonitor2.WindowState == WindowState.Minimized)
                            win.wEtherCATMonitor2.WindowState = WindowState.Normal;
                        win.wEtherCATMonitor2.Show();
                    }
                    break;
                #endregion 


                #region 设备别名管理
                case "mnuDeviceAliases":

                    // A new alias management window is built on every click and shown modally.
                    DeviceAliasesWin deviceAliasesWin = new DeviceAliasesWin(this);

                    deviceAliasesWin.ShowDialog();
                    break;
                #endregion

                #region 数据追踪
                case "mnuDataTrace":
                case "btnTrace":
                case "tviTrace":
                    if ((CDX.wTrace == null) || !(CDX.wTrace.IsLoaded))
                    {
                        CDX.wTrace = new Src.DataTrace.WinDataTracking(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            CDX.wTrace.Title = String.Format(Properties.Resources.数据追踪_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            CDX.wTrace.Title = String.Format(Properties.Resources.数据追踪_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (CDX.wTrace.WindowState == WindowState.Minimized) CDX.wTrace.WindowState = WindowState.Normal;
                    // The start-button handler is attached only when this trace window is not yet
                    // in listTrac, so repeated clicks on the same window do not add duplicate
                    // handlers. A recreated window is a new object, is not in the list, and gets
                    // its handler once.
                    if (!listTrac.Contains(CDX.wTrace)) CDX.wTrace.btnStart.Click += new RoutedEventHandler(StartCheckedTraces_Click);
                    AddToWindowInfo(CDX.wTrace, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(CDX.wTrace, CDX, (int)gLogin.User.UserType);
                    CDX.wTrace.Focus();
                    CDX.wTrace.Show();
                    // The window is added to listTrac after it is shown, and only once; this is
                    // what the check two lines above relies on.
                    if (!listTrac.Contains(CDX.wTrace)) listTrac.Add(CDX.wTrace);
                    break;
                #endregion

                #region 高级调试
                case "mnuAdvancedDebug":
                    if ((win.wDebug == null) || !(win.wDebug.IsLoaded))
                    {
                        win.wDebug = new WinDebug(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wDebug.Title = String.Format(Properties.Resources.高级调试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wDebug.Title = String.Format(Properties.Resources.高级调试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wDebug.WindowState == WindowState.Minimized) win.wDebug.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wDebug, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(win.wDebug, CDX, (int)gLogin.User.UserType);
                    win.wDebug.Focus();
                    win.wDebug.Show();
                    break;
                #endregion



                #region DSP软件升级
                case "mnuDSPFirmwareUpgrade":
                    // Set all cdrives to idle state

                    foreach (var cdrive in lsCDX)
                    {
                        await cdrive.CloseCOM(false);
                        cdrive.UnSubscription();
                    }

                    await Task.Delay(100);

                    try
                    {
                        var sp = new System.Diagnostics.Process();
                        //启动程序路径与名称
                        sp.StartInfo.FileName = System.AppDomain.CurrentDomain.BaseDirectory + "/viewer/BurningPro.exe";
                        if (CDX?.IsOpen == true)
                            sp.StartInfo.Arguments = $"-L {(GlobalToolKit.Language.Contains("en.db") ? "en-us" : "zh-cn")} -P {CDX.Data.Info.Connection.DeviceType.Split('-')[0]} -A {lsCDX.Count} -H {CDX.Data.Info.ID.HardwareVersion.Value.Trim('\0')}";
                        else
                        {
                            string DeviceType = string.Empty;
                            if (CDX.dbFile.Contains("CDRA")) DeviceType = "CDRA";
                            else if (CDX.dbFile.Contains("CDLD")) DeviceType = "CDLD";
                            else DeviceType = "CDRD";
                            // With the port closed, only the language argument is passed to the
                            // upgrade program.
                            sp.StartInfo.Arguments = $"-L {(GlobalToolKit.Language.Contains("en.db") ? "en-us" : "zh-cn")}";
                        }

                        sp.Start();
                        // WaitForInputIdle blocks until the started program is ready for input,
                        // and it throws for a program without a graphical interface. Such an
                        // exception is caught below and its stack trace is shown.
                        sp.WaitForInputIdle();
                        sp = null;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex?.StackTrace);
                    }

                    break;
                #endregion

                #region FPGA软件升级
                case "mnuFPGAFirmwareUpgrade":
                    // Set all cdrives to idle state

                    foreach (var cdrive in lsCDX)
                    {
                        await cdrive.CloseCOM(false);
                        cdrive.UnSubscription();
                    }

                    await Task.Delay(100);

                    try
                    {
                        var sp = new System.Diagnostics.Process();
                        //启动程序路径与名称
                        sp.StartInfo.FileName = "FPGAUpgrade.exe";
                        sp.Start();
                        sp.WaitForInputIdle();
                        sp = null;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex?.StackTrace);
                    }


                    break;
                #endregion

                #region 误差补偿
                case "mnuErrorCompensat":
                    // Error compensation opens only when the device type's part before the first
                    // dash is exactly CDS7L. A null device type makes the comparison false, and
                    // then the branch does nothing.
                    if (CDX.Data.Info.ID.DeviceType.Value?.Split('-')[0] == "CDS7L")
                    {
                        if ((win.wErrorCompensat == null) || !(win.wErrorCompensat.IsLoaded))
                        {
                            win.wErrorCompensat = new Src.ErrorCompensat.WinErrorCompensat(this, CDX);
                            win.wErrorCompensat.Title = string.Format("误差补偿", CDX.Data.Info.ID.RemarkInfo.Value);
                        }

                        if (win.wErrorCompensat.WindowState == WindowState.Minimized) win.wErrorCompensat.WindowState = WindowState.Normal;
                        AddToWindowInfo(win.wErrorCompensat, true, CDX.PortNumber, CDX.Axis);
                        Global.gUser.SetControlAuthority(win.wErrorCompensat, CDX, (int)gLogin.User.UserType);
                        win.wErrorCompensat.Focus();
                        win.wErrorCompensat.Show();
                    }
                    break;
                #endregion

                #region 机械特性分析
                case "mnuMechanicalAnalysis":
                case "btnMechanicalAnalysis":
                case "tviMechanicalAnalysis":
                    // This branch checks the main window's IsDriveProOnLine rather than
                    // CDX.isDriveProOnLine, and it returns silently when that is false.
                    if (IsDriveProOnLine == false)
                    {
                        return;
                    }

                    if (CDX.dbName.Contains("CDS7L"))
                    {
                        if (CDX.Data.Mon.Count > 140)
                        {
                            if (((CDX.isCurDeviceCDRA == false) && (CDX.Data.Mon[140].Value == 0)))
                            {
                                MessageBox.Show(Properties.Res.Helper.驱动器未寻相请先进行寻相);
                                return;
                            }
                        }
                    }

                    if ((win.wMechanicalAnalysis == null) || !(win.wMechanicalAnalysis.IsLoaded))
                    {
                        win.wMechanicalAnalysis = new Src.MechanicalAnalysis.WinMechanicalAnalysis(this, CDX);
                        if (IsDriveProOnLine)
                        {
                            // The caption is the Helper text with "[{0}]" appended as the format,
                            // so the remark value lands in brackets before the axis suffix.
                            win.wMechanicalAnalysis.Title.Text = string.Format(Properties.Res.Helper.机械特性分析X + "[{0}]", CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wMechanicalAnalysis.Title.Text = String.Format(Properties.Resources.高级调试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wMechanicalAnalysis.WindowState == WindowState.Minimized) win.wMechanicalAnalysis.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wMechanicalAnalysis, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(win.wMechanicalAnalysis, CDX, (int)gLogin.User.UserType);
                    win.wMechanicalAnalysis.Focus();
                    win.wMechanicalAnalysis.Closed += delegate { this.Activate(); };  // 主窗体激活，恢复顺序
                    win.wMechanicalAnalysis.Show();
                    break;
                #endregion

                #region 命令测试
                case "mnuCommandTest":
                    if ((win.wCmdTest == null) || !(win.wCmdTest.IsLoaded))
                    {
                        // The command test window is built from the main window only and shown
                        // without a SetControlAuthority call.
                        win.wCmdTest = new WinCmdTest(this);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wCmdTest.Title = String.Format(Properties.Resources.命令测试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wCmdTest.Title = String.Format(Properties.Resources.命令测试_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wCmdTest.WindowState == WindowState.Minimized) win.wCmdTest.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wCmdTest, true, CDX.PortNumber, CDX.Axis);
                    win.wCmdTest.Focus();
                    win.wCmdTest.Show();
                    break;
                #endregion

                #region 命令信息
                //命令信息
                case "mnuCommInfo":
                    if (win.wCmdInfo == null || !win.wCmdInfo.IsLoaded)
                    {
                        // Command information window for the current drive, opened without a modal
                        // block and without applying user authority.
                        win.wCmdInfo = new WinCmdInfo(this, CDX);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wCmdInfo.Title = String.Format(Properties.Resources.命令信息_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wCmdInfo.Title = String.Format(Properties.Resources.命令信息_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wCmdInfo.WindowState == WindowState.Minimized)
                        win.wCmdInfo.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wCmdInfo, true, CDX.PortNumber, CDX.Axis);
                    win.wCmdInfo.Focus();
                    win.wCmdInfo.Show();
                    break;
                #endregion
                #endregion

                #region 帮助
                //日志
                case "mnuLog":
                    if ((Global.Main.win.wLog == null) || !(Global.Main.win.wLog.IsLoaded))
                    {
                        // The log window is built from the main window alone, so a single log
                        // window serves whichever drive is current.
                        win.wLog = new WinLog(this);
                        if (CDX.isDriveProOnLine)
                        {
                            win.wLog.Title = String.Format(Properties.Resources.日志_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + (CDX.Axis + 1) + "]";
                        }
                        else
                        {
                            win.wLog.Title = String.Format(Properties.Resources.日志_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Properties.Res.Helper.轴号 + "???]";
                        }
                    }
                    if (win.wLog.WindowState == WindowState.Minimized) win.wLog.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wLog, true, CDX.PortNumber, CDX.Axis);
                    win.wLog.Focus();
                    win.wLog.Show();
                    break;
                #endregion

                #region 故障清除
                case "btnClrFault":
                case "mnuClrFault":
                case "tviClrFault":
                    // Fault clearing is skipped without a message when the drive's port is not
                    // open.
                    if (!CDX.IsOpen) break;
                    // The fault reset is sent as a servo command. Only an explicit false result
                    // shows the failure message.
                    gOpLock = await CDX.ServoCommand(SERVO_CODE.FAULT_RESET, SERVO_SUBCODE.CLEAR_FLAG);
                    if (gOpLock == false)
                        MessageBox.Show(Properties.Resources.故障清除失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;
                #endregion

                #region 急停，软件复位
                //复位
                case "btnReset":
                case "mnuReset":
                case "tviReset":
                    // A soft reset needs an open port, working communication, no timeout, and
                    // GlobalToolKit.ErrorState set to true. If any one is missing, the
                    // communication message is shown and the branch ends.
                    if (!(true == CDX.IsOpen && true == CDX.CommOK && false == CDX.IsTimeouted) || GlobalToolKit.ErrorState == false)
                    {
                        MessageBox.Show(Properties.Res.Helper.通信异常无法进行软复位操作, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                        break;
                    }
                    // An enabled motor on the current axis blocks the reset with its own message,
                    // before the wider check below.
                    if (CDX.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
                    {
                        MessageBox.Show(Properties.Res.Helper.使能中禁止软复位, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    }

                    // The nested Where/Count test is true when any drive on any port in dic_CDX
                    // has its motor enabled. Any such drive blocks the reset.
                    if (dic_CDX.Where(x => x.Value.Where(xy => xy.Value.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中).ToList().Count > 0).ToList().Count > 0)
                    {
                        MessageBox.Show("有其他轴正在使能，不能软复位", DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Stop);
                        break;
                    }

                    // The confirmation caption carries the 1-based axis number, so axis 0 appears
                    // as 1.
                    if (MessageBox.Show(DriveMaster.Properties.Resources.确定要软复位吗, DriveMaster.Properties.Resources.操作提示 + "[" + Properties.Res.Helper.轴 + (CDX.Axis + 1) + "]", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            IsDisplayLoadingDialog = true;
                            // The reset command and the wait run under the loading indicator. The
                            // wait on the 1-based axis follows whatever SoftwareReset returned.
                            gOpLock = await CDX.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2);
                            Logger.Info("SoftwareReset: {0}, {1}, Value:{2}, Sta:{3}", 0, SWR_CTRL.NORMAL.ToString(), SWR_CPU.CPU1_2.ToString(), gOpLock);

                            gOpLock = await NewWaitSoftwareReset(CDX.Axis + 1);
                        }
                        catch (Exception ex2)
                        {
                            IsDisplayLoadingDialog = false;
                        }
                        finally
                        {
                            IsDisplayLoadingDialog = false;
                        }
                    }
                    break;

                //急停
                case "btnQstop":
                case "mnuQstop":
                    // Quick stop is sent only when the port is open; a closed port ends the branch
                    // without a message.
                    if (CDX.IsOpen == true)
                    {
                        gOpLock = await CDX.ServoCommand(SERVO_CODE.QUICK_STOP, SERVO_SUBCODE.CLEAR_FLAG);
                        if (gOpLock == false)
                            MessageBox.Show(Properties.Resources.急停失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    }
                    break;
                #endregion

                #region 登入
                //btnLogin|mnuLogin
                case "btnLogin":
                case "mnuLogin":
                    if ((Global.Main.win.wLogin == null) || !(Global.Main.win.wLogin.IsLoaded))
                    {
                        win.wLogin = new WinLogin(this);
                    }
                    if (win.wLogin.WindowState == WindowState.Minimized) win.wLogin.WindowState = WindowState.Normal;
                    AddToWindowInfo(win.wLogin, true, CDX.PortNumber, CDX.Axis);
                    // Login is modal. Only a true dialog result refreshes the authority of every
                    // window, using the logged-in user type.
                    gOpLock = win.wLogin.ShowDialog();
                    if (gOpLock == true)
                    {
                        Global.gUser.UpdateUserAuthorityAll((int)gLogin.User.UserType);
                    }
                    break;
                #endregion

                #region 注销
                case "mnuLogout":
                    {
                        // Logging out sets the drive's Prop and Global.FunUser to 0 and updates
                        // the status bar. Because 0 is below 3, the test tab is collapsed.
                        this.CDX.Prop = 0;
                        Global.FunUser = 0;
                        Global.Main.sbiUser.Content = SwitchUser2Disp(Global.FunUser);
                        tabiTest.Visibility = Global.FunUser >= 3 ? Visibility.Visible : Visibility.Collapsed;
                    }
                    // Authority is refreshed from gLogin.User.UserType, which this branch does not
                    // change.
                    Global.gUser.UpdateUserAuthorityAll((int)gLogin.User.UserType);
                    break;
                #endregion

                #region Connect
                //btnConnect|mnuConnect
                case "mnuSearch":
                    bool? ret3 = false;

                    if ((Global.Main.win.wConn == null) || !(Global.Main.win.wConn.IsLoaded))
                    {
                        win.wConn = new WinConnect(this, true);
                    }
                    if (win.wConn.WindowState == WindowState.Minimized) win.wConn.WindowState = WindowState.Normal;
                    // The connection dialog is modal. Its result is stored in ret3, but the steps
                    // after it run whatever it returns.
                    ret3 = win.wConn.ShowDialog();

                    // After the search, the drive list is sorted and the window table rebuilt
                    // before the connection window is registered with AddToWindowInfo.
                    SortCDX();
                    AddWindowToTable();
                    AddToWindowInfo(win.wConn, true, CDX.PortNumber, CDX.Axis);

                    // The exit flag is cleared and Global.pairs emptied before StartThreadPro is
                    // called, so the started work begins from those values.
                    Global.ExitThreadPro = false;
                    Global.pairs.Clear();
                    Global.StartThreadPro();
                    break;

                case "btnConnect":
                    bool readDbFile = false;
                    if (false == CDX.IsOpen)
                    {
                        // A closed drive is opened on the port name built from its number, so port
                        // 3 gives "COM3". On success, every drive on that port is subscribed, not
                        // just the current one.
                        readDbFile = await CDX.OpenCOM($"COM{CDX.PortNumber}");
                        if (readDbFile)
                            foreach (var item in dic_CDX[CDX.PortNumber]) item.Value.Subscription();
                    }
                    else
                        readDbFile = true;

                    if (true == readDbFile)
                    {
                        // Once the port is usable, a USB connect request is sent and the drive's
                        // last receive status is logged. A failed OpenCOM skips this block without
                        // a message.
                        var ConnectResult = await CDX.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT);
                        Logger.Info($"Connect, {CDX.LastRxStatus}");
                        var errorMessage = "";
                        // A failed database setup shows its message and ends the handler, even
                        // when the connect request itself succeeded.
                        if (!Global.SetDBFile(CDX, ref errorMessage))//在命令执行前同步设置设备数据库
                        {
                            MessageBox.Show(errorMessage);

                            return;
                        }

                        if (ConnectResult == true)
                        {
                            CDX.conType = CONNECT_ID.USB;
                            // A user level of zero or below is set back to exactly 0 and the
                            // drive's Prop is reset with it; higher levels are left as they are.
                            if (Global.FunUser <= 0)
                            {
                                Global.FunUser = 0;
                                this.CDX.Prop = 0;
                                Global.Main.sbiUser.Content = SwitchUser2Disp(Global.FunUser);
                            }
                            // Version, ID and the DorveDor initialisation run in that order, each
                            // awaited before the next. isNeedUpdateAuthority is then set so the
                            // authority can be refreshed after connecting.
                            await CDX.VersionRead();
                            await CDX.IDRead();
                            await Global.DorveDor_InitAsync(this.CDX, 2);
                            
                            isNeedUpdateAuthority = true;
                        }
                        else
                        {
                            // A refused connect request only updates the status bar text; no
                            // message box is shown.
                            sbiCommSta.Content = DriveMaster.Properties.Resources.无法连接设备;
                        }
                    }

                    break;
                #endregion
            }

        }
    }
}
