/*
 * Provides a test window for sending single commands to a drive over a serial port and showing
 * what went out and what came back. The constructor fills the port list and the list of command
 * names. Double-clicking a command builds one input row per parameter of the matching public
 * method on the drive object, found by reflection. Send passes the command name and the method
 * name stored in the text box's Tag to DoCommand. DoCommand reads the inputs back by position from
 * lsCtrls, awaits the drive call, and then shows the drive's transmit/receive logs. A command must
 * be chosen before Send does anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Windows.Controls;
using DorveDor;
using DriveMaster.Properties;
using System.Reflection;
using NLog;
using static DorveDor.Enums;
using static CommunicationProtocol;


namespace DriveMaster
{
    /// <summary>
    /// WinCmdTest.xaml 的交互逻辑
    /// </summary>
    public partial class WinCmdTest : Window
    {
        /// <summary>
        /// Owning main window; used to wait for the drive to come back after a software reset.
        /// </summary>
        public MainWindow _main;
        /// <summary>
        /// Drive object shared with the main window, so opening, closing and auto-read changes made
        /// here also affect the main window.
        /// </summary>
        public DorveDor _cdx;
        /// <summary>
        /// Input controls in the order they were created: one per scalar parameter and one per row
        /// of an array parameter. DoCommand reads them by fixed index, so that order must match the
        /// layout each command case expects.
        /// </summary>
        public List<System.Windows.Controls.Control> lsCtrls = new List<System.Windows.Controls.Control>();


        /// <summary>
        /// Takes the drive object from the main window and syncs the port controls with the drive's
        /// current connection state.
        /// </summary>
        public WinCmdTest(MainWindow main)
        {
            InitializeComponent();
            _main = main;
            _cdx = main.CDX;

            // When the drive is online, the title shows the ID remark and a 1-based axis number,
            // so Axis 0 appears as 1. Otherwise the axis is shown as unknown.
            if (_cdx.isDriveProOnLine)
            {
                Title = Properties.Resources.命令测试 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号+(_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                Title = Properties.Resources.命令测试 + " [" + Properties.Res.Helper.轴号 + "???]";
            }

            // The first port is selected by default. If the drive is already open, its own port
            // name is selected instead, and the combo is locked so the port can't change while
            // connected.
            cboPort.ItemsSource = SerialPort.GetPortNames();
            if (cboPort.Items.Count > 0)
            {
                cboPort.SelectedIndex = 0;
            }

            if (_cdx.IsOpen) cboPort.SelectedValue = _cdx.PortName;
            rectStatus.Fill = _cdx.IsOpen ? System.Windows.Media.Brushes.GreenYellow : System.Windows.Media.Brushes.LightGray;
            cboPort.IsEnabled = !_cdx.IsOpen;
            btnOpen.Content = _cdx.IsOpen ? "Close" : "Open";

            // Command names come straight from the CMD enum, so CreateParamererControls can parse
            // the selected name back into a CMD value.
            lsCmds.ItemsSource = Enum.GetNames(typeof(CMD));

            // Auto-reading always starts unpaused when this window opens, and the checkbox is set
            // to match.
            _cdx.PauseAutoRead = false;
            chkAutoRead.IsChecked = _cdx.PauseAutoRead;
        }
        /// <summary>
        /// Clears the pause on close, so the main window's auto-reading resumes even if it was left
        /// paused here.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _cdx.PauseAutoRead = false;
        }

        /// <summary>
        /// A checked box pauses the drive's automatic reads so they don't interleave with manual
        /// commands.
        /// </summary>
        private void chkAutoRead_Click(object sender, RoutedEventArgs e)
        {
            _cdx.PauseAutoRead = chkAutoRead.IsChecked == true;
        }
        /// <summary>
        /// Toggles the connection. Closing is followed by UnSubscription and opening by
        /// Subscription, mirroring each other. The indicators are refreshed afterwards from the
        /// real IsOpen value, so a failed open still shows "Open" and a grey status.
        /// </summary>
        private async void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            int port = 0;
            if (_cdx.IsOpen)
            {
                await _cdx.CloseCOM(false);
                _cdx.UnSubscription();
            }
            else
            {
                if (cboPort.SelectedValue == null) return;
                // Drops the first three characters ("COM12" becomes "12") and rebuilds the name
                // from the number. If the rest is not an integer, TryParse leaves port at 0.
                int.TryParse(cboPort.SelectedValue.ToString().Remove(0, 3), out port);
                await _cdx.OpenCOM( string.Format("COM{0}", port) );
                _cdx.Subscription();
            }

            rectStatus.Fill = _cdx.IsOpen ? System.Windows.Media.Brushes.GreenYellow : System.Windows.Media.Brushes.LightGray;
            cboPort.IsEnabled = !_cdx.IsOpen;
            btnOpen.Content = _cdx.IsOpen ? "Close" : "Open";
        }

        /// <summary>
        /// Rebuilds the input area only when an item is actually selected under the double-click.
        /// </summary>
        private void lsCmds_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (lsCmds.SelectedIndex < 0) return;
            CreateParamererControls(lsCmds.SelectedValue.ToString());

        }

        /// <summary>
        /// Any exception from DoCommand is shown in a message box instead of escaping the async
        /// void handler. This includes an unknown command name, a control at an index that isn't
        /// the expected ComboBox/TextBox, or too few controls.
        /// </summary>
        private async void btnSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag holds the method name set by CreateParamererControls and is null until a
                // command has been double-clicked. Passing "" then makes DoCommand return false
                // without sending anything.
                if (txtMethodName.Tag == null)
                {
                    await DoCommand(txtMethodName.Text.ToString(), "");
                }
                else
                {
                    await DoCommand(txtMethodName.Text.ToString(), txtMethodName.Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Maps the command to the name of a public method on the drive object. It then creates a
        /// label and an input for each of that method's parameters, in declaration order, and
        /// records the inputs in lsCtrls.
        /// </summary>
        private void CreateParamererControls(string cmd)
        {

            string name = "";
            int len = 0;
            // len is the number of rows generated for each array parameter. It stays 0 for
            // commands whose case doesn't set it, so their array parameters get no input rows.
            bool is_array = false;

            // The text comes from Enum.GetNames(CMD), so parsing normally succeeds. Commands
            // without a case here return before anything in the window changes.
            Enum.TryParse(cmd, out CMD ecmd);
            switch (ecmd)
            {
                case CMD.ID_RD:
                    name = "IDRead";
                    break;
                case CMD.ALM_HIS_RD:
                    name = "AlarmHistoryRead";
                    break;
                case CMD.ALM_HIS_CLR:
                    name = "AlarmHistoryClear";
                    break;
                case CMD.FAULT_TRACE_CONFIGURE:
                    name = "FaultTraceConfiguer";
                    len = 12;
                    break;
                case CMD.SEARCH:
                    name = "Search";
                    break;
                case CMD.SOFTWARE_RESET:
                    name = "SoftwareReset";
                    break;
                case CMD.ID_WR:
                    name = "IDWrite";
                    break;
                case CMD.DEBUG_RD:
                    name = "DebugRead";
                    len = 16;
                    break;
                case CMD.DEBUG_WR:
                    name = "DebugWrite";
                    break;
                case CMD.TRACE_CONFIGURE:
                    name = "TraceConfigure";
                    len = 8;
                    break;
                case CMD.TRACE_START:
                    name = "TraceStart";
                    break;
                case CMD.OBJECT_RD:
                    name = "ObjectRead";
                    break;
                case CMD.PDO_OBJ_RD:
                    name = "PDO_ObjectRead";
                    break;
                case CMD.EEPROM_RW:
                    name = "EepromReadOrWrite";
                    break;
                case CMD.FW_PROGRAM:
                    name = "FirmwareBurn";
                    break;
                case CMD.SERVO_CMD:
                    name = "ServoCommand";
                    break;
                case CMD.ENCODER_CMD:
                    name = "EncoderOperation";
                    break;
                case CMD.MONITOR:
                    name = "Monitor";
                    len = 30;
                    break;
                case CMD.SVPRM_RD:
                    name = "ServoParamaterRead";
                    len = 10;
                    break;
                case CMD.SVPRM_WR:
                    name = "ServoParamaterWrite";
                    break;
                case CMD.TEST_RD:
                    name = "TestRead";
                    break;
                case CMD.TEST_WR:
                    name = "TestWrite";
                    break;
                case CMD.SVPRM_INIT:
                    name = "ServoParameterInit";
                    break;
                case CMD.ADCAL_RD:
                    name = "AdcalRead";
                    break;
                case CMD.ADCAL_WR:
                    name = "AdcalWrite";
                    break;
                case CMD.CONNECT:
                    name = "Connect";
                    break;
                case CMD.OBJECT_WR:
                    name = "ObjectWrite";
                    len = 16;
                    break;
                case CMD.MOTOR_PRM_ESTIMATE:
                    name = "MotorParameterEstimate";
                    len = 8;
                    break;
                case CMD.DO_CTRL:
                    name = "DigitalOutputControl";
                    break;
                case CMD.VER_RD:
                    name = "VersionRead";
                    break;
                case CMD.ALARM_CFG:
                    name = "AlarmConfig";
                    break;
                case CMD.TRIAL_RUN:
                    name = "TrialRun";
                    break;
                case CMD.SYSTEM_PRM_IDENTIFY:
                    name = "ParamIdentify";
                    break;
                case CMD.BLOCK_DATA_READ:
                    name = "BlockDataRead";
                    break;
                default: return;
            }
            // Looks up a public instance method with exactly this name. If none exists, the name
            // and Tag are still set but no inputs are created.
            Type methodType = _cdx.GetType();
            MethodInfo method = methodType.GetMethod(name);

            txtMethodName.Text = ecmd.ToString();
            txtMethodName.Tag = name;
            // Clearing both together keeps lsCtrls in step with the rows on screen, so stale
            // controls from a previous command can't shift the indexes DoCommand uses.
            lsCtrls.Clear();
            spInput.Children.Clear();

            if (method != null) //防止没有运算方法
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters == null) return; //防止没有参数 

                foreach (var parameter in parameters)
                {

                    // Recognises arrays by their type name, for example "UInt16[]".
                    is_array = parameter.ParameterType.Name.Contains("[]");

                    // A scalar gets one row and an array gets len rows. With DEBUG_RD (len 16),
                    // each array parameter yields 16 rows, labelled name[0] to name[15].
                    for (int i = 0; i < (is_array ? len : 1); i++)
                    {

                        StackPanel sp = new StackPanel
                        {
                            Orientation = System.Windows.Controls.Orientation.Horizontal,
                            Margin = new System.Windows.Thickness(2)
                        };

                        // The underscore is doubled because WPF treats a single underscore in
                        // Label content as an access-key marker and would hide it.
                        Label lbl = new Label
                        {
                            Content = parameter.Name.Replace("_", "__"),
                            Width = 120,
                            Padding = new System.Windows.Thickness(0),
                            Margin = new System.Windows.Thickness(0, 0, 5, 0),
                            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right,
                            VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                        };

                        if (is_array) lbl.Content = parameter.Name + "[" + i.ToString() + "]";

                        sp.Children.Add(lbl);

                        // Enum parameters get a ComboBox of the enum's names, with the first one
                        // preselected. DoCommand parses the shown text back into the enum, or for
                        // some commands casts SelectedIndex.
                        if (parameter.ParameterType.IsEnum)
                        {
                            ComboBox cbo = new ComboBox
                            {
                                Width = 85,
                                ItemsSource = parameter.ParameterType.GetEnumNames(),
                                SelectedIndex = 0
                            };


                            sp.Children.Add(cbo);
                            lsCtrls.Add(cbo);
                        }
                        else
                        {
                            // Other parameters get a free-text box. DoCommand converts its text
                            // with ConvValue, so decimal, 0x hex and 0b binary are all accepted.
                            TextBox tb = new TextBox
                            {
                                Width = 85,
                                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
                                VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                            };
                            sp.Children.Add(tb);
                            lsCtrls.Add(tb);
                        }

                        spInput.Children.Add(sp);
                    }
                }
            }
        }



        /// <summary>
        /// Rebuilds the typed arguments for the chosen command from lsCtrls by fixed index and
        /// awaits the matching drive call. It then shows byte counts, hex frames and decoded values
        /// from the drive's logs. It returns false when nothing was sent and true otherwise.
        /// </summary>
        public async Task<bool> DoCommand(string cmdName, string funcName)
        {
            if (cmdName == null || cmdName.Length == 0) return false;
            if (funcName == "") return false;

            // Enum.Parse throws for a name outside CMD, and btnSend_Click catches and displays
            // that exception.
            CMD cmd = (CMD)Enum.Parse(typeof(CMD), cmdName);
            string val = "";

            switch (cmd)
            {
                case CMD.ID_RD:
                    await _cdx.IDRead();
                    break;
                case CMD.ALM_HIS_RD:
                    // For ComboBox inputs, the text is an enum name. If TryParse fails, the out
                    // value becomes the enum's default (0) and the call still goes ahead.
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out HIS_CODE his_code);
                    await _cdx.AlarmHistoryRead(his_code);
                    break;
                case CMD.ALM_HIS_CLR:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out ALM_CLR_CODE hisErr);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out ALM_CLR_CODE detHisErr);
                    Enum.TryParse(((ComboBox)lsCtrls[2]).Text, out ALM_CLR_CODE errNum);

                    await _cdx.AlarmHistoryClear(hisErr, detHisErr, errNum);
                    break;
                case CMD.FAULT_TRACE_CONFIGURE:
                    // Expected layout: [0] read/write combo, [1] sample time, [2]..[13] the twelve
                    // channel selections. ChanAddr is passed as a fresh 14-element zero array.
                    ushort[] IsChnSel = new ushort[12];
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out CFG_RW cfg_rw);
                    ushort sampletime = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    for (int i = 0; i <= 11; i++) IsChnSel[i] = (ushort)ConvValue(((TextBox)lsCtrls[2 + i]).Text);
                    uint[] ChanAddr = new uint[14];
                    var rvalues = await _cdx.FaultTraceConfiguer(cfg_rw, sampletime, IsChnSel, ChanAddr);

                    // The second returned element replaces the local selection array; the cast
                    // throws if it is not a ushort[].
                    IsChnSel = (ushort[])rvalues[1];
                    break;
                case CMD.SEARCH:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out SEARCH_CODE code);
                    await _cdx.Search(code);
                    break;
                case CMD.SOFTWARE_RESET:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out SWR_CTRL swr_ctrl);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out SWR_CPU swr_cpu);
                    await _cdx.SoftwareReset(swr_ctrl, swr_cpu);
                    // After the reset command, waits on the main window using the 1-based axis
                    // number.
                    await _main.WaitSoftwareReset(_cdx.Axis + 1);
                    break;
                case CMD.ID_WR:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out ID_WR_CODE id_wr_code);

                    val = ((TextBox)lsCtrls[1]).Text;
                    int buf_privateNum = 0;
                    object idval;
                    // Text-type ID fields are sent as the raw string, while DATE and ADDR are
                    // converted to int with ConvValue. An unmatched code sends 0 and uses database
                    // map entry 0.
                    switch (id_wr_code)
                    {
                        case ID_WR_CODE.DEVNAME: buf_privateNum = (int)ID_PRIVATENUM.DEVNAME; idval = val; break;     //DevName.
                        case ID_WR_CODE.HARD_VER: buf_privateNum = (int)ID_PRIVATENUM.HARD_VER; idval = val; break;   //HardVer.
                        case ID_WR_CODE.SN: buf_privateNum = (int)ID_PRIVATENUM.SN; idval = val; break;               //SN.
                        case ID_WR_CODE.REMARK: buf_privateNum = (int)ID_PRIVATENUM.REMARK; idval = val; break;       //Remark.
                        case ID_WR_CODE.MOTOR_TYPE: buf_privateNum = (int)ID_PRIVATENUM.MOTOR_TYPE; idval = val; break; //MotorType
                        case ID_WR_CODE.DEV_TYPE: buf_privateNum = (int)ID_PRIVATENUM.DEV_TYPE; idval = val; break;     //DevType.
                        case ID_WR_CODE.DATE: buf_privateNum = (int)ID_PRIVATENUM.DATE; idval = (int)ConvValue(val); break;  //Manufacture Date.
                        case ID_WR_CODE.ADDR: buf_privateNum = (int)ID_PRIVATENUM.ADDR; idval = (int)ConvValue(val); break;  //Servo Address.
                        default: idval = 0; break;
                    }

                    // The database map is indexed by the private number chosen above, and that
                    // entry's Num_Private is what gets sent.
                    await _cdx.IDWrite(id_wr_code, _cdx.Data.lstIDDatabaseMap[buf_privateNum].Num_Private, idval);
                    break;
                case CMD.DEBUG_RD:
                    List<uint> lsDbgAddr = new List<uint>();
                    List<ushort> lsDbgLen = new List<ushort>();
                    // With two 16-row arrays plus three trailing controls, Count is 35, so n = (35
                    // − 3) / 2 = 16. Addresses are read from [0]..[15] and lengths from
                    // [16]..[31].
                    int n = (lsCtrls.Count - 3) / 2; //每次能够存放几个相同debug命令（去掉末尾 clear、_Comment、Level 三个控件）
                    for (int i = 0; i < n; i++)
                    {
                        lsDbgAddr.Add((uint)ConvValue(((TextBox)lsCtrls[i]).Text));
                        lsDbgLen.Add((ushort)ConvValue(((TextBox)lsCtrls[n + i]).Text));
                    }

                    await _cdx.DebugRead(lsDbgAddr.ToArray(), lsDbgLen.ToArray(), true);
                    break;
                case CMD.DEBUG_WR:
                    uint varAddr = (uint)ConvValue(((TextBox)lsCtrls[0]).Text);
                    ulong varValue = (ulong)ConvValue(((TextBox)lsCtrls[1]).Text);
                    Enum.TryParse(((ComboBox)lsCtrls[2]).Text, out DEBUG_DATA_TYPE data_type);
                    Enum.TryParse(((ComboBox)lsCtrls[3]).Text, out CPU cpu);
                    await _cdx.DebugWrite(varAddr, varValue, data_type, cpu);

                    break;
                case CMD.TRACE_CONFIGURE:
                    List<ushort> lsDatSel = new List<ushort>();
                    List<uint> lsDatAddr = new List<uint>();
                    // Expected layout: eleven scalar inputs at [0]..[10], eight data selections at
                    // [11]..[18], and eight data addresses at [19]..[26].
                    int sampleTime = (int)ConvValue(((TextBox)lsCtrls[0]).Text);
                    int chanQty = (int)ConvValue(((TextBox)lsCtrls[1]).Text);
                    int chanLen = (int)ConvValue(((TextBox)lsCtrls[2]).Text);
                    // The SelectedIndex is cast to the enum. Combo items are the enum names in
                    // value order, so this gives the intended member only when the enum's values
                    // run 0, 1, 2 and so on without gaps.
                    int outMode = ((ComboBox)lsCtrls[3]).SelectedIndex;
                    int trigBitMode = ((ComboBox)lsCtrls[4]).SelectedIndex;
                    int trigChan = (int)ConvValue(((TextBox)lsCtrls[5]).Text);
                    int trigBit = (int)ConvValue(((TextBox)lsCtrls[6]).Text);
                    int trigMode = ((ComboBox)lsCtrls[7]).SelectedIndex;
                    int trigLevel = (int)ConvValue(((TextBox)lsCtrls[8]).Text);
                    int trigPos = (int)ConvValue(((TextBox)lsCtrls[9]).Text);
                    int intcpu = (int)ConvValue(((TextBox)lsCtrls[10]).Text);
                    for (int i = 0; i < 8; i++)
                    {
                        lsDatSel.Add((ushort)ConvValue(((TextBox)lsCtrls[11 + i]).Text));
                        lsDatAddr.Add((uint)ConvValue(((TextBox)lsCtrls[19 + i]).Text));
                    }
                    await _cdx.TraceConfigure(
                        sampleTime,
                        chanQty,
                        chanLen,
                        (OUT_MODE)outMode,
                        (TRIG_BITMODE)trigBitMode,
                        trigChan,
                        trigBit,
                        (TRIG_MODE)trigMode,
                        trigLevel,
                        trigPos,
                        intcpu,
                        lsDatSel.ToArray(),
                        lsDatAddr.ToArray()
                        );
                    break;
                case CMD.TRACE_START:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out START_CODE start_code);
                    await _cdx.TraceStart(start_code);
                    break;
                case CMD.OBJECT_RD:
                    int objIndex = (int)ConvValue(((TextBox)lsCtrls[0]).Text);
                    int objSubIdx = (int)ConvValue(((TextBox)lsCtrls[1]).Text);
                    int objLen = (int)ConvValue(((TextBox)lsCtrls[2]).Text);
                    await _cdx.ObjectRead(objIndex, objSubIdx, objLen);
                    break;
                case CMD.OBJECT_WR:
                    int objIndex_w = (int)ConvValue(((TextBox)lsCtrls[0]).Text);
                    int objSubIdx_w = (int)ConvValue(((TextBox)lsCtrls[1]).Text);
                    int objLen_w = (int)ConvValue(((TextBox)lsCtrls[2]).Text);
                    uint objData_w = (uint)ConvValue(((TextBox)lsCtrls[3]).Text);
                    await _cdx.ObjectWrite(objIndex_w, objSubIdx_w, objLen_w, objData_w);
                    break;
                case CMD.PDO_OBJ_RD:
                    // Sends a zero-filled 18-element buffer, an empty string and low priority
                    // alongside the three user inputs.
                    uint[] data = new uint[18];
                    ushort PDOnum = (ushort)ConvValue(((TextBox)lsCtrls[0]).Text);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out OBJ_READ isTxPDO);
                    Enum.TryParse(((ComboBox)lsCtrls[2]).Text, out OBJ_TYPE isPDO);
                    await _cdx.PDO_ObjectRead(PDOnum, isTxPDO, isPDO, data, "", CommandPriorityLevel.Low);
                    break;
                case CMD.EEPROM_RW:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out EVM_CODE evm_code);
                    ushort evm_addr = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    ushort evm_data_wr0 = (ushort)ConvValue(((TextBox)lsCtrls[2]).Text);
                    ushort wvm_data_wr1 = (ushort)ConvValue(((TextBox)lsCtrls[3]).Text);
                    await _cdx.EepromReadOrWrite(evm_code, evm_addr, evm_data_wr0, wvm_data_wr1);
                    break;
                case CMD.FW_PROGRAM:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out FW_PRG_CODE fw_prg_code);
                    await _cdx.FirmwareBurn(fw_prg_code);
                    break;
                case CMD.SERVO_CMD:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out SERVO_CODE servo_code);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out SERVO_SUBCODE servo_subcode);
                    await _cdx.ServoCommand(servo_code, servo_subcode);
                    break;
                case CMD.ENCODER_CMD:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out ENCODER_CODE encoder_code);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out ENCODER_ID encoder_id);
                    await _cdx.EncoderOperation(encoder_code, encoder_id);
                    break;
                case CMD.MONITOR:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out MON_CODE mon_code);
                    ushort mon_len = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    List<ushort> lsNums = new List<ushort>();
                    // Reads every control from index 2 up to, but not including, the last one,
                    // each as a ushort.
                    for (int i = 2; i < lsCtrls.Count - 1; i++) lsNums.Add((ushort)ConvValue(((TextBox)lsCtrls[i]).Text));
                    await _cdx.Monitor(mon_code, mon_len, lsNums.ToArray(), false);
                    break;
                case CMD.SVPRM_RD:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out PRM_RD_CODE prm_rd_code);
                    ushort prm_rd_len = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    List<ushort> lsAddrs = new List<ushort>();
                    // The typed length decides how many address boxes are read starting at [2]. It
                    // must not exceed the number of rows created, or the lookup runs past lsCtrls.
                    for (int i = 0; i < prm_rd_len; i++) lsAddrs.Add((ushort)ConvValue(((TextBox)lsCtrls[2 + i]).Text));
                    await _cdx.ServoParamaterRead(prm_rd_code, prm_rd_len, lsAddrs.ToArray());
                    break;
                case CMD.SVPRM_WR:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out PRM_WR_CODE prm_wr_code);
                    int svrNum = (int)ConvValue(((TextBox)lsCtrls[1]).Text);
                    uint svrVal = (uint)ConvValue(((TextBox)lsCtrls[2]).Text);
                    await _cdx.ServoParamaterWrite(prm_wr_code, svrNum, svrVal);
                    break;
                case CMD.TEST_RD:
                    ushort test_addr = (ushort)ConvValue(((TextBox)lsCtrls[0]).Text);
                    ushort test_Len = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    await _cdx.TestRead( test_addr, test_Len);
                    break;
                case CMD.TEST_WR:
                    test_addr = (ushort)ConvValue(((TextBox)lsCtrls[0]).Text);
                    uint test_data_wr = (uint)ConvValue(((TextBox)lsCtrls[1]).Text);
                    await _cdx.TestWrite( test_addr, test_data_wr);
                    break;
                case CMD.SVPRM_INIT:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out CTRL_CODE ctrl_code);
                    await _cdx.ServoParameterInit(ctrl_code);
                    break;
                case CMD.ADCAL_RD:
                    await _cdx.AdcalRead(_cdx.dbName);
                    break;
                case CMD.ADCAL_WR:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out ADCAL_WR_SEL adcal_wr_sel);
                    // Plain decimals such as "1.5" are parsed as float using the current culture.
                    // Anything else falls back to ConvValue, so "0x10" becomes 16.0, and text
                    // neither can read becomes 0.
                    float adcal_data = float.TryParse(((TextBox)lsCtrls[1]).Text, out float adcal_f) ? adcal_f : ConvValue(((TextBox)lsCtrls[1]).Text);
                    await _cdx.AdcalWrite( adcal_wr_sel, adcal_data);
                    break;
                case CMD.CONNECT:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out CONNECT_ID id);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out CONNECT_REQ req);
                    await _cdx.Connect(id, req);
                    break;
                case CMD.MOTOR_PRM_ESTIMATE:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out ESTIMATE_CTRL_CODE_RW estimate_rw);
                    // The value passes through ushort before widening to int, so it keeps only 16
                    // bits: 70000 becomes 4464.
                    int estimate_index = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    ushort len = (ushort)ConvValue(((TextBox)lsCtrls[2]).Text);
                    uint value = (uint)ConvValue(((TextBox)lsCtrls[3]).Text);
                    await _cdx.MotorParameterEstimate(estimate_rw, estimate_index, len, value);
                    break;
                case CMD.VER_RD:
                    await _cdx.VersionRead();
                    break;
                case CMD.TRIAL_RUN:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out TRIAL_RUN_RW isWrite);
                    ushort runNum = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    ushort datalen = (ushort)ConvValue(((TextBox)lsCtrls[2]).Text);
                    int dataWR = (int)ConvValue(((TextBox)lsCtrls[3]).Text);
                    await _cdx.TrialRun(isWrite, runNum, datalen, dataWR);
                    break;
                case CMD.DO_CTRL:
                    Enum.TryParse((((ComboBox)lsCtrls[0]).Text), out DO_SEL_MOTOR_BRAKE motor_break);
                    Enum.TryParse((((ComboBox)lsCtrls[1]).Text), out DO_SEL_DYNAMIC_BRAKE dynamic_break);
                    Enum.TryParse((((ComboBox)lsCtrls[2]).Text), out DO_SEL_CTL do1);
                    Enum.TryParse((((ComboBox)lsCtrls[3]).Text), out DO_SEL_CTL do2);
                    Enum.TryParse((((ComboBox)lsCtrls[4]).Text), out DO_SEL_CTL do3);
                    _cdx.DigitalOutputControl(motor_break, dynamic_break, do1, do2, do3);
                    break;
                case CMD.ALARM_CFG:
                    ushort ErrIndex, GroupNO, IndexLen;
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out ALARM_CFG_RW rw);
                    ErrIndex = (ushort)ConvValue(((TextBox)lsCtrls[1]).Text);
                    Enum.TryParse(((ComboBox)lsCtrls[2]).Text, out ALARM_CFG_RESETSTA ResetSta);
                    GroupNO = (ushort)ConvValue(((TextBox)lsCtrls[3]).Text);
                    IndexLen = (ushort)ConvValue(((TextBox)lsCtrls[4]).Text);
                    await _cdx.AlarmConfig(rw, ErrIndex, ResetSta, GroupNO, IndexLen);
                    break;
                case CMD.BLOCK_DATA_READ:
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out BLOCK_CODE block_code);
                    Enum.TryParse(((ComboBox)lsCtrls[1]).Text, out BLOCK_SUBCODE block_subcode);
                    await _cdx.BlockDataRead( block_code, block_subcode); 
                    break;
                case CMD.SYSTEM_PRM_IDENTIFY:
                    SYSTEM_PRM_IDENTIFY_RW rw0 = SYSTEM_PRM_IDENTIFY_RW.READ;
                    int index = 0;
                    ushort indexLen = 0;
                    uint writeData = 0;
                    // The out parameter is always assigned, so the READ set above is replaced by
                    // whatever TryParse yields.
                    Enum.TryParse(((ComboBox)lsCtrls[0]).Text, out rw0);
                    index = (int)ConvValue(((TextBox)lsCtrls[1]).Text);
                    indexLen = (ushort)ConvValue(((TextBox)lsCtrls[2]).Text);
                    writeData = (uint)ConvValue(((TextBox)lsCtrls[3]).Text);
                    await _cdx?.ParamIdentify(rw0, index, indexLen, writeData);
                    break;
                default:
                    // Commands without a case here report in red that the function is not
                    // assigned, and return false before any log is shown.
                    txtSend.Text = lsCmds.SelectedValue.ToString() + Properties.Resources._命令功能未指定;
                    txtSend.Foreground = System.Windows.Media.Brushes.Red;
                    return false;
            }


            // The send panel shows the byte count and hex of the last transmitted frame, as
            // recorded by the drive object.
            lbSendInfo.Content = string.Format("Send Info : {0} Bytes", _cdx.LogCOM.Tx.Bytes);
            txtSend.Foreground = System.Windows.Media.Brushes.Black;
            txtSend.Text = _cdx.LogCOM.Tx.HexData;
            string log = "";
            string hex = "";
            // Each logged parameter is listed as its type name, then a hex form if it is not a
            // string, then its text.
            foreach (var v in _cdx.LogParm)
            {
                hex = "";
                // Hex comes from re-parsing the value's text: 255 shows as [0x000000FF]. Text that
                // ConvValue can't read, such as an enum name, "1.5" or an array's type name, shows
                // [0x00000000]. Negative values print as 16 hex digits.
                if (v.GetType() != typeof(string)) hex = "[0x" + ConvValue(v.ToString()).ToString("X8") + "] ";
                // Removing the first seven characters strips "System." from framework type names,
                // so "System.UInt16" becomes "UInt16".
                log += v.GetType().ToString().Remove(0, 7) + "\t: " + hex + v.ToString() + "\r\n";
            }
            txtSendData.Text = log;


            // Adds the response time, last receive status and the current tick count, so each send
            // produces visibly different text even when the reply is identical.
            lbRecvInfo.Content = $"Recv Info : {_cdx.LogCOM.Rx.Bytes} Bytes, {_cdx.LogCOM.ResponseTime}ms. {_cdx.LastRxStatus} {Environment.TickCount}";
            log = "";
            // Received values are formatted the same way as the sent parameters.
            foreach (var v in _cdx.LogData)
            {
                hex = "";
                if (v.GetType() != typeof(string)) hex = "[0x" + ConvValue(v.ToString()).ToString("X8") + "] ";
                log += v.GetType().ToString().Remove(0, 7) + "\t: " + hex + v.ToString() + "\r\n";
            }
           
            txtRecvData.Text = log;
            txtRecv.Text = _cdx.LogCOM.Rx.HexData;


            return true;
        }

        /// <summary>
        /// Converts user text to a long. A leading "0b" means binary and "0x" means hex, so "0b101"
        /// gives 5, "0x1F" gives 31 and "-5" gives -5. Null, empty or unparsable text gives 0.
        /// </summary>
        private long ConvValue(string value)
        {
            int Base = 10;
            if (value == null) return 0;
            if (value.Length == 0) return 0;

            // The length check requires at least one digit after the prefix. "0x" on its own stays
            // base 10, fails to convert and returns 0. Only the lowercase prefixes are recognised.
            if (value.Length > 2 && value.Substring(0, 2) == "0b") Base = 2;
            if (value.Length > 2 && value.Substring(0, 2) == "0x") Base = 16;
            if (Base != 10) value = value.Remove(0, 2);

            try
            {
                // In base 16, Convert reads all 16 digits as a two's-complement value, so
                // "0xFFFFFFFFFFFFFFFF" gives -1. Callers that cast to ushort or uint keep only the
                // low bits.
                return Convert.ToInt64(value, Base);
            }
            catch
            {
                // Format and overflow errors both fall back to 0, so bad input is sent as zero
                // rather than stopping the command.
                return 0;
            }

        }
    }
}
