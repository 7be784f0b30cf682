/*
 * Shows a drive's identification data in a WPF window and writes edited fields back to the device.
 * The constructor builds the combo-box and expander arrays, then Init copies the current values
 * from _cdx.Data.Info.ID into the controls. Init also splits the stored device-type string into
 * the shared subType array with the parser for its family, and preselects the matching combo
 * items. Selection and text handlers copy the code part of each choice into preview labels.
 * Btn_Click acts on the one expanded section: it builds the value from those controls and awaits
 * IDWrite, either on this device alone or on every axis of the same port in _mainWin.dic_CDX.
 */
using static CommunicationProtocol;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Resources;

namespace DriveMaster
{
    public partial class WinIDSet : Window
    {
        /// <summary>
        /// Parent window, used to reach the other connected devices (lsCDX, dic_CDX) and to
        /// reactivate it when this window closes.
        /// </summary>
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Copied once in the constructor; a later change to _cdx.Axis, such as a successful
        /// address write, does not update it.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;

        /// <summary>
        /// The device this window edits; every read in Init and every non-set-all write goes
        /// through it.
        /// </summary>
        readonly DorveDor _cdx;

        /// <summary>
        /// isSetAll selects between writing only to mcdx and writing to every axis that shares its
        /// port.
        /// </summary>
        public WinIDSet(MainWindow mainWin, DorveDor mcdx, bool isSetAll)
        {
            InitializeComponent();
            // Making the main window the Owner keeps this dialog above it and ties the two windows
            // together.
            Owner = mainWin;
            _mainWin = mainWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            m_isSetAll = isSetAll;

            // When the device is online and only one axis is edited, the title shows the remark
            // and a 1-based axis number, e.g. Axis 0 appears as 1.
            if (_cdx.isDriveProOnLine && !m_isSetAll)
                this.Title = Properties.Resources.ID信息设置 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "]" + "[" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else
                this.Title = Properties.Resources.ID信息设置;

            // Index 0 of each of these arrays is cboSeries; from index 1 on, the position of each
            // box matches the subType slot that the family's parser fills, so Init can match them
            // in one loop.
            cbos = new ComboBox[] { cboSeries, cboCurrent, cboVoltage, cboEncoder1, cboEncoder2, cboNetType, cboOption1, cboOption2 };
            cboCDRA = new ComboBox[] { cboSeries, cboAxisNum, cboVoltageType, cboPowerType, cboEncoderType, cboSafeBrake };
            cboCDRD = new ComboBox[] { cboSeries, cboAxisOutputCurrentType, cboVoltageTypeCDRD, cboEncoderTypeCDRD, cboSafeBrakeCDRD };
            cboCCR = new ComboBox[] { cboSeries, cboAxisOutputCurrentTypeCCR, cboVoltageTypeCCR, cboBusTypeCCR };

            // The order here fixes the case numbers in Btn_Click: exp00 is case 0 (remark) through
            // exp08, which is case 8 (PROFINET MAC).
            exps = new Expander[] { exp00, exp01, exp02, exp03, exp04, exp05, exp06, exp07, exp08 };

            // Init indexes the arrays above, so it has to run after they are built.
            Init();
            // For databases named CDRD or CDLD the axis address cannot be edited; the module
            // address stays editable.
            if (_cdx.dbName.Contains("CDRD") || _cdx.dbName.Contains("CDLD"))
                txbAxisAddr.IsEnabled = false;
            else
                txbAxisAddr.IsEnabled = true;
        }

        /// <summary>
        /// Combo boxes for the default (non-family) type code; see the constructor for how their
        /// order matches subType.
        /// </summary>
        ComboBox[] cbos;
        ComboBox[] cboCDRA;
        ComboBox[] cboCDRD;

        ComboBox[] cboCCR;

        /// <summary>
        /// Only one section is meant to be open at a time; selExpander remembers the open one so
        /// Expander_Expanded can close it.
        /// </summary>
        Expander[] exps;
        Expander selExpander;

        /// <summary>
        /// Used only to log the stack trace when the stored production date cannot be parsed.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 配置
        /// </summary>
        void Init()
        {
            // Each ID text is stripped of trailing '\0' padding before it is shown. A device-type
            // string without a recognised family falls through to the default parser at the end.
            string strTemp = string.Empty;
            txbReMark.Text = _cdx?.Data?.Info?.ID?.RemarkInfo?.Value.Trim('\0');
            txbMotorType.Text = _cdx?.Data?.Info?.ID?.MotorModel?.Value?.Trim('\0');
            cboDevName.Text = _cdx?.Data?.Info?.ID?.DeviceName?.Value?.Trim('\0');
            txbDevSN.Text = _cdx?.Data?.Info?.ID?.SerialNumber?.Value?.Trim('\0');
            DateTime dt;
            // If the stored date is not a valid date, Convert.ToDateTime throws; the picker is
            // left empty and only the trace is logged.
            if (_cdx.Data.Info.ID.ProductionDate.Value != null)
            {
                try
                {
                    dt = Convert.ToDateTime(_cdx.Data.Info.ID.ProductionDate.Value);
                    dpkDate.SelectedDate = dt;
                }
                catch (Exception ex)
                {
                    Logger.Info(ex?.StackTrace);
                }

            }
            // The station address is stored as a hexadecimal string, and the second argument 16
            // makes Convert parse it as base 16.
            UInt16 uiTemp1 = Convert.ToUInt16(_cdx.Data.Info.ID.StationAddress.Value, 16);
            // On a little-endian machine GetBytes gives the low byte first. So "0201" gives
            // 0x0201, bytes [0x01, 0x02], module 2 and axis 1.
            Byte[] bTemp = BitConverter.GetBytes(uiTemp1);
            if (bTemp.Length == 2)
            {
                txbModuleAddr.Text = bTemp[1].ToString();
                txbAxisAddr.Text = bTemp[0].ToString();

            }
            // Defaults the address type to index 0; Btn_Click case 5 puts this index in the upper
            // 16 bits of the address value.
            txbType.SelectedIndex = 0;

            // The series list comes from the type table chosen by dbName; CDLD reuses the CDRD
            // table. The position of each item therefore matches its index in that table.
            cboSeries.Items.Clear();
            if (_cdx?.dbName?.Contains("CDRA") == true)
            {
                foreach (var item in _cdx.Data.DTypeCDRA)
                {
                    cboSeries.Items.Add(item.Series);
                }
            }
            else if (_cdx.dbName.Contains("CDRD"))
            {
                foreach (var item in _cdx.Data.DTypeCDRD)
                {
                    cboSeries.Items.Add(item.Series);
                }
            }
            else if (_cdx.dbName.Contains("CDLD"))
            {
                foreach (var item in _cdx.Data.DTypeCDRD)
                {
                    cboSeries.Items.Add(item.Series);
                }
            }
            else if (_cdx.dbName.Contains("CCR"))
            {
                foreach (var item in _cdx.Data.DTypeCCR)
                {
                    cboSeries.Items.Add(item.Series);
                }
            }
            else
            {
                foreach (var item in _cdx.Data.DType)
                {
                    cboSeries.Items.Add(item.Series);
                }
            }
            #region 设备型号 解析
            // The panel is chosen from the device-type string read from the device, not from
            // dbName. Each branch shows one family's editor and preview and collapses the others.
            if (_cdx.Data.Info.Connection.DeviceType != null && _cdx.Data.Info.Connection.DeviceType.Contains("CDRA"))
            {
                spCDRA.Visibility = Visibility.Visible;
                spCDRAProductNumDisp.Visibility = Visibility.Visible;

                spCDS7.Visibility = Visibility.Collapsed;
                spCDSProductNumDisp.Visibility = Visibility.Collapsed;

                spCDRD.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;

                spCDLD.Visibility = Visibility.Collapsed;
                spCDLDProductNumDisp.Visibility = Visibility.Collapsed;

                spCCRProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Collapsed;

                // Fills subType slots 0 to 6: series, axis number, voltage, power, encoder, safe
                // brake and custom number.
                ConverToArrayCDRA(_cdx.Data.Info.Connection.DeviceType, ref subType);


                // The series is matched with Contains on the part before the colon, so the first
                // item whose code contains subType[0] wins.
                foreach (var i in cboSeries.Items)
                {
                    if (((string)i).Split(':')[0].Contains(subType[0]))
                    {
                        cboSeries.SelectedItem = i;
                        break;
                    }
                }

                // Each remaining box can only match an item it already holds;
                // cboSeries_SelectionChanged is the method here that loads these lists from the
                // series data.
                for (int i = 1; i < cboCDRA.Length; i++)
                {
                    foreach (var j in cboCDRA[i].Items)
                    {
                        if (((string)j).Split(':')[0] == subType[i])
                        {
                            cboCDRA[i].SelectedItem = j;
                            break;
                        }
                    }
                }


                // Slot 6 is the last dash segment, the custom number, which goes into the
                // free-text box.
                tbCustomNum.Text = subType[6];

                // Each family branch sets a fixed device-name index: 1 for this family, 2, 3 and 4
                // for CDRD, CCR and CDLD.
                cboDevName.SelectedIndex = 1;
            }
            else if (_cdx.Data.Info?.Connection?.DeviceType?.Contains("CDLD") == true)
            {
                #region CDLD型号解析
                // The CDLD editor loads its lists from the first CDRD type entry directly, because
                // cboSeries_SelectionChanged does not fill them for CDLD.
                spCDLD.Visibility = Visibility.Visible;
                spCDLDProductNumDisp.Visibility = Visibility.Visible;

                spCDRD.Visibility = Visibility.Collapsed;
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;

                spCDS7.Visibility = Visibility.Collapsed;
                spCDSProductNumDisp.Visibility = Visibility.Collapsed;
                spCCRProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Collapsed;
                // Fills slots 0 to 6. Slot 1 holds the first three characters of the second
                // segment and slot 2 its fourth character.
                ConverToArrayCDLD(_cdx.Data.Info.Connection.DeviceType, ref subType);
                cboSeries.SelectedIndex = 0;

                // The output-current entry is found by index. Contains is used because slot 1
                // holds only the first three characters of the code.
                cboAxisOutputCurrentTypeCDLD.ItemsSource = _cdx.Data.DTypeCDRD[0].AxisOutputCurrentType;
                for (int i = 0; i < _cdx.Data.DTypeCDRD[0].AxisOutputCurrentType.Count; i++)
                {
                    if (_cdx.Data.DTypeCDRD[0].AxisOutputCurrentType[i].Split(':')[0].Contains(subType[1]))//iq
                    {
                        cboAxisOutputCurrentTypeCDLD.SelectedIndex = i;
                        break;
                    }
                }

                // The fourth character is an "E" flag. "E" selects item 0 and any other value
                // selects item 1.
                cboEPCDLD.SelectedIndex = subType[2] == "E" ? 0 : 1;

                // The voltage, encoder and safe-brake codes must equal the part before the colon
                // exactly; if none matches, the box keeps no selection.
                cboVoltageTypeCDLD.ItemsSource = _cdx.Data.DTypeCDRD[0].VoltageLeval;
                for (int i = 0; i < _cdx.Data.DTypeCDRD[0].VoltageLeval.Count; i++)
                {
                    if (_cdx.Data.DTypeCDRD[0].VoltageLeval[i].Split(':')[0] == subType[3])
                    {
                        cboVoltageTypeCDLD.SelectedIndex = i;
                        break;
                    }
                }

                cboEncoderTypeCDLD.ItemsSource = _cdx.Data.DTypeCDRD[0].EncoderType;
                for (int i = 0; i < _cdx.Data.DTypeCDRD[0].EncoderType.Count; i++)
                {
                    if (_cdx.Data.DTypeCDRD[0].EncoderType[i].Split(':')[0] == subType[4])
                    {
                        cboEncoderTypeCDLD.SelectedIndex = i;
                        break;
                    }
                }

                cboSafeBrakeCDLD.ItemsSource = _cdx.Data.DTypeCDRD[0].SafeBrake;
                for (int i = 0; i < _cdx.Data.DTypeCDRD[0].SafeBrake.Count; i++)
                {
                    if (_cdx.Data.DTypeCDRD[0].SafeBrake[i].Split(':')[0] == subType[5])
                    {
                        cboSafeBrakeCDLD.SelectedIndex = i;
                        break;
                    }
                }
                // Slot 6 is the custom number, mirrored into its label by
                // tbCustomNumCDLD_TextChanged_1.
                tbCustomNumCDLD.Text = subType[6];
                cboDevName.SelectedIndex = 4;
                #endregion
            }
            else if (_cdx.Data.Info.Connection.DeviceType?.Contains("CDRD") == true)
            {
                // CDRD is checked after CDLD, so a type string that contains both names is parsed
                // as CDLD.
                spCDRD.Visibility = Visibility.Visible;
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;
                spCDLD.Visibility = Visibility.Collapsed;
                spCDLDProductNumDisp.Visibility = Visibility.Collapsed;

                spCDRDProductNumDisp.Visibility = Visibility.Visible;

                spCDS7.Visibility = Visibility.Collapsed;
                spCDSProductNumDisp.Visibility = Visibility.Collapsed;
                spCCRProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Collapsed;

                // Fills slots 0 to 5, ending with the custom number in slot 5.
                ConverToArrayCDRD(_cdx.Data.Info.Connection.DeviceType, ref subType);

                foreach (var i in cboSeries.Items)
                {
                    if (((string)i).Split(':')[0].Contains(subType[0]))
                    {
                        cboSeries.SelectedItem = i;
                        break;
                    }
                }

                // cboCDRD has five entries, so slots 1 to 4 are matched here and slot 5 goes to
                // the text box.
                for (int i = 1; i < cboCDRD.Length; i++)
                {
                    foreach (var j in cboCDRD[i].Items)
                    {
                        if (((string)j).Split(':')[0] == subType[i])
                        {
                            cboCDRD[i].SelectedItem = j;
                            break;
                        }
                    }
                }

                tbCustomNumCDRD.Text = subType[5];
                cboDevName.SelectedIndex = 2;
            }
            else if (_cdx.Data.Info.Connection.DeviceType?.Contains("CCR") == true)
            {
                // CCR codes have four fields after the series; the custom number lands in slot 4.
                spCCR.Visibility = Visibility.Visible;
                spCCRProductNumDisp.Visibility = Visibility.Visible;
                spCDRD.Visibility = Visibility.Collapsed;
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;

                spCDS7.Visibility = Visibility.Collapsed;
                spCDSProductNumDisp.Visibility = Visibility.Collapsed;

                ConverToArrayCCR(_cdx.Data.Info.Connection.DeviceType, ref subType);

                foreach (var i in cboSeries.Items)
                {
                    if (((string)i).Split(':')[0].Contains(subType[0]))
                    {
                        cboSeries.SelectedItem = i;
                        break;
                    }
                }

                // Slots 1 to 3 match the output-current, voltage and bus-type boxes in that order.
                for (int i = 1; i < cboCCR.Length; i++)
                {
                    foreach (var j in cboCCR[i].Items)
                    {
                        if (((string)j).Split(':')[0] == subType[i])
                        {
                            cboCCR[i].SelectedItem = j;
                            break;
                        }
                    }
                }

                tbCustomNumCCR.Text = subType[4];
                cboDevName.SelectedIndex = 3;
            }
            else
            {
                // The default panel. Its parser needs a string of at least 22 characters; if the
                // string is shorter, subType keeps its unset slots.
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRD.Visibility = Visibility.Collapsed;
                spCCRProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;

                spCDS7.Visibility = Visibility.Visible;
                spCDSProductNumDisp.Visibility = Visibility.Visible;

                ConverToArray(_cdx.Data.Info.Connection.DeviceType, ref subType);

                // Refreshes the preview labels from the current selections before the loops below
                // change them.
                cbo_DropDownClosed(cboSeries, null);

                // Unlike the family branches, the series here must equal subType[0] exactly.
                foreach (var i in cboSeries.Items)
                {
                    if (((string)i).Split(':')[0] == subType[0])
                    {
                        cboSeries.SelectedItem = i;
                        break;
                    }
                }
                // Covers slots 1 to 7; slot 8, the free-text option, is typed into cboOption3
                // below.
                for (int i = 1; i < cbos.Length; i++)
                {
                    foreach (var j in cbos[i].Items)
                    {
                        if (((string)j).Split(':')[0] == subType[i])
                        {
                            cbos[i].SelectedItem = j;
                            break;
                        }
                    }
                }
                cboOption3.Text = subType[8];

            }
            #endregion
            // The PROFINET section (exp08) is shown only for databases whose name contains "7S_P";
            // case 8 of Btn_Click is reached only while it is visible and expanded.
            if (!_cdx.dbName.Contains("7S_P"))
            {
                this.exp08.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.txtProfinetMACAdress.Text = _cdx.Data.Info.ID.ProfinetMacAdress.Value;

            }
            this.txtHardwareVersion.Text = _cdx.Data.Info.ID.HardwareVersion.Value;
        }


        /// <summary>
        /// Fills subType from a dash-separated code. Each segment is used only if it has the
        /// expected length and is skipped otherwise, so that slot keeps its old value. For a shape
        /// such as AAAAA-BBBC-DDE-FGH-IJK (22 characters), slot 0 is AAAAA; slots 1 and 2 are BBB
        /// and C; slots 3 and 4 are DD and E; slots 5 to 7 are F, G and H; slot 8 is IJK.
        /// </summary>
        private void ConverToArray(string sdevType, ref string[] subType)
        {
            // 22 is the shortest length the layout above allows with a three-character last
            // segment. Btn_Click applies the same minimum to the code it assembles.
            if (sdevType == null || sdevType.Length < 22) return;
            var vs = sdevType.Split('-');
            for (var i = 0; i < vs.Length; i++)
            {
                // Segments past the fifth are ignored because no case handles an index above 4.
                switch (i)
                {
                    case 0:
                        if (vs[i].Length == 5)
                        {
                            subType[0] = vs[0];
                        }
                        break;
                    case 1:
                        if (vs[i].Length == 4)
                        {
                            subType[1] = vs[i].Substring(0, 3);
                            subType[2] = vs[i].Substring(3, 1);
                        }

                        break;
                    case 2:
                        if (vs[i].Length == 3)
                        {
                            subType[3] = vs[i].Substring(0, 2);
                            subType[4] = vs[i].Substring(2, 1);
                        }

                        break;
                    case 3:
                        if (vs[i].Length == 3)
                        {
                            subType[5] = vs[i].Substring(0, 1);
                            subType[6] = vs[i].Substring(1, 1);
                            subType[7] = vs[i].Substring(2, 1);
                        }

                        break;
                    case 4:
                        // The last segment is taken whole, whatever its length.
                        subType[8] = vs[4];
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a CDRA code. With a shape such as SSSSx-AAAA-VPP-EEB-CCC, slot 0 gets the first
        /// four characters of the first segment and slot 1 the whole second segment. Slots 2 and 3
        /// split the third segment 1+2, slots 4 and 5 split the fourth 2+1, and slot 6 takes the
        /// fifth.
        /// </summary>
        private void ConverToArrayCDRA(string sdevType, ref string[] subType)
        {
            // Padding '\0' characters and spaces are removed before splitting, so a fixed-width
            // device field parses like a plain string.
            var vs = sdevType?.Trim('\0').Trim().Split('-');

            for (int i = 0; i < vs.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        subType[0] = vs[0].Substring(0, 4);
                        break;
                    case 1:
                        subType[1] = vs[1];
                        break;
                    case 2:
                        subType[2] = vs[i].Substring(0, 1);
                        subType[3] = vs[i].Substring(1, 2);
                        break;
                    case 3:
                        subType[4] = vs[i].Substring(0, 2);
                        subType[5] = vs[i].Substring(2, 1);
                        break;
                    case 4:
                        subType[6] = vs[4];
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a CDLD code. The second segment is split 3+1 (output current, then the E flag),
        /// the third goes whole to voltage, the fourth splits 2+1 (encoder, safe brake) and the
        /// fifth is the custom number.
        /// </summary>
        private void ConverToArrayCDLD(string sdevType, ref string[] subType)
        {
            // The string is split without trimming, so any '\0' padding stays in the last segment.
            var vs = sdevType.Split('-');

            for (var i = 0; i < vs.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        subType[0] = vs[0].Substring(0, 4);
                        break;
                    case 1:
                        subType[1] = vs[1].Substring(0, 3);
                        subType[2] = vs[1].Substring(3, 1);
                        break;
                    case 2:
                        subType[3] = vs[i];
                        break;
                    case 3:
                        subType[4] = vs[i].Substring(0, 2);
                        subType[5] = vs[i].Substring(2, 1);
                        break;
                    case 4:
                        subType[6] = vs[4];
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a CDRD code: series prefix, whole output-current segment, whole voltage segment,
        /// then encoder and safe brake split 2+1, then the custom number in slot 5.
        /// </summary>
        private void ConverToArrayCDRD(string sdevType, ref string[] subType)
        {
            var vs = sdevType.Split('-');

            for (var i = 0; i < vs.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // Only the first four characters of the first segment are kept as the
                        // series key that Init looks for in the series items.
                        subType[0] = vs[0].Substring(0, 4);
                        break;
                    case 1:
                        subType[1] = vs[1];
                        break;
                    case 2:
                        subType[2] = vs[i];
                        break;
                    case 3:
                        subType[3] = vs[i].Substring(0, 2);
                        subType[4] = vs[i].Substring(2, 1);
                        break;
                    case 4:
                        subType[5] = vs[4];
                        break;
                }
            }
        }

        /// <summary>
        /// Parses a CCR code. The first three characters give the series key, and each later
        /// segment is copied whole into slots 1 to 4.
        /// </summary>
        private void ConverToArrayCCR(string sdevType, ref string[] subType)
        {
            var vs = sdevType?.Trim('\0').Trim().Split('-');

            for (int i = 0; i < vs.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        subType[0] = vs[0].Substring(0, 3);
                        break;
                    case 1:
                        subType[1] = vs[1];
                        break;
                    case 2:
                        subType[2] = vs[i];
                        break;
                    case 3:
                        subType[3] = vs[i];
                        break;
                    case 4:
                        subType[4] = vs[i];
                        break;
                }
            }
        }

        /// <summary>
        /// Shared by all five parsers; only one of them runs, once, in Init. Slots that parser does
        /// not fill stay null.
        /// </summary>
        private string[] subType = new string[9];

        /// <summary>
        /// Set once by the constructor and read by Btn_Click to choose between a single-device
        /// write and a write to every axis on the port.
        /// </summary>
        bool m_isSetAll = false;

        /// <summary>
        /// Each case checks its input, builds the value, awaits IDWrite and reports the result in a
        /// message box. In set-all mode the axes are written one after another, and each result box
        /// must be closed before the next write starts.
        /// </summary>
        async void Btn_Click(object sender, RoutedEventArgs e)
        {
            #region 其他
            int iTemp = 0;
            bool isOn = false;
            string strResult = string.Empty;
            string strTemp = string.Empty;
            object objVal = null;
            // Finds the first section that is both expanded and visible. If none is, iTemp ends at
            // 9 and no case runs, so the click does nothing.
            for (iTemp = 0; iTemp < exps.Length; iTemp++)//先确定折叠面板没有展开，且可见
            {
                if (exps[iTemp].IsExpanded && exps[iTemp].Visibility == Visibility.Visible) break;
            }
            switch (iTemp)
            {
                #region ID0
                // The remark is limited to 16 characters and must not match the remark of a device
                // on another port; a device on the same port may share it.
                case 0://备注
                    if (txbReMark.Text.Length > 16)
                    {
                        MessageBox.Show(Properties.Resources.备注信息长度不能超过16位, Properties.Resources.操作提示, MessageBoxButton.OK);
                        break;
                    }
                    // The remark is copied once so the duplicate check and every write use the
                    // same text.
                    var name = string.Copy(txbReMark.Text.ToString());
                    foreach (var item in _mainWin.lsCDX)
                    {
                        if (item.Data.Info.ID.RemarkInfo.Value == name && item.PortNumber != this._cdx.PortNumber)
                        {
                            MessageBox.Show(Properties.Resources.备注信息名称出现重复, Properties.Resources.操作提示, MessageBoxButton.OK);
                            return;
                        }
                    }

                    if (m_isSetAll)
                    {
                        // dic_CDX is grouped by port. Only the group with this device's port is
                        // used, and each of its entries is written with its own database map.
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {
                                    // Entry 15 of lstIDDatabaseMap supplies the Num_Private
                                    // argument for the remark write.
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.REMARK, item.Value.Data.lstIDDatabaseMap[15].Num_Private, name);
                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.备注信息设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        // Returning here also ends the handler; the single-device write below runs
                        // only outside set-all mode.
                        return;
                    }
                    isOn = await _cdx.IDWrite(ID_WR_CODE.REMARK, _cdx.Data.lstIDDatabaseMap[15].Num_Private, name);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show(Properties.Resources.备注信息设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;
                #endregion
                #region ID7
                // The motor model must be 1 to 32 characters and is written from map entry 18.
                case 1://电机型号
                    if (txbMotorType.Text.Length == 0 || txbMotorType.Text.Length > 32)
                    {
                        MessageBox.Show(Properties.Resources.电机型号长度不能为空_或者超过32位, Properties.Resources.操作提示, MessageBoxButton.OK);
                        break;
                    }

                    if (m_isSetAll)
                    {
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.MOTOR_TYPE, item.Value.Data.lstIDDatabaseMap[18].Num_Private, txbMotorType.Text);
                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.电机型号设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        break;
                    }
                    isOn = await _cdx.IDWrite(ID_WR_CODE.MOTOR_TYPE, _cdx.Data.lstIDDatabaseMap[18].Num_Private, txbMotorType.Text);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show(Properties.Resources.电机型号设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;
                #endregion
                #region ID1
                // The device name must be 1 to 16 characters and is written from map entry 1.
                case 2://设备名称
                    if (cboDevName.Text.Length == 0 || cboDevName.Text.Length > 16)
                    {
                        MessageBox.Show(Properties.Resources.设备名称长度不能为空_或者超过16位, Properties.Resources.操作提示, MessageBoxButton.OK);
                        break;
                    }

                    if (m_isSetAll)
                    {
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.DEVNAME, item.Value.Data.lstIDDatabaseMap[1].Num_Private, cboDevName.Text);
                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.设备名称设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        break;
                    }
                    isOn = await _cdx.IDWrite(ID_WR_CODE.DEVNAME, _cdx.Data.lstIDDatabaseMap[1].Num_Private, cboDevName.Text);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show(Properties.Resources.设备名称设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;
                #endregion
                // The serial number must be 1 to 32 characters and is written from map entry 3.
                case 3://设备序列号
                    if (txbDevSN.Text.Length > 32 || txbDevSN.Text.Length == 0)
                    {
                        MessageBox.Show(Properties.Resources.产品序列号长度不能为空_或者超过32位, Properties.Resources.操作提示, MessageBoxButton.OK);
                        break;
                    }


                    if (m_isSetAll)
                    {
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.SN, item.Value.Data.lstIDDatabaseMap[3].Num_Private, txbDevSN.Text);
                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.产品序列号设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        break;
                    }
                    isOn = await _cdx.IDWrite(ID_WR_CODE.SN, _cdx.Data.lstIDDatabaseMap[3].Num_Private, txbDevSN.Text);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show(Properties.Resources.产品序列号设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;
                case 4://维护日期

                    // With no date picked, nothing is written and no message is shown.
                    if (this.dpkDate.SelectedDate == null) break;
                    DateTime dp = this.dpkDate.SelectedDate.Value;
                    UInt16 year = Convert.ToUInt16(dp.Year);
                    byte month = Convert.ToByte(dp.Month);
                    byte day = Convert.ToByte(dp.Day);
                    // Packs the date into one 32-bit value: year in the upper 16 bits, month in
                    // bits 8 to 15, day in the low byte. Month 12 and day 31 give a low half of
                    // 0x0C1F.
                    objVal = Convert.ToUInt32((year << 16) + (month << 8) + day);
                    if (m_isSetAll)
                    {
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {

                                    isOn = await item.Value.IDWrite(ID_WR_CODE.DATE, item.Value.Data.lstIDDatabaseMap[4].Num_Private, objVal);
                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.维护日期设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        break;
                    }

                    isOn = await _cdx.IDWrite(ID_WR_CODE.DATE, _cdx.Data.lstIDDatabaseMap[4].Num_Private, objVal);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show(Properties.Resources.维护日期设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;

                // Module and axis must both parse as bytes (0 to 255); otherwise nothing happens.
                // Both are written together with the address type from map entry 5.
                case 5://地址
                    byte module, axis;
                    if (!byte.TryParse(txbModuleAddr.Text, out module) || !byte.TryParse(txbAxisAddr.Text, out axis)) break;
                    int mtype = txbType.SelectedIndex;
                    // Module is the high byte and axis the low byte: module 2 and axis 1 give
                    // 0x0201 = 513.
                    UInt16 uitemp = Convert.ToUInt16((module << 8) + axis);

                    // The type index goes into the upper 16 bits, so type 1 with the example above
                    // gives 65536 + 513 = 66049.
                    objVal = Convert.ToUInt32((mtype << 16) + uitemp);

                    if (m_isSetAll)
                    {
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {
                                    //全部设置时各轴保留自己的轴地址，只设置模块地址
                                    objVal = Convert.ToUInt32((mtype << 16) + (module << 8) + (byte)item.Value.Axis);
                                    // Each axis gets the shared module and type, but keeps its own
                                    // Axis value in the low byte.
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.ADDR, item.Value.Data.lstIDDatabaseMap[5].Num_Private, objVal);
                                    if (isOn)
                                    {
                                        strResult = Properties.Resources.成功;
                                        // The local Module is updated only after the device
                                        // accepts the write, so the in-memory address follows the
                                        // device.
                                        item.Value.Module = int.Parse(txbModuleAddr.Text);
                                    }
                                    else
                                        strResult = Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.从站地址设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        break;
                    }
                    // Single mode writes both addresses, and on success updates Module and Axis on
                    // _cdx; _axisNum keeps the value from construction.
                    isOn = await _cdx.IDWrite(ID_WR_CODE.ADDR, _cdx.Data.lstIDDatabaseMap[5].Num_Private, objVal);
                    if (isOn)
                    {
                        strResult = Properties.Resources.成功;
                        _cdx.Module = int.Parse(txbModuleAddr.Text);
                        _cdx.Axis = int.Parse(txbAxisAddr.Text);
                    }
                    else
                        strResult = Properties.Resources.失败;
                    MessageBox.Show(Properties.Resources.从站地址设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                    break;
                #region ID0
                // The code is built from the preview labels of whichever family panel is visible.
                // The panels are checked in the order default, CDRD, CDLD, CCR, then CDRA as the
                // final else.
                case 6://设备型号
                    if (spCDS7.Visibility == Visibility.Visible)
                    {
                        // The layout mirrors ConverToArray:
                        // series-current+voltage-encoder1+encoder2-net+option1+option2-option3.
                        strTemp = string.Format("{0}-{1}{2}-{3}{4}-{5}{6}{7}-{8}", labSeries.Content, labCurrent.Content, labVoltage.Content, labEncoder1.Content, labEncoder2.Content, labNetType.Content, labOption1.Content, labOption2.Content, cboOption3.Text);
                        // An empty label shortens the string, so any result under the 22-character
                        // parser minimum is refused.
                        if (strTemp.Length < 22)
                        {
                            MessageBox.Show(Properties.Resources.设备型号存在空项_请核查信息是否无误, Properties.Resources.操作提示, MessageBoxButton.OK);
                            break;
                        }

                        if (m_isSetAll)
                        {
                            foreach (var key in _mainWin.dic_CDX)
                            {
                                if (this._cdx.PortNumber == key.Key)
                                {
                                    foreach (var item in key.Value)
                                    {
                                        isOn = await item.Value.IDWrite(ID_WR_CODE.DEV_TYPE, item.Value.Data.lstIDDatabaseMap[0].Num_Private, strTemp);
                                        strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                        MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                    }
                                }
                            }

                            break;
                        }
                        isOn = await _cdx.IDWrite(ID_WR_CODE.DEV_TYPE, _cdx.Data.lstIDDatabaseMap[0].Num_Private, strTemp);

                        strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                        MessageBox.Show(Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);


                    }
                    else if (spCDRD.Visibility == Visibility.Visible)
                    {
                        string strAddinfo = ""; int k;
                        // Finds the first output-current entry that contains the chosen code and
                        // takes the text after the colon of the AdditionalInfo entry at the same
                        // index. This needs AdditionalInfo to be in the same order as
                        // AxisOutputCurrentType; without a match no suffix is added.
                        for (k = 0; k < _cdx.Data.DTypeCDRD[0].AxisOutputCurrentType.Count; k++)
                        {
                            if (_cdx.Data.DTypeCDRD[0].AxisOutputCurrentType[k].Contains(lbAxisNumCDRD.Content.ToString()))
                            {
                                strAddinfo = _cdx.Data.DTypeCDRD[0].AdditionalInfo[k].Split(':')[1];
                                break;
                            }
                        }
                        // When no custom number was typed, its label is hidden and "C00" is used
                        // in its place.
                        if (lbCustomNumCDRD.Visibility == Visibility.Visible)
                            strTemp = string.Format("{0}-{1}-{2}-{3}{4}-{5}", labSeriesCDRD.Content, lbAxisNumCDRD.Content, lbVoltageTypeCDRD.Content, lbEncoderTypeCDRD.Content, lbSafeBrakeCDRD.Content, lbCustomNumCDRD.Content);
                        else
                            strTemp = string.Format("{0}-{1}-{2}-{3}{4}-{5}", labSeriesCDRD.Content, lbAxisNumCDRD.Content, lbVoltageTypeCDRD.Content, lbEncoderTypeCDRD.Content, lbSafeBrakeCDRD.Content, "C00");

                        strTemp += strAddinfo;

                        // This branch writes to every axis in the port's group whether or not
                        // set-all mode is on. It also passes a text with the axis and the code as
                        // a fourth argument.
                        if (_mainWin.dic_CDX.ContainsKey(_cdx.PortNumber))
                        {
                            foreach (var item in _mainWin.dic_CDX[_cdx.PortNumber])
                            {
                                isOn = await item.Value.IDWrite(ID_WR_CODE.DEV_TYPE, item.Value.Data.lstIDDatabaseMap[0].Num_Private, strTemp, $"Axis:{item.Value.Axis},Content:{strTemp}");

                                strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                            }
                        }
                    }
                    else if (spCDLD.Visibility == Visibility.Visible)
                    {
                        #region 
                        string strAddinfo = ""; int k;
                        for (k = 0; k < _cdx.Data.DTypeCDRD[0].AxisOutputCurrentType.Count; k++)
                        {
                            if (_cdx.Data.DTypeCDRD[0].AxisOutputCurrentType[k].Contains(lbAxisNumCDLD.Content.ToString()))
                            {
                                strAddinfo = _cdx.Data.DTypeCDRD[0].AdditionalInfo[k].Split(':')[1];
                                break;
                            }
                        }
                        // Layout: series-current+E flag-voltage-encoder+brake-custom, followed by
                        // the additional-info suffix found above. It mirrors ConverToArrayCDLD.
                        strTemp = string.Format("{0}-{1}{2}-{3}-{4}{5}-{6}", this.labSeriesCDLD.Content, this.lbAxisNumCDLD.Content, this.lbEPCDLD.Content, this.lbVoltageTypeCDLD.Content, this.lbEncoderTypeCDLD.Content, this.lbSafeBrakeCDLD.Content, this.lbCustomNumCDLD.Content);
                        strTemp += strAddinfo;

                        if (_mainWin.dic_CDX.ContainsKey(_cdx.PortNumber))
                        {
                            foreach (var item in _mainWin.dic_CDX[_cdx.PortNumber])
                            {
                                isOn = await item.Value.IDWrite(ID_WR_CODE.DEV_TYPE, item.Value.Data.lstIDDatabaseMap[0].Num_Private, strTemp, $"Axis:{item.Value.Axis},Content:{strTemp}");

                                strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                            }
                        }

                        #endregion
                    }

                    else if (spCCR.Visibility == Visibility.Visible)
                    {
                        // Same suffix lookup as for CDRD, but from the CCR type table.
                        string strAddinfo = ""; int k;
                        for (k = 0; k < _cdx.Data.DTypeCCR[0].AxisOutputCurrentType.Count; k++)
                        {
                            if (_cdx.Data.DTypeCCR[0].AxisOutputCurrentType[k].Contains(lbAxisNumCCR.Content.ToString()))
                            {
                                strAddinfo = _cdx.Data.DTypeCCR[0].AdditionalInfo[k].Split(':')[1];
                                break;
                            }
                        }
                        if (lbCustomNumCCR.Visibility == Visibility.Visible)
                            strTemp = string.Format("{0}-{1}-{2}-{3}-{4}", labSeriesCCR.Content, lbAxisNumCCR.Content, lbVoltageTypeCCR.Content, lbBusTypeCCR.Content, lbCustomNumCCR.Content);
                        else
                            strTemp = string.Format("{0}-{1}-{2}-{3}-{4}", labSeriesCCR.Content, lbAxisNumCCR.Content, lbVoltageTypeCCR.Content, lbBusTypeCCR.Content, "C00");

                        strTemp += strAddinfo;

                        // In set-all mode every axis in the group is written, and all of them take
                        // Num_Private from this window's device map (entry 0), not their own.
                        if (m_isSetAll)
                        {
                            if (_mainWin.dic_CDX.ContainsKey(_cdx.PortNumber))
                            {
                                foreach (var item in _mainWin.dic_CDX[_cdx.PortNumber])
                                {
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.DEV_TYPE, _cdx.Data.lstIDDatabaseMap[0].Num_Private, strTemp);

                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }
                        else
                        {
                            isOn = await _cdx.IDWrite(ID_WR_CODE.DEV_TYPE, _cdx.Data.lstIDDatabaseMap[0].Num_Private, strTemp);

                            strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                            MessageBox.Show(Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                        }
                        strAddinfo = null;
                    }
                    else
                    {
                        #region 获得附加信息字符串

                        // The suffix stays null when the axis-number label has no entry in
                        // AddInfoCollection; string.Format then inserts nothing for it.
                        string strAddinfo = null;

                        // AddInfoCollection is keyed by the four-character axis code that
                        // cboCDRA_DropDownClosed puts in lbAxisNum.
                        if (_cdx?.Data?.DTypeCDRA[0]?.AddInfoCollection.ContainsKey($"{lbAxisNum?.Content}") == true)
                            strAddinfo = _cdx?.Data?.DTypeCDRA[0]?.AddInfoCollection[$"{lbAxisNum?.Content}"];
                        #endregion
                        // Layout: series-axis-voltage+power-encoder+brake-custom, with the suffix
                        // appended directly to the custom number. It mirrors ConverToArrayCDRA.
                        if (lbCustomNum.Visibility == Visibility.Visible)
                            strTemp = string.Format("{0}-{1}-{2}{3}-{4}{5}-{6}{7}", labSeriesCDRA?.Content, lbAxisNum?.Content, lbVoltageType?.Content, lbPowerType?.Content, lbEncoderType?.Content, lbSafeBrake?.Content, lbCustomNum?.Content, strAddinfo);
                        else
                        {
                            // Writes "C00" into the hidden label itself, so the default also shows
                            // in the preview after the click.
                            lbCustomNum.Content = "C00";
                            strTemp = string.Format("{0}-{1}-{2}{3}-{4}{5}-{6}{7}", labSeriesCDRA?.Content, lbAxisNum?.Content, lbVoltageType?.Content, lbPowerType?.Content, lbEncoderType?.Content, lbSafeBrake?.Content, lbCustomNum?.Content, strAddinfo);
                        }

                        if (m_isSetAll)
                        {
                            foreach (var key in _mainWin.dic_CDX)
                            {
                                if (this._cdx.PortNumber == key.Key)
                                {
                                    foreach (var item in key.Value)
                                    {
                                        isOn = await item.Value.IDWrite(ID_WR_CODE.DEV_TYPE, item.Value.Data.lstIDDatabaseMap[0].Num_Private, strTemp);

                                        strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                        MessageBox.Show(Properties.Res.Helper.轴 + item.Key + Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                    }
                                }
                            }

                            break;
                        }
                        else
                        {
                            isOn = await _cdx.IDWrite(ID_WR_CODE.DEV_TYPE, _cdx.Data.lstIDDatabaseMap[0].Num_Private, strTemp);

                            strResult = isOn ? Properties.Resources.成功 + "设备需要重新上电并重启软件。" : Properties.Resources.失败;
                            MessageBox.Show(Properties.Resources.设备类型设置 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                            strAddinfo = null;

                        }



                    }


                    break;
                #endregion
                // Hardware version is written from map entry 6 after all '\0' characters are
                // removed from the text.
                case 7://硬件版本
                    strTemp = this.txtHardwareVersion.Text.Replace("\0", "");
                    if (m_isSetAll)
                    {
                        strResult = string.Empty;
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {
                                    isOn = await item.Value.IDWrite(ID_WR_CODE.HARD_VER, item.Value.Data.lstIDDatabaseMap[6].Num_Private, strTemp);
                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    // Unlike the other set-all messages, this one adds 1 to the
                                    // group key.
                                    MessageBox.Show(Properties.Res.Helper.轴 + (item.Key + 1) + Properties.Res.Helper.硬件版本 + strResult
                                        , Properties.Resources.操作提示, MessageBoxButton.OK);
                                }
                            }
                        }

                        break;
                    }

                    isOn = await _cdx.IDWrite(ID_WR_CODE.HARD_VER, _cdx.Data.lstIDDatabaseMap[6].Num_Private, strTemp);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show(Properties.Res.Helper.硬件版本 + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);


                    break;
                // The MAC text is written exactly as typed, from map entry 22.
                case 8://Profinet MAC地址
                    strTemp = this.txtProfinetMACAdress.Text;
                    if (m_isSetAll)
                    {
                        foreach (var key in _mainWin.dic_CDX)
                        {
                            if (this._cdx.PortNumber == key.Key)
                            {
                                foreach (var item in key.Value)
                                {

                                    isOn = await item.Value.IDWrite(ID_WR_CODE.PROFINET_MACADDR, item.Value.Data.lstIDDatabaseMap[22].Num_Private, strTemp);

                                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                                    MessageBox.Show(Properties.Res.Helper.轴 + item.Key + "PROFINET MAC Adr:" + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);

                                }
                            }
                        }

                        break;
                    }

                    isOn = await _cdx.IDWrite(ID_WR_CODE.PROFINET_MACADDR, _cdx.Data.lstIDDatabaseMap[22].Num_Private, strTemp);

                    strResult = isOn ? Properties.Resources.成功 : Properties.Resources.失败;
                    MessageBox.Show("PROFINET MAC Adr:" + strResult, Properties.Resources.操作提示, MessageBoxButton.OK);
                    break;

            }
            #endregion
        }

        /// <summary>
        /// Any selection change takes the same path as closing the drop-down, so the preview is
        /// refreshed both ways.
        /// </summary>
        private void cbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbo_DropDownClosed(sender, null);
        }
        /// <summary>
        /// 控件的事件响应合并
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbo_DropDownClosed(object sender, EventArgs e)
        {
            // Refreshes preview labels for the default panel. Items are "code:description"
            // strings, and each label shows the part before the first colon.
            ComboBox cbo = sender as ComboBox;
            if (cbo == null) return;
            int i = 0;
            List<string> ls;
            switch (cbo.Name)
            {
                case "cboEncoder1":
                    // Only for the first series: the choice in Encoder1 decides which Encoder2
                    // entries are offered, always taken from DType[0].
                    if (cboSeries.SelectedIndex == 0)
                    {
                        ls = new List<string>();
                        // When Encoder1 is not the first item and its text has no "HL", only
                        // Encoder2[0] is offered; otherwise every entry except the first is
                        // offered.
                        if (cboEncoder1.SelectedIndex != 0 && (!cboEncoder1.SelectedItem.ToString().Contains("HL")))
                        {
                            ls.Add(_cdx.Data.DType[0].Encoder2[0]);
                        }
                        else
                        {
                            for (i = 1; i < _cdx.Data.DType[0].Encoder2.Count; i++)
                            {
                                ls.Add(_cdx.Data.DType[0].Encoder2[i]);
                            }
                        }

                        // Setting a new list and clearing the selection forces Encoder2 to be
                        // picked again, so an earlier incompatible choice cannot stay.
                        cboEncoder2.ItemsSource = ls;
                        cboEncoder2.SelectedValue = null;
                    }
                    labEncoder1.Content = cboEncoder1.SelectedValue?.ToString().Split(':')[0];
                    break;

                default:
                    // Rebuilds every default-panel label from the current selections; a box with
                    // no selection gives a null label.
                    labSeries.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
                    labCurrent.Content = cboCurrent.SelectedValue?.ToString().Split(':')[0];
                    labVoltage.Content = cboVoltage.SelectedValue?.ToString().Split(':')[0];
                    labEncoder1.Content = cboEncoder1.SelectedValue?.ToString().Split(':')[0];
                    labEncoder2.Content = cboEncoder2.SelectedValue?.ToString().Split(':')[0];
                    labNetType.Content = cboNetType.SelectedValue?.ToString().Split(':')[0];
                    labOption1.Content = cboOption1.SelectedValue?.ToString().Split(':')[0];
                    labOption2.Content = cboOption2.SelectedValue?.ToString().Split(':')[0];
                    labOption3.Content = cboOption3.Text;
                    break;
            }
        }

        /// <summary>
        /// Collapses the previously remembered section when a different one opens, so Btn_Click
        /// normally finds exactly one expanded section.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = sender as Expander;
            if (selExpander != null && selExpander != exp)
                selExpander.IsExpanded = false;
            selExpander = exp;
        }

        /// <summary>
        /// Returns focus to the owner window after this dialog closes.
        /// </summary>
        private void WinClosed(object sender, EventArgs e)
        {
            Window win = sender as Window;
            if (win == null) return;
            _mainWin.Activate();
        }

        /// <summary>
        /// Keeps the free-text option label equal to the typed text as the user types.
        /// </summary>
        private void cboOption3_TextChanged(object sender, TextChangedEventArgs e)
        {
            labOption3.Content = cboOption3.Text;
        }

        private void cboSeries_DropDownClosed(object sender, EventArgs e)
        {
        }

        #region CDRA

        /// <summary>
        /// Refreshes the CDRA preview labels. The axis code takes the first four characters of the
        /// item instead of the part before the colon.
        /// </summary>
        private void cboCDRA_DropDownClosed(object sender, EventArgs e)
        {
            labSeries.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
            if (cboAxisNum.SelectedValue != null)
                lbAxisNum.Content = cboAxisNum.SelectedValue.ToString().Substring(0, 4);
            lbPowerType.Content = cboPowerType.SelectedValue?.ToString().Split(':')[0];
            lbVoltageType.Content = cboVoltageType.SelectedValue?.ToString().Split(':')[0];
            lbEncoderType.Content = cboEncoderType.SelectedValue?.ToString().Split(':')[0];
            lbSafeBrake.Content = cboSafeBrake.SelectedValue?.ToString().Split(':')[0];
        }

        /// <summary>
        /// Forwards to the drop-down handler so a change by keyboard or code also updates the
        /// labels.
        /// </summary>
        private void cboCDRA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboCDRA_DropDownClosed(sender, e);
        }

        /// <summary>
        /// Switches the visible editor to match the chosen series, loads that family's option
        /// lists, and clears the old selections and labels so no codes from another series remain.
        /// </summary>
        private void cboSeries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = cboSeries.SelectedIndex;
            // SelectedIndex is -1 when the items are cleared or nothing is chosen; nothing is
            // changed then.
            if (index < 0) return;
            // The families are tested in the order CDRA, CDRD, CDLD, CCR; a series text that
            // contains more than one name takes the first branch that matches.
            if ((string)cboSeries.SelectedItem != null && ((string)cboSeries.SelectedItem).Contains("CDRA"))
            {
                spCDS7.Visibility = Visibility.Collapsed;
                this.spCDSProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRA.Visibility = Visibility.Visible;
                spCDRAProductNumDisp.Visibility = Visibility.Visible;
                spCDRD.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Collapsed;
                this.spCCRProductNumDisp.Visibility = Visibility.Collapsed;

                // The family lists always come from the first entry of their table, whichever
                // series in the family is chosen.
                cboAxisNum.ItemsSource = _cdx.Data.DTypeCDRA[0].AxisNum;
                cboPowerType.ItemsSource = _cdx.Data.DTypeCDRA[0].PowerType;
                cboVoltageType.ItemsSource = _cdx.Data.DTypeCDRA[0].VoltageLeval;
                cboEncoderType.ItemsSource = _cdx.Data.DTypeCDRA[0].EncoderType;
                cboSafeBrake.ItemsSource = _cdx.Data.DTypeCDRA[0].SafeBrake;

                // Clearing the selections here means Init must select the family codes after the
                // series, not before.
                cboAxisNum.SelectedValue = null;
                cboPowerType.SelectedValue = null;
                cboVoltageType.SelectedValue = null;
                cboEncoderType.SelectedValue = null;
                cboSafeBrake.SelectedValue = null;

                labSeriesCDRA.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
                lbAxisNum.Content = "";
                lbPowerType.Content = "";
                lbVoltageType.Content = "";
                lbEncoderType.Content = "";
                lbSafeBrake.Content = "";
                lbCustomNum.Content = "";

            }
            else if ((string)cboSeries.SelectedItem != null && ((string)cboSeries.SelectedItem).Contains("CDRD"))
            {
                spCDS7.Visibility = Visibility.Collapsed;
                this.spCDSProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRD.Visibility = Visibility.Visible;
                spCDRDProductNumDisp.Visibility = Visibility.Visible;
                spCCR.Visibility = Visibility.Collapsed;
                this.spCCRProductNumDisp.Visibility = Visibility.Collapsed;

                cboAxisOutputCurrentType.ItemsSource = _cdx.Data.DTypeCDRD[0].AxisOutputCurrentType;
                cboVoltageTypeCDRD.ItemsSource = _cdx.Data.DTypeCDRD[0].VoltageLeval;
                cboEncoderTypeCDRD.ItemsSource = _cdx.Data.DTypeCDRD[0].EncoderType;
                cboSafeBrakeCDRD.ItemsSource = _cdx.Data.DTypeCDRD[0].SafeBrake;

                cboAxisOutputCurrentType.SelectedValue = null;
                cboVoltageTypeCDRD.SelectedValue = null;
                cboEncoderTypeCDRD.SelectedValue = null;
                cboSafeBrakeCDRD.SelectedValue = null;

                labSeriesCDRD.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
                lbAxisNumCDRD.Content = "";
                lbVoltageTypeCDRD.Content = "";
                lbEncoderTypeCDRD.Content = "";
                lbSafeBrakeCDRD.Content = "";
                lbCustomNumCDRD.Content = "";
            }
            else if ((string)cboSeries.SelectedItem != null && ((string)cboSeries.SelectedItem).Contains("CDLD"))
            {
                // For CDLD only the series label is updated; the panel and its lists are set up in
                // Init.
                this.labSeriesCDLD.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
            }
            else if ((string)cboSeries.SelectedItem != null && ((string)cboSeries.SelectedItem).Contains("CCR"))
            {
                spCDS7.Visibility = Visibility.Collapsed;
                this.spCDSProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRD.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Visible;
                this.spCCRProductNumDisp.Visibility = Visibility.Visible;

                cboAxisOutputCurrentTypeCCR.ItemsSource = _cdx.Data.DTypeCCR[0].AxisOutputCurrentType;
                cboVoltageTypeCCR.ItemsSource = _cdx.Data.DTypeCCR[0].VoltageLeval;
                cboBusTypeCCR.ItemsSource = _cdx.Data.DTypeCCR[0].NetType;

                cboAxisOutputCurrentTypeCCR.SelectedValue = null;
                cboVoltageTypeCCR.SelectedValue = null;
                cboBusTypeCCR.SelectedValue = null;

                labSeriesCCR.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
                lbAxisNumCCR.Content = "";
                lbVoltageTypeCCR.Content = "";
                lbBusTypeCCR.Content = "";
                lbCustomNumCCR.Content = "";
            }
            else
            {
                spCDS7.Visibility = Visibility.Visible;
                this.spCDSProductNumDisp.Visibility = Visibility.Visible;
                spCDRA.Visibility = Visibility.Collapsed;
                spCDRAProductNumDisp.Visibility = Visibility.Collapsed;
                spCDRD.Visibility = Visibility.Collapsed;
                spCDRDProductNumDisp.Visibility = Visibility.Collapsed;
                spCCR.Visibility = Visibility.Collapsed;
                this.spCCRProductNumDisp.Visibility = Visibility.Collapsed;

                // The default panel uses the selected index directly. This matches Init, which
                // filled cboSeries from DType in the same order when no family name was in dbName.
                cboCurrent.ItemsSource = _cdx.Data.DType[index].Current;
                cboVoltage.ItemsSource = _cdx.Data.DType[index].Voltage;
                cboEncoder1.ItemsSource = _cdx.Data.DType[index].Encoder1;
                cboEncoder2.ItemsSource = _cdx.Data.DType[index].Encoder2;
                cboNetType.ItemsSource = _cdx.Data.DType[index].NetType;
                cboOption1.ItemsSource = _cdx.Data.DType[index].Option1;
                cboOption2.ItemsSource = _cdx.Data.DType[index].Option2;

                cboCurrent.SelectedValue = null;
                cboVoltage.SelectedValue = null;
                cboEncoder1.SelectedValue = null;
                cboEncoder2.SelectedValue = null;
                cboNetType.SelectedValue = null;
                cboOption1.SelectedValue = null;
                cboOption2.SelectedValue = null;
                labSeries.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
                labCurrent.Content = "";
                labVoltage.Content = "";
                labEncoder1.Content = "";
                labEncoder2.Content = "";
                labNetType.Content = "";
                labOption1.Content = "";
                labOption2.Content = "";
                labOption3.Content = "";
            }
        }

        /// <summary>
        /// Checks the CDRA custom number as it is typed. A first character other than an upper-case
        /// C clears the box and hides the preview; otherwise the label mirrors the text, which is
        /// cut to three characters.
        /// </summary>
        private void TbCustomNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb.Text.Length >= 1 && tb.Text.Substring(0, 1) != "C")
            {
                MessageBox.Show(Properties.Res.Helper.定制号必须以大写C开头请重新输入);
                // Clearing the text raises TextChanged again, and the empty-text branch of that
                // second call hides the labels once more.
                tb.Text = "";
                lbCustomNum.Content = "";
                lbCustomNum.Visibility = Visibility.Collapsed;
                lbLast.Visibility = Visibility.Collapsed;
                return;
            }

            if (tb.Text != "")
            {
                lbCustomNum.Visibility = Visibility.Visible;
                lbLast.Visibility = Visibility.Visible;
                lbCustomNum.Content = tb.Text;
            }
            else
            {
                lbCustomNum.Visibility = Visibility.Collapsed;
                lbLast.Visibility = Visibility.Collapsed;
                lbCustomNum.Content = "";
            }

            // Cutting the text also raises TextChanged again. Typing "C123" first shows "C123",
            // then the text becomes "C12" and the second call shows "C12" in the label.
            if (tb.Text.Length > 3)
            {
                tb.Text = tb.Text.Substring(0, 3);
            }

        }

        /// <summary>
        /// The same C-prefix and three-character rules as TbCustomNum_TextChanged, applied to the
        /// CDRD custom number and its labels.
        /// </summary>
        private void TbCustomNumCDRD_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb.Text.Length >= 1 && tb.Text.Substring(0, 1) != "C")
            {
                MessageBox.Show(Properties.Res.Helper.定制号必须以大写C开头请重新输入);
                tb.Text = "";
                lbCustomNumCDRD.Content = "";
                lbCustomNumCDRD.Visibility = Visibility.Collapsed;
                lbLastCDRD.Visibility = Visibility.Collapsed;
                return;
            }

            if (tb.Text != "")
            {
                lbCustomNumCDRD.Visibility = Visibility.Visible;
                lbLastCDRD.Visibility = Visibility.Visible;
                lbCustomNumCDRD.Content = tb.Text;
            }
            else
            {
                lbCustomNumCDRD.Visibility = Visibility.Collapsed;
                lbLastCDRD.Visibility = Visibility.Collapsed;
                lbCustomNumCDRD.Content = "";
            }

            if (tb.Text.Length > 3)
            {
                tb.Text = tb.Text.Substring(0, 3);
            }

        }
        #endregion
        /// <summary>
        /// The pattern is not anchored at the start, so it only checks that the string ends in one
        /// or more digits: "ab1" gives true and "12a" gives false.
        /// </summary>
        private bool IsDecimal(string str)
        {
            if (Regex.IsMatch(str, @"[0-9]+$"))
                return true;
            return false;
        }
        #region CDRD
        /// <summary>
        /// Forwards to the drop-down handler so every way of changing a CDRD box refreshes the
        /// preview.
        /// </summary>
        private void cboCDRD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboCDRD_DropDownClosed(sender, e);
        }

        /// <summary>
        /// Refreshes the CDRD preview. The output-current code is the first four characters of the
        /// item, which is the text the Btn_Click suffix lookup searches for.
        /// </summary>
        private void cboCDRD_DropDownClosed(object sender, EventArgs e)
        {
            labSeriesCDRD.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
            if (cboAxisOutputCurrentType.SelectedValue != null)
                lbAxisNumCDRD.Content = cboAxisOutputCurrentType.SelectedValue.ToString().Substring(0, 4);
            lbVoltageTypeCDRD.Content = cboVoltageTypeCDRD.SelectedValue?.ToString().Split(':')[0];
            lbEncoderTypeCDRD.Content = cboEncoderTypeCDRD.SelectedValue?.ToString().Split(':')[0];
            lbSafeBrakeCDRD.Content = cboSafeBrakeCDRD.SelectedValue?.ToString().Split(':')[0];
        }
        #endregion

        #region cboCCR

        /// <summary>
        /// Refreshes the CCR preview in the same way, taking the first four characters for the
        /// output-current code.
        /// </summary>
        private void cboCCR_DropDownClosed(object sender, EventArgs e)
        {
            labSeriesCCR.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
            if (cboAxisOutputCurrentTypeCCR.SelectedValue != null)
                lbAxisNumCCR.Content = cboAxisOutputCurrentTypeCCR.SelectedValue.ToString().Substring(0, 4);
            lbVoltageTypeCCR.Content = cboVoltageTypeCCR.SelectedValue?.ToString().Split(':')[0];
            lbBusTypeCCR.Content = cboBusTypeCCR.SelectedValue?.ToString().Split(':')[0];

        }

        /// <summary>
        /// Forwards CCR selection changes to the drop-down handler.
        /// </summary>
        private void cboCCR_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboCCR_DropDownClosed(sender, e);
        }
        /// <summary>
        /// The same C-prefix and three-character rules, applied to the CCR custom number and its
        /// labels.
        /// </summary>
        private void TbCustomNumCCR_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb.Text.Length >= 1 && tb.Text.Substring(0, 1) != "C")
            {
                MessageBox.Show(Properties.Res.Helper.定制号必须以大写C开头请重新输入);
                tb.Text = "";
                lbCustomNumCCR.Content = "";
                lbCustomNumCCR.Visibility = Visibility.Collapsed;
                lbLastCCR.Visibility = Visibility.Collapsed;
                return;
            }

            if (tb.Text != "")
            {
                lbCustomNumCCR.Visibility = Visibility.Visible;
                lbLastCCR.Visibility = Visibility.Visible;
                lbCustomNumCCR.Content = tb.Text;
            }
            else
            {
                lbCustomNumCCR.Visibility = Visibility.Collapsed;
                lbLastCCR.Visibility = Visibility.Collapsed;
                lbCustomNumCCR.Content = "";
            }

            if (tb.Text.Length > 3)
            {
                tb.Text = tb.Text.Substring(0, 3);
            }


        }
        #endregion

        /// <summary>
        /// Mirrors the CDRD custom number into its label, with no C-prefix check and no length
        /// limit.
        /// </summary>
        private void tbCustomNumCDRD_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb.Text != "")
            {
                lbCustomNumCDRD.Visibility = Visibility.Visible;
                lbLastCDRD.Visibility = Visibility.Visible;
                lbCustomNumCDRD.Content = tb.Text;
            }
            else
            {
                lbCustomNumCDRD.Visibility = Visibility.Collapsed;
                lbLastCDRD.Visibility = Visibility.Collapsed;
                lbCustomNumCDRD.Content = "";
            }
        }

        private void cboCDLD_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void cboCDLD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// The E-flag items are content controls, so the label takes their Content rather than
        /// splitting a string. Index 0 is the item Init picks for "E".
        /// </summary>
        private void cboEPCDLD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.lbEPCDLD.Content = (((ContentControl)this.cboEPCDLD.SelectedItem).Content);
        }

        /// <summary>
        /// The CDLD custom label takes the trimmed text as it is; no prefix or length rule is
        /// applied.
        /// </summary>
        private void tbCustomNumCDLD_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            this.lbCustomNumCDLD.Content = tbCustomNumCDLD.Text.Trim();
        }

        /// <summary>
        /// Takes the first three characters of the code, the same width ConverToArrayCDLD puts in
        /// slot 1.
        /// </summary>
        private void cboAxisOutputCurrentTypeCDLD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbAxisNumCDLD.Content = cboAxisOutputCurrentTypeCDLD.SelectedItem.ToString().Split(':')[0].Substring(0, 3);
        }

        /// <summary>
        /// Copies the voltage code, the part before the colon, into the CDLD preview.
        /// </summary>
        private void cboVoltageTypeCDLD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbVoltageTypeCDLD.Content = cboVoltageTypeCDLD.SelectedItem.ToString().Split(':')[0];
        }

        /// <summary>
        /// Copies the encoder code, the part before the colon, into the CDLD preview.
        /// </summary>
        private void cboEncoderTypeCDLD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbEncoderTypeCDLD.Content = cboEncoderTypeCDLD.SelectedItem.ToString().Split(':')[0];
        }

        /// <summary>
        /// Copies the safe-brake code, the part before the colon, into the CDLD preview.
        /// </summary>
        private void cboSafeBrakeCDLD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lbSafeBrakeCDLD.Content = cboSafeBrakeCDLD.SelectedItem.ToString().Split(':')[0];
        }
    }
}
