/*
 * Lets the user edit one servo parameter's current, minimum, maximum or default value, chosen by
 * the string passed to the constructor. The value is shown at once as decimal, hexadecimal and
 * binary text, plus either per-byte combo boxes or 32 bit check boxes, depending on the
 * parameter's mask type. The constructor puts the starting value into value_ServoSetting and calls
 * Init, which builds the bit boxes and runs one SetMode method to fill its tab. Each edit path
 * (typing, closing a byte drop-down or clicking a bit) ends in ShowValue, which rewrites the
 * unfocused text boxes and checks the limits; typed text also passes through UpdateToControls to
 * mirror the value into the combo boxes or check boxes. OutRange colours the text and enables the
 * write buttons, and the button handlers store the decimal text in sValue and value_ServoSetting,
 * set DialogResult and close, leaving the caller to read those public fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using DorveDor;
using static DorveDor.Property;
using static DorveDor.Enums;


namespace DriveMaster
{
    /// <summary>
    /// 伺服参数对话框
    /// </summary>
    public partial class WinServoSetting : Window
    {
        #region 声明变量

        /// <summary>
        /// Parameter being edited. Its Attribute (RW, WrSvrOn, Effect, MaskType, DataType), limit
        /// texts and byte descriptions steer each step, and only its Value is written back here, by
        /// the button handlers.
        /// </summary>
        readonly ServoParameter _servoParam;
        /// <summary>
        /// Drive connection, read for its online state, axis number, remark text and CiA402 monitor
        /// state.
        /// </summary>
        readonly DorveDor _cdx;
        /// <summary>
        /// Holds the 32 check boxes built in Init; the list index is the bit number, so
        /// lsChkBits[5] stands for bit 5 of the value.
        /// </summary>
        readonly List<CheckBox> lsChkBits = new List<CheckBox>();

        /// <summary>
        /// 是否设置值
        /// </summary>
        public bool SetCurrent = false;
        /// <summary>
        /// Value shown when the dialog opens and, after a button click, the parsed decimal text;
        /// callers read it once DialogResult is true. It is converted through long to uint for
        /// display, so -1 becomes 0xFFFFFFFF.
        /// </summary>
        public double value_ServoSetting = 0;
        /// <summary>
        /// Raw decimal text taken from txtDec when a write button is clicked.
        /// </summary>
        public string sValue = string.Empty;
        /// <summary>
        /// Which value is edited: MinimumValueText, MaximumValueText, DefaultValueText, or
        /// ValueText for anything else; OutRange and the button handlers branch on it.
        /// </summary>
        public string sType = string.Empty;

        /// <summary>
        /// 修改值类型
        /// </summary>
        /// <param name="window"></param>
        /// <param name="servoParam"></param>
        /// <param name="str"></param>
        public WinServoSetting(WinServoParamImport2 wspi, Window window, ServoParameter servoParam, string str, DorveDor mcdx)
        {
            // InitializeComponent must run first, since every following step touches the named
            // controls.
            InitializeComponent();
            // wspi takes precedence as owner; when both are null the window has no owner and
            // Window_Closed activates nothing.
            if (wspi != null)
                Owner = wspi;
            else if (window != null)
                Owner = window;

            _cdx = mcdx;
            _servoParam = servoParam;
            sType = str;

            // RO and N parameters lock the whole editor Root and show a warning; Init also makes
            // the text boxes read-only for the same case.
            if (_servoParam.Attribute.RW == "RO" || _servoParam.Attribute.RW == "N")
            {
                Root.IsEnabled = false;
                setWarningInfo.Content = DriveMaster.Properties.Resources.只读属性_不允许修改;
                setWarning.Visibility = Visibility.Visible;
            }
            // SV-OFF parameters are locked while the CiA402 state reports normal operation. This
            // check runs after the read-only one, so its message replaces the first when both
            // apply.
            if (_servoParam.Attribute.WrSvrOn == "SV-OFF" && _cdx.Data.MonSta.CIA402.Sta == Monitor_CiA402Sta.STA.正常运行)
            {
                Root.IsEnabled = false;
                setWarningInfo.Content = DriveMaster.Properties.Resources.伺服使能中_不允许修改;
                setWarning.Visibility = Visibility.Visible;
            }

            // Chooses the title and starting value from str. For the three limit/default cases the
            // tab control is collapsed, hiding the byte and bit views, and OutRange ignores range
            // errors.
            switch (str)
            {
                case "MinimumValueText":
                    // Online, the title carries the drive remark and a 1-based axis number, so
                    // Axis 0 shows as 1; offline the axis shows as ???.
                    if (_cdx.isDriveProOnLine)
                        Title = DriveMaster.Properties.Resources.伺服参数下限值修改 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
                    else
                        Title = DriveMaster.Properties.Resources.伺服参数下限值修改 + " [" + Res.Helper.轴号 + "???]";

                    value_ServoSetting = _servoParam.MinimumValue;
                    tabMode.Visibility = Visibility.Collapsed;
                    break;

                case "MaximumValueText":
                    if (_cdx.isDriveProOnLine)
                        Title = DriveMaster.Properties.Resources.伺服参数上限值修改 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
                    else
                        Title = DriveMaster.Properties.Resources.伺服参数上限值修改 + " [" + Res.Helper.轴号 + "???]";

                    value_ServoSetting = _servoParam.MaximumValue;
                    tabMode.Visibility = Visibility.Collapsed;
                    break;

                case "DefaultValueText":
                    if (_cdx.isDriveProOnLine)
                        Title = Src.ServoParm.Res.Helper.ModifyDefaultValue + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
                    else
                        Title = Src.ServoParm.Res.Helper.ModifyDefaultValue + " [" + Res.Helper.轴号 + "???]";

                    value_ServoSetting = _servoParam.DefaultValue;
                    tabMode.Visibility = Visibility.Collapsed;
                    break;

                // Any other str is normalised to ValueText, so later comparisons in OutRange and
                // the button handlers see one spelling.
                default:
                    sType = "ValueText";
                    if (_cdx.isDriveProOnLine)
                        Title = DriveMaster.Properties.Resources.伺服参数当前值修改 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
                    else
                        Title = DriveMaster.Properties.Resources.伺服参数当前值修改 + " [" + Res.Helper.轴号 + "???]";

                    value_ServoSetting = _servoParam.Value;
                    break;
            }

            // Init runs after value_ServoSetting is set because the SetMode methods read it to
            // fill the controls.
            Init();
            // Online, the dialog offers the two write buttons, which set SetCurrent differently;
            // offline, a single Modify button returns the value instead.
            if (_cdx.isDriveProOnLine)
            {
                btnSetSave.Visibility = Visibility.Visible;
                btnSetTemp.Visibility = Visibility.Visible;
                btnModify.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnSetSave.Visibility = Visibility.Hidden;  //必须要有这个，才能占位
                btnSetTemp.Visibility = Visibility.Hidden;
                btnModify.Content = DriveMaster.Properties.Resources.修改;
                btnModify.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Fills the header, range, specification and remark, builds the 32 bit check boxes, then
        /// selects the tab and view matching the mask type. OTHERS leaves the tab selection as it
        /// is and fills no view.
        /// </summary>
        private void Init()
        {
            // 标题
            labDesc.Content = string.Format("{0}. [0x{1}] {2}",
                _servoParam.Address, _servoParam.Index.ToString("X4"), _servoParam.Name[0]);

            // The range is shown from the stored text forms of the limits, which may be decimal or
            // 0x-prefixed hex.
            labRange.Content = string.Format("[{0} ~ {1}] {2}",
                                             _servoParam.MinimumValueText,
                                             _servoParam.MaximumValueText,
                                             _servoParam.UnitText);

            // 规格
            if (_servoParam.Specification != null)
            {
                txbSpec.Text = _servoParam.Specification;
                stpSpec.Visibility = Visibility.Visible;
            }
            else
            {
                stpSpec.Visibility = Visibility.Collapsed;
            }

            // 备注
            if (_servoParam.Remark != null)
            {
                txbRemark.Text = _servoParam.Remark;
                stpRemark.Visibility = Visibility.Visible;
            }
            else
            {
                stpRemark.Visibility = Visibility.Collapsed;
            }

            // RO、N：只读属性
            if (_servoParam.Attribute.RW == "N" || _servoParam.Attribute.RW == "RO")
            {
                // Read-only parameters also get read-only text boxes, so typing cannot reach the
                // TextChanged handlers.
                txtDec.IsReadOnly = true;
                txtHex.IsReadOnly = true;
                txtBin.IsReadOnly = true;
                btnSetSave.Visibility = Visibility.Hidden;  //必须要有这个，才能占位
                btnSetTemp.Visibility = Visibility.Hidden;
            }

            // When Effect is N, only the temporary write button is hidden.
            if (_servoParam.Attribute.Effect == "N")
            {
                btnSetTemp.Visibility = Visibility.Hidden;  //必须要有这个，才能占位
            }

            // Builds all 32 check boxes whatever the mask type, eight per byte panel: bits 0–7 go
            // in spByte0 and bits 24–31 in spByte3. Each label reads "BitN." in grey until
            // SetModeBits replaces it with a description.
            for (int i = 0; i < 32; ++i)
            {
                CheckBox chkBit = new CheckBox()
                {
                    Content = new TextBlock()
                    {
                        Text = String.Format("Bit{0}.", i),
                        Foreground = Brushes.Gray,
                        TextWrapping = TextWrapping.Wrap,
                    },
                    Margin = new Thickness(2),
                };
                // Every box shares CheckBits_Click, which rebuilds the whole value from all 32
                // states.
                chkBit.Click += CheckBits_Click;
                lsChkBits.Add(chkBit);

                if (i >= 0 && i < 8) spByte0.Children.Add(chkBit);
                if (i >= 8 && i < 16) spByte1.Children.Add(chkBit);
                if (i >= 16 && i < 24) spByte2.Children.Add(chkBit);
                if (i >= 24 && i < 32) spByte3.Children.Add(chkBit);
            }


            // Tab indexes 0, 1 and 2 are the value, byte and bit views; each SetMode call also
            // focuses its own text box.
            switch (_servoParam.Attribute.MaskType)
            {
                case SVR_MASKTYPE.BYTES:
                    SetModeBytes();
                    tabMode.SelectedIndex = 1;
                    break;

                case SVR_MASKTYPE.BITS:
                    SetModeBits();
                    tabMode.SelectedIndex = 2;
                    break;

                case SVR_MASKTYPE.OTHERS:
                    break;

                case SVR_MASKTYPE.VALUE:
                    SetModeValue();
                    tabMode.SelectedIndex = 0;
                    break;
            }
        }

        /// <summary>
        /// 数据格式： 数据类型
        /// </summary>
        private void SetModeValue()
        {
            // The double is cast to long first and then to uint, keeping the low 32 bits;
            // ShowValue then reinterprets them by DataType.
            ShowValue((uint)(long)value_ServoSetting);

            txtDec.Focus();
            txtDec.SelectAll();
        }

        /// <summary>
        /// 数据格式： 字节
        /// </summary>
        private void SetModeBytes()
        {
            #region
            // Byte j of the value maps to labByte j and cboByte j, with Byte0 as the lowest 8
            // bits.
            Label[] labBytes = new Label[4] { labByte0, labByte1, labByte2, labByte3 };
            ComboBox[] cboBytes = new ComboBox[4] { cboByte0, cboByte1, cboByte2, cboByte3 };
            for (int j = 0; j < cboBytes.Length; j++)
            {
                var desc = string.Format("Byte{0}", j);
                labBytes[j].Content = desc;
                // ConvByteDesc sets desc to the first description line and returns the remaining
                // lines as choices. It returns null when there is only a heading, which disables
                // the combo box below.
                cboBytes[j].ItemsSource = ConvByteDesc(_servoParam.ByteDescription[j], _servoParam.Attribute.MaskType, ref desc);

                // 赋值
                if (cboBytes[j].ItemsSource != null)
                {
                    labBytes[j].Content = desc;

                    for (int i = 0; i < cboBytes[j].Items.Count; i++)
                    {
                        // Each choice text must carry the byte in hex at characters 2–3, so
                        // "0x1A-..." yields 0x1A; a text shorter than four characters makes
                        // Substring throw.
                        var sSelectByte = cboBytes[j].Items[i].ToString().Trim();
                        sSelectByte = sSelectByte.Substring(2, 2);
                        byte by = Convert.ToByte(sSelectByte, 16);

                        // Extracts byte j: the shift binds tighter than the mask, so 0x3412 with j
                        // = 1 gives 0x34. When no choice matches, the combo box is left without a
                        // selection.
                        byte sorcByte = (byte)((long)value_ServoSetting >> j * 8 & 0xFF);
                        if (sorcByte == by)
                        {
                            cboBytes[j].SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    cboBytes[j].IsEnabled = false;
                }
            }

            // ShowValue also checks the limits and sets the button state for the starting value.
            ShowValue((uint)(long)value_ServoSetting);

            txtHex.Focus();
            txtHex.SelectAll();
            #endregion
        }

        /// <summary>
        /// Only the check boxes named in a description are relabelled and set from the value here;
        /// the rest keep their grey BitN text.
        /// </summary>
        private void SetModeBits()
        {
            #region
            string desc = string.Empty;
            for (int j = 0; j < 4; j++)
            {
                // desc receives each byte's first line but is not used here. Because the mask type
                // is BITS, ConvByteDesc keeps that first line as an entry too, so every non-blank
                // line is read as a bit description.
                var lsBitsDesc = ConvByteDesc(_servoParam.ByteDescription[j], _servoParam.Attribute.MaskType, ref desc);

                if (lsBitsDesc == null || lsBitsDesc.Count == 0) continue;

                for (int i = 0; i < lsBitsDesc.Count; i++)
                {
                    // The bit number comes from the description text, not its position, so "Bit12:
                    // ..." listed under Byte0 still lands on check box 12.
                    var t = GetBitNumber(lsBitsDesc[i]);

                    var tb = lsChkBits[t].Content as TextBlock;
                    tb.Text = lsBitsDesc[i];

                    // Blue marks a set bit and black a clear one, the same colours CheckBits_Click
                    // and UpdateToControls use.
                    lsChkBits[t].IsChecked = (DorveDor.GetBit((ulong)value_ServoSetting, t) == 1);

                    if (lsChkBits[t].IsChecked == true)
                    {
                        tb.Foreground = Brushes.Blue;
                    }
                    else
                    {
                        tb.Foreground = Brushes.Black;
                    }


                }
            }

            ShowValue((uint)(long)value_ServoSetting);

            txtBin.Focus();
            txtBin.SelectAll();
            #endregion
        }

        private List<string> ConvByteDesc(string data, SVR_MASKTYPE type, ref string desc)
        {
            List<string> sBytes = null;
            int index = 0;

            var item = data.Split('\n');

            if (item != null && item.Length > 0)
            {
                desc = item[0];

                if (type == SVR_MASKTYPE.BYTES)
                    index = 1;

                for (int i = index; i < item.Length; i++)
                {
                    // The list is created only on the first pass, so it stays null when there are
                    // no lines at or past index.
                    if (i == index) sBytes = new List<string>();
                    if (item[i].Trim().Length > 0)
                    {
                        sBytes.Add(item[i].Trim());
                    }
                }
            }

            return sBytes;
        }

        /// <summary>
        /// Reads a bit number from the text before the first ASCII or full-width colon, after
        /// dropping its first three characters: "Bit7: Ready" gives 7. Text with no colon returns
        /// 0, and a non-numeric remainder throws from Convert.ToInt32.
        /// </summary>
        private int GetBitNumber(string sDesc)
        {
            var Split = sDesc.Split(new char[] { ':', '：' });
            if (Split.Length > 1)
            {
                return Convert.ToInt32(Split[0].Remove(0, 3));
            }
            else return 0;

        }


        /// <summary>
        /// Rebuilds the value from all 32 boxes rather than toggling one bit, recolouring each
        /// label; with boxes 0 and 3 ticked the value is 0b1001 = 9.
        /// </summary>
        private void CheckBits_Click(object sender, RoutedEventArgs e)
        {
            ulong value = 0;

            for (int i = 0; i < lsChkBits.Count; i++)
            {
                var tb = lsChkBits[i].Content as TextBlock;

                if (lsChkBits[i].IsChecked == true)
                {
                    tb.Foreground = Brushes.Blue;
                    value = DorveDor.SetBit(value, i);
                }
                else
                {
                    tb.Foreground = Brushes.Black;
                    value = DorveDor.ResetBit(value, i);
                }
            }

            // After a click none of the text boxes has focus, so ShowValue rewrites all three.
            ShowValue((uint)value);
        }


        /// <summary>
        /// Shows the low bits of value as the parameter's data type in decimal, hex and binary, and
        /// flags the value when it is outside the limits. A box with focus is skipped so the user's
        /// typing is not replaced mid-edit. For INT16, 0x0000FFFF becomes -1, shown as -1, FFFF and
        /// "1111 1111 1111 1111 "; bits above 16 are dropped. Other data types change no text and
        /// clear the out-of-range state.
        /// </summary>
        private void ShowValue(uint value)
        {
            bool outRange = false;

            switch (_servoParam.Attribute.DataType)
            {
                case SVR_DATATYPE.INT16:
                    {
                        var v = (Int16)value;

                        if (!txtDec.IsFocused) { txtDec.Text = v.ToString(); }
                        if (!txtHex.IsFocused) { txtHex.Text = v.ToString("X4"); }
                        // The regex appends a space after every group of four digits, including
                        // the last group.
                        if (!txtBin.IsFocused) { txtBin.Text = Regex.Replace(Convert.ToString(v, 2).PadLeft(16, '0'), ".{4}", "$0 "); }

                        // With VALUE masks the limit texts are read as decimal; with BYTES or BITS
                        // they are read as hex, where Convert also accepts a leading 0x.
                        switch (_servoParam.Attribute.MaskType)
                        {
                            case SVR_MASKTYPE.VALUE:
                                if (Convert.ToInt16(_servoParam.MinimumValueText) > v ||
                                   Convert.ToInt16(_servoParam.MaximumValueText) < v) outRange = true;
                                break;

                            case SVR_MASKTYPE.BYTES:
                            case SVR_MASKTYPE.BITS:
                                if (Convert.ToInt16(_servoParam.MinimumValueText, 16) > v ||
                                   Convert.ToInt16(_servoParam.MaximumValueText, 16) < v) outRange = true;
                                break;
                        }
                    }
                    break;

                case SVR_DATATYPE.UINT16:
                    {
                        var v = (UInt16)value;

                        if (!txtDec.IsFocused) { txtDec.Text = v.ToString(); }
                        if (!txtHex.IsFocused) { txtHex.Text = v.ToString("X4"); }
                        if (!txtBin.IsFocused) { txtBin.Text = Regex.Replace(Convert.ToString(v, 2).PadLeft(16, '0'), ".{4}", "$0 "); }

                        switch (_servoParam.Attribute.MaskType)
                        {
                            case SVR_MASKTYPE.VALUE:
                                if (Convert.ToUInt16(_servoParam.MinimumValueText) > v ||
                                    Convert.ToUInt16(_servoParam.MaximumValueText) < v) outRange = true;
                                break;

                            case SVR_MASKTYPE.BYTES:
                            case SVR_MASKTYPE.BITS:
                                if (Convert.ToUInt16(_servoParam.MinimumValueText, 16) > v ||
                                    Convert.ToUInt16(_servoParam.MaximumValueText, 16) < v) outRange = true;
                                break;
                        }
                    }
                    break;

                case SVR_DATATYPE.INT32:
                    {
                        // Int32 limits are parsed as Int64, so limit text beyond the Int32 range
                        // still compares without overflow.
                        var v = (Int32)value;

                        if (!txtDec.IsFocused) { txtDec.Text = v.ToString(); }
                        if (!txtHex.IsFocused) { txtHex.Text = v.ToString("X8"); }
                        if (!txtBin.IsFocused) { txtBin.Text = Regex.Replace(Convert.ToString(v, 2).PadLeft(32, '0'), ".{4}", "$0 "); }

                        switch (_servoParam.Attribute.MaskType)
                        {
                            case SVR_MASKTYPE.VALUE:
                                if (Convert.ToInt64(_servoParam.MinimumValueText) > v ||
                                    Convert.ToInt64(_servoParam.MaximumValueText) < v) outRange = true;
                                break;

                            case SVR_MASKTYPE.BYTES:
                            case SVR_MASKTYPE.BITS:
                                if (Convert.ToInt64(_servoParam.MinimumValueText, 16) > v ||
                                    Convert.ToInt64(_servoParam.MaximumValueText, 16) < v) outRange = true;
                                break;
                        }
                    }
                    break;

                case SVR_DATATYPE.UINT32:
                    {
                        // UINT32 keeps the value unsigned, so 0xFFFFFFFF shows as 4294967295.
                        var v = value;

                        if (!txtDec.IsFocused) { txtDec.Text = v.ToString(); }
                        if (!txtHex.IsFocused) { txtHex.Text = v.ToString("X8"); }
                        if (!txtBin.IsFocused) { txtBin.Text = Regex.Replace(Convert.ToString(v, 2).PadLeft(32, '0'), ".{4}", "$0 "); }

                        switch (_servoParam.Attribute.MaskType)
                        {
                            case SVR_MASKTYPE.VALUE:
                                if (Convert.ToUInt32(_servoParam.MinimumValueText) > v ||
                                    Convert.ToUInt32(_servoParam.MaximumValueText) < v) outRange = true;
                                break;

                            case SVR_MASKTYPE.BYTES:
                            case SVR_MASKTYPE.BITS:
                                if (Convert.ToUInt32(_servoParam.MinimumValueText, 16) > v ||
                                    Convert.ToUInt32(_servoParam.MaximumValueText, 16) < v) outRange = true;
                                break;
                        }
                    }
                    break;
            }

            // Called on every ShowValue, so colours and buttons always reflect the last check;
            // callers that run UpdateToControls afterwards can still switch the state to out of
            // range.
            OutRange(outRange);
        }

        /// <summary>
        /// Rebuilds the value from all four byte combo boxes whenever any one closes; an empty
        /// selection counts as 0.
        /// </summary>
        private void cboByte_DropDownClosed(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb == null) return;

            string[] stringBytes = new string[4];
            uint[] uintBytes = new uint[4];
            uint wordvalue = 0;


            stringBytes[0] = cboByte0.Text;
            stringBytes[1] = cboByte1.Text;
            stringBytes[2] = cboByte2.Text;
            stringBytes[3] = cboByte3.Text;

            for (int i = 0; i < stringBytes.Length; i++)
            {
                if (stringBytes[i].Length == 0) continue;

                // The numeric part is the text before the first '-' or ':'. It is passed to
                // ExFunctions.GetStringValue with base 10, and if that throws, a message is shown
                // and 0 is used for that byte.
                var t = stringBytes[i].Split(new char[] { '-', ':' })[0];

                try
                {
                    uintBytes[i] = (uint)ExFunctions.GetStringValue(t, 10);
                }
                catch (Exception)
                {
                    uintBytes[i] = 0;
                    MessageBox.Show(t + Res.Helper.数据非法);
                }
            }

            // Byte0 is the lowest byte: bytes 0x01, 0x02, 0 and 0 give 0x0201 = 513.
            wordvalue = uintBytes[0] | (uintBytes[1] << 8) | (uintBytes[2] << 16) | (uintBytes[3] << 24);

            ShowValue(wordvalue);

            (sender as FrameworkElement).Focus();
        }

        /// <summary>
        /// Mirrors a typed value into the byte or bit view. For BYTES, a byte with no choice list
        /// must be 0 and any other byte must match a choice; the first failure flags out of range
        /// and stops, leaving later combo boxes unchanged. For BITS, all 32 boxes and their colours
        /// follow the value.
        /// </summary>
        private void UpdateToControls(uint value)
        {
            string sSelectByte = string.Empty;
            switch (_servoParam.Attribute.MaskType)
            {
                case SVR_MASKTYPE.BYTES:
                    ComboBox[] cboBytes = new ComboBox[4] { cboByte0, cboByte1, cboByte2, cboByte3 };
                    // i is declared outside the inner loop so the check below can tell that the
                    // search ended without a match, when i equals Items.Count.
                    int i = 0;

                    for (int j = 0; j < cboBytes.Length; j++)
                    {
                        byte by = (byte)(value >> j * 8 & 0xFF);

                        if (cboBytes[j].ItemsSource == null)
                        {
                            // 当前字节无对应解释内容，当前字节值为0
                            if (by == 0)
                            {
                                continue;
                            }
                            else // 当前字节值为非0
                            {
                                OutRange(true);
                                // This break leaves the byte loop, not just the current byte.
                                break;
                            }
                        }

                        for (i = 0; i < cboBytes[j].Items.Count; i++)
                        {
                            sSelectByte = cboBytes[j].Items[i].ToString().Trim();
                            sSelectByte = sSelectByte.Substring(2, 2);

                            byte sorcByte = Convert.ToByte(sSelectByte, 16);

                            if (by == sorcByte)
                            {
                                cboBytes[j].SelectedIndex = i;
                                break;
                            }
                        }

                        if (!(i < cboBytes[j].Items.Count))
                        {
                            // 值不在显示范围内
                            OutRange(true);
                            break;
                        }
                    }
                    break;

                case SVR_MASKTYPE.BITS:
                    for (int k = 0; k < lsChkBits.Count; k++)
                    {
                        lsChkBits[k].IsChecked = DorveDor.GetBit((ulong)value, k) == 1;

                        var tb = lsChkBits[k].Content as TextBlock;

                        if (lsChkBits[k].IsChecked == true)
                        {
                            tb.Foreground = Brushes.Blue;
                        }
                        else
                        {
                            tb.Foreground = Brushes.Black;
                        }
                    }
                    break;

                case SVR_MASKTYPE.OTHERS:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reacts only while the user types in this box; ShowValue writes a box only when it lacks
        /// focus, so programmatic updates do not come back here.
        /// </summary>
        private void txtHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtHex == null) return;
            if (!txtHex.IsFocused) return;

            // Parse errors from GetStringValue are caught and fall through to OutRange(true).
            // ShowValue runs before UpdateToControls, so a byte mismatch found there decides the
            // final state.
            if (IsHexadecimal(txtHex.Text))
            {
                try
                {
                    uint value = (uint)ExFunctions.GetStringValue(txtHex.Text, 16);

                    ShowValue(value);
                    UpdateToControls(value);

                    return;
                }
                catch (Exception)
                {

                }
            }

            OutRange(true);
        }

        private void txtDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtDec == null) return;
            if (!txtDec.IsFocused) return;

            if (IsDecimal(txtDec.Text))
            {
                try
                {
                    // Limit texts may be decimal or 0x-prefixed hex, and both are read as Int64 so
                    // signed and unsigned limits compare with the typed number. Limits "0x0000"
                    // and "0x00FF" accept 0 to 255.
                    long max = _servoParam.MaximumValueText.Contains("0x") ?
                                    Convert.ToInt64(_servoParam.MaximumValueText, 16) :
                                    Convert.ToInt64(_servoParam.MaximumValueText);

                    long min = _servoParam.MinimumValueText.Contains("0x") ?
                                    Convert.ToInt64(_servoParam.MinimumValueText, 16) :
                                    Convert.ToInt64(_servoParam.MinimumValueText);

                    // Decimal input outside the limits is not copied to the other boxes, whereas
                    // hex and binary input is displayed by ShowValue before being flagged.
                    if (Convert.ToInt64(txtDec.Text) >= min &&
                        Convert.ToInt64(txtDec.Text) <= max)
                    {
                        // Negative input goes through long to uint, so -1 becomes 0xFFFFFFFF,
                        // which ShowValue reinterprets by DataType.
                        uint value = (uint)(long)ExFunctions.GetStringValue(txtDec.Text, 10);
                        ShowValue(value);
                        UpdateToControls(value);
                    }
                    else OutRange(true);
                    return;
                }
                catch (Exception)
                {
                }
            }

            OutRange(true);
        }

        private void txtBin_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBin == null) return;
            if (!txtBin.IsFocused) return;

            // The spaces added by ShowValue's grouping are removed before parsing, so "0000 0001 "
            // reads as 1.
            string temp = txtBin.Text.Replace(" ", "");

            if (IsBinary(temp))
            {
                try
                {
                    uint value = (uint)ExFunctions.GetStringValue(temp, 2);
                    ShowValue(value);
                    UpdateToControls(value);

                    return;
                }
                catch (Exception)
                {

                }

            }
            OutRange(true);
        }

        /// <summary>
        /// 设置参数值
        /// </summary>
        private void BtnSetValue_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            // The decimal box supplies the written value whichever view was used, because each
            // valid edit in another box updates it through ShowValue.
            sValue = txtDec.Text;

            // SetCurrent is true only for the save button; the temporary button leaves it false,
            // so the caller can tell the two apart.
            SetCurrent = btn.Equals(btnSetSave);

            // Empty text leaves the dialog open with nothing changed.
            if (sValue.Length > 0)
            {

                value_ServoSetting = ExFunctions.GetStringValue(sValue, 10);
                //只有修改当前值时才更新参数的当前值，上下限和默认值由调用者写入
                if (sType == "ValueText") _servoParam.Value = (uint)(long)value_ServoSetting;

                DialogResult = true;
                Close();

                return;
            }

        }

        /// <summary>
        /// Limit and default edits return at once, so their colours and buttons never change. For
        /// the current value, red text disables both write buttons and slate blue enables them;
        /// btnModify is not touched.
        /// </summary>
        private void OutRange(bool OutRange)
        {
            if (sType == "MaximumValueText" || sType == "MinimumValueText"
                || sType == "DefaultValueText") return;

            if (OutRange)
            {
                txtHex.Foreground = Brushes.Red;
                txtBin.Foreground = Brushes.Red;
                txtDec.Foreground = Brushes.Red;
                btnSetTemp.IsEnabled = false;
                btnSetSave.IsEnabled = false;
            }
            else
            {
                txtHex.Foreground = Brushes.SlateBlue;
                txtBin.Foreground = Brushes.SlateBlue;
                txtDec.Foreground = Brushes.SlateBlue;
                btnSetTemp.IsEnabled = true;
                btnSetSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Moves focus to the box and puts the caret after its last character.
        /// </summary>
        private void MoveCurorLast(TextBox textbox)
        {
            textbox.Focus();
            textbox.Select(textbox.Text.Length, 0);
        }

        #region 数据格式

        /// <summary>
        /// Each format check anchors only the end of the text, so it is true when the text ends
        /// with at least one digit of that base; the caller's parse decides the rest.
        /// </summary>
        public bool IsHexadecimal(string str)
        {
            return Regex.IsMatch(str, "([A-Fa-f0-9])+$");
        }

        public bool IsOctal(string str)
        {
            return Regex.IsMatch(str, "[0-7]+$");
        }

        public bool IsBinary(string str)
        {
            return Regex.IsMatch(str, "[0-1]+$");
        }

        public bool IsDecimal(string str)
        {
            return Regex.IsMatch(str, "[0-9]+$");
        }

        #endregion

        /// <summary>
        /// Gives focus back to the owner window, if there is one, when the dialog closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.Owner?.Activate();
        }

        /// <summary>
        /// Offline counterpart of BtnSetValue_Click: it parses and writes back the same way, but
        /// does not touch SetCurrent, which keeps its earlier value.
        /// </summary>
        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            sValue = txtDec.Text;

            if (sValue.Length > 0)
            {

                value_ServoSetting = ExFunctions.GetStringValue(sValue, 10);
                //只有修改当前值时才更新参数的当前值，上下限和默认值由调用者写入
                if (sType == "ValueText") _servoParam.Value = (uint)(long)value_ServoSetting;

                DialogResult = true;
                Close();

                return;
            }

        }
        #endregion


    }


}
