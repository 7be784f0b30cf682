/*
 * The whole-machine test over the drive's test table (Data.Test, TestRead/TestWrite). One tab per test
 * group (TabItemTemplatePDTest) lists the group's settings; Enter in a set value writes it and reads it
 * back. The table's CONTROL items are buttons that write 1, its STATUS items are shown above the tabs and
 * read once a second while the window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster
{
    /// <summary>
    /// WinMachineTest.xaml 的交互逻辑
    /// </summary>
    public partial class WinMachineTest : Window
    {
        #region Private Field
        /// <summary>
        /// The drive whose test table is shown, written and polled.
        /// </summary>
        private readonly DorveDor _cdx;
        /// <summary>
        /// A snapshot of the STATUS items, taken when the window is built. Items added to Data.Test
        /// later are not polled.
        /// </summary>
        private readonly List<ProdTestData> _lsStatus;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        /// <summary>
        /// Timer_Tick is async void, so a tick can fire while the previous tick's reads are still
        /// being awaited. This flag makes that tick return at once instead of starting a second
        /// round of reads.
        /// </summary>
        private bool _isReading = false;
        #endregion

        #region Public Field
        /// <summary>
        /// Copied once from _cdx.Axis in the constructor.
        /// </summary>
        public readonly int _axisNum = 0;
        #endregion

        #region Constructor
        public WinMachineTest(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = mainWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            // One tab per group except 所有参数. The index i is taken before empty groups are dropped,
            // so tab indexes can have gaps.
            tabTest.ItemsSource = Enum.GetValues(typeof(PROD_TEST_GROUP)).Cast<PROD_TEST_GROUP>()
                .Where(g => g != PROD_TEST_GROUP.所有参数)
                .Select((g, i) => new TabItemTemplatePDTest(i, g, _cdx.Data.Test))
                .Where(t => t.lsPTD.Count > 0)
                .ToList();
            tabTest.SelectedIndex = 0;
            // EditMode is matched as an exact, case-sensitive string, here and for STATUS.
            icControl.ItemsSource = _cdx.Data.Test.Where(x => x.EditMode == "CONTROL").ToList();
            _lsStatus = _cdx.Data.Test.Where(x => x.EditMode == "STATUS").ToList();
            icStatus.ItemsSource = _lsStatus;
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
        #endregion

        #region Event Handler
        /// <summary>
        /// 关闭（通讯恢复后由WinRelink调用）
        /// </summary>
        public void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 读取全部测试项，每次最多60项
        /// </summary>
        private async void BtnReadAll_Click(object sender, RoutedEventArgs e)
        {
            // Reads in blocks of at most 60 starting at position i, one block awaited after
            // another. A table of 130 items gives (0,60), (60,60), (120,10); an empty table sends
            // nothing.
            for (int i = 0; i < _cdx.Data.Test.Count; i += 60)
            {
                await _cdx.TestRead(i, Math.Min(60, _cdx.Data.Test.Count - i));
            }
        }

        /// <summary>
        /// 控制项：写入1
        /// </summary>
        private async void BtnControl_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the ProdTestData item of its row in icControl.
            ProdTestData ptd = (sender as Button)?.DataContext as ProdTestData;
            if (ptd == null) return;
            // The result of TestWrite is not checked, and no read-back follows.
            await _cdx.TestWrite(ptd.Number, 1);
        }

        /// <summary>
        /// 设定值回车写入，再读回
        /// </summary>
        private async void TxtValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return acts. Other keys pass through to the text box.
            if (e.Key != Key.Return) return;
            ProdTestData ptd = (sender as TextBox)?.DataContext as ProdTestData;
            // Read-only items are never written.
            if (ptd == null || !ptd.RW) return;
            // Only the text before the first ':' is parsed: "3:Mode" gives 3, and "abc" returns
            // without writing. A negative number is cast to uint unchecked, so -1 is sent as
            // 4294967295.
            if (!int.TryParse(ptd.sValueSet.Split(':')[0].Trim(), out int value)) return;
            if (await _cdx.TestWrite(ptd.Number, (uint)value))
            {
                // IsUpdate marks the item while its value is read back; the read-back happens only
                // after a successful write.
                ptd.IsUpdate = true;
                await _cdx.TestRead(ptd.Number, 1);
                ptd.IsUpdate = false;
            }
        }

        private async void Timer_Tick(object sender, EventArgs e)
        {
            // The tick is skipped while a previous round is still reading or while the port is
            // closed.
            if (_isReading || !_cdx.IsOpen) return;
            _isReading = true;
            try
            {
                // Each status item is read with its own request, one at a time.
                foreach (ProdTestData ptd in _lsStatus)
                {
                    await _cdx.TestRead(ptd.Number, 1);
                }
            }
            finally
            {
                // The finally block clears the flag even if a read throws; otherwise polling would
                // stop for good.
                _isReading = false;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timer keeps it from reading the drive after the window is gone.
            _timer.Stop();
        }
        #endregion
    }
}
