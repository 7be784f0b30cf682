/*
 * Configures, captures and displays fault-trace recordings of one drive axis in a WPF window with
 * an embedded plot viewer. The constructor binds one shared FaultTraceConfig to the layout and to
 * sixteen channel panels, then starts a one-second timer. On load, the channel setup is read back
 * from the drive, blank colors and titles are filled in, and the viewer is embedded and given its
 * CSV path and UI language. The timer enables the read and save buttons once the drive reports
 * stored fault data, and it refreshes PDO channel names from the drive's PDO mapping. Channel and
 * bit edits change the shared configuration and are mirrored to the viewer as comma-separated
 * messages, while the setup button packs channels 2 to 15 into fourteen 16-bit selector words and
 * writes them with the sample time; reading data pulls the fault block, writes a CSV and passes
 * its path to the viewer.
 */
using DriveMaster.Src.FailureTrace;
using DriveMaster.Src.DataTrace;
using static global::DorveDor.Enums;
using static global::DorveDor.Property;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DorveDor.Drawing;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using static CommunicationProtocol;

namespace DriveMaster.Src.FailureTrace
{
    /// <summary>
    /// WinFaultTrace.xaml 的交互逻辑
    /// </summary>
    public partial class WinFaultTrace : Window
    {
        /// <summary>
        /// Plot component hosted in WinHost and driven only through numbered messages: 1 carries a
        /// CSV path after a capture is saved, 2 a channel style string, 3 the text "close process"
        /// when the window closes, and 4 the lower-cased UI culture name.
        /// </summary>
        private readonly DrawingProg _viewer;
        /// <summary>
        /// Single configuration object shared by the XAML bindings, by the drive (handed over as
        /// failtTraceConfig on load and on setup save) and by SaveFailtTraceData. Import copies
        /// values into the existing channel objects and swaps only the Bits and GroupSet lists, so
        /// the panels bound to the channels keep their binding.
        /// </summary>
        private FaultTraceConfig _cfg;
        private DriveMaster.DorveDor _cdx;
        /// <summary>
        /// Stays true until RefreshPdoInfo first finds StaMac equal to 8. While it is true, every
        /// timer tick requests both the RxPDO and the TxPDO mapping.
        /// </summary>
        private bool _notInitPdoInfo = true;
       
        /// <summary>
        /// Display flags read by ChTypeSwitch_Click: the P flag lets a switch to PDO update the
        /// channel title, and the M flag does the same for a switch to monitor. UpdateButtonStatus
        /// can only clear them.
        /// </summary>
        private bool isChSelectModeA_Disp = true;
        private bool isChSelectModeP_Disp = true;
        private bool isChSelectModeM_Disp = true;
        /// <summary>
        /// Value passed as AxisNum. SampleTimeChangedCalc uses it to choose the sample multiplier
        /// for drive databases whose name contains CDRD or CDLD.
        /// </summary>
        private int axisNum = 0;

        /// <summary>
        /// One-second polling timer. InitCfgUI sets its interval and Tick handler and starts it,
        /// and Window_Closing stops it.
        /// </summary>
        private DispatcherTimer _dataState;
        char[] _unitEndSign = new char[3] { ' ', '.', '.' };

        /// <summary>
        /// Everything InitCfgUI needs is created before InitializeComponent. InitCfgUI itself runs
        /// afterwards because it assigns DataContext to the named controls CH0 to CH15, which exist
        /// only once the XAML is loaded.
        /// </summary>
        public WinFaultTrace(Window window, DriveMaster.DorveDor mcdx, int AxisNum)
        {
            //界面进行初始化,创建驱动器实例
            Owner = window;
            _cdx = mcdx;
            axisNum = AxisNum;
            _viewer = new DrawingProg();
            _cfg = new FaultTraceConfig();

            if (_cdx.isDriveProOnLine)
            {
                // Online, the title shows the drive remark and the axis as a one-based number, so
                // Axis 0 appears as 1. Offline, question marks replace the axis number.
                Title = Properties.Res.Helper.故障追踪 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                Title = Properties.Res.Helper.故障追踪 + " [" + Properties.Res.Helper.轴号 + "???]";
            }

            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _dataState = new DispatcherTimer(DispatcherPriority.Normal);
            InitCfgUI();
        }

        /// <summary>
        /// Async void load handler. The finally hides the Loading overlay whether the steps
        /// complete or throw.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Must finish before RefreshCfgUI, which rebuilds each channel's Items from the
                // CHTitle values this read sets.
                await ReadConfig(@"FaultCfg");    //读取故障配置

                RefreshCfgUI();

                // Handed over after RefreshCfgUI, so the drive object sees the generated colors
                // and titles.
                _cdx.failtTraceConfig = _cfg;   //配置传递给驱动器

                _viewer.InitViewer(WinHost, ""); //嵌入示波器界面

                // Fixed capture file under the application's Data folder. BtnReadData_Click
                // overwrites it on each successful read and then sends this path to the viewer.
                _viewer.FileName = System.AppDomain.CurrentDomain.BaseDirectory + @"Data\FaultTraceData.csv";   //参数设置

                //语言设置
                string buf_str = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                // Message 4 carries the culture name in lower case, for example "en-us".
                _viewer.SendMsgToViewer(4, buf_str.ToLower());
            }
            finally
            {
                Loading.Visibility = Visibility.Collapsed;
            }
        }

        //WinHost改变窗口大小
        private void WinHost_Resize(object sender, EventArgs e)
        {
            // Keeps the viewer's drawing area the same size as its WinForms host.
            _viewer.Resize(WinHost.Width, WinHost.Height);
        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops the polling, so no further tick reads drive state or starts PDO reads for a
            // closing window.
            _dataState.Stop();
        }

        /// <summary>
        /// The same recalculation also runs from the SampleTime PropertyChanged hook in InitCfgUI,
        /// so both a selection change and a bound value change end in SampleTimeChangedCalc.
        /// </summary>
        private void CboSampleTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SampleTimeChangedCalc();
        }

        /// <summary>
        /// Builds message 2 as "id,color,show,group", with show written as 1 or 0. A channel whose
        /// No is 1 is sent twice, to viewer ids 0 and 1; any other channel uses its channelID.
        /// Example: No 1, ChColor "#1A2B3C", shown, group 3 sends "0,#1A2B3C,1,3" and then
        /// "1,#1A2B3C,1,3".
        /// </summary>
        private void SendChangeParam(FaultTraceConfig.ChannelParameter chCfg)
        {
            if (chCfg.No == 1)   //按照CH01的属性去改变CH02 和 CH03
            {
                string msg = String.Format(@"0,{0},{1},{2}", chCfg.ChColor, (byte)(chCfg.ChShow ? 1 : 0), chCfg.ChGroup);
                _viewer.SendMsgToViewer(2, msg);
                msg = String.Format(@"1,{0},{1},{2}", chCfg.ChColor, (byte)(chCfg.ChShow ? 1 : 0), chCfg.ChGroup);
                _viewer.SendMsgToViewer(2, msg);
            }
            else
            {
                string msg = String.Format(@"{0},{1},{2},{3}", chCfg.channelID, chCfg.ChColor, (byte)(chCfg.ChShow ? 1 : 0), chCfg.ChGroup);
                _viewer.SendMsgToViewer(2, msg);
            }
        }
        /// <summary>
        /// Uses the same message 2 layout as for channels, keyed by the bit's channelID, so bit
        /// traces get color, visibility and group the same way.
        /// </summary>
        private void SendChangeParam(FaultTraceConfig.BitParameter bitCfg)
        {
            string msg = String.Format(@"{0},{1},{2},{3}", bitCfg.channelID, bitCfg.BitColor, (byte)(bitCfg.BitShow ? 1 : 0), bitCfg.BitGroup);
            _viewer.SendMsgToViewer(2, msg);
        }

        /// <summary>
        /// Wires the shared configuration to the UI. Indexing Channels[0] to Channels[15] requires
        /// the configuration to hold at least sixteen channels. The PropertyChanged hook recomputes
        /// the sample period whenever SampleTime changes, whether the change comes from the combo
        /// box binding, from ReadConfig or from an import.
        /// </summary>
        private void InitCfgUI()
        {

            CfgLayout.DataContext = _cfg;  //有关配置的数据均为_cfg
            _cfg.PropertyChanged += (s, e) => { if (e.PropertyName == "SampleTime") SampleTimeChangedCalc(); };  //采样间隔改变时重算采样周期
            CH0.DataContext = _cfg.Channels[0];
            CH1.DataContext = _cfg.Channels[1];
            CH2.DataContext = _cfg.Channels[2];
            CH3.DataContext = _cfg.Channels[3];
            CH4.DataContext = _cfg.Channels[4];
            CH5.DataContext = _cfg.Channels[5];
            CH6.DataContext = _cfg.Channels[6];
            CH7.DataContext = _cfg.Channels[7];
            CH8.DataContext = _cfg.Channels[8];
            CH9.DataContext = _cfg.Channels[9];
            CH10.DataContext = _cfg.Channels[10];
            CH11.DataContext = _cfg.Channels[11];
            CH12.DataContext = _cfg.Channels[12];
            CH13.DataContext = _cfg.Channels[13];
            CH14.DataContext = _cfg.Channels[14];
            CH15.DataContext = _cfg.Channels[15];

            _dataState.Interval = new TimeSpan(0, 0, 0, 1, 0); //每隔1s读裡一次数据
            _dataState.Tick += ReadBtnSta_Tick;
            // Starting the timer here, on the constructor path, means a tick can fire while
            // Window_Loaded is still awaiting the configuration read from the drive.
            _dataState.Start();
        }

        /// <summary>
        /// Returns a "#RRGGBB" string. Random.Next excludes its upper bound, so each component lies
        /// between 0 and 254, for example "#3C07A1". The 30 ms sleep runs on the calling thread
        /// before each new Random, so filling n blank colors pauses for about 30·n ms.
        /// </summary>
        private string GenerateRandom()
        {
            System.Threading.Thread.Sleep(30);
            Random _round = new Random();
            return String.Format(@"#{0:X2}{1:X2}{2:X2}", (_round.Next(0, 255)), (_round.Next(0, 255)), (_round.Next(0, 255)));
        }

        //向驱动器中写好故障配置参数后，局部刷新故障配置界面，
        private void RefreshCfgUI()
        {
            // Only blank or whitespace-only colors are replaced, so colors already in the
            // configuration are kept.
            foreach (FaultTraceConfig.ChannelParameter ch in _cfg.Channels)
            {
                if (ch.ChColor.Trim().Length == 0) ch.ChColor = GenerateRandom();
            }

            foreach (FaultTraceConfig.BitParameter bt in _cfg.Bits)
            {
                if (bt.BitColor.Trim().Length == 0) bt.BitColor = GenerateRandom();
            }
            // Channels 0 and 1 get fixed resource titles. From channel 2 on, each Items list is
            // reduced to the single current CHTitle, so the combo box shows that text.
            _cfg.Channels[0].CHTitle = Properties.Resources.控制字_状态;
            _cfg.Channels[1].CHTitle = Properties.Resources.内部IO状态;

            // The lifted comparison against a null Count is false, so a null list ends the loop at
            // once.
            for (int i = 2; i < _cfg.Channels?.Count; i++)
            {
                _cfg.Channels[i].Items.Clear();  //将配置界面的Items清零重新选择
                _cfg.Channels[i].Items.Add(_cfg.Channels[i].CHTitle);
            }

            //初始化或加载后，相关标志位页显示出来
            if (GlobalToolKit.SysConfig.SelectedInternalSystemIO != _cfg.SelectBit)
            {
                _cfg.SelectBit = GlobalToolKit.SysConfig.SelectedInternalSystemIO;
                var bitInfo = this._cdx.Data.MonSta.InterIO.IO;
                for (int i = 0; i < 32; ++i)
                {
                    if (DriveMaster.DorveDor.GetBit(_cfg.SelectBit, i) == 1)
                    {
                        if (i < bitInfo.Count)
                        {
                            FaultTraceConfig.BitParameter bit = new FaultTraceConfig.BitParameter() { No = i, BitName = bitInfo[i].Name[0] };
                            _cfg.Bits.Add(bit);
                            BitCfgUIChanged(bit);
                        }

                    }
                }
            }
        }

        //采样时间改变会导致采样间隔的改变
        private void SampleTimeChangedCalc()
        {
            // An empty Mon list returns early. The lookup below additionally needs Mon to hold at
            // least 216 entries.
            if (_cdx.Data.Mon.Count == 0)
            {
                return;
            }                       

            // The base period is the value at Mon index 215, floored at 62.5 (microseconds, going
            // by the label text), and T is the sample interval. Example: SampleTime 4 with a base
            // of 62.5 gives T = 250.
            double period = Math.Max(62.5, _cdx.Data.Mon[215].Value);
            double T = _cfg.SampleTime * period;

            int count = 1;
            // For databases whose name contains CDRD or CDLD, axisNum picks a factor: 2 or 4 gives
            // 2; 3 or 6 gives 3; 5 gives 2 when Axis is above 2 and 3 otherwise; any other value
            // gives 1. The factor is then doubled, so axisNum 3 gives count 6. Other databases
            // keep count 1.
            if (_cdx.dbName.Contains("CDRD") || _cdx.dbName.Contains("CDLD"))
            {

                switch (axisNum)
                {
                    case 2:
                    case 4:
                        count = 2;
                        break;
                    case 3:
                    case 6:
                        count = 3;
                        break;
                    case 5:
                        if (_cdx.Axis > 2) count = 2;
                        else count = 3;
                        break;
                    default:
                        break;
                }  

                count *= 2;
            }
            // With T = 250 and count 6, SimpleT becomes 1.5, which is T·count divided by a
            // thousand.
            _cdx.Data.FailureTrace.SimpleT = (T * count) / 1000.0;   //触发时刻后的总时间

            string unit = "us"; //采样时间单位
            // Scales T for display: a value of at least 1 000 000 becomes seconds, at least 1000
            // becomes milliseconds, and anything smaller stays in microseconds. Example: 250 stays
            // "250us", while 1500 becomes "1.5ms".
            if (T >= 1000.0 * 1000.0)
            {
                T = T / 1000.0 / 1000;
                unit = "s";
            }
            else if (T >= 1000.0)
            {
                T = T / 1000.0;
                unit = "ms";
            }
            else
            {
                unit = "us";
            }
            // Shows at most three decimals, so 1.23456 milliseconds displays as "1.235ms".
            _cfg.SampleTimeCalc = String.Format("{0:0.###}{1}", T, unit);

            //仅为界面显示效果
            if (null != labSampleTime) labSampleTime.Content = String.Format("x {0:0.##}us = {1:0.###}{2}", period * count, T * count, unit);
        }

        /// <summary>
        /// Serializes the configuration with Class_JSON and stores it as a current-user registry
        /// value named keyName under the fault-trace subkey, then sets TraceSelectIndex in that
        /// subkey to 0. A blank key stores nothing.
        /// </summary>
        private void SaveConfig(string keyName)
        {
            if (keyName.Trim().Length == 0) return;
            var jsonStr = Class_JSON.ObjectToJson(this._cfg);
            RegistryKey rsg = Registry.CurrentUser.CreateSubKey(@"Software\SOLNOZO\DrivePro\FaultTrace", true);
            rsg.SetValue(keyName, jsonStr);
            var regPath = Registry.CurrentUser;
            var regTrace = regPath.OpenSubKey(@"Software\SOLNOZO\DrivePro\FaultTrace", true);
            if (regTrace == null) regTrace = regPath.CreateSubKey(@"Software\SOLNOZO\DrivePro\FaultTrace", true);
            if (regTrace != null) regTrace.SetValue(@"TraceSelectIndex", 0);
        }

        /// <summary>
        /// Sends a read request with sixteen zeroed selector words and fourteen addresses, then
        /// replaces the words with the second result element. Word 0 must be 0 for anything to be
        /// applied; word 1 is the sample interval, and words 2 to 15 describe channels 2 to 15.
        /// Channels 0 and 1 are not touched, and the method returns true whatever the drive
        /// answered.
        /// </summary>
        private async Task<bool> ReadConfig(string keyName)
        {
            //初始化通道选择数据。写入驱动器测试 //8串口的方式实验，16FPGA的方式。

            ushort[] IsChnSel = new ushort[16];
            for (int i = 0; i <= 15; i++)
            {
                IsChnSel[i] = 0;
            }

            //CH02-CH15有效
            uint[] ChanAddr = new uint[14];
            //8串口的方式实验
            object[] objResult = await _cdx.FaultTraceConfiguer(CFG_RW.READ, 2, IsChnSel, ChanAddr, "", CommandPriorityLevel.High);
            IsChnSel = objResult[1] as ushort[];

            //读取故障跟踪配置数据            
            if (IsChnSel[0] == 0)
            {
                _cfg.SampleTime = IsChnSel[1];  //故障跟踪采样间隔
                //故障跟踪16通道配置信息
                for (int i = 2; i < 16; i++)
                {
                    // Top two bits 00 mark a monitor channel whose number sits in the low 13 bits,
                    // so 0x0023 gives monitor 35. That number indexes Mon, so it has to be below
                    // Mon.Count.
                    if ((IsChnSel[i] & 0xC000) == 0x0000)
                    {
                        _cfg.Channels[i].MonNumber = (IsChnSel[i] & 0x1FFF);
                        _cfg.Channels[i].MonUnit = _cdx.Data.Mon[_cfg.Channels[i].MonNumber].Unit;
                        _cfg.Channels[i].CHTitle = _cdx.Data.Mon[_cfg.Channels[i].MonNumber].Name[0] + "[" + _cfg.Channels[i].MonUnit + "]";   //名称
                        _cfg.Channels[i].No = i;
                        _cfg.Channels[i].SwitchTitle = "M";
                        _cfg.Channels[i].IsPDO = false;
                    }
                    else if ((IsChnSel[i] & 0xC000) == 0x4000)
                    {
                        string buf_titleDisp = "";
                        if ((IsChnSel[i] & 0x2000) == 0x0000)
                        {
                            _cfg.Channels[i].PDOType = 0;
                            buf_titleDisp = "RxPDO";
                        }
                        else
                        {
                            _cfg.Channels[i].PDOType = 1;
                            buf_titleDisp = "TxPDO";
                        }

                        _cfg.Channels[i].PdoNumber = (ushort)(IsChnSel[i] & 0xFF);
                        _cfg.Channels[i].CHTitle = buf_titleDisp + "[" + _cfg.Channels[i].PdoNumber.ToString() + "]";   //名称
                        _cfg.Channels[i].No = i;
                        _cfg.Channels[i].SwitchTitle = "P";
                        _cfg.Channels[i].IsPDO = true;
                    }
                }
            }            
            return true;
        }

        // 故障监控通道配置信息更新
        public void RefreshChannelUnit(int monNum, bool isLoadInit)
        {
            if (monNum < 0 || monNum >= _cdx.Data.Mon.Count) return;
            _cfg.Channels.ForEach(delegate(FaultTraceConfig.ChannelParameter c)
            {
                if (c.MonNumber == monNum)
                {
                    c.MonUnit = _cdx.Data.Mon[monNum].Unit;
                    c.Items.Clear();  //将配置界面的Items清零重新选择
                    c.Items.Add(_cdx.Data.Mon[monNum].Name[0] + "[" + c.MonUnit + "]");
                    c.CHTitle = _cdx.Data.Mon[monNum].Name[0] + "[" + c.MonUnit + "]";   //名称
                }
            }
             );
        }

        private void SetDefaultConfig() //确定参数的默认值
        {

        }

        /// <summary>
        /// Maps a unit text to a plot group. An existing group with the same text is reused, and if
        /// several match, the last one iterated wins. Otherwise the smallest free key counting up
        /// from 0 is taken and recorded. Example: with {0:"rpm", 1:"A"}, "A" returns 1, while "V"
        /// adds and returns 2.
        /// </summary>
        private byte GenerateGroup(string unit)
        {
            byte group = 0;
            bool isNew = true;
            foreach (KeyValuePair<byte, string> g in _cfg.GroupSet)
            {
                if (g.Value == unit)
                {
                    group = g.Key;
                    isNew = false;
                }
            }
            if (isNew)
            {
                for (group = 0; group != 255; group++)
                {
                    bool canUse = true;
                    foreach (KeyValuePair<byte, string> g in _cfg.GroupSet)
                    {
                        if (g.Key == group)
                        {
                            canUse = false;
                            break;
                        }
                    }
                    if (canUse) break;
                }

                _cfg.GroupSet.Add(group, unit);
            }
            return group;
        }

        //RT刷新了同组单位的参数
        private bool AppendGroup(string groupText, string unit, ref byte newGroup)
        {
            bool ret = true;
            if (groupText.Length == 0)
            {
                System.Windows.MessageBox.Show(Properties.Resources.组号不能为空_请输入合法的组号);
                return ret = false;
            }
            foreach (KeyValuePair<byte, string> g in _cfg.GroupSet)
            {
                if (g.Key.ToString() == groupText)
                {
                    if (g.Value != unit)
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.不是同一个单位_不能分配到一个组);
                        ret = false;
                    }
                }
            }
            newGroup = byte.Parse(groupText);
            if (!_cfg.GroupSet.ContainsKey(newGroup)) _cfg.GroupSet.Add(newGroup, unit);
            return ret;
        }

        /// <summary>
        /// Appends one row to bitCfgUI for a bit: column 0 holds a rounded border colored from
        /// BitColor around the formatted bit number, and column 1 holds the bit name. The grid's
        /// DataContext is the bit and the border inherits it, so the click handler finds the bit
        /// through its sender. The third column is defined but receives no element.
        /// </summary>
        private void BitCfgUIChanged(FaultTraceConfig.BitParameter bitParam)
        {
            Grid grid = new Grid() { DataContext = bitParam };
            bitCfgUI.Children.Add(grid);

            ColumnDefinition col0 = new ColumnDefinition() { Width = GridLength.Auto };
            grid.ColumnDefinitions.Add(col0);
            ColumnDefinition col1 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(col1);
            ColumnDefinition col2 = new ColumnDefinition() { Width = GridLength.Auto };
            grid.ColumnDefinitions.Add(col2);

            Label boxNo = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            var binding1 = new System.Windows.Data.Binding("No");
            binding1.Converter = new BitNoToFormatConverter();
            BindingOperations.SetBinding(boxNo, Label.ContentProperty, binding1);

            Border border = new Border() { CornerRadius = new CornerRadius(3), Margin = new Thickness(0, 2, 0, 2), MinWidth = 25, MinHeight = 25, Child = boxNo };
            border.MouseLeftButtonUp += new MouseButtonEventHandler(BitColorSelect_MouseLeftButtonUp);
            var binding2 = new System.Windows.Data.Binding("BitColor");
            binding2.Converter = new HexColorToColorConverter();
            BindingOperations.SetBinding(border, Border.BackgroundProperty, binding2);
            grid.Children.Add(border);
            grid.Margin = new Thickness(2, 0, 2, 0);
            Grid.SetColumn(border, 0);

            Label name = new Label() { VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            var binding3 = new System.Windows.Data.Binding("BitName");
            BindingOperations.SetBinding(name, Label.ContentProperty, binding3);
            grid.Children.Add(name);
            Grid.SetColumn(name, 1);
        }

        // 颜色的配置
        private void BitColorSelect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The hex string keeps only red, green and blue, and the dialog's alpha is dropped.
            // Example: RGB (26, 43, 60) becomes "#1A2B3C".
            FaultTraceConfig.BitParameter bit = (sender as FrameworkElement).DataContext as FaultTraceConfig.BitParameter;
            System.Windows.Forms.ColorDialog _colorSet = new System.Windows.Forms.ColorDialog();
            if (_colorSet.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color _color = _colorSet.Color;
                bit.BitColor = String.Format(@"#{0:X2}{1:X2}{2:X2}", _color.R, _color.G, _color.B);
                SendChangeParam(bit);
            }
        }
        /// <summary>
        /// Toggles visibility and pushes the new state to the viewer at once, so display changes
        /// need no setup write.
        /// </summary>
        private void BitBtnShow_Click(object sender, RoutedEventArgs e)
        {
            FaultTraceConfig.BitParameter bit = (sender as Button).DataContext as FaultTraceConfig.BitParameter;
            if (bit == null) return;
            bit.BitShow = !bit.BitShow;
            SendChangeParam(bit);
        }

        /// <summary>
        /// Acts only on Enter. Line breaks are stripped, and the text must parse as a byte from 0
        /// to 255; otherwise the empty-or-invalid message is shown and the group stays as it was.
        /// Unlike AppendGroup, no unit check against GroupSet is made.
        /// </summary>
        private void BitTxtGroup_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FaultTraceConfig.BitParameter bit = (sender as FrameworkElement).DataContext as FaultTraceConfig.BitParameter;
                if (bit == null) return;
                string sGroup = (sender as TextBox).Text.Replace("\r", "").Replace("\n", "").Trim();
                if (!byte.TryParse(sGroup, out byte group))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.组号不能为空_请输入合法的组号);
                    return;
                }
                bit.BitGroup = group;
                SendChangeParam(bit);
            }
        }

        // 使用驱动器中延时读取变量的信息
        // （1）控制模式    （2）第 0-7位组故障标志组5.5-5.7   （3）累计开机时间    （4）累计运行时间    （5）故障发生时刻    （6）故障发生日期                     
        private void ShowDelayedData()
        {
            List<double> buf_value = _cdx.Data.FailureTrace.ChannelValue[17];
            List<DelayedData> delayedDatalist = new List<DelayedData>();
            delayedDatalist.Add(new DelayedData() { Number = 0, Describe = Properties.Resources.控制模式0, CurrValue = (int)buf_value[0] });
            delayedDatalist.Add(new DelayedData() { Number = 1, Describe = Properties.Resources.第_0_组故障标志, CurrValue = (int)buf_value[1] });
            delayedDatalist.Add(new DelayedData() { Number = 2, Describe = Properties.Resources.第_1_组故障标志, CurrValue = (int)buf_value[2] });
            delayedDatalist.Add(new DelayedData() { Number = 3, Describe = Properties.Resources.第_2_组故障标志, CurrValue = (int)buf_value[3] });
            delayedDatalist.Add(new DelayedData() { Number = 4, Describe = Properties.Resources.第_3_组故障标志, CurrValue = (int)buf_value[4] });
            delayedDatalist.Add(new DelayedData() { Number = 5, Describe = Properties.Resources.第_4_组故障标志, CurrValue = (int)buf_value[5] });
            delayedDatalist.Add(new DelayedData() { Number = 6, Describe = Properties.Resources.第_5_组故障标志, CurrValue = (int)buf_value[6] });
            delayedDatalist.Add(new DelayedData() { Number = 7, Describe = Properties.Resources.第_6_组故障标志, CurrValue = (int)buf_value[7] });
            delayedDatalist.Add(new DelayedData() { Number = 8, Describe = Properties.Resources.第_7_组故障标志, CurrValue = (int)buf_value[8] });
            delayedDatalist.Add(new DelayedData() { Number = 9, Describe = Properties.Resources.累计开机时间, CurrValue = (int)buf_value[9] });
            delayedDatalist.Add(new DelayedData() { Number = 10, Describe = Properties.Resources.累计运行时间, CurrValue = (int)buf_value[10] });
            delayedDatalist.Add(new DelayedData() { Number = 11, Describe = Properties.Resources.故障发生时刻, CurrValue = (int)buf_value[11] });
            delayedDatalist.Add(new DelayedData() { Number = 12, Describe = Properties.Resources.故障发生日期, CurrValue = (int)buf_value[12] });
            CollectionViewSource cv = (CollectionViewSource)this.FindResource("ItemCollectionViewSource");
            cv.Source = delayedDatalist;
        }

        //窗口运行过程中读取驱动器中存储的故障跟踪电机的运行状态.
        private void ReadBtnSta_Tick(object sender, EventArgs e)
        {
            //故障跟踪数据是否填充完毕。
            btnReadData.IsEnabled = _cdx.Data.MonSta.SysInter.FaultSave == global::DorveDor.Property.Monitor_SysInterSta.FAULTSAVE.故障数据记录存储完毕;
            btnSaveFile.IsEnabled = _cdx.Data.MonSta.SysInter.FaultSave == global::DorveDor.Property.Monitor_SysInterSta.FAULTSAVE.故障数据记录存储完毕;
            //PDO出现变更时，如果是PDO要刷新相关描述。
            if (_cdx.Data.MonSta.SysInter.RxPDO == global::DorveDor.Property.Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
            {
                this.RefreshPdoInfo(0);
            }
            if (_cdx.Data.MonSta.SysInter.TxPDO == global::DorveDor.Property.Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
            {
                this.RefreshPdoInfo(1);
            }
            if(_notInitPdoInfo)
            {
                this.RefreshPdoInfo(0);
                this.RefreshPdoInfo(1);
            }
        }

        /// <summary>
        /// Async void, so callers do not wait, and overlapping ticks can start several reads.
        /// Outside StaMac 8 nothing happens and _notInitPdoInfo stays true, so the next tick
        /// retries. The flag is cleared before the read, so a failed read still ends the startup
        /// retries. Kind 0 reads the RxPDO mapping, and any other value reads the TxPDO mapping.
        /// </summary>
        private async void RefreshPdoInfo(int PdoType)
        {
            if (this._cdx.Data.MonSta.ALStaReg.StaMac == 8) //驱动器处于运行状态时
            {
                this._notInitPdoInfo = false;
                var objData = new uint[18];
                OBJ_READ pdoKind = 0;
                switch (PdoType)
                {
                    case 0:
                        pdoKind = OBJ_READ.RXPDO;
                        break;
                    default:
                        pdoKind = OBJ_READ.TXPDO;
                        break;
                }
                bool ret = await _cdx.PDO_ObjectRead(15, pdoKind, OBJ_TYPE.READ_PDO_INDEX, objData, "", CommandPriorityLevel.Low);
                if (ret)
                {
                    foreach (var Pdo in _cfg.Channels)
                    {
                        Console.WriteLine(Pdo.IsPDO);
                        if (Pdo.IsPDO && Pdo.PDOType == PdoType)
                        {
                            // PdoNumber indexes the 18-entry result, so it must be below 18. A
                            // zero entry leaves the channel unchanged.
                            var PDO_Data = objData[Pdo.PdoNumber];
                            if (PDO_Data != 0)
                            {
                                // The high 16 bits are the object index and bits 8 to 15 are the
                                // subindex; the low byte is not used here. Example: 0x20030210
                                // gives index 0x2003 and subindex 0x02, and the title becomes
                                // "0x2003-" followed by the dictionary name. Entries not found in
                                // the object dictionary leave the channel as it was.
                                var PDO_Index = (ushort)((PDO_Data & 0xFFFF0000) >> 16);
                                var PDO_subIndex = (byte)((PDO_Data & 0x0000FF00) >> 8);
                                var objDict = _cdx.Data.Obj.Find(x => (x.Index == PDO_Index && x.subIndex == PDO_subIndex));
                                if (objDict != null)  //存储OD字典信息（1）
                                {
                                    Pdo.PdoIndex = PDO_Index;
                                    Pdo.PdoName = objDict.Name[0];
                                    Pdo.PdoDataType = objDict.DataType;
                                    Pdo.Items.Clear();
                                    Pdo.Items.Add(String.Format("0x{0:X4}-{1}", Pdo.PdoIndex, Pdo.PdoName));
                                    Pdo.CHTitle = String.Format("0x{0:X4}-{1}", Pdo.PdoIndex, Pdo.PdoName);
                                }
                            }
                        }
                    }
                }
            }
        }

        //选择需要观察的内部位信号
        private void BtnBitSelect_Click(object sender, RoutedEventArgs e)
        {
            // Opens the bit picker seeded with the current mask. On OK, the bits and their rows
            // are rebuilt from scratch, one for each set bit among 0 to 31 that has a matching IO
            // entry. The mask is then stored globally, so RefreshCfgUI in a later window adopts
            // it.
            WinBitSelect winFault = new WinBitSelect(_cdx);
            winFault.CurrSelect = _cfg.SelectBit;
            winFault.ShowDialog();
            if (winFault.DialogResult == true)
            {
                _cfg.SelectBit = winFault.CurrSelect;
                _cfg.Bits.Clear();
                var bitInfo = _cdx.Data.MonSta.InterIO.IO;
                bitCfgUI.Children.Clear();
                for (int i = 0; i < 32; ++i)
                {
                    if (DriveMaster.DorveDor.GetBit(_cfg.SelectBit, i) == 1)
                    {
                        if (i < bitInfo.Count)
                        {
                            FaultTraceConfig.BitParameter bit = new FaultTraceConfig.BitParameter() { No = i, BitName = bitInfo[i].Name[0] };
                            _cfg.Bits.Add(bit);
                            BitCfgUIChanged(bit);
                        }
                    }
                }
                if (GlobalToolKit.SysConfig.SelectedInternalSystemIO != _cfg.SelectBit)
                {
                    GlobalToolKit.SysConfig.SelectedInternalSystemIO = _cfg.SelectBit;
                }
            }            
        }


        /// <summary>
        /// Checks that every channel, including channels 0 and 1, has a non-empty CHTitle and asks
        /// for confirmation. It then packs channels 2 to 15 into fourteen selector words using the
        /// same layout that ReadConfig decodes.
        /// </summary>
        private async void BtnSaveSetup_Click(object sender, RoutedEventArgs e)
        {
            //配置信息传递
            _cdx.failtTraceConfig = _cfg;
            var data = new ushort[14];

            //输入检查
            bool illegal = false;
            _cfg.Channels.ForEach(delegate(FaultTraceConfig.ChannelParameter c)
            {
                if (c.CHTitle.Length <= 0)
                {
                    illegal = true;
                }
            }
            );
            if (illegal)
            {
                System.Windows.MessageBox.Show(Properties.Resources.您输入的配置信息不全_请检查您的输入, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
                return;
            }

            //提示是否下载
            if (System.Windows.MessageBox.Show(Properties.Resources.您确定要设定当前配置参数吗, Properties.Resources.操作提示, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification) != MessageBoxResult.OK)
            {
                return;
            }
            //通道选择：L1/L2写入参数
            int index = 2;
            ushort[] ChanSel = new ushort[14];
            uint[] ChanAddr = new uint[14];
            for (int i = 0; i < 14; i++)
            {
                FaultTraceConfig.ChannelParameter chCfg = _cfg.Channels[index++];
                // A PDO word is PdoNumber with 0x4000 set, plus 0x2000 for TxPDO, so TxPDO 5
                // becomes 0x6005 and RxPDO 5 becomes 0x4005. A monitor word is the raw MonNumber,
                // which reads back as a monitor only while it stays below 0x2000.
                if (chCfg.IsPDO)
                {
                    ushort Sel = chCfg.PdoNumber;
                    Sel |= 0x4000;
                    if (chCfg.PDOType == 1) Sel |= 0x2000;//TxPDO
                    data[i] = Sel;
                    ChanAddr[i] = Sel;
                    ChanSel[i] = Sel;
                }
                else
                {
                    data[i] = (ushort)chCfg.MonNumber;
                    ChanAddr[i] = (uint)chCfg.MonNumber;
                    ChanSel[i] = (ushort)chCfg.MonNumber;
                }
            }
            //配置信息传递
            _cdx.failtTraceConfig = _cfg;
            // SampleTime is cast to 16 bits. The first result element is the success flag that
            // chooses which message is shown.
            var objResult = await _cdx.FaultTraceConfiguer(CFG_RW.WRITE, (ushort)_cfg.SampleTime, ChanSel, ChanAddr, "", CommandPriorityLevel.High);
            var sta = (bool)objResult[0];
            data = objResult[1] as ushort[];
            if (sta)
            {
                System.Windows.MessageBox.Show(Properties.Resources.配置信息写入成功, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            }
            else
            {
                System.Windows.MessageBox.Show(Properties.Resources.配置信息写入失败, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// The overlay appears only when Remaining is positive, and a null drive object skips it.
        /// Nothing is read unless the fault record is fully stored, and a failed block read shows
        /// no message.
        /// </summary>
        private async void BtnReadData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_cdx?.Remaining > 0)
                {
                    Loading.Visibility = Visibility.Visible;
                }

                if (_cdx.Data.MonSta.SysInter.FaultSave == Monitor_SysInterSta.FAULTSAVE.故障数据记录存储完毕)
                {
                    var sta = await _cdx.BlockDataRead(BLOCK_CODE.FAULT, BLOCK_SUBCODE.NONE, "", CommandPriorityLevel.High);  //故障跟踪数据读
                    if (sta)
                    {
                        // Order matters here: the delayed values come from the block just read,
                        // the CSV is written to the fixed path, and only a successful write sends
                        // message 1, so the viewer loads the new file.
                        ShowDelayedData();   //显示故障发生时刻的数据
                        sta = _cdx.SaveFailtTraceData(_cfg, _viewer.FileName);
                        if (sta) _viewer.SendMsgToViewer(1, _viewer.FileName);
                        else System.Windows.MessageBox.Show(Properties.Resources.保存故障跟踪数据失败, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
                    }
                }
            }
            finally
            {
                Loading.Visibility = Visibility.Collapsed;
            }
        }

        // 保存文件
        private void BtnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            string _directory = string.Empty;
            string _fileName = string.Empty;

            var regPath = Microsoft.Win32.Registry.CurrentUser;
            var regPath2 = regPath.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (regPath2 != null) _directory = regPath2.GetValue(@"TraceSave") as string; //存入注册表中的路径-故障跟踪数据文件
            if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Data"))
            {
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Data");
            }
            if (_directory == String.Empty || _directory == null || !System.IO.Directory.Exists(_directory))
            {
                _directory = System.AppDomain.CurrentDomain.BaseDirectory + "Data";
            }

            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = String.Format(@"Files (*.{0})|*.{0}", "csv"),
                FileName = "FaultTraceData_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv",
                Title = Properties.Resources.保存
            };
            dialog.InitialDirectory = _directory;
            if (dialog.ShowDialog() == true)
            {
                _fileName = dialog.FileName;
            }
            else
            {
                return;
            }
            //读取故障跟踪数据
            bool sta = _cdx.SaveFailtTraceData(_cfg, _fileName);
            if (!sta) System.Windows.MessageBox.Show(Properties.Resources.保存故障跟踪数据失败, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.ServiceNotification);
        }

        /// <summary>
        /// Replaces the drop-down with a modal picker: the list is closed at once and, for a bound
        /// channel, a PDO or monitor selection dialog opens depending on IsPDO. A sender without a
        /// channel context gets no dialog.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            var combox = sender as ComboBox;
            combox.IsDropDownOpen = false;
            FaultTraceConfig.ChannelParameter ch = combox.DataContext as FaultTraceConfig.ChannelParameter;
            if (null == ch)
            { //不让其弹出
                return;
            }

            Window winselect;
            if (ch.IsPDO) winselect = new WinPdoObjSelection(this, _cdx);
            else winselect = new WinMonSelector(_cdx);
            if (winselect.ShowDialog() == true)
            {
                // PDO choices get the title "RxPDO[n]" or "TxPDO[n]" and a group keyed by the
                // object index as text. RefreshPdoInfo may later replace the title with the
                // "0x....-name" form.
                if (ch.IsPDO)
                {
                    WinPdoObjSelection winPdoSelect = winselect as WinPdoObjSelection;
                    ch.PdoName = winPdoSelect.SelPdoName.ToString();
                    ch.PdoNumber = winPdoSelect.SelPdoNum;
                    ch.PDOType = winPdoSelect.SelPdoType;
                    ch.PdoIndex = winPdoSelect.SelPdoIndex;
                    ch.PdoDataType = winPdoSelect.SelDataType;
                    string strPdoTypeDisp = "";
                    if (ch.PDOType == 0)
                    {
                        strPdoTypeDisp = "RxPDO";
                    }
                    else
                    {
                        strPdoTypeDisp = "TxPDO";
                    }
                    ch.Items.Clear();  //将配置界面的Items清零重新选择
                    ch.Items.Add(strPdoTypeDisp + "[" + ch.PdoNumber.ToString() + "]");  //根据改变之后的值改变
                    ch.CHTitle = strPdoTypeDisp + "[" + ch.PdoNumber.ToString() + "]";   //名称
                    ch.ChGroup = GenerateGroup(ch.PdoIndex.ToString());
                }
                else
                {
                    // Monitor choices use the monitor name as title and share a group with every
                    // channel of the same unit, so two channels in "A" get one group number.
                    WinMonSelector winFaultTrace = winselect as WinMonSelector;
                    ch.MonName = winFaultTrace.SelMonName.ToString();
                    ch.MonNumber = winFaultTrace.SelMonNum;
                    ch.MonUnit = winFaultTrace.SelUnit;
                    ch.Items.Clear();  //将配置界面的Items清零重新选择
                    ch.Items.Add(ch.MonName);  //根据改变之后的值改变
                    ch.CHTitle = ch.MonName;   //名称
                    ch.ChGroup = GenerateGroup(ch.MonUnit);
                }
            }
        }

        /// <summary>
        /// Follows the same color flow as ChColorSelect_MouseLeftButtonUp: the chosen color is
        /// stored as "#RRGGBB" and sent to the viewer at once.
        /// </summary>
        private void ChColorSelect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FaultTraceConfig.ChannelParameter ch = (sender as FrameworkElement).DataContext as FaultTraceConfig.ChannelParameter;
            if (ch == null) return;
            System.Windows.Forms.ColorDialog _colorSet = new System.Windows.Forms.ColorDialog();
            if (_colorSet.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color _color = _colorSet.Color;
                ch.ChColor = String.Format(@"#{0:X2}{1:X2}{2:X2}", _color.R, _color.G, _color.B);
                SendChangeParam(ch);
            }
        }

        /// <summary>
        /// Toggles visibility and pushes it to the viewer without any write to the drive.
        /// </summary>
        private void ChShow_Click(object sender, RoutedEventArgs e)
        {
            FaultTraceConfig.ChannelParameter ch = (sender as Button).DataContext as FaultTraceConfig.ChannelParameter;
            if (ch == null) return;
            ch.ChShow = !ch.ChShow;
            SendChangeParam(ch);
        }

        /// <summary>
        /// Applies the same rules as BitTxtGroup_KeyUp: it acts only on Enter and needs a byte from
        /// 0 to 255, or it shows a message.
        /// </summary>
        private void ChGroup_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FaultTraceConfig.ChannelParameter ch = (sender as Control).DataContext as FaultTraceConfig.ChannelParameter;
                if (ch == null) return;
                string sGroup = (sender as TextBox).Text.Replace("\r", "").Replace("\n", "").Trim();
                if (!byte.TryParse(sGroup, out byte group))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.组号不能为空_请输入合法的组号);
                    return;
                }
                ch.ChGroup = group;
                SendChangeParam(ch);
            }
        }

        //通道切换
        private void ChTypeSwitch_Click(object sender, RoutedEventArgs e)
        {
            FaultTraceConfig.ChannelParameter ch = (sender as Button).DataContext as FaultTraceConfig.ChannelParameter;
            if (ch == null) return;


            ch.IsPDO = !ch.IsPDO;

            if (ch.IsPDO)
            {
                if (isChSelectModeP_Disp)
                {
                    ch.SwitchTitle = "P";
                    ch.Items.Clear();
                    ch.Items.Add(ch.PdoName);  //根据改变之后的值改变
                    ch.CHTitle = ch.PdoName;
                }
            }
            else
            {
                if (isChSelectModeM_Disp)
                {
                    ch.SwitchTitle = "M";
                    ch.Items.Clear();
                    ch.Items.Add(ch.MonName);  //根据改变之后的值改变
                    ch.CHTitle = ch.MonName;
                }
            }

        }

        #region 通道配置1
        /// <summary>
        /// Handles the left-button-up variant of the channel color click and behaves like
        /// ChColorSelect_MouseDown.
        /// </summary>
        private void ChColorSelect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FaultTraceConfig.ChannelParameter ch = (sender as FrameworkElement).DataContext as FaultTraceConfig.ChannelParameter;
            if (ch == null) return;
            System.Windows.Forms.ColorDialog _colorSet = new System.Windows.Forms.ColorDialog();
            if (_colorSet.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Color _color = _colorSet.Color;
                ch.ChColor = String.Format(@"#{0:X2}{1:X2}{2:X2}", _color.R, _color.G, _color.B);
                SendChangeParam(ch);
            }
        }
        #endregion

        /// <summary>
        /// Reactivates the owner window first so focus returns there, then notifies the viewer
        /// through message 3.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Owner.Activate();
            _viewer.SendMsgToViewer(3, "close process");
        }

        /// <summary>
        /// Only a positive idisp clears a flag, and nothing here sets one back, so a switch mode
        /// stays hidden for the rest of this window's life. Unknown names are ignored.
        /// </summary>
        public void UpdateButtonStatus(string strCHSelectModeName, int idisp)
        {
            switch (strCHSelectModeName)
            {
                case "btnSwitchTitleA":
                    if (idisp > 0) isChSelectModeA_Disp = false;
                    break;
                case "btnSwitchTitleP":
                    if (idisp > 0) isChSelectModeP_Disp = false;
                    break;
                case "btnSwitchTitleM":
                    if (idisp > 0) isChSelectModeM_Disp = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uses the same title check as the setup save. It then suggests a name made of the device
        /// type, "_FaultTraceCONFIG_" and a timestamp, in the last export folder or, failing that,
        /// the user's documents folder. The whole configuration is written as indented JSON, and
        /// the chosen folder is stored back for the next export or import.
        /// </summary>
        private void btnExportConfig_Click(object sender, RoutedEventArgs e)
        {
            //输入检查
            bool illegal = false;
            _cfg.Channels.ForEach(delegate(FaultTraceConfig.ChannelParameter c)
            {
                if (c.CHTitle.Length <= 0)
                {
                    illegal = true;
                }
            }
            );
            if (illegal)
            {
                System.Windows.MessageBox.Show(Properties.Resources.您输入的配置信息不全_请检查您的输入, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.ServiceNotification);
                return;
            }

            String exportFileName = String.Empty;

            var regPath = Microsoft.Win32.Registry.CurrentUser;
            var regPath2 = regPath.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (regPath2 != null) exportFileName = regPath2.GetValue(@"FaultTraceCONFIGSave") as string; //"存入注册表中的路径-故障跟踪配置文件";
            if (!System.IO.Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Data"))
            {
                System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Data");
            }
            if (exportFileName == String.Empty || exportFileName == null || !System.IO.Directory.Exists(exportFileName))
            {
                exportFileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);  //注册表中的路径不存在时，使用"我的文档"文件夹
            }
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();

            saveFileDialog.Title = Properties.Res.Helper.导出故障数据配置文件;
            // The "*.dat*" pattern also matches longer extensions such as ".data".
            saveFileDialog.Filter = "Files (*.dat*)|*.dat*";
            saveFileDialog.DefaultExt = "dat";
            // A null anywhere in the device-type chain contributes an empty prefix, so the name
            // starts with "_FaultTraceCONFIG_".
            saveFileDialog.FileName = string.Format(_cdx?.Data?.Info?.Connection?.FirstDeviceType + "_FaultTraceCONFIG_{0}", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            saveFileDialog.InitialDirectory = exportFileName;
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(this._cfg, Newtonsoft.Json.Formatting.Indented);

                System.IO.File.WriteAllText(saveFileDialog.FileName, jsonStr);   //将"saveFileDialog.FileName"路径字符串中的内容写入到 末文件中 

                regPath = Microsoft.Win32.Registry.CurrentUser;
                regPath2 = regPath.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
                if (regPath2 == null) regPath2 = regPath.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
                if (regPath2 != null) regPath2.SetValue(@"FaultTraceCONFIGSave", Path.GetDirectoryName(saveFileDialog.FileName)); //存储导出配置文件的路径

                System.Windows.MessageBox.Show(Properties.Res.Helper.导出配置文件成功, Properties.Res.Helper.配置导出提示, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Opens a file from the last export folder or the documents folder and reads it as a
        /// FaultTraceConfig. A JSON error, a null result or fewer than sixteen channels shows a
        /// read-failure message and changes nothing.
        /// </summary>
        private void btnImportConfig_Click(object sender, RoutedEventArgs e)
        {
            String exportFileName = String.Empty;

            var regPath = Microsoft.Win32.Registry.CurrentUser;
            var regPath2 = regPath.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (regPath2 != null) exportFileName = regPath2.GetValue(@"FaultTraceCONFIGSave") as string; //"存入注册表中的路径-故障跟踪配置文件";

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Files (*.dat*)|*.dat*";
            openFileDialog.Title = Properties.Res.Helper.选择Trace配置文件;
            openFileDialog.InitialDirectory = string.IsNullOrEmpty(exportFileName) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : exportFileName;

            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                using (var fs = System.IO.File.OpenText(openFileDialog.FileName))
                {
                    using (var reader = new Newtonsoft.Json.JsonTextReader(fs))
                    {
                        var JSON = new Newtonsoft.Json.JsonSerializer();
                        FaultTraceConfig compare = new FaultTraceConfig();
                        try
                        {
                            compare = JSON.Deserialize<FaultTraceConfig>(reader);
                        }
                        catch (Newtonsoft.Json.JsonException)
                        {
                            compare = null;
                        }
                        // With more than sixteen channels, the first sixteen are dropped: 32 keeps
                        // the last 16, but 20 leaves 4 and is rejected below.
                        if (compare?.Channels.Count > 16)
                        {
                            for (int i = 0; i < 16; i++)
                            {
                                compare.Channels.RemoveAt(0);
                            }
                        }
                        if (compare == null || compare.Channels.Count < 16)
                        {
                            System.Windows.MessageBox.Show(Properties.Res.Helper.提示文件读取失败);
                            return;
                        }
                        // Applied only when the current configuration has channels, and then it
                        // needs at least sixteen of them.
                        if (_cfg != null && _cfg.Channels.Count > 0)
                        {
                            cboSampleTime.Text = compare.SampleTime.ToString();   //读取故障跟踪采样间隔

                            // For each channel, the monitor fields or the PDO fields are copied
                            // depending on IsPDO, plus the title, switch text, type, number, color
                            // and the Items list object itself. Group, visibility, names and PDO
                            // index keep their current values.
                            for (var index = 0; index < 16; index++)
                            {
                                if (!compare.Channels[index].IsPDO)
                                {
                                    _cfg.Channels[index].MonNumber = compare.Channels[index].MonNumber;
                                    _cfg.Channels[index].MonUnit = compare.Channels[index].MonUnit;
                                }
                                else
                                {
                                    _cfg.Channels[index].PDOType = compare.Channels[index].PDOType;  //RxPDO与TxPDO,并给下面组合而成CH名称使用
                                    _cfg.Channels[index].PdoNumber = compare.Channels[index].PdoNumber;
                                }

                                //名称
                                _cfg.Channels[index].CHTitle = compare.Channels[index].CHTitle;
                                _cfg.Channels[index].SwitchTitle = compare.Channels[index].SwitchTitle;
                                _cfg.Channels[index].IsPDO = compare.Channels[index].IsPDO;
                                _cfg.Channels[index].No = compare.Channels[index].No;
                                _cfg.Channels[index].ChColor = compare.Channels[index].ChColor;
                                _cfg.Channels[index].Items = compare.Channels[index].Items;
                            }
                            // Bits and GroupSet are replaced by the imported objects. If assigning
                            // SampleTime raises the change watched in InitCfgUI, the recomputed
                            // SampleTimeCalc is then overwritten by the imported text. The import
                            // changes only this window; BtnSaveSetup_Click is what writes it to
                            // the drive.
                            _cfg.Bits = compare.Bits;
                            _cfg.SampleTime = compare.SampleTime;
                            _cfg.SampleTimeCalc = compare.SampleTimeCalc;
                            _cfg.ChannelDataLen = compare.ChannelDataLen;
                            _cfg.SelectBit = compare.SelectBit;
                            _cfg.GroupSet = compare.GroupSet;

                            //内部位信号导入操作
                            bitCfgUI.Children.Clear();
                            foreach (FaultTraceConfig.BitParameter bt in _cfg.Bits)
                            {
                                BitCfgUIChanged(bt);
                            }
                        }
                    }
                }
            }
        }
    }
};
