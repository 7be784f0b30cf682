/*
 * Runs a three-page wizard for drive parameter identification: page 0 writes the run settings,
 * page 1 enables the axis and performs a trial run, and page 2 starts identification and copies
 * the results into servo parameters. Device actions go through _cdx, mostly as ParamIdentify
 * writes to indices of _cdx.Data.PrmIdent (index 0 takes 1 or 2 from the enable and forbid
 * buttons, index 1 starts the trial run, index 2 starts identification). Current values come back
 * into the same list from a looping read registered in Window_Loaded and removed in Window_Closed.
 * Button handlers record the last successful step in flag, and a 500 ms DispatcherTimer polls
 * PrmIdent status, progress, alarm and fault entries to drive the page state machines, which only
 * switch button enablement and visibility. Closing first tries to put the drive back to its idle
 * commands when monitor value 20 reports it busy.
 */
using static CommunicationProtocol;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DriveMaster.Properties.Res;
using Label = System.Windows.Controls.Label;
using Window = System.Windows.Window;

namespace DriveMaster
{
    /// <summary>
    /// WinSysParamIdent.xaml 的交互逻辑
    /// </summary>
    public partial class WinSysParamIdent : Window
    {
        /// <summary>
        /// Step labels for the three pages, indexed like tabPageSelect.SelectedIndex. They are
        /// filled by InitLableName from Window_Loaded, so the navigation handlers that index this
        /// list must not run before loading finishes.
        /// </summary>
        private List<Label> lstLableName = new List<Label>();
        /// <summary>
        /// Last step that succeeded. Timer_Elapsed switches on it to decide which device values to
        /// watch, and each handler sets it only after its matching write returned success.
        /// </summary>
        public enum FLAG
        {
            INIT,                   //初始状态  
            WRITEPARAMETERSUCCESS,  //写试运行参数成功
            ENABLEDSUCCESS,         //试运行使能成功
            SHUTDOWNSUCCESS,        //试运行关断成功
            TRIALRUNSUCCESS,        //试运行成功
            IDENTIFICATIONSTARTED,  //辨识开始成功
            WRITEIDENTIFICATIONCOMPLETED//辨识结果写入完成
        };
        /// <summary>
        /// Starts at INIT, which no case in Timer_Elapsed handles, so nothing step-specific is
        /// polled until a write succeeds.
        /// </summary>
        private FLAG flag = FLAG.INIT;

        /// <summary>
        /// The 500 ms poll, created in Window_Loaded; it is null until then, which is why
        /// Window_Closed checks it before stopping it.
        /// </summary>
        private DispatcherTimer timer;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Drive connection for one axis; every read, write and command goes through it, and its
        /// Data lists hold the values this window shows and tests.
        /// </summary>
        private DorveDor _cdx;

        /// <summary>
        /// Set for the body of Timer_Elapsed so that a tick arriving before the previous one
        /// finished returns immediately instead of running the checks twice.
        /// </summary>
        private bool busy = false;
        /// <summary>
        /// The five page-0 input boxes in the same order as the index arrays in TextChanged: load
        /// ratio, stiffness, time, speed, distance. It stays null until Window_Loaded has filled
        /// the boxes, which makes TextChanged ignore the text set during loading.
        /// </summary>
        private TextBox[] TXT;

        /// <summary>
        /// Public access to m_trailRunOk. This window is passed to TrialRunOverWin, and
        /// Timer_Elapsed reads the field after that dialog closes, treating 1 as a confirmed trial
        /// run.
        /// </summary>
        public int TrailRunOk
        {
            get { return m_trailRunOk; }
            set
            {
                // The setter stores only when the value differs; nothing else happens on a change.
                if (m_trailRunOk != value)
                {
                    m_trailRunOk = value;
                }
            }
        }

        /// <summary>
        /// Set after a successful fault reset so the next tick skips the fault check once; that
        /// same tick clears it again.
        /// </summary>
        bool IsHasFalutClear = false;
        /// <summary>
        /// 0 means the trial run has not been answered yet. It is reset to 0 each time a trial run
        /// starts, and the tick opens the confirmation dialog only while it is 0.
        /// </summary>
        int m_trailRunOk = 0;
        /// <summary>
        /// Identification result rows shown in dtgPrm: entries with Address above 15 except 20 and
        /// 21, chosen once in the constructor.
        /// </summary>
        private List<ParameterIdentify> lsPrm = new List<ParameterIdentify>();

        /// <summary>
        /// Axis and port captured at construction; readonly, so they keep the values of the drive
        /// this window was opened for.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        /// <summary>
        /// 构造函数
        /// </summary>
        public WinSysParamIdent(DorveDor mcdx)
        {
            InitializeComponent();
            _cdx = mcdx;

            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;

            // When the drive is online the title carries its remark text and the one-based axis
            // number, so Axis 0 shows as 1; offline it shows question marks in place of the
            // number.
            if (_cdx.isDriveProOnLine)
            {
                Title.Text = DriveMaster.Properties.Resources.系统参数辨识向导 + @" [" + _cdx.Data.Info.ID.RemarkInfo.Value + @"] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            }
            else
            {
                Title.Text = DriveMaster.Properties.Resources.系统参数辨识向导 + @" [" + Res.Helper.轴号 + @"???]";
            }
            // The rows are the same objects held in PrmIdent, so values read later and the
            // Background set by WriteSrvPrm appear in the grid without copying. Example: addresses
            // 16 to 25 would give 16-19 and 22-25.
            var lsPIdent = _cdx.Data.PrmIdent.Where(v => v.Address > 15);
            foreach (var item in lsPIdent)
            {
                if (item.Address == 20 || item.Address == 21)
                {
                    continue;
                }
                else
                    lsPrm.Add(item);
            }
            // The double negation reduces to: show the first grid column when the user type is
            // either of the two internal types, or is 普通OEM用户.
            if (!((Global.Main.gLogin.User.UserType != DriveProUserAuthority.USERTYPE.大族internal)
                && (Global.Main.gLogin.User.UserType != DriveProUserAuthority.USERTYPE.代理商internal))
                || (Global.Main.gLogin.User.UserType == DriveProUserAuthority.USERTYPE.普通OEM用户))
            {
                dtgPrm.Columns[0].Visibility = Visibility.Visible;
            }

            // Adds monitor index 20 to lstMonRefreshNeedTempUpdate; Mon[20] is the value whose bit
            // 8 the close paths test.
            _cdx.Data.lstMonRefreshNeedTempUpdate.Add(20);
        }

        /// <summary>
        /// Order matches the tab pages: 0 parameter setting, 1 trial run, 2 identification start.
        /// Called once from Window_Loaded; a second call would append duplicates after index 2.
        /// </summary>
        private void InitLableName()
        {
            lstLableName.Add(lbParaSet);
            lstLableName.Add(lbTrialRun);
            lstLableName.Add(lbIdentifyStart);
        }

        /// <summary>
        /// Loads the run settings for the selected mechanism type into the page-0 boxes. Index 0
        /// uses PrmIdent 6, 5, 4 (time, speed, distance) and index 1 uses 9, 8, 7, with the unit
        /// and a (min~max) range beside each box. Any other index, including -1 for no selection,
        /// changes nothing.
        /// </summary>
        private void cboMotorType_DropDownClosed(object sender, EventArgs e)
        {
            var cbo = sender as ComboBox;
            if (cbo == null)
                return;
            switch (cbo.SelectedIndex)
            {
                case 0:
                    txtAccelerateTime.Text = _cdx.Data.PrmIdent[6].sValue;
                    txtRunSpeed.Text = _cdx.Data.PrmIdent[5].sValue;
                    txtRunDistance.Text = _cdx.Data.PrmIdent[4].sValue;

                    labTUnit.Content = $@"{_cdx.Data.PrmIdent[6].sUnit}";
                    labSUnit.Content = $@"{_cdx.Data.PrmIdent[5].sUnit}";
                    labDUnit.Content = $@"{_cdx.Data.PrmIdent[4].sUnit}";
                    labTRange.Content = $@"({_cdx.Data.PrmIdent[6].sVmin}~{_cdx.Data.PrmIdent[6].sVmax})";
                    labSRange.Content = $@"({_cdx.Data.PrmIdent[5].sVmin}~{_cdx.Data.PrmIdent[5].sVmax})";
                    labDRange.Content = $@"({_cdx.Data.PrmIdent[4].sVmin}~{_cdx.Data.PrmIdent[4].sVmax})";
                    break;
                case 1:
                    txtAccelerateTime.Text = _cdx.Data.PrmIdent[9].sValue;
                    txtRunSpeed.Text = _cdx.Data.PrmIdent[8].sValue;
                    txtRunDistance.Text = _cdx.Data.PrmIdent[7].sValue;

                    labTUnit.Content = $@"{_cdx.Data.PrmIdent[9].sUnit}";
                    labSUnit.Content = $@"{_cdx.Data.PrmIdent[8].sUnit}";
                    labDUnit.Content = $@"{_cdx.Data.PrmIdent[7].sUnit}";
                    labTRange.Content = $@"({_cdx.Data.PrmIdent[9].sVmin}~{_cdx.Data.PrmIdent[9].sVmax})";
                    labSRange.Content = $@"({_cdx.Data.PrmIdent[8].sVmin}~{_cdx.Data.PrmIdent[8].sVmax})";
                    labDRange.Content = $@"({_cdx.Data.PrmIdent[7].sVmin}~{_cdx.Data.PrmIdent[7].sVmax})";
                    break;
            }
        }
        /// <summary>
        /// A selection change, including the one Window_Loaded causes by setting SelectedIndex,
        /// reuses the drop-down handler so the boxes follow the type.
        /// </summary>
        private void cboMotorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboMotorType_DropDownClosed(sender, null);
        }

        /// <summary>
        /// Validates page-0 input on every edit. btnWritePrm is enabled only when the edited box
        /// and all four others parse as decimals within their PrmIdent Vmin..Vmax; otherwise it is
        /// disabled and the edited box turns red.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (TextBox) sender;
            if (txt == null)
                return;
            if (TXT == null)
            {
                return;
            }
            // This local bool shadows the flag field; true means the value is invalid.
            var flag = true;
            int index = 0;
            int i = 0;
            // X is the mechanism type as it is written to PrmIdent[3], 1 or 2. With no valid
            // selection, writing is disabled and nothing else is checked.
            int X = cboMotorType.SelectedIndex + 1;
            if(X != 1 && X != 2)
            {
                btnWritePrm.IsEnabled = false;
                return;
            }

            // Maps the box to its PrmIdent index. Time, speed and distance depend on X, e.g.
            // txtRunSpeed is 5 for type 1 and 8 for type 2. An unknown name leaves index 0.
            switch (txt.Name)
            {
                case "txtLoadRatioStart":
                    index = 10;
                    break;
                case "txtStifSetValue":
                    index = 11;
                    break;
                case "txtAccelerateTime":
                    if (X == 1)
                        index = 6;
                    else
                        index = 9;
                    break;
                case "txtRunSpeed":
                    if (X == 1)
                        index = 5;
                    else
                        index = 8;
                    break;
                case "txtRunDistance":
                    if (X == 1)
                        index = 4;
                    else
                        index = 7;
                    break;
                default:
                    break;
            }
            // Text that is not decimal, or whose value lies outside the range, keeps flag true.
            // Example: with Vmin 1 and Vmax 100, either "0" or "abc" marks the box red and
            // disables writing.
            if (_cdx.IsDecimal(txt.Text))
            {
                var val = (int)ExFunctions.GetStringValue(txt.Text, 10);
                if (val >= _cdx.Data.PrmIdent[index].Vmin && val <= _cdx.Data.PrmIdent[index].Vmax)
                {
                    flag = false;
                }
            }
            if (flag)
            {
                txt.Foreground = Brushes.Red;
                btnWritePrm.IsEnabled = false;
            }
            else
            {
                // Index for each TXT position under the current type. The loop skips the box just
                // checked by matching its index, and returns at the first other invalid box,
                // leaving the write button disabled.
                var index1 = new int[] { 10, 11, 6, 5, 4 };
                if (X == 1)
                {
                    index1 = new int[] { 10, 11, 6, 5, 4 };
                }
                else
                {
                    index1 = new int[] { 10, 11, 9, 8, 7 };
                }
                for (i = 0; i < TXT.Length; i++)
                {
                    if (index == index1[i])
                    {
                        continue;
                    }
                    flag = true;
                    if (_cdx.IsDecimal(TXT[i].Text))
                    {
                        var val = (int)ExFunctions.GetStringValue(TXT[i].Text, 10);
                        if (val >= _cdx.Data.PrmIdent[index1[i]].Vmin && val <= _cdx.Data.PrmIdent[index1[i]].Vmax)
                        {
                            flag = false;
                        }
                    }

                    if (flag)
                    {
                        txt.Foreground = Brushes.Red;
                        btnWritePrm.IsEnabled = false;
                        return;
                    }

                }
                // Reached only when all five values are in range.
                txt.Foreground = Brushes.Black;
                btnWritePrm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Builds help text for the clicked help button from two resource strings and shows it in
        /// the shared help window.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var info = "";
            var btn = sender as Button;
            switch (btn.Name)
            {
                case "btnLoadRatioStart":
                    info += DriveMaster.Properties.Resources.负载惯量比起始值;
                    info += DriveMaster.Properties.Resources.负载惯量比起始值用于辨识时的位置与速度调节器参数设定_当起始;
                    info += "\r\n";
                    break;
                case "btnStifSetValue":
                    info += DriveMaster.Properties.Resources.刚度设定值;
                    info += DriveMaster.Properties.Resources.刚度越大_整定后的系统响应越快_但系统机械越容易振动_请根据;
                    info += "\r\n";
                    break;
                case "btnAccelerateTime":
                    info += DriveMaster.Properties.Resources.加速时间;
                    info += DriveMaster.Properties.Resources.较小的加速时间可增大系统的加速度_并提高负载惯量辨识精度_但;
                    info += "\r\n";
                    break;
                case "btnRunSpeed":
                    info += DriveMaster.Properties.Resources.规划速度;
                    info += DriveMaster.Properties.Resources.较大的规划速度可增大系统的加速度和运行距离_并提高负载惯量辨;
                    info += "\r\n";
                    break;
                case "btnRunDistance":
                    info += DriveMaster.Properties.Resources.运行距离;
                    info += DriveMaster.Properties.Resources.较大的运行距离可保证较大的速度和合理加速度_增大辨识运行时间;
                    info += "\r\n";
                    break;
                default:
                    break;
            }
            // A new help window is created only when none is loaded; an open one is just raised,
            // so its text stays as it was.
            if (Global.Main.win.wHelpInf == null || !Global.Main.win.wHelpInf.IsLoaded)
            {
                Global.Main.win.wHelpInf = new HelpInfoWin(info);
                Global.Main.win.wHelpInf.Show();
            }
            else
            {
                Global.Main.win.wHelpInf.Topmost = true;
            }
        }

        /// <summary>
        /// Writes the page-0 values in a fixed order: load ratio (10), stiffness (11), mechanism
        /// type (3, as SelectedIndex + 1), then time, speed and distance at 6, 5, 4 for type 1 or
        /// 9, 8, 7 for type 2. The first failed write stops the sequence, and WriteData has already
        /// shown the message.
        /// </summary>
        private async void btnSetPara_Click(object sender, RoutedEventArgs e)
        {
            int index = 10;
            uint value = 0;
            value = (uint)ExFunctions.GetStringValue(txtLoadRatioStart.Text, 10);
            // One brush is shared by all boxes, so each new animation restarts the green-to-white
            // flash on every box that already received it.
            SolidColorBrush bkg = new SolidColorBrush();
            ColorAnimation ani;
            if (!(await WriteData(index, value)))
            {
                ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                return;
            }
            else
            {
                ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
            }
            bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
            txtLoadRatioStart.Background = bkg;
            index = 11;
            value = (uint)ExFunctions.GetStringValue(txtStifSetValue.Text, 10);
            if (!(await WriteData(index, value)))
            {
                ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                return;
            }
            else
            {
                ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
            }
            bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
            txtStifSetValue.Background = bkg;
            index = 3;
            // The type is written before the per-type values; unlike the other steps it has no box
            // to flash.
            value = (uint) (cboMotorType.SelectedIndex + 1);
            if (!(await WriteData(index, value)))
                return;
            
            switch (cboMotorType.SelectedIndex)
            {
                case 0:
                    index = 6;
                    value = (uint)ExFunctions.GetStringValue(txtAccelerateTime.Text, 10);
                    if (!(await WriteData(index, value)))
                    {
                        ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                        return;
                    }
                    else
                    {
                        ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                    }
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    txtAccelerateTime.Background = bkg;
                    index = 5;
                    value = (uint)ExFunctions.GetStringValue(txtRunSpeed.Text, 10);
                    if (!(await WriteData(index, value)))
                    {
                        ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                        return;
                    }
                    else
                    {
                        ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                    }
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    txtRunSpeed.Background = bkg;
                    index = 4;
                    value = (uint)ExFunctions.GetStringValue(txtRunDistance.Text, 10);
                    if (!(await WriteData(index, value)))
                    {
                        ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                        return;
                    }
                    else
                    {
                        ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                    }
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    txtRunDistance.Background = bkg;
                    break;
                case 1:
                    index = 9;
                    value = (uint)ExFunctions.GetStringValue(txtAccelerateTime.Text, 10);
                    if (!(await WriteData(index, value)))
                    {
                        ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                        return;
                    }
                    else
                    {
                        ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                    }
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    txtAccelerateTime.Background = bkg;
                    index = 8;
                    value = (uint)ExFunctions.GetStringValue(txtRunSpeed.Text, 10);
                    if (!(await WriteData(index, value)))
                    {
                        ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                        return;
                    }
                    else
                    {
                        ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                    }
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    txtRunSpeed.Background = bkg;
                    index = 7;
                    value = (uint)ExFunctions.GetStringValue(txtRunDistance.Text, 10);
                    if (!(await WriteData(index, value)))
                    {
                        ani = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                        return;
                    }
                    else
                    {
                        ani = new ColorAnimation(Colors.GreenYellow, Colors.White, new Duration(TimeSpan.FromMilliseconds(1000)));
                    }
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    txtRunDistance.Background = bkg;
                    break;
            }
            // Reached only after every write succeeded: flag lets Timer_Elapsed check the run
            // time, and S1 enables Next.
            flag = FLAG.WRITEPARAMETERSUCCESS;
            StateMachine_WriteIdentPara("S1");
        }

        /// <summary>
        /// Resets the five page-0 box backgrounds to white, then blocks the calling thread for one
        /// second.
        /// </summary>
        private void ClearBackGround()
        {
            txtLoadRatioStart.Background = Brushes.White;
            txtStifSetValue.Background = Brushes.White;
            txtAccelerateTime.Background = Brushes.White;
            txtRunSpeed.Background = Brushes.White;
            txtRunDistance.Background = Brushes.White;
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Writes one value to a PrmIdent index through ParamIdentify at high priority and logs it.
        /// A null status or a bResult other than true counts as failure: a message naming the entry
        /// is shown and false is returned, so callers only have to stop.
        /// </summary>
        public async Task<bool> WriteData(int index, uint data)
        {
            var sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, index, 1, data, false,"",
                               CommunicationProtocol.CommandPriorityLevel.High);
            Logger.Info($@"ParameterIdentify: {index}. {_cdx.Data.PrmIdent[index].Name[0]}, Value:{data}, Sta:{sta?.bResult}");
            // sta?.bResult != true also catches a null sta, which the log line above writes as an
            // empty result.
            if (sta?.bResult != true)
            {
                System.Windows.MessageBox.Show(_cdx.Data.PrmIdent[index].Name[0] + DriveMaster.Properties.Resources.设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OKCancel);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves one page forward and moves the label highlight with it. Entering page 1 resets the
        /// trial run to T0; entering page 2 resets identification to E0.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.Transparent;
            tabPageSelect.SelectedIndex++;
            lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.LightBlue;
            if (tabPageSelect.SelectedIndex == 2)
            {
                StateMachine_SysIdent("E0");
            }
            else if (tabPageSelect.SelectedIndex == 1)
            {
                StateMachine_TryRun("T0");
            }
        }
        
        /// <summary>
        /// Moves back one page; page 0 returns to S0 (write enabled, Next disabled) and page 1
        /// returns to T0.
        /// </summary>
        private void btnFront_Click(object sender, RoutedEventArgs e)
        {
            lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.Transparent;
            tabPageSelect.SelectedIndex--;
            lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.LightBlue;
            if(tabPageSelect.SelectedIndex == 0)
                StateMachine_WriteIdentPara("S0");
            else
                StateMachine_TryRun("T0");
        }

        /// <summary>
        /// Writes 1 to index 0. On success T1 enables Run and Forbid and disables Back and Next,
        /// and the tick keeps Run enabled and writing disabled while status PrmIdent[12] is 0.
        /// </summary>
        private async void BtnParaEnable_Click(object sender, RoutedEventArgs e)
        {
            if (!(await WriteData(0, 1)))
                return;

            flag = FLAG.ENABLEDSUCCESS;
            StateMachine_TryRun("T1");
        }

        

        /// <summary>
        /// Writes 2 to index 0, the same write that BtnEndIdent and the close paths use, and
        /// returns the page to T0.
        /// </summary>
        private async void BtnForbid_Click(object sender, RoutedEventArgs e)
        {
            if (!(await WriteData(0, 2)))
                return;

            flag = FLAG.SHUTDOWNSUCCESS;
            StateMachine_TryRun("T0");
        }

        /// <summary>
        /// Writes 1 to index 1 to start the trial run, moves to T2 where only Forbid stays enabled,
        /// and clears m_trailRunOk so the tick can ask for confirmation once status reaches 2.
        /// </summary>
        private async void BtnTrialRun_Click(object sender, RoutedEventArgs e)
        {
            if (!(await WriteData(1, 1)))
                return;

            flag = FLAG.TRIALRUNSUCCESS;
            StateMachine_TryRun("T2");
            m_trailRunOk = 0;
        }

        /// <summary>
        /// Copies identified values into servo parameters as pairs of servo address and PrmIdent
        /// index: 247/11, 101/17, 248/18, 250/19, 179/22, 59/23, 138-141/24-27. Each pair is
        /// verified by read-back, and the first failure stops, leaving later ones unwritten. After
        /// all ten succeed, E4 enables Finish.
        /// </summary>
        private async void BtnWriteIdent_Click(object sender, RoutedEventArgs e)
        {
            if(!(await WriteSrvPrm(247,11)))
                return;
            if(!(await WriteSrvPrm(101,17)))
            {
                return;
            }
            if (!(await WriteSrvPrm(248, 18)))
            {
                return;
            }
            if (!(await WriteSrvPrm(250, 19)))
            {
                return;
            }
            if (!(await WriteSrvPrm(179, 22)))
            {
                return;
            }
            if (!(await WriteSrvPrm(59, 23)))
            {
                return;
            }
            if (!(await WriteSrvPrm(138, 24)))
            {
                return;
            }
            if (!(await WriteSrvPrm(139, 25)))
            {
                return;
            }
            if (!(await WriteSrvPrm(140, 26)))
            {
                return;
            }
            if (!(await WriteSrvPrm(141, 27)))
            {
                return;
            }
            StateMachine_SysIdent("E4");
            flag = FLAG.WRITEIDENTIFICATIONCOMPLETED;
        }

        /// <summary>
        /// Writes the PrmIdent value to one servo address, then reads that address back. It
        /// succeeds only if the write was acknowledged, the read succeeded and Svr[SvrAddr].Value
        /// equals the source value. The grid row turns green or red to match, and a failure also
        /// shows a message naming the servo parameter.
        /// </summary>
        public async Task<bool> WriteSrvPrm(int SvrAddr,int IndentIndex)
        {
            bool RW_Succed = false;
            var sta =await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, SvrAddr,
                (uint) _cdx.Data.PrmIdent[IndentIndex].Value,"",CommunicationProtocol.CommandPriorityLevel.High);
            Logger.Info($@"ServoParamaterWrite: {SvrAddr}. {_cdx.Data.Svr[SvrAddr].Name[0]}, Value:{_cdx.Data.PrmIdent[IndentIndex].Value}, Sta:{sta}");
            if (sta)
            {
                // The comparison below uses Svr[SvrAddr] as this read leaves it.
                var Addrs = new ushort[] { (ushort) SvrAddr };
                sta = await _cdx.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, Addrs, "",CommunicationProtocol.CommandPriorityLevel.High);
                if ((sta) &&   _cdx.Data.Svr[SvrAddr].Value == _cdx.Data.PrmIdent[IndentIndex].Value)
                {
                    RW_Succed = true;
                }
            }

            if (!RW_Succed)
            {
                System.Windows.MessageBox.Show(_cdx.Data.Svr[SvrAddr].Name[0] +
                                               DriveMaster.Properties.Resources.设置失败, DriveMaster.Properties.Resources.操作提示,
                    MessageBoxButton.OKCancel);
                _cdx.Data.PrmIdent[IndentIndex].Background =Brushes.Red;
                return false;
            }
            _cdx.Data.PrmIdent[IndentIndex].Background = Brushes.LightGreen;
            return true;
        }

        /// <summary>
        /// Sends a fault reset. On success it returns to the trial-run page in T0 and sets
        /// IsHasFalutClear so the next tick skips its fault check once; on failure only a message
        /// is shown and the page stays where it was.
        /// </summary>
        private async void BtnFaultClear_Click(object sender, RoutedEventArgs e)
        {
            var ret = await _cdx.ServoCommand(SERVO_CODE.FAULT_RESET, SERVO_SUBCODE.CLEAR_FLAG,"",CommunicationProtocol.CommandPriorityLevel.High);
            if (!ret)
            {
                System.Windows.MessageBox.Show(DriveMaster.Properties.Resources.故障清除失败0, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OKCancel);
            }
            else
            {
                lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.Transparent;
                tabPageSelect.SelectedIndex = 1;
                lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.LightBlue;
                StateMachine_TryRun("T0");
                IsHasFalutClear = true;
            }
        }

        

        /// <summary>
        /// Writes 1 to index 2 to start identification. E1 leaves only End enabled while the tick
        /// waits for progress PrmIdent[13] to reach 100.
        /// </summary>
        private async void BtnStartIdent_Click(object sender, RoutedEventArgs e)
        {
            if (!(await WriteData(2, 1)))
                return;

            flag = FLAG.IDENTIFICATIONSTARTED;
            StateMachine_SysIdent("E1");
        }

        /// <summary>
        /// Writes 2 to index 0 and returns to the trial-run page in T0, with flag set as it is
        /// after Forbid.
        /// </summary>
        private async void BtnEndIdent_Click(object sender, RoutedEventArgs e)
        {
            if (!(await WriteData(0, 2)))
                return;

            flag = FLAG.SHUTDOWNSUCCESS;
            lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.Transparent;
            tabPageSelect.SelectedIndex = 1;
            lstLableName[tabPageSelect.SelectedIndex].Background = Brushes.LightBlue;
            StateMachine_TryRun("T0");
        }

        /// <summary>
        /// On a double-click inside a grid cell, requests one fresh read of the selected row's
        /// Address; the handler returns without waiting for that read.
        /// </summary>
        private void dtgPrm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dtg = e.Source as DataGrid;
            if (dtg == null)
                return;
            if (dtg.CurrentColumn == null)
            {
                return;
            }
            var PIDENT = (Property.ParameterIdentify)dtgPrm.SelectedItem;
            if (PIDENT == null)
                return;
            var sta = _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, PIDENT.Address, 1,0,false, "",
                CommunicationProtocol.CommandPriorityLevel.High);
        }

        /// <summary>
        /// Runs every 500 ms on the UI thread. It recomputes the planned time from the page-0 boxes
        /// for the trial-run graphic ucPI, reacts to flag using PrmIdent status (12), progress
        /// (13), alarm (14) and fault (15), shows flag in labStatus, and finally moves the current
        /// page to its fault state when Mon[10] is above zero.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            double timeOfOperation = 0;
            if (busy)
            {
                return;
            }
            busy = true;
            // Type 0: T2 = Distance*600/Speed - T1. Example: Distance 100, Speed 600, T1 50 gives
            // 100 - 50 = 50, below 60, so S2 disables writing and Next. Speed 0 with a positive
            // distance gives infinity, which is not below 60.
            if (cboMotorType.SelectedIndex == 0)
            {
                double Distance = (int)ExFunctions.GetStringValue(txtRunDistance.Text, 10);
                double Speed = (int)ExFunctions.GetStringValue(txtRunSpeed.Text, 10);
                double T1 = (int)ExFunctions.GetStringValue(txtAccelerateTime.Text, 10);
                timeOfOperation = Distance * 60 * 10 /Speed - T1;
                ucPI.T1 = T1;
                ucPI.Speed = Speed;
                ucPI.Distance = Distance;
                ucPI.T2 = timeOfOperation;
                if (timeOfOperation < 60)
                {
                    StateMachine_WriteIdentPara("S2");
                }
                ucPI.PlanningSpeed = "(RPM)";
            }
            else if (cboMotorType.SelectedIndex == 1)
            {
                double Distance = (int)ExFunctions.GetStringValue(txtRunDistance.Text, 10);
                double Speed = (int)ExFunctions.GetStringValue(txtRunSpeed.Text, 10);
                double T1 = (int)ExFunctions.GetStringValue(txtAccelerateTime.Text, 10);
                // Type 1: T2 = Distance*1000/Speed - T1; e.g. 50, 500, 20 gives 100 - 20 = 80. For
                // this type S2 is applied only through the flag switch below, after a successful
                // write.
                timeOfOperation = Distance * 1000 /Speed - T1;
                ucPI.T1 = T1;
                ucPI.Speed = Speed;
                ucPI.Distance = Distance;
                ucPI.T2 = timeOfOperation;
                ucPI.PlanningSpeed = "(mm/s)";
            }
            switch (flag)
            {
                case FLAG.WRITEPARAMETERSUCCESS:        // 写参数成功
                    if (timeOfOperation < 60)
                    {
                        StateMachine_WriteIdentPara("S2");
                    }
                    break;

                // After enabling, status 0 keeps writing disabled and the run button enabled.
                case FLAG.ENABLEDSUCCESS:               // 试运行使能成功
                    if (_cdx.Data.PrmIdent[12].Value == 0)
                    {
                        if (btnWritePrm.IsEnabled)
                            btnWritePrm.IsEnabled = false;
                        if (!btnRun.IsEnabled)
                            btnRun.IsEnabled = true;
                    }
                    break;

                // The checks end with btnRun disabled in every case, since the second test
                // disables it whenever the first one enabled it.
                case FLAG.SHUTDOWNSUCCESS:              // 试运行下使能成功
                    if (!btnWritePrm.IsEnabled)
                    {
                        btnRun.IsEnabled = true;
                    }
                    if (btnRun.IsEnabled)
                    {
                        btnRun.IsEnabled = false;
                    }
                    if (btnStartIdent.IsEnabled)
                    {
                        btnRun.IsEnabled = false;
                    }
                    if (btnWriteIdent.IsEnabled)
                    {
                        btnRun.IsEnabled = false;
                    }
                    break;

                // While status is 2, opens the trial-run confirmation once. The new thread only
                // hands the work back to the dispatcher, where ShowDialog blocks until the user
                // answers. If the dialog is already loaded or an answer is set, the else branch
                // only sets Topmost. An answer of 1 in m_trailRunOk moves to T3.
                case FLAG.TRIALRUNSUCCESS:              // 试运行成功
                    if (_cdx.Data.PrmIdent[12].Value == 2)    // 试运行过程中
                    {
                        new Thread(delegate ()
                        {
                            this.Dispatcher.Invoke(new Action(delegate
                            {
                                if ((Global.Main.win.wTrialRunOver == null
                                   || !Global.Main.win.wTrialRunOver.IsLoaded) && m_trailRunOk == 0)
                                {
                                    Global.Main.win.wTrialRunOver = new TrialRunOverWin(this);
                                    Global.Main.win.wTrialRunOver.ShowDialog();
                                    if (m_trailRunOk == 1)
                                    {
                                        StateMachine_TryRun("T3");
                                    }
                                }
                                else
                                {
                                    Global.Main.win.wTrialRunOver.Topmost = true;
                                }  //置于最顶层
                            }));
                        }).Start();
                    }
                    break;

                // Waits for progress PrmIdent[13] to reach 100, then shows the results in E2.
                // Status 7 resets the enable button caption. A nonzero alarm (14) or fault (15)
                // leaves the page in E2; only a clean result reaches E3, which allows writing.
                case FLAG.IDENTIFICATIONSTARTED:        // 辨识开始
                    if (_cdx.Data.PrmIdent[13].Value != 100)
                    {
                        break;
                    }
                    {
                        StateMachine_SysIdent("E2");
                        if (_cdx.Data.PrmIdent[12].Value == 7)
                            btnEnable.Content = DriveMaster.Properties.Resources.使能;
                        if (_cdx.Data.PrmIdent[15].Value != 0 || _cdx.Data.PrmIdent[14].Value != 0)
                            break;
                        StateMachine_SysIdent("E3");
                    }
                    break;

                case FLAG.WRITEIDENTIFICATIONCOMPLETED: // 辨识结果写入成功
                    break;
            }
            // busy is cleared before the fault check, which only changes button states.
            labStatus.Content = flag.ToString();
            busy = false;
            // Mon[10] above zero switches page 1 to T10 or page 2 to E10, both of which show a
            // fault-clear button; page 0 has no fault state here. Mon may be null, in which case
            // no fault is checked.
            if (!IsHasFalutClear)
            {
                if (_cdx.Data.Mon != null && _cdx.Data.Mon[10].Value > 0)
                {
                    if (tabPageSelect.SelectedIndex == 1)//试运行
                        StateMachine_TryRun("T10");
                    else if (tabPageSelect.SelectedIndex == 2)//系统辨别页面
                        StateMachine_SysIdent("E10");
                }
            }
            else
            {
                IsHasFalutClear = false;
            }
        }

        private bool isCloseChecked = false;
        /// <summary>
        /// A Closing handler cannot wait, because e.Cancel must be set before it returns. When the
        /// check is still running, the close is cancelled; once the check allows closing, Close is
        /// called again with isCloseChecked set, so this handler lets that second close through.
        /// </summary>
        private async void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isCloseChecked) return;
            Task<bool> want = WantCloseThisWindow();
            if (want.IsCompleted)
            {
                e.Cancel = want.Result;
                return;
            }
            //await之后再设置e.Cancel无效：先取消关闭，确认可以关闭后再关闭窗口
            e.Cancel = true;
            bool flag= await want;
            if (!flag)
            {
                isCloseChecked = true;
                Close();
            }
        }
        /// <summary>
        /// Returns true to keep the window open. Without an open, healthy connection it allows
        /// closing at once. If bit 8 of Mon[20] is set (e.g. 0x0100 &gt;&gt; 8 &amp; 1 = 1), the
        /// user is asked first, and No keeps the window open.
        /// </summary>
        private async Task<bool> WantCloseThisWindow()
        {
            if (!(_cdx.IsOpen && _cdx.CommOK))
            {
                return false;
            }

            if (((Convert.ToInt32(_cdx.Data.Mon[20].Value) >> 8) & 1) == 1)
            {
                var result = System.Windows.MessageBox.Show(DriveMaster.Properties.Resources.驱动器非空闲状态_是否坚持关闭操作窗口,
                                   DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                // Only when Enable or Start identification is disabled are the idle writes sent: 2
                // to index 0, then 0 to indices 1 and 2, with the link re-checked before each. A
                // failed write asks again, where Yes still closes; a link lost between writes
                // keeps the window open.
                if (!(btnEnable.IsEnabled) || !(btnStartIdent.IsEnabled))
                {
                    if (!(_cdx.CommOK && !_cdx.IsTimeouted))
                    {
                        return true;
                    }
                    var sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 0, 1, 2, false,"",
                        CommunicationProtocol.CommandPriorityLevel.High);
                    Logger.Info($@"ParameterIdentify: {0}. {_cdx.Data.PrmIdent[0].Name[0]}, Value:{2}, Sta:{sta?.bResult}");
                    if (sta?.bResult != true)
                    {
                        result = System.Windows.MessageBox.Show(DriveMaster.Properties.Resources.下使能操作失败_是否坚持关闭操作窗口,
                       DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            return true;
                        }
                        return false;
                    }
                    if (!(_cdx.CommOK && !_cdx.IsTimeouted))
                    {
                        return true;
                    }
                    sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 1, 1, 0, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
                    if (sta?.bResult != true)
                    {
                        result = System.Windows.MessageBox.Show("试运行开始命令设置无效失败，是否坚持关闭操作窗口",
                       DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            return true;
                        }
                        return false;
                    }
                    if (!(_cdx.CommOK && !_cdx.IsTimeouted))
                    {
                        return true;
                    }
                    sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 2, 1, 0, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
                    if (sta?.bResult != true)
                    {
                        result = System.Windows.MessageBox.Show("辨识开始命令设置无效失败，是否坚持关闭操作窗口",
                       DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.No)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the three idle commands (2 to index 0, then 0 to indices 1 and 2) ignoring their
        /// results, then closes; Close still runs WindowClosing, which may ask again.
        /// </summary>
        private async void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 0, 1, 2, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
            sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 1, 1, 0, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
            sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 2, 1, 0, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
            Close();
        }

        /// <summary>
        /// Confirming the trial run on the page moves to T3, which enables Next to identification.
        /// </summary>
        private void RobOK_Click(object sender, RoutedEventArgs e)
        {
            StateMachine_TryRun("T3");
        }
        //辨识参数页面
        private void StateMachine_WriteIdentPara(string curState)
        {
            // Button states for page 0. S0 resets the TXT backgrounds, so it needs TXT and is
            // valid only after Window_Loaded. S2 is applied by the tick when the planned time is
            // under 60.
            switch (curState)
            {
                case "S0":    // 选择机械结构运行参数
                    btnWritePrm.IsEnabled = true;
                    btnNextOne.IsEnabled = false;
                    foreach (var item in TXT)
                    {
                        item.Background = Brushes.Transparent;
                    }
                    break;
                case "S1":    // 设定值已写入成功
                    btnNextOne.IsEnabled = true;
                    break;
                case "S2":    // 选择机械结构运行参数，故障停机状态
                    btnWritePrm.IsEnabled = false;
                    btnNextOne.IsEnabled = false;
                    break;
            }
        }

        //试运行页面状态
        private void StateMachine_TryRun(string curState)
        {
            // Button states for page 1: T0 idle, with only Enable and Back; T1 enabled; T2
            // running; T3 confirmed, with Next allowed; T10 fault, with Fault clear visible. Only
            // T0 refreshes the copied values and clears both result radio buttons.
            switch (curState)
            {
                case "T0":
                    btnEnable.IsEnabled = true;
                    btnRun.IsEnabled = false;
                    btnForbid.IsEnabled = false;
                    btnFaultClear.Visibility = Visibility.Hidden;
                    btnBack2.IsEnabled = true;
                    btnNext2.IsEnabled = false;
                    robOK.IsChecked = false;
                    robErr.IsChecked = false;
                    UpdateTrialRunPage();
                    break;
                case "T10":
                    btnEnable.IsEnabled = false;
                    btnRun.IsEnabled = false;
                    btnForbid.IsEnabled = false;
                    btnFaultClear.Visibility = Visibility.Visible;
                    btnBack2.IsEnabled = true;
                    btnNext2.IsEnabled = false;
                    break;
                case "T1":
                    btnEnable.IsEnabled = false;
                    btnRun.IsEnabled = true;
                    btnForbid.IsEnabled = true;
                    btnFaultClear.Visibility = Visibility.Hidden;
                    btnBack2.IsEnabled = false;
                    btnNext2.IsEnabled = false;
                    break;
                case "T2":
                    btnEnable.IsEnabled = false;
                    btnRun.IsEnabled = false;
                    btnForbid.IsEnabled = true;
                    btnFaultClear.Visibility = Visibility.Hidden;
                    btnBack2.IsEnabled = false;
                    btnNext2.IsEnabled = false;
                    break;
                case "T3":
                    btnEnable.IsEnabled = false;
                    btnRun.IsEnabled = false;
                    btnForbid.IsEnabled = true;
                    btnFaultClear.Visibility = Visibility.Hidden;
                    btnBack2.IsEnabled = false;
                    btnNext2.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// Copies the page-0 values, type, units and ranges into the page-1 controls so the trial
        /// run shows what was entered.
        /// </summary>
        private void UpdateTrialRunPage()
        {
            txtLoadRatioStart2.Text = txtLoadRatioStart.Text;
            txtStifSetValue2.Text = txtStifSetValue.Text;
            txtAccelerateTime2.Text = txtAccelerateTime.Text;
            txtRunSpeed2.Text = txtRunSpeed.Text;
            txtRunDistance2.Text = txtRunDistance.Text;
            cboMotorType2.SelectedIndex = cboMotorType.SelectedIndex;
            labTUnit2.Content = labTUnit.Content;
            labSUnit2.Content = labSUnit.Content;
            labDUnit2.Content = labDUnit.Content;
            labTRange2.Content = labTRange.Content;
            labSRange2.Content = labSRange.Content;
            labDRange2.Content = labDRange.Content;
        }

        //在线整定页面
        private void StateMachine_SysIdent(string curState)
        {
            // Button states for page 2: E0 ready, E10 fault, E1 running, E2 results, E3 results
            // with Write enabled, E4 written with Finish enabled. E0, E10 and E1 clear the alarm,
            // fault and grid. E2 to E4 bind txbAlarm to PrmIdent[14] and txbFault to [15], and
            // paint each red when its text differs from Res.Helper.正常.
            switch (curState)
            {
                case "E0":    // 辨识准备
                    btnStartIdent.IsEnabled = true;
                    btnEndIdent.IsEnabled = false;
                    btnFaultClear2.Visibility = Visibility.Hidden;
                    btnWriteIdent.IsEnabled = false;
                    btnBack3.IsEnabled = false;
                    btnFinish.IsEnabled = false;
                    txbAlarm.DataContext = "";
                    txbAlarm.Background = Brushes.White;
                    txbAlarm.Foreground = Brushes.Black;
                    txbFault.DataContext = "";
                    txbFault.Background = Brushes.White;
                    txbFault.Foreground = Brushes.Black;
                    dtgPrm.ItemsSource = "";
                    break;
                case "E10":    // 辨识准备故障状态
                    btnStartIdent.IsEnabled = false;
                    btnEndIdent.IsEnabled = false;
                    btnFaultClear2.Visibility = Visibility.Visible;
                    btnWriteIdent.IsEnabled = false;
                    btnBack3.IsEnabled = true;
                    btnFinish.IsEnabled = false;
                    txbAlarm.DataContext = "";
                    txbAlarm.Background = Brushes.White;
                    txbAlarm.Foreground = Brushes.Black;
                    txbFault.DataContext = "";
                    txbFault.Background = Brushes.White;
                    txbFault.Foreground = Brushes.Black;
                    dtgPrm.ItemsSource = "";
                    break;
                case "E1":    // 辨识正在进行
                    btnStartIdent.IsEnabled = false;
                    btnEndIdent.IsEnabled = true;
                    btnFaultClear2.Visibility = Visibility.Hidden;
                    btnWriteIdent.IsEnabled = false;
                    btnBack3.IsEnabled = false;
                    btnFinish.IsEnabled = false;
                    txbAlarm.DataContext = "";
                    txbAlarm.Background = Brushes.White;
                    txbAlarm.Foreground = Brushes.Black;
                    txbFault.DataContext = "";
                    txbFault.Background = Brushes.White;
                    txbFault.Foreground = Brushes.Black;
                    dtgPrm.ItemsSource = "";
                    break;
                case "E2":    // 辨识结束，显示结果
                    btnStartIdent.IsEnabled = false;
                    btnEndIdent.IsEnabled = false;
                    btnFaultClear2.Visibility = Visibility.Hidden;
                    btnWriteIdent.IsEnabled = false;
                    btnBack3.IsEnabled = true;
                    btnFinish.IsEnabled = false;
                    dtgPrm.Visibility = Visibility.Visible;
                    spIdentResult.Visibility = Visibility.Visible;
                    txbAlarm.DataContext = _cdx.Data.PrmIdent[14];
                    if (Res.Helper.正常 == _cdx.Data.PrmIdent[14].sValue)
                    {
                        txbAlarm.Background = Brushes.White;
                        txbAlarm.Foreground = Brushes.Black;
                    }
                    else
                    {
                        txbAlarm.Background = Brushes.Red;
                        txbAlarm.Foreground = Brushes.White;
                    }
                    txbFault.DataContext = _cdx.Data.PrmIdent[15];
                    if (Res.Helper.正常 == _cdx.Data.PrmIdent[15].sValue)
                    {
                        txbFault.Background = Brushes.White;
                        txbFault.Foreground = Brushes.Black;
                    }
                    else
                    {
                        txbFault.Background = Brushes.Red;
                        txbFault.Foreground = Brushes.White;
                    }
                    // Clearing first makes the grid rebuild its rows from lsPrm; assigning the
                    // same list instance again would not count as a change.
                    dtgPrm.ItemsSource = null;
                    dtgPrm.ItemsSource = lsPrm;
                    break;
                case "E3":    // 辨识结果 刚度设定值已自动修改
                    btnStartIdent.IsEnabled = false;
                    btnEndIdent.IsEnabled = false;
                    btnFaultClear2.Visibility = Visibility.Hidden;
                    btnWriteIdent.IsEnabled = true;
                    btnBack3.IsEnabled = true;
                    btnFinish.IsEnabled = false;
                    dtgPrm.Visibility = Visibility.Visible;
                    spIdentResult.Visibility = Visibility.Visible;
                    txbAlarm.DataContext = _cdx.Data.PrmIdent[14];
                    if (Res.Helper.正常 == _cdx.Data.PrmIdent[14].sValue)
                    {
                        txbAlarm.Background = Brushes.White;
                        txbAlarm.Foreground = Brushes.Black;
                    }
                    else
                    {
                        txbAlarm.Background = Brushes.Red;
                        txbAlarm.Foreground = Brushes.White;
                    }
                    txbFault.DataContext = _cdx.Data.PrmIdent[15];
                    if (Res.Helper.正常 == _cdx.Data.PrmIdent[15].sValue)
                    {
                        txbFault.Background = Brushes.White;
                        txbFault.Foreground = Brushes.Black;
                    }
                    else
                    {
                        txbFault.Background = Brushes.Red;
                        txbFault.Foreground = Brushes.White;
                    }
                    dtgPrm.ItemsSource = lsPrm;
                    break;
                case "E4":    // 辨识完成
                    btnStartIdent.IsEnabled = false;
                    btnEndIdent.IsEnabled = false;
                    btnFaultClear2.Visibility = Visibility.Hidden;
                    btnWriteIdent.IsEnabled = false;
                    btnBack3.IsEnabled = true;
                    btnFinish.IsEnabled = true;
                    dtgPrm.Visibility = Visibility.Visible;
                    spIdentResult.Visibility = Visibility.Visible;
                    txbAlarm.DataContext = _cdx.Data.PrmIdent[14];
                    if (Res.Helper.正常 == _cdx.Data.PrmIdent[14].sValue)
                    {
                        txbAlarm.Background = Brushes.White;
                        txbAlarm.Foreground = Brushes.Black;
                    }
                    else
                    {
                        txbAlarm.Background = Brushes.Red;
                        txbAlarm.Foreground = Brushes.White;
                    }
                    txbFault.DataContext = _cdx.Data.PrmIdent[15];
                    if (Res.Helper.正常 == _cdx.Data.PrmIdent[15].sValue)
                    {
                        txbFault.Background = Brushes.White;
                        txbFault.Foreground = Brushes.Black;
                    }
                    else
                    {
                        txbFault.Background = Brushes.Red;
                        txbFault.Foreground = Brushes.White;
                    }
                    dtgPrm.ItemsSource = lsPrm;
                    break;
            }
        }

        private void RobErr_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Marks the window closed for a Window_Loaded that may still be awaiting, stops polling,
        /// and removes the looping read so it no longer runs for this window.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            isClosed = true;
            if (timer != null)
                timer.Stop();
            if (null != _cdx)
            {
                // cmd can still be null if Window_Loaded has not received it yet; in that case
                // Window_Loaded removes it itself once it sees isClosed.
                _cdx.RemoveLoopCommand(cmd);
            }

            Topmost = false;
        }

        /// <summary>
        /// Any mouse move over the window clears Topmost.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            Topmost = false;
        }
        /// <summary>
        /// Looping read command returned by Window_Loaded; it is removed either in Window_Closed or
        /// by Window_Loaded if the window closed first.
        /// </summary>
        private CommandSerialPort cmd = null;
        private bool isClosed = false;
        /// <summary>
        /// Starts the looping read of all PrmIdent entries and one immediate full read, then fills
        /// the page-0 boxes from the values read. TXT is assigned only after the boxes and type are
        /// set, so the TextChanged events those assignments raise return early. The timer and the
        /// step labels start last, so ticks and navigation always see loaded data.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The true argument makes this call the looping command whose handle is kept; the
            // second call is a single read awaited before the values below are used.
            cmd =  await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, _cdx.Data.PrmIdent.Count, 0,true,"",CommunicationProtocol.CommandPriorityLevel.High);
            var sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, _cdx.Data.PrmIdent.Count,0, false, "",
                CommunicationProtocol.CommandPriorityLevel.High);
            //循环命令启动完成前窗口已关闭：停止它
            if (isClosed)
            {
                _cdx.RemoveLoopCommand(cmd);
                return;
            }
            txtLoadRatioStart.Text = _cdx.Data.PrmIdent[10].sValue;
            txtStifSetValue.Text = _cdx.Data.PrmIdent[11].sValue;
            // PrmIdent[3] holds the type as 1 or 2. A stored 0 gives -1, meaning no selection, and
            // the drop-down handler then fills nothing.
            cboMotorType.SelectedIndex = _cdx.Data.PrmIdent[3].Value - 1;
            cboMotorType_DropDownClosed(cboMotorType, null);
            TXT = new TextBox[] { txtLoadRatioStart, txtStifSetValue, txtAccelerateTime, txtRunSpeed, txtRunDistance };
            // The progress bar and status item bind to PrmIdent[13] and [12], the same entries the
            // tick tests.
            Prob.DataContext = _cdx.Data.PrmIdent[13];
            sbiStatus.DataContext = _cdx.Data.PrmIdent[12];
            //“辨别参数运行参数”页面
            txtLoadRatioStart2.Text = _cdx.Data.PrmIdent[10].sValue;
            txtStifSetValue2.Text = _cdx.Data.PrmIdent[11].sValue;
            //第二个存惯量比和刚度设定值的页面
            cboMotorType2.SelectedIndex = _cdx.Data.PrmIdent[3].Value - 1;
            txtAccelerateTime2.Text = txtAccelerateTime.Text;
            txtRunSpeed2.Text = txtRunSpeed.Text;
            txtRunDistance2.Text = txtRunDistance.Text;
            //存判断驱动器识别时单位的页面（回转型还是直线型）
            labTUnit2.Content = labTUnit.Content;
            labSUnit2.Content = labSUnit.Content;
            labDUnit2.Content = labDUnit.Content;
            labTRange2.Content = labTRange.Content;
            labSRange2.Content = labSRange.Content;
            labDRange2.Content = labDRange.Content;
            //“驱动器辨识”页面
            lbIdentifyProgress.Content = DriveMaster.Properties.Res.Helper.辨识进度;

            // Created only at the end of loading, so no tick runs while TXT, the boxes or
            // lstLableName are still unset.
            timer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.Tick += Timer_Elapsed;
            timer.Start();
            InitLableName();
            tabPageSelect.SelectedIndex = 0;
            lstLableName[0].Background = Brushes.LightBlue;
        }

        /// <summary>
        /// Lets the user drag the window by holding the left button on the grid.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Close button path, using the same busy check as WantCloseThisWindow. Here a No, a failed
        /// idle write or a lost link returns without closing and without asking again. Close runs
        /// only when Mon[20] bit 8 is clear, when the idle writes are skipped, or when all of them
        /// succeed, and it then goes through WindowClosing again.
        /// </summary>
        public async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (((Convert.ToInt32(_cdx.Data.Mon[20].Value) >> 8) & 1) == 1)
            {
                var result = System.Windows.MessageBox.Show(DriveMaster.Properties.Resources.驱动器非空闲状态_是否坚持关闭操作窗口,
                                   DriveMaster.Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                    return;
                if (!(btnEnable.IsEnabled) || !(btnStartIdent.IsEnabled))
                {
                    if (!(_cdx.CommOK && !_cdx.IsTimeouted))
                    {
                        return;
                    }
                    var sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 0, 1, 2, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
                    Logger.Info($@"ParameterIdentify: {0}. {_cdx.Data.PrmIdent[0].Name[0]}, Value:{2}, Sta:{sta?.bResult}");
                    if (sta?.bResult != true)
                    {
                        System.Windows.MessageBox.Show("下使能操作失败");
                        return;
                    }
                    if (!(_cdx.CommOK && !_cdx.IsTimeouted))
                        return;
                    sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 1, 1, 0, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
                    if (sta?.bResult != true)
                    {
                        System.Windows.MessageBox.Show("试运行开始命令设置无效失败");
                        return;
                    }
                    if (!(_cdx.CommOK && !_cdx.IsTimeouted))
                        return;
                    sta = await _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 2, 1, 0, false, "",
                        CommunicationProtocol.CommandPriorityLevel.High);
                    if (sta?.bResult != true)
                    {
                        System.Windows.MessageBox.Show("辨识开始命令设置无效失败");
                        return;
                    }
                }
            }
            Close();
        }
    }
}
