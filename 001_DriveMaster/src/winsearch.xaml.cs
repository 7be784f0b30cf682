/*
 * Searches every serial port for drives and lets the user connect to the chosen ones. On open,
 * SearchDorveDor closes the existing connections, empties Global.Main.dic_CDX and lsCDX, then
 * probes axes 0 to 7 on each port and adds each axis whose ID read succeeds to _lsDevInfo. A
 * one-second DispatcherTimer copies that list into spDevs and enables the buttons only while no
 * search runs and at least one device is selected. BtnConnect_Click then rebuilds dic_CDX, keyed
 * by port number and then axis, and lsCDX from the selected rows, making the first one
 * Global.Main.CDX.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using NLog;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DriveMaster
{
    /// <summary>
    /// Interaction logic for WinSearch.xaml
    /// </summary>
    public partial class WinSearch : Window
    {
        #region Field

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Port numbers parsed from names such as "COM3", sorted ascending but probed from the
        /// highest down.
        /// </summary>
        List<int> _lsPorts = new List<int>();
        List<SearchDevInfo> _lsDevInfo = new List<SearchDevInfo>();
        /// <summary>
        /// Set by the search after each answering axis and cleared by the timer once it has rebound
        /// the list.
        /// </summary>
        bool bHasDataFinished = false;
        bool bIsStartSearch = false;
        /// <summary>
        /// True until at least one found device is selected; updated by the search and by
        /// CheckBox_Click.
        /// </summary>
        bool bHasNoSelected = true;  //未选中驱动器
        #endregion Field

        public WinSearch()
        {
            InitializeComponent();

            this.Title = DriveMaster.Properties.Res.Helper.搜索伺服驱动器;

            EnumSerialPorts();
        }

        #region Methods

        /// <summary>
        /// Enumerate All SerialPort.
        /// </summary>
        void EnumSerialPorts()
        {
            // SearchDorveDor is async void, so the timer below starts without waiting for the
            // search to end, and the buttons stay off until a tick sees the search finished with a
            // selection.
            gd_button.IsEnabled = false;
            SearchDorveDor();

            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
            // Stops the timer when the window closes so its ticks no longer touch the controls.
            this.Closed += (s, e) => dispatcherTimer.Stop();
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (bHasDataFinished)
            {
                // Setting ItemsSource to null first forces the list to be re-read; assigning the
                // same list instance again would not refresh the view.
                spDevs.ItemsSource = null;
                spDevs.ItemsSource = _lsDevInfo;
                bHasDataFinished = false;
            }

            if (bIsStartSearch || bHasNoSelected)
            {
                gd_button.IsEnabled = false;
            }
            else
            {
                gd_button.IsEnabled = true;
            }
        }

        async void SearchDorveDor()
        {
            spDevs.Items.Clear();

            // Only the first axis of each port closes the port and unsubscribes, then break moves
            // on to the next port.
            foreach (var item in Global.Main.dic_CDX)
            {
                if (item.Value.Keys.Count > 0)
                {
                    foreach (var axis in item.Value)
                    {
                        await axis.Value.CloseCOM();
                        axis.Value.UnSubscription();
                        break;
                    }
                }
            }

            _lsPorts.Clear();
            foreach (string scom in SerialPort.GetPortNames())
            {
                // Strips the three-letter prefix, so "COM12" becomes 12.
                _lsPorts.Add(Convert.ToInt32(scom.Remove(0, 3)));
            }
            _lsPorts.Sort();

            Global.Main.dic_CDX.Clear();
            Global.Main.lsCDX.Clear();
            bIsStartSearch = true;
            DorveDor _cdxTmp;

            // The progress bar restarts at 1 for each port.
            for (int i = _lsPorts.Count - 1; i >= 0; i--)
            {
                this.tbCom.Dispatcher.Invoke(new Func<string>(() => this.tbCom.Text = "COM" + _lsPorts[i].ToString()));
                pb.Dispatcher.Invoke(new Func<double>(() => pb.Value = 1));
                tbPercent.Dispatcher.Invoke(new Func<string>(() => tbPercent.Text = pb.Value.ToString() + "%"));
                lbInfo.Dispatcher.Invoke(new Func<object>(() => lbInfo.Content = DriveMaster.Properties.Res.Helper.正在搜索 + "COM" + _lsPorts[i].ToString()));

                for (int i_Axsi = 0; i_Axsi < 8; i_Axsi++)
                {
                    _cdxTmp = new DorveDor(Global.Main, 0, i_Axsi);

                    // Only the axis-0 instance closes, opens and subscribes the port; if it cannot
                    // open, break skips all eight axes of that port, and later axes skip this
                    // step.
                    if (i_Axsi == 0)
                    {
                        await _cdxTmp.CloseCOM();
                        _cdxTmp.UnSubscription();

                        if (!(await _cdxTmp.OpenCOM(String.Format("COM{0}", _lsPorts[i]))))
                        {
                            break;
                        }
                        _cdxTmp.Subscription();
                    }

                    _cdxTmp.Axis = i_Axsi;
                    bool isConnect = await _cdxTmp.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, true, "");
                    Logger.Info("Connect, " + _cdxTmp.LastRxStatus);

                    string msg = "";
                    // A failed database setup shows its message and abandons the whole search,
                    // leaving the devices found so far in the list.
                    if (!Global.SetDBFile(_cdxTmp, ref msg))
                    {
                        MessageBox.Show(msg);
                        bIsStartSearch = false;
                        return;
                    }


                    // An axis that does not answer jumps straight to its end value, 13 + 12 *
                    // axis, e.g. 37 for axis 2, without flagging new data.
                    if (!isConnect)
                    {
                        pb.Dispatcher.Invoke(new Func<double>(() => pb.Value = 13 + 12 * i_Axsi));
                        tbPercent.Dispatcher.Invoke(new Func<string>(() => tbPercent.Text = pb.Value.ToString() + "%"));
                        continue;
                    }

                    // An answering axis shows a midpoint first: axis 2 gives 30, then 37 after the
                    // reads below; axis 7 ends at 97 before the 100 set after the loop.
                    pb.Dispatcher.Invoke(new Func<double>(() => pb.Value = 6 + 12 * i_Axsi));                    
                    tbPercent.Dispatcher.Invoke(new Func<string>(() => tbPercent.Text = pb.Value.ToString() + "%"));

                    _cdxTmp.isDriveProOnLine = true;


                    await _cdxTmp.VersionRead();
                    var sta = await _cdxTmp.IDRead();
                    // Only an axis whose ID read succeeds is listed, preselected, together with
                    // its DorveDor instance so the connect button can reuse it.
                    if (sta)
                    {
                        // The port is padded to two digits, so COM3 is listed as "COM03";
                        // BtnConnect_Click parses it back with Substring(3).
                        _lsDevInfo.Add(new SearchDevInfo()
                        {
                            ComPort = "COM" + _lsPorts[i].ToString("00")
                        });
                            _lsDevInfo[_lsDevInfo.Count - 1].DevName = _cdxTmp.Data.Info.ID.DeviceName.Value;
                            _lsDevInfo[_lsDevInfo.Count - 1].DevType = _cdxTmp.Data.Info.ID.DeviceType.Value;
                            _lsDevInfo[_lsDevInfo.Count - 1].DevSN = _cdxTmp.Data.Info.ID.SerialNumber.Value;
                        _lsDevInfo[_lsDevInfo.Count - 1].AxisAddrss = i_Axsi;


                            _lsDevInfo[_lsDevInfo.Count - 1].Selected = true;
                            _lsDevInfo[_lsDevInfo.Count - 1].Cdx = _cdxTmp;

                            bHasNoSelected = false;
                    }


                    pb.Dispatcher.Invoke(new Func<double>(() => pb.Value = 13 + 12 * i_Axsi));
                    tbPercent.Dispatcher.Invoke(new Func<string>(() => tbPercent.Text = pb.Value.ToString() + "%"));

                    // Set even when the ID read failed, so the timer may rebind an unchanged list.
                    bHasDataFinished = true;
                }

                pb.Dispatcher.Invoke(new Func<double>(() => pb.Value = 100));
                tbPercent.Dispatcher.Invoke(new Func<string>(() => tbPercent.Text = pb.Value.ToString() + "%"));
            }

            lbInfo.Dispatcher.Invoke(new Func<object>(() => lbInfo.Content = DriveMaster.Properties.Res.Helper.搜索完毕));
            bIsStartSearch = false;
        }

        #endregion Methods

        private async void BtnConnect_Click(object sender, RoutedEventArgs e)
        {

            // Both registries are emptied first, so only the rows selected here end up in them.
            this.Cursor = Cursors.Wait;
            Global.Main.dic_CDX.Clear();
            Global.Main.lsCDX.Clear();
            for (int i = 0; i < _lsDevInfo.Count; i++)
            {
                if (_lsDevInfo[i].Selected)
                {
                    var cdx_tmp = _lsDevInfo[i].Cdx;
                    cdx_tmp.isNeedUpdateData = true;
                    //获取设备VID
                    await cdx_tmp.VersionRead();
                    bool sta = await cdx_tmp.IDRead();
                    if (!sta)
                    {
                        //切换设备时发生异常
                        continue;
                    }

                    await Global.DorveDor_InitAsync(cdx_tmp, 1);


                    // The key is the port number from the padded name, "COM03" giving 3; the first
                    // axis on a port creates its inner dictionary, later ones are added to it.
                    if (!Global.Main.dic_CDX.ContainsKey(int.Parse(_lsDevInfo[i].ComPort.Substring(3))))
                    {
                        Dictionary<int, DorveDor> buf_dic = new Dictionary<int, DorveDor>();
                        buf_dic.Add(_lsDevInfo[i].AxisAddrss, cdx_tmp);
                        Global.Main.dic_CDX.Add(int.Parse(_lsDevInfo[i].ComPort.Substring(3)), buf_dic);
                    }
                    else
                    {
                        Global.Main.dic_CDX[int.Parse(_lsDevInfo[i].ComPort.Substring(3))].Add(_lsDevInfo[i].AxisAddrss, cdx_tmp);
                    }


                    Global.Main.lsCDX.Add(cdx_tmp);
                    // The first device added becomes the main window's current drive.
                    if (Global.Main.lsCDX.Count == 1)
                    {
                        Global.Main.CDX = cdx_tmp;
                    }


                }
            }

            // Authority, tree view, online state and ControlRight are updated only when a current
            // drive is set.
            if (Global.Main.CDX != null)
            {
                Global.gUser.UpdateUserAuthorityAll((int)Global.Main.gLogin.User.UserType);
                Global.Main.AddDevToTreeView(Global.Main.CDX);
                Global.Main.IsDriveProOnLine = true;
                if (Global.Main?.CDX?.Data?.MonSta?.SysInter?.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master && Global.Main?.CDX?.dbName?.Contains("CCR_C") == true)
                {
                    Global.Main.ControlRight = 5;//CANopen
                }
                else
                {
                    // Otherwise ControlRight takes the numeric value of the reported controller
                    // type.
                    Global.Main.ControlRight = (int)Global.Main.CDX.Data.MonSta.SysInter.Controler;
                }
            }
            this.Cursor = Cursors.Arrow;
            this.Close();

        }


        /// <summary>
        /// 闪烁伺服
        /// </summary>
        private void BtnIdentify_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The identify button's Tag carries the DorveDor of its row; without it nothing is
            // sent.
            if ((btn == null) || (btn.Tag == null))
            {
                return;
            }
            DorveDor _cdx_tmp = btn.Tag as DorveDor;
            if (_cdx_tmp != null)
            {
                _cdx_tmp.Search(SEARCH_CODE.闪烁LED);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Recomputes the flag from all rows; the return stops at the first selected one.
            bHasNoSelected = true;
            for (int i = 0; i < _lsDevInfo.Count; i++)
            {
                if (_lsDevInfo[i].Selected)
                {
                    bHasNoSelected = false;
                    return;
                }

            }
        }
    }
}
