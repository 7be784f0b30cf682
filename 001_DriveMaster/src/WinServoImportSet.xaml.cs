/*
 * Edits one servo parameter value in a WPF dialog. The value is shown at once as decimal,
 * hexadecimal and binary text, and, depending on the parameter's mask type, also as four per-byte
 * combo boxes or as 32 bit checkboxes. Init reads the parameter, builds the checkboxes and picks
 * the mode view. Text edits go through ShowValue, which refreshes the other boxes and checks the
 * range, and then through UpdateToControls, which syncs the combos or checkboxes; checkbox and
 * combo edits call only ShowValue. Pressing OK parses the decimal box, formats sValue by mask and
 * data type, flags the owning import window's left or right side as modified and sets
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text.RegularExpressions;

using DorveDor;
using static DorveDor.Property;

namespace DriveMaster
{
    public partial class WinServoImportSet : Window
    {

        /// <summary>
        /// Parameter under edit; its value, range texts, descriptions and attributes are read by
        /// nearly every method below.
        /// </summary>
        private ServoParameter SvrItem;
        /// <summary>
        /// Checkbox at index i stands for bit i of the value; Init fills all 32 in order.
        /// </summary>
        private List<CheckBox> lsChkBits = new List<CheckBox>();
        /// <summary>
        /// Starts as the parameter's value in Init; on OK it becomes the parsed decimal text, or 0
        /// if parsing fails.
        /// </summary>
        public long value_ServoImportSet = 0;
        /// <summary>
        /// Result text for the caller: decimal for VALUE mask, otherwise "0x" plus 4 or 8 hex
        /// digits.
        /// </summary>
        public string sValue = string.Empty;
        /// <summary>
        /// Owner window whose modified flag is raised on OK; when null, no flag is set.
        /// </summary>
        private WinServoParamImport2 m_wspi = null;
        /// <summary>
        /// 0 selects the owner's left flag, any other value the right flag.
        /// </summary>
        private int m_LeftOrRight;
        #region Init
        public WinServoImportSet(WinServoParamImport2 wspi, int LeftOrRight, ref ServoParameter svr)
        {
            // Must run before Init, because Init writes to the named controls created here.
            this.InitializeComponent();
            this.SvrItem = svr;

            m_wspi = wspi;
            m_LeftOrRight = LeftOrRight;

            this.Title = DriveMaster.Properties.Resources.导入参数修改;
			
            Init();

        }
        private void Init()
        {
            value_ServoImportSet  = SvrItem.Value;

            // Index is printed as four hex digits, e.g. 26 gives "001A"; only the first entry of
            // Name is shown.
            labDesc.Content = string.Format("{0}.[0x{1}]{2}", SvrItem.Address, SvrItem.Index.ToString("X4"), SvrItem.Name[0]);
            labRange.Content = string.Format("[{0} ~ {1}] {2}", SvrItem.MinimumValueText, SvrItem.MaximumValueText, SvrItem.UnitText);    
			
			

            // "N" or "RO" locks the three text boxes and hides OK; the checkboxes and combos are
            // not locked here.
            if (SvrItem.Attribute.RW == "N" || SvrItem.Attribute.RW == "RO")
            {
                txtDec.IsReadOnly = true;
                txtHex.IsReadOnly = true;
                txtBin.IsReadOnly = true;
                btnOK.Visibility = System.Windows.Visibility.Hidden;
            }

            // Bits 0–7 go into spByte0, 8–15 into spByte1, and so on; every click rebuilds the
            // whole value from all 32 boxes.
            for (int i = 0; i < 32; i++)
            {
                CheckBox chk = new CheckBox()
                {
                    Content = new TextBlock() { Text = string.Format("Bit{0}.", i), Foreground = Brushes.Gray, TextWrapping = System.Windows.TextWrapping.Wrap},
                    Margin = new Thickness(2),
                };
                chk.Click += new RoutedEventHandler(CheckBits_Click);
                lsChkBits.Add(chk);

                if (i >= 0 && i < 8) spByte0.Children.Add(chk);
                if (i >= 8 && i < 16) spByte1.Children.Add(chk);
                if (i >= 16 && i < 24) spByte2.Children.Add(chk);
                if (i >= 24 && i < 32) spByte3.Children.Add(chk);
            }


            // OTHERS and unknown mask types call no Set method, so ShowValue never runs and the
            // text boxes keep their XAML contents.
            switch (SvrItem.Attribute.MaskType)
            {
                case Enums.SVR_MASKTYPE.VALUE:
                    SetModeValue();
                    tabMode.SelectedIndex = 0;
                    break;
                case Enums.SVR_MASKTYPE.BYTES:
                    SetModeBytes();
                    tabMode.SelectedIndex = 1;
                    break;
                case Enums.SVR_MASKTYPE.BITS:
                    SetModeBits();
                    tabMode.SelectedIndex = 2;
                    break;
                case Enums.SVR_MASKTYPE.OTHERS:
                    break;
                default:
                    break;
            }


            // Only null hides the panel; an empty string still shows it, empty.
            if (SvrItem.Specification != null)
            {
                txbSpec.Text = SvrItem.Specification;
                stpSpec.Visibility = Visibility.Visible;
            }
            else
            {
                stpSpec.Visibility = Visibility.Collapsed;
            }

            if (SvrItem.Remark != null)
            {
                txbRemark.Text = SvrItem.Remark;
                stpRemark.Visibility = Visibility.Visible;
            }
            else
            {
                stpRemark.Visibility = Visibility.Collapsed;
            }



        }
        #endregion

        #region Display for each Mode Type

        #region Mode Value
        private void SetModeValue()
        {           
            // ShowValue runs before Focus, so all three boxes are filled; ShowValue skips
            // whichever box has focus.
            ShowValue(SvrItem.Value);
            txtDec.Focus();
            txtDec.SelectAll();
        }
        #endregion
        #region Mode Bytes
        private void SetModeBytes()
        {
             
            // Labels start as "ByteN" and keep that text when the description yields no options.
            Label[] labarr = new Label[] { labByte0, labByte1, labByte2, labByte3 };
            ComboBox[] cboarr = new ComboBox[] { cboByte0, cboByte1, cboByte2, cboByte3 };
            for (int i = 0; i < cboarr.Length; i++)
            {
                string desc = string.Format("Byte{0}", i);
                labarr[i].Content = desc;
                // Each option text must hold two hex digits at positions 2–3, e.g. "0x03-Run"
                // gives "03" = 3; a shorter text makes Substring throw.
                cboarr[i].ItemsSource = ConvByteDesc(SvrItem.ByteDescription[i], SvrItem.Attribute.MaskType, ref desc);
                // A byte with no option lines gets a disabled combo; UpdateToControls then accepts
                // only 0 for that byte.
                if (cboarr[i].ItemsSource == null)
                {
                    cboarr[i].IsEnabled = false;
                    continue;
                }
                labarr[i].Content = desc;
                for (int t = 0; t < cboarr[i].Items.Count; t++)
                {
                    string tt = cboarr[i].Items[t].ToString().Trim();
                    string byteHex = tt.Substring(2, 2);
                    // Compares byte i of the value, e.g. value 0x0300 with i = 1 gives (0x300 >>
                    // 8) & 0xFF = 3.
                    if ((byte)((SvrItem.Value >> i * 8) & 0xFF) == (Convert.ToByte(byteHex, 16)))
                    {
                        cboarr[i].SelectedIndex = t;
                        break;
                    }
                }
            }
            ShowValue(SvrItem.Value);
            txtHex.Focus();
            txtHex.SelectAll();
        }
        #endregion
        #region Mode Bits
        private void SetModeBits()
        {
            // Overwritten by each ConvByteDesc call and not read afterwards.
            string desc = string.Empty;
            int t = 0;
            for (int i = 0; i < 4; i++)
            {
                // In BITS mode the list keeps the first line as well, so every non-blank line is
                // treated as a bit caption.
                var info = ConvByteDesc(SvrItem.ByteDescription[i], SvrItem.Attribute.MaskType, ref desc);

                if (info == null || info.Count == 0)
                {

                }
                else
                {
                    for (int j = 0; j < info.Count; j++)
                    {
                        // The line's bit number picks the checkbox, and the line replaces its
                        // caption; bits with no line keep the gray "BitN." text.
                        int k = GetBitNumber(info[j]);
                        var obj = lsChkBits[k].Content as TextBlock;
                        obj.Text = info[j];
                        t = k;
                        // Blue marks a set bit and black a clear one, the same colours that
                        // CheckBits_Click and UpdateToControls use.
                        lsChkBits[t].IsChecked = DorveDor.GetBit((ulong)SvrItem.Value, t) == 1;
                        if (lsChkBits[t].IsChecked == true)
                        {
                            obj.Foreground = Brushes.Blue;
                        }
                        else
                        {
                            obj.Foreground = Brushes.Black;
                        }
                    }


                }
            }
            ShowValue(SvrItem.Value);
            txtBin.Focus();
            txtBin.SelectAll();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Splits on '\n', stores the first line in desc and returns the trimmed non-blank lines
        /// from index j on. Example for BYTES: "Byte0\n0x00:Off\n0x01:On\n" gives desc "Byte0" and
        /// ["0x00:Off", "0x01:On"]. The list is created only when index j is reached, so null comes
        /// back only for BYTES text with a single line. A null string throws at Split.
        /// </summary>
        private List<string> ConvByteDesc(string data, Enums.SVR_MASKTYPE type, ref string desc)
        {
            List<string> lsRt = null;
            int j = 0;
            string[] vars = data.Split('\n');
            if (vars != null && vars.Length > 0)
            {
                desc = vars[0];

                // BYTES skips the heading line; BITS (j = 0) keeps it in the list.
                if (type == Enums.SVR_MASKTYPE.BYTES) j = 1;

                for (int i = j; i < vars.Length; i++)
                {
                    if (i == j) lsRt = new List<string>();
                    if (vars[i].Trim().Length > 0)
                    {
                        lsRt.Add(vars[i].Trim());
                    }
                }
            }
            return lsRt;
        }
        /// <summary>
        /// Splits on an ASCII or full-width colon, drops the first three characters of the part
        /// before it and parses the rest as decimal. Example: "Bit12:Enable" gives "Bit12", then
        /// "12", then 12. Text with no colon gives 0. The result indexes lsChkBits, so it must be
        /// 0–31.
        /// </summary>
        private int GetBitNumber(string sDesc)
        {
            string[] ts = sDesc.Split(':', '：');

            if (ts.Length > 1)
            {
                return Convert.ToInt32(ts[0].Remove(0, 3));
            }
            else return 0;
        }
        #endregion

        #endregion

        #region Bits 验证
        /// <summary>
        /// Rebuilds the value from zero using every checkbox and recolours each caption. Example:
        /// bits 0 and 3 checked give 9. Only ShowValue follows, since the checkboxes already show
        /// the state.
        /// </summary>
        private void CheckBits_Click(object sender, RoutedEventArgs e)
        {
            ulong value = 0;
            for (int i = 0; i < lsChkBits.Count; i++)
            {
                TextBlock obj = lsChkBits[i].Content as TextBlock;
                if (lsChkBits[i].IsChecked == true)
                {
                    obj.Foreground = Brushes.Blue;
                    value= DorveDor.SetBit(value, i);
                }
                else
                {
                    obj.Foreground = Brushes.Black;
                     value = DorveDor.ResetBit(value,i);
                }
            }
            ShowValue((int)value);
        }

        #endregion
        #region 各组件显示及数据更新
        /// <summary>
        /// Writes the value, cut to the data type's width, into each unfocused text box, so the box
        /// being typed in is never overwritten mid-edit. Then checks it against the parameter range
        /// and sets the error colours through OutRange. Example for INT16 with -1: "-1", "FFFF" and
        /// "1111 1111 1111 1111 ". An unknown data type updates no box and clears the error state.
        /// </summary>
        private void ShowValue(long value)
        {
            bool IsOutRange = false;
            switch (SvrItem.Attribute.DataType)
            {
                case Enums.SVR_DATATYPE.INT16:

                    if (!txtDec.IsFocused) txtDec.Text = ((Int16)value).ToString();
                    if (!txtHex.IsFocused) txtHex.Text = ((Int16)value).ToString("X4");
                    // ".{4}" replaced by "$0 " adds a space after every four digits;
                    // txtBin_TextChanged strips the spaces again.
                    if (!txtBin.IsFocused) txtBin.Text = System.Text.RegularExpressions.Regex.Replace(Convert.ToString((Int16)value, 2).PadLeft(16, '0'), ".{4}", "$0 ");
                    
                    switch (SvrItem.Attribute.MaskType)
                    {
                        case Enums.SVR_MASKTYPE.VALUE:
                            // VALUE mask reads the min and max texts as decimal; BYTES and BITS
                            // below read them as hex.
                            if (Convert.ToInt16(SvrItem.MinimumValueText) > (Int16) value || (Int16)value>Convert.ToInt16(SvrItem.MaximumValueText))
                                IsOutRange = true;
                            break;
                        case Enums.SVR_MASKTYPE.BYTES:
                        case Enums.SVR_MASKTYPE.BITS:
                            if (Convert.ToInt16(SvrItem.MinimumValueText, 16) > (Int16)value || (Int16)value>Convert.ToInt16(SvrItem.MaximumValueText,16))
                                IsOutRange = true;
                            break;

                    }
                    
                    break;
                case Enums.SVR_DATATYPE.UINT16:

                    if (!txtDec.IsFocused) txtDec.Text = ((UInt16)value).ToString();
                    if (!txtHex.IsFocused) txtHex.Text = ((UInt16)value).ToString("X4");
                    if (!txtBin.IsFocused) txtBin.Text = System.Text.RegularExpressions.Regex.Replace(Convert.ToString((UInt16)value, 2).PadLeft(16, '0'), ".{4}", "$0 ");
                    
                    switch (SvrItem.Attribute.MaskType)
                    {
                        case Enums.SVR_MASKTYPE.VALUE:
                            if (Convert.ToUInt16(SvrItem.MinimumValueText) > (UInt16)value || (UInt16)value > Convert.ToUInt16(SvrItem.MaximumValueText))
                                IsOutRange = true;
                            break;
                        case Enums.SVR_MASKTYPE.BYTES:
                        case Enums.SVR_MASKTYPE.BITS:
                            if (Convert.ToUInt16(SvrItem.MinimumValueText, 16) > (UInt16)value || (UInt16)value > Convert.ToUInt16(SvrItem.MaximumValueText, 16))
                                IsOutRange = true;
                            break;

                    }
                    break;
                case Enums.SVR_DATATYPE.INT32:
                    if (!txtDec.IsFocused) txtDec.Text = ((Int32)value).ToString();
                    if (!txtHex.IsFocused) txtHex.Text = ((Int32)value).ToString("X8");
                    if (!txtBin.IsFocused) txtBin.Text = System.Text.RegularExpressions.Regex.Replace(Convert.ToString((Int32)value, 2).PadLeft(32, '0'), ".{4}", "$0 ");
                    switch (SvrItem.Attribute.MaskType)
                    {
                        case Enums.SVR_MASKTYPE.VALUE:
                            // Bounds are parsed as Int64 and compared with the value cut to Int32.
                            if (Convert.ToInt64(SvrItem.MinimumValueText) > (Int32)value || (Int32)value > Convert.ToInt64(SvrItem.MaximumValueText))
                                IsOutRange = true;
                            break;
                        case Enums.SVR_MASKTYPE.BYTES:
                        case Enums.SVR_MASKTYPE.BITS:
                            if (Convert.ToInt64(SvrItem.MinimumValueText, 16) > (Int32)value || (Int32)value > Convert.ToInt64(SvrItem.MaximumValueText, 16))
                                IsOutRange = true;
                            break;

                    }
                    break;
                case Enums.SVR_DATATYPE.UINT32:
                    if (!txtDec.IsFocused) txtDec.Text = ((UInt32)value).ToString();
                    if (!txtHex.IsFocused) txtHex.Text = ((UInt32)value).ToString("X8");
                    if (!txtBin.IsFocused) txtBin.Text = System.Text.RegularExpressions.Regex.Replace(Convert.ToString((UInt32)value, 2).PadLeft(32,'0'), ".{4}", "$0 ");
                    switch (SvrItem.Attribute.MaskType)
                    {
                        case Enums.SVR_MASKTYPE.VALUE:
                            if (Convert.ToUInt32(SvrItem.MinimumValueText) > (UInt32)value || (UInt32)value> Convert.ToUInt32(SvrItem.MaximumValueText))
                                IsOutRange = true;
                            break;
                        case Enums.SVR_MASKTYPE.BYTES:
                        case Enums.SVR_MASKTYPE.BITS:
                            if (Convert.ToUInt32(SvrItem.MinimumValueText, 16) > (UInt32)value || (UInt32)value>Convert.ToUInt32(SvrItem.MaximumValueText,16))
                                IsOutRange = true;
                            break;

                    }
                    break;
                default:
                    break;
            }

            OutRange(IsOutRange);
        }

        /// <summary>
        /// Reads the text of all four combos, not just the sender, so each pick re-forms the whole
        /// value. Text before the first '-' or ':' goes to GetStringValue with base 10. An empty
        /// combo counts as 0. Byte i then fills bits 8i to 8i+7; e.g. {1, 2, 0, 0} gives 0x0201 =
        /// 513.
        /// </summary>
        private void cboByte_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            if (cbo == null) return;

            string[] vars = new string[4];
            uint[] vals = new uint[4];
            uint value = 0U ;

            vars[0] = this.cboByte0.Text;
            vars[1] = this.cboByte1.Text;
            vars[2] = this.cboByte2.Text;
            vars[3] = this.cboByte3.Text;

            for (int i = 0; i < vars.Length; i++)
            {
                if (vars[i].Length == 0)
                {
                    vals[i] = 0;
                    continue;
                }
                string xx = vars[i].Split('-',':')[0];
                vals[i] =(uint)ExFunctions.GetStringValue(xx, 10);
            }
            value = (vals[0] | (vals[1] << 8) | (vals[2] << 16) | (vals[3] << 24));

            ShowValue((int)value);
        }

        /// <summary>
        /// Pushes a value typed into a text box back to the mode controls. VALUE has none, BYTES
        /// selects the matching combo items, and BITS sets the checkboxes.
        /// </summary>
        private void UpdateToControls(int value)
        {
            string byteHex = string.Empty;

            switch (SvrItem.Attribute.MaskType)
            {
                case Enums.SVR_MASKTYPE.VALUE:
                    break;
                case Enums.SVR_MASKTYPE.BYTES:
                    ComboBox[] cboarr = new ComboBox[] { cboByte0, cboByte1, cboByte2, cboByte3 };
                    int t = 0;
                    for (int i = 0; i < cboarr.Length; i++)
                    {
                        // Byte i of the typed value, compared against each option's two hex
                        // digits.
                        byte bTemp = (byte)((value >> i * 8) & 0xFF);
                        if (cboarr[i].ItemsSource == null)
                        {
                            if (bTemp == 0) continue;
                            // A non-zero byte with no options marks the value out of range and
                            // stops checking later bytes.
                            OutRange(true);
                            break;
                        }

                        t = 0;
                        for (; t < cboarr[i].Items.Count; t++)
                        {
                            byteHex = cboarr[i].Items[t].ToString().Trim();
                            byteHex = byteHex.Substring(2, 2);
                            byte data = Convert.ToByte(byteHex, 16);
                            if (bTemp == data)
                            {
                                cboarr[i].SelectedIndex = t;
                                break;
                            }
                        }
                        // The loop ran past the last item, so no option matches this byte.
                        if (t >= cboarr[i].Items.Count)
                        {
                            OutRange(true);

                            break;
                        }
                        // Runs after each matched byte and resets the error state. A later
                        // OutRange(true) overrides it, and the break leaves the loop, so the red
                        // state stays.
                        ShowValue(value);
                    }

                    break;
                case Enums.SVR_MASKTYPE.BITS:

                    for (int j = 0; j < lsChkBits.Count; j++)
                    {
                        // Bit j of the value decides checkbox j, so bits without a description
                        // caption are set as well.
                        lsChkBits[j].IsChecked = DorveDor.GetBit((ulong)value, j) == 1;
                        var obj = lsChkBits[j].Content as TextBlock;
                        if (lsChkBits[j].IsChecked == true)
                        {
                            obj.Foreground = Brushes.Blue;
                        }
                        else
                        {
                            obj.Foreground = Brushes.Black;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region 输入验证
        private void txtHex_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while InitializeComponent is still setting up the controls,
            // before the field is assigned.
            if (txtHex == null) return;
            // Reacts only to user typing; ShowValue writes only unfocused boxes, so its updates
            // stop here and do not loop.
            if (!txtHex.IsFocused) return;
            if (IsHexadecimal(txtHex.Text))
            {
                try
                {
                    // Parsing is inside try because the pattern check does not ensure
                    // GetStringValue accepts the text; a failure shows the text plus an error
                    // message.
                    int iVaar = (int)ExFunctions.GetStringValue(txtHex.Text, 16);
                    ShowValue(iVaar);
                    UpdateToControls(iVaar);
                }
                catch (Exception)
                {
                    MessageBox.Show(txtHex.Text + DriveMaster.Properties.Res.Helper.数据非法);
                }

            }
            else
            {
                // Colours only this box; OK keeps whatever enabled state the last range check
                // left.
                txtHex.Foreground = Brushes.Red;

            }
        }
        private void txtDec_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtDec == null) return;
            if (!txtDec.IsFocused) return;
            if (IsDecimal(txtDec.Text))
            {
                try
                {
                    // Decimal text goes through the same ShowValue and UpdateToControls path as
                    // hex.
                    var iVaar = (int)ExFunctions.GetStringValue(txtDec.Text, 10);
                    ShowValue(iVaar);
                    UpdateToControls(iVaar);
                }
                catch (Exception)
                {
                    MessageBox.Show(txtDec.Text + DriveMaster.Properties.Res.Helper.数据非法);
                }
            }
            else
            {
                // An empty box also fails the pattern and turns red.
                txtDec.Foreground = Brushes.Red;
            }
        }
        private void txtBin_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBin == null) return;
            if (!txtBin.IsFocused) return;
            if (IsBinary(txtBin.Text))
            {
                try
                {
                    // Spaces from the grouped display are removed before parsing in base 2.
                    var iVaar = (int)ExFunctions.GetStringValue(txtBin.Text.Replace(" ", ""), 2);
                    ShowValue(iVaar);
                    UpdateToControls(iVaar);
                }
                catch (Exception)
                {
                    MessageBox.Show(txtBin.Text + DriveMaster.Properties.Res.Helper.数据非法);
                }
            }
            else
            {
                txtBin.Foreground = Brushes.Red;
            }
        }



        #endregion



        /// <summary>
        /// Reads the decimal box in every mode, relying on ShowValue having kept it current. Empty
        /// text does nothing, and the dialog stays open.
        /// </summary>
        private void btnSetValue_Click(object sender, RoutedEventArgs e)
        {
            
            Button btnClose = sender as Button;
            sValue = txtDec.Text;
            if (sValue.Length >0 )
	        {
                try
	            {
			           value_ServoImportSet = (int)ExFunctions.GetStringValue(sValue, 10);
	            }
	            catch (Exception)
	            {
                    value_ServoImportSet = 0;
                    MessageBox.Show(txtDec.Text + DriveMaster.Properties.Res.Helper.数据非法);
                    return;
	            }
                switch (SvrItem.Attribute.MaskType)
                {
                    case Enums.SVR_MASKTYPE.VALUE:

                        // Cuts to the data type before formatting. Example: UINT16 with "-1"
                        // parses to -1, and (ushort) gives "65535".
                        if (SvrItem.Attribute.DataType == Enums.SVR_DATATYPE.UINT16) { sValue = ((ushort)value_ServoImportSet).ToString(); };
                        if (SvrItem.Attribute.DataType == Enums.SVR_DATATYPE.UINT32) { sValue = ((uint)value_ServoImportSet).ToString(); };
                        if (SvrItem.Attribute.DataType == Enums.SVR_DATATYPE.INT16) { sValue = ((Int16)value_ServoImportSet).ToString(); };
                        if (SvrItem.Attribute.DataType == Enums.SVR_DATATYPE.INT32) { sValue = ((Int32)value_ServoImportSet).ToString(); };

                        break;
                    case Enums.SVR_MASKTYPE.BYTES:
                    case Enums.SVR_MASKTYPE.BITS:
                        if (SvrItem.Attribute.DataType == Enums.SVR_DATATYPE.INT16 || SvrItem.Attribute.DataType == Enums.SVR_DATATYPE.UINT16)
                        {
                            // Example: INT16 or UINT16 with 513 gives "0x0201"; 32-bit types give
                            // eight digits.
                            sValue = "0x" + string.Format("{0:X4}", (ushort)value_ServoImportSet);
                        }
                        else
                        {
                            sValue = "0x" + string.Format("{0:X8}", (uint)value_ServoImportSet);
                        }
                        break;
                }
                // Raised only after a successful parse, just before closing with a true result.
                if (m_wspi != null)
                {
                    if (m_LeftOrRight == 0)
                        m_wspi.hasModifiedLeft = true;
                    else
                        m_wspi.hasModifiedRight = true;
                }

                DialogResult = true;
                this.Close();
	        }
        }

        #region UI界面越界显示
        /// <summary>
        /// True turns all three boxes red and disables OK; false restores SlateBlue and enables OK.
        /// ShowValue calls this on every update.
        /// </summary>
        private void OutRange(bool OutRange)
        {
            if (OutRange)
            {
                txtHex.Foreground = Brushes.Red;
                txtBin.Foreground = Brushes.Red;
                txtDec.Foreground = Brushes.Red;
                btnOK.IsEnabled = false;
            }
            else
            {

                txtHex.Foreground = Brushes.SlateBlue;
                txtBin.Foreground = Brushes.SlateBlue;
                txtDec.Foreground = Brushes.SlateBlue;
                btnOK.IsEnabled = true;

            }
        }
        #endregion
        #region 光标移动
        private void MoveCurorLast(TextBox textbox)
        {
            // Focuses the box and puts the caret after the last character with nothing selected.
            textbox.Focus();
            textbox.Select(textbox.Text.Length, 0);
        }
        #endregion




        #region "字符串判断，包括： 十六进制,八进制,二进制,十进制 判断"
        /// <summary>
        /// 十六进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsHexadecimal(string str)
        {
            // Text the parser rejects after passing this check is handled by the caller's catch.
            return Regex.IsMatch(str, "([A-Fa-f0-9])+$");

        }
        /// <summary>
        /// 八进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsOctal(string str)
        {
            // Same pattern shape as IsDecimal, restricted to digits 0–7.
            return Regex.IsMatch(str, "[0-7]+$");

        }
        /// <summary>
        /// 二进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsBinary(string str)
        {
            // Allows only 0, 1 and spaces and needs at least one digit; e.g. "0000 0101 " passes
            // and "" or "   " fails.
            return Regex.IsMatch(str, "^[01 ]*[01][01 ]*$");

        }
        /// <summary>
        /// 十进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool IsDecimal(string str)
        {
            // Passes text ending in decimal digits; a leading '-' as in "-5" also matches.
            return Regex.IsMatch(str, "[0-9]+$");

        }


        #endregion

    }
}
