/*
 * Runs a WPF window that sends encoder operations to one device axis through the DorveDor object
 * passed in. The constructor captures the axis and port and sets the title. Window_Loaded binds
 * the display panels to monitor and parameter entries and calls RefreshData when the device is
 * online. RefreshData decides which of the two encoders can be selected, parses the device type
 * string into subType through ConverToArray, and resolves the encoder codes through CheckByteDesc.
 * It then enables the operation options from the first matching encoder-control table row, or uses
 * defaults when no row matches. BtnOK_Click turns the chosen options into one encoder command and
 * awaits its result.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties.Res;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace DriveMaster
{
    /// <summary>
    /// WinEncoder.xaml 的交互逻辑
    /// </summary>    
    public partial class WinEncoder : Window
    {
        /// <summary>
        /// Device connection and data model supplied by the caller; every device read and command
        /// in this window goes through it.
        /// </summary>
        private readonly DorveDor _cdx;
        /// <summary>
        /// The axis and port numbers are copied from _cdx once in the constructor and do not follow
        /// later changes to it.
        /// </summary>
        public readonly int _axisNum = 0;       
        /// <summary>
        /// Eight slots filled by ConverToArray from the '-'-separated device type string;
        /// RefreshData reads slots 0, 3 and 4. A slot whose segment fails a length check keeps its
        /// earlier value.
        /// </summary>
        private string[] subType = new string[8];
        public readonly int _PortNum = 0;       

        /// <summary>
        /// Each fault is a single bit, so a combined code is the OR of its faults, e.g. 0x01 | 0x20
        /// = 0x21.
        /// </summary>
        public enum ENCODERERR
        {
            无故障 = 0,
            编码器位置数据错误 = 0x01,
            编码器温度过高 = 0x02,
            编码器温度过低 = 0x04,
            编码器校正数据无效 = 0x08,
            编码器电源掉电 = 0x10,
            编码器电池欠电压 = 0x20,
            编码器需要重新初始化配置 = 0x40,
        }

        public WinEncoder(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = mainWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            
            // Online, the title shows the remark info and a one-based axis number (Axis 0 appears
            // as 1); offline, a question-mark placeholder replaces the number.
            if (_cdx.isDriveProOnLine)
                this.Title = Properties.Resources.编码器控制 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "][" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            else
                this.Title = Properties.Resources.编码器控制 + "[" + Properties.Res.Helper.轴号 + "???]";
            
            lbSecondEncoderErrCode.Content = Properties.Res.Helper.第二编码器故障代码;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Encoder 1 panels bind to monitor entries 133 and 134.
                spSingle1.DataContext = _cdx.Data.Mon[133];
                spMulti1.DataContext = _cdx.Data.Mon[134];

                // The second-encoder panels bind to entries 140 and 141 only when the current
                // device is not CDRA; for CDRA they are hidden and get no DataContext.
                if ( _cdx.isCurDeviceCDRA == false)
                {
                    spSingle2.Visibility = Visibility.Visible;
                    spMulti2.Visibility = Visibility.Visible;
                    spSingle2.DataContext = _cdx.Data.Mon[140];
                    spMulti2.DataContext = _cdx.Data.Mon[141];
                }
                else
                {
                    spSingle2.Visibility = Visibility.Collapsed;
                    spMulti2.Visibility = Visibility.Collapsed;
                }

                // The encoder 1 selector is bound to parameter entry 17, the same entry
                // RefreshData checks for encoder presence.
                radEncoder1.DataContext = _cdx.Data.Svr[17];
                
                // Offline, RefreshData is skipped, so the selectors and operation options keep
                // their XAML state.
                if (_cdx.isDriveProOnLine)
                    RefreshData();
            }
            catch (Exception ex)
            {
                // Any failure while binding is reported with its stack trace, and the owner is
                // still activated afterwards.
                MessageBox.Show(Properties.Resources.加载数据失败 + ex?.StackTrace);
            }
            Owner.Activate();
        }

        /// <summary>
        /// Sets which encoder and which operations are selectable. Encoder presence comes from byte
        /// 0 of parameters 17 and 18. The allowed operations come from the first EnoderCtl row
        /// whose series and encoder types match subType and whose index codes match s1 and s2.
        /// </summary>
        public void RefreshData()
        {
            // Set by the first matching table row; the loop returns as soon as it becomes true.
            bool isNameIn = false;
            string s1, s2;

            // Encoder 1 is treated as absent only when byte 0 of parameter 17 is zero and the
            // database name contains none of the listed series names; for those series it stays
            // selectable even at zero.
            if(_cdx.Data.Svr[17].ByteSet[0] == 0 && !_cdx.dbName.Contains("CDS7L_E") && !_cdx.dbName.Contains("CDRA") && !_cdx.dbName.Contains("CDRD") && !_cdx.dbName.Contains("CDLD") && !_cdx.dbName.Contains("CCR") && !_cdx.dbName.Contains("CDM"))
            {
                radEncoder1.IsChecked = false;
                radEncoder1.IsEnabled = false;

                spSingle1.Visibility = Visibility.Collapsed;
                spMulti1.Visibility = Visibility.Collapsed;
                spErrCode1.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Turns a null (indeterminate) check state into false and keeps a true one.
                radEncoder1.IsChecked = radEncoder1.IsChecked == true;
                radEncoder1.IsEnabled = true;
            }

            // Encoder 2 presence depends only on byte 0 of parameter 18, with no series exception.
            if (_cdx.Data.Svr[18].ByteSet[0] == 0)
            {
                radEncoder2.IsChecked = false;
                radEncoder2.IsEnabled = false;

                spSingle2.Visibility = Visibility.Collapsed;
                spMulti2.Visibility = Visibility.Collapsed;
                spErrCode2.Visibility = Visibility.Collapsed;
            }
            else
            {
                radEncoder2.IsChecked = radEncoder2.IsChecked == true;

                // When encoder 1 is not selected, encoder 2 becomes the selected and enabled
                // choice.
                if (radEncoder1.IsChecked == false)
                {
                    radEncoder2.IsChecked = true;
                    radEncoder2.IsEnabled = true;
                }
            }
            // s1 and s2 are the hex code strings whose value equals byte 1 of parameters 17 and
            // 18, or empty when no description line matches; they are compared literally with the
            // table's index strings.
            s1 = CheckByteDesc(_cdx.Data.Svr[17].ByteDescription[1], _cdx.Data.Svr[17].Attribute.MaskType, _cdx.Data.Svr[17].ByteSet[1]);
            s2 = CheckByteDesc(_cdx.Data.Svr[18].ByteDescription[1], _cdx.Data.Svr[18].Attribute.MaskType, _cdx.Data.Svr[18].ByteSet[1]);

            //根据电机系列取出3节或者4节
            ConverToArray(_cdx.Data.Info.Connection.DeviceType, ref subType);

            // Rows are tried in table order, and the first full match wins.
            foreach (EncoderControl enc in _cdx.Data.EnoderCtl)
            {
                // The row's series must be a substring of slot 0; a null slot 0, meaning the
                // device type was not parsed into it, skips every row.
                if (subType[0]?.Contains(enc.Series) != true)
                    continue;
                //判断编码器类型
                if (!enc.Series.Contains("CDR") && !enc.Series.Contains("CCR"))
                {
                    if (enc.DevEncoder1 != subType[3])
                        continue;
                    if (enc.DevEncoder2 != subType[4])
                        continue;
                }
                else
                {
                    if (enc.DevEncoder1 != subType[4])
                        continue;
                }
                //判断编码器选型
                string[] encoder2Str = enc.IndexEncoder2.Split(':');
                if (encoder2Str.Length > 1)
                {
                    // A "0xFF" index on either side lets the row match on the other encoder's code
                    // alone; otherwise both codes must match.
                    if (enc.IndexEncoder1 == "0xFF" && (encoder2Str[0] == s2 || encoder2Str[1] == s2))
                        isNameIn = true;
                    if ((encoder2Str[0] == "0xFF" || encoder2Str[1] == "0xFF") && enc.IndexEncoder1 == s1)
                        isNameIn = true;
                    if (enc.IndexEncoder1 == s1 && (encoder2Str[0] == s2 || encoder2Str[1] == s2))
                        isNameIn = true;
                }
                else
                {
                    if (enc.IndexEncoder1 == "0xFF" && enc.IndexEncoder2 == s2)
                        isNameIn = true;
                    if (enc.IndexEncoder2 == "0xFF" && enc.IndexEncoder1 == s1)
                        isNameIn = true;
                    if (enc.IndexEncoder1 == s1 && enc.IndexEncoder2 == s2)
                        isNameIn = true;
                }
                if (isNameIn)
                {
                    // Each option is enabled only when its table flag is exactly "Y".
                    radClear.IsEnabled = (enc.IsMultiClear == "Y");
                    radInit.IsEnabled = (enc.IsInitSet == "Y");
                    radErrClr.IsEnabled = (enc.IsErrClear == "Y");
                    radErrRead.IsEnabled = (enc.IsErrRead == "Y");
                    return;
                }
            }
            // With no matching row, clear, init and fault clear are allowed, but fault read is
            // not.
            radClear.IsEnabled = true;
            radInit.IsEnabled = true;
            radErrClr.IsEnabled = true;
            radErrRead.IsEnabled = false;
        }

        /// <summary>
        /// Builds one command from the radio selections. Later checks override earlier ones, so if
        /// several are checked the last one in this order wins; if none is checked the code stays
        /// MULTI_CLEAR.
        /// </summary>
        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            ENCODER_CODE Code = ENCODER_CODE.MULTI_CLEAR;
            ENCODER_ID ID = ENCODER_ID.ENCODER1;
            
            if (radClear.IsChecked == true)
                Code = ENCODER_CODE.MULTI_CLEAR;
            if (radInit.IsChecked == true)
                Code = ENCODER_CODE.INIT_CONFIG;
            if (radErrClr.IsChecked == true)
                Code = ENCODER_CODE.FAULT_CLEAR;
            if (radErrRead.IsChecked == true)
                Code = ENCODER_CODE.FAULT_READ;
            // Single-turn clear needs confirmation; answering No sends nothing.
            if (radSingleClear.IsChecked == true)
            {
                if (MessageBox.Show(Properties.Res.Helper.执行该操作后电机需要重新进行磁极寻相是否继续, Properties.Resources.操作提示, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    Code = ENCODER_CODE.SINGLE_CLEAR;
                else
                    return;
            }

            // Encoder 1 takes precedence; with neither encoder selected, the click does nothing.
            if (radEncoder1.IsChecked == true)
                ID = ENCODER_ID.ENCODER1;

            else if (radEncoder2.IsChecked == true)
                ID = ENCODER_ID.ENCODER2;
            else
                return;

            // Sent with high priority; on failure the status label shows the device's last receive
            // status instead of the success text.
            bool sta = await _cdx.EncoderOperation(Code, ID, "", CommunicationProtocol.CommandPriorityLevel.High);
            labStatus.Content = Properties.Resources.编码器操作 + (sta ? Properties.Resources.成功0 : _cdx.LastRxStatus);
            if (sta == false)
                MessageBox.Show(Properties.Resources.编码器操作命令设置失败, Properties.Resources.操作提示, MessageBoxButton.OK);
            else
            {
                // After a successful fault read, the selected encoder's error value from the data
                // model is shown in its text box.
                if (Code == ENCODER_CODE.FAULT_READ)
                {
                    if (ID == ENCODER_ID.ENCODER1)
                        txtCode1.Text = _cdx.Data.EncErr1.ToString();
                    if (ID == ENCODER_ID.ENCODER2)
                        txtCode2.Text = _cdx.Data.EncErr2.ToString();
                }
                    
                MessageBox.Show(Properties.Res.Helper.编码器操作命令下发成功, Properties.Resources.操作提示, MessageBoxButton.OK);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Splits the device type on '-' and copies whole segments, or parts of them, into fixed
        /// subType slots. The first segment picks the layout, checked in order: CDRA, then CDRD,
        /// then CCR, otherwise a default layout. Segments past the last handled index are ignored.
        /// </summary>
        private void ConverToArray(string sdevType,ref string[] subType)
        {            
            string[] splitStr = sdevType.Split('-');
            // In the CDRA layout, a segment of the wrong length is skipped and its slots keep
            // their previous values. The first two characters of segment 3 go to slot 4, which
            // RefreshData compares for CDR series.
            if (splitStr[0].Contains("CDRA"))
            {
                for (int i = 0; i < splitStr.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (splitStr[i].Length != 4)
                                break;
                            subType[0] = splitStr[0];
                            break;
                        case 1:
                            if (splitStr[i].Length != 4)
                                break;
                            subType[1] = splitStr[i];
                            break;
                        case 2:
                            if (splitStr[i].Length != 3)
                                break;
                            subType[2] = splitStr[i].Substring(0, 1);
                            subType[3] = splitStr[i].Substring(1, 2);
                            break;
                        case 3:
                            if (splitStr[i].Length != 3)
                                break;
                            subType[4] = splitStr[i].Substring(0, 2);
                            subType[5] = splitStr[i].Substring(2, 1);
                            break;
                        case 4:
                            if (splitStr[i].Length != 3)
                                break;
                            subType[6] = splitStr[i];
                            break;
                    }
                }
            }
            else if (splitStr[0].Contains("CDRD"))
            {
                // The CDRD layout has no length checks. Slot 0 takes the first four characters of
                // segment 0, and segment 3 is split into two characters for slot 3 and one for
                // slot 4.
                for (int i = 0; i < splitStr.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            subType[0] = splitStr[0].Substring(0, 4);
                            break;
                        case 1:
                            subType[1] = splitStr[1];
                            break;
                        case 2:
                            subType[2] = splitStr[i];
                            break;
                        case 3:
                            subType[3] = splitStr[i].Substring(0, 2);
                            subType[4] = splitStr[i].Substring(2, 1);
                            break;
                        case 4:
                            subType[5] = splitStr[4];
                            break;
                    }
                }
            }
            else if (splitStr[0].Contains("CCR"))
            {
                // The CCR layout copies segments 1 to 4 unchanged into slots 1 to 4; slot 0 gets
                // the first three characters of segment 0.
                for (int i = 0; i < splitStr.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            subType[0] = splitStr[0].Substring(0, 3);
                            break;
                        case 1:
                            subType[1] = splitStr[i];
                            break;
                        case 2:
                            subType[2] = splitStr[i];
                            break;
                        case 3:
                            subType[3] = splitStr[i];
                            break;
                        case 4:
                            subType[4] = splitStr[i];
                            break;
                    }
                }
            }
            else
            {
                // Default layout: e.g. "AAAAA-BBBC-DDE-FGH" gives slots AAAAA, BBB, C, DD, E, F,
                // G, H. Slots 3 and 4 feed RefreshData's encoder type comparison.
                for (int i = 0; i < splitStr.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (splitStr[i].Length != 5)
                                break;
                            subType[0] = splitStr[0];
                            break;
                        case 1:
                            if (splitStr[i].Length != 4)
                                break;
                            subType[1] = splitStr[i].Substring(0, 3);
                            subType[2] = splitStr[i].Substring(3, 1);
                            break;
                        case 2:
                            if (splitStr[i].Length != 3)
                                break;
                            subType[3] = splitStr[i].Substring(0, 2);
                            subType[4] = splitStr[i].Substring(2, 1);
                            break;
                        case 3:
                            if (splitStr[i].Length != 3)
                                break;
                            subType[5] = splitStr[i].Substring(0, 1);
                            subType[6] = splitStr[i].Substring(1, 1);
                            subType[7] = splitStr[i].Substring(2, 1);
                            break;
                    }
                }
            }
          
        }

        /// <summary>
        /// Finds the description line, in "hex-text" form, whose hex part equals Value and returns
        /// that hex part trimmed, keeping the description's own spelling with or without a 0x
        /// prefix. Example: Value 10 with the line "0x0A-..." returns "0x0A". Returns an empty
        /// string when nothing matches.
        /// </summary>
        private string CheckByteDesc(string data, SVR_MASKTYPE type, int Value)
        {
            int startIndex = 0;
            string[] strSplit = data.Split('\n');
            if (strSplit != null && strSplit.Length > 0)
            {
                //第二个字节第一项为“0”“1”，特殊判断过滤
                if (type == SVR_MASKTYPE.BYTES)
                    startIndex = 1;

                for (int i = startIndex; i < strSplit.Length; i++)
                {
                    if (strSplit[i].Trim().Length > 0)
                    {
                        // Lines that do not split into exactly two parts on '-' are ignored.
                        string[] splitEach = strSplit[i].Trim().Split('-');
                        if (splitEach.Length == 2 && Convert.ToByte(splitEach[0].Trim(), 16) == Value)
                        {
                            return splitEach[0].Trim();
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns focus to the owner window once this window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Owner.Activate();
        }

        /// <summary>
        /// Checking these options has no immediate effect; their selection is read only when OK is
        /// clicked.
        /// </summary>
        private void RadInit_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void RadClear_Checked(object sender, RoutedEventArgs e)
        {
        }
    }

}
