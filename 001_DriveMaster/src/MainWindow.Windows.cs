/*
 * Handles what happens after a drive is reset, keeps track of which child windows are open, and
 * reacts to changes in the main tabs and the device tree. Two wait routines confirm that a drive
 * has come back. The first polls a monitor address; the second reconnects over USB. Both then
 * rewrite the device-tree headers and re-run the tree-selection handler. A shared list, lsWinInfo,
 * records open child windows. AddToWindowInfo adds and removes entries, CheckWindowInfo prunes
 * entries whose windows are hidden, and the monitor-window loaders register their windows in it.
 * Most methods act on the current drive held in CDX, which the tree-selection handler switches per
 * port and axis.
 */
using static CommunicationProtocol;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Dynamic;
using System.IO.Compression;
using System.Windows.Threading;
using System.Data.SqlTypes;

namespace DriveMaster
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Waits for the current drive to report a completed reset by reading the
        /// SystemInternalState monitor address up to five times. On success it re-initialises the
        /// device, clears the reset flag, requests an authority update and re-runs selection. It
        /// then updates the tree headers. It returns true only when the reboot state was seen or
        /// faultFlag was set; axis is used only in the loading text.
        /// </summary>
        public async Task<bool> WaitSoftwareReset(int axis)
        {
            // SoftReset stays true for the whole wait and is cleared in finally, even if a step
            // throws.
            SoftReset = true;
            int cun = 0;
            bool? sta = false;
            try
            {
                // Loading.Count counts overlapping loaders, so the finally block hides the dialog
                // only when the count drops back to zero.
                Loading.Count++;
                IsDisplayLoadingDialog = true;
                Loading.Text.Visibility = Visibility.Collapsed;
                Loading._T.Visibility = Visibility.Visible;
                Loading._T.Text = $"Software Reset Axis {axis}";
                // The monitor request carries this single address, so each poll reads only the
                // internal system state.
                ushort[] Nums = { (ushort)CDX.Data.dicSpecificMonitorAddr["SystemInternalState"] };
                do
                {
                    // A null reply, or a reply whose bResult is false, counts as one failed
                    // attempt; sta is left unchanged.
                    CommandSerialPort cs = await CDX.Monitor(MON_CODE.NONE, 1, Nums, false);
                    if (cs?.bResult ?? false)
                    {
                        // A set faultFlag is treated as a finished reset even if the reboot state
                        // does not match the REBOOT member tested here.
                        sta = CDX.Data.MonSta.SysInter.Reboot == Monitor_SysInterSta.REBOOT.系统上电或软复位 || faultFlag;

                        if (sta == true)
                        {
                            // The order matters: the device is re-initialised before its
                            // repower/soft-reset flag is cleared, and only then is authority
                            // refreshed and the selection handler re-run.
                            await DeviceInit(CDX);
                            await Global.ClearRepowerOrSoftResetFlag(CDX);
                            Global.Main.isNeedUpdateAuthority = true;
                            TrvDevs_SelectedItemChanged(null, null);

                        }
                    }
                    cun++;
                } while (!(sta == true) && cun < 5 && CDX.IsOpen && CDX.CommOK && GlobalToolKit.ErrorState);
                // The dialog is hidden before the message box so the box is not covered. The 1.5 s
                // delay comes after the user dismisses the box.
                if (cun >= 5)
                {
                    IsDisplayLoadingDialog = false;
                    MessageBox.Show("软复位失败，请重试");
                    await Task.Delay(1500);
                }
                // The servo parameter window is refreshed only when it exists and is still loaded,
                // so a closed window is not touched.
                if (win.wServo != null && win.wServo.IsLoaded)
                {
                    win.wServo.RefreshSvrData();
                }
                // Monitor data is re-read after the reset so values shown later reflect the
                // restarted drive.
                await CDX?.ReadActiveRefreshMonitorData(MON_CODE.NONE);

                // Finds the current drive's position in lsCDX by port number; only the first match
                // is used, because of the break below.
                for (int i = 0; i < lsCDX.Count; i++)
                {
                    if (lsCDX[i].PortNumber == CDX.PortNumber)
                    {
                        // Tree items belong to the UI thread, so header updates are marshalled
                        // through the application dispatcher.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Only the entry at index 0 rewrites the port header. That header is
                            // the first TextBlock in the root node's StackPanel, and its text
                            // becomes "index.remark[device type][port name]".
                            if (i == 0)
                            {
                                for (int j = 0; j < ((trvDevs?.Items[0] as TreeViewItem).Header as StackPanel).Children?.Count; j++)
                                {
                                    if (((trvDevs?.Items[0] as TreeViewItem).Header as StackPanel).Children[j].GetType() == typeof(TextBlock)) //通讯口头
                                    {
                                        ((((trvDevs?.Items[0] as TreeViewItem).Header as StackPanel).Children[j] as TextBlock)).Text = $"{i + 1}.{lsCDX[i]?.Data?.Info?.ID.RemarkInfo.Value}[{lsCDX[i]?.Data?.Info?.Connection?.DeviceType}][{CDX?.PortName}]";
                                        break;
                                    }
                                }

                            }
                            // The child node at index i gets the axis label, the 1-based axis
                            // number and Svr[162].Value divided by 1000 with "A". For i = 0 and a
                            // value of 3000 the header ends in "1[3A]".
                            if (i < (trvDevs?.Items[0] as TreeViewItem)?.Items?.Count)
                            {
                                if ((trvDevs?.Items[0] as TreeViewItem)?.Items[i]?.GetType() == typeof(TreeViewItem))  //给轴编号的头赋值
                                {
                                    TreeViewItem tx = (trvDevs?.Items[0] as TreeViewItem)?.Items[i] as TreeViewItem;
                                    tx.Header = $"{Res.Helper.轴}{i + 1}[{lsCDX[i].Data.Svr[162].Value / 1000}A]";
                                }
                            }
                        }));
                        break;
                    }
                }
                // Selection is re-evaluated whether or not the reset was confirmed, so the main
                // window shows the current drive state.
                TrvDevs_SelectedItemChanged(null, null);
            }
            finally
            {
                // Paired with the increment at the start; the text is reset to "Loading" only when
                // the last loader finishes.
                Loading.Count--;
                if (Loading.Count <= 0)
                {
                    Loading._T.Text = "Loading";
                    IsDisplayLoadingDialog = false;
                }
                SoftReset = false;
            }
            // False when neither the reboot state nor faultFlag was seen within the polling
            // window.
            return sta == true && cun < 10;
        }

        /// <summary>
        /// Waits for a drive restart by pausing, then reconnecting over USB up to five times, then
        /// running InitSoftReset. It then refreshes the servo window, monitor data and tree
        /// headers. Any failed step shows the failure message and returns false; an exception is
        /// logged with the method name. Unlike WaitSoftwareReset it does not change Loading.Count,
        /// and finally always hides the dialog. axis is not used.
        /// </summary>
        public async Task<bool> NewWaitSoftwareReset(int axis)
        {
            try
            {
                SoftReset = true;

                bool? sta = false;
                //将等待的消息显示到弹窗上，非确保通讯口有效
                Loading._T.Text = Properties.Resources.正在等待重启;
                // A fixed two-second pause gives the drive time to restart before the first
                // connect attempt.
                await Task.Delay(2000);
                int number = 0;
                //重启后重新创建设备信息，进行连接
                do
                {
                    Loading._T.Text = Properties.Resources.正在建立连接;
                    // Connect returns a nullable bool; null counts as a failed attempt just like
                    // false.
                    sta = await CDX.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, false, "", CommandPriorityLevel.High);
                    number++;
                } while (!(sta == true) && CDX.IsOpen && number < 5);
                // Returning here still runs finally, so SoftReset is cleared and the dialog
                // hidden.
                if (!(sta == true))
                {
                    MessageBox.Show(Properties.Resources.软复位失败);
                    return false;
                }

                //复位头信息
                if (!await InitSoftReset(CDX))
                {

                    MessageBox.Show(Properties.Resources.软复位失败);

                    return false;

                }
                if (win.wServo != null && win.wServo.IsLoaded)
                {
                    win.wServo.RefreshSvrData();
                }


                // Authority is refreshed only after reconnect and InitSoftReset have both
                // succeeded.
                Global.Main.isNeedUpdateAuthority = true;
                await CDX?.ReadActiveRefreshMonitorData(MON_CODE.NONE);

                for (int i = 0; i < lsCDX.Count; i++)
                {
                    if (lsCDX[i].PortNumber == CDX.PortNumber)
                    {
                        // UI-thread update of the port and axis headers, as in WaitSoftwareReset.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (i == 0)
                            {
                                for (int j = 0; j < ((trvDevs?.Items[0] as TreeViewItem).Header as StackPanel).Children?.Count; j++)
                                {
                                    // The port header shows LafterDeviceType when
                                    // GlobalToolKit.lafter is set, otherwise DeviceType.
                                    if (((trvDevs?.Items[0] as TreeViewItem).Header as StackPanel).Children[j].GetType() == typeof(TextBlock)) //通讯口头
                                    {
                                        ((((trvDevs?.Items[0] as TreeViewItem).Header as StackPanel).Children[j] as TextBlock)).Text = $"{i + 1}.{lsCDX[i]?.Data?.Info?.ID.RemarkInfo.Value}[{(GlobalToolKit.lafter?lsCDX[i]?.Data?.Info?.Connection?.LafterDeviceType : lsCDX[i]?.Data?.Info?.Connection?.DeviceType)}][{CDX?.PortName}]";
                                        break;
                                    }
                                }

                            }
                            if (i < (trvDevs?.Items[0] as TreeViewItem)?.Items?.Count)
                            {
                                if ((trvDevs?.Items[0] as TreeViewItem)?.Items[i]?.GetType() == typeof(TreeViewItem))  //给轴编号的头赋值
                                {
                                    TreeViewItem tx = (trvDevs?.Items[0] as TreeViewItem)?.Items[i] as TreeViewItem;
                                    // Axis header format: axis label, i + 1, then Svr[162].Value /
                                    // 1000 followed by "A".
                                    tx.Header = $"{Res.Helper.轴}{i + 1}[{lsCDX[i].Data.Svr[162].Value / 1000}A]";
                                }
                            }
                        }));
                        break;
                    }
                }
                TrvDevs_SelectedItemChanged(null, null);

            }
            catch (Exception e)
            {
                // The dialog is hidden before the message box so the error is not hidden behind
                // it.
                IsDisplayLoadingDialog = false;
                Logger.Error(e, "NewWaitSoftwareReset");
                MessageBox.Show(Properties.Resources.软复位失败);
                return false;
            }
            finally
            {
                SoftReset = false;
                IsDisplayLoadingDialog = false;
            }
            // Reached only when no early return or exception happened.
            return true;

        }

        /// <summary>
        /// 关闭互斥窗口
        /// </summary>
        /// <param name="WinNames"></param>
        private void CloseMutualExclusionWindows(List<WinInfoHasOpen> WinNames)
        {
            // Closes each window whose name appears in the list; names not handled by the switch
            // are skipped. Machine-test and try-run windows are taken from the current drive CDX,
            // the others from the shared win holder.
            foreach (WinInfoHasOpen item in WinNames)
            {
                switch (item.winName)
                {
                    case nameof(WinSysParamIdent):  //System identification
                        win.wSysParamIdent.Close();
                        break;

                    case nameof(Src.MechanicalAnalysis.WinMechanicalAnalysis):  //Mechanical analysis
                        win.wMechanicalAnalysis.Close();
                        break;

                    case nameof(WinMachineTest):  //Machine test
                        CDX.wMachineTest.Close();
                        break;

                    case nameof(WinTryRun):       //试运行
                        CDX.wTryRun.Close();
                        break;

                    //HC5 start
                    case nameof(WinRotorAngle):   //磁极识别
                        win.wRotor.Close();
                        break;
                    //HC5 end

                    case nameof(WinMotorMode):   //电机型式选择
                        win.wMotorMode.Close();
                        break;

                    case nameof(WinServoControl):   //电机智能设定
                        win.wSeroCtrl.Close();
                        break;

                    // Only the wizard window is null-checked here; the other cases call Close on
                    // their fields directly.
                    case nameof(MainWizardsWin):   //向导窗口
                        win.wMainWizards?.Close();
                        break;
                    case nameof(WinCtrlSource):
                        win.wCtrlSource.Close();
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 打开EtherCAT监控窗口
        /// </summary>
        /// <param name="isDispAllValue"></param>
        private void LoadEtherCATMonitorWindow(bool isDispAllValue)
        {
            // An existing, loaded monitor window is reused as is. In that case isDispAllValue and
            // the current CDX do not affect it; they apply only when a new window is built.
            if (win.wEtherCATMonitor == null || !win.wEtherCATMonitor.IsLoaded)
            {
                win.wEtherCATMonitor = new Src.EtherCATMonitor.WinEtherCATMonitor(this, isDispAllValue, CDX);

                // The title shows the 1-based axis (Axis + 1) when isDriveProOnLine is true,
                // otherwise "???" in place of the number.
                if (CDX.isDriveProOnLine)
                {
                    win.wEtherCATMonitor.Title = string.Format(Properties.Resources.EtherCAT监控_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Res.Helper.轴号 + (CDX.Axis + 1).ToString() + "]";
                }
                else
                {
                    win.wEtherCATMonitor.Title = string.Format(Properties.Resources.EtherCAT监控_0, CDX.Data.Info.ID.RemarkInfo.Value) + " [" + Res.Helper.轴号 + "???]";
                }
            }

            // A minimized window is restored before Show so it is actually brought into view.
            if (win.wEtherCATMonitor.WindowState == WindowState.Minimized)
                win.wEtherCATMonitor.WindowState = WindowState.Normal;

            // Registration is skipped inside AddToWindowInfo if an entry with the same window name
            // already exists.
            AddToWindowInfo(win.wEtherCATMonitor, true, CDX.PortNumber, CDX.Axis);
            win.wEtherCATMonitor.Show();
        }

        /// <summary>
        /// 打开CANopen监控窗口
        /// </summary>
        /// <param name="isDispAllValue"></param>
        private void LoadCANopenMonitorWindow(bool isDispAllValue)
        {
            // Comparing with != true also covers a null view, so a new view is built when none
            // exists or it has been unloaded.
            if (win._CANopenMonitorView?.IsLoaded != true)
            {
                win._CANopenMonitorView = new Src.CANopenMonitor.CANopenMonitorView(this, isDispAllValue, CDX);

                if (CDX.isDriveProOnLine)
                {
                    // The title combines the CANopen monitor label, the drive remark and the
                    // 1-based axis number.
                    win._CANopenMonitorView.Title = $"{Res.Helper.CANopen监控}[{CDX.Data.Info.ID.RemarkInfo.Value}][{Res.Helper.轴号}{CDX.Axis + 1}]";
                }
                else
                {
                    win._CANopenMonitorView.Title = Res.Helper.CANopen监控 + "[" + CDX.Data.Info.ID.RemarkInfo.Value + "][" + Res.Helper.轴号 + "???]";
                }
            }

            if (win._CANopenMonitorView.WindowState == WindowState.Minimized)
                win._CANopenMonitorView.WindowState = WindowState.Normal;

            // Same registration rule as the EtherCAT monitor: one entry per window name.
            AddToWindowInfo(win._CANopenMonitorView, true, CDX.PortNumber, CDX.Axis);
            win._CANopenMonitorView.Show();
        }

        /// <summary>
        /// 主窗口的模块切换
        /// </summary>
        private void TabMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tab index 1 regroups alarm history, index 2 refreshes the monitor with "1", and
            // index 0 refreshes with the monitor's numY.
            TabItem ti = tabMain.SelectedItem as TabItem;
            if (ti == null)
                return;
            if (tabMain.SelectedIndex == 1)
            {
                if (win.wAlarmHis != null)
                {
                    win.wAlarmHis.AddGroup();
                }
            }
            else if (tabMain.SelectedIndex == 2)
            {
                win.wMon.Ref_Click("1");
            }
            else if (tabMain.SelectedIndex == 0 && win.wMon != null)
            {
                // 点击主动触发点击监控主窗口的刷新按钮
                if (!gridMonitor.Focus())
                    win.wMon.Ref_Click(win.wMon.numY);
            }
        }

        /// <summary>
        /// 检测所有窗口的可见情况
        /// </summary>
        public void CheckWindowInfo()
        {
            // Iterates a copy of lsWinInfo so entries can be removed from the list inside the
            // loop.
            WinInfoHasOpen[] wihs = lsWinInfo.ToArray<WinInfoHasOpen>();
            for (int i = 0; i < wihs.Length; i++)
            {
                // Marks names without a case; those entries are never removed here.
                bool justDefault = false;  //不知道驱动器类型时的顽固窗口
                // In each case, continue keeps the entry (window visible and, where checked, bound
                // to the same axis); break falls through to removal.
                switch (wihs[i].winName)
                {
                    case nameof(WinConnect):
                        if (win.wConn.IsVisible) { continue; }
                        break;
                    case nameof(WinLogin):
                        if (win.wLogin.IsVisible) { continue; }
                        break;
                    case nameof(WinLog):
                        if (win.wLog.IsVisible) { continue; }
                        break;
                    case nameof(WinSetup):
                        if (win.wSetup.IsVisible) { continue; }
                        break;
                    case nameof(WinAdcParam):
                        if (win.wAdc.IsVisible && wihs[i].winAxisNum == win.wAdc._axisNum) { continue; }
                        break;
                    case nameof(WinServoParam):
                        if (win.wServo.IsVisible && wihs[i].winAxisNum == win.wServo._axisNum) { continue; }
                        break;
                    case nameof(WinDevInfo):
                        if (win.wInfo.IsVisible) { continue; }
                        break;
                    case nameof(WinAlmHis):
                        if (win.wAlarmHis.IsVisible) { continue; }
                        break;
                    case nameof(WinCmdTest):
                        if (win.wCmdTest.IsVisible) { continue; }
                        break;
                    case nameof(WinDebug):
                        if (win.wDebug.IsVisible && wihs[i].winAxisNum == win.wDebug._axisNum) { continue; }
                        break;
                    case nameof(WinMonitor):
                        if (win.wMon.IsVisible) { continue; }
                        break;
                    case nameof(WinMonIO):
                        if (win.wMonIO.IsVisible && wihs[i].winAxisNum == win.wMonIO._axisNum) { continue; }
                        break;
                    // The literal matches the short name AddToWindowInfo assigns to the
                    // data-tracking window.
                    case "WinTrace":
                        if (CDX.wTrace != null && CDX.wTrace.IsVisible && wihs[i].winAxisNum == CDX.wTrace._axisNum) { continue; }
                        break;
                    case nameof(WinTryRun):
                        if (CDX.wTryRun != null && CDX.wTryRun.IsVisible && wihs[i].winAxisNum == CDX.wTryRun._axisNum) { continue; }
                        break;
                    case nameof(WinProdTest):
                        if (win.wTest.IsVisible) { continue; }
                        break;
                    case nameof(WinCtrlSource):
                        // Null-conditional access keeps this case from throwing when the
                        // control-source window was never created.
                        if ((win.wCtrlSource?.IsVisible ?? false) && wihs[i].winAxisNum == win.wCtrlSource?._axisNum) { continue; }
                        break;
                    case nameof(WinEncoder):
                        if (win.wEncoder.IsVisible && wihs[i].winAxisNum == win.wEncoder._axisNum) { continue; }
                        break;
                    // Prompt-window entries are always removed, whatever the window's state.
                    case nameof(WinPrompt):
                        break;
                    case nameof(WinMachineTest):
                        if (CDX.wMachineTest != null && CDX.wMachineTest.IsVisible && wihs[i].winAxisNum == CDX.wMachineTest._axisNum) { continue; }
                        break;
                    case nameof(WinCmdInfo):
                        if (win.wCmdInfo.IsVisible) { continue; }
                        break;
                    //HC5 start
                    case nameof(WinMotorMode):   //电机型式选择
                        if (win.wMotorMode.IsVisible && wihs[i].winAxisNum == win.wMotorMode._axisNum) { continue; }
                        break;

                    case nameof(WinMotorModeMultiCDRA):   //电机型式选择
                        if (win.wMotorModeMultiCDRA.IsVisible && wihs[i].winAxisNum == win.wMotorModeMultiCDRA._axisNum) { continue; }
                        break;

                    case nameof(WinServoControl):   //扰动识别
                        if (win.wSeroCtrl.IsVisible && wihs[i].winAxisNum == win.wSeroCtrl._axisNum) { continue; }
                        break;

                    case nameof(WinRotorAngle):   //磁极识别
                        if (win.wRotor.IsVisible && wihs[i].winAxisNum == win.wRotor._axisNum) { continue; }
                        break;
                    //HC5 end
                    case nameof(WinEEPROM):
                        if (win.wEeprom.IsVisible) { continue; }
                        break;

                    case nameof(WinIDSet):
                        if (win.wIDSet.IsVisible && wihs[i].winAxisNum == win.wIDSet._axisNum) { continue; }
                        break;

                    case nameof(WinErrCode):
                        if (win.wErrCode.IsVisible && wihs[i].winAxisNum == win.wErrCode._axisNum) { continue; }
                        break;

                    case nameof(WinAlarmCode):
                        if (win.wAlarmCode.IsVisible) { continue; }
                        break;

                    case nameof(WinSysParamIdent):  //System identification
                        if (win.wSysParamIdent.IsVisible && wihs[i].winAxisNum == win.wSysParamIdent._axisNum) { continue; }
                        break;

                    case nameof(Src.MechanicalAnalysis.WinMechanicalAnalysis):
                        if (win.wMechanicalAnalysis.IsVisible && wihs[i].winAxisNum == win.wMechanicalAnalysis._axisNum) { continue; }
                        break;

                    case nameof(Src.MotorHoldingBrake.WinBandbrake):  //抱闸
                        // A null brake window keeps the entry rather than removing it.
                        if (CDX.wBandbrake == null) { continue; }
                        if (CDX.wBandbrake.IsVisible && wihs[i].winAxisNum == CDX.wBandbrake._axisNum) { continue; }
                        break;

                    default:
                        justDefault = true;
                        break;
                }
                // Removal uses the snapshot element, which is the same object held in lsWinInfo.
                if (!justDefault)
                    lsWinInfo.Remove(wihs[i]);
            }
        }

        /// <summary>
        /// 在窗口关闭时添加/移除对应的对象
        /// </summary>
        /// <param name="winName">窗体名称</param>
        /// <param name="IsAdd">true:添加 false:移除</param>
        /// <param name="PortNum">打开窗体对应所连接的通讯口序号</param>
        /// <param name="AxisNum">打开窗体对应的轴号</param>
        public void AddToWindowInfo(object winName, bool IsAdd, int PortNum, int AxisNum)
        {
            // Maps the string from winName.ToString(), matched against full type names, to the
            // short name stored in lsWinInfo. An unmatched string leaves sWin null.
            string sWin = null;
            switch (winName.ToString())
            {
                case "DriveMaster.WinConnect":  //通讯连接
                    sWin = nameof(WinConnect);
                    break;
                case "DriveMaster.WinLogin":   //用户登录
                    sWin = nameof(WinLogin);
                    break;
                case "DriveMaster.WinLog":  //监控输出
                    sWin = nameof(WinLog);
                    break;
                case "DriveMaster.WinSetup":   //Setup窗口
                    sWin = nameof(WinSetup);
                    break;
                case "DriveMaster.WinAdcParam":  //adc电流增益参数
                    sWin = nameof(WinAdcParam);
                    break;
                case "DriveMaster.WinServoParam":   //位置回路参数
                    sWin = nameof(WinServoParam);
                    break;
                case "DriveMaster.WinDevInfo":   //设备信息
                    sWin = nameof(WinDevInfo);
                    break;
                case "DriveMaster.WinAlmHis":  //报警记录查看
                    sWin = nameof(WinAlmHis);
                    break;
                case "DriveMaster.WinCmdTest":  //CMDDAT测试
                    sWin = nameof(WinCmdTest);
                    break;
                case "DriveMaster.WinDebug":  //调试窗口
                    sWin = nameof(WinDebug);
                    break;
                case "DriveMaster.WinMonitor":  //监控窗口
                    sWin = nameof(WinMonitor);
                    break;
                case "DriveMaster.WinMonIO":  //IO监控
                    sWin = nameof(WinMonIO);
                    break;
                // The data-tracking window is stored as "WinTrace", the key CheckWindowInfo tests
                // for.
                case "DriveMaster.Src.DataTrace.WinDataTracking":
                    sWin = "WinTrace";
                    break;
                case "DriveMaster.WinTryRun":  //带载试运行
                    sWin = nameof(WinTryRun);
                    break;
                case "DriveMaster.WinProdTest":  //产测(工装专用)
                    sWin = nameof(WinProdTest);
                    break;
                case "DriveMaster.WinCtrlSource":  //控制源切换
                    sWin = nameof(WinCtrlSource);
                    break;
                case "DriveMaster.WinEncoder":  //编码器
                    sWin = nameof(WinEncoder);
                    break;
                case "DriveMaster.WinPrompt":  //提示窗口
                    sWin = nameof(WinPrompt);
                    break;
                case "DriveMaster.WinMachineTest":  //Machine test
                    sWin = nameof(WinMachineTest);
                    break;
                case "DriveMaster.WinCmdInfo":  //工厂参数记录
                    sWin = nameof(WinCmdInfo);
                    break;
                //HC5 start
                case "DriveMaster.WinMotorMode":   //电机型式选择
                    sWin = nameof(WinMotorMode);
                    break;

                case "DriveMaster.WinMotorModeMultiCDRA":   //仅在multi-cdra
                    sWin = nameof(WinMotorModeMultiCDRA);
                    break;

                case "DriveMaster.WinServoControl":   //扰动识别
                    sWin = nameof(WinServoControl);
                    break;

                case "DriveMaster.WinRotorAngle":   //磁极识别
                    sWin = nameof(WinRotorAngle);
                    break;
                //HC5 end
                case "DriveMaster.WinEEPROM":  //eeprom 内容显示
                    sWin = nameof(WinEEPROM);
                    break;
                case "DriveMaster.WinIDSet":  //电机、驱动器 ID 参数设置
                    sWin = nameof(WinIDSet);
                    break;
                case "DriveMaster.WinErrCode":  //Error code
                    sWin = nameof(WinErrCode);
                    break;

                case "DriveMaster.WinAlarmCode":  //Alarm code
                    sWin = nameof(WinAlarmCode);
                    break;

                case "DriveMaster.WinPrmIdentify":  //识别窗体
                    sWin = nameof(WinPrmIdentify);
                    break;
                case "DriveMaster.WinPrmIdent":  //扰动识别
                    sWin = nameof(WinPrmIdent);
                    break;
                case "DriveMaster.WinSysParamIdent": //System identification
                    sWin = nameof(WinSysParamIdent);
                    break;

                case "DriveMaster.Src.MechanicalAnalysis.WinMechanicalAnalysis":
                    sWin = nameof(Src.MechanicalAnalysis.WinMechanicalAnalysis);
                    break;

                case "DriveMaster.Src.FailureTrace.WinFaultTrace": //失败跟踪
                    sWin = nameof(Src.FailureTrace.WinFaultTrace);
                    break;

                case "DriveMaster.Src.MotorHoldingBrake.WinBandbrake": //抱闸
                    sWin = nameof(Src.MotorHoldingBrake.WinBandbrake);
                    break;
            }

            // Adding checks only the window name, so the same window opened for another port or
            // axis is not added again.
            if (IsAdd == true)
            {
                foreach (WinInfoHasOpen winI in lsWinInfo)
                {
                    // Returning here keeps the earlier entry's port and axis numbers unchanged.
                    if (sWin == winI.winName)   //如果窗体名相同，则直接返回
                        return;
                }

                // The new entry records the port and axis so removal can match all three fields.
                WinInfoHasOpen wih = new WinInfoHasOpen();
                wih.winName = sWin;
                wih.winAxisNum = AxisNum;
                wih.winPortNum = PortNum;

                lsWinInfo.Add(wih);
            }
            else
            {
                // Removal requires name, port and axis to all match; nothing happens if no entry
                // matches.
                foreach (WinInfoHasOpen winI in lsWinInfo)
                {
                    if (sWin == winI.winName && PortNum == winI.winPortNum && AxisNum == winI.winAxisNum)
                    {
                        // Returning right after Remove keeps the foreach from continuing over a
                        // modified List, which would throw.
                        lsWinInfo.Remove(winI);  //在LIST中移除指定的字符串
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// 选择设备时，判断窗口的变化情况
        /// </summary>
        #region TrvDevs_SelectedItemChanged
        public async void TrvDevs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

            // Runs on the window's dispatcher and ignores its arguments, which is why the reset
            // routines can call it with nulls to re-apply the current tree selection.
            await this.Dispatcher.InvokeAsync(new Action(() =>
            {
                TreeViewItem ti = trvDevs.SelectedItem as TreeViewItem;
                if (ti == null)
                    return;
                if (ti.Tag == null)
                    return;
                // Top-level nodes carry the drive in Tag. When the Tag is not a drive, the
                // parent's Tag is used instead; if that is not a drive either, nothing changes.
                DorveDor cd = ti.Tag as DorveDor;
                if (cd == null)
                {
                    //说明此时选中的不是配置，而是下一个字集，将变量强制转换为DorveDor
                    cd = (ti.Parent as TreeViewItem).Tag as DorveDor;
                    if (cd == null)
                    {
                        return;
                    }
                }
                // dic_CDX is keyed by port number, then by axis. CDX is replaced only when the
                // selected axis maps to a different drive object.
                foreach (KeyValuePair<int, DorveDor> item in dic_CDX[cd.PortNumber])
                {
                    if (item.Key == cd.Axis && CDX != item.Value)
                    {
                        CDX = item.Value;
                        break;
                    }
                }
                TreeViewItem tip = ti.Parent as TreeViewItem;
                // A node with no TreeViewItem parent is the port/configuration node. For both
                // branches ControlRight becomes 5 when the controller is EtherCAT_Master and
                // dbName contains "CCR_C"; otherwise it is the controller's integer value.
                if (tip == null) //说明选择的是配置
                {
                    //配置时显示窗体在配置信息窗口
                    //在全局加一个控制权标志
                    ControlRight = (Global.Main?.CDX?.Data?.MonSta?.SysInter?.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master) && (Global.Main?.CDX?.dbName?.Contains("CCR_C") == true) ? 5 : (int)Global.Main.CDX.Data.MonSta.SysInter.Controler;

                    // Trailing null characters are trimmed first, then whitespace, so the label
                    // does not show padding from the device reply.
                    txbDev.Content = GlobalToolKit.lafter? CDX?.Data?.Info?.Connection?.LafterDeviceType?.Trim('\0').Trim(): CDX?.Data?.Info?.Connection?.DeviceType?.Trim('\0').Trim();
                    isDispAllMon = true; // true是显示所有参数，false是只读参数
                    CDX.isNeedUpdateData = true;   // 因为配置窗口只查看了驱动器参数未更新一次监控参数，导致切换到其他轴的参数不正确
                    win.wMon.RefreshData(CDX);
                }
                else
                {
                    //说明选择的是驱动器
                    //在全局加一个控制权标志
                    ControlRight = (Global.Main?.CDX?.Data?.MonSta?.SysInter?.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master) && (Global.Main?.CDX?.dbName?.Contains("CCR_C") == true) ? 5 : (int)Global.Main.CDX.Data.MonSta.SysInter.Controler;
                    txbDev.Content = GlobalToolKit.lafter ? CDX?.Data?.Info?.Connection?.LafterDeviceType?.Trim('\0').Trim() : CDX?.Data?.Info?.Connection?.DeviceType?.Trim('\0').Trim();
                    // An axis node shows only the read-only monitor values.
                    isDispAllMon = false;
                    CDX.isNeedUpdateData = true;   // 因为配置窗口只查看了驱动器参数未更新一次监控参数，导致切换到其他轴的参数不正确
                    win.wMon.RefreshData(CDX);

                    // Each axis selection builds new alarm-history, production-test and IO-monitor
                    // windows for the current drive and moves their Content into the main grids;
                    // the windows themselves are not shown.
                    win.wAlarmHis = new WinAlmHis(CDX);
                    gridAlmFault.Content = win.wAlarmHis.Content;
                    win.wTest = new WinProdTest(this, CDX);
                    gridTest.Content = win.wTest.Content;
                    win.wMonIO = new WinMonIO(this, CDX);
                    gridIO.Content = win.wMonIO.Content;
                    win.wMonIO.RefreshData(CDX);
                }
                // User authority is recomputed for the newly selected drive in both branches.
                Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);

                // Re-applies the current main module for the drive just selected.
                SelectCurrentModuleMain();
                return;
            }));

        }
        #endregion
    }
}
