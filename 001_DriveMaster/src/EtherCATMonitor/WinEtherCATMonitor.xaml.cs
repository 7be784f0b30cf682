/*
 * Shows an EtherCAT monitor window, either for one drive axis or, when isDispAllValue is set, for
 * every axis registered under the same port in MainWindow.dic_CDX. Window_Loaded fills the monitor
 * grid from the drive's monitor items whose Group is the EtherCAT communication group, then starts
 * DispatcherTimers: a 2 s state timer, a 1 s PDO timer that keeps PdoDataMon filled with mapping
 * and values, and, in all-axes mode, a 1 s timer that rebuilds the per-axis monitor rows. The PDO
 * timer's first tick builds the whole PDO list. Later ticks re-read only the transmit or the
 * receive half when a drive reports that its PDO index information changed, and set
 * isNeedShowPdoData so the next state tick rebinds the PDO grid. The tree view chooses which grid
 * is visible and which PDO subset it shows, and the context menu hands the selected monitor or PDO
 * row to the trace window for a chosen axis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static DorveDor.Enums;
using static DorveDor.Property;
using static CommunicationProtocol;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using NLog;

namespace DriveMaster.Src.EtherCATMonitor
{
    /// <summary>
    /// WinEtherCATMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class WinEtherCATMonitor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Owner window; its dic_CDX supplies the drives per port and per axis, and CDX.wTrace is
        /// the trace window that TraceMenuItem_Click feeds.
        /// </summary>
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Drive the window was opened for; in all-axes mode its PortNumber selects which axes are
        /// gathered, and its monitor list and monitor database version are the reference for every
        /// axis.
        /// </summary>
        private readonly DorveDor _cdx;
        /// <summary>
        /// Fixed at construction: false shows one axis through dtgEtherCat and ucEtherCATSta, true
        /// shows every axis on the port through dtgEtherCatAll and the per-axis status labels;
        /// nearly every method branches on it.
        /// </summary>
        private bool _isDispAllValue = false;
        /// <summary>
        /// Set to true when the tree item tagged "0" is chosen and to false for the PDO items;
        /// after each selection it decides whether the real-time monitor read is started or the
        /// looped command queue is drained.
        /// </summary>
        public bool _isEtherCatMonSelect = false;

        /// <summary>
        /// Last non-null rows selected in the monitor grids and the PDO grid; TraceMenuItem_Click
        /// sends these to the trace window, so they survive a later deselection.
        /// </summary>
        private MonitorData _currentSelectMonItem;
        private MonitorDataAll _currentSelectMonAllItem;
        private PdoData _currentSelectPdoObjDict;

        /// <summary>
        /// Both state timers are created with the window but only the one matching the mode is
        /// started; ApplicationIdle priority lets their label refresh wait until input and
        /// rendering work is done.
        /// </summary>
        private DispatcherTimer timerEtherCATSta = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
        private DispatcherTimer timerEtherCATStaAll = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
        /// <summary>
        /// Created and started in Window_Loaded in both modes; drives every PDO mapping and value
        /// read.
        /// </summary>
        DispatcherTimer timerPdoMon;
        /// <summary>
        /// Created only in all-axes mode, so it stays null in single-axis mode; Window_Closing
        /// relies on that.
        /// </summary>
        private DispatcherTimer timerUpdateMonValueAll;

        /// <summary>
        /// PDO filter currently shown in dtgPdoMon: 0 all entries, 1 transmit only, 2 receive only,
        /// as taken by ShowPdoData; the timers reuse it so a rebind keeps the user's choice.
        /// </summary>
        private byte SelectIndex = 0;
        /// <summary>
        /// True until the first PDO tick, which clears PdoDataMon and performs the full mapping and
        /// value read.
        /// </summary>
        private bool isNeedInitPdoList = true;
        /// <summary>
        /// Raised by the PDO timer after it re-read a mapping and consumed by the state timers,
        /// which rebind the PDO grid at their next tick.
        /// </summary>
        private bool isNeedShowPdoData = false;

        /// <summary> Monitor显示列表 </summary>
        private List<MonitorData> EtherCatMon = new List<MonitorData>();
        /// <summary>
        /// One row per EtherCAT monitor item covering all axes of the port; rebuilt every second
        /// while the PDO grid is hidden.
        /// </summary>
        private List<MonitorDataAll> EtherCatMonAll = new List<MonitorDataAll>();

        /// <summary>
        /// Parallel lists: entry i of lstBufAxisNum is the dic_CDX axis key under which
        /// lstBufDorveDor[i] was stored, so both must be filled and read in step.
        /// </summary>
        private List<int> lstBufAxisNum = new List<int>();
        private List<DorveDor> lstBufDorveDor = new List<DorveDor>();

        /// <summary>
        /// Holds transmit and receive entries of every shown axis in one list; each PdoData carries
        /// PdoKind and AxisPDO, which SetPdoValue, ShowPdoData and the PDO timer filter on.
        /// </summary>
        public List<PdoData> PdoDataMon { get; private set; } = new List<PdoData>();

        /// <summary>
        /// Only stores references, the mode and the title; no drive data is read here,
        /// Window_Loaded does that.
        /// </summary>
        public WinEtherCATMonitor(MainWindow mainWin, bool isDispAllValue, DorveDor mcdx)
        {
            InitializeComponent();

            //  Monitor显示列表清空清空 
            EtherCatMon.Clear();
            EtherCatMonAll.Clear();

            this.Owner = mainWin;
            _mainWin = mainWin;
            _isDispAllValue = isDispAllValue;
            _cdx = mcdx;

            // Title carries the drive's remark text and a 1-based axis number, so Axis 0 shows as
            // 1; with no drive or an offline drive the axis shows as ??? instead.
            if (_cdx != null && _cdx.isDriveProOnLine)
            {
                this.Title = Properties.Resources.EtherCAT监控 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = Properties.Resources.EtherCAT监控 + " [" + Res.Helper.轴号 + "???]";
            }
        }

        #region 初始化
        /// <summary>
        /// 窗体载入时事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Icons and texts of the four tree items defined in the window markup are set before
            // any grid is filled.
            InitTreeView();

            if (_isDispAllValue == false)
            {
                // Rows are the drive's monitor items whose Group equals the localized EtherCAT
                // communication group name, taken in the drive's own order.
                EtherCatMon.AddRange(_cdx.Data.Mon.Where(x => x.Group == Res.Helper.EtherCAT通讯));
                // Reveals only this axis's value column, current-value column and status panel, in
                // the default colour.
                SetMonValueDisp(false, _cdx.Axis);
                ShowEtherCatMon();

                // Every 2 seconds the AL state control is refreshed and any pending PDO rebind is
                // done.
                this.timerEtherCATSta.Interval = new TimeSpan(0, 0, 0, 2, 0);
                this.timerEtherCATSta.Tick += (TimerEtherCATSta_Tick);
                this.timerEtherCATSta.Start();
            }
            else
            {
                string currentDbVer;
                // Monitor database version of the opening drive, compared below with every other
                // axis on the port.
                currentDbVer = _cdx.Data.Info.DbVersion.MonitorDatabase;

                // Replaces the per-axis title set in the constructor, because this mode covers the
                // whole port.
                this.Title = Properties.Resources.EtherCAT监控 + "(" + Res.Helper.所有 + ")";
                // The per-axis status group replaces the single state control.
                gbEtherCATStatusAll.Visibility = Visibility.Visible;
                ucEtherCATSta.Visibility = Visibility.Hidden;

                // Must run before the rows are built, since every MonitorDataAll receives the two
                // axis lists it fills.
                AxisAndDorveDorInit();

                for (int i = 0; i < _cdx.Data.Mon.Count; i++)
                {
                    if (_cdx.Data.Mon[i].Group == Res.Helper.EtherCAT通讯)
                    {
                        // Each row receives the axis lists, the item's position i in _cdx.Data.Mon
                        // and the item itself.
                        MonitorDataAll m = new MonitorDataAll(lstBufAxisNum, lstBufDorveDor, i, _cdx.Data.Mon[i]);
                        //防止UI更新跟不上
                        EtherCatMonAll.Add(m);
                    }
                }

                // Each axis gets its columns shown; they turn red when that drive's monitor
                // database version differs from the opening drive's, for example index 2 with a
                // different version turns dgColValue3 red, while an equal version leaves the
                // default colour.
                for (int i = 0; i < lstBufAxisNum.Count; i++)
                {
                    //判断数据模版号错误需要INT型值变为红色
                    if (currentDbVer != lstBufDorveDor[i].Data.Info.DbVersion.MonitorDatabase)
                    {
                        SetMonValueDisp(true, lstBufAxisNum[i]);
                    }
                    else
                    {
                        SetMonValueDisp(false, lstBufAxisNum[i]);
                    }
                }
                ShowEtherCatMonAll();

                // Rebuilds the all-axes monitor rows once per second.
                timerUpdateMonValueAll = new DispatcherTimer
                {
                    Interval = new TimeSpan(0, 0, 0, 1, 0)
                };
                timerUpdateMonValueAll.Tick += TimerUpdateMonValueAll_Tick;
                timerUpdateMonValueAll.Start();

                // Every 2 seconds the per-axis state labels are refreshed and any pending PDO
                // rebind is done.
                this.timerEtherCATStaAll.Interval = new TimeSpan(0, 0, 0, 2, 0);
                this.timerEtherCATStaAll.Tick += (TimerEtherCATStaAll_Tick);
                this.timerEtherCATStaAll.Start();
            }

            //此线程负责读取PDO数据刷到界面，可以运行
            timerPdoMon = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 1, 0)
            };
            // Runs in both modes; its first tick builds the PDO list and every tick refreshes the
            // values.
            timerPdoMon.Tick += TimerPdoMon_Tick;
            timerPdoMon.Start();
        }

        /// <summary>
        /// Writes each axis's AL state name to its label: StaMac 1 Init, 2 Pre-Operational, 3
        /// Bootstrap, 4 Safe-Operational, 8 Operational; any other value leaves the label's
        /// previous text, so for example StaMac 4 on Axis 2 makes lbStatusAxis3 read
        /// Safe-Operational.
        /// </summary>
        private void TimerEtherCATStaAll_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < lstBufDorveDor.Count; i++)
            {
                byte sta = 0;
                // The cast to byte keeps only the low 8 bits of the state value.
                sta = (byte)lstBufDorveDor[i].Data.MonSta.ALStaReg.StaMac;

                switch (sta)
                {
                    case 1:
                        SetAxisStatus(lstBufDorveDor[i].Axis, "Init");
                        break;
                    case 2:
                        SetAxisStatus(lstBufDorveDor[i].Axis, "Pre-Operational");
                        break;
                    case 3:
                        SetAxisStatus(lstBufDorveDor[i].Axis, "Bootstrap");
                        break;
                    case 4:
                        SetAxisStatus(lstBufDorveDor[i].Axis, "Safe-Operational");
                        break;
                    case 8:
                        SetAxisStatus(lstBufDorveDor[i].Axis, "Operational");
                        break;
                    default:
                        break;
                }
            }

            if (isNeedShowPdoData)
            {
                // The flag is cleared before rebinding so one request causes one rebind; the grid
                // shows the filter last chosen in the tree.
                isNeedShowPdoData = false;
                ShowPdoData(SelectIndex);
            }
        }

        /// <summary>
        /// Single-axis counterpart of the all-axes state tick: the raw state value goes to
        /// ucEtherCATSta, which does its own display.
        /// </summary>
        private void TimerEtherCATSta_Tick(object sender, EventArgs e)
        {
            //monitor状态查询
            ucEtherCATSta.Refresh(_cdx.Data.MonSta.ALStaReg.StaMac);

            if (isNeedShowPdoData)
            {
                this.ShowPdoData(SelectIndex);
                isNeedShowPdoData = false;
            }
        }

        private void TimerUpdateMonValueAll_Tick(object sender, EventArgs e)
        {
            // While the PDO grid is visible the monitor rows are left alone; rebuilding would also
            // make dtgEtherCatAll visible through ShowEtherCatMonAll.
            if (dtgPdoMon.Visibility == Visibility.Visible)
            {
                return;
            }
            // The list is emptied and refilled with new rows built from the same EtherCAT group
            // filter and axis lists as in Window_Loaded.
            EtherCatMonAll.Clear();
            for (int i = 0; i < _cdx.Data.Mon.Count; i++)
            {
                if (_cdx.Data.Mon[i].Group == Res.Helper.EtherCAT通讯)
                {
                    MonitorDataAll m = new MonitorDataAll(lstBufAxisNum, lstBufDorveDor, i, _cdx.Data.Mon[i]);
                    //防止UI更新跟不上
                    EtherCatMonAll.Add(m);
                }
            }
            // DispatcherTimer ticks already run on the window's dispatcher thread, so this Invoke
            // runs the rebind synchronously before the tick ends.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowEtherCatMonAll();
            }));
        }

        /// <summary> 界面刷新轴状态 </summary>
        private void SetAxisStatus(int Axis, string status)
        {
            // Axes 0 to 7 map to labels 1 to 8; any other axis number changes no label.
            switch (Axis)
            {
                case 0:
                    lbStatusAxis1.Content = status;
                    break;
                case 1:
                    lbStatusAxis2.Content = status;
                    break;
                case 2:
                    lbStatusAxis3.Content = status;
                    break;
                case 3:
                    lbStatusAxis4.Content = status;
                    break;
                case 4:
                    lbStatusAxis5.Content = status;
                    break;
                case 5:
                    lbStatusAxis6.Content = status;
                    break;
                case 6:
                    lbStatusAxis7.Content = status;
                    break;
                case 7:
                    lbStatusAxis8.Content = status;
                    break;
                default:
                    break;
            }
        }

        //新版本不用PDO名称传输速度会提高很多
        private void InitPdoList()
        {
            // Mapping reads are started before value reads, transmit before receive; each call
            // returns at its first await, so the four reads are started in order without waiting
            // on one another, and later PDO ticks read the values again.
            ReadPdoInfo(OBJ_READ.TXPDO, _cdx);
            ReadPdoInfo(OBJ_READ.RXPDO, _cdx);

            SetPdoValue(OBJ_READ.TXPDO, _cdx);
            SetPdoValue(OBJ_READ.RXPDO, _cdx);
        }

        private void InitPdoListAll()
        {
            // Same four reads for every drive of the port, in lstBufDorveDor order, so all axes'
            // entries end up in the one PdoDataMon list.
            for (int i = 0; i < lstBufDorveDor.Count; i++)
            {
                //目前轴个数为1.2.4.8四种所以如果BusConfig 为 0x11要读两个和0x12读四个等等要考虑，0X22读8个
                ReadPdoInfo(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                ReadPdoInfo(OBJ_READ.RXPDO, lstBufDorveDor[i]);
                SetPdoValue(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                SetPdoValue(OBJ_READ.RXPDO, lstBufDorveDor[i]);
            }
        }

        private void AxisAndDorveDorInit()
        {
            // dic_CDX maps a port number to a dictionary of axis key to drive; only the entry for
            // _cdx's port is copied, in the dictionary's enumeration order.
            lstBufAxisNum.Clear();

            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> kv in _mainWin.dic_CDX)
            {
                if (kv.Key == _cdx.PortNumber)
                {
                    foreach (KeyValuePair<int, DorveDor> kv2 in kv.Value)
                    {
                        lstBufAxisNum.Add(kv2.Key);
                        lstBufDorveDor.Add(kv2.Value);
                    }
                }
            }

            // With no registered ports the opening drive alone is used, so all-axes mode still has
            // one axis; if ports exist but none matches, both lists stay empty.
            if (_mainWin.dic_CDX.Count == 0)
            {
                lstBufAxisNum.Add(_cdx.Axis);
                lstBufDorveDor.Add(_cdx);
            }
        }

        /// <summary> isNeedRed输入给定需不需要数值变红 </summary>
        private void SetMonValueDisp(bool isNeedRed, int AxisNum)
        {
            // Axes 0 to 7 map to the controls numbered 1 to 8, for example AxisNum 1 shows
            // dgColValue2 with header 轴号 text plus "2", dgtcValueAxis2 and spAxis2; red is only
            // ever set, never reset, and other axis numbers change nothing.
            switch (AxisNum)
            {
                case 0:
                    dgColValue1.Header = Res.Helper.轴号 + "1";
                    dgColValue1.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue1.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis1.Visibility = Visibility.Visible;
                    dgtcValueAxis1.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "1";
                    spAxis1.Visibility = Visibility.Visible;
                    break;

                case 1:
                    dgColValue2.Header = Res.Helper.轴号 + "2";
                    dgColValue2.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue2.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis2.Visibility = Visibility.Visible;
                    dgtcValueAxis2.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "2";
                    spAxis2.Visibility = Visibility.Visible;
                    break;

                case 2:
                    dgColValue3.Header = Res.Helper.轴号 + "3";
                    dgColValue3.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue3.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis3.Visibility = Visibility.Visible;
                    dgtcValueAxis3.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "3";
                    spAxis3.Visibility = Visibility.Visible;
                    break;

                case 3:
                    dgColValue4.Header = Res.Helper.轴号 + "4";
                    dgColValue4.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue4.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis4.Visibility = Visibility.Visible;
                    dgtcValueAxis4.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "4";
                    spAxis4.Visibility = Visibility.Visible;
                    break;

                case 4:
                    dgColValue5.Header = Res.Helper.轴号 + "5";
                    dgColValue5.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue5.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis5.Visibility = Visibility.Visible;
                    dgtcValueAxis5.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "5";
                    spAxis5.Visibility = Visibility.Visible;
                    break;

                case 5:
                    dgColValue6.Header = Res.Helper.轴号 + "6";
                    dgColValue6.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue6.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis6.Visibility = Visibility.Visible;
                    dgtcValueAxis6.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "6";
                    spAxis6.Visibility = Visibility.Visible;
                    break;

                case 6:
                    dgColValue7.Header = Res.Helper.轴号 + "7";
                    dgColValue7.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue7.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis7.Visibility = Visibility.Visible;
                    dgtcValueAxis7.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "7";
                    spAxis7.Visibility = Visibility.Visible;
                    break;

                case 7:
                    dgColValue8.Header = Res.Helper.轴号 + "8";
                    dgColValue8.Visibility = Visibility.Visible;
                    if (isNeedRed)
                    {
                        dgColValue8.Foreground = new SolidColorBrush(Colors.Red);
                    }
                    dgtcValueAxis8.Visibility = Visibility.Visible;
                    dgtcValueAxis8.Header = Properties.Resources.当前值 + Res.Helper.轴号 + "8";
                    spAxis8.Visibility = Visibility.Visible;
                    break;

                default:
                    break;
            }
        }

        #endregion

        #region 监控值更新
        private void TimerPdoMon_Tick(object sender, EventArgs e)
        {
            // First tick only: the list is emptied and the full mapping and values are read for
            // the current mode.
            if (isNeedInitPdoList)
            {
                isNeedInitPdoList = false;
                PdoDataMon.Clear();
                if (_isDispAllValue == false)
                {
                    InitPdoList();
                }
                else
                {
                    InitPdoListAll();
                }
            }

            if (_isDispAllValue == false)
            {
                // When the drive reports a changed transmit PDO index, only transmit entries are
                // dropped and re-read; receive entries keep their objects and values.
                if (_cdx.Data.MonSta.SysInter.TxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                {
                    //仅删除发送区
                    IEnumerable<PdoData> list = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.TXPDO);
                    // Reverse buffers the filtered entries before the loop starts, so Remove does
                    // not change a sequence still being enumerated; iterating the lazy Where
                    // directly would throw InvalidOperationException after the first removal.
                    foreach (PdoData item in list.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }

                    ReadPdoInfo(OBJ_READ.TXPDO, _cdx);
                    // The new entries only reach the grid when a state tick rebinds it.
                    isNeedShowPdoData = true;
                }
                if (_cdx.Data.MonSta.SysInter.RxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                {
                    //仅删除接收区
                    IEnumerable<PdoData> list = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.RXPDO);
                    foreach (PdoData item in list.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }

                    ReadPdoInfo(OBJ_READ.RXPDO, _cdx);
                    isNeedShowPdoData = true;
                }
                // Values are read every tick, also right after a mapping re-read.
                SetPdoValue(OBJ_READ.TXPDO, _cdx);
                SetPdoValue(OBJ_READ.RXPDO, _cdx);
            }
            else
            {
                // In all-axes mode a change on any single axis marks that PDO kind as changed.
                bool isClearTXPDO = false;
                bool isClearRXPDO = false;

                for (int i = 0; i < lstBufDorveDor.Count; i++)
                {
                    if (lstBufDorveDor[i].Data.MonSta.SysInter.TxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                    {
                        isClearTXPDO = true;
                    }
                    if (lstBufDorveDor[i].Data.MonSta.SysInter.RxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                    {
                        isClearRXPDO = true;
                    }
                }

                // Entries of all axes share one list and are removed by kind only, so one axis's
                // change drops and re-reads that kind for every axis of the port.
                if (isClearTXPDO)
                {
                    //仅删除发送区
                    IEnumerable<PdoData> list = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.TXPDO);
                    foreach (PdoData item in list.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }

                    for (int i = 0; i < lstBufDorveDor.Count; i++)
                    {
                        ReadPdoInfo(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                    }
                    isNeedShowPdoData = true;
                }
                if (isClearRXPDO)
                {
                    //仅删除接收区
                    IEnumerable<PdoData> list = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.RXPDO);
                    foreach (PdoData item in list.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }

                    for (int i = 0; i < lstBufDorveDor.Count; i++)
                    {
                        ReadPdoInfo(OBJ_READ.RXPDO, lstBufDorveDor[i]);
                    }
                    isNeedShowPdoData = true;
                }

                // Values of both kinds are refreshed for every axis on each tick.
                for (int i = 0; i < lstBufDorveDor.Count; i++)
                {
                    SetPdoValue(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                    SetPdoValue(OBJ_READ.RXPDO, lstBufDorveDor[i]);
                }
            }
        }
        #endregion

        #region TrreView菜单
        /// <summary>
        /// 选项菜单
        /// </summary>
        private async void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView self = sender as TreeView;
            object value = self.SelectedItem;
            var currentItem = value as TreeViewItem;
            if (currentItem != null)
            {
                // Tags map to views: "0" the monitor grid of the current mode, "1" all PDO
                // entries, "2" transmit only, "3" receive only, stored as SelectIndex 0, 1, 2; any
                // other tag changes no grid but still runs the command step below with the
                // previous _isEtherCatMonSelect.
                string index = currentItem.Tag.ToString();
                switch (index)
                {
                    case "0":
                        if (_isDispAllValue == false)
                        {
                            dtgEtherCatAll.Visibility = Visibility.Hidden;
                            dtgEtherCat.Visibility = Visibility.Visible;
                            ShowEtherCatMon();
                        }
                        else
                        {
                            dtgEtherCatAll.Visibility = Visibility.Visible;
                            dtgEtherCat.Visibility = Visibility.Hidden;
                            ShowEtherCatMonAll();
                        }

                        // Hides the PDO grid, which also lets the all-axes monitor timer rebuild
                        // rows again.
                        _isEtherCatMonSelect = true;
                        dtgPdoMon.Visibility = Visibility.Hidden;
                        break;

                    case "1":
                        dtgPdoMon.Visibility = Visibility.Visible;
                        dtgEtherCat.Visibility = Visibility.Hidden;
                        dtgEtherCatAll.Visibility = Visibility.Hidden;

                        SelectIndex = 0;
                        ShowPdoData(SelectIndex);
                        _isEtherCatMonSelect = false;
                        break;
                    case "2":
                        dtgPdoMon.Visibility = Visibility.Visible;
                        dtgEtherCat.Visibility = Visibility.Hidden;
                        dtgEtherCatAll.Visibility = Visibility.Hidden;

                        SelectIndex = 1;
                        ShowPdoData(SelectIndex);
                        _isEtherCatMonSelect = false;
                        break;
                    case "3":
                        dtgPdoMon.Visibility = Visibility.Visible;
                        dtgEtherCat.Visibility = Visibility.Hidden;
                        dtgEtherCatAll.Visibility = Visibility.Hidden;

                        SelectIndex = 2;
                        ShowPdoData(SelectIndex);
                        _isEtherCatMonSelect = false;
                        break;
                    default:
                        break;
                }

                // With the monitor view chosen, the drive's real-time EtherCAT monitor read is
                // started with MON_CODE.NONE; otherwise every queued looped command is dequeued
                // and passed to RemoveLoopCommand one by one until the queue is empty.
                if (_isEtherCatMonSelect)
                {
                    await _cdx?.ReadRealTimeRefreshEtherCATMonitorData(MON_CODE.NONE);
                }
                else
                {
                    //切换界面时如果队列有命令那么发送停止监视命令
                    CommandSerialPort cmd = null;
                    // The ?? false ends the loop when the drive or its queue is null.
                    while (_cdx?.LoopCANOpenOrEtherCATCmdList?.TryDequeue(out cmd) ?? false)
                    {
                        await _cdx?.RemoveLoopCommand(cmd);
                    }
                }
            }
        }

        /// <summary>
        /// 窗口关闭时事件
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Both state timers exist from construction, so stopping the one never started changes
            // nothing; the monitor rebuild timer exists only in all-axes mode, hence the guard.
            timerEtherCATSta.Stop();
            timerPdoMon.Stop();
            timerEtherCATStaAll.Stop();

            if (_isDispAllValue == true)
            {
                timerEtherCATStaAll.Stop();
                timerUpdateMonValueAll.Stop();
            }
        }

        /// <summary>
        /// 追踪菜单点击
        /// </summary>
        private void TraceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the trace axis to use; values outside 0 to 7 leave the
            // handler without doing anything.
            int axis = Convert.ToInt32((sender as MenuItem).Tag.ToString());

            //屏蔽同时选中多个轴的情况
            if (axis < 0 || axis > 7)
            {
                return;
            }

            // Without an open trace window there is nothing to hand the selection to.
            if (_mainWin.CDX.wTrace == null)
            {
                return;
            }

            // The menu item's parent is the item panel and its parent the ContextMenu, whose
            // PlacementTarget is the grid the menu was opened on; that grid decides which stored
            // selection is sent.
            if ((LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent((MenuItem)sender)) as ContextMenu).PlacementTarget is DataGrid dataGrid)
            {
                // The single-axis selection is used first when both are set; the first Name entry
                // and the item's Number are sent.
                if ((dataGrid.Name == "dtgEtherCat" || dataGrid.Name == "dtgEtherCatAll") && (_currentSelectMonItem != null || _currentSelectMonAllItem != null))
                {
                    string language = "";
                    int number = 0;

                    if (_currentSelectMonItem != null)
                    {
                        language = _currentSelectMonItem.Name[0];
                        number = _currentSelectMonItem.Number;
                    }
                    else
                    {
                        language = _currentSelectMonAllItem.Name[0];
                        number = _currentSelectMonAllItem.Number;
                    }

                    _mainWin.CDX.wTrace.SelectMonitor(axis, language, number);
                }
                else if (dataGrid.Name == "dtgPdoMon" && _currentSelectPdoObjDict != null && _currentSelectPdoObjDict.PdoObjDict != null)
                {
                    // PdoKind with underlying value zero is sent as 0 and any other as 1, together
                    // with the slot Number, description and the dictionary object's data type.
                    _mainWin.CDX.wTrace.SelectPdoData(axis, _currentSelectPdoObjDict.PdoKind == 0 ? 0 : 1, _currentSelectPdoObjDict.Number, _currentSelectPdoObjDict.Description, (_currentSelectPdoObjDict.PdoObjDict as ObjectData).DataType);
                }
            }
        }

        /// <summary>
        /// 显示Monitor值
        /// </summary>
        private void ShowEtherCatMon()
        {
            // List<T> raises no change notifications and assigning the same reference again would
            // not refresh; clearing ItemsSource first makes the grid rebuild its rows from the
            // list's current contents.
            dtgEtherCat.ItemsSource = null;
            dtgEtherCat.Visibility = Visibility.Visible;
            dtgEtherCatAll.Visibility = Visibility.Hidden;
            dtgEtherCat.ItemsSource = EtherCatMon;
        }
        private void ShowEtherCatMonAll()
        {
            dtgEtherCatAll.ItemsSource = null;
            dtgEtherCat.Visibility = Visibility.Hidden;
            dtgEtherCatAll.Visibility = Visibility.Visible;
            dtgEtherCatAll.ItemsSource = EtherCatMonAll;
        }

        /// <summary>
        /// 显示PDO数据
        /// </summary>
        /// <param name="kind"></param>
        private void ShowPdoData(byte kind)
        {
            // Same clear-and-reassign refresh; kinds 1 and 2 bind a lazy Where query, which the
            // grid enumerates when it builds rows, and any other kind leaves the grid empty.
            dtgPdoMon.ItemsSource = null;

            if (kind == 0)
            {
                dtgPdoMon.ItemsSource = PdoDataMon;
            }
            else if (kind == 1)
            {
                dtgPdoMon.ItemsSource = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.TXPDO);
            }
            else if (kind == 2)
            {
                dtgPdoMon.ItemsSource = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.RXPDO);
            }
        }

        private void InitTreeView0()
        {
            trvEtherCATMon.Items.Clear();
            int index = 0;
            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> kv in _mainWin.dic_CDX)
            {
                if (kv.Value.Keys.Count <= 0)
                {
                    continue;
                }
                StackPanel item_StackPanel = new StackPanel() { Orientation = Orientation.Horizontal };
                TextBlock text = new TextBlock() { Margin = new Thickness(5, 2, 2, 2) };

                Binding bindingIndex = new Binding(".") { Source = index + 1 };
                Binding bindingRemarkInfo = new Binding("RemarkInfo.Value") { Source = kv.Value[0].Data.Info.ID };
                Binding bindingDeviceType = new Binding("DeviceType.Value") { Source = kv.Value[0].Data.Info.ID };
                Binding bindingPoertNumber = new Binding(".") { Source = kv.Key };
                MultiBinding multiBinding = new MultiBinding() { Mode = BindingMode.OneWay };
                multiBinding.Bindings.Add(bindingIndex);
                multiBinding.Bindings.Add(bindingRemarkInfo);
                multiBinding.Bindings.Add(bindingDeviceType);
                multiBinding.Bindings.Add(bindingPoertNumber);
                multiBinding.Converter = new LogonMultiBindingConverter();
                text.SetBinding(TextBlock.TextProperty, multiBinding);

                item_StackPanel.Children.Add(text);

                TreeViewItem item = new TreeViewItem() { Header = item_StackPanel, Tag = kv.Value[0], Name = "Device" };

                foreach (KeyValuePair<int, DorveDor> kv2 in kv.Value)
                {
                    TreeViewItem childItem = new TreeViewItem() { Header = Res.Helper.轴 + (kv2.Key + 1).ToString(), Tag = kv2.Value };

                    TreeViewItem EtherCatMonItem = new TreeViewItem() { Tag = "0" };
                    childItem.Items.Add(EtherCatMonItem);
                    CustomizeTreeViewItem(EtherCatMonItem, Properties.Resources.EtherCAT_监控, "EtherCatIco.ico");

                    TreeViewItem PdoMonItem = new TreeViewItem() { Tag = "1" };
                    childItem.Items.Add(PdoMonItem);
                    CustomizeTreeViewItem(PdoMonItem, Properties.Resources.PDO_监控, "PdoList.png");

                    TreeViewItem PdoMonTxItem = new TreeViewItem() { Tag = "2" };
                    PdoMonItem.Items.Add(PdoMonTxItem);
                    CustomizeTreeViewItem(PdoMonTxItem, "Transmit PDO", "Transmit.png");

                    TreeViewItem PdoMonRxItem = new TreeViewItem() { Tag = "3" };
                    PdoMonItem.Items.Add(PdoMonRxItem);
                    CustomizeTreeViewItem(PdoMonRxItem, "Receive PDO", "Receive.png");

                    item.Items.Add(childItem);
                    item.IsExpanded = true;
                    index++;
                }
                trvEtherCATMon.Items.Add(item);
            }

            if (_mainWin.dic_CDX.Count > 0)
            {
                TreeViewItem item = trvEtherCATMon.Items[0] as TreeViewItem;
                if (item.Items[0] != null)
                {
                    (item.Items[0] as TreeViewItem).IsSelected = true;
                }
                trvEtherCATMon.Focus();
            }
        }

        /// <summary>
        /// 初始化TreeView
        /// </summary>
        private void InitTreeView()
        {
            // item0 to item3 are the tree items defined in the window markup; their Tags drive
            // TreeView_SelectedItemChanged.
            CustomizeTreeViewItem(item0, Properties.Resources.EtherCAT_监控, "EtherCatIco.ico");
            CustomizeTreeViewItem(item1, Properties.Resources.PDO_监控, "PdoList.png");
            CustomizeTreeViewItem(item2, "Transmit PDO", "Transmit.png");
            CustomizeTreeViewItem(item3, "Receive PDO", "Receive.png");
        }

        /// <summary>
        /// 自定义TreeViewItem为图标和文本
        /// </summary>
        /// <param name="item">TreeViewItem</param>
        /// <param name="title">标题文本</param>
        /// <param name="iconFileName">图标文件名</param>
        private void CustomizeTreeViewItem(TreeViewItem item, string title, string iconFileName)
        {
            // The header is replaced by a horizontal panel holding a 16 by 16 icon, loaded via a
            // pack URI from the application resource folder Src/EtherCATMonitor/Img, followed by
            // the title text 5 pixels to its right.
            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(2)
            };
            Image icon = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Src/EtherCATMonitor/Img/" + iconFileName)),
                Width = 16,
                Height = 16
            };
            TextBlock textBlock = new TextBlock
            {
                Text = title,
                Margin = new Thickness(5, 0, 0, 0)
            };
            panel.Children.Add(icon);
            panel.Children.Add(textBlock);
            item.Header = panel;
        }
        #endregion

        #region PDO相关
        /// <summary>
        /// As async void it returns to the caller at the await and appends entries only when the
        /// read completes; the 18-element buffer receives the mapping and only the first 16 slots
        /// are examined.
        /// </summary>
        private async void ReadPdoInfo(OBJ_READ dataKind, DorveDor buf_cd)
        {
            uint[] objData = new uint[18];
            //PDO读取是一个优化过的命令这里名称参数可以随便填
            bool ret = await buf_cd.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_PDO_INDEX, objData, "", CommandPriorityLevel.Low);
            if (ret)
            {
                for (int i = 0; i != 16; i++)
                {
                    uint obj = objData[i];
                    var pdo = new PdoData();

                    // Empty slots are skipped, but Number keeps the slot position i, so Numbers
                    // can have gaps.
                    if (obj != 0)
                    {
                        pdo.PdoKind = dataKind;
                        pdo.Number = i;
                        // Bits 31 to 16 give the index, bits 15 to 8 the subindex and the low 7
                        // bits the size, for example 0x20010208 gives Index 0x2001, SubIndex 0x02,
                        // Size 8.
                        pdo.Index = (ushort)((obj & 0xffff0000) >> 16);
                        pdo.SubIndex = (byte)((obj & 0xff00) >> 8);
                        pdo.Size = (byte)((obj & 127) >> 0);
                        pdo.AxisPDO = buf_cd.Axis;

                        // First object of this drive's dictionary with the same index and subindex
                        // supplies name, unit, type and mask type.
                        ObjectData objDict = buf_cd.Data.Obj.Find(x => x.Index == pdo.Index && x.subIndex == pdo.SubIndex);

                        if (objDict != null)
                        {
                            pdo.Description = objDict.Name[0];
                            pdo.Unit = objDict.sUnit;
                            pdo.PdoDataType = objDict.DataType;
                            pdo.PdoObjDict = objDict;
                            pdo.MaskType = objDict.MaskType;
                        }
                        else
                        {
                            // Without a match PdoDataType stays unset, so IntToValue falls to its
                            // default branch and shows the raw value, and the trace menu ignores
                            // the row.
                            pdo.Description = Properties.Resources.未找到对象信息;
                        }

                        // Marks the row as belonging to this axis so SetPdoValue writes its value
                        // into this axis's column.
                        SetIsHasAxis(buf_cd, pdo);

                        PdoDataMon.Add(pdo);
                    }
                }
            }
        }

        //设置
        private async void SetPdoValue(OBJ_READ dataKind, DorveDor buf_cd)
        {
            // Reads the current values of one PDO kind of one drive and writes them into the
            // matching rows by position.
            uint[] objData = new uint[18];
            bool ret = await buf_cd.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_MON_VAL, objData, "", CommandPriorityLevel.Low);

            if (ret)
            {
                // Every SetPdoValue update takes this lock on PdoDataMon while it walks the rows.
                lock (PdoDataMon)
                {
                    //获取要更新的PDO值
                    IEnumerable<PdoData> pdoList = PdoDataMon.Where(x => x.PdoKind == dataKind && x.AxisPDO == buf_cd.Axis);

                    // ToList fixes the matching rows once, so the loops below iterate a stable
                    // copy.
                    var buf_lstpdo = pdoList.ToList();

                    // index advances for every matching row, even when its axis flag is false, so
                    // objData[k] always belongs to the k-th row: three transmit rows for axis 0
                    // take objData[0], objData[1] and objData[2] in list order.
                    int index = 0;

                    //将轴号分类
                    switch (buf_cd.Axis)
                    {
                        case 0:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis1Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText1 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText1 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 1:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis2Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText2 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText2 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 2:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis3Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText3 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText3 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 3:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis4Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText4 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText4 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 4:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis5Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText5 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText5 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 5:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis6Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText6 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText6 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 6:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis7Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText7 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText7 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        case 7:
                            //数据赋值
                            index = 0;
                            foreach (PdoData item in buf_lstpdo)
                            {
                                if (item.Axis8Has)
                                {
                                    if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                    {
                                        item.ValueText8 = IntToHexValue(item.PdoDataType, objData[index]);
                                    }
                                    else
                                    {
                                        item.ValueText8 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                    }
                                }
                                index++;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        private void PrintLog(OBJ_READ dataKind, IEnumerable<PdoData> pdoList)
        {
            string fileName = "";
            if (dataKind == OBJ_READ.TXPDO)
            {
                fileName = Environment.CurrentDirectory + @"\TXPDO.txt";
            }
            else
            {
                fileName = Environment.CurrentDirectory + @"\RXPDO.txt";
            }
            var fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write);
            var sw = new StreamWriter(fs, System.Text.Encoding.Default);

            foreach (PdoData pdo in pdoList)
            {
                sw.WriteLine(pdo.Description + ":" + pdo.ValueText1 + "," + pdo.ValueText2 + "," + pdo.ValueText3 + "," + pdo.ValueText4 + "," + pdo.ValueText5 + "," + pdo.ValueText6 + "," + pdo.ValueText7 + "," + pdo.ValueText8 + ":" + pdo.Axis1Has.ToString() + "," + pdo.Axis2Has.ToString() + "," + pdo.Axis3Has.ToString() + "," + pdo.Axis4Has.ToString() + "," + pdo.Axis5Has.ToString() + "," + pdo.Axis6Has.ToString() + "," + pdo.Axis7Has.ToString() + "," + pdo.Axis8Has.ToString());
            }

            sw.Close();
            fs.Close();
        }

        private void SetIsHasAxis(DorveDor buf_cd, PdoData item_pdo)
        {
            // Axes 0 to 7 set Axis1Has to Axis8Has; other axes set no flag, and no flag is ever
            // cleared here.
            switch (buf_cd.Axis)
            {
                case 0:
                    item_pdo.Axis1Has = true;
                    break;

                case 1:
                    item_pdo.Axis2Has = true;
                    break;

                case 2:
                    item_pdo.Axis3Has = true;
                    break;

                case 3:
                    item_pdo.Axis4Has = true;
                    break;

                case 4:
                    item_pdo.Axis5Has = true;
                    break;

                case 5:
                    item_pdo.Axis6Has = true;
                    break;

                case 6:
                    item_pdo.Axis7Has = true;
                    break;

                case 7:
                    item_pdo.Axis8Has = true;
                    break;
            }
        }

        /// <summary> 将uint值转换为int表达的实际值 </summary>
        public object IntToValue(string type, uint value)
        {
            // The type string chooses how many low bits are kept and whether they are signed:
            // 0xFFFFFFFE gives -2 for INT8, 254 for UINT8, -2 for INT16, 65534 for UINT16 and -2
            // for INT32; unknown or null types return the raw uint.
            object ret = "-";
            byte[] Int32Array = new byte[4];
            switch (type)
            {
                case "INT8":
                    ret = (sbyte)value;
                    break;

                case "UINT8":
                    ret = (byte)value;
                    break;

                case "INT16":
                    ret = (short)value;
                    break;

                case "UINT16":
                    ret = (ushort)value;
                    break;

                case "INT32":
                    ret = (int)value;
                    break;

                case "UINT32":
                    ret = (uint)value;
                    break;

                case "FLOAT32":
                    // Bytes are laid out least significant first and BitConverter reads them in
                    // machine order, so on a little-endian machine the bit pattern is
                    // reinterpreted unchanged, for example 0x3F800000 gives 1.0.
                    Int32Array[0] = (byte)((value & 0x000000ff) >> 0);
                    Int32Array[1] = (byte)((value & 0x0000ff00) >> 8);
                    Int32Array[2] = (byte)((value & 0x00ff0000) >> 16);
                    Int32Array[3] = (byte)((value & 0xff000000) >> 24);
                    ret = BitConverter.ToSingle(Int32Array, 0);
                    break;

                default:
                    ret = value;
                    break;
            }
            return ret;
        }

        /// <summary> 将uint值转换为压缩16进制 </summary>
        public string IntToHexValue(string type, uint value)
        {
            // Signed types print their two's-complement bits: INT8 with 0xFF gives 0xFF and INT16
            // with 0xFFFE gives 0xFFFE; the 32-bit types print eight digits without the 0x prefix,
            // for example 255 gives 000000FF, and unknown types print the decimal value.
            string ret = "-";
            switch (type)
            {
                case "INT8":
                    ret = "0x" + ((sbyte)value).ToString("X2");
                    break;

                case "UINT8":
                    ret = "0x" + ((byte)value).ToString("X2");
                    break;

                case "INT16":
                    ret = "0x" + ((short)value).ToString("X4");
                    break;

                case "UINT16":
                    ret = "0x" + ((ushort)value).ToString("X4");
                    break;

                case "INT32":
                case "UINT32":
                case "FLOAT32":
                    ret = value.ToString("X8");
                    break;

                default:
                    ret = value.ToString();
                    break;
            }
            return ret;
        }
        #endregion

        #region 界面隐藏显示实现

        private void DtgEtherCat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same handler serves the monitor grid of either mode, so the selected row is cast
            // by mode; a null selection keeps the previous row for the trace menu.
            var buf_dtgbg = sender as System.Windows.Controls.DataGrid;
            if (_isDispAllValue == false)
            {
                if ((MonitorData)buf_dtgbg.SelectedItem != null)
                {
                    _currentSelectMonItem = (MonitorData)buf_dtgbg.SelectedItem;
                }
            }
            else
            {
                if ((MonitorDataAll)buf_dtgbg.SelectedItem != null)
                {
                    _currentSelectMonAllItem = (MonitorDataAll)buf_dtgbg.SelectedItem;
                }
            }
        }

        private void DtgPdoMon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection keeps the previous PDO row, so the trace menu still acts on the
            // last one chosen.
            if (dtgPdoMon.SelectedItem != null)
            {
                _currentSelectPdoObjDict = (PdoData)dtgPdoMon.SelectedItem;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Returns focus to the owner window once this one has closed.
            _mainWin.Activate();
        }
        #endregion
    }
}
