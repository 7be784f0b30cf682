/*
 * Updates a device status dashboard from a DorveDor device object each time Refresh is called.
 * Refresh reads the device's servo and monitor lists and lookup dictionaries. From them it sets
 * panel visibility, the control authority and control mode labels, dashed or solid encoder and
 * power lines, the motor chart and speed unit, and the current and speed dials. It then shows an
 * initialization banner, a fault list (bound through listFault to the abc items control), an alarm
 * banner, or hides them. Early returns skip the later steps, including the status ellipse
 * animation at the end, and the static animation counter and flicker flag are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using NLog;
using DorveDor;
using static DorveDor.Property;

namespace DriveMaster
{
    public partial class ucDeviceStatus : UserControl
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Fault rows shown by the abc items control; Refresh clears and refills this collection
        /// whenever a fault code is present, and the ObservableCollection raises change
        /// notifications so the bound list follows.
        /// </summary>
        public ObservableCollection<FaultCurr> listFault { get; set; } =
            new ObservableCollection<FaultCurr>();

        private DispatcherTimer time = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        public enum MODE
        {
            正常,
            虚拟,
        }

        public enum ROTATE
        {
            停止,
            正转,
            反转
        }

        public ucDeviceStatus()
        {
            this.InitializeComponent();

            // Binds the fault list once here, so later refreshes only change the collection's
            // contents and never reassign ItemsSource.
            this.abc.ItemsSource = listFault;
        }

        private void Time_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Static, so every ucDeviceStatus instance shares one toggle state for the status ellipse
        /// colour.
        /// </summary>
        private static bool flicker = false;

        /// <summary>
        /// Static counter shared by all instances; the ellipse colour changes only when it climbs
        /// past 5, that is on every sixth refresh that reaches the animation step.
        /// </summary>
        private static byte refreshCount = 0;
        /// <summary>
        /// Dashboard控件刷新
        /// </summary>
        public void Refresh(MainWindow mw, DorveDor _cdx)
        {
            // A null device returns without touching any element, so the dashboard keeps whatever
            // it showed last.
            if (_cdx == null)
            {
                return;
            }

            try
            {
                //当前驱动器不可读取的时候，隐藏控制条目元素
                if (_cdx.IsOpen == false)
                {
                    //比较复杂的部分，只能用隐藏的方式
                    this.ControlAuthority.Visibility = Visibility.Hidden;
                    // While the device is closed, these panels, the charts, the display board and
                    // the fault list are hidden, and the return also skips the ellipse animation,
                    // so the indicator stops changing colour.
                    this.ControlMode.Visibility = Visibility.Hidden;
                    this.SoftwareControl.Visibility = Visibility.Hidden;
                    this.ControllerControl.Visibility = Visibility.Hidden;
                    this.RotaryMotorChart.Visibility = Visibility.Hidden;
                    this.LinearServoMotorChart.Visibility = Visibility.Hidden;
                    this.DisplayBoard.Visibility = Visibility.Hidden;
                    this.abc.Visibility = Visibility.Hidden;
                    return;
                }

                //当前控制权
                string curRight = "";
                // Matches on the enum member's name; members 本地 and 未定义2 to 未定义7 get localized
                // labels, and the numbered ones append their digit to the localized undefined
                // text, e.g. 未定义5 shows that text followed by "5".
                switch (_cdx.Data.MonSta.SysInter.Controler.ToString())
                {
                    case "本地": curRight = Properties.Res.Helper.本地; break;
                    case "未定义2": curRight = Properties.Res.Helper.未定义 + "2"; break;
                    case "未定义3": curRight = Properties.Res.Helper.未定义 + "3"; break;
                    case "未定义4": curRight = Properties.Res.Helper.未定义 + "4"; break;
                    case "未定义5": curRight = Properties.Res.Helper.未定义 + "5"; break;
                    case "未定义6": curRight = Properties.Res.Helper.未定义 + "6"; break;
                    case "未定义7": curRight = Properties.Res.Helper.未定义 + "7"; break;
                    default:
                        //固件13以前的CCRC处理
                        if (_cdx?.dbName?.Contains("CCR_C") == true && _cdx?.Data?.MonSta?.SysInter?.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master)
                        {
                            // Only a device whose dbName contains "CCR_C" and whose controller
                            // reads EtherCAT_Master gets this fixed label in place of the enum
                            // name.
                            curRight = "CANopen Master";
                        }
                        else
                        {
                            // Any other controller value is shown by its raw enum name,
                            // untranslated.
                            curRight = _cdx.Data.MonSta.SysInter.Controler.ToString();
                        }
                        break;
                }
                //控制权部分
                this.ControlAuthority.Visibility = Visibility.Visible;
                this.labCtrlRight.Content = curRight;



                //触发方式控制
                //软件触发
                if (_cdx.Data.MonSta.SysInter.Controler == Monitor_SysInterSta.CONTROLER.DriveMaster)
                {
                    //遥控盒
                    if (this.ControllerControl.Visibility != Visibility.Collapsed)
                    {
                        this.ControllerControl.Visibility = Visibility.Hidden;
                    }
                    //接口盒
                    if (this.SoftwareControl.Visibility != Visibility.Visible)
                    {
                        // With DriveMaster in control the software panel is shown and the
                        // controller panel hidden; EtherCAT_Master and DI reverse this, while
                        // CANopenMaster and any other value leave both panels as they were.
                        this.SoftwareControl.Visibility = Visibility.Visible;
                    }


                }
                //遥控触发
                else if (_cdx.Data.MonSta.SysInter.Controler == Monitor_SysInterSta.CONTROLER.EtherCAT_Master ||
                    _cdx.Data.MonSta.SysInter.Controler == Monitor_SysInterSta.CONTROLER.DI)
                {
                    //遥控盒
                    if (this.ControllerControl.Visibility != Visibility.Visible)
                    {
                        this.ControllerControl.Visibility = Visibility.Visible;
                    }
                    //接口盒
                    if (this.SoftwareControl.Visibility != Visibility.Collapsed)
                    {
                        this.SoftwareControl.Visibility = Visibility.Hidden;
                    }
                }
                //CANopen
                else if (_cdx.Data.MonSta.SysInter.Controler == Monitor_SysInterSta.CONTROLER.CANopenMaster)
                {

                }

                //编码器虚拟连接
                if (_cdx.Data.MonSta.SysInter.EncoderState == Monitor_SysInterSta.ENCODERSTA.虚拟编码器模式)
                {
                    // A single-value dash array gives equal dashes and gaps of 4 stroke
                    // thicknesses, marking a virtual encoder; the real encoder mode sets null for
                    // a solid line, and any other state leaves the lines unchanged.
                    EncoderLine1.StrokeDashArray = new DoubleCollection() { 4 };
                    EncoderLine2.StrokeDashArray = new DoubleCollection() { 4 };
                }
                else if (_cdx.Data.MonSta.SysInter.EncoderState == Monitor_SysInterSta.ENCODERSTA.实际编码器模式)
                {
                    EncoderLine1.StrokeDashArray = null;
                    EncoderLine2.StrokeDashArray = null;
                }

                //电动机状态
                if (_cdx.Data.MonSta.SysInter.MtMode == Monitor_SysInterSta.MOTORMODE.虚拟电机运行模式)
                {
                    // Same dashed or solid scheme for the power lines, driven by the motor mode
                    // instead of the encoder state.
                    PowerLine1.StrokeDashArray = new DoubleCollection() { 4 };
                    PowerLine2.StrokeDashArray = new DoubleCollection() { 4 };
                }
                else if (_cdx.Data.MonSta.SysInter.MtMode == Monitor_SysInterSta.MOTORMODE.实际电机运行模式)
                {
                    PowerLine1.StrokeDashArray = null;
                    PowerLine2.StrokeDashArray = null;
                }




                //名称不标准导致无法绑定动态对象，此处做了转换
                string curName = _cdx.Data.Info.Connection.DeviceType?.Trim('\0').Trim();
                // The device type has padding null characters stripped, then whitespace; only a
                // null type string reaches the else branch that hides both charts.
                if (curName != null)
                {
                    //转换旧的不标准命名
                    if (Array.Exists(new[] { "CDS7S", "CDS7F", "CDRA", "CDRD", "CCR", "CDLD" }, x => x == curName.Split(new[] { '-' })[0]))
                    {
                        // Visibility is switched only when the rotary chart is not yet visible,
                        // but the speed unit is rewritten on every refresh.
                        if (this.RotaryMotorChart.Visibility != Visibility.Visible)
                        {
                            this.RotaryMotorChart.Visibility = Visibility.Visible;
                            this.LinearServoMotorChart.Visibility = Visibility.Hidden;
                        }
                        this.SpeedUnit.Content = "(r/min)";
                    }
                    else if (curName.Split(new[] { '-' })[0] == "CDS7L")
                    {
                        // For the CDS7L prefix, a first byte of 3 in servo entry 51 selects the
                        // rotary chart with r/min; any other byte value selects the linear chart
                        // with mm/s.
                        if (_cdx.Data.Svr[51].ByteSet[0] == 3)
                        {
                            if (this.RotaryMotorChart.Visibility != Visibility.Visible)
                            {
                                this.RotaryMotorChart.Visibility = Visibility.Visible;
                                this.LinearServoMotorChart.Visibility = Visibility.Hidden;
                            }
                            this.SpeedUnit.Content = "(r/min)";
                        }
                        else
                        {
                            if (this.LinearServoMotorChart.Visibility != Visibility.Visible)
                            {
                                this.RotaryMotorChart.Visibility = Visibility.Hidden;
                                this.LinearServoMotorChart.Visibility = Visibility.Visible;
                            }
                            this.SpeedUnit.Content = "(mm/s)";
                        }
                    }

                }
                else
                {
                    //隐藏
                    this.RotaryMotorChart.Visibility = Visibility.Hidden;
                    this.LinearServoMotorChart.Visibility = Visibility.Hidden;
                }







                // Stops before the dials when the servo list has fewer than 50 entries or the
                // monitor list fewer than 183, so labels and charts above are updated but the
                // dials, banner and animation are not.
                if (_cdx.Data.Svr.Count < 50 || _cdx.Data.Mon.Count < 183 || _cdx.Data.dicAlarmCode.Count < 0)
                {
                    return;
                }

                //电流参数转换
                double theoryCurrent = _cdx.Data.Svr[47].Value / 1000 *
                    _cdx.Data.Svr[48].Value * 0.001;
                // A zero result is replaced by 1e-8, so the dial maximum is never set to zero; the
                // dial value gets the same substitution below.
                theoryCurrent = theoryCurrent == 0 ? 0.00000001 : theoryCurrent;

                if (CurrentDial.Maximum != theoryCurrent)
                {
                    CurrentDial.Maximum = theoryCurrent;
                }

                // Example: Mon[87] = 2 and Mon[182] = 1.5 give 2 × 1.5 × 1.732 = 5.196 on the
                // current dial.
                double totalCurrent = _cdx.Data.Mon[87].ValueBase * _cdx.Data.Mon[182].ValueBase * 1.732;

                totalCurrent = totalCurrent == 0 ? 0.00000001 : totalCurrent;

                totalCurrent = totalCurrent == 0 ? 0.00000001 : totalCurrent;


                if (CurrentDial.Value != totalCurrent)
                {
                    CurrentDial.Value = totalCurrent;
                }

                //转速参数转换
                double theorySpeed;
                // Uses the same "first byte of servo entry 51 equals 3" test as the chart choice,
                // but here on dbName containing "7L": then the maximum comes from Svr[310],
                // otherwise from Svr[50].
                if (_cdx.dbName.Contains("7L") && _cdx.Data.Svr[51].ByteSet[0] == 3)
                {
                    theorySpeed = _cdx.Data.Svr[310].Value;
                }
                else
                {
                    theorySpeed = _cdx.Data.Svr[50].Value;
                }
                theorySpeed = theorySpeed == 0 ? 0.00000001 : theorySpeed;

                if (SpeedDial.Maximum != theorySpeed)
                {
                    SpeedDial.Maximum = theorySpeed;
                }

                double realSpeed;
                if (_cdx.dbName.Contains("7L") && _cdx.Data.Svr[51].ByteSet[0] == 3)
                {
                    // Under the same condition the measured speed scales Mon[58] by Mon[176]
                    // instead of Mon[180], keeping it in step with the maximum chosen above.
                    realSpeed = _cdx.Data.Mon[58].ValueBase * _cdx.Data.Mon[176].ValueBase;
                }
                else
                {
                    realSpeed = _cdx.Data.Mon[58].ValueBase * _cdx.Data.Mon[180].ValueBase;
                }
                realSpeed = realSpeed == 0 ? 0.00000001 : realSpeed;
                realSpeed = realSpeed == 0 ? 0.00000001 : realSpeed;

                if (SpeedDial.Value != realSpeed)
                {
                    SpeedDial.Value = realSpeed;
                }



                //控制模式
                this.ControlMode.Visibility = Visibility.Visible;
                // The control mode panel is made visible only after the count guard, so a device
                // with short lists keeps it in its previous state.
                this.labCtrlMode.Content = _cdx.Data.CtrlMode.Mode.ToString();

                //仪表盘信息
                if (_cdx.Data.dicSpecificMonitorAddr.Count != 0)
                {
                    // dicSpecificMonitorAddr maps names to monitor list indexes; a missing
                    // "InitState", "ErrorCode" or "AlarmCode" key throws and ends the refresh
                    // through the catch below.
                    MonitorData mdInitState = _cdx.Data.Mon[_cdx.Data.dicSpecificMonitorAddr["InitState"]];
                    //设别初始化时显示
                    if (mdInitState.Value != 0)
                    {
                        this.DisplayBoard.Visibility = Visibility.Visible;
                        this.DisplayBoard.Background = new SolidColorBrush(Color.FromRgb(0xfa, 0xe9, 0x33));//Yellow
                        // A nonzero init state takes priority over faults and alarms: the board
                        // turns yellow and shows the state's text in brackets.
                        this.DisplayInfo.Content = Properties.Resources.初始化中 + "-[" + mdInitState.ValueText + "]";
                        //增加消息目录索引的有效性判断
                        uint alarmCode = (uint)mdInitState.ValueBase;
                        if (_cdx.Data.lsInitCode.ContainsKey(alarmCode))
                        {
                            InfoDetails.Content = _cdx.Data.lsInitCode[alarmCode];
                        }
                        else
                        {
                            string strAlarmComments = "";
                            //自定义
                            if (alarmCode >= 0x0201_0000 && alarmCode < 0x0201_FFFF)
                            {
                                // Codes without an exact entry borrow their range's base text with
                                // "XXX" replaced by the low 16 bits in decimal; e.g. 0x0201_0005
                                // uses the 0x0201_0000 text with "5". Codes outside the four
                                // ranges leave the details empty.
                                strAlarmComments = _cdx.Data.lsInitCode[0x0201_0000].Replace("XXX", (alarmCode & 0xFFFF).ToString());
                            }
                            else if (alarmCode >= 0x0203_0000 && alarmCode < 0x0203_FFFF)
                            {
                                strAlarmComments = _cdx.Data.lsInitCode[0x0203_0000].Replace("XXX", (alarmCode & 0xFFFF).ToString());
                            }
                            //通用                         
                            else if (alarmCode >= 0x0B02_0000 && alarmCode < 0x0B02_FFFF)
                            {
                                strAlarmComments = _cdx.Data.lsInitCode[0x0B02_0000].Replace("XXX", (alarmCode & 0xFFFF).ToString());
                            }
                            else if (alarmCode >= 0x0B04_0000 && alarmCode < 0x0B04_FFFF)
                            {
                                strAlarmComments = _cdx.Data.lsInitCode[0x0B04_0000].Replace("XXX", (alarmCode & 0xFFFF).ToString());
                            }

                            InfoDetails.Content = strAlarmComments;
                        }

                        this.abc.Visibility = Visibility.Hidden;
                    }
                    //故障时显示(CDRD系列当前轴不为1轴时，不显示)
                    else
                    {
                        if ((_cdx.dbName.Contains("RD") || _cdx.dbName.Contains("CCR")))
                        {
                            // For dbName containing "RD" or "CCR", when Mon[12] is nonzero and
                            // this device's Axis differs from Mon[105], the board is hidden and
                            // the method returns, skipping fault display and animation.
                            if (_cdx.Data.Mon[12].Value != 0 && _cdx.Axis != _cdx.Data.Mon[105].Value)
                            {
                                this.DisplayBoard.Visibility = Visibility.Hidden;
                                return;
                            }
                        }
                        //设备故障
                        MonitorData faultcodeData = _cdx.Data.Mon[_cdx.Data.dicSpecificMonitorAddr["ErrorCode"]];
                        if (faultcodeData.ValueBase != 0)
                        {
                            string strErrorCat = string.Empty;
                            uint tmp = (uint)faultcodeData.ValueBase;
                            if (_cdx.Data.dicErrorCode.ContainsKey(tmp))
                            {
                                strErrorCat = _cdx.Data.dicErrorCode[tmp].Name;
                            }
                            else
                            {
                                strErrorCat = "";
                            }

                            // Rebuilds the list every refresh; the first row is the header with
                            // the current fault code and its category name, empty when the code is
                            // not in dicErrorCode.
                            this.listFault.Clear();
                            this.listFault.Add(new FaultCurr()
                            {
                                Align = HorizontalAlignment.Center,
                                fontSize = 18,
                                N2Vis = Visibility.Visible,
                                Name1 = Properties.Resources.故障 + "-[" + faultcodeData.ValueText + "]",
                                Name2 = strErrorCat,
                            });

                            List<ushort> listBit = new List<ushort>();
                            // Collects the nonzero fault numbers only to count them; extra rows
                            // are added only when more than one fault is active.
                            foreach (var item in _cdx.Data.AF.curFault.NO.Where(x => x != 0))
                            {
                                listBit.Add(item);
                            }

                            if (listBit.Count() > 1)
                            {
                                // Walks the first 16 slots of curFault.NO, so that array needs at
                                // least 16 entries; the error table is read from mw.CDX rather
                                // than _cdx.
                                for (int i = 0; i < 16; i++)
                                {
                                    if (_cdx.Data.AF.curFault.NO[i] != 0)
                                    {
                                        if(faultcodeData.ValueBase == mw.CDX.Data.Error[_cdx.Data.AF.curFault.NO[i]].Index)
                                        {                                            
                                            // Skips the fault whose index equals the current fault
                                            // code, since the header row already shows it.
                                            continue;
                                        }
                                        this.listFault.Add(new FaultCurr()
                                        {
                                            Align = HorizontalAlignment.Left,
                                            fontSize = 14,
                                            N2Vis = Visibility.Collapsed,
                                            Name1="[" + string.Format("0x{0}", mw.CDX.Data.Error[_cdx.Data.AF.curFault.NO[i]].Index.ToString("X")) + "]-" + mw.CDX.Data.Error[_cdx.Data.AF.curFault.NO[i]].Name[0],
                                        });
                                    }
                                }
                            }
                            //显示
                            this.abc.Visibility = Visibility.Visible;
                            // A fault shows the list and hides the board, so an earlier init or
                            // alarm banner is cleared.
                            this.DisplayBoard.Visibility = Visibility.Hidden;
                        }
                        //设备告警
                        else if (_cdx.Data.CiA402Sta.Alarm == DevCiA402Sta.ALARM.发生警告)
                        {
                            MonitorData mdAlarmCode = _cdx.Data.Mon[_cdx.Data.dicSpecificMonitorAddr["AlarmCode"]];
                            // With the warning flag set but a zero alarm code, nothing is changed
                            // and the board keeps its previous state.
                            if (mdAlarmCode.Value != 0)
                            {
                                this.DisplayBoard.Background = new SolidColorBrush(Color.FromRgb(0xea, 0xa3, 0x53));
                                this.DisplayInfo.Content = Properties.Resources.发生告警 + "-[" + mdAlarmCode.ValueText + "]";
                                //增加消息目录索引的有效性判断
                                uint alarmCode = (uint)mdAlarmCode.ValueBase;
                                if (_cdx.Data.dicAlarmCode.ContainsKey(alarmCode))
                                {
                                    // A known code shows its dictionary text; an unknown one
                                    // clears the details instead of keeping stale text.
                                    InfoDetails.Content = _cdx.Data.dicAlarmCode[alarmCode];
                                }
                                else
                                {
                                    InfoDetails.Content = "";
                                }
                                this.DisplayBoard.Visibility = Visibility.Visible;
                                this.abc.Visibility = Visibility.Hidden;
                            }
                        }
                        //正常
                        else
                        {
                            // No init state, fault or warning: both the board and the fault list
                            // are hidden.
                            this.DisplayBoard.Visibility = Visibility.Hidden;
                            this.abc.Visibility = Visibility.Hidden;
                        }
                    }
                }


                //动画
                if (++refreshCount > 5)
                {
                    // Example: calls one to five raise the counter to 1 through 5 and return; the
                    // sixth raises it to 6, resets it to 0 and flips the colour.
                    refreshCount = 0;
                }
                else
                {
                    return;
                }
                if (flicker == true)
                {
                    // Alternates the status ellipse between blue and red, then inverts the shared
                    // flag for the next flip.
                    this.ellComSta.Fill = Brushes.Blue;
                }
                else
                {
                    this.ellComSta.Fill = Brushes.Red;
                }
                flicker = !flicker;

            }
            catch (Exception ee)
            {
                // Any exception, such as an out-of-range list index or a missing dictionary key,
                // ends this refresh; only the stack trace goes to debug output, and elements
                // already set keep their new values.
                Debug.WriteLine("DevStatus: " + ee.StackTrace);
            }
        }
    }
}
