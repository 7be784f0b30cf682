/*
 * Production-test window for one drive. It lists the drive's Test entries in a grid and lets the
 * user filter them by group. The user can read all entries or a single one, and can write values
 * typed into text boxes, chosen in combo boxes or set to 1 by buttons. It can also switch the
 * drive between test and normal mode by a software reset. Text-box and combo writes flash the
 * editor green-yellow on success or red on failure, and successful ones are then read back from
 * the drive.
 */
using DorveDor;
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DriveMaster
{
    /// <summary>
    /// WinProdTest.xaml 的交互逻辑
    /// </summary>
    public partial class WinProdTest : Window
    {
        #region Public Field
        /// <summary>
        /// Owner main window, used after a software reset to wait for the drive's axis to come
        /// back.
        /// </summary>
        public MainWindow Main;
        #endregion

        #region Private Field
        private DorveDor _cdx;
        #endregion

        #region Constructor
        /// <summary>
        /// 生产测试自动流程构造函数
        /// </summary>
        /// <param name="win"></param>
        /// <param name="mcdx"></param>
        public WinProdTest(MainWindow win, DorveDor mcdx)
        {
            InitializeComponent();
            Main = win;
            Owner = win;
            _cdx = mcdx;
            // The axis is shown one-based, and an offline drive gets question marks in place of
            // its ID and axis.
            if (_cdx.isDriveProOnLine)
                Title = Properties.Resources.生产测试 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            else
                Title = Properties.Resources.生产测试 + " [" + Res.Helper.轴号 + "???]";
            //ProdTestData节点列表
            var r = from s in _cdx.Data.Test
                    select s;
            // The grid starts with every Test entry, which matches the combo's initial index 0.
            dtgProdTest.ItemsSource = r;
            // One combo item is built for each PROD_TEST_GROUP name in declaration order. The
            // filter casts SelectedIndex back to the enum, so an index maps to the same name only
            // while the members keep consecutive values from 0.
            string[] str = Enum.GetNames(typeof(Enums.PROD_TEST_GROUP));
            for (int i = 0; i < str.Length; i++)
            {
                StackPanel sp = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };
                // The label shows a localized name, but the combo item itself is a StackPanel, so
                // the selection is tracked only by index.
                string key = SwitchPROD_TEST_GROUP4MultiLanguage(str[i]);
                sp.Children.Add(new Label()
                {
                    Content = key,
                    Padding = new Thickness(5, 2, 2, 2),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                });
                cboGroup.Items.Add(sp);
            }
            cboGroup.SelectedIndex = 0;
            // Filtering runs only when the drop-down closes, so selection changes made without
            // opening it do not refilter the grid.
            cboGroup.DropDownClosed += CboGroup_DropDownClosed;
        }
        #endregion
        /// <summary>
        /// Maps a group enum name to its localized resource string. A name with no matching case is
        /// returned unchanged, so any other enum member still shows in the list under its own name.
        /// </summary>
        private string SwitchPROD_TEST_GROUP4MultiLanguage(string v)
        {
            string value = "";
            switch (v)
            {
                case "所有参数":
                    value = Res.Helper.所有参数;
                    break;
                case "标志":
                    value = Res.Helper.标志;
                    break;
                case "编码器电路":
                    value = Res.Helper.编码器电路;
                    break;
                case "TF卡":
                    value = Res.Helper.TF卡;
                    break;
                case "实时时钟":
                    value = Res.Helper.实时时钟;
                    break;
                case "蓝牙":
                    value = Res.Helper.蓝牙;
                    break;
                case "硬件过流保护":
                    value = Res.Helper.硬件过流保护;
                    break;
                case "短路保护":
                    value = Res.Helper.短路保护;
                    break;
                case "虚拟老化":
                    value = Res.Helper.虚拟老化;
                    break;
                case "虚拟过载":
                    value = Res.Helper.虚拟过载;
                    break;
                case "AD校正":
                    value = Res.Helper.AD校正;
                    break;
                default:
                    value = v;
                    break;
            }
            return value;
        }
        private void CboGroup_DropDownClosed(object sender, EventArgs e)
        {
            // Index 0 means all entries, so the whole Test collection is rebound instead of being
            // filtered by group name.
            if (cboGroup.SelectedIndex == 0)
            {
                dtgProdTest.ItemsSource = null;
                dtgProdTest.ItemsSource = _cdx.Data.Test;
            }
            else
            {
                // Entries are matched by comparing their Group string with an enum member name.
                // For example, index 3 casts to the member whose value is 3 and keeps only entries
                // whose Group equals that member's name. The list is a snapshot, so entries added
                // to Test later appear only after the drop-down closes again.
                List<ProdTestData> lstPTD = new List<ProdTestData>();
                for (int i = 0; i < _cdx.Data.Test.Count; i++)
                {
                    if (_cdx.Data.Test[i].Group == ((Enums.PROD_TEST_GROUP)cboGroup.SelectedIndex).ToString())
                    {
                        lstPTD.Add(_cdx.Data.Test[i]);
                    }
                }
                dtgProdTest.ItemsSource = null;
                dtgProdTest.ItemsSource = lstPTD;
            }
        }
        #region Event Handler
        /// <summary>
        /// 读取全部项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnReadAll_Click(object sender, RoutedEventArgs e)
        {
            // Passes 0 and the entry count to TestRead, whereas the single-entry handlers pass an
            // entry's Number and a length of 1 or 2.
            await _cdx.TestRead(0, _cdx.Data.Test.Count);
        }

        /// <summary>
        /// 文本框回车写入参数到驱动器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return commits a value; other keys just edit the text.
            if (e.Key == Key.Return)
            {
                TextBox txb = sender as TextBox;
                if (txb == null) return;
                ProdTestData ptd = txb.DataContext as ProdTestData;
                if (ptd == null) return;
                // GetStringValue parses the text with base 10, and the result is cast to uint
                // before it is written.
                uint data = (uint)(ExFunctions.GetStringValue(txb.Text, 10));
                bool sta = await _cdx.TestWrite(ptd.Number, data);
                // The brush fades from the status color to white over one second, giving a short
                // success or failure flash.
                ColorAnimation ani = new ColorAnimation()
                {
                    From = sta ? Colors.GreenYellow : Colors.Red,
                    To = Colors.White,
                    Duration = TimeSpan.FromMilliseconds(1000)
                };
                // The animation runs on a new brush created for each commit, so each Return press
                // gets its own flash.
                SolidColorBrush bkg = new SolidColorBrush();
                bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                txb.Background = bkg;
                if (sta)
                {
                    // IsUpdate is set only for the duration of the read-back that refreshes this
                    // entry from the drive, which asks for a length of 2.
                    ptd.IsUpdate = true;
                    sta = await _cdx.TestRead(ptd.Number, 2);
                    ptd.IsUpdate = false;
                }
            }
        }

        /// <summary>
        /// 下拉单项写入参数到驱动器 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void cboValue_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            if (cbo == null) return;
            ProdTestData ptd = cbo.DataContext as ProdTestData;
            if (ptd == null) return;
            // The selected index itself is written as the value, so the options must be listed in
            // value order starting at 0. An empty selection gives -1, which the cast turns into
            // uint.MaxValue in the default unchecked context.
            int value = cbo.SelectedIndex;
            bool sta = await _cdx.TestWrite(ptd.Number, (uint)value);
            ColorAnimation ani = new ColorAnimation()
            {
                From = sta ? Colors.GreenYellow : Colors.Red,
                To = Colors.White,
                Duration = TimeSpan.FromMilliseconds(1000)
            };
            SolidColorBrush bkg = new SolidColorBrush();
            bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
            cbo.Background = bkg;
            if (sta)
            {
                // A successful write is read back with a length of 1, and unlike the text-box
                // path, IsUpdate is not toggled around it.
                sta = await _cdx.TestRead(ptd.Number, 1);
            }
        }

        /// <summary>
        /// 按钮写入参数1到驱动器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnValue_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;
            ProdTestData ptd = btn.DataContext as ProdTestData;
            if (ptd == null) return;
            // Writes a fixed 1 and discards the result, with no read-back and no color feedback.
            await _cdx.TestWrite(ptd.Number, 1);
        }

        /// <summary>
        /// PCBA测试模式 1 切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnPcbaTest_Click(object sender, RoutedEventArgs e)
        {
            // The switch asks for confirmation first because it is done by a software reset of
            // CPU1_2 at high command priority.
            if (MessageBox.Show(Properties.Resources.确定要切换到测试模式吗, Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                bool sta = await _cdx.SoftwareReset(Enums.SWR_CTRL.TESTMODE, Enums.SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                if (sta)
                {
                    // On success the main window waits for the one-based axis to come back after
                    // the reset.
                    await Main?.WaitSoftwareReset(_cdx.Axis + 1);
                }
                else
                {
                    MessageBox.Show(Res.Helper.轴 + (_cdx.Axis + 1).ToString() + Properties.Resources.软复位失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// 返回正常模式 1 切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnNormal_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.确定要切换到正常测试吗, Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                bool sta = await _cdx.SoftwareReset(Enums.SWR_CTRL.NORMAL, Enums.SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                if (sta)
                {
                    // Only this path sets CmdFlag to SOFT_RESET before waiting; the test-mode
                    // switch leaves CmdFlag unchanged.
                    _cdx.CmdFlag = Enums.CMD_FLAG.SOFT_RESET;
                    await Main?.WaitSoftwareReset(_cdx.Axis + 1);
                }
                else
                {
                    MessageBox.Show(Res.Helper.轴 + (_cdx.Axis + 1).ToString() + Properties.Resources.软复位失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// 获取参数单元格的所在行数据并单击读取该参数数值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dtgProdTest_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The handler returns early unless the event source is a DataGrid and a column is
            // current.
            DataGrid dtg = e.Source as DataGrid;
            if (dtg == null)
            {
                return;
            }
            else
            {
                if (dtg.CurrentColumn == null)
                {
                    return;
                }
                // The entry comes from the grid's SelectedItem, so the double-click reads
                // whichever row is selected.
                ProdTestData ptd = (ProdTestData)dtgProdTest.SelectedItem;
                if (ptd == null)
                {
                    return;
                }
				// The read is started without being awaited, so the handler returns before the
				// value arrives.
				var ret= _cdx.TestRead(ptd.Number, 1);
            }
        }
        #endregion

    }
}
