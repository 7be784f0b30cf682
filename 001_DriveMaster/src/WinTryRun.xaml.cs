/*
 * Shows the trial-run parameters of one drive axis from `_cdx.Data.TryRun`, checks each entry
 * against its Vmin/Vmax range and sends writes through `_cdx.TrialRun`. On load it colours
 * out-of-range entries red and enables the write button only when every entry is in range. It then
 * starts a 600 ms status timer and launches looping read and monitor commands. Key presses, +/-
 * buttons, drop-downs and text edits change values; for entry 27, while `_isBtnSetValuable` is
 * true, the new value is written to the drive at once. Write results arrive through the subscribed
 * TryRunEvent. Closing sets isClosed and calls Dispose, and Window_Loaded repeats that call if the
 * window closed before its awaits finished.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties.Res;
using DriveMaster.Src.TryRunOperation;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DriveMaster
{
    /// <summary>
    /// WinTryRun.xaml 的交互逻辑
    /// </summary>
    public partial class WinTryRun : Window, IDisposable
    {
        /// <summary>
        /// Owning main window; the constructor also makes it this window's Owner so the dialog
        /// stays tied to it.
        /// </summary>
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Drive object that supplies the axis, port, parameter and monitor tables, and carries
        /// every trial-run and monitor command sent from this window.
        /// </summary>
        private readonly DorveDor _cdx;

        /// <summary>
        /// Created in Window_Loaded with a 600 ms interval and wired to StatusTimer_Tick.
        /// </summary>
        private DispatcherTimer statusTimer;
        public int SelectedIndex { get; set; } = 0;
        public ObservableCollection<TabItemTemplate> lsTabItems { get => _lsTabItems; }
        public TabItemTemplate SelectedTabItem { get; set; }

        /// <summary>
        /// Tab collection, also exposed through lsTabItems; AsyncClick enables or disables these
        /// tabs as a group.
        /// </summary>
        public ObservableCollection<TabItemTemplate> _lsTabItems = new ObservableCollection<TabItemTemplate>();
        /// <summary>
        /// Only while this is true do the keyboard and +/- handlers write entry 27 to the drive
        /// immediately.
        /// </summary>
        private bool _isBtnSetValuable = false;
        private bool _sevoEnableSta = false;
        private bool _isFirstModeFive = true;
        private bool isBtn_ServoEnableClick = true;
        private int _waitingTime = 1000;
        private bool _ExtendedMode = false;
        /// <summary>
        /// Set by the Closed handler; Window_Loaded checks it after its awaits so commands started
        /// after closing are still disposed.
        /// </summary>
        private bool isClosed = false;

        /// <summary>
        /// Axis and port are copied from `_cdx` once in the constructor and never change for this
        /// window.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        private Test test = new Test();
        private int[] paramAddr;
        private const byte PARAM_COUNT = 13;

        private string StrTmp3;
        private string StrTmp4;
        /// <summary>
        /// Last "+" and "-" buttons pressed; AsyncBtnAddSubClick highlights one of them and
        /// AsyncCheckBox resets both to light gray.
        /// </summary>
        private Button btnAdd;
        private Button btnSub;
        private double _dd;

        // CommandProtocol
        private CommandSerialPort cmdTryRun = null;
        /// <summary>
        /// Handles of the looping trial-run read and monitor commands returned in Window_Loaded,
        /// kept as fields beyond that method.
        /// </summary>
        private CommandSerialPort cmdMonitorData = null;

        private volatile bool IsLoopDeviationCompensate = true;
        private TRIAL_RUN_GROUP LastSelectGroup = TRIAL_RUN_GROUP.所有参数;


        /// <summary>
        /// WinTryRun
        /// </summary>
        /// <param name="mainWin"></param>
        /// <param name="mcdx"></param>
        public WinTryRun(MainWindow mainWin, DorveDor mcdx)
        {
            this.InitializeComponent();
            _mainWin = mainWin;
            this.Owner = mainWin;
            _cdx = mcdx;

            // Axis is stored zero-based; the online title adds one, so axis 0 is shown as 1.
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;

            _cdx.TryRunEvent += TryRunFunction;
            // Closing marks the window closed before disposing, so a Window_Loaded still awaiting
            // its commands can see it and dispose again.
            this.Closed += (sender, e) => { isClosed = true; this.Dispose(); };


            // Online drives show their remark ID and axis number in the title; offline drives get
            // a "???" placeholder instead of the axis.
            if (_cdx.isDriveProOnLine)
            {
                this.Title.Text = $"{Helper.TrialRun}[{_cdx.Data.Info.ID.RemarkInfo.Value}][{Helper.轴号 }{_cdx.Axis + 1}]";
            }
            else
            {
                this.Title.Text = Helper.TrialRun + "[" + Helper.轴号 + "???]";
            }
            this.BindingData();
        }

        /// <summary>
        /// Handler for the drive's TryRunEvent. Read replies are ignored here. For a write, entry
        /// num gets IsWriteOk set to true and then to null inside one UI-thread call, so bindings
        /// see the true value followed by the reset.
        /// </summary>
        private void TryRunFunction(int num, int count, TRIAL_RUN_RW rw, List<object> rspDat)
        {
            if (rw == TRIAL_RUN_RW.READ)
            {
            }
            else if (rw == TRIAL_RUN_RW.WRITE)
            {
                // Invoke blocks the raising thread until the UI thread has applied both
                // assignments.
                Dispatcher.Invoke(() =>
                {
                    _cdx.Data.TryRun.ElementAt(num).IsWriteOk = true;
                    _cdx.Data.TryRun.ElementAt(num).IsWriteOk = null;
                });
            }
        }

        /// <summary>
        /// Validates the selected tab, sets the button states, starts the timer, then awaits the
        /// looping commands. The order means the red/black colouring and the write-button state are
        /// in place before any data arrives.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool isRangOut = false;
            foreach (var buf_tr in SelectedTabItem?.LsTRD)
            {
                double max = buf_tr.Vmax;
                // The upper limit of entry 27 is capped by the value of entry 30. For example,
                // Vmax 3000 with entry 30 holding 2000 gives max 2000 and a range text of "(Vmin ~
                // 2000)".
                if (buf_tr.Index == 27)
                {
                    max = Math.Min(buf_tr.Vmax, _cdx.Data.TryRun.ElementAt(30).sValueSet.GetStringValue(10));
                    buf_tr.sRange = string.Format("({0} ~ {1})", buf_tr.sVmin, max);
                }

                // An entry outside Vmin..max turns red and sets isRangOut, which leaves the write
                // button disabled.
                double value = buf_tr.sValueSet.GetStringValue(10);
                if (value >= buf_tr.Vmin && value <= max)
                {
                    _cdx.Data.TryRun.ElementAt(buf_tr.Index).Foreground = Brushes.Black;
                }
                else
                {
                    _cdx.Data.TryRun.ElementAt(buf_tr.Index).Foreground = Brushes.Red;
                    isRangOut = true;
                }
            }
            // Buttons are located by their Tag string. Write is enabled only when no entry was out
            // of range; servo, forward and reverse always start disabled.
            this.SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = !isRangOut;
            this.SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = false;
            this.SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
            this.SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;

            this.statusTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = new TimeSpan(0, 0, 0, 0, 600),
            };
            this.statusTimer.Tick += this.StatusTimer_Tick;
            this.statusTimer.Start();

            // For database names containing any of these substrings, monitor item 58 shows the
            // product of monitor bases 58 and 180 with two decimals, e.g. 1.5 × 2 gives "3.00".
            if (_cdx.dbName.Contains("CDS7F") || _cdx.dbName.Contains("CDS7S") || _cdx.dbName.Contains("CDRA") || _cdx.dbName.Contains("CDRD") || _cdx.dbName.Contains("CCR"))
            {
                this.SelectedTabItem.MonitorDataCollection.Where(m => m.Number == 58).ToList().FirstOrDefault().ValueText = (_cdx.Data.Mon[58].ValueBase * _cdx.Data.Mon[180].ValueBase).ToString("0.00");
            }

            // Reads every trial-run entry, starting at index 0, with the count taken from the
            // table size, at high priority.
            cmdTryRun = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, _cdx.Data.TryRun.Count, 0, true, "", CommunicationProtocol.CommandPriorityLevel.High);

            // Five monitor numbers, matching the count of 5 passed to Monitor.
            ushort[] Nums = new ushort[] { 20, 22, 26, 58, 71 };
            cmdMonitorData = await _cdx.Monitor(MON_CODE.NONE, 5, Nums, true);
            // 循环命令启动完成前窗口已关闭：停止它们
            if (isClosed)
            {
                this.Dispose();
            }
        }

        /// <summary>
        /// 按钮事件
        /// </summary>
        public async void AsyncClick(object sender, RoutedEventArgs e)
        {
            // After TrialRun_Click completes, entry 31 controls the tabs. When its value is 1,
            // every tab except the selected one is disabled, which keeps the user on the current
            // tab; any other value re-enables all tabs.
            try
            {
                await TrialRun_Click(sender);

                if (_cdx.Data.TryRun.ElementAt(31).Value == 1)
                {
                    lsTabItems?.Where(t => t != SelectedTabItem).ToList().ForEach(t => { t.IsEnabled = false; });
                }
                else
                {
                    lsTabItems?.ToList().ForEach(t => { t.IsEnabled = true; });
                }
            }
            finally
            { }
        }

        /// <summary>
        /// Border-GotFocus时听聚焦GotFocus
        /// </summary>
        public void AsyncBorderGotFocus(object sender, RoutedEventArgs e)
        {
            // Sends focus from a Border to its descendant TextBox named "txbValue" and selects its
            // text. If several boxes match, the last one keeps the focus.
            if (sender is not Border border) { return; }
            var obj = this.GetChildObjects<TextBox>(border, typeof(TextBox));
            for (int i = 0; i < obj.Count; i++)
            {
                if (obj[i].Name == "txbValue")
                {
                    obj[i].Focus();
                    obj[i].SelectAll();
                }
            }
        }
        #region 文本框聚焦
        /// <summary>
        /// 文本框聚焦
        /// </summary>
        public void AsyncGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting all text on focus lets typing replace the whole value.
            if (sender is TextBox textBox)
            {
                textBox.Focus();
                textBox.SelectAll();
            }
        }
        #endregion

        #region 小键盘
        /// <summary>
        /// 小键盘
        /// </summary>
        public async void AsyncPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down step the integer text by one within Vmin..Vmax; at a bound the handler
            // returns with no change, e.g. Vmax 100 and text "100" with Up does nothing. Text that
            // fails to parse counts as 0. Return sets Falg without changing the value.
            bool Falg = false;
            if (sender is not TextBox txb) return;
            TrialRunData trd = txb.DataContext as TrialRunData;
            if (trd == null)
            {
                return;
            }
            Int32.TryParse(txb.Text, out int Value);
            if (e.Key == Key.Up)
            {
                if (Value >= trd.Vmax)
                {
                    return;
                }
                txb.Text = (++Value).ToString();
                Falg = true;
            }
            if (e.Key == Key.Down)
            {
                if (Value <= trd.Vmin)
                {
                    return;
                }
                txb.Text = (--Value).ToString();
                Falg = true;
            }
            if (e.Key == Key.Return)
            {
                Falg = true;
            }

            // A write happens only for entry 27 while _isBtnSetValuable is true, after a step or
            // Return, and only if the text is black, meaning it passed the range check.
            if (trd.Index == 27 && _isBtnSetValuable)
            {
                if (Falg && txb.Foreground == Brushes.Black)
                {
                    if (!txb.IsFocused)
                    {
                        txb.Focus();
                    }
                    double value = (int)txb.Text.GetStringValue(10);
                    // Writes one entry at index 27 using the stepped integer Value.
                    var sta = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 27, 1, Value, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                    Logger.Info(string.Format("TrialRunWite: {0}. {1}, Value:{2}, Sta:{3}", 27, _cdx.Data.TryRun.ElementAt(27).Name[0], 0, sta));
                    Logger.Info(Helper.简易速度规划目标值 + Value + ", " + _cdx.LastRxStatus);
                }
            }

        }

        #endregion
        #region 保存按钮事件+-
        /// <summary>
        /// 保存按钮事件+-
        /// </summary>
        public async void AsyncBtnAddSubClick(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the current value as text. "+" and "-" step both the Tag and
            // trd.Value by one within Vmin..Vmax. For example, Tag "99" with Vmax 100 becomes
            // "100", and the next "+" click returns at once.
            int Value;
            if (sender as Button == null) return;
            TrialRunData trd = (sender as Button).DataContext as TrialRunData;
            bool ret = false;
            string sValue = (sender as Button).Tag as string;
            Int32.TryParse(sValue, out Value);
            if ((sender as Button).Content as string == "+")
            {
                if (Value >= trd.Vmax)
                {
                    return;
                }
                btnAdd = sender as Button;
                (sender as Button).Tag = (++Value).ToString();
                trd.Value++;
            }
            if ((sender as Button).Content as string == "-")
            {
                if (Value <= trd.Vmin)
                {
                    return;
                }
                btnSub = sender as Button;
                (sender as Button).Tag = (--Value).ToString();
                trd.Value--;
            }
            // Highlighting and the immediate write of entry 27 happen only while the "continuerun"
            // button is enabled.
            if (SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsEnabled == true)
            {
                // The pressed button turns green-yellow and the other one light gray, showing
                // which direction was last used.
                if ((sender as Button) == btnAdd)
                {
                    if (btnAdd != null)
                    {
                        btnAdd.Background = Brushes.GreenYellow;
                    }
                    if (btnSub != null)
                    {
                        btnSub.Background = Brushes.LightGray;
                    }
                }
                else
                {
                    if (btnAdd != null)
                    {
                        btnAdd.Background = Brushes.LightGray;
                    }
                    if (btnSub != null)
                    {
                        btnSub.Background = Brushes.GreenYellow;
                    }
                }

                if (trd.Index == 27 && _isBtnSetValuable)
                {
                    await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 27, 1, Value, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                    Logger.Info(string.Format("TrialRunRead: {0}. {1}, Value:{2}, Sta:{3}", 27, _cdx.Data.TryRun.ElementAt(27).Name[0], Value, ret));
                    Logger.Info(Helper.简易速度规划目标值 + Value + ", " + _cdx.LastRxStatus);
                }
            }


        }
        #endregion
        #region 下拉框事件
        /// <summary>
        /// 下拉框事件
        /// </summary>
        public async void AsyncDropDownClosed(object sender, EventArgs e)
        {
            // Copies the combo box text into sValueSet. For entry 39, selection 0 enables entries
            // 25 and 26 and disables 37 and 38; selection 1 does the reverse. Any other selection
            // leaves all four entries as they were.
            if (sender is not ComboBox self) return;
            TrialRunData trd=(self).DataContext as TrialRunData;
            trd.sValueSet = (self).Text;
            if (trd.Index == 39)
            {
                switch (self.SelectedIndex)
                {
                    case 0:
                        _cdx.Data.TryRun.ElementAt(25).IsEnabled = true;
                        _cdx.Data.TryRun.ElementAt(26).IsEnabled = true;
                        _cdx.Data.TryRun.ElementAt(37).IsEnabled = false;
                        _cdx.Data.TryRun.ElementAt(38).IsEnabled = false;
                        break;
                    case 1:
                        _cdx.Data.TryRun.ElementAt(25).IsEnabled = false;
                        _cdx.Data.TryRun.ElementAt(26).IsEnabled = false;
                        _cdx.Data.TryRun.ElementAt(37).IsEnabled = true;
                        _cdx.Data.TryRun.ElementAt(38).IsEnabled = true;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #region 下拉框选择改变
        /// <summary>
        /// 下拉框选择改变
        /// </summary>
        private void AsyncSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Applies only in the 误差补偿测量模式 group. The value of entry 44 is split on ':'. With at
            // least two parts, entry 25 is visible only when the first part is "1", e.g. "1:x"
            // shows it and "0:x" collapses it. Text without ':' changes nothing.
            if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.误差补偿测量模式)
            {
                TrialRunData trd = (sender as ComboBox).DataContext as TrialRunData;
                if (trd?.Index == 44)
                {
                    var d = trd?.sValueSet?.Split(':').ToList();
                    if (d?.Count > 1)
                    {
                        var c = SelectedTabItem.LsTRD.Where(x => x.Index == 25).First();
                        c.IsVisibile = d[0] == "1" ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }
        #endregion
        #region 监控参数设值
        /// <summary>
        /// 监控参数设值
        /// </summary>
        private async void AsyncMonTextChanged(object sender, TextChangedEventArgs e)
        {
            // Reacts only to the box named txtMon147. Decimal text is kept in StrTmp3 or StrTmp4
            // when the tab index is 3 or 4, then checked against the ServoParameter minimum and
            // maximum. Non-decimal text counts as out of range.
            bool isRangOut = true;
            var txb = (sender as TextBox);
            if (txb.Name != "txtMon147") return;

            if (_cdx.IsDecimal(txb.Text))
            {
                double Value = (uint)txb.Text.GetStringValue(10);
                ServoParameter tmp = ((TextBox)sender).DataContext as ServoParameter;
                if (this.SelectedIndex == 3)
                {
                    this.StrTmp3 = txb.Text;
                }
                else if (this.SelectedIndex == 4)
                {
                    this.StrTmp4 = txb.Text;
                }
                if (Value >= tmp.MinimumValue && Value <= tmp.MaximumValue)
                {
                    isRangOut = false;
                }
            }
            // When the box value is in range it turns black, and the other entries of the tab are
            // checked again. Indexes 1, 9, 21, 37 and 39 are skipped; any remaining entry that is
            // empty or outside Vmin..Vmax disables write. Write is enabled only if every checked
            // entry passes.
            if (!isRangOut)
            {
                txb.Foreground = Brushes.Black;
                foreach (var buf_tr in SelectedTabItem?.LsTRD)
                {
                    if (buf_tr.Index == 9 || buf_tr.Index == 21 || buf_tr.Index == 37 || buf_tr.Index == 39 || buf_tr.Index == 1) { continue; }
                    if (buf_tr.sValueSet == "")
                    {
                        SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                        return;
                    }

                    double value = (int)(buf_tr.sValueSet).GetStringValue(10);
                    if (value >= buf_tr.Vmin && value <= buf_tr.Vmax)
                    {
                        continue;
                    }
                    SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                    return;
                }
                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
            }
            else
            {
                // An out-of-range value turns the box red and disables write if it is enabled.
                txb.Foreground = Brushes.Red;
                if (SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled)
                {
                    SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                }
            }

        }
        #endregion

        #region 小键盘,监控
        /// <summary>
        /// 小键盘,监控
        /// </summary>
        private async void AsyncMonPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same stepping, bounds and entry-27 write rules as AsyncPreviewKeyDown, used for the
            // monitor text boxes.
            bool Falg = false;
            if (sender is not TextBox txb) return;
            TrialRunData trd = txb.DataContext as TrialRunData;
            if (trd == null)
            {
                return;
            }
            Int32.TryParse(txb.Text, out int Value);
            if (e.Key == Key.Up)
            {
                if (Value >= trd.Vmax)
                {
                    return;
                }
                txb.Text = (++Value).ToString();
                Falg = true;
            }
            if (e.Key == Key.Down)
            {
                if (Value <= trd.Vmin)
                {
                    return;
                }
                txb.Text = (--Value).ToString();
                Falg = true;
            }
            if (e.Key == Key.Return)
            {
                Falg = true;
            }

            // The immediate write again needs entry 27, _isBtnSetValuable, a step or Return, and
            // black (in-range) text.
            if (trd.Index == 27 && _isBtnSetValuable)
            {
                if (Falg && txb.Foreground == Brushes.Black)
                {
                    if (!txb.IsFocused)
                    {
                        txb.Focus();
                    }
                    double value = (int)txb.Text.GetStringValue(10);
                    var sta = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 27, 1, Value, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                    Logger.Info(string.Format("TrialRunWite: {0}. {1}, Value:{2}, Sta:{3}", 27, _cdx.Data.TryRun.ElementAt(27).Name[0], 0, sta));
                    Logger.Info(Helper.简易速度规划目标值 + Value + ", " + _cdx.LastRxStatus);
                }
            }

        }
        #endregion
        #region 多选框
        /// <summary>
        /// 多选框
        /// </summary>
        private async void AsyncCheckBox(object sender, RoutedEventArgs e)
        {
            // Unchecking the box resets both remembered +/- buttons to light gray, which clears
            // the highlight set by AsyncBtnAddSubClick; checking it changes nothing.
            var cb = sender as CheckBox;
            if (!((cb.DataContext as ButtonCommand).IsChecked))
            {
                if (btnAdd != null)
                {
                    btnAdd.Background = Brushes.LightGray;
                }
                if (btnSub != null)
                {
                    btnSub.Background = Brushes.LightGray;
                }
            }
        }
        #endregion
        private Boolean isUse = false;
    }
}
