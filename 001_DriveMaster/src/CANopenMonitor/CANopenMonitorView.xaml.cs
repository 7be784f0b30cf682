/*
 * Shows the monitor entries of the Res.Helper.CANopen通讯 group and the PDO mapping of one drive, or
 * of every axis on that drive's port side by side, in a WPF window driven by dispatcher timers.
 * Window_Loaded picks the mode from _isDispAllValue, builds the monitor rows and per-axis columns
 * and starts the timers; Window_Closing stops them. TimerPdoMon builds PdoDataMon on its first
 * tick through ReadPdoInfo, rebuilds the TX or RX part when a drive flags a change, and writes
 * fresh values through SetPdoValue each second. The two-second status timers redraw the PDO grid
 * only when isNeedShowPdoData is raised, while the tree view decides which grid is visible.
 */
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using DriveMaster.Src.EtherCATMonitor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DriveMaster.Src.CANopenMonitor
{
    public partial class CANopenMonitorView : Window, IComponentConnector
    {
        /// <summary>
        /// Owner window; supplies dic_CDX for the all-axes mode and CDX.wTrace for the trace menu,
        /// and is activated again when this window closes.
        /// </summary>
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Drive the window was opened for. In single mode all monitor and PDO data come from it;
        /// in all mode it supplies the port number that selects the other drives, the reference
        /// MonitorDatabase version and the monitor list the rows are built from.
        /// </summary>
        private readonly DorveDor _cdx;

        #region 定时器和监控数据显示

        /// <summary>
        /// Set once in the constructor: false shows one drive, true shows every axis on the drive's
        /// port with one value column per axis.
        /// </summary>
        private bool _isDispAllValue = false;
        /// <summary>
        /// True after the tree selects the monitor grid, false after it selects a PDO view;
        /// TreeView_SelectedItemChanged uses it to choose between a monitor refresh request and
        /// draining the loop command queue.
        /// </summary>
        public bool _isEtherCatMonSelect = false;
        /// <summary>
        /// Single-mode rows: the entries of _cdx.Data.Mon in the CANopen通讯 group, filled once in
        /// Window_Loaded and bound to dtgEtherCat.
        /// </summary>
        private List<MonitorData> CANopenMon = new List<MonitorData>();
        /// <summary>
        /// All-mode rows, one per CANopen通讯 monitor entry, rebuilt from scratch every second by
        /// TimerUpdateMonValueAll_Tick.
        /// </summary>
        private List<MonitorDataAll> CANopenMonAll = new List<MonitorDataAll>();
        /// <summary>
        /// Last non-null row selected in dtgEtherCat; deselecting does not clear it, so the trace
        /// menu keeps using the previous row.
        /// </summary>
        private MonitorData _currentSelectMonItem;
        /// <summary>
        /// Counterpart of _currentSelectMonItem for dtgEtherCatAll; the trace menu prefers
        /// _currentSelectMonItem when both are set.
        /// </summary>
        private MonitorDataAll _currentSelectMonAllItem;
        /// <summary>
        /// Created in Window_Loaded in both modes; builds the PDO list on its first tick and
        /// refreshes PDO values once a second.
        /// </summary>
        private DispatcherTimer timerPdoMon;

        /// <summary>
        /// 监控 EtherCAT 状态时使用的定时器
        /// </summary>
        DispatcherTimer timerEtherCATSta = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
        #endregion

        /// <summary>
        /// Only created in all mode, which is why Window_Closing stops it with a null-conditional
        /// call.
        /// </summary>
        DispatcherTimer timerUpdateMonValueAll;
        /// <summary>
        /// All-mode counterpart of timerEtherCATSta: writes each axis's state label and applies
        /// pending PDO grid redraws.
        /// </summary>
        DispatcherTimer timerEtherCATStaAll = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        #region PDO 监控的变量

        /// <summary>
        /// 0 - PDO 监控
        /// 1 - TPDO
        /// 2 - RPDO
        /// </summary>
        private byte SelectIndex = 0;

        /// <summary>
        /// Lowered by the first TimerPdoMon tick before the list is built, so the full build runs
        /// once per window.
        /// </summary>
        private bool isNeedInitPdoList = true;
        /// <summary>
        /// Raised by TimerPdoMon_Tick after PDO rows are re-read; the next two-second status tick
        /// rebinds the PDO grid and lowers it, so the grid is rebound at most once per status tick
        /// instead of on every PDO tick.
        /// </summary>
        private bool isNeedShowPdoData = false;
        /// <summary>
        /// Rows for every PDO kind and axis; each row records its PdoKind and AxisPDO, which
        /// ShowPdoData and SetPdoValue filter on.
        /// </summary>
        public List<PdoData> PdoDataMon { get; private set; } = new List<PdoData>();
        /// <summary>
        /// Last non-null PDO row selected; read by the trace menu.
        /// </summary>
        private PdoData _currentSelectPdoObjDict;

        #endregion PDO 监控的变量

        #region ALL 模式下使用的对象
        /// <summary>
        /// Axis numbers shown in all mode, kept index-aligned with lstBufDorveDor by
        /// AxisAndDorveDorInit, so position i in both lists describes the same axis.
        /// </summary>
        private List<int> lstBufAxisNum = new List<int>();
        private List<DorveDor> lstBufDorveDor = new List<DorveDor>();
        #endregion 

        /// <summary>
        /// Sets Owner so the window stays tied to the main window. The title carries the drive's
        /// RemarkInfo and a one-based axis number, e.g. Axis 0 is shown as 1, or "???" when there
        /// is no drive or it is not online; Window_Loaded replaces the title in all mode.
        /// </summary>
        public CANopenMonitorView(MainWindow mainWin, bool isDispAllValue, DorveDor mcdx)
        {
            InitializeComponent();
            this.Owner = mainWin;

            _mainWin = mainWin;
            _isDispAllValue = isDispAllValue;


            _cdx = mcdx;
        if (_cdx != null && _cdx.isDriveProOnLine)
        {
            this.Title = DriveMaster.Properties.Res.Helper.CANopen监控 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
        }
        else
        {
            this.Title = DriveMaster.Properties.Res.Helper.CANopen监控 + " [" + Res.Helper.轴号 + "???]";
        }
        }

        #region 窗体事件



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The tree headers are built before either mode is set up, since the tree is used in
            // both.
            InitTreeView();

            if (!_isDispAllValue)
            {
                // Only entries whose Group equals Res.Helper.CANopen通讯 are listed.
                CANopenMon.AddRange(_cdx.Data.Mon.Where(x => x.Group == Res.Helper.CANopen通讯));
                // Opens the value column for this drive's axis, never red because there is no
                // other version to compare against.
                SetMonValueDisp(false, _cdx.Axis);

                ShowEtherCatMon();

                // Status refresh every 2 seconds; started after the grid is bound so the first
                // tick finds it ready.
                timerEtherCATSta.Interval = new TimeSpan(0, 0, 0, 2, 0);
                timerEtherCATSta.Tick += TimerEtherCATSta_Tick;
                timerEtherCATSta.Start();
            }
            else
            {
                this.Title = Res.Helper.CANopen监控 + "(" + Res.Helper.所有 + ")";

                // MonitorDatabase version of the opened drive; in the loop below each axis whose
                // drive reports a different version gets a red column, e.g. a mismatch on axis 2
                // paints column 3 red.
                string sVer = _cdx.Data.Info.DbVersion.MonitorDatabase;
                gbEtherCATStatusAll.Visibility = Visibility.Visible;
                // The single-drive status view is hidden; gbEtherCATStatusAll holds the per-axis
                // labels written by SetAxisStatus.
                _CANopenView.Visibility = Visibility.Collapsed;

                // Must run before the rows are built, because every MonitorDataAll receives the
                // axis and drive lists.
                AxisAndDorveDorInit();



                #region 初始化监控
                // Each row is given the entry's position i in _cdx.Data.Mon together with the axis
                // and drive lists.
                for (int i = 0; i < _cdx.Data.Mon.Count; i++)
                {
                    if (_cdx.Data.Mon[i].Group != Res.Helper.CANopen通讯) continue;
                    MonitorDataAll item = new MonitorDataAll(lstBufAxisNum, lstBufDorveDor, i, _cdx.Data.Mon[i]);
                    CANopenMonAll.Add(item);
                }
                // One column per listed axis; axis numbers above 7 get none, since SetMonValueDisp
                // ignores them.
                for (int i = 0; i < lstBufAxisNum.Count; i++)
                {
                    if (sVer != lstBufDorveDor[i].Data.Info.DbVersion.MonitorDatabase)
                    {
                        SetMonValueDisp(true, lstBufAxisNum[i]);
                    }
                    else
                    {
                        SetMonValueDisp(false, lstBufAxisNum[i]);
                    }
                }
                ShowEtherCatMonAll();

                // Rebuilds the all-axes rows every second.
                timerUpdateMonValueAll = new DispatcherTimer();
                timerUpdateMonValueAll.Interval = new TimeSpan(0, 0, 0, 1, 0);
                timerUpdateMonValueAll.Tick += TimerUpdateMonValueAll_Tick;
                timerUpdateMonValueAll.Start();
                #endregion

                timerEtherCATStaAll.Interval = new TimeSpan(0, 0, 0, 2, 0);
                timerEtherCATStaAll.Tick += TimerEtherCATStaAll_Tick;
                timerEtherCATStaAll.Start();
            }

            // Runs in both modes; its first tick builds the PDO list, so the PDO grids stay empty
            // for about the first second.
            timerPdoMon = new DispatcherTimer();
            timerPdoMon.Interval = new TimeSpan(0, 0, 0, 1, 0);
            timerPdoMon.Tick += TimerPdoMon_Tick;
            timerPdoMon.Start();

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops every timer this window may have started. timerEtherCATSta is created at field
            // initialisation so it needs no null check, and stopping it is harmless in all mode
            // where it never started.
            timerEtherCATSta.Stop();
            if (_isDispAllValue)
            {
                timerEtherCATStaAll.Stop();
            }
            timerPdoMon?.Stop();
            timerUpdateMonValueAll?.Stop();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Returns focus to the owner window after this one has closed.
            _mainWin.Activate();
        }

        private void TraceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds the trace channel; only 0 to 7 are accepted, and nothing happens when the
            // trace window does not exist.
            int wtId = Convert.ToInt32(((MenuItem)sender).Tag.ToString());
            if (wtId < 0 || wtId > 7) return;
            if (_mainWin.CDX.wTrace == null) return;
            // Two steps up the logical tree from the clicked item is taken as the ContextMenu; its
            // PlacementTarget tells which grid the menu was opened on.
            DependencyObject contextMenu =
                LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent((DependencyObject)sender));

            DataGrid placementGrid = (contextMenu as ContextMenu).PlacementTarget as DataGrid;
            string name;
            // A target that is not a DataGrid gives an empty name, which matches neither branch
            // below, so the click does nothing.
            if (placementGrid != null)
                name = placementGrid.Name;
            else
                name = "";

            // For either monitor grid, the selected row's first Name and its Number go to the
            // chosen trace channel; the single-mode selection wins when both are set.
            if ((name == "dtgEtherCat" || name == "dtgEtherCatAll") && (_currentSelectMonItem !=null || _currentSelectMonAllItem !=null ))
            {

                string sItem = "";
                int number = 0;

                if (_currentSelectMonItem != null)
                {
                    sItem = _currentSelectMonItem.Name[0];
                    number = _currentSelectMonItem.Number;
                }
                else 
                {
                    sItem = _currentSelectMonAllItem.Name[0];
                    number = _currentSelectMonAllItem.Number;
                }
                _mainWin.CDX.wTrace.SelectMonitor(wtId, sItem, number);

            }
            else if (name == "dtgPdoMon" && _currentSelectPdoObjDict != null && _currentSelectPdoObjDict.PdoObjDict != null)
            {
                // RXPDO maps to 0 and every other kind to 1; the row's ObjectData supplies the
                // data type. Rows with no dictionary match have no PdoObjDict and are skipped by
                // the condition above.
                _mainWin.CDX.wTrace.SelectPdoData(wtId, _currentSelectPdoObjDict.PdoKind == OBJ_READ.RXPDO ? 0 : 1, _currentSelectPdoObjDict.Number, _currentSelectPdoObjDict.Description, (_currentSelectPdoObjDict.PdoObjDict as ObjectData).DataType);
            }
        }

        #endregion 窗体事件

        #region 数据网格事件
        private void DtgPdoMon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null selections are ignored, so the last chosen row stays current for the trace
            // menu.
            if ((PdoData)dtgPdoMon.SelectedItem != null) _currentSelectPdoObjDict = (PdoData)dtgPdoMon.SelectedItem;
    
        }

        private void DtgEtherCat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shared handler for both monitor grids; the mode flag decides which row type and
            // selection field apply.
            DataGrid dg = sender as DataGrid;
            if (!_isDispAllValue)
            {
                if ((MonitorData)dg.SelectedItem != null) _currentSelectMonItem = (MonitorData)dg.SelectedItem;
            }
            else
            {
                if ((MonitorDataAll)dg.SelectedItem != null) _currentSelectMonAllItem = (MonitorDataAll)dg.SelectedItem;

            }
        }

        #endregion 数据网格事件

        /// <summary>
        /// Tag "0" shows the monitor grid of the current mode; "1", "2" and "3" show the PDO grid
        /// with all, TX or RX rows through SelectIndex 0, 1 or 2. Any other tag leaves the grids
        /// and _isEtherCatMonSelect unchanged but still runs the follow-up step at the end.
        /// </summary>
        private async void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeView view = (TreeView)sender;
            TreeViewItem currentItem = view.SelectedItem as TreeViewItem;

            if (currentItem is TreeViewItem)
            {
                string index = currentItem.Tag.ToString();
                if (index == "0")
                {
                    if (!_isDispAllValue)
                    {
                        this.dtgEtherCatAll.Visibility = Visibility.Collapsed;
                        this.dtgEtherCat.Visibility = Visibility.Visible;
                        ShowEtherCatMon();
                    }
                    else
                    {
                        this.dtgEtherCatAll.Visibility = Visibility.Visible;
                        this.dtgEtherCat.Visibility = Visibility.Collapsed;
                        ShowEtherCatMonAll();
                    }
                    // Only this branch sets the flag to true; every PDO branch sets it to false.
                    this._isEtherCatMonSelect = true;
                    this.dtgPdoMon.Visibility = Visibility.Collapsed;
                }
                else if (index == "1")
                {
                    this.dtgPdoMon.Visibility = Visibility.Visible;
                    this.dtgEtherCat.Visibility = Visibility.Collapsed;
                    this.dtgEtherCatAll.Visibility = Visibility.Collapsed;
                    SelectIndex = 0;
                    ShowPdoData(SelectIndex);
                    this._isEtherCatMonSelect = false;

                }
                else if (index == "2")
                {
                    this.dtgPdoMon.Visibility = Visibility.Visible;
                    this.dtgEtherCat.Visibility = Visibility.Collapsed;
                    this.dtgEtherCatAll.Visibility = Visibility.Collapsed;
                    SelectIndex = 1;
                    ShowPdoData(SelectIndex);
                    this._isEtherCatMonSelect = false;
                }
                else if (index == "3")
                {
                    this.dtgPdoMon.Visibility = Visibility.Visible;
                    this.dtgEtherCat.Visibility = Visibility.Collapsed;
                    this.dtgEtherCatAll.Visibility = Visibility.Collapsed;
                    SelectIndex = 2;
                    ShowPdoData(SelectIndex);
                    this._isEtherCatMonSelect = false;
                }

                    // After the switch, the monitor view requests a real-time refresh with
                    // MON_CODE.NONE; a PDO view instead dequeues each command from
                    // LoopCANOpenOrEtherCATCmdList and awaits RemoveLoopCommand for it until the
                    // queue is empty.
                    if (_isEtherCatMonSelect) 
                    {
                    
                    await _cdx?.ReadRealTimeRefreshEtherCATMonitorData(MON_CODE.NONE);
                    }
                    else
                    {
                    CommandSerialPort cmd = null;
                    // The comparison with true is false when _cdx or the queue is null, which ends
                    // the loop before it runs.
                    while (_cdx?.LoopCANOpenOrEtherCATCmdList?.TryDequeue(out cmd)==true) 
                    {
                        await _cdx?.RemoveLoopCommand(cmd);
                    }    
                    }


            }
        }

        #region 显示状态监控结果
        /// <summary>
        /// ItemsSource is cleared before being set to the same list again: assigning the same
        /// instance would not count as a change, so the grid would keep its old rows; the null step
        /// forces it to read the list anew.
        /// </summary>
        private void ShowEtherCatMon()
        {
            dtgEtherCat.ItemsSource = null;
            this.dtgEtherCat.Visibility = Visibility.Visible;
            this.dtgEtherCatAll.Visibility = Visibility.Collapsed;
            dtgEtherCat.ItemsSource = CANopenMon;

        }

        /// <summary>
        /// Same rebinding as ShowEtherCatMon; needed every second because
        /// TimerUpdateMonValueAll_Tick refills CANopenMonAll in place.
        /// </summary>
        private void ShowEtherCatMonAll()
        {
            dtgEtherCatAll.ItemsSource = null;
            this.dtgEtherCat.Visibility = Visibility.Collapsed;
            this.dtgEtherCatAll.Visibility = Visibility.Visible;
            dtgEtherCatAll.ItemsSource = CANopenMonAll;
        }

        /// <summary>
        /// kind follows SelectIndex: 0 binds all rows, 1 only TXPDO, 2 only RXPDO; any other value
        /// leaves the grid empty. The filtered views are lazy queries, so they reflect PdoDataMon
        /// when the grid enumerates them.
        /// </summary>
        private void ShowPdoData(byte kind)
        {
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

        #endregion

        #region 界面绘制
        /// <summary>
        /// Gives each of the four tree nodes an icon and a title; the icons are application
        /// resources under the window's img folder.
        /// </summary>
        private void InitTreeView()
        {
            CustomizeTreeViewItem(item0, Res.Helper.CANopen监控, "64.ico");

            CustomizeTreeViewItem(item1, DriveMaster.Properties.Resources.PDO_监控, "PdoList.png");
            CustomizeTreeViewItem(item2, "Transmit PDO", "Transmit.png");
            CustomizeTreeViewItem(item3, "Receive PDO", "Receive.png");
        }

        /// <summary>
        /// The header becomes a horizontal panel holding a 16x16 icon loaded through a pack URI and
        /// the title 5 units to its right.
        /// </summary>
        private void CustomizeTreeViewItem(TreeViewItem item, string title, string iconFileName)
        {
            StackPanel stackPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(2)
            };

            Image image = new Image
            {
                Source = new BitmapImage(new Uri($"pack://application:,,,/Src/CANopenMonitor/img/{iconFileName}")),
                Width = 16,
                Height = 16
            };
                

            TextBlock textBlock = new TextBlock
            {
                Text = title,
                Margin = new Thickness(5, 0, 0, 0)
            };

            stackPanel.Children.Add(image);
            stackPanel.Children.Add(textBlock);

            item.Header = stackPanel;
        }

        /// <summary>
        /// Opens the column set for one axis: AxisNum 0 to 7 maps to columns 1 to 8 with a
        /// one-based header, e.g. AxisNum 2 shows dgColValue3, dgtcValueAxis3 and spAxis3 labelled
        /// 3. isNeedRed paints the value column red; any other AxisNum changes nothing. Columns are
        /// only ever shown here, never hidden again.
        /// </summary>
        private void SetMonValueDisp(bool isNeedRed,int AxisNum)
        {
            switch (AxisNum)
            {
                case 0:
                    dgColValue1.Header = Res.Helper.轴号 + "1";
                    dgColValue1.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue1.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis1.Visibility = Visibility.Visible;
                    dgtcValueAxis1.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "1";
                    spAxis1.Visibility = Visibility.Visible;
                    break;
                case 1:
                    dgColValue2.Header = Res.Helper.轴号 + "2";
                    dgColValue2.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue2.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis2.Visibility = Visibility.Visible;
                    dgtcValueAxis2.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "2";
                    spAxis2.Visibility = Visibility.Visible;
                    break;
                case 2:
                    dgColValue3.Header = Res.Helper.轴号 + "3";
                    dgColValue3.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue3.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis3.Visibility = Visibility.Visible;
                    dgtcValueAxis3.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "3";
                    spAxis3.Visibility = Visibility.Visible;
                    break;
                case 3:
                    dgColValue4.Header = Res.Helper.轴号 + "4";
                    dgColValue4.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue4.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis4.Visibility = Visibility.Visible;
                    dgtcValueAxis4.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "4";
                    spAxis4.Visibility = Visibility.Visible;
                    break;
                case 4:
                    dgColValue5.Header = Res.Helper.轴号 + "5";
                    dgColValue5.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue5.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis5.Visibility = Visibility.Visible;
                    dgtcValueAxis5.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "5";
                    spAxis5.Visibility = Visibility.Visible;
                    break;
                case 5:
                    dgColValue6.Header = Res.Helper.轴号 + "6";
                    dgColValue6.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue6.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis6.Visibility = Visibility.Visible;
                    dgtcValueAxis6.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "6";
                    spAxis6.Visibility = Visibility.Visible;
                    break;
                case 6:
                    dgColValue7.Header = Res.Helper.轴号 + "7";
                    dgColValue7.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue7.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis7.Visibility = Visibility.Visible;
                    dgtcValueAxis7.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "7";
                    spAxis7.Visibility = Visibility.Visible;
                    break;
                case 7:
                    dgColValue8.Header = Res.Helper.轴号 + "8";
                    dgColValue8.Visibility = Visibility.Visible;
                    if (isNeedRed) dgColValue8.Foreground = new SolidColorBrush(Colors.Red);
                    dgtcValueAxis8.Visibility = Visibility.Visible;
                    dgtcValueAxis8.Header = DriveMaster.Properties.Resources.当前值 + Res.Helper.轴号 + "8";
                    spAxis8.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region 定时刷新

        /// <summary>
        /// Every 2 seconds in single mode: when the drive's monitor list has more than 162 entries,
        /// the value at position 162 is cast to int and passed to _CANopenView.Refresh.
        /// </summary>
        private void TimerEtherCATSta_Tick(object sender, EventArgs e)
        {
        if(_cdx?.Data?.Mon?.Count > 162)
        {
            _CANopenView.Refresh((int)_cdx.Data.Mon[162].Value);
        }

            // Applies a PDO grid rebind requested by TimerPdoMon_Tick.
            if (isNeedShowPdoData)
            {
                ShowPdoData(SelectIndex);
                isNeedShowPdoData = false;
            }
        }
        /// <summary>
        /// 重新生成数据集合实现刷新功能
        /// </summary>
        private void TimerUpdateMonValueAll_Tick(object sender, EventArgs e)
        {
            // While a PDO grid is visible the monitor rows are not rebuilt; the first tick after
            // the monitor grid returns brings them up to date.
            if (dtgPdoMon.Visibility == Visibility.Visible)
            {
                return;
            }
            CANopenMonAll.Clear();
            // Same filter and construction as in Window_Loaded, so each rebuild yields the rows in
            // the same order with the same positions in Mon.
            for (int i = 0; i < _cdx.Data.Mon.Count; i++)
            {
                if (_cdx.Data.Mon[i].Group != Res.Helper.CANopen通讯) continue;
                MonitorDataAll item = new MonitorDataAll(lstBufAxisNum, lstBufDorveDor, i, _cdx.Data.Mon[i]);
                CANopenMonAll.Add(item);
            }
            // The tick already runs on the dispatcher thread, so Invoke calls ShowEtherCatMonAll
            // directly.
            this.Dispatcher.Invoke(() =>
            {
                ShowEtherCatMonAll();
            });
        }


        private void TimerPdoMon_Tick(object sender, EventArgs e)
        {
            // The flag is lowered before building so the full build happens only on the first
            // tick.
            if (isNeedInitPdoList)
            {
                isNeedInitPdoList = false;
                PdoDataMon.Clear();
                if (!_isDispAllValue)
                {
                    this.InitPdoList();
                }
                else
                {
                    this.InitPdoListAll();
                }
            }
            // Single mode: when SysInter.TxPDO or RxPDO equals PDOSTA.PDO索引信息发生变化, that kind's
            // rows are dropped and re-read and a grid rebind is queued; values of both kinds are
            // then refreshed on every tick.
            if (!_isDispAllValue)
            {
                if (_cdx.Data.MonSta.SysInter.TxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                {
                    IEnumerable<PdoData> collection = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.TXPDO);
                    // Reverse buffers the whole filtered sequence before yielding, so removing
                    // from PdoDataMon inside the loop does not disturb the enumeration, as
                    // iterating the Where query directly would.
                    foreach (PdoData item in collection.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }
                    // ReadPdoInfo is async void and not awaited, so its rows may be added after
                    // this tick returns; the rebind queued here is applied by a later status tick.
                    ReadPdoInfo(OBJ_READ.TXPDO , _cdx);
                    isNeedShowPdoData = true;
                }
                if (_cdx.Data.MonSta.SysInter.RxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                {
                    IEnumerable<PdoData> collection = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.RXPDO);
                    foreach (PdoData item in collection.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }
                    ReadPdoInfo(OBJ_READ.RXPDO , _cdx);
                    isNeedShowPdoData = true;
                }

                // Also not awaited; each call writes into whichever rows of its kind and axis
                // exist when its read completes.
                SetPdoValue(OBJ_READ.TXPDO , _cdx);
                SetPdoValue(OBJ_READ.RXPDO , _cdx);
            }
            else
            {

                // All mode: a flag raised by any one drive drops that kind's rows for every axis
                // and re-reads them from every drive.
                bool needUpdateTxpdo = false;
                bool needUpdateRxpdo = false;
                for (int i =0; i < lstBufDorveDor.Count;i++)
                {
                    if (lstBufDorveDor[i].Data.MonSta.SysInter.TxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                    {
                        needUpdateTxpdo = true;
                    }
                    if (lstBufDorveDor[i].Data.MonSta.SysInter.RxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                    {
                        needUpdateRxpdo = true;
                    }
                }
                if(needUpdateTxpdo)
                {
                    IEnumerable<PdoData> collection = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.TXPDO);
                    foreach (PdoData item in collection.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }
                    for (int i = 0; i < lstBufDorveDor.Count; i++)
                    {
                        ReadPdoInfo(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                    }

                    isNeedShowPdoData = true;
                }
                if (needUpdateRxpdo)
                {
                    IEnumerable<PdoData> collection = PdoDataMon.Where(x => x.PdoKind == OBJ_READ.RXPDO);
                    foreach (PdoData item in collection.Reverse())
                    {
                        PdoDataMon.Remove(item);
                    }
                    for (int i = 0; i < lstBufDorveDor.Count; i++)
                    {
                        ReadPdoInfo(OBJ_READ.RXPDO, lstBufDorveDor[i]);
                    }
                    isNeedShowPdoData = true;
                }
                // Values of both kinds are refreshed for every drive on each tick.
                for (int i = 0; i < lstBufDorveDor.Count; i++)
                {
                    SetPdoValue(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                    SetPdoValue(OBJ_READ.RXPDO, lstBufDorveDor[i]);

                }
            }

        }

        /// <summary>
        /// Every 2 seconds in all mode, each drive's StaMac code becomes a state name on its axis
        /// label: 1 Init, 2 Pre-Operational, 3 Bootstrap, 4 Safe-Operational, 8 Operational. Any
        /// other code leaves the label showing its last text.
        /// </summary>
        private void TimerEtherCATStaAll_Tick(object sender, EventArgs e)
        {
            //监控 EtherCAT 状态
            for(int i=0;i < lstBufDorveDor.Count;i++)
            {
                switch (lstBufDorveDor[i].Data.MonSta.ALStaReg.StaMac)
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
            // Same pending PDO grid rebind as in the single-mode status tick.
            if (isNeedShowPdoData)
            {
                isNeedShowPdoData = false;
                ShowPdoData(SelectIndex);
            }
        }
        /// <summary>
        /// Axis 0 to 7 writes lbStatusAxis1 to lbStatusAxis8; any other axis is ignored.
        /// </summary>
        private void SetAxisStatus(int Axis,string status)
        {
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
        #endregion

        /// <summary>
        /// Fills the parallel axis and drive lists from the main window's map, keyed by port and
        /// then axis, keeping only the port of _cdx in the map's enumeration order. An empty map
        /// falls back to the opened drive alone; a map with no entry for this port leaves both
        /// lists empty, so no axis columns, PDO rows or status labels appear.
        /// </summary>
        private void AxisAndDorveDorInit()
        {
            lstBufAxisNum.Clear();
            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> keyValue in _mainWin.dic_CDX)
            {
                if (keyValue.Key == _cdx.PortNumber)
                {
                    foreach (KeyValuePair<int, DorveDor> keyValue2 in keyValue.Value)
                    {
                        lstBufAxisNum.Add(keyValue2.Key);
                        lstBufDorveDor.Add(keyValue2.Value);
                    }
                }
            }
            if (_mainWin.dic_CDX.Count == 0)
            {
                lstBufAxisNum.Add(_cdx.Axis);
                lstBufDorveDor.Add(_cdx);
            }
        }

        /// <summary>
        /// Single mode: starts the TX and RX index reads, then the value reads. None are awaited,
        /// so a value read may complete before any rows exist and write nothing; later TimerPdoMon
        /// ticks repeat the value reads.
        /// </summary>
        private void InitPdoList()
        {
            ReadPdoInfo(OBJ_READ.TXPDO , _cdx);
            ReadPdoInfo(OBJ_READ.RXPDO , _cdx);
            SetPdoValue(OBJ_READ.TXPDO , _cdx);
            SetPdoValue(OBJ_READ.RXPDO , _cdx);
        }
        /// <summary>
        /// Reads up to 16 mapping entries of one PDO kind from a drive into an 18-slot buffer and
        /// adds a row for each non-zero entry. An entry packs the object index in bits 31-16, the
        /// sub-index in bits 15-8 and the size in bits 6-0, e.g. 0x20010208 gives index 0x2001,
        /// sub-index 2, size 8. A false result adds no rows.
        /// </summary>
        private async void ReadPdoInfo(OBJ_READ dataKind , DorveDor buf_cd)
        {
            uint[] objData = new uint[18];
            bool ret = await buf_cd.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_PDO_INDEX, objData, "" , CommunicationProtocol.CommandPriorityLevel.Low);
            if (ret)
            {
                for (int i = 0; i < 16; i++)
                {
                    uint obj = objData[i];
                    PdoData pdo = new PdoData();
                    // Zero entries are skipped, so Number keeps the slot position i from 0 to 15
                    // and may have gaps.
                    if (obj != 0)
                    {
                        pdo.PdoKind = dataKind;
                        pdo.Number = i;
                        pdo.Index = (ushort)((obj & 0xFFFF0000) >> 16);
                        pdo.SubIndex = (byte)((obj & 0x0000FF00) >> 8);
                        pdo.Size = (byte)(obj & 0x0000007F);
                        pdo.AxisPDO = buf_cd.Axis;
                        // The dictionary entry matching index and sub-index supplies name, unit,
                        // data type and mask type; without a match only the Resources.未找到对象信息
                        // description is set here.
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
                            pdo.Description = DriveMaster.Properties.Resources.未找到对象信息;
                        }
                        // Marks the row with the drive's axis, which SetPdoValue checks before
                        // writing that axis's value text.
                        SetIsHasAxis(buf_cd,pdo);
                        PdoDataMon.Add(pdo);
                    }
                }
            }
        }

        /// <summary>
        /// All mode: the same four reads as InitPdoList, started for every drive in list order,
        /// none of them awaited.
        /// </summary>
        private void InitPdoListAll()
        {
            for(int i =0;i<lstBufDorveDor.Count;i++)
            {
                ReadPdoInfo(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                ReadPdoInfo(OBJ_READ.RXPDO, lstBufDorveDor[i]);
                SetPdoValue(OBJ_READ.TXPDO, lstBufDorveDor[i]);
                SetPdoValue(OBJ_READ.RXPDO, lstBufDorveDor[i]);
            }
        }
        /// <summary>
        /// Reads current values for one PDO kind from a drive and writes them as text into that
        /// drive's axis column. Rows of that kind and axis are taken in list order and the k-th row
        /// gets objData[k], e.g. with three TX rows for axis 1, objData[0], [1] and [2] go to
        /// ValueText2 of the first, second and third row. Axis numbers outside 0 to 7 write
        /// nothing.
        /// </summary>
        private async void SetPdoValue(OBJ_READ dataKind , DorveDor buf_cd)
        {
            uint[] objData = new uint[18];
            bool ret = await buf_cd.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_MON_VAL, objData, "" , CommunicationProtocol.CommandPriorityLevel.Low);
            if (ret)
            {
                var pdoList = PdoDataMon.Where(x => x.PdoKind == dataKind && x.AxisPDO == buf_cd.Axis );
                // ToList takes the matching rows once, so later changes to PdoDataMon do not
                // affect this pass.
                List<PdoData> buf_lstpdo = pdoList.ToList();

                int index = 0;
                switch (buf_cd.Axis)
                {
                    case 0:
                        index = 0;
                        foreach (var item in buf_lstpdo)
                        {
                            if (item.Axis1Has)
                            {
                                // BYTES-masked objects are shown as hex through IntToHexValue, all
                                // others as numbers through IntToValue.
                                if (item.MaskType == OBJ_MASKTYPE.BYTES)
                                {
                                    item.ValueText1 = IntToHexValue(item.PdoDataType, objData[index]);
                                }
                                else
                                {
                                    item.ValueText1 = IntToValue(item.PdoDataType, objData[index]).ToString();
                                }
                            }
                            // index advances for every row of this axis even when its Has flag is
                            // false, so buffer positions stay aligned with the row order.
                            index++;
                        }
                        break;
                    case 1:
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
                        index = 0;
                        foreach (var item in buf_lstpdo)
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
        /// <summary>
        /// Reinterprets a raw 32-bit value as the named type; the casts keep only the low bits,
        /// e.g. 0xFFFFFFFE as INT16 gives -2 and as UINT8 gives 254. Unknown type names return the
        /// raw uint unchanged.
        /// </summary>
        public object IntToValue(string type, UInt32 value)
        {
            object obj = "-";
            switch (type)
            {
                case "INT8":
                    obj = (sbyte)value;
                    break;
                case "UINT8":
                    obj = (byte)value;
                    break;

                case "INT16":
                    obj = (Int16)value;
                    break;
                case "UINT16":
                    obj = (UInt16)value;
                    break;

                case "INT32":
                    obj = (Int32)value;
                    break;
                case "UINT32":
                    obj = (UInt32)value;
                    break;

                // The four bytes are laid out lowest first, so on a little-endian machine
                // BitConverter reads the same bit pattern as an IEEE single, e.g. 0x3F800000 gives
                // 1.0.
                case "FLOAT32":
                    byte[] bufInt = new byte[4];

                    bufInt[0] = (byte)(value & 0X000000FF);
                    bufInt[1] = (byte)((value & 0X0000FF00) >> 8);
                    bufInt[2] = (byte)((value & 0X00FF0000) >> 16);
                    bufInt[3] = (byte)((value & 0XFF000000) >> 24);
                    obj = BitConverter.ToSingle(bufInt, 0);
                    break;
                default:
                    obj = value;
                    break;
            }
            return obj;
        }

        /// <summary>
        /// Hex text sized to the type: 8- and 16-bit types get a 0x prefix and 2 or 4 digits of the
        /// truncated value, e.g. 0x12345 as UINT16 gives "0x2345" and 0xFFFFFFFE as INT8 gives
        /// "0xFE". INT32, UINT32 and FLOAT32 print all 8 digits with no prefix; unknown types print
        /// decimal.
        /// </summary>
        public string IntToHexValue(string type, UInt32 value)
        {
            string obj = "-";
            switch (type)
            {
                case "INT8":
                    obj = "0x" + ((sbyte)value).ToString("X2");
                    break;
                case "UINT8":
                    obj = "0x" + ((byte)value).ToString("X2");
                    break;

                case "INT16":
                    obj = "0x" + ((Int16)value).ToString("X4");
                    break;
                case "UINT16":
                    obj = "0x" + ((UInt16)value).ToString("X4");
                    break;

                case "INT32":
                case "UINT32":
                case "FLOAT32":
                    obj = value.ToString("X8");
                    break;
                default:
                    obj = value.ToString();
                    break;
            }
            return obj;
        }
        /// <summary>
        /// Sets the Has flag matching the drive's axis, 0 to 7 mapping to Axis1Has through
        /// Axis8Has; any other axis sets no flag.
        /// </summary>
        private void SetIsHasAxis(DorveDor buf_cd,PdoData item_pdo)
        {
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
                default:
                    break;
            }

        }
    }
}
