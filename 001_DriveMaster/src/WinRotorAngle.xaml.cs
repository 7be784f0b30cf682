/*
 * Runs a motor-parameter estimation procedure on one drive axis through _cdx in two variants,
 * common and static, and shows the results. A method button writes estimate items 6=0, 1 (0 for
 * common, 1 for static) and 0=1, then replaces the mode selector with that method's panel. Start
 * writes the method's inputs and then 6=1, and Stop writes 6=0. A one-second DispatcherTimer polls
 * the visible panel and, while strCurStateMachine is S1, reads item 3 to move the state to S0, S2
 * or S3. Closing writes 6=0 and 0=0 before the window is allowed to go.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static DorveDor.Enums;

namespace DriveMaster
{
    /// <summary>
    /// WinRotorAngle.xaml 的交互逻辑
    /// </summary>
    public partial class WinRotorAngle
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used both as Owner and as the window re-activated in Window_Closed.
        /// </summary>
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Every drive read and write goes through this object. Its Data holds the values (PIMotor,
        /// Svr, MonSta) that the panels bind to and that the tick reads after each call returns.
        /// </summary>
        private readonly DorveDor _cdx;

        /// <summary>
        /// Copied from _cdx in the constructor. The rest of the class reads _cdx.Axis directly
        /// instead.
        /// </summary>
        public readonly Int32 _axisNum = 0;
        public readonly Int32 _PortNum = 0;
        /// <summary>
        /// Low and high bytes of PIMotor[3] from the most recent S1 tick. For a value of 0x0102,
        /// LoByte is 0x02 and HiByte is 0x01, which TimerTick treats as the S1→S3 case.
        /// </summary>
        byte HiByte = 0;
        byte LoByte = 0;
        string[] Process = new string[] { DriveMaster.Properties.Resources.未开始, DriveMaster.Properties.Resources.进行中, DriveMaster.Properties.Resources.完成 };
        string[] Result = new string[] { DriveMaster.Properties.Resources.未开始, DriveMaster.Properties.Resources.成功0, DriveMaster.Properties.Resources.失败0 };
        /// <summary>
        /// nStartFalg1 is set only after both writes of a common-method Start succeed, and a
        /// successful Stop clears it. nStartFalg2 is set before the static writes and cleared by
        /// each failed write, except the final 6=1 write, and a successful Stop also clears it.
        /// </summary>
        bool nStartFalg1 = false;
        bool nStartFalg2 = false;

        /// <summary>
        /// ApplicationIdle priority lets ticks run only when the dispatcher has no higher-priority
        /// work queued, so polling yields to input and rendering.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        /// <summary>
        /// Shared by both state machines. In S1 the Start button shows 停止, in S2 the fault-clear
        /// button shows, and in S3 Save is enabled. One field serves both methods because only one
        /// of gb01 and gb02 is shown at a time.
        /// </summary>
        private string strCurStateMachine = "";
        private bool bBrokenNetwork = false;
        /// <summary>
        /// Set by CloseForced so that Rotor_Closing lets the next close through without running the
        /// stop sequence again.
        /// </summary>
        private bool ForceClose = false;
        /// <summary>
        /// Set while an async tick is still awaiting drive replies, so that later timer ticks skip
        /// instead of overlapping.
        /// </summary>
        private bool bTickRunning = false;

        /// <summary>
        /// 磁极相位角检测窗口
        /// </summary>
        /// <param name="mainWin"></param>
        /// <param name="mcdx"></param>
        public WinRotorAngle(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            _mainWin = mainWin;
            // Setting Owner keeps this window above the main window and lets it minimize together
            // with it.
            Owner = mainWin;
            _cdx = mcdx;
            _PortNum = _cdx.PortNumber;
            _axisNum = _cdx.Axis;
            // Online, the title shows the device remark and Axis+1, so axis 0 reads as 1. Offline,
            // it shows ??? in place of the axis.
            if (_cdx.isDriveProOnLine)
            {
                Title.Text = DriveMaster.Properties.Res.Helper.磁极相位角 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                Title.Text = DriveMaster.Properties.Res.Helper.磁极相位角 + " [" + DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }

            // The 1000 ms timer starts here, before the window has loaded, and runs until Closed
            // stops it.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            timer.Tick += Timer_Elapsed;
            timer.Start();

            Closed += WinRotorAngle_Closed;

            //PIMotor2
            spPIMotor2.DataContext = _cdx.Data.PIMotor[2];
            // Each panel binds to one estimate item in _cdx.Data.PIMotor. Items 3, 4 and 5 are
            // bound twice (spPIMotor3/4/5 and spPIMotor03/04/05), so both method panels show the
            // same live values.
            spPIMotor5.DataContext = _cdx.Data.PIMotor[5];
            spPIMotor4.DataContext = _cdx.Data.PIMotor[4];
            spPIMotor3.DataContext = _cdx.Data.PIMotor[3];

            // Items 7 to 10 are the static method's inputs. They match the fields stored in the
            // settings file and are written in that order by btnStartStatic.
            spPIMotor7.DataContext = _cdx.Data.PIMotor[7];
            spPIMotor8.DataContext = _cdx.Data.PIMotor[8];
            spPIMotor9.DataContext = _cdx.Data.PIMotor[9];
            spPIMotor10.DataContext = _cdx.Data.PIMotor[10];

            spPIMotor05.DataContext = _cdx.Data.PIMotor[5];
            spPIMotor04.DataContext = _cdx.Data.PIMotor[4];
            spPIMotor03.DataContext = _cdx.Data.PIMotor[3];
        }

        /// <summary>
        /// Restores the static-method inputs from the per-axis settings file that btnStartStatic
        /// writes. If the file is absent, unparsable or holds null, the controls keep their XAML
        /// defaults and nothing is reported.
        /// </summary>
        private async void SetValue()
        {
            // The path has the form <current dir>\Data\<DeviceDataBaseVerion>_axis<Axis>.dat, so
            // each device database version and axis gets its own file. The write at Start builds
            // the same string.
            string file = Environment.CurrentDirectory + @"\Data\" + _cdx.Data.lsID[0].DeviceDataBaseVerion + "_axis" + _cdx.Axis.ToString() + ".dat";
            if (System.IO.File.Exists(file))
            {
                Person stillme;
                using (System.IO.StreamReader destream = new System.IO.StreamReader(new System.IO.FileStream(file,
                                System.IO.FileMode.Open,
                                System.IO.FileAccess.Read,
                                System.IO.FileShare.Read)))
                {
                    // Only JsonException is caught here. A JSON parse failure silently leaves the
                    // inputs untouched.
                    try
                    {
                        stillme = JsonConvert.DeserializeObject<Person>(destream.ReadToEnd());
                    }
                    catch (JsonException)
                    {
                        return;
                    }
                }

                // DeserializeObject yields null for content such as the JSON literal null, so this
                // check is needed in addition to the catch.
                if (stillme == null)
                {
                    return;
                }

                // The Person fields map back to the static inputs: two currents as integers,
                // Threshold as raw text, and Switch as the combo box index.
                txtPIMotor7.Text = stillme.DetectionCurrent.ToString();
                txtPIMotor8.Text = stillme.PhaseSequenceCurrent.ToString();
                txtPIMotor9.Text = stillme.Threshold;
                cboPIMotor10.SelectedIndex = stillme.Switch;
                UInt32 value =0;
            }
        }

        private void WinRotorAngle_Closed(object sender, EventArgs e)
        {
            // Stops polling so that no tick touches the drive or the controls after the window has
            // closed.
            timer.Stop();
        }

        /// <summary>
        /// DispatcherTimer keeps firing every second even while a previous async tick is suspended
        /// at an await. The flag makes each overlapping tick return at once.
        /// </summary>
        private async void Timer_Elapsed(object sender, EventArgs e)
        {
            if (bTickRunning) return;
            bTickRunning = true;
            try
            {
                await TimerTick();
            }
            finally
            {
                // Reset in finally, so a tick that throws does not block all later ticks.
                bTickRunning = false;
            }
        }

        /// <summary>
        /// On each tick this refreshes the visible panel's read-only values. Then, only in state
        /// S1, it checks item 3 for the end of the detection and moves the state machine
        /// accordingly.
        /// </summary>
        private async Task TimerTick()
        {
            if (gb01.Visibility == Visibility.Visible)
            {
                // In the common panel, items 2, 4 and 5 are read into PIMotor, which the bound
                // panels display without further code.
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 2, 1, 0,false, "Step:loop Common method read 2#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 4, 1, 0,false, "Step:loop Common method read 4#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 5, 1, 0,false, "Step:loop Common read 5#", CommunicationProtocol.CommandPriorityLevel.Normal);

                await _cdx?.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, new ushort[] { 37 }, "Step:loop Common method read 37# servo param", CommunicationProtocol.CommandPriorityLevel.Normal);
                // Svr[37] is stored in thousandths. A raw value of 1500 shows as 1.5;
                // btnSaveCommon and btnSaveStatic write with the inverse factor of 1000.
                txbServ37.Text = string.Format("{0}", _cdx.Data.Svr[37].Value * 0.001);
            }
            else if (gb02.Visibility == Visibility.Visible)
            {
                // In the static panel, the inputs 7 to 10 are read back as well as 4 and 5, so the
                // bound fields track the drive's values.
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 7, 1, 0,false, "Step:loop static method read 7#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 8, 1, 0,false, "Step:loop static method read 8#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 9, 1, 0,false, "Step:loop static method read 9#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 10, 1, 0,false, "Step:loop static method read 10#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 4, 1, 0,false, "Step:loop static method read 4#", CommunicationProtocol.CommandPriorityLevel.Normal);
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 5, 1, 0,false, "Step:loop static method read 5#", CommunicationProtocol.CommandPriorityLevel.Normal);

                await _cdx?.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, new ushort[] { 37 }, "Step11:loop Common method read 37# servo param", CommunicationProtocol.CommandPriorityLevel.Normal);
                txbServ037.Text = string.Format("{0}", _cdx.Data.Svr[37].Value * 0.001);
            }

            // Item 3 is read only while a detection has been started and not yet resolved. Any
            // other state ends the tick here.
            if (strCurStateMachine != "S1") return;

            {
                await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 3, 1, 0,false, "Step:loop read 3#", CommunicationProtocol.CommandPriorityLevel.Normal);

                // Item 3 is split into bytes. For a value of 0x0102, LoByte is 2, which triggers
                // the end handling, and HiByte is 1, which selects S3.
                LoByte = (byte)((ushort)_cdx.Data.PIMotor[3].Value & (ushort)0xff);
                HiByte = (byte)(((ushort)_cdx.Data.PIMotor[3].Value & (ushort)0xff00) >> 8);

                Logger.Debug($"LoByte:{LoByte} HiByte:{HiByte}");
                if (gb01.Visibility == Visibility.Visible)
                {
                    // When the low byte equals 0x02, 6=0 is written first. A failed write is
                    // reported, but the state still moves on below.
                    if (LoByte == 0x02)
                    {
                        var obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "", CommunicationProtocol.CommandPriorityLevel.High);
                        if (obj?.bResult != true)
                        {
                            MessageBox.Show(DriveMaster.Properties.Res.Helper.磁极相位角停止命令设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                        }

                        // HiByte 0x01 leads to S3, which enables Save. Otherwise a CiA 402 status
                        // of STA.故障 leads to S2, which shows fault clear, and any other status
                        // goes back to S0.
                        if (HiByte == 0x01) //S1->S3
                        {
                            StateMachineSwitchCommon("S3");
                        }
                        else
                        {
                            if (_cdx.Data.MonSta.CIA402.Sta == global::DorveDor.Property.Monitor_CiA402Sta.STA.故障) //S1->S2   
                            {
                                StateMachineSwitchCommon("S2");
                            }
                            else //S1->S0 方法检测未完成
                            {
                                StateMachineSwitchCommon("S0");
                            }
                        }
                    }

                    if (!nStartFalg1)
                    {
                        return;
                    }
                }
                else if (gb02.Visibility == Visibility.Visible)
                {
                    if (LoByte == 0x02)
                    {
                        {
                            // The static panel handles the same end condition, but only a
                            // successful 6=0 unlocks inputs 7 to 10 again. Btn_Click locked them
                            // at Start.
                            CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "", CommunicationProtocol.CommandPriorityLevel.High);

                            if (obj?.bResult ?? false)
                            {
                                txtPIMotor7.IsEnabled = true;
                                txtPIMotor8.IsEnabled = true;
                                txtPIMotor9.IsEnabled = true;
                                cboPIMotor10.IsEnabled = true;
                            }
                            else
                            {
                                MessageBox.Show(DriveMaster.Properties.Res.Helper.磁极相位角停止命令设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                        }

                        if (HiByte == 0x01)
                        {
                            StateMachineSwitchStatic("S3");
                        }
                        else
                        {
                            if (_cdx.Data.MonSta.CIA402.Sta == global::DorveDor.Property.Monitor_CiA402Sta.STA.故障) //static method
                            {
                                StateMachineSwitchStatic("S2");
                            }
                            else
                            {
                                StateMachineSwitchStatic("S0");
                            }
                        }
                    }

                    if (!nStartFalg2)
                    {
                        return;
                    }
                }

            }

        }

        /// <summary>
        /// Shared handler for every panel button, dispatched by the button's XAML name. The whole
        /// window is disabled while a command sequence awaits the drive, so no second click can
        /// start another sequence in between.
        /// </summary>
        private async void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEnabled) return;
            
            UInt32 value = 0;

            // The previous IsEnabled value is kept and restored in finally, whichever way the
            // switch is left.
            bool bStatus = IsEnabled;
            IsEnabled = false;

            Button btn = (Button)sender;
            if (btn == null)
            {
                return;
            }

            // A break inside the nested blocks leaves the whole switch, so a failed step skips the
            // rest of its case. No later command is sent after a failure.
            try
            {
                switch (btn.Name)
                {
                    #region Common method
                    case "btnNormal":
                        {
                            {
                                // Steps run in a fixed order. A detection that may still be
                                // running is stopped (6=0), common is selected (1=0), then 0=1 is
                                // written. After that, items 2, 4 and 5 are read so the panel has
                                // values before it appears.
                                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "Step:Common method 6#=0", CommunicationProtocol.CommandPriorityLevel.High);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角检测命令_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 1, 1, 0,false, "Step:Common 1#=0", CommunicationProtocol.CommandPriorityLevel.High);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources.磁极相位角检测模式设置成_常规方法_失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                //EVENT::模式指令
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 0, 1, 1,false, "Step:Common method 0#=1", CommunicationProtocol.CommandPriorityLevel.High);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Res.Helper.写电机参数辨识模式为磁极相位角检测模式失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                //Read data 
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 2, 1, 0,false, "Step:loop Common method read 2#", CommunicationProtocol.CommandPriorityLevel.Normal);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Res.Helper.读磁极相位角检测电流失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 4, 1, 0,false, "Step:loop Common method read 4#", CommunicationProtocol.CommandPriorityLevel.Normal);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Res.Helper.读磁极相位角检测失败代码失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 5, 1, 0,false, "Step:loop Common read 5#", CommunicationProtocol.CommandPriorityLevel.Normal);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Res.Helper.读磁极相位角检测值失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }
                            }

                            // The gb01 panel is shown only when servo parameter 37 can be read
                            // too. Its value is displayed scaled by 0.001, as in the tick.
                            bool boj = await _cdx?.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, new ushort[] { 37 }, "Step:loop Common method read 37# servo param", CommunicationProtocol.CommandPriorityLevel.Normal);
                            if (boj)
                            {
                                spSelMode.Visibility = Visibility.Collapsed;
                                gb01.Visibility = Visibility.Visible;
                                txbServ37.Text = string.Format("{0}", _cdx.Data.Svr[37].Value * 0.001);
                            }
                            else
                            {
                                MessageBox.Show(DriveMaster.Properties.Resources.磁极相位角检测模式设置成_常规方法_失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                break;
                            }
                        }
                        break;
                    #endregion
                    #region static method
                    case "btnStatic":
                        {
                            {
                                // The static variant selects 1=1 instead of 1=0. It reads nothing
                                // here, because the tick fills gb02 once it is visible.
                                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "Step:static method 6#=0", CommunicationProtocol.CommandPriorityLevel.High);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角检测命令_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 1, 1, 1,false, "Step:static method 1#=1", CommunicationProtocol.CommandPriorityLevel.High);
                                // The panel is swapped before 0=1 is written. A failure of that
                                // last write leaves gb02 shown, with the error message.
                                if (obj?.bResult ?? false)
                                {
                                    spSelMode.Visibility = Visibility.Collapsed;
                                    gb02.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources.磁极相位角检测模式设置成_静止方法_失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 0, 1, 1,false, "Step:static method 0#=1", CommunicationProtocol.CommandPriorityLevel.High);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show("写电机参数辨识模式为磁极相位角检测模式失败！", DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }
                            }
                        }
                        break;
                    #endregion
                    #region Common Method
                    case "btnStartCommon":
                        // The button's content is the toggle. StateMachineSwitchCommon shows 停止
                        // only in S1, so this branch stops a running detection and the else branch
                        // starts one.
                        if (btnStartCommon.Content.ToString() == DriveMaster.Properties.Resources.停止)
                        {
                            {
                                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "Step:Common method stop 6#=0", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角检测命令 + value.ToString() + ", " + _cdx.LastRxStatus + ":" + obj?.bResult.ToString());
                                // If the stop succeeds, the state goes to S0 and the current input
                                // is unlocked. If it fails, the state stays S1, so the button
                                // keeps offering stop.
                                if (obj?.bResult ?? false)
                                {
                                    StateMachineSwitchCommon("S0");
                                    txtPIMotor2.IsEnabled = true;
                                    nStartFalg1 = false;
                                }
                                else
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角检测命令_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    StateMachineSwitchCommon("S1");
                                }
                            }
                        }
                        else
                        {
                            // The text is parsed in base 10 and cut to 16 bits by the ushort cast.
                            // For example, 70000 becomes 4464 (70000 − 65536) before it is sent as
                            // item 2.
                            value = (ushort)ExFunctions.GetStringValue(txtPIMotor2.Text, 10);

                            {
                                //设置常规方法电流
                                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 2, 1, value,false, $"Step:common method start 2#={value}", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.常规方法相序检测电流 + value.ToString() + ", " + _cdx.LastRxStatus);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角常规方法检测电流_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }

                                //6#=1， 开始常规方法
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 1,false, $"Step:common method start 6#={1}", CommunicationProtocol.CommandPriorityLevel.High);
                                // Item 2 must be written before 6=1 starts the detection. Only if
                                // both succeed is the state S1 and the input locked.
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角检测命令 + value.ToString() + ", " + _cdx.LastRxStatus);
                                if (obj?.bResult ?? false)
                                {
                                    StateMachineSwitchCommon("S1");
                                    txtPIMotor2.IsEnabled = false;
                                }
                                else
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角检测命令_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    break;
                                }
                            }

                            // Reached only when both writes succeeded, because each failure above
                            // breaks out of the switch first.
                            nStartFalg1 = true;
                        }
                        break;
                    #endregion
                    #region Static method
                    case "btnStartStatic":
                        {
                            // This is the same content toggle as the common button, driven by
                            // StateMachineSwitchStatic.
                            if (btnStartStatic.Content.ToString() == DriveMaster.Properties.Resources.停止)
                            {
                                {
                                    CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                    Logger.Info(DriveMaster.Properties.Resources.磁极相位角检测命令 + value.ToString() + ", " + _cdx.LastRxStatus + ":" + obj?.bResult.ToString());
                                    if (obj?.bResult ?? false)
                                    {
                                        StateMachineSwitchStatic("S0");
                                        txtPIMotor7.IsEnabled = true;
                                        txtPIMotor8.IsEnabled = true;
                                        txtPIMotor9.IsEnabled = true;
                                        cboPIMotor10.IsEnabled = true;
                                        nStartFalg2 = false;
                                    }
                                    else
                                    {
                                        StateMachineSwitchStatic("S1");
                                        MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角检测命令_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    }
                                }
                            }
                            else
                            {
                                #region Save settings
                                // The current inputs are stored before anything is sent to the
                                // drive, so SetValue restores them next time. FileMode.Create
                                // overwrites any earlier file. A missing Data folder throws and
                                // ends up in the catch below.
                                using (System.IO.StreamWriter stream = new System.IO.StreamWriter(new System.IO.FileStream(Environment.CurrentDirectory + @"\Data\" + _cdx.Data.lsID[0].DeviceDataBaseVerion + "_axis" + _cdx.Axis.ToString() + ".dat",
                                                              System.IO.FileMode.Create,
                                                              System.IO.FileAccess.Write,
                                                              System.IO.FileShare.None)))
                                {
                                    // Convert.ToInt32 throws on text such as 150.5 or an empty
                                    // box. The outer catch shows 数据非法, and no write reaches the
                                    // drive.
                                    stream.Write(JsonConvert.SerializeObject(new Person() { Axis = _cdx.Axis, Type = _cdx.Data.lsID[0].DeviceDataBaseVerion, DetectionCurrent = Convert.ToInt32(txtPIMotor7.Text), PhaseSequenceCurrent = Convert.ToInt32(txtPIMotor8.Text), Threshold = txtPIMotor9.Text, Switch = cboPIMotor10.SelectedIndex }));
                                }
                                #endregion

                                nStartFalg2 = true;

                                // The detection current is cut to 16 bits, as for item 2 in the
                                // common method.
                                value = (ushort)ExFunctions.GetStringValue(txtPIMotor7.Text, 10);

                                //设置静止方法电流
                                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 7, 1, value,false, $"Step:start static mode 7#={value}", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角静止方法检测电流 + value.ToString() + ", " + _cdx.LastRxStatus);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角静止方法检测电流_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    nStartFalg2 = false;
                                    break;
                                }

                                value = (ushort)ExFunctions.GetStringValue(txtPIMotor8.Text, 10);

                                //相序电流
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 8, 1, value,false, $"Step: start static mode 8#={value}", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角静止方法相序电流 + value.ToString() + ", " + _cdx.LastRxStatus);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角静止方法相序电流_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    nStartFalg2 = false;
                                    break;
                                }

                                // The threshold is sent as the IEEE 754 bit pattern of a float
                                // rather than as an integer. For example, 0.5 becomes 0x3F000000,
                                // which is 1056964608.
                                value = BitConverter.ToUInt32(BitConverter.GetBytes((float)Convert.ToDouble(txtPIMotor9.Text)), 0);

                                //相序检测阈值
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 9, 1, value,false, $"Step: start static mode 9#={value}", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角静止方法相序检测阈值 + value.ToString() + ", " + _cdx.LastRxStatus);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角静止方法相序检测阈值_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    nStartFalg2 = false;
                                    break;
                                }

                                // SelectedIndex is -1 when nothing is selected. The ushort cast
                                // turns that into 65535.
                                value = (ushort)cboPIMotor10.SelectedIndex;

                                //相序检测开关
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 10, 1, value,false, $"Step: start static mode 10#={value}", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角静止方法相序检测开关 + value.ToString() + ", " + _cdx.LastRxStatus);
                                if (obj?.bResult != true)
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角静止方法相序检测开关_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                    nStartFalg2 = false;
                                    break;
                                }

                                //静止方法检测开始
                                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 1,false, $"Step: start static mode 6#={1}", CommunicationProtocol.CommandPriorityLevel.High);
                                Logger.Info(DriveMaster.Properties.Resources.磁极相位角检测命令 + value.ToString() + ", " + _cdx.LastRxStatus);
                                // 6=1 starts the detection only after items 7 to 10 have been
                                // written. If it succeeds, the state is S1 and all four inputs are
                                // locked until a stop or the tick's end handling.
                                if (obj?.bResult ?? false)
                                {
                                    StateMachineSwitchStatic("S1");
                                    txtPIMotor7.IsEnabled = false;
                                    txtPIMotor8.IsEnabled = false;
                                    txtPIMotor9.IsEnabled = false;
                                    cboPIMotor10.IsEnabled = false;
                                }
                                else
                                {
                                    MessageBox.Show(DriveMaster.Properties.Resources._磁极相位角检测命令_设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                }
                            }
                        }
                        break;
                    #endregion
                    #region Save param
                    case "btnSaveCommon":
                        {
                            // Detection value PIMotor[5] is multiplied by 1000 into servo
                            // parameter 37, the inverse of the 0.001 display scale. For example,
                            // 12.345 is written as 12345.
                            bool sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 37, (UInt32)(_cdx.Data.PIMotor[5].Value * 1000), "", CommunicationProtocol.CommandPriorityLevel.High);
                            if (sta)
                            {
                                ushort[] addrs = new ushort[1] { 37 };
                                // Parameter 37 is read back with STD_CURRENT so that Svr[37] holds
                                // the drive's stored value. The result of this read does not
                                // affect the state change or the message.
                                sta = await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, addrs, "", CommunicationProtocol.CommandPriorityLevel.High);
                                // S3 re-enables Save and Start, so the value can be saved again or
                                // a new detection started.
                                StateMachineSwitchCommon("S3");
                                MessageBox.Show(DriveMaster.Properties.Resources.常规方法信息保存成功, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                            else
                            {
                                MessageBox.Show(DriveMaster.Properties.Resources.设置永久保存值_0x2050_电机磁极相位角_失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                        }
                        break;
                    case "btnSaveStatic":
                        {
                            bool sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 37, (UInt32)(_cdx.Data.PIMotor[5].Value * 1000), "", CommunicationProtocol.CommandPriorityLevel.High);
                            if (sta)
                            {
                                ushort[] addrs = new ushort[1] { 37 };
                                sta = await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, addrs, "", CommunicationProtocol.CommandPriorityLevel.High);
                                StateMachineSwitchStatic("S3");
                                MessageBox.Show(DriveMaster.Properties.Resources.静止方法信息保存成功, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                            else
                            {
                                MessageBox.Show(DriveMaster.Properties.Resources.设置永久保存值_0x2050_电机磁极相位角_失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                            }
                        }
                        break;
                    #endregion
                    #region Fault Clear
                    case "btnFaultClearCommon":
                        {
                            // A fault reset is sent. Success returns to S0. Failure stays in S2,
                            // where Start is disabled and only fault clear is offered.
                            bool sta = await _cdx.ServoCommand(SERVO_CODE.FAULT_RESET, SERVO_SUBCODE.CLEAR_FLAG,"", CommunicationProtocol.CommandPriorityLevel.High);
                            if (sta)
                            {
                                StateMachineSwitchCommon("S0");
                            }
                            else
                            {
                                MessageBox.Show(DriveMaster.Properties.Resources.故障清除失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                StateMachineSwitchCommon("S2");
                            }
                        }
                        break;
                    case "btnFaultClearStatic":
                        {
                            bool sta = await _cdx.ServoCommand(SERVO_CODE.FAULT_RESET, SERVO_SUBCODE.CLEAR_FLAG,"", CommunicationProtocol.CommandPriorityLevel.High);
                            if (sta)
                            {
                                StateMachineSwitchStatic("S0");
                            }
                            else
                            {
                                MessageBox.Show(DriveMaster.Properties.Resources.故障清除失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                StateMachineSwitchStatic("S2");
                            }
                        }
                        break;
                        #endregion
                }
            }
            catch (Exception)
            {
                // Any exception in a sequence, for example a number conversion failing, is
                // reported with one generic message. The finally block still re-enables the
                // window.
                MessageBox.Show(DriveMaster.Properties.Res.Helper.数据非法);
            }
            finally
            {
                IsEnabled = bStatus;
            }
        }

        /// <summary>
        /// Validates the numeric inputs as the user types. The text colour doubles as the validity
        /// flag that decides whether Start is enabled.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox == null)
            {
                return;
            }

            // These checks keep the handler from touching the buttons while their fields are still
            // null.
            if (btnStartCommon == null)
            {
                return;
            }

            if (btnStartStatic == null)
            {
                return;
            }

            // Text must pass IsDecimal before any range check. Empty or negative text, or text in
            // exponent form, goes to the else branch.
            if (IsDecimal(textBox.Text))
            {
                // The (int) cast drops the fraction, so 99.9 is checked as 99. txtPIMotor9 is
                // parsed again below without the cast.
                double val = (int)ExFunctions.GetStringValue(textBox.Text, 10);
                switch (textBox.Name)
                {
                    // The txtConCur range is 10 to 100 inclusive. Colour alone decides whether
                    // btnStartCommon is enabled.
                    case "txtConCur": //10~100 
                        textBox.Foreground = val >= 10 && val <= 100 ? Brushes.Black : Brushes.Red;
                        // Brushes.Black is a shared frozen instance, so reference comparison with
                        // it reliably tells a valid field from a red one.
                        btnStartCommon.IsEnabled = textBox.Foreground == Brushes.Black;
                        break;
                    case "txtPIMotor7":
                    case "txtPIMotor8":
                    case "txtPIMotor9":
                        {
                            if (textBox.Name == "txtPIMotor9")
                            {
                                // The threshold keeps its fraction, so 0.5 passes the 0 to 1
                                // range, while the truncated value above would have been 0.
                                val = (double)ExFunctions.GetStringValue(textBox.Text, 10);
                                textBox.Foreground = val >= 0 && val <= 1 ? Brushes.Black : Brushes.Red;
                            }
                            else
                            {
                                // Both static currents must be from 100 to 400 inclusive.
                                textBox.Foreground = val >= 100 && val <= 400 ? Brushes.Black : Brushes.Red;
                            }

                            // btnStartStatic is enabled only when all three static text fields are
                            // valid at the same time, no matter which one just changed.
                            if (txtPIMotor7.Foreground == Brushes.Black &&
                                txtPIMotor8.Foreground == Brushes.Black &&
                                txtPIMotor9.Foreground == Brushes.Black)
                            {
                                btnStartStatic.IsEnabled = true;
                            }
                            else
                            {
                                btnStartStatic.IsEnabled = false;
                            }
                        }
                        break;
                }
            }
            else
            {
                // On invalid text, only the Start button of the panel that is visible is disabled.
                // A hidden panel's button is left as it was.
                textBox.Foreground = Brushes.Red;
                if (gb01.Visibility == Visibility.Visible)
                {
                    btnStartCommon.IsEnabled = false;
                }
                if (gb02.Visibility == Visibility.Visible)
                {
                    btnStartStatic.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Accepts digits with an optional single dot and optional fraction, such as 12, 12. and
        /// 12.5. Rejects .5, an empty string and any sign. The two branches together return the
        /// first pattern OR digits only.
        /// </summary>
        public bool IsDecimal(string str)
        {
            if (Regex.IsMatch(str, @"^([0-9]{1,}[.][0-9]*)$") == false)
            {
                return Regex.IsMatch(str, @"^[0-9]+$");
            }
            else
            {
                return Regex.IsMatch(str, @"^([0-9]{1,}[.][0-9]*)$");
            }
        }

        /// <summary>
        /// 强制关装窗口
        /// </summary>
        public void CloseForced()
        {
            // The flag is set before Close so that Rotor_Closing returns at once and this close
            // goes through.
            ForceClose = true;
            Close();
        }

        /// <summary>
        /// 强行关闭
        /// </summary>
        private void ShutdownApplication()
        {
            try
            {
                // Any exception from the first forced close leads to exactly one more attempt.
                CloseForced();
            }
            catch (Exception)
            {
                CloseForced();
            }
        }


        /// <summary>
        /// 关闭前询问，是否放弃参数设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Rotor_Closing(object sender, CancelEventArgs e)
        {
            // A close started by CloseForced needs no stop sequence.
            if (ForceClose) return;
            // A Cancel set after the await comes too late: the close is cancelled first and done
            // again once the detection has been stopped.
            e.Cancel = true;
            bool b = await WantCloseThisWindow();
            // WantCloseThisWindow returns false only after 6=0 and 0=0 both succeed. Any true
            // result leaves the close cancelled and the window open.
            if (!b) CloseForced();
        }

        /// <summary>
        /// 询问是否关闭
        /// </summary>
        /// <returns></returns>
        private async Task<bool> WantCloseThisWindow()
        {
            // With communication down or timed out, it returns true at once, without sending
            // anything.
            if (!_cdx.CommOK || _cdx.IsTimeouted)
            {
                return true;
            }

            {
                // The running detection is stopped before the mode is left. A failure is reported
                // and returns true, so the window stays open.
                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "Step:reconnection 6#=0", CommunicationProtocol.CommandPriorityLevel.High);
                if (obj?.bResult != true)
                {
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.磁极相位角停止命令设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    return true;
                }
            }

            // The link is checked again, because the previous write may have timed out the
            // connection.
            if (!_cdx.CommOK || _cdx.IsTimeouted)
            {
                return true;
            }
            {
                //0#=0 退出辨识模式
                CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 0, 1, 0,false, "Step:reconnection 0#=0", CommunicationProtocol.CommandPriorityLevel.High);
                if (obj?.bResult != true)
                {
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.写电机参数辨识模式非电机参数辨识模式命令发送失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    return true;
                }

                // The panels are reset to the mode selector, so the window starts from method
                // selection if it is shown again.
                gb01.Visibility = Visibility.Collapsed;
                gb02.Visibility = Visibility.Collapsed;
                spSelMode.Visibility = Visibility.Visible;
            }

            // False is the only result that lets Rotor_Closing proceed with the close.
            return false;
        }

        private async void Window_Closed(object sender, EventArgs e)
        {
            // Gives focus back to the main window once this one has closed.
            _mainWin?.Activate();
        }

        /// <summary>
        /// 
        /// Common Method State
        /// 
        /// </summary>
        /// <param name="curState"></param>
        private void StateMachineSwitchCommon(string curState)
        {
            // Records the state for TimerTick, then sets the common panel's buttons. An unknown
            // state string changes only the field and leaves the buttons as they are.
            strCurStateMachine = curState;
            switch (curState)
            {
                case "S0":
                    btnStartCommon.IsEnabled = true;
                    btnStartCommon.Content = DriveMaster.Properties.Resources.开始;
                    btnSaveCommon.IsEnabled = false;
                    btnFaultClearCommon.Visibility = Visibility.Collapsed;
                    break;
                // Only S1 shows 停止. Btn_Click compares against this text to choose between stop
                // and start.
                case "S1":
                    btnStartCommon.IsEnabled = true;
                    btnStartCommon.Content = DriveMaster.Properties.Resources.停止;
                    btnSaveCommon.IsEnabled = false;
                    btnFaultClearCommon.Visibility = Visibility.Collapsed;
                    break;
                // In S2, Start stays disabled until btnFaultClearCommon succeeds and moves the
                // state back to S0.
                case "S2":
                    btnStartCommon.IsEnabled = false;
                    btnStartCommon.Content = DriveMaster.Properties.Resources.开始;
                    btnSaveCommon.IsEnabled = false;
                    btnFaultClearCommon.Visibility = Visibility.Visible;
                    break;
                // S3 is the only state that enables Save.
                case "S3":
                    btnStartCommon.IsEnabled = true;
                    btnStartCommon.Content = DriveMaster.Properties.Resources.开始;
                    btnSaveCommon.IsEnabled = true;
                    btnFaultClearCommon.Visibility = Visibility.Collapsed;
                    break;
            }

            Logger.Debug(string.Format("Common method {0} {1}", curState, btnStartCommon.Content));
        }

        /// <summary>
        /// 
        /// Static Method State
        /// 
        /// </summary>
        /// <param name="curState"></param>
        private void StateMachineSwitchStatic(string curState)
        {
            // This mirrors StateMachineSwitchCommon for the static panel's buttons and writes the
            // same shared state field.
            strCurStateMachine = curState;
            switch (curState)
            {
                case "S0":
                    btnStartStatic.IsEnabled = true;
                    btnStartStatic.Content = DriveMaster.Properties.Resources.开始;
                    btnSaveStatic.IsEnabled = false;
                    btnFaultClearStatic.Visibility = Visibility.Collapsed;
                    break;
                case "S1":
                    btnStartStatic.IsEnabled = true;
                    btnStartStatic.Content = DriveMaster.Properties.Resources.停止;
                    btnSaveStatic.IsEnabled = false;
                    btnFaultClearStatic.Visibility = Visibility.Collapsed;
                    break;
                case "S2":
                    btnStartStatic.IsEnabled = false;
                    btnStartStatic.Content = DriveMaster.Properties.Resources.开始;
                    btnSaveStatic.IsEnabled = false;
                    btnFaultClearStatic.Visibility = Visibility.Visible;
                    break;
                case "S3":
                    btnStartStatic.IsEnabled = true;
                    btnStartStatic.Content = DriveMaster.Properties.Resources.开始;
                    btnSaveStatic.IsEnabled = true;
                    btnFaultClearStatic.Visibility = Visibility.Collapsed;
                    break;
            }

            Logger.Debug(string.Format("Static method {0} {1}", curState, btnStartStatic.Content));
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only while the
            // button is pressed. It lets the user move the window by dragging the grid.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void MinButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// The window's own close button sends the same stop sequence as WantCloseThisWindow (6=0,
        /// then 0=0) before calling Close.
        /// </summary>
        public async void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Offline, Close is called, which raises Rotor_Closing. The method then continues to
            // the communication check below.
            if (!_cdx.isDriveProOnLine)
            {
                Close();
            }

            // With communication down or timed out, the method returns without closing and without
            // sending anything.
            if (!_cdx.CommOK || _cdx.IsTimeouted) return;

            CommandSerialPort obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 6, 1, 0,false, "Step:reconnection 6#=0", CommunicationProtocol.CommandPriorityLevel.High);
            if (obj?.bResult != true)
            {
                MessageBox.Show(DriveMaster.Properties.Res.Helper.磁极相位角停止命令设置失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                return;
            }

            if (!_cdx.CommOK || _cdx.IsTimeouted) return;

            {
                //0#=0 退出辨识模式
                obj = await _cdx.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 0, 1, 0,false, "Step:reconnection 0#=0", CommunicationProtocol.CommandPriorityLevel.High);
                if (obj?.bResult != true)
                {
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.写电机参数辨识模式非电机参数辨识模式命令发送失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    return;
                }
            }

            // Close raises Rotor_Closing, which runs WantCloseThisWindow and sends 6=0 and 0=0
            // once more before the window actually closes.
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The saved static settings are loaded only after the controls exist, so the values
            // are set directly on them.
            SetValue();

        }
    }
}
