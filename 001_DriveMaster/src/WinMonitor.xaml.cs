/*
 * The monitor window: the drive's monitor items (Data.Mon) by group, with their live values. The main
 * window shows its content in the monitor tab; the port node's context menu opens it as a dialog. While
 * MainWindow.isDispAllMon is set (a port node is selected) it shows one value column per axis of the
 * port. While its content is visible, the items of the shown group are read from the drive(s) twice a
 * second; Ref_Click reads a group once on demand (the IO tab reads the status group this way).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static DorveDor.Enums;
using static DorveDor.Property;
using Res = DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// WinMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class WinMonitor : Window
    {
        #region Private Field
        private readonly MainWindow Main;
        private DorveDor _cdx;
        /// <summary> the drives whose values are shown: the current axis, or every axis of its port </summary>
        private List<DorveDor> _lsAxis = new List<DorveDor>();
        private MON_GROUP _group = MON_GROUP.常用;
        /// <summary> indexes into Data.Mon of the shown items </summary>
        private List<int> _lsShown = new List<int>();
        private List<MonitorDataAll> _lsRowAll = new List<MonitorDataAll>();
        private bool _isReading = false;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        #endregion

        #region Public Field
        /// <summary> number of the shown group (MON_GROUP), the argument of Ref_Click for this window's refresh </summary>
        public string numY = ((int)MON_GROUP.常用).ToString();
        #endregion

        #region Constructor
        public WinMonitor(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = mainWin;
            Main = mainWin;
            foreach (MON_GROUP grp in Enum.GetValues(typeof(MON_GROUP)))
            {
                Button btn = new Button() { Name = "btn" + grp, Content = GroupText(grp), Tag = grp, Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2) };
                btn.Click += (s, e) => SelectGroup((MON_GROUP)((Button)s).Tag);
                spGroup.Children.Add(btn);
            }
            RefreshData(mcdx);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
        #endregion

        #region Public Method
        /// <summary>
        /// 切换驱动器：刷新显示的轴和监控项
        /// </summary>
        public void RefreshData(DorveDor mcdx)
        {
            _cdx = mcdx;
            if (_cdx == null)
                return;
            _lsAxis = Main.isDispAllMon
                ? Main.lsCDX.Where(x => x.PortNumber == _cdx.PortNumber && x.Axis < 8).OrderBy(x => x.Axis).ToList()
                : new List<DorveDor>() { _cdx };
            if (_lsAxis.Count == 0)
                _lsAxis.Add(_cdx);
            if (Main.isDispAllMon)
                Title = Properties.Resources._监控数据.Trim('\t', '\n', '\r') + " [COM" + _cdx.PortNumber + "] (" + Res.Helper.所有 + ")";
            else if (_cdx.isDriveProOnLine)
                Title = Properties.Resources._监控数据.Trim('\t', '\n', '\r') + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else
                Title = Properties.Resources._监控数据.Trim('\t', '\n', '\r') + " [" + Res.Helper.轴号 + "???]";
            SelectGroup(Main.CurrentSelectMonGroup);
        }

        /// <summary>
        /// 显示一组监控项
        /// </summary>
        public void SelectGroup(MON_GROUP grp)
        {
            _group = grp;
            Main.CurrentSelectMonGroup = grp;
            numY = ((int)grp).ToString();
            foreach (Button btn in spGroup.Children.OfType<Button>())
            {
                btn.FontWeight = (MON_GROUP)btn.Tag == grp ? FontWeights.Bold : FontWeights.Normal;
            }
            if (_cdx == null)
                return;

            _lsShown = Enumerable.Range(0, _cdx.Data.Mon.Count).Where(i => InGroup(_cdx.Data.Mon[i], grp)).ToList();
            bool isAll = Main.isDispAllMon;
            DataGridTextColumn[] cols = { colValue1, colValue2, colValue3, colValue4, colValue5, colValue6, colValue7, colValue8 };
            colValue.Visibility = isAll ? Visibility.Collapsed : Visibility.Visible;
            for (int k = 0; k < cols.Length; k++)
            {
                cols[k].Header = Res.Helper.轴 + (k + 1);
                cols[k].Visibility = isAll && _lsAxis.Any(x => x.Axis == k) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (isAll)
            {
                List<int> axisNums = _lsAxis.Select(x => x.Axis).ToList();
                _lsRowAll = _lsShown.Select(i => new MonitorDataAll(axisNums, _lsAxis, i, _cdx.Data.Mon[i])).ToList();
                dtgMon.ItemsSource = _lsRowAll;
            }
            else
            {
                _lsRowAll.Clear();
                dtgMon.ItemsSource = _lsShown.Select(i => _cdx.Data.Mon[i]).ToList();
            }
        }

        /// <summary>
        /// 刷新：读取一次某组（组号）的监控项
        /// </summary>
        public async void Ref_Click(string num)
        {
            MON_GROUP grp = int.TryParse(num, out int n) ? (MON_GROUP)n : _group;
            if (_cdx == null)
                return;
            await ReadItems(Enumerable.Range(0, _cdx.Data.Mon.Count).Where(i => InGroup(_cdx.Data.Mon[i], grp)).ToList());
        }
        #endregion

        #region Private Method
        private static string GroupText(MON_GROUP grp)
        {
            return Res.Helper.ResourceManager.GetString(grp.ToString()) ?? grp.ToString();
        }

        /// <summary>
        /// Items carry their group as its text (CANopen drives name the EtherCAT group CANopen通讯); the two
        /// custom groups are flags of the item.
        /// </summary>
        private static bool InGroup(MonitorData m, MON_GROUP grp)
        {
            switch (grp)
            {
                case MON_GROUP.全部:
                    return true;
                case MON_GROUP.自定义1:
                    return m.Customize1;
                case MON_GROUP.自定义2:
                    return m.Customize2;
                case MON_GROUP.EtherCAT通讯:
                    return m.Group == Res.Helper.EtherCAT通讯 || m.Group == Res.Helper.CANopen通讯;
                default:
                    return m.Group == GroupText(grp);
            }
        }

        /// <summary>
        /// Reads the given items (indexes into Data.Mon) from every shown drive, 60 per request.
        /// </summary>
        private async Task ReadItems(List<int> items)
        {
            if (_isReading)
                return;
            _isReading = true;
            try
            {
                foreach (DorveDor cdx in _lsAxis.ToList())
                {
                    if (!cdx.IsOpen || cdx.PauseAutoRead)
                        continue;
                    ushort[] nums = items.Where(i => i < cdx.Data.Mon.Count).Select(i => (ushort)cdx.Data.Mon[i].Number).ToArray();
                    foreach (ushort[] part in nums.Chunk(60))
                    {
                        await cdx.Monitor(MON_CODE.NONE, part.Length, part, false);
                    }
                }
            }
            finally
            {
                _isReading = false;
            }
            foreach (MonitorDataAll r in _lsRowAll)
            {
                r.ValueText1 = r.MonDataAxis1.ValueText;
                r.ValueText2 = r.MonDataAxis2.ValueText;
                r.ValueText3 = r.MonDataAxis3.ValueText;
                r.ValueText4 = r.MonDataAxis4.ValueText;
                r.ValueText5 = r.MonDataAxis5.ValueText;
                r.ValueText6 = r.MonDataAxis6.ValueText;
                r.ValueText7 = r.MonDataAxis7.ValueText;
                r.ValueText8 = r.MonDataAxis8.ValueText;
            }
        }
        #endregion

        #region Event Handler
        private async void Timer_Tick(object sender, EventArgs e)
        {
            if (_cdx == null || !(Content is UIElement c) || !c.IsVisible)
                return;
            await ReadItems(_lsShown);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _timer.Stop();
        }
        #endregion
    }
}
