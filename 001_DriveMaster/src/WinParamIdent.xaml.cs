/*
 * Walks the user through a drive parameter identification sequence. The user enters five values
 * and writes them to the identification table, then enables the axis, runs a trial move, starts
 * identification and finally copies the results into servo parameters. Btn_Click performs each
 * step through WriteData or WriteSrvPrm and advances the shared flag only when every write in that
 * step succeeds. A 500 ms DispatcherTimer combines flag with live status entries 12 to 15 of
 * _cdx.Data.PrmIdent to unlock the next button and expand its expander. TextChanged keeps the
 * write button disabled while any input is out of range, and WindowClosing stops an enabled drive
 * before closing.
 */
using static CommunicationProtocol;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
namespace DriveMaster
{
    /// <summary>
    /// WinPrmIdent.xaml 的交互逻辑
    /// </summary>
    public partial class WinPrmIdent : Window
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The five input boxes, in the same order as the Index1 arrays in TextChanged: start,
        /// stiffness, time, speed, distance. TextChanged walks this array to revalidate every box,
        /// and it returns early while the array is still null.
        /// </summary>
        private TextBox[] TXT;
        private DorveDor _cdx;
        /// <summary>
        /// The expander opened last. Expander_Expanded uses it to collapse the previous one, so
        /// only one section stays open at a time.
        /// </summary>
        private Expander selExpander;

        /// <summary>
        /// Wizard progress values. Btn_Click sets them after successful writes, Timer_Elapsed reads
        /// them, and their names are shown in labStatus.
        /// </summary>
        public enum FLAG
        {
            初始,
            写入参数成功,
            使能成功,
            停机成功,
            试运行成功,
            辨识启动成功,
            写入辨识完成
        }
        /// <summary>
        /// The last step that completed. It starts at 初始, which the timer treats as "nothing
        /// unlocked yet".
        /// </summary>
        private FLAG flag = FLAG.初始;
        /// <summary>
        /// Re-entry guard for Timer_Elapsed. MessageBox.Show runs a nested message loop, so
        /// DispatcherTimer ticks can arrive while a dialog from a previous tick is still open.
        /// </summary>
        private bool busy = false;
        /// <summary>
        /// Makes sure the invalid-data dialog appears once per run of bad input. It is cleared
        /// after the next tick that parses successfully.
        /// </summary>
        private bool invalidShown = false;
        /// <summary>
        /// Set by WindowClosing just before it re-invokes Close, so the second closing pass goes
        /// through without prompting again.
        /// </summary>
        private bool closeConfirmed = false;
        public WinPrmIdent(DorveDor mcdx)
        {
            InitializeComponent();

            _cdx = mcdx;
            // When the drive is offline, the remark and axis number are not read and "???" is
            // shown in their place.
            if (_cdx.isDriveProOnLine)
            {
                this.Title = DriveMaster.Properties.Resources.系统参数辨识向导 +
                       " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "]" +
                       " [" + DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = DriveMaster.Properties.Resources.系统参数辨识向导 +
                    " [" + DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }

            // The grid lists only table entries whose Address is above 15. These are the
            // identified results, while the lower entries are driven by the wizard's own controls.
            IEnumerable<ParameterIdentify> query = from v in _cdx.Data.PrmIdent where v.Address > 15 select v;
            List<ParameterIdentify> dt = new List<ParameterIdentify>();
            foreach (ParameterIdentify v in query)
            {
                dt.Add(v);
            }
            dtgPrm.ItemsSource = dt;


            // Starts a read of the whole identification table without awaiting it, so the values
            // copied into the controls below are whatever the table held when the window opened.
            Task<CommandSerialPort> task = _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, _cdx.Data.PrmIdent.Count, 0, false);

            // Assigning Text here can reach TextChanged, which returns immediately because TXT is
            // not built until further down.
            txtStart.Text = _cdx.Data.PrmIdent[10].sValue;
            txtStif.Text = _cdx.Data.PrmIdent[11].sValue;

            // The stored motor type is 1 or 2, so subtracting 1 gives combo index 0 (rotary) or 1
            // (linear). Btn_Click writes SelectedIndex + 1 back to entry 3.
            cboMotorType.SelectedIndex = (int)_cdx.Data.PrmIdent[3].Value - 1;
            // Called directly so the time, speed and distance boxes, units and ranges are filled
            // for the loaded motor type even if SelectionChanged did not fire.
            cboMotorType_DropDownClosed(cboMotorType, null);

            TXT = new TextBox[5] { txtStart, txtStif, txtTime, txtSpeed, txtDistance };

            // Status displays bind straight to table entries. Entry 13 also drives the progress
            // check (value 100) in the timer, entry 12 drives the state checks, and entries 14 and
            // 15 drive the alarm/fault gate on writing results.
            Prob.DataContext = _cdx.Data.PrmIdent[13];
            txbSta.DataContext = _cdx.Data.PrmIdent[12];
            txbSta1.DataContext = _cdx.Data.PrmIdent[12];
            txbAlarm.DataContext = _cdx.Data.PrmIdent[14];
            txbFault.DataContext = _cdx.Data.PrmIdent[15];

            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);  // 0.5 秒
            timer.Tick += this.Timer_Elapsed;
            timer.Start();
            // The timer holds a reference to this window through its Tick handler, so it is
            // stopped when the window closes.
            this.Closed += (s, e) => timer.Stop();

        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            double t2 = 0;
            // A tick that arrives while a previous one is still inside a MessageBox is dropped
            // rather than queued.
            if (busy)
            {
                return;
            }
            busy = true;
            try
            {
                if (cboMotorType.SelectedIndex == 0)  //旋转电机
                {
                    // Parse failures from GetStringValue land in the catch below. With an
                    // unrecognised motor index, t2 stays 0.
                    double D = (int)txtDistance.Text.GetStringValue(10);
                    double S = (int)txtSpeed.Text.GetStringValue(10);
                    double T1 = (int)txtTime.Text.GetStringValue(10);
                    // Rotary case example: D=50, S=300, T1=20 gives 50*60*10/300 - 20 = 100 - 20 =
                    // 80. Because the operands are doubles, S=0 produces an infinite or NaN result
                    // instead of an exception.
                    t2 = (double)D * 60 * 10 / S - T1;

                    // The plot control and the T2 readout update only while their section is
                    // expanded.
                    if (exp02.IsExpanded)
                    {
                        ucPI.T1 = T1;
                        ucPI.Speed = S;
                        ucPI.Distance = D;
                        ucPI.T2 = t2;
                        ucPI.PlanningSpeed = "(RPM)";
                    }
                    if (exp03.IsExpanded)
                    {
                        txbT2.Text = t2.ToString();
                    }

                }
                else if (cboMotorType.SelectedIndex == 1)   //直线电机
                {
                    double D = (int)txtDistance.Text.GetStringValue(10);
                    double S = (int)txtSpeed.Text.GetStringValue(10);
                    double T1 = (int)txtTime.Text.GetStringValue(10);
                    // Linear case example: D=30, S=100, T1=200 gives 30*1000/100 - 200 = 300 - 200
                    // = 100.
                    t2 = (double)D * 1000 / S - T1;

                    if (exp02.IsExpanded)
                    {
                        ucPI.T1 = T1;
                        ucPI.Speed = S;
                        ucPI.Distance = D;
                        ucPI.T2 = t2;
                        ucPI.PlanningSpeed = "(mm/s)";
                    }
                    if (exp03.IsExpanded)
                    {
                        txbT2.Text = t2.ToString();
                    }

                }
                invalidShown = false;
            }
            catch (Exception)
            {
                // Only the first failing tick shows the dialog. Later failing ticks stay silent
                // until a successful parse resets invalidShown.
                if (!invalidShown)
                {
                    invalidShown = true;
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.数据非法);
                }
            }

            // Each branch changes a control only when its state differs, so repeated ticks do not
            // re-expand sections the user has collapsed.
            switch (flag)
            {
                case FLAG.初始:
                    break;
                case FLAG.写入参数成功:

                    // After parameters are written, enabling is allowed only while t2 is at least
                    // 60. Example: t2=80 enables btnEnable, while t2=40 disables it again. Each
                    // change also reopens exp02 so the plot is visible.
                    if (t2 >= 60)
                    {
                        if (!btnEnable.IsEnabled)
                        {
                            btnEnable.IsEnabled = true;
                            exp02.IsExpanded = true;
                        }
                    }
                    else
                    {
                        if (btnEnable.IsEnabled)
                        {
                            btnEnable.IsEnabled = false;
                            exp02.IsExpanded = true;
                        }
                    }
                    break;

                case FLAG.使能成功:
                    // Once enabled, the run step unlocks only after status entry 12 reads 0. At
                    // that point parameter writing is locked.
                    if (_cdx.Data.PrmIdent[12].Value == 0)
                    {
                        if (btnWritePrm.IsEnabled)
                        {
                            btnWritePrm.IsEnabled = false;
                        }
                        if (!btnRun.IsEnabled)
                        {
                            btnRun.IsEnabled = true;
                            exp04.IsExpanded = true;
                        }
                    }
                    break;

                // After a stop, the sequence returns to the parameter-writing step, and every
                // later button is disabled.
                case FLAG.停机成功:
                    if (!btnWritePrm.IsEnabled)
                    {
                        btnWritePrm.IsEnabled = true;
                    }
                    if (btnRun.IsEnabled)
                    {
                        btnRun.IsEnabled = false;
                    }
                    if (btnIdent.IsEnabled)
                    {
                        btnIdent.IsEnabled = false;
                    }
                    if (btnWriteIdent.IsEnabled)
                    {
                        btnWriteIdent.IsEnabled = false;
                    }
                    break;

                case FLAG.试运行成功:
                    // The warning panel follows status value 2 on every tick. The identify button
                    // unlocks only while robOK is not explicitly unchecked, so both checked and
                    // indeterminate count.
                    if (_cdx.Data.PrmIdent[12].Value == 2)
                    {
                        if (stpWarn.Visibility != Visibility.Visible)
                        {
                            stpWarn.Visibility = Visibility.Visible;
                        }
                        if (robOK.IsChecked != false)
                        {
                            if (!btnIdent.IsEnabled)
                            {
                                btnIdent.IsEnabled = true;
                                exp05.IsExpanded = true;
                            }
                        }
                    }
                    else
                    {
                        if (stpWarn.Visibility != Visibility.Collapsed)
                        {
                            stpWarn.Visibility = Visibility.Collapsed;
                        }
                    }

                    break;

                case FLAG.辨识启动成功:
                    // Nothing changes until progress entry 13 reaches 100. Then run and identify
                    // are locked, the confirmation is reset, and the enable button's caption is
                    // reset when state is 7.
                    if (_cdx.Data.PrmIdent[13].Value == 100)
                    {
                        if (btnRun.IsEnabled)
                        {
                            btnRun.IsEnabled = false;
                        }
                        if (btnIdent.IsEnabled)
                        {
                            btnIdent.IsEnabled = false;
                        }
                        if (_cdx.Data.PrmIdent[12].Value == 7)
                        {
                            btnEnable.Content = DriveMaster.Properties.Resources.使能;
                        }
                        if (robOK.IsChecked == true)
                        {
                            robOK.IsChecked = false;
                            stpWarn.Visibility = Visibility.Collapsed;
                        }

                        // A non-zero fault (entry 15) or alarm (entry 14) keeps the results from
                        // being written. The grid is shown in both cases so the values can be
                        // inspected.
                        if (_cdx.Data.PrmIdent[15].Value != 0 || _cdx.Data.PrmIdent[14].Value != 0)
                        {
                            if (btnWriteIdent.IsEnabled)
                            {
                                btnWriteIdent.IsEnabled = false;
                            }
                            dtgPrm.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            if (!btnWriteIdent.IsEnabled)
                            {
                                btnWriteIdent.IsEnabled = true;
                                exp06.IsExpanded = true;
                                dtgPrm.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    break;

                case FLAG.写入辨识完成:
                    break;

            }
            // busy is cleared only here, after both the computation and the state switch have run.
            labStatus.Content = flag.ToString();
            busy = false;
        }

        /// <summary>
        /// Accordion behaviour: opening any expander closes the one opened before it. Expansions
        /// made by the timer pass through here as well.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (selExpander != null && selExpander != exp)
            {
                selExpander.IsExpanded = false;
            }
            selExpander = exp;
        }

        /// <summary>
        /// Validates the edited box against its table entry's Vmin..Vmax, then rechecks the other
        /// four boxes. btnWritePrm is enabled only when all five are in range.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            if (txt == null)
            {
                return;
            }

            if (TXT == null)
                return;

            bool Falging = true;
            int Index = 0;
            int i = 0;
            // Motor type as stored in the table: 1 for rotary, 2 for linear. Anything else,
            // including no selection (index -1), disables writing.
            int mType = cboMotorType.SelectedIndex + 1;
            if (mType != 1 && mType != 2)
            {
                btnWritePrm.IsEnabled = false;
                return;
            }
            // Maps the box to its table entry. Time, speed and distance use entries 6/5/4 for
            // rotary and 9/8/7 for linear.
            switch (txt.Name)
            {
                case "txtStart":
                    Index = 10;
                    break;

                case "txtStif":
                    Index = 11;
                    break;

                case "txtTime":
                    Index = (mType == 1) ? 6 : 9;
                    break;

                case "txtSpeed":
                    Index = (mType == 1) ? 5 : 8;
                    break;

                case "txtDistance":
                    Index = (mType == 1) ? 4 : 7;
                    break;
            }

            if (_cdx.IsDecimal(txt.Text))
            {
                // The value is truncated to an integer before the range test. Example: with Vmin=1
                // and Vmax=100, "0" fails and turns the box red, while "50" passes.
                double Value = (int)txt.Text.GetStringValue(10);

                if (Value >= _cdx.Data.PrmIdent[Index].Vmin && Value <= _cdx.Data.PrmIdent[Index].Vmax)
                {
                    Falging = false;
                }
            }
            if (Falging == true)
            {
                txt.Foreground = System.Windows.Media.Brushes.Red;
                btnWritePrm.IsEnabled = false;
                return;
            }
            else
            {
                // Table entries in TXT order. Example: editing txtSpeed on a rotary motor gives
                // Index 5, so the loop checks i=0,1,2,4 and skips i=3.
                int[] Index1;
                if (mType == 1)  //旋转电机
                {
                    Index1 = new int[5] { 10, 11, 6, 5, 4 };
                }
                else  //直线电机
                {
                    Index1 = new int[5] { 10, 11, 9, 8, 7 };
                }
                for (i = 0; i < TXT.Length; i++)
                {
                    if (Index != Index1[i])
                    {
                        Falging = true;
                        if (_cdx.IsDecimal(TXT[i].Text))
                        {
                            double Value = (int)TXT[i].Text.GetStringValue(10);

                            if (Value >= _cdx.Data.PrmIdent[Index1[i]].Vmin && Value <= _cdx.Data.PrmIdent[Index1[i]].Vmax)
                            {
                                Falging = false;
                            }
                        }
                        if (Falging == true)
                        {
                            // When another box is the one out of range, the edited box turns black
                            // and the offending box turns red. Writing stays disabled until that
                            // box is corrected.
                            txt.Foreground = System.Windows.Media.Brushes.Black;
                            TXT[i].Foreground = System.Windows.Media.Brushes.Red;
                            btnWritePrm.IsEnabled = false;
                            return;
                        }
                    }
                }
                txt.Foreground = System.Windows.Media.Brushes.Black;
                btnWritePrm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Dispatches on the button's Name. Each step stops at the first failed write, and
        /// WriteData or WriteSrvPrm has already shown the failure message. flag advances only when
        /// the whole step succeeds.
        /// </summary>
        private async void Btn_Click(object sender, RoutedEventArgs eventArgs)
        {
            Button btn = (Button)sender;
            if (btn == null) return;
            uint eData = 0;
            int Index = 0;
            switch (btn.Name)
            {
                // Write order: start (10), stiffness (11), motor type (3), then time, speed and
                // distance for the selected type. Entries written before a failure keep their new
                // values.
                case "btnWritePrm":
                    Index = 10;
                    eData = (uint)txtStart.Text.GetStringValue(10);

                    if (!await WriteData(Index, eData))
                    {
                        return;
                    }

                    Index = 11;
                    eData = (uint)txtStif.Text.GetStringValue(10);

                    if (!await WriteData(Index, eData))
                    {
                        return;
                    }

                    // SelectedIndex + 1 matches the encoding the constructor reads back from entry
                    // 3.
                    Index = 3;
                    eData = (uint)(cboMotorType.SelectedIndex + 1);

                    if (!await WriteData(Index, eData))
                    {
                        return;
                    }

                    switch (cboMotorType.SelectedIndex)
                    {
                        case 0:
                            Index = 6;
                            eData = (uint)txtTime.Text.GetStringValue(10);

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }

                            Index = 5;
                            eData = (uint)txtSpeed.Text.GetStringValue(10);

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }

                            Index = 4;
                            eData = (uint)txtDistance.Text.GetStringValue(10);

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }
                            break;
                        case 1:
                            Index = 9;
                            eData = (uint)txtTime.Text.GetStringValue(10);

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }

                            Index = 8;
                            eData = (uint)txtSpeed.Text.GetStringValue(10);

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }

                            Index = 7;
                            eData = (uint)txtDistance.Text.GetStringValue(10);

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }
                            break;
                    }
                    // The timer now decides from t2 whether btnEnable may be used.
                    flag = FLAG.写入参数成功;
                    break;

                case "btnEnable":
                    // The toggle state is kept in Tag rather than Content, because Content holds a
                    // localized caption. Writing 1 to entry 0 enables, and writing 2 stops.
                    // WindowClosing also checks for the "str_停止" tag and uses the same stop value.
                    string cont = btnEnable.Tag as string;
                    switch (cont)
                    {
                        case "str_使能":
                            Index = 0;
                            eData = 1;

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }
                            btnEnable.Content = DriveMaster.Properties.Resources.停止;
                            btnEnable.Tag = "str_停止";
                            flag = FLAG.使能成功;
                            break;

                        case "str_停止":
                            Index = 0;
                            eData = 2;

                            if (!await WriteData(Index, eData))
                            {
                                return;
                            }
                            btnEnable.Content = DriveMaster.Properties.Resources.使能;
                            btnEnable.Tag = "str_使能";
                            flag = FLAG.停机成功;
                            break;
                    }
                    break;

                case "btnRun":
                    // Entry 1 set to 1 starts the trial move. The timer then waits for state value
                    // 2.
                    Index = 1;
                    eData = 1;
                    if (await WriteData(Index, eData))
                    {
                        flag = FLAG.试运行成功;
                    }
                    else
                    {
                        return;
                    }
                    break;

                case "btnIdent":
                    // Entry 2 set to 1 starts identification. The timer then watches progress
                    // entry 13 for 100.
                    Index = 2;
                    eData = 1;
                    if (await WriteData(Index, eData))
                    {
                        flag = FLAG.辨识启动成功;
                    }
                    else
                    {
                        return;
                    }
                    break;

                case "btnWriteIdent":
                    // Copies twelve identification entries (11 and 17 through 27) into the listed
                    // servo parameter addresses, one at a time. Each write is verified by
                    // read-back, and the sequence stops at the first mismatch.
                    if (!await WriteSrvPrm(247, 11))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(101, 17))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(248, 18))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(250, 19))
                    {
                        return;
                    }
                    if (!await WriteSrvPrm(173, 20))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(178, 21))
                    {
                        return;
                    }
                    if (!await WriteSrvPrm(179, 22))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(59, 23))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(138, 24))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(139, 25))
                    {
                        return;
                    }
                    if (!await WriteSrvPrm(140, 26))
                    {
                        return;
                    }

                    if (!await WriteSrvPrm(141, 27))
                    {
                        return;
                    }

                    // No timer branch handles this state, so the controls stay as they are after
                    // the results are written.
                    flag = FLAG.写入辨识完成;

                    break;
            }
        }
        /// <summary>
        /// 写入单个伺服参数
        /// </summary>
        /// <param name="SvrAddr">参数的地址</param>
        /// <param name="IndentIndex">辨识系统参数中的索引</param>
        public async Task<bool> WriteSrvPrm(int SvrAddr,int IndentIndex)
        {
            // Succeeds only when the write returns true, the read-back returns true, and the value
            // read back equals the table value. Any other outcome shows a message and returns
            // false.
            bool RW_Succed = false;  //读写成功标记

     

            // The table value is cast to uint for the write, while the comparison below uses the
            // uncast values.
            bool sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, SvrAddr, (uint)_cdx.Data.PrmIdent[IndentIndex].Value);

            Logger.Info($"ServoParamaterWrite: {SvrAddr}. {_cdx.Data.Svr[SvrAddr].Name[0]}, Value:{_cdx.Data.PrmIdent[IndentIndex].Value}, Sta:{sta}");

            if (sta)
            {
                ushort[] Addrs = new ushort[1] { (ushort)SvrAddr };
                // Reads back just this one address. The comparison then uses
                // _cdx.Data.Svr[SvrAddr].Value, so it depends on this read refreshing that entry.
                sta = await _cdx.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, Addrs);

                if (sta)  //读回后验证写入值
                {
                    if (_cdx.Data.Svr[SvrAddr].Value == _cdx.Data.PrmIdent[IndentIndex].Value)
                    {
                        RW_Succed = true;
                    }
                }
            }
            if (!RW_Succed)
            {
                // The OK/Cancel choice is not examined, and the method returns false either way.
                MessageBox.Show(_cdx.Data.Svr[SvrAddr].Name[0] + DriveMaster.Properties.Resources.设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OKCancel);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 写入单个系统辨识参数
        /// </summary>
        /// <param name="index">参数的索引</param>
        /// <param name="data">需要写入的值</param>
        public async Task<bool> WriteData(int index ,uint data)
        {
            // Writes one table entry. A null reply or a false bResult both count as failure, and
            // the caller is told so through the false return after the dialog.
            CommandSerialPort sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, index, 1, data, false);            

            Logger.Info($"ParameterIdentify: {index}. {_cdx.Data.PrmIdent[index].Name[0]}, Value:{data}, Sta:{sta?.bResult}");

            if (!(sta?.bResult ?? false))
            {
                MessageBox.Show(_cdx.Data.PrmIdent[index].Name[0] + DriveMaster.Properties.Resources.设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OKCancel);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Double-clicking a cell re-reads that row's entry from the drive without awaiting. The
        /// bound grid picks up the new value through the same PrmIdent object.
        /// </summary>
        private void dtgPrm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGrid obj = e.Source as DataGrid;
            if (obj == null)
            {
                return;
            }
            if (obj.CurrentColumn == null)
            {
                return;
            }
            ParameterIdentify pm = (ParameterIdentify)dtgPrm.SelectedItem;
            if (pm == null)
            {
                return;
            }
            // The row's Address is passed as the starting position of a one-entry read.
            Task<CommandSerialPort> task = _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, pm.Address, 1, 0);
        }


        /// <summary>
        /// Selection changes reuse the drop-down handler so that the fields refresh for both mouse
        /// and keyboard selection.
        /// </summary>
        private void cboMotorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboMotorType_DropDownClosed(sender, null);
        }

        /// <summary>
        /// 电机类型选择
        /// </summary>
        private void cboMotorType_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            if (cbo == null)
            {
                return;
            }
            // Loads time, speed and distance for the chosen motor type, rotary from entries 6/5/4
            // and linear from 9/8/7. Units and "(min~max)" range labels come from the same
            // entries. Each Text assignment re-runs TextChanged under the new type, so the final
            // distance assignment revalidates all five boxes.
            switch (cbo.SelectedIndex)
            {
                case 0: // "旋转电机";
                    txtTime.Text = _cdx.Data.PrmIdent[6].sValue;
                    txtSpeed.Text = _cdx.Data.PrmIdent[5].sValue;
                    txtDistance.Text = _cdx.Data.PrmIdent[4].sValue;
                    labTUnit.Content = string.Format("{0}", _cdx.Data.PrmIdent[6].sUnit);
                    labSUnit.Content = string.Format("{0}", _cdx.Data.PrmIdent[5].sUnit);
                    labDUnit.Content = string.Format("{0}", _cdx.Data.PrmIdent[4].sUnit);
                    labTRange.Content = string.Format("({0}~{1})", _cdx.Data.PrmIdent[6].sVmin, _cdx.Data.PrmIdent[6].sVmax);
                    labSRange.Content = string.Format("({0}~{1})", _cdx.Data.PrmIdent[5].sVmin, _cdx.Data.PrmIdent[5].sVmax);
                    labDRange.Content = string.Format("({0}~{1})", _cdx.Data.PrmIdent[4].sVmin, _cdx.Data.PrmIdent[4].sVmax);
                    break;

                case 1:  // "直线电机";
                    txtTime.Text = _cdx.Data.PrmIdent[9].sValue;
                    txtSpeed.Text = _cdx.Data.PrmIdent[8].sValue;
                    txtDistance.Text = _cdx.Data.PrmIdent[7].sValue;
                    labTUnit.Content = string.Format("{0}", _cdx.Data.PrmIdent[9].sUnit);
                    labSUnit.Content = string.Format("{0}", _cdx.Data.PrmIdent[8].sUnit);
                    labDUnit.Content = string.Format("{0}", _cdx.Data.PrmIdent[7].sUnit);
                    labTRange.Content = string.Format("({0}~{1})", _cdx.Data.PrmIdent[9].sVmin, _cdx.Data.PrmIdent[9].sVmax);
                    labSRange.Content = string.Format("({0}~{1})", _cdx.Data.PrmIdent[8].sVmin, _cdx.Data.PrmIdent[8].sVmax);
                    labDRange.Content = string.Format("({0}~{1})", _cdx.Data.PrmIdent[7].sVmin, _cdx.Data.PrmIdent[7].sVmax);
                    break;
            }
        }

        /// <summary>
        /// Asks before closing while the drive state is anything other than 7. If the wizard itself
        /// enabled the axis, it also sends the stop command first. A closed port or failed
        /// communication skips all checks.
        /// </summary>
        private async void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (closeConfirmed)
            {
                e.Cancel = false;
                return;
            }
            if (!_cdx.IsOpen || !_cdx.CommOK)
            {
                e.Cancel = false;
                return;
            }
            if (_cdx.Data.PrmIdent[12].Value != 7)
            {
                MessageBoxResult result = MessageBox.Show(DriveMaster.Properties.Resources.驱动器非空闲状态_是否坚持关闭操作窗口, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                if (btnEnable.Tag as string == "str_停止")
                {
                    // Cancel must be set before the first await, because the closing event
                    // completes when this handler yields. The window closes later through the
                    // BeginInvoke call below.
                    e.Cancel = true;
                    CommandSerialPort sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE ,0, 1, 2);

                    Logger.Info($"ParameterIdentify: {0}. {_cdx.Data.PrmIdent[0].Name[0]}, Value:{2}, Sta:{sta?.bResult}");

                    // If the stop write fails, the user may still insist on closing. Answering No
                    // leaves the window open, because Cancel is already true.
                    if (!(sta?.bResult ?? false))
                    {
                        result = MessageBox.Show(DriveMaster.Properties.Resources.下使能操作失败_是否坚持关闭操作窗口, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    // The re-invoked Close passes straight through the closeConfirmed check at the
                    // top of this handler.
                    closeConfirmed = true;
                    Dispatcher.BeginInvoke(new Action(Close));
                    return;
                }
                e.Cancel = false;
                return;
            }
            e.Cancel = false;
        }

        /// <summary>
        /// Shows the focused box's name and help text in the description panel. Boxes not listed
        /// here leave the panel unchanged.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
            {
                return;
            }
            switch (txt.Name.ToString())
            {
                case "txtStart":
                    LabName.Content = DriveMaster.Properties.Resources.负载惯量比起始值;
                    txbDesc.Text = DriveMaster.Properties.Resources.负载惯量比起始值用于辨识时的位置与速度调节器参数设定_当起始;
                    break;
                case "txtStif":
                    LabName.Content = DriveMaster.Properties.Resources.刚度设定值;
                    txbDesc.Text = DriveMaster.Properties.Resources.刚度越大_整定后的系统响应越快_但系统机械越容易振动_请根据;
                    break;
                case "txtTime":
                    LabName.Content = DriveMaster.Properties.Resources.加速时间;
                    txbDesc.Text = DriveMaster.Properties.Resources.较小的加速时间可增大系统的加速度_并提高负载惯量辨识精度_但;
                    break;
                case "txtSpeed":
                    LabName.Content = DriveMaster.Properties.Resources.规划速度;
                    txbDesc.Text = DriveMaster.Properties.Resources.较大的规划速度可增大系统的加速度和运行距离_并提高负载惯量辨;
                    break;
                case "txtDistance":
                    LabName.Content = DriveMaster.Properties.Resources.运行距离;
                    txbDesc.Text = DriveMaster.Properties.Resources.较大的运行距离可保证较大的速度和合理加速度_增大辨识运行时间;
                    break;
            }
        }
    }
}
