/*
 * Builds and drives the device tree in the main window, where each port with axes becomes a
 * "Device" node holding one node per axis, and each axis node holds a fixed set of function nodes.
 * Every axis node and function node carries its DorveDor in Tag. The tree's right-click and
 * double-click handlers read that Tag to decide what the context menu acts on. Context-menu clicks
 * are sent through one handler: it copies the clicked item's name into the window's Name, asks
 * Global.gOperLock whether conflicting windows are open, and then dispatches on that name. The
 * commands it runs work on the current CDX, on every axis of CDX's port, or on every port in
 * dic_CDX.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Runtime.Serialization.Formatters.Binary;
using LogMgr = NLog.LogManager;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Data;
using System.Data.SQLite;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace DriveMaster
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    // 备注-- IsChecked表示选中，并不一定能改变背景
    //        IsSelected表示非选中，显示背景色

    public partial class MainWindow : Window, INotifyPropertyChanged
    {  
        /// <summary>
        /// 添加设备到树形菜单控件中
        /// </summary>
        /// <param name="_cdx"></param>
        public void AddDevToTreeView(DorveDor _cdx = null)
        {
            // Counts axis nodes across all devices; a device header shows the count before it plus
            // one as its first binding value.
            int i = 0;
            trvDevs.Items.Clear();

            // The label array and TreeId below are read by the same index j: the label becomes the
            // node text, and the id at that index becomes the node Name.
            string[] treeparName = { Properties.Res.Helper.电机配置向导,
            Properties.Resources.伺服参数,
            Properties.Resources.对象字典,      
            Properties.Resources.控制权,
            Properties.Resources.编码器控制,
            Properties.Resources.电机运行模式,
            Properties.Resources.磁极相位角,
            Properties.Resources.试运行,
            Properties.Resources.系统参数辨识,
            Properties.Res.Helper.机械特性分析,
            Properties.Resources.数据追踪,
            Properties.Resources.EtherCAT监控,
            Properties.Res.Helper.CANopen监控,
            Properties.Resources.软复位,
            Properties.Resources.故障清除};
            Object[] TreeId = { "tviWizards",
            "tviServoParam",
            "tviObjDict",
            "tviCtlRight",
            "tviEncoder",
            "tviMotorMode",
            "tviRotorAngle",
            "tviTryRun",
            "tviPrmIdentify",
            "tviMechanicalAnalysis",
            "tviTrace",
            "tviEtherCATMonitor",
            "tviCANopenMonitor",
            "tviReset",
            "tviClrFault"};
            //路径
            lsToolBar.Clear();
            // The toolbar strip is cut into a list of icons. Tree icons are picked from it by
            // position, so the index arithmetic further down depends on the order of icons in this
            // image.
            lsToolBar = ExFunctions.BitmapCut("Src/Img/Toolsbar/Toolsbar.png", 1, 20, 0, 0);
            // A null _cdx counts as not CCR_C here. For CCR_C devices, icon 14 is replaced with
            // the CANopen icon so the monitor node gets a matching image.
            if (_cdx?.dbName.Contains("CCR_C") ?? false)
            {
                if (lsToolBar?.Count > 14)
                {
                    Image img = new System.Windows.Controls.Image()
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/Src/CANopenMonitor/img/64.ico")),
                        Width = 16,
                        Height = 16
                    };
                    // 添加到资源
                    lsToolBar[14] = (System.Windows.Media.Imaging.BitmapSource)img.Source;
                }
            }          
            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> list in Global.Main.dic_CDX)
            {
                // Ports with no axes get no tree node at all.
                if (list.Value.Keys.Count <= 0)
                {
                    continue;
                }
                //添加设备的端口号和设备名名字
                StackPanel panel = new StackPanel();
                panel.Orientation = Orientation.Horizontal;
                Image image = new Image() { Source = lsToolBar[1], Width = 20, Height = 20, Stretch = System.Windows.Media.Stretch.Uniform };

                DorveDor cdx = null;
                // The axes are sorted by key, so cdx below becomes the lowest-numbered axis, and
                // the device header binds to that axis's ID and connection data.
                Dictionary<int, DorveDor> dic_buf = list.Value.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value);
                foreach (KeyValuePair<int, DorveDor> item in dic_buf)
                {
                    cdx = item.Value;
                    break;
                }
                TextBlock textBlock = new TextBlock() { Margin = new Thickness(5, 2, 2, 2) };
                // The four bindings are the running axis number, the remark text, the device type
                // and the port key. LogonMultiBindingConverter turns them into the header text one
                // way, so later changes to the bound properties update the label.
                Binding binding = new Binding(".") { Source = i + 1 };
                Binding binding1 = new Binding("RemarkInfo.Value") { Source = cdx.Data.Info.ID };
                // GlobalToolKit.lafter chooses which device-type property of the connection
                // appears in the header.
                Binding binding2 = (!GlobalToolKit.lafter) ?
                    new Binding("DeviceType") { Source = cdx.Data.Info.Connection } :
                    new Binding("LafterDeviceType") { Source = cdx.Data.Info.Connection };
                Binding binding3 = new Binding(".") { Source = list.Key };

                MultiBinding multiBind = new MultiBinding() { Mode = BindingMode.OneWay };
                multiBind.Bindings.Add(binding);
                multiBind.Bindings.Add(binding1);
                multiBind.Bindings.Add(binding2);
                multiBind.Bindings.Add(binding3);
                multiBind.Converter = new LogonMultiBindingConverter();
                textBlock.SetBinding(TextBlock.TextProperty, multiBind);
                panel.Children.Add(image);
                panel.Children.Add(textBlock);
                // The Name "Device" marks a port-level node; the right-click and double-click
                // handlers only show the context menu for nodes with this name.
                TreeViewItem tree = new TreeViewItem() { Header = panel, Tag = cdx, Name = "Device" };
                foreach (KeyValuePair<int, DorveDor> item in dic_buf)
                {
                    TreeViewItem treeItem1 = new TreeViewItem();
                    // Axis label is the axis number from one plus Svr[162] divided by 1000, e.g.
                    // key 0 with a value of 3000 shows axis 1 with "[3A]".
                    treeItem1.Header = Properties.Res.Helper.轴 + (item.Key + 1).ToString() + "[" + (item.Value.Data.Svr[162].Value / 1000).ToString() + "A]";
                    treeItem1.Tag = item.Value;    //使用参数传进函数中去                               
                    //树形菜单展开和折叠                                  
                    for (int j = 0; j < treeparName.Length; j++)
                    {
                        // Index 0, the wizard entry, is skipped, so axis nodes never get a wizard
                        // child.
                        if (j == 0)
                        {
                            continue;
                        }
                        panel = new StackPanel();
                        panel.Orientation = Orientation.Horizontal;

                        // Icon index per function: normally j+3, but j+2 for j 13 and 14, and j+2
                        // for every j from 12 on for CCR_C. For example, the CANopen monitor
                        // (j=12) takes icon 15 normally but icon 14 (the replaced CANopen icon) on
                        // CCR_C.
                        if (_cdx != null && _cdx.dbName.Contains("CCR_C") && j + 3 > 14)
                        {
                            image = new Image() { Source = lsToolBar[j + 3 - 1], Width = 16, Height = 16, Stretch = System.Windows.Media.Stretch.Uniform };
                        }
                        else
                        {
                            if (j == 13 || j == 14)
                                image = new Image() { Source = lsToolBar[j + 2], Width = 16, Height = 16, Stretch = System.Windows.Media.Stretch.Uniform };
                            else
                                image = new Image() { Source = lsToolBar[j + 3], Width = 16, Height = 16, Stretch = System.Windows.Media.Stretch.Uniform };

                        }
                        textBlock = new TextBlock()
                        {
                            Text = treeparName[j],
                            Margin = new Thickness(5, 2, 2, 2),
                            FontSize = 12
                        };
                        panel.Children.Add(image);
                        panel.Children.Add(textBlock);
                        // Every function node gets the axis object in Tag and a TreeId name, so a
                        // click on it identifies both the function and the axis.
                        TreeViewItem childrentreeItem1 = new TreeViewItem() { Header = panel, Tag = item.Value, Name = (string)TreeId[j] };
                        // CCR_C devices hide the EtherCAT monitor node and other devices hide the
                        // CANopen monitor node. When _cdx is null, both nodes stay visible.
                        if (_cdx != null && _cdx.dbName.Contains("CCR_C") && childrentreeItem1.Name == "tviEtherCATMonitor")
                        {
                            childrentreeItem1.Visibility = Visibility.Collapsed;//不显示
                        }

                        if (_cdx != null && !_cdx.dbName.Contains("CCR_C") && childrentreeItem1.Name == "tviCANopenMonitor")
                        {
                            childrentreeItem1.Visibility = Visibility.Collapsed;//不显示
                        }
                        treeItem1.Items.Add(childrentreeItem1);// 在孩子节点添加子孩子节点
                    }
                    // Axis nodes start collapsed so only the device and axis levels show after a
                    // rebuild.
                    treeItem1.IsExpanded = false;
                    tree.Items.Add(treeItem1);
                    i++;
                }
                trvDevs.Items.Add(tree);//在treeview中添加父亲节点

            }

        }
        /// <summary>
        /// Finds the per-axis value for CDRA devices from the DTypeCDRA[0].AxisNum entries. Each
        /// entry has the form "model:v0,v1,..." and is matched on the part of the device type after
        /// the first '-'. For example, the type "X-M1" and the entry "M1:10,20" give "20" for
        /// AxisNum 1.
        /// </summary>
        private string CaculateCurCDX_A(int AxisNum, DorveDor _cdx)
        {

            string strNum = "";
            string[] strDT = _cdx.Data.Info.ID.DeviceType.Value.Split('-');//获取驱动器机种            
            if (_cdx.dbName.Contains("CDRA"))
            {
                foreach (string item in _cdx.Data.DTypeCDRA[0].AxisNum)
                {
                    string[] sub = item.Split(':');
                    if (sub.Length > 1)
                    {
                        if (sub[0] == strDT[1])
                        {
                            string[] strN = sub[sub.Length - 1].Split(',');
                            // An axis index past the end of the list leaves the result empty, and
                            // the loop still stops at the first matching model.
                            if (strN.Length > AxisNum)
                            {
                                strNum = strN[AxisNum];
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                // Non-CDRA devices always yield an empty string.
                strNum = "";
            }
            return strNum;
        }
        /// <summary>
        /// Makes the first axis that reports CommOK the current CDX, selects its node, then updates
        /// ControlRight, the device label and any open monitor, info and IO windows. If no axis has
        /// CommOK, CDX keeps its previous value.
        /// </summary>
        private void SetTreeViewSelectItem()
        {
            if (Global.Main.dic_CDX.Count > 0)
            {
                foreach (DorveDor item in Global.Main.lsCDX)
                    if (item.CommOK == true)
                    {
                        CDX = item;
                        break;
                    }
                bool isSetSelect = false;
                // Only the axis level under each device node is scanned. Nodes are matched by
                // reference equality of their Tag with CDX, and the outer loop stops once a match
                // is selected.
                for (int i = 0; i < trvDevs.Items.Count; i++)
                {
                    if (isSetSelect)
                    {
                        break;
                    }
                    TreeViewItem tviCom = trvDevs.Items[i] as TreeViewItem;
                    for (int j = 0; j < tviCom.Items.Count; j++)
                    {
                        TreeViewItem tvi = tviCom.Items[j] as TreeViewItem;
                        if (tvi.Tag as DorveDor == CDX)
                        {
                            tvi.IsSelected = true;
                            trvDevs.Focus();
                            isSetSelect = true;
                            break;
                        }

                    }
                }
                // An EtherCAT master controller on a CCR_C device maps to ControlRight 5; every
                // other case uses the controller enum's numeric value.
                if (Global.Main?.CDX?.Data?.MonSta?.SysInter?.Controler == global::DorveDor.Property.Monitor_SysInterSta.CONTROLER.EtherCAT_Master
                    && (Global.Main?.CDX?.dbName?.Contains("CCR_C") ?? false))
                {
                    ControlRight = 5;
                }
                else
                {
                    ControlRight = (int)Global.Main.CDX.Data.MonSta.SysInter.Controler;
                }
                txbDev.Content = $"{1}.{CDX?.Data?.Info?.Connection?.DeviceName}";

                if (win.wMon != null)
                {
                    win.wMon.RefreshData(CDX);
                }
                if (win.wInfo != null)
                {
                    win.wInfo.RefreshData();
                }
                if (win.wMonIO != null)
                {
                    win.wMonIO.RefreshData(CDX);
                }

            }
        }

        /// <summary>
        /// 获取root元素类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Walks up the visual tree until the exact type T is found, so subclasses of T do not
            // match. Returns null when the root is passed without a match.
            while ((source != null) && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }
        /// <summary>
        /// 右键菜单展开和折叠
        /// </summary>
        /// <param name="status"></param>
        private void SwitchTreeViewMenuDispStatus(int status)
        {
            // Status 0 shows only expand and fold; status 1 shows the device-wide commands and
            // hides expand and fold. Any other value leaves visibility unchanged.
            switch (status)
            {
                case 0:
                    mnutrConnect.Visibility = Visibility.Collapsed;
                    mnutrDisconnect.Visibility = Visibility.Collapsed;
                    mnutrIDSet.Visibility = Visibility.Collapsed;
                    mnutrDefaultClearAll.Visibility = Visibility.Collapsed;
                    mnutrSoftResetAll.Visibility = Visibility.Collapsed;
                    mnutrSetControlPriorityAll.Visibility = Visibility.Collapsed;
                    mnutrMotorRunModeAll.Visibility = Visibility.Collapsed;
                    mnutrEtherCATMonitorValueAll.Visibility = Visibility.Collapsed;
                    mnutrExpand.Visibility = Visibility.Visible;
                    mnutrFold.Visibility = Visibility.Visible;
                    break;
                case 1:
                    mnutrConnect.Visibility = Visibility.Visible;
                    mnutrDisconnect.Visibility = Visibility.Visible;
                    mnutrIDSet.Visibility = Visibility.Visible;
                    mnutrDefaultClearAll.Visibility = Visibility.Visible;
                    mnutrSoftResetAll.Visibility = Visibility.Visible;
                    mnutrSetControlPriorityAll.Visibility = Visibility.Visible;
                    mnutrMotorRunModeAll.Visibility = Visibility.Visible;
                    mnutrEtherCATMonitorValueAll.Visibility = Visibility.Visible;
                    mnutrExpand.Visibility = Visibility.Collapsed;
                    mnutrFold.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        private async void trvDevs_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The left-button check is queued on the dispatcher, so the menu is collapsed after
            // the current input event has been handled.
            await this.Dispatcher.InvokeAsync(new Action(delegate
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    menu.Visibility = Visibility.Collapsed;
                }
            }));
        }
        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string t = sender.GetType().ToString();
            // Only MenuItem senders continue. The item's Name is stored in the window's Name,
            // which is the key for both the lock check and the switch below.
            if (t == "System.Windows.Controls.MenuItem")
            {
                var mnuBtn = sender as MenuItem;
                if (mnuBtn == null)
                    return;
                this.Name = mnuBtn.Name.ToString();
            }
            else
            {
                return;
            }

            CheckWindowInfo();

            #region 互斥性窗口检查
            bool bNeedReturn = false;
            // Each axis on the current port is checked against the open windows listed in
            // lsWinInfo. A conflict asks the user once per failing axis. Yes closes the
            // conflicting windows; No sets a flag that cancels the command after the loop.
            foreach (KeyValuePair<int, DorveDor> item in dic_CDX[CDX.PortNumber])
            {
                bool sta_buf = false;
                string sRes = string.Empty;
                sta_buf = Global.gOperLock.Check(this.Name, CDX.PortNumber, item.Key, lsWinInfo, ref sRes);
                if (!sta_buf)
                {
                    if (MessageBox.Show(sRes, Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)//此操作需要关闭伺服参数窗口吗?
                    {
                        CloseMutualExclusionWindows(lsWinInfo);
                    }
                    else
                    {
                        bNeedReturn = true;
                    }
                }
            }

            if (bNeedReturn)
            {
                return;
            }
            #endregion
            switch (this.Name)
            {
                case "mnutrTwink":
                    await CDX.Search(global::DorveDor.Enums.SEARCH_CODE.闪烁LED, "", CommunicationProtocol.CommandPriorityLevel.High);
                    break;
                case "mnutrIDSet":
                    if (win.wIDSet == null || !win.wIDSet.IsLoaded)
                    {
                        win.wIDSet = new WinIDSet(this, CDX, true);
                    }
                    if (win.wIDSet.WindowState == WindowState.Minimized)
                    {
                        win.wIDSet.WindowState = WindowState.Normal;
                    }
                    AddToWindowInfo(win.wIDSet, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wIDSet, CDX, (int)gLogin.User.UserType);

                    win.wIDSet.Focus();
                    win.wIDSet.ShowDialog();
                    break;

                case "mnutrDefaultClearAll":

                    // Sends a fault reset to every axis on every port. On each port, the inner
                    // loop stops at the first axis that is not open, so later axes on that port
                    // are skipped.
                    foreach (KeyValuePair<int, Dictionary<int, DorveDor>> item in dic_CDX)
                    {
                        foreach (KeyValuePair<int, DorveDor> subitem in item.Value)
                        {
                            DorveDor buf_cd = subitem.Value;
                            bool sta = false;
                            if (!buf_cd.IsOpen)
                                break;

                            sta = await buf_cd.ServoCommand(global::DorveDor.Enums.SERVO_CODE.FAULT_RESET, global::DorveDor.Enums.SERVO_SUBCODE.CLEAR_FLAG, "", CommunicationProtocol.CommandPriorityLevel.High);
                            if (!sta)
                            {
                                MessageBox.Show(Properties.Resources.故障清除失败 + buf_cd.DevName + Properties.Res.Helper.轴 + (buf_cd.Axis + 1).ToString(), Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                        }
                    }
                    break;
                case "mnutrSoftResetAll":
                    {
                        // isSetAll is raised before the confirmation prompt and lowered after the
                        // reset loop, so it stays set while the user is answering.
                        isSetAll = true;
                        if (MessageBox.Show(Properties.Resources.确定要软复位吗, Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {

                            byte NumberAxes = 0;//轴数                       
                            ResetCount = 0;   //发出软复位命令数量
                            ResetErrorCount = 0;//软复位失败轴数
                            ResetErrorAxis.Clear();

                            // Only the current port is reset, and the break after its inner loop
                            // ends the outer loop. Axes are reset one at a time: each successful
                            // reset is awaited through WaitSoftwareReset with the one-based axis
                            // number before the next axis starts.
                            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> item in dic_CDX)
                            {
                                if (CDX.PortNumber != item.Key)
                                    continue;
                                foreach (KeyValuePair<int, DorveDor> subitem in item.Value)
                                {
                                    ++NumberAxes;
                                    DorveDor buf_cd = subitem.Value;
                                    bool sta = false;
                                    if (!buf_cd.IsOpen)
                                        break;
                                    sta = await buf_cd.SoftwareReset(global::DorveDor.Enums.SWR_CTRL.NORMAL, global::DorveDor.Enums.SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                                    if (!sta)
                                    {
                                        // A rejected reset marks the axis as finished so nothing
                                        // waiting on IsSoftResetFinish is left waiting for it.
                                        buf_cd.IsSoftResetFinish = true;
                                    }
                                    if (sta)
                                    {
                                        await WaitSoftwareReset(buf_cd.Axis + 1);
                                    }
                                }
                                break;
                            }
                        }
                        isSetAll = false;
                    }
                    break;
                case "mnutrSetControlPriorityAll":
                    if (win.wCtrlSource == null || !win.wCtrlSource.IsLoaded)
                    {
                        win.wCtrlSource = new WinCtrlSource(this,CDX, true);
                        win.wCtrlSource.Title = string.Format(DriveMaster.Properties.Resources.控制权选择_0, CDX.Data.Info.ID.RemarkInfo.Value);
                    }
                    if (win.wCtrlSource.WindowState == WindowState.Minimized)
                    {
                        win.wCtrlSource.WindowState = WindowState.Normal;
                    }
                    AddToWindowInfo(win.wCtrlSource, true, CDX.PortNumber, CDX.Axis);
                    Global.gUser.SetControlAuthority(Global.Main.win.wCtrlSource, CDX, (int)gLogin.User.UserType);

                    win.wCtrlSource.Focus();
                    win.wCtrlSource.ShowDialog();
                    break;
                case "mnutrMotorRunModeAll":
                    if (win.wMotorModeMultiCDRA == null || !win.wMotorModeMultiCDRA.IsLoaded)
                    {
                        win.wMotorModeMultiCDRA = new WinMotorModeMultiCDRA(this);
                    }
                    AddToWindowInfo(win.wMotorModeMultiCDRA, true, CDX.PortNumber, CDX.Axis);
                    win.wMotorModeMultiCDRA.ShowDialog();
                    break;
                case "mnutrMonitorValueAll":
                    isDispAllMon = true;
                    WinMonitor wm = new WinMonitor(this, CDX);
                    wm.ShowDialog();
                    break;
                case "mnutrEtherCATMonitorValueAll":
                    if (CDX?.dbName.Contains("CCR_C") ?? false)
                    {
                        LoadCANopenMonitorWindow(true);//打开CANopen监控窗口（所有轴）

                    }
                    else
                    {
                        LoadEtherCATMonitorWindow(true);
                    }
                    break;
                case "mnutrResetDefaultValueAll":
                    {

                        bool isServEnable = false;
                        // The factory reset is refused if any axis on the current port is enabled;
                        // the first one found is named in the message.
                        for (int i = 0; i < lsCDX.Count; i++)
                        {
                            if (lsCDX[i].PortNumber != CDX.PortNumber)
                                continue;
                            if (lsCDX[i].Data.CiA402Sta.Motor == global::DorveDor.Property.DevCiA402Sta.MOTOR.出力中)
                            {
                                isServEnable = true;
                                MessageBox.Show(lsCDX[i].DevName + Properties.Resources.伺服使能中_不能进行恢复参数出厂值操作, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                                break;
                            }
                        }
                        if (isServEnable)
                            break;
                        // 仅在全部恢复期间置位；否则之后的单轴恢复会软复位端口上的所有轴
                        isSetAll = true;
                        WinServoInit servinit = new WinServoInit(this, true);
                        servinit.ShowDialog();
                        isSetAll = false;
                    }
                    break;
                case "mnutrProductInfoAll":

                    // IDs of all axes on the port are read one after another before the info
                    // window opens, so it shows fresh data. The window is shown non-modally,
                    // unlike the other dialogs here.
                    foreach (DorveDor item in dic_CDX[CDX.PortNumber].Values)
                    {
                        await item.IDRead();
                    }
                    if (Global.Main.win.wInfo == null || !Global.Main.win.wInfo.IsLoaded)
                    {
                        win.wInfo = new WinDevInfo(this, CDX, true);
                    }
                    if (win.wInfo.WindowState == WindowState.Minimized)
                    {
                        win.wInfo.WindowState = WindowState.Normal;
                    }
                    AddToWindowInfo(win.wInfo, true, CDX.PortNumber, CDX.Axis);

                    win.wInfo.Focus();
                    win.wInfo.Show();
                    break;
                case "mnutrExpand":
                    mnuExpandAll_Click();
                    break;
                case "mnutrFold":
                    mnuFoldAll_Click();
                    break;
            }

        }

        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resolves the TreeViewItem under the cursor from the clicked element. The menu opens
            // only on device nodes and only if the item can take focus; menu.Tag then carries the
            // device's first axis object.
            var item = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (item != null)
            {
                if (item.Name == "Device")
                {
                    if (item.Focus())
                    {
                        item.IsSelected = true;
                        menu.PlacementTarget = item;
                        menu.IsOpen = true;
                        menu.Visibility = Visibility.Visible;
                        menu.Tag = item.Tag;
                    }
                }
                else
                {
                    menu.Visibility = Visibility.Collapsed;
                }
            }
        }
        private void TrvDevs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem source = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            if (null == source) return;
            // Expansion is toggled only for buttons other than left and right; left and right
            // double clicks leave the expand state to the TreeView.
            if (e.ChangedButton != MouseButton.Right && e.ChangedButton != MouseButton.Left) //#右键双击会导致收缩显示不好看#
            {
                source.IsExpanded = !source.IsExpanded; //PreviewMouseDouble左键双击会导致层级收缩不明显
            }
            source.IsSelected = true;
            source.Focus();
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                    // A left double click on any node goes to MenuClick with that node.
                    MenuClick(source, e);
                    break;
                case MouseButton.Right:
                    if (source.Name == "Device")
                    {
                        menu.Visibility = Visibility.Visible;
                        menu.Tag = source.Tag; 
                    }
                    else
                    {
                        menu.Visibility = Visibility.Collapsed;
                    }
                    break;
            }

        }
        /// <summary>
        /// 关于菜单栏事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MnuAbout_Click(object sender, RoutedEventArgs e)
        {
            WinAbout about = new WinAbout(CDX);
            about.ShowDialog();
        }

        /// <summary>
        /// 授予权限菜单栏事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MnuRightGrant_Click(object sender, RoutedEventArgs e)
        {
            gLogin.ShowAuthority(this);
        }

        /// <summary>
        /// 申请权限菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MnuRequestRight_Click(object sender, RoutedEventArgs e)
        {
            gLogin.ShowApply(this);
        }
        /// <summary>
        /// 注销菜单事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MnuLogout_Click(object sender, RoutedEventArgs e)
        {
            gLogin.Showlogout(this);
        }
        private void mnuSvrParamOffLine_Click(object sender, RoutedEventArgs e)
        {
            // Only one of the online and offline parameter windows can exist, because both use
            // win.wServo; if it is already loaded, a message is shown instead.
            if (win.wServo == null || !win.wServo.IsLoaded)
            {
                // The offline parameter window gets a new DorveDor built with zeros and given the
                // current device's Prop, instead of the live CDX.
                DorveDor cdx = new DorveDor(this, 0, 0);
                cdx.Prop = CDX.Prop;
                win.wServo = new WinServoParam(this, cdx, false);
                Global.gUser.SetControlAuthorityOFF(win.wServo, cdx, (int)gLogin.User.UserType);
                win.wServo.Show();
            }
            else
            {
                MessageBox.Show(Properties.Res.Helper.在线伺服参数和离线伺服参数窗口只能打开一个, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        private void mnuSvrParamCompara_Click(object sender, RoutedEventArgs e)
        {
            ServoParaComparSelectWin wSelect = new ServoParaComparSelectWin(this, CDX);
            wSelect.ShowDialog();
        }
        private void TrvDevs_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks the event handled, then hit-tests at the cursor. Only a hit on a TextBlock
            // (the node label) selects a node or opens the menu; clicks on icons or empty space do
            // nothing.
            e.Handled = true;
            Point pt = e.GetPosition(sender as ItemsControl);  //获取坐标
            HitTestResult result = VisualTreeHelper.HitTest(sender as ItemsControl, pt);
            TextBlock TB = result.VisualHit as TextBlock;
            if (TB != null)
            {
                TreeViewItem O_TreeViewItem = GetParentObject<TreeViewItem>(TB);
                if (O_TreeViewItem != null)
                {
                    O_TreeViewItem.Focus();
                    O_TreeViewItem.IsSelected = true;
                    if (O_TreeViewItem.Name == "Device")
                    {
                        // The menu is placed on the TreeView itself with zero offsets, not on the
                        // node.
                        menu.PlacementTarget = sender as TreeView;
                        menu.IsOpen = true;
                        menu.HorizontalOffset = 0;
                        menu.VerticalOffset = 0;
                        menu.Visibility = Visibility.Visible;
                        menu.Tag = O_TreeViewItem.Tag;
                    }
                    else
                    {
                        menu.Visibility = Visibility.Collapsed;
                    }
                }
            }

        }

        /// <summary> 
        /// 获取父级目标对象 
        /// </summary> 
        /// <typeparam name="T"></typeparam> 
        /// <param name="obj"></param> 
        /// <returns></returns> 
        public T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            // Starts from the parent, so obj itself is never returned, and uses 'is', so
            // subclasses of T also match. Returns null if no ancestor fits.
            DependencyObject ancestor = VisualTreeHelper.GetParent(obj);
            while (ancestor != null)
            {
                if (ancestor is T)
                {
                    return (T)ancestor;
                }
                ancestor = VisualTreeHelper.GetParent(ancestor);
            }
            return null;
        }

        private void mnuFoldAll_Click()
        {
            foreach (var items in trvDevs.Items)
            {
                // Tree items are TreeViewItem objects added directly, so the generator returns the
                // item itself as its container.
                DependencyObject node = trvDevs.ItemContainerGenerator.ContainerFromItem(items);
                CollapseTreeviewItems((TreeViewItem)node);
            }
        }
        private void mnuExpandAll_Click()
        {
            foreach (var items in trvDevs.Items)
            {
                DependencyObject node = trvDevs.ItemContainerGenerator.ContainerFromItem(items);
                ((TreeViewItem)node).ExpandSubtree();
            }
        }
        /// <summary>
        /// Collapses the node and then recurses into its children. Children whose containers have
        /// not been generated yet return null and are skipped.
        /// </summary>
        private void CollapseTreeviewItems(TreeViewItem Item)
        {
            Item.IsExpanded = false;
            foreach (var items in Item.Items)
            {
                DependencyObject node = Item.ItemContainerGenerator.ContainerFromItem(items);
                if (node != null)
                {
                    ((TreeViewItem)node).IsExpanded = false;
                    if (((TreeViewItem)node).HasItems)
                    {
                        CollapseTreeviewItems((TreeViewItem)node);
                    }
                }

            }
        }
        /// <summary>
        /// 控制器软复位命令的轴计数，软复位完成后切断连接
        /// </summary>

        public byte ResetCount { get; set; }


        /// <summary>
        /// 软复位失败的轴数
        /// </summary>

        public byte ResetErrorCount { get; set; }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Any mouse movement over the window drops Topmost, so a window raised to the top does
            // not stay above others.
            this.Topmost = false;
        }

        private void mnuEnableTest_Click(object sender, RoutedEventArgs e)
        {
            // The remaining handlers each open a non-modal tool window for the current CDX, or for
            // the main window in the import/export cases.
            Src.Help.ServoTestView ser = new Src.Help.ServoTestView(CDX);
            ser.Show();
        }

        private void TestSvr_Click(object sender, RoutedEventArgs e)
        {
            Src.ServoParm.Window1 ser = new Src.ServoParm.Window1(CDX);
            ser.Show();
        }

        private void mnuEncoderOriginOffset_Click(object sender, RoutedEventArgs e)
        {
            Src.Encoder.EncoderOriginOffset Off = new Src.Encoder.EncoderOriginOffset(CDX);
            Off.Show();
        }

        private void munSvrAll_Click(object sender, RoutedEventArgs e)
        {
            // The all-parameters entry and the configuration entry below both open the same
            // SvrImportExport window.
            Src.ServoParmAll.SvrImportExport SvrAll = new Src.ServoParmAll.SvrImportExport(this);
            SvrAll.Show();
        }

        private void munConfig_Click(object sender, RoutedEventArgs e)
        {
            Src.ServoParmAll.SvrImportExport Syscon = new Src.ServoParmAll.SvrImportExport(this);
            Syscon.Show();
        }

        private void testRun_Click(object sender, RoutedEventArgs e)
        {
            Src.TryRunOperation.RunTest Test = new Src.TryRunOperation.RunTest(CDX);
            Test.Show();
        }

    }
}
