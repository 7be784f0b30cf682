/*
 * Lets the user connect servo drives in one of three modes: one drive on the chosen serial port, a
 * scan of every port and axis, or offline, where only a database type is picked. The port list is
 * filled when the window opens and rebuilt from the USB insert and remove events of the main
 * window's drive object; those handlers are removed again in Window_Closed. Every drive that
 * connects ends up in two collections of the main window that must stay consistent: Main.dic_CDX,
 * keyed by port number and then by axis, and the flat list Main.lsCDX. The single-connect path
 * fills them through SearchAppointPortDorveDor and SaveDorveDorAndConnectDevice. The scan path
 * fills _lsDevInfo, which a one-second timer pushes into the list view; BtnConnectAll_Click then
 * copies the selected rows across. Both paths finish by setting control rights and calling
 * CheckDeviceAliasesAndSet, which rewrites clashing remarks on the devices.
 */
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties.Res;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace DriveMaster
{
    /// <summary>
    /// WinConnect.xaml 的交互逻辑
    /// </summary>
    public partial class WinConnect : Window, INotifyPropertyChanged
    {
        #region Property

        /// <summary>
        /// Raised so the XAML bindings on SerialPortNames and CurrentSelectedSerialPort, which find
        /// this window through RelativeSource AncestorType=Window, pick up new values.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// An ObservableCollection, so the Clear and Add calls in the constructor and the USB
        /// handlers update the port combo box in place. The setter only matters if the whole
        /// collection is ever replaced.
        /// </summary>
        private ObservableCollection<string> _SerialPortNames = new ObservableCollection<string>();
        public ObservableCollection<string> SerialPortNames
        {
            get { return _SerialPortNames; }
            set
            {
                _SerialPortNames = value;
                OnPropertyChanged("SerialPortNames");
            }
        }

        /// <summary>
        /// Bound TwoWay to the port combo box. It stays null when no port exists, and
        /// BtnConnect_Click refuses to connect in that case.
        /// </summary>
        private string _CurrentSelectedSerialPort = null;
        public string CurrentSelectedSerialPort
        {
            get { return _CurrentSelectedSerialPort; }
            set
            {
                _CurrentSelectedSerialPort = value;
                OnPropertyChanged("CurrentSelectedSerialPort");
            }
        }

        #endregion Property

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private WinSearch ws = null;
        /// <summary>
        /// The owning main window. This dialog clears and refills its CDX, dic_CDX and lsCDX, so
        /// anything the main window had cached there is replaced.
        /// </summary>
        private MainWindow Main;
        /// <summary>
        /// Starts as Main.CDX. SearchAppointPortDorveDor reassigns it to each drive object it
        /// probes, so after a probe it refers to the last drive that was created or reused.
        /// </summary>
        public DorveDor _cdx;
        /// <summary>
        /// The drive object the USB handlers are attached to.
        /// </summary>
        private DorveDor _cdxUsb;
        /// <summary>
        /// Numeric part of each port name, sorted ascending by SearchPort. SearchDorveDor walks it
        /// from the end.
        /// </summary>
        private List<int> _lsPorts = new List<int>();
        /// <summary>
        /// One row per drive found by the scan, bound to the list view by the timer.
        /// BtnConnect_Click also adds the drive it opens and removes earlier rows on the same port.
        /// </summary>
        private List<SearchDevInfo> _lsDevInfo = new List<SearchDevInfo>();
        /// <summary>
        /// Set by SearchDorveDor after each probed axis and cleared by the timer once it has
        /// rebound the list, so a rebind happens only when new data has arrived.
        /// </summary>
        private bool hasDataFinished = false;
        /// <summary>
        /// The ports SearchDorveDor could open, in the order it probes them; only PortNumber is set.
        /// </summary>
        private List<Class_XCOMM> _lsbuf_COMM = new List<Class_XCOMM>();
        /// <summary>
        /// Counts ports whose scan has finished. The timer treats the search as done when this
        /// equals _lsbuf_COMM.Count.
        /// </summary>
        private int num_HasFinishSearch = 0;
        /// <summary>
        /// Read by Window_Closed: while it is false, closing the window counts as cancelling the
        /// connection.
        /// </summary>
        public bool hasConnectSuccess = false;

        /// <summary>
        /// The isReSearch flag hides the offline option, changes how Window_Closed ends the program
        /// and makes UpdateMainWindow update authority for one drive instead of all.
        /// </summary>
        public WinConnect(MainWindow win, bool isReSearch)
        {
            InitializeComponent();

            _isReSearch = isReSearch;
            if (_isReSearch)
            {
                rbOffLine.Visibility = Visibility.Collapsed;
            }

            Main = win;
            _cdx = Main.CDX;
            // The first port is preselected, so Connect works without the user touching the combo
            // box.
            SerialPortNames.Clear();
            foreach (string item in SerialPort.GetPortNames())
            {
                SerialPortNames.Add(item);
            }
            if (SerialPortNames?.Count > 0)
            {
                CurrentSelectedSerialPort = SerialPortNames[0];
            }

            // The handlers are attached to the main window's drive object and detached from that
            // same object in Window_Closed (_cdx is reassigned by the probes).
            _cdxUsb = _cdx;
            _cdx.USBInsertEvent += USBInsertEventHandle;
            _cdx.USBRemoveEvent += USBRemoveEventHandle;
            Title = Properties.Resources.res2;
            // Setting IsChecked raises RadioButton_Checked, which shows the single-connect group
            // and sets the height to 275.
            rbConnectOne.IsChecked = true;
            Topmost = true;
            // Authority is applied after InitializeComponent, because it works on controls of this
            // window.
            Global.gUser.SetControlAuthority(this, _cdx, (int)Main.gLogin.User.UserType);//权限
        }

        /// <summary>
        /// USB插入事件
        /// </summary>
        /// <param name="names"></param>
        private void USBInsertEventHandle(string[] names, string[] InsertItems)
        {
            try
            {
                // Dispatcher.Invoke runs the update on the UI thread, because the collection is
                // bound to a control. Any exception is only logged, with its stack trace.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SerialPortNames.Clear();
                    foreach (string item in names)
                    {
                        SerialPortNames.Add(item);
                    }
                    if (SerialPortNames?.Count > 0)
                    {
                        CurrentSelectedSerialPort = SerialPortNames[0];
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// USB拔出事件
        /// </summary>
        /// <param name="names"></param>
        private void USBRemoveEventHandle(string[] names, string[] InsertItems)
		{
			try
			{
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SerialPortNames.Clear();
                    foreach (string item in names)
                    {
                        SerialPortNames.Add(item);
                    }
                    if (SerialPortNames?.Count > 0)
                    {
                        CurrentSelectedSerialPort = SerialPortNames[0];
                    }
                });
            }
			catch (Exception ex)
			{
                Logger.Error(ex.StackTrace);
            }
		}
        #region 搜索端口、连接驱动器
        /// <summary>
        /// Drops the first three characters of each name and parses the rest, so "COM12" becomes
        /// 12. Convert.ToInt32 throws FormatException for a name whose remainder is not a number.
        /// </summary>
        private void SearchPort()
        {
            _lsPorts.Clear();
            foreach (string name in SerialPort.GetPortNames())
            {
                _lsPorts.Add(Convert.ToInt32(name.Remove(0, 3)));
            }
            // Sorting ascending means the backward loop in SearchDorveDor opens the
            // highest-numbered port first.
            _lsPorts.Sort();
        }

        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CurrentSelectedSerialPort == null)
                {
                    System.Windows.MessageBox.Show(Helper.端口号不正确);
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }
                // The text box stays hidden until the group box is double-clicked, and its default
                // is "0". Only whether the text parses as an int is checked here.
                int buf_ModuleAdress = 0;//模块地址,0-31，默认为 0 地址
                if (!int.TryParse(txtModule.Text, out buf_ModuleAdress))
                {
                    System.Windows.MessageBox.Show(Helper.模块地址输入非法请重新输入);
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }
                if (_isReSearch)
                {
                    Global.ExitThreadPro = true;
                }

                // Every port held by the main window's drives is closed and unsubscribed, so the
                // selected port is free to open in this window.
                foreach (KeyValuePair<int, Dictionary<int, DorveDor>> item in Main.dic_CDX)
                {
                    foreach (KeyValuePair<int, DorveDor> subitem in item.Value)
                    {
                        DorveDor buf_cd = subitem.Value;
                        await buf_cd.CloseCOM();
                        buf_cd.UnSubscription();
                    }
                }
                // Rows from an earlier scan that use the selected port are closed and dropped
                // before the port is opened again.
                for (int i = 0; i < _lsDevInfo.Count; i++)
                {
                    if (CurrentSelectedSerialPort == _lsDevInfo[i].Cdx?.PortName)
                    {
                        await _lsDevInfo[i].Cdx.CloseCOM();
                        _lsDevInfo[i].Cdx.UnSubscription();
                        _lsDevInfo.Remove(_lsDevInfo[i]);
                    }
                }
                // OpenCOM is called on the main window's drive object. On success the main
                // window's collections are cleared, so only drives found by this attempt end up
                // shown.
                if (await _cdx.OpenCOM(CurrentSelectedSerialPort))
                {
                    SearchDevInfo sde = new SearchDevInfo();
                    sde.Cdx = _cdx;
                    _lsDevInfo.Add(sde);
                    Main.lsCDX.Clear();
                    Main.dic_CDX.Clear();
                    Main.CDX = null;
                    // In cmbAxis, index 0 is Auto and index 9 is All; both probe every axis.
                    // Indices 1 to 8 pick one axis through SelectedIndex - 1; for example, Axis 3
                    // sits at index 4 and gives Axis 3.
                    if (cmbAxis.SelectedIndex == 0 || cmbAxis.SelectedIndex == 9)
                    {
                        // The module text is passed as non-null, so only that one module address
                        // is probed. Type 1 makes the probe create a new drive object for each
                        // axis.
                        await SearchAppointPortDorveDor(txtModule.Text, null, 1);

                        // Success is judged by whether the probe added anything to Main.lsCDX, not
                        // by its return value.
                        if (Main.lsCDX.Count > 0)
                        {
                            // The probe leaves _cdx at the last axis it tried, disposed if that axis
                            // did not answer, so the last drive it connected is taken.
                            _cdx = Main.lsCDX.Last();
                            Main.CDX = _cdx;
                            UpdateMainWindow(_cdx);


                            Cursor = System.Windows.Input.Cursors.Arrow;
                            // The same text is written on every exit path of the connect and
                            // search handlers.
                            DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
                            // The flag must be set before Close, because Close runs Window_Closed,
                            // and that handler treats the window as cancelled while the flag is
                            // false.
                            hasConnectSuccess = true;
                            Close();
                        }
                        else
                        {
                            DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
                            System.Windows.MessageBox.Show(Helper.设备连接失败, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                            // After a failed probe the port is closed and unsubscribed again, so
                            // another attempt can open it.
                            await _cdx.CloseCOM();
                            _cdx.UnSubscription();
                            Cursor = System.Windows.Input.Cursors.Arrow;
                        }
                    }
                    else
                    {
                        // Direct connection to one chosen axis and module, with no probing.
                        _cdx.Axis = cmbAxis.SelectedIndex - 1;
                        _cdx.Module = buf_ModuleAdress;
                        bool sta = await _cdx.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT);
                        Logger.Info("Connect, " + _cdx.LastRxStatus);
                        #region 检测DataBaseFile
                        string msg = "";
                        // A database file must be selected for the drive before LoadDatabase. If
                        // that fails, a message is shown and the window stays open.
                        if (!Global.SetDBFile(_cdx, ref msg))
                        {
                            System.Windows.MessageBox.Show(msg);
                            return;
                        }
                        #endregion
                        _cdx.LoadDatabase();
                        if (sta)
                        {
                            hasConnectSuccess = true;
                            _cdx.isDriveProOnLine = true;

                            _cdx.conType = CONNECT_ID.USB;
                            // Version and ID are read before the drive is stored in the main
                            // window's collections and shown in the tree.
                            sta = await _cdx.VersionRead();
                            sta = await _cdx.IDRead();
                            await SaveDorveDorAndConnectDevice(_cdx, 1);
                            UpdateMainWindow(_cdx);


                            Cursor = System.Windows.Input.Cursors.Arrow;
                            DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
                            Close();
                        }
                        else
                        {
                            DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
                            System.Windows.MessageBox.Show(Helper.设备连接失败, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                            await _cdx.CloseCOM();
                            _cdx.UnSubscription();
                            Cursor = System.Windows.Input.Cursors.Arrow;
                        }
                    }
                }
                else
                {
                    // When the port cannot be opened, an existing system config file is deleted
                    // and the baud rate and timeouts held in memory are reset to the fixed values
                    // below.
                    if (System.IO.File.Exists(GlobalToolKit.SYSTEMCONFIG_PATH))
                    {
                        System.IO.File.Delete(GlobalToolKit.SYSTEMCONFIG_PATH);
                        GlobalToolKit.SysConfig.BaudRate = 460800;
                        GlobalToolKit.SysConfig.WriteTimeout = 3000;
                        GlobalToolKit.SysConfig.ReadTimeOut = 7000;
                    }
                    DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
                    System.Windows.MessageBox.Show(Helper.串口打开失败, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
                    Cursor = System.Windows.Input.Cursors.Arrow;
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Probes axes 0 to 7 for one module address, or for modules 0 to 31 when iModuleAdress is
        /// null. Type 1 creates a new drive object per axis. Other types reuse the drives stored in
        /// Main.dic_CDX under portCom.PortNumber, add any missing axes there, and return false if
        /// that port is not present. It returns false only for that case or a failed database
        /// selection; whether any axis connected must be read from Main.lsCDX.
        /// </summary>
        public async Task<bool> SearchAppointPortDorveDor(string iModuleAdress, CommunicationProtocol portCom, int connectType)
        {
            bool sta = false;
            // Exclusive upper bound of the axis loop. It starts at 8 and can be narrowed once a
            // drive reports how many axes it has.
            int circleCout = 8;
            int cntModuleAdressCircle = 1;
            int moduleAdress = 0;
            if (iModuleAdress == null)
            {
                cntModuleAdressCircle = 32;
            }
            else
            {
                // int.Parse throws on text that is not a number; BtnConnect_Click validates the
                // text before calling.
                moduleAdress = int.Parse(iModuleAdress);
            }
            bool isNeedBreak = false;
            // Each probe starts with an empty map of port-and-axis keys, so saved flags from an
            // earlier call cannot stop a drive from being saved.
            dic_ConnectAxis.Clear();
            try
            {
                // The overlay is hidden in the finally block, so it also disappears after an early
                // return or an exception.
                Loading.Visibility = Visibility.Visible;
                Loading.Text.Visibility = Visibility.Collapsed;
                Loading._T.Visibility = Visibility.Visible;//与MAIN进行连接，请稍等
                //根据COM口和设备地址搜索设备并连接上添加MAIN界面
                List<Task> taskList = new List<Task>();
                for (int i_ModuleAdress = 0; i_ModuleAdress < cntModuleAdressCircle; i_ModuleAdress++)
                {
                    // The bound is reset for each module, so an axis count learned from one module
                    // does not limit the next one.
                    circleCout = 8;  //不能写在循环外面
                    bool hasSetNum = false;
                    if (iModuleAdress == null)
                    {
                        moduleAdress = i_ModuleAdress;
                    }
                    // The i_Axsi < 8 test caps the loop at eight axes even after circleCout has
                    // been raised.
                    for (int i_Axsi = 0; i_Axsi < circleCout && i_Axsi < 8; i_Axsi++)
                    {
                        if (connectType == 1)//通过界面连接按钮按键连接
                        {
                            _cdx = new DorveDor(Main, 0, 0);
                            _cdx.Axis = i_Axsi;
                            _cdx.Module = moduleAdress;
                            // Dictionary.Add throws ArgumentException if the same key is already
                            // in the map during this call.
                            dic_ConnectAxis.Add(_cdx.PortNumber + "," + _cdx.Axis, false);
                        }
                        else //搜索时mainwindow加载同时刷新MAIN界面,CDX对象使用原来的，需要更新CDX的驱动器编号，注意：目前MainWindow上暂时还不能做撤销前先保存CDX对象
                        {
                            if (Main.dic_CDX.ContainsKey(portCom.PortNumber))
                            {
                                if (Main.dic_CDX[portCom.PortNumber].ContainsKey(i_Axsi))
                                {
                                    _cdx = Main.dic_CDX[portCom.PortNumber][i_Axsi];
                                    dic_ConnectAxis.Add(_cdx.PortNumber + "," + _cdx.Axis, false);
                                }
                                else
                                {
                                    _cdx = new DorveDor(Main, 0, 0);
                                    _cdx.Module = moduleAdress;
                                    _cdx.Axis = i_Axsi;
                                    dic_ConnectAxis.Add(_cdx.PortNumber + "," + _cdx.Axis, false);
                                    Main.dic_CDX[portCom.PortNumber].Add(_cdx.Axis, _cdx);
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        Loading._T.Text = "Connecting Axis " + (i_Axsi + 1) + "";
                        // Each probed drive is subscribed before Connect. When the connect fails,
                        // that drive object is disposed.
                        _cdx.Subscription();
                        sta = await _cdx.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT);
                        Logger.Info("Connect, " + _cdx.LastRxStatus);
                        if (!sta)
                        {
                            _cdx.Dispose();
                        }
                        else
                        {
                            #region 检测DataBaseFile
                            string msg = "";
                            // A failed database selection aborts the whole probe with false. The
                            // finally block still hides the overlay.
                            if (!Global.SetDBFile(_cdx, ref msg))
                            {
                                System.Windows.MessageBox.Show(msg);
                                return false;
                            }
                            #endregion
                            _cdx.LoadDatabase();
                            if (sta)
                            {
                                _cdx.isDriveProOnLine = true;
                                _cdx.conType = CONNECT_ID.USB;
                                sta = await _cdx.VersionRead();
                                sta = await _cdx.IDRead();
                                if (sta)
                                {
                                    // Narrowing and stopping are skipped whenever any part of this
                                    // null-conditional chain is null.
                                    string DeviceName = _cdx.Data?.Info?.ID?.DeviceName?.Value;
                                    if (DeviceName != null)
                                    {
                                        // A device name containing "S7" sets isNeedBreak. The
                                        // drive is still saved below, then both the axis loop and
                                        // the module loop end.
                                        if (!DeviceName.Contains("S7"))
                                        {
                                            string DevType = _cdx.Data.Info.ID.DeviceType.Value;
                                            int buf_circleCout = 0;
                                            if (DevType.Split('-').Length > 1)
                                            {
                                                // The axis count is the first character after the
                                                // first '-'. For example, type "XX-2YY" gives "2YY"
                                                // and so 2. A character that is not a digit makes
                                                // TryParse return 0, which narrows nothing.
                                                int.TryParse(DevType.Split('-')[1].Substring(0, 1), out buf_circleCout);
                                            }
                                            // When dbFile contains "CDLD", the count is taken from
                                            // the DTypeCDRD table instead. That is the first
                                            // AxisOutputCurrentType entry containing the three
                                            // characters after '-', read at the digit after ':'.
                                            // For example, key "2YY" and entry "2YY:4..." give 4.
                                            if (_cdx.dbFile.Contains("CDLD"))  //V1.0.0.0_Prop_DevTypeCDLD.sqlite
                                            {
                                                global::DorveDor.Database.Database_GetDevTypeCDRDParameter(_cdx, "V1.0.0.0_Prop_DevTypeCDRD", ref _cdx.Data.DTypeCDRD);
                                                string devtype = _cdx.Data.DTypeCDRD[0].AxisOutputCurrentType.Where(x => x.Contains(DevType.Split('-')[1].Substring(0, 3))).FirstOrDefault();
                                                if (devtype != null)
                                                    int.TryParse(devtype.Split(':')[1].Substring(0, 1), out buf_circleCout);
                                            }
                                            // Narrowing happens only for a count other than 0 or
                                            // 8, only once (circleCout is still 8), and never when
                                            // All is chosen. The bound is offset by the current
                                            // axis: a count of 2 first seen at axis 1 gives
                                            // circleCout 3, so axes 1 and 2 are probed.
                                            if (buf_circleCout != 0 && buf_circleCout != 8 && circleCout == 8 && cmbAxis.SelectedIndex != 9)
                                            {
                                                circleCout = buf_circleCout + i_Axsi;
                                                hasSetNum = true;
                                            }
                                        }
                                        else
                                        {
                                            isNeedBreak = true;
                                        }
                                    }
                                }


                                // Only types 1 and 3 store drives in the main window's
                                // collections. A drive not yet saved is saved directly. Otherwise
                                // every port-and-axis key still marked unsaved whose drive is
                                // already in Main.dic_CDX is saved.
                                if (connectType == 1 || connectType == 3)
                                {
                                    if (!dic_ConnectAxis[_cdx.PortNumber + "," + _cdx.Axis])
                                    {
                                        await SaveDorveDorAndConnectDevice(_cdx, connectType);
                                    }
                                    else
                                    {
                                        foreach (KeyValuePair<string, bool> item in dic_ConnectAxis)
                                        {
                                            if (!item.Value)
                                            {
                                                string[] buf_COMAndAxis = item.Key.Split(',');
                                                int outCom = 0;
                                                int outAxis = 0;
                                                int.TryParse(buf_COMAndAxis[0], out outCom);
                                                int.TryParse(buf_COMAndAxis[1], out outAxis);
                                                // The key is split back into port and axis. For
                                                // example, "3,1" gives port 3, axis 1. Keys that do
                                                // not resolve to a stored drive are skipped.
                                                if (Main.dic_CDX.ContainsKey(outCom) && Main.dic_CDX[outCom].ContainsKey(outAxis))
                                                {
                                                    await SaveDorveDorAndConnectDevice(Main.dic_CDX[outCom][outAxis], connectType);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (isNeedBreak)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (hasSetNum)
                                {
                                    circleCout++;
                                }
                            }
                        }
                    }
                    if (isNeedBreak)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Loading.Visibility = Visibility.Collapsed;
            }
            // True is returned even if no axis connected; callers check Main.lsCDX instead.
            return true;
        }
        /// <summary>
        /// 保存驱动和连接设备
        /// </summary>
        /// <param name="_cdx"></param>
        /// <param name="connectType">0是串口或者USB下多驱扫描 1,使用TextBox打开，FindMinDevice打开 3：是扫描功能（串口）</param>
        private async Task<bool> SaveDorveDorAndConnectDevice(DorveDor _cdx, int connectType)
        {
            dic_ConnectAxis[_cdx.PortNumber + "," + _cdx.Axis] = true;
            // Initialisation runs before the drive is inserted into the main window's collections.
            await Global.DorveDor_InitAsync(_cdx, connectType);
            _cdx.isNeedUpdateData = true;
            // A new port gets its own axis dictionary. LoadMonitorUnitSel is called only in the
            // other branch, when the port was already present.
            if (!Main.dic_CDX.ContainsKey(_cdx.PortNumber))
            {
                Dictionary<int, DorveDor> buf_dic = new Dictionary<int, DorveDor>();
                buf_dic.Add(_cdx.Axis, _cdx);
                Main.dic_CDX.Add(_cdx.PortNumber, buf_dic);
            }
            else
            {
                if (Main.dic_CDX[_cdx.PortNumber].ContainsKey(_cdx.Axis))
                {
                    Main.dic_CDX[_cdx.PortNumber].Remove(_cdx.Axis);
                    // The loop runs backwards so RemoveAt does not shift entries that still have
                    // to be checked.
                    for (int i = Main.lsCDX.Count - 1; i >= 0; i--)
                    {
                        if (Main.lsCDX[i].PortNumber == _cdx.PortNumber && _cdx.Axis == Main.lsCDX[i].Axis)
                        {
                            Main.lsCDX.RemoveAt(i);
                        }
                    }
                }
                Main.dic_CDX[_cdx.PortNumber].Add(_cdx.Axis, _cdx);//_cdx.Axis可能为0和1，与list数量无关，无法算得唯一值
                Global.LoadMonitorUnitSel(_cdx);
            }
            // Appended in both branches, after any older entry for the same port and axis has been
            // removed.
            Main.lsCDX.Add(_cdx);
            return true;
        }

        /// <summary>
        /// 更新主界面驱动器信息
        /// </summary>
        /// <param name="_cdx"></param>
        private void UpdateMainWindow(DorveDor _cdx)
        {
            Main.IsDriveProOnLine = true;//这条要在后面改变，否则可能出现找不到MAIN的CDX
            // A FunUser of zero or less is clamped to 0, and the drive's Prop and the status-bar
            // user text follow it.
            if (Global.FunUser <= 0)//debug模式下使用超级用户连接
            {
                Global.FunUser = 0;
                _cdx.Prop = 0;
                Main.sbiUser.Content = Main.SwitchUser2Disp(Global.FunUser);
            }
            // An EtherCAT master controller, together with a database name containing "CCR_C",
            // gives control right 5 (CANopen, as MainWindow and ucDeviceStatus take it). In every
            // other case the controller enum value itself is used.
            if (_cdx != null && _cdx.Data?.MonSta?.SysInter?.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master && _cdx?.dbName?.Contains("CCR_C") == true)
            {
                Main.ControlRight = 5;//CANopen
            }
            else
            {
                Main.ControlRight = (int)_cdx.Data.MonSta.SysInter.Controler;
            }
            Main.AddDevToTreeView(_cdx);
            // The first connection updates authority for all controls. In re-search mode only the
            // controls for this drive are updated.
            if (!_isReSearch)
            {
                Global.gUser.UpdateUserAuthorityAll((int)Main.gLogin.User.UserType);
            }
            else
            {
                Global.gUser.UpdateUserAuthority((int)Main.gLogin.User.UserType, _cdx);
            }
            CheckDeviceAliasesAndSet();
        }

        /// <summary>
        /// Runs on the background thread that the scan and connect-all handlers start. ShowDialog
        /// blocks only that thread. Any exception is reported with its stack trace in a message
        /// box.
        /// </summary>
        private void UpdateDlg(object obj)
        {
            try
            {
                LoadingFrm v = new LoadingFrm();
                v.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("UpdateDlg:" + ex?.StackTrace);
            }
        }

        /// <summary>
        /// 连接 选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnConnectAll_Click(object sender, RoutedEventArgs e)
        {
            Cursor = System.Windows.Input.Cursors.Wait;
            Main.dic_CDX.Clear();
            Main.lsCDX.Clear();

            Thread ThreadDlg = null; //开对话框
            if (ThreadDlg != null && ThreadDlg.ThreadState != System.Threading.ThreadState.Stopped)
            {
                ThreadDlg.Abort();
                Thread.Sleep(500);
            }
            // The loading dialog runs on its own background thread, so it keeps updating while
            // this handler awaits on the UI thread, and it does not keep the process alive.
            ThreadDlg = new Thread(new ParameterizedThreadStart(UpdateDlg));
            ThreadDlg.Priority = ThreadPriority.Normal;
            ThreadDlg.IsBackground = true;
            ThreadDlg.Start(this);
            DisplayProgressSingle.GetInstance().Text = "正在连接";
            for (int i = 0; i != _lsDevInfo.Count; i++)
            {
                if (_lsDevInfo[i].Selected)
                {
                    // The first selected row becomes the current drive: after a search Main.CDX
                    // still holds the drive from before it.
                    if (Main.lsCDX.Count == 0)
                    {
                        Main.CDX = _lsDevInfo[i].Cdx;
                    }
                    DorveDor dorveDor = _lsDevInfo[i].Cdx;
                    // DorveDor.COM is left on the last port searched, and the search dropped the
                    // row's subscription.
                    if (dorveDor.PortNumber != int.Parse(_lsDevInfo[i].ComPort.Substring(3)))
                    {
                        await dorveDor.OpenCOM("COM" + int.Parse(_lsDevInfo[i].ComPort.Substring(3)));
                    }
                    dorveDor.Subscription();
                    dorveDor.isNeedUpdateData = true;
                    hasConnectSuccess = true;
                    await Global.DorveDor_InitAsync(dorveDor, 1);
                    if (!Main.dic_CDX.ContainsKey(int.Parse(_lsDevInfo[i].ComPort.Substring(3))))
                    {
                        Dictionary<int, DorveDor> buf_dic = new Dictionary<int, DorveDor>();
                        buf_dic.Add(_lsDevInfo[i].AxisAddrss, dorveDor);
                        Main.dic_CDX.Add(int.Parse(_lsDevInfo[i].ComPort.Substring(3)), buf_dic);
                    }
                    else
                    {
                        Main.dic_CDX[int.Parse(_lsDevInfo[i].ComPort.Substring(3))].Add(_lsDevInfo[i].AxisAddrss, dorveDor);
                    }
                    Main.lsCDX.Add(dorveDor);
                }
                else
                {
                    // No CloseCOM here: the port is the one DorveDor.COM shares with the rows
                    // being connected.
                    _lsDevInfo[i].Cdx.UnSubscription();
                }
            }

            // Main.CDX is non-null only if at least one row was selected, so with no selection the
            // tree, rights and remarks are left untouched.
            if (Main.CDX != null)
            {
                Global.gUser.UpdateUserAuthorityAll((int)Main.gLogin.User.UserType);
                Main.AddDevToTreeView(Main.CDX);
                Main.IsDriveProOnLine = true;

                if (Main?.CDX?.Data?.MonSta?.SysInter?.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master && Main?.CDX?.dbName?.Contains("CCR_C") == true)
                {
                    Main.ControlRight = 5;//CANopen
                }
                else
                {
                    Main.ControlRight = (int)Main.CDX.Data.MonSta.SysInter.Controler;
                }
                CheckDeviceAliasesAndSet();
            }
            Cursor = System.Windows.Input.Cursors.Arrow;
            DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
            Close();
        }

        /// <summary>
        /// 检测设备名称重复
        /// </summary>
        private async void CheckDeviceAliasesAndSet()
        {
            string str_buf = "";
            for (int i = 0; i < Main.lsCDX.Count; i++)
            {
                if (Main.lsCDX[i].Data.Info.ID.RemarkInfo.Value != "")
                {
                    for (int j = i + 1; j < Main.lsCDX.Count; j++)
                    {
                        str_buf = Main.lsCDX[j].Data.Info.ID.RemarkInfo.Value;
                        // Only drives after i are compared, and only when they sit on a different
                        // port.
                        if (Main.lsCDX[i].Data.Info.ID.RemarkInfo.Value == str_buf && Main.lsCDX[i].PortNumber != Main.lsCDX[j].PortNumber)
                        {
                            // With a '-', the last character is parsed as a digit and increased.
                            // For example, "AB-0" becomes "AB-1" and "AB-9" becomes "AB-10", while
                            // a non-digit last character reads as 0, so "AB-x" becomes "AB-1". The
                            // outer index is then reset and the inner loop left, so the outer scan
                            // runs again with the new name.
                            if (Main.lsCDX[j].Data.Info.ID.RemarkInfo.Value.Contains("-"))
                            {
                                int buf_dd = 0;
                                int.TryParse(str_buf.Substring(str_buf.Length - 1, 1), out buf_dd);
                                str_buf = str_buf.Substring(0, str_buf.Length - 1) + (buf_dd + 1).ToString();
                                await Main.lsCDX[j].IDWrite(ID_WR_CODE.REMARK, Main.lsCDX[j].Data.lstIDDatabaseMap[15].Num_Private, str_buf);
                                Main.lsCDX[j].Data.Info.ID.RemarkInfo.Value = str_buf;
                                i = 0;
                                break;
                            }
                            else
                            {
                                // A clashing remark with no '-' gets "-0" appended; for example,
                                // "Left" becomes "Left-0".
                                await Main.lsCDX[j].IDWrite(ID_WR_CODE.REMARK, Main.lsCDX[j].Data.lstIDDatabaseMap[15].Num_Private, str_buf + "-0");
                                Main.lsCDX[j].Data.Info.ID.RemarkInfo.Value = str_buf + "-0";
                            }
                        }
                    }
                }
                else
                {
                    // A drive with an empty remark gets a default taken from its device name. The
                    // first match in this order wins, so a name containing both "CCR" and "RD"
                    // gets "CCR-0".
                    if (Main.lsCDX[i].Data.Info.ID.DeviceName.Value.Contains("CCR"))
                    {
                        str_buf = "CCR-0";
                    }
                    else if (Main.lsCDX[i].Data.Info.ID.DeviceName.Value.Contains("S7"))
                    {
                        str_buf = "CDS7-0";
                    }
                    else if (Main.lsCDX[i].Data.Info.ID.DeviceName.Value.Contains("RA"))
                    {
                        str_buf = "CDRA-0";
                    }
                    else if (Main.lsCDX[i].Data.Info.ID.DeviceName.Value.Contains("RD"))
                    {
                        str_buf = "CDRD-0";
                    }
                    else
                    {
                        str_buf = "CD-0";
                    }
                    // The default's last digit is raised once for each later drive on another port
                    // that already uses it. For example, "CDRD-0" taken elsewhere becomes
                    // "CDRD-1".
                    for (int j = i + 1; j < Main.lsCDX.Count; j++)
                    {
                        if (str_buf == Main.lsCDX[j].Data.Info.ID.RemarkInfo.Value && Main.lsCDX[i].PortNumber != Main.lsCDX[j].PortNumber)
                        {
                            int buf_dd = 0;
                            int.TryParse(str_buf.Substring(str_buf.Length - 1, 1), out buf_dd);
                            str_buf = str_buf.Substring(0, str_buf.Length - 1) + (buf_dd + 1).ToString();
                        }
                    }
                    await Main.lsCDX[i].IDWrite(ID_WR_CODE.REMARK, Main.lsCDX[i].Data.lstIDDatabaseMap[15].Num_Private, str_buf);
                    Main.lsCDX[i].Data.Info.ID.RemarkInfo.Value = str_buf;
                }
            }
        }
        #endregion

        /// <summary>
        /// 搜索设备 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSearchAllDevice_Click(object sender, RoutedEventArgs e)
        {
            if (_isReSearch)
            {
                Global.ExitThreadPro = true;
            }
            // The scan opens every port itself, so ports held by the main window's drives are
            // closed first.
            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> item in Main.dic_CDX)//让搜索确定每一个COM口不被使用
            {
                foreach (KeyValuePair<int, DorveDor> subitem in item.Value)
                {
                    DorveDor cd = subitem.Value;
                    await cd.CloseCOM();
                    cd.UnSubscription();
                }
            }
            Thread ThreadDlg = null; //开对话框
            if (ThreadDlg != null && ThreadDlg.ThreadState != System.Threading.ThreadState.Stopped)
            {
                ThreadDlg.Abort();
                Thread.Sleep(500);
            }
            ThreadDlg = new Thread(new ParameterizedThreadStart(UpdateDlg));
            ThreadDlg.Priority = ThreadPriority.Normal;
            ThreadDlg.IsBackground = true;
            ThreadDlg.Start(this);
            DisplayProgressSingle.GetInstance().Text = "正在搜索";
            // Both button areas stay disabled until the timer sees that every port has finished.
            gd_button.IsEnabled = false;
            btnSearchAllDevice.IsEnabled = false;
            btnSearchAllDevice.Background = Brushes.LightGray;
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
            SearchPort();
            SearchDorveDor();
        }

        /// <summary>
        /// Runs every second on the UI thread. Connect is enabled exactly when any row exists. A
        /// rebind happens only after new data, and hasDataFinished is then cleared.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (num_HasFinishSearch == _lsbuf_COMM.Count)
            {
                lbInfo.Content = Helper.搜索完毕;
                gd_button.IsEnabled = true;
                btnSearchAllDevice.IsEnabled = true;
            }

            if (_lsDevInfo.Count > 0)
            {
                btnConnectAll.IsEnabled = true;
            }
            else
            {
                btnConnectAll.IsEnabled = false;
            }
            if (hasDataFinished)
            {
                // _lsDevInfo is a plain List, so the ItemsSource is set to null and back to force
                // the view to read it again.
                spDevs.ItemsSource = null;
                spDevs.ItemsSource = _lsDevInfo;
                hasDataFinished = false;
                for (int i = 0; i < _lsDevInfo.Count; i++)
                {
                    // Rows with a remark are kept. An empty remark on a type longer than four
                    // characters becomes the first four characters plus "_" and the row index: for
                    // example, "ABCDE-1" in row 2 gives "ABCD_2".
                    if (_lsDevInfo[i].RemarkInfo != "")
                    {
                        continue;
                    }
                    else
                    {
                        if (_lsDevInfo[i].DevType.Length > 4)
                        {
                            _lsDevInfo[i].RemarkInfo = _lsDevInfo[i].DevType.Substring(0, 4) + "_" + i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes and clears earlier connections, opens every port in _lsPorts from the highest
        /// number down, then clears the rows and the main window's collections. Each entry of
        /// _lsbuf_COMM is then probed on axes 0 to 7 with new drive objects. Progress, rows and the
        /// finished count are updated per axis and per port for the timer to show.
        /// </summary>
        private async void SearchDorveDor()
        {
            spDevs.ItemsSource = null;
            for (int i = 0; i < _lsbuf_COMM.Count; i++)
            {
                _lsbuf_COMM[i].Close();
            }
            _lsbuf_COMM.Clear();

            for (int i_PortNumber = _lsPorts.Count - 1; i_PortNumber >= 0; i_PortNumber--)
            {
                DorveDor _cdxTmpbuf = new DorveDor(Main, 0, 0);
                // Every drive object shares the one port of DorveDor.COM, so a port that opens is
                // only listed here and is opened again when its turn comes below.
                if (await _cdxTmpbuf.OpenCOM(string.Format("COM{0}", _lsPorts[i_PortNumber])))//COM口打开
                {
                    _lsbuf_COMM.Add(new Class_XCOMM() { PortNumber = _lsPorts[i_PortNumber] });
                }
            }
            _lsDevInfo.Clear();
            Main.dic_CDX.Clear();
            Main.lsCDX.Clear();
            num_HasFinishSearch = 0;
            // buf_num copies the loop index, so the lambdas passed to Dispatcher.Invoke capture a
            // fixed value rather than the shared loop variable.
            for (int i = 0; i < _lsbuf_COMM.Count; i++)
            {
                int buf_num = i;
                await DorveDor.COM.Open("COM" + _lsbuf_COMM[buf_num].PortNumber);
                tbCom.Dispatcher.Invoke(() => tbCom.Text = "COM" + _lsbuf_COMM[buf_num].PortNumber.ToString());
                pb.Dispatcher.Invoke(() => pb.Value = 1);
                tbPercent.Dispatcher.Invoke(() => { return tbPercent.Text = pb.Value + "%"; });
                lbInfo.Dispatcher.Invoke(() => { return lbInfo.Content = Helper.正在搜索 + "COM" + _lsbuf_COMM[buf_num].PortNumber.ToString(); });
                bool isNeedBreak = false;
                int circleCout = 8;
                bool hasSetNum = false;
                for (int i_Axsi = 0; i_Axsi < circleCout && i_Axsi < 8; i_Axsi++)
                {
                    DorveDor _cdxTmp = new DorveDor(Main, 0, i_Axsi);
                    _cdxTmp.Axis = i_Axsi;
                    // A reply reaches a drive object only through its own subscription. The probe
                    // holds it while it runs; BtnConnectAll_Click subscribes the rows it connects.
                    _cdxTmp.Subscription();
                    bool ret = await _cdxTmp.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT);
                    Logger.Info("Connect, " + _cdxTmp.LastRxStatus);
                    #region 检测DataBaseFile
                    string msg = "";
                    // Only an axis that answered is checked. A failure returns from the whole
                    // scan, so the finished count stays below the port count and the timer does
                    // not report completion.
                    if (ret && !Global.SetDBFile(_cdxTmp, ref msg))
                    {
                        System.Windows.MessageBox.Show(msg);
                        return;
                    }
                    #endregion
                    // Progress runs 12 points per axis. A failed axis n shows 13 + 12n: for
                    // example, axis 3 shows 49%. Once the bound has been narrowed, each failed
                    // axis raises it by one, so the scan continues past non-responding addresses.
                    if (!ret)
                    {
                        _cdxTmp.UnSubscription();
                        pb.Dispatcher.Invoke(() => pb.Value = 13 + 12 * i_Axsi);
                        tbPercent.Dispatcher.Invoke(() => { return tbPercent.Text = pb.Value + "%"; });
                        if (hasSetNum)
                        {
                            circleCout++;
                        }
                        continue;
                    }

                    pb.Dispatcher.Invoke(() => pb.Value = 6 + 12 * i_Axsi);
                    tbPercent.Dispatcher.Invoke(() => { return tbPercent.Text = pb.Value + "%"; });
                    _cdxTmp.isDriveProOnLine = true;
                    ret = await _cdxTmp.VersionRead();
                    ret = await _cdxTmp.IDRead();
                    if (ret)
                    {
                        // NUL padding is trimmed first, then whitespace.
                        string DevType = _cdxTmp.Data.Info.Connection.DeviceType?.Trim(new char[] { '\0' }).Trim();
                        if (DevType != null)
                        {
                            string strDevType = DevType.Split('-')[0];
                            // Only types whose first segment contains "CDR" or "CCR" narrow the
                            // axis count, read from the digit after '-' as in
                            // SearchAppointPortDorveDor. Any other type stops the scan of this
                            // port after this row is added.
                            if (strDevType.Contains("CDR") || strDevType.Contains("CCR"))
                            {
                                int buf_circleCout = 0;
                                int.TryParse(DevType.Split('-')[1].Substring(0, 1), out buf_circleCout);
                                if (buf_circleCout != 0 && buf_circleCout != 8 && circleCout == 8)
                                {
                                    circleCout = buf_circleCout + i_Axsi;
                                    hasSetNum = true;
                                }
                            }
                            else
                            {
                                isNeedBreak = true;
                            }
                        }

                        // The row's remark box writes through entry 15 of this map
                        // (TextBox_TextChanged), so it is read before the row is listed.
                        global::DorveDor.Database.Database_IdDataBaseMap(_cdxTmp, "V1.0.0.0_Prop_IdDataBaseMap", _cdxTmp.Data.lstIDDatabaseMap);
                        SearchDevInfo buf_sdi = new SearchDevInfo();
                        // ToString("00") pads the number, so port 5 becomes "COM05".
                        // BtnConnectAll_Click parses it back with Substring(3).
                        buf_sdi.ComPort = "COM" + _lsbuf_COMM[buf_num].PortNumber.ToString("00");
                        buf_sdi.DevName = _cdxTmp.Data.Info.ID.DeviceName.Value;
                        buf_sdi.RemarkInfo = _cdxTmp.Data.Info.ID.RemarkInfo.Value;
                        buf_sdi.DevType = _cdxTmp.Data.Info.Connection?.DeviceType?.Trim(new char[] { '\0' }).Trim();
                        buf_sdi.DevSN = _cdxTmp.Data.Info.ID.SerialNumber.Value;
                        buf_sdi.AxisAddrss = i_Axsi;
                        // Rows from the last port probed start selected, matching the
                        // one-port-only rule in CheckBox_Click.
                        if (i == _lsbuf_COMM.Count - 1)
                        {
                            buf_sdi.Selected = true;
                        }
                        buf_sdi.Cdx = _cdxTmp;
                        _lsDevInfo.Add(buf_sdi);
                    }
                    pb.Dispatcher.Invoke(() => pb.Value = 13 + 12 * i_Axsi);
                    tbPercent.Dispatcher.Invoke(() => { return tbPercent.Text = pb.Value + "%"; });
                    // Set after every probed axis, whether or not it answered, so the timer
                    // rebinds as the scan advances.
                    hasDataFinished = true;
                    _cdxTmp.UnSubscription();
                    if (isNeedBreak)
                    {
                        break;
                    }
                }
                pb.Dispatcher.Invoke(() => pb.Value = 100);
                tbPercent.Dispatcher.Invoke(() => { return tbPercent.Text = pb.Value + "%"; });
                num_HasFinishSearch++;
            }
            DisplayProgressSingle.GetInstance().Text = "CLOSEWINDOW";
        }

        #region 窗体返回
        /// <summary>
        /// The USB handlers must come off the drive object they were attached to. When
        /// Main.win.wMain is non-null and this is not a re-search, the application shuts down
        /// whether or not a connection succeeded. Otherwise an unsuccessful close only closes this
        /// window, or kills the process when Main.win.wMain is null.
        /// </summary>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            _cdxUsb.USBInsertEvent -= USBInsertEventHandle;
            _cdxUsb.USBRemoveEvent -= USBRemoveEventHandle;

            if (Main.win.wMain != null && _isReSearch == false)
            {
                Topmost = false;
                Close();
                Global.ExitThreadPro = true;
                System.Windows.Application.Current.Shutdown();
            }
            else if (!hasConnectSuccess)//不连接
            {
                if (Main.win.wMain != null)
                    Close();
                else
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
        #endregion

        #region 辨别

        /// <summary>
        /// The button's Tag is bound to the row's Cdx, and Search is sent to that drive with the
        /// SEARCH_CODE value used here. A button without a drive in its Tag does nothing.
        /// </summary>
        private void BtnIdentify_Click(object sender, RoutedEventArgs e)
        {
            Button buf_btn = sender as Button;
            if (buf_btn == null || buf_btn.Tag == null) return;
            DorveDor iDevice = buf_btn.Tag as DorveDor;
            if (iDevice != null)
            {
                iDevice.Search(SEARCH_CODE.闪烁LED);
            }
        }
        #endregion

        /// <summary>
        /// Walks up the visual tree starting from the parent of v, never v itself, and returns the
        /// first ListViewItem. It returns null when none is found.
        /// </summary>
        ListViewItem GetParent(Visual v)
        {
            while (v != null)
            {
                v = VisualTreeHelper.GetParent(v) as Visual;
                if (v is ListViewItem)
                    break;
            }
            return v as ListViewItem;
        }

        /// <summary>
        /// Checking a row clears the selection on rows of every other port, so the connect-all
        /// button only ever takes drives from one port. The connect-all button is enabled exactly
        /// when at least one row remains selected.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            ListViewItem item = GetParent(e.Source as Visual);
            SearchDevInfo buf_sdi = item.Content as SearchDevInfo;
            CheckBox cb = sender as CheckBox;

            if (cb.IsChecked == true)
            {
                for (int i = 0; i < _lsDevInfo.Count; i++)
                {
                    if (_lsDevInfo[i].Selected && buf_sdi.ComPort != _lsDevInfo[i].ComPort)
                    {
                        _lsDevInfo[i].Selected = false;
                    }
                }
            }
            bool buf_select = true;
            for (int i = 0; i < _lsDevInfo.Count; i++)
            {
                if (_lsDevInfo[i].Selected)
                {
                    buf_select = false;
                    break;
                }
            }
            if (buf_select)
            {
                btnConnectAll.IsEnabled = false;
            }
            else
            {
                btnConnectAll.IsEnabled = true;
            }
        }

        #region 串口连接窗口切换
        /// <summary>
        /// Offline shows the database-type combo box and the OK button at height 215. Single
        /// connect uses 275, and search uses 555 so the list fits.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (rbOffLine.IsChecked == true)
            {
                gbConnectMulti.Visibility = Visibility.Collapsed;
                gbConnectOne.Visibility = Visibility.Collapsed;
                btnOK.Visibility = Visibility.Visible;
                btnOK.Content = Properties.Resources.确定;
                Height = 215;
                Width = 664;
                CDtype.Visibility = Visibility.Visible;
            }
            else if (rbConnectOne.IsChecked == true)
            {
                gbConnectMulti.Visibility = Visibility.Collapsed;
                gbConnectOne.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Collapsed;
                Height = 275;
                Width = 664;
                CDtype.Visibility = Visibility.Collapsed;
            }
            else
            {
                gbConnectOne.Visibility = Visibility.Collapsed;
                gbConnectMulti.Visibility = Visibility.Visible;
                btnOK.Visibility = Visibility.Collapsed;
                Height = 555;
                Width = 664;
                CDtype.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        /// <summary>
        /// Module and axis controls are hidden by default, so Connect normally uses module "0" and
        /// Auto.
        /// </summary>
        private void GbConnectOne_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lbModule.Visibility == Visibility.Collapsed)
            {
                lbModule.Visibility = Visibility.Visible;
                txtModule.Visibility = Visibility.Visible;
                lbAxis.Visibility = Visibility.Visible;
                cmbAxis.Visibility = Visibility.Visible;
            }
            else
            {
                lbModule.Visibility = Visibility.Collapsed;
                txtModule.Visibility = Visibility.Collapsed;
                lbAxis.Visibility = Visibility.Collapsed;
                cmbAxis.Visibility = Visibility.Collapsed;
            }
        }
        private bool _isReSearch = false;
        /// <summary>
        /// Every keystroke writes the remark to the drive of the text box's own row, using entry 15
        /// of lstIDDatabaseMap. Text set by the timer's rebind or its default remark changes a box
        /// that does not have the keyboard focus, and is not written.
        /// </summary>
        private async void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            DataRowView drv = spDevs.SelectedItem as DataRowView;
            if (!tb.IsKeyboardFocused)
            {
                return;
            }
            SearchDevInfo sdi = (SearchDevInfo)tb.DataContext;
            await sdi.Cdx.IDWrite(ID_WR_CODE.REMARK, sdi.Cdx.Data.lstIDDatabaseMap[15].Num_Private, tb.Text);
        }

        /// <summary>
        /// Selects the row whose data the text box shows.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            object buf_data = (sender as TextBox).DataContext;
            spDevs.SelectedItem = buf_data;
        }

        #region 手动模式
        /// <summary>
        /// 离线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Global.DistinguishSetDBFile(CDtype.SelectedIndex, _cdx);
            hasConnectSuccess = true;
            Close();
        }
        #endregion

        private void SpDevs_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            spDevs.SelectedItem = sender as ListBoxItem;
        }
        /// <summary>
        /// Maps a "port,axis" key, such as "3,1", to whether that drive has been saved.
        /// SearchAppointPortDorveDor clears it and SaveDorveDorAndConnectDevice sets the entries
        /// to true.
        /// </summary>
        private Dictionary<string, bool> dic_ConnectAxis = new Dictionary<string, bool>();
    }
}
