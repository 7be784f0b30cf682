/*
 * Drives one data-trace capture on a single drive axis, from configuration through to a saved CSV.
 * The trace configuration is edited in the window and sent to the drive with ConfigToMachine, then
 * started with StartTrace. The test loop polls the drive's internal state until it reports the
 * trace stored, stops the trace, reads the block and writes a CSV with SaveTraceData. The curve
 * viewer reads that CSV. Shared state includes the view model's current configuration,
 * _funcBtnState (which the one-second _operatingTimer turns into button enablement), and the
 * IsStart and _busy flags that gate polling and re-entry. The list of eight trace configurations
 * is loaded from a per-device JSON .dat file in Window_Loaded and written back to the same file in
 * Window_Closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static DorveDor.Enums;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using DorveDor.Drawing;
using Microsoft.Win32;
using Newtonsoft.Json;
using NLog;
using WinForms = System.Windows.Forms;

namespace DriveMaster.Src.DataTrace
{
	/// <summary>
	/// WinDataTracking.xaml 的交互逻辑
	/// </summary>
	public partial class WinDataTracking : Window
	{
		#region 定义Define

		/// <summary>
		/// Written to by ReadBlockData and SaveTraceData to record file paths, save results and
		/// exception details while trace data is read and saved.
		/// </summary>
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed as the out parameter of the User32 GetCursorPos call, so it must keep exactly two
        /// Int32 fields in X, Y order to match the native point layout.
        /// </summary>
        private struct POINT
        {
            public int X;
            public int Y;
            public POINT(int x, int y) { X = x; Y = y; }
        }

        /// <summary>
        /// User32 fills the POINT with the cursor position in screen coordinates and returns false
        /// when the call fails.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// The window's DataContext is set to this in the constructor, so every XAML binding
        /// resolves against _VM; _VM is assigned only at field initialisation, so the instance is
        /// the same for the window's whole life.
        /// </summary>
        public WinDataTrackingViewModel VM
		{
			get => _VM;
		}

		IsBtn isBtn = new IsBtn();
		/// <summary>
		/// Curve display control hosted in WinHost; it is pointed at a CSV file through FileName
		/// and driven by numeric message codes sent with SendMsgToViewer.
		/// </summary>
		private readonly DrawingProg _viewer;                  
		/// <summary>
		/// Configured in Window_Loaded with a 100 ms interval and RefreshDataTimer_Elapsed as its
		/// handler, which animates the progress display and polls the drive for trace completion.
		/// </summary>
		private readonly DispatcherTimer _refreshDataTimer;    //trace数据采集预计完成时间
		/// <summary>
		/// Ticks every InterTime seconds while the auto-read check box is checked; each tick
		/// reconfigures the drive and, when that succeeds, starts a new capture.
		/// </summary>
		private readonly DispatcherTimer _readAutoTimer;     
		/// <summary>
		/// One-second timer started in Window_Loaded; each tick maps _funcBtnState and the link
		/// state onto which of Config/Start/Read/Save are enabled.
		/// </summary>
		private readonly DispatcherTimer _operatingTimer;      //trace定时器
		/// <summary>
		/// Connection to the drive for this axis; every configure, start, monitor and block-read
		/// command goes through it, and its Data holds the monitor, object and trace tables the
		/// window reads.
		/// </summary>
		private readonly DriveMaster.DorveDor _cdx;
		/// <summary>
		/// Trailing characters trimmed from monitor unit strings for display names, e.g. "rpm. "
		/// becomes "rpm", whereas MonUnit is trimmed of dots only.
		/// </summary>
		private readonly char[] _unitEndSign;
		private WinDataTrackingViewModel _VM = new WinDataTrackingViewModel();
		/// <summary>
		/// Re-entry guard for StartTrace and StartTraceAll, so a second click while a start or stop
		/// command is still awaiting gets false and sends nothing.
		/// </summary>
		private bool _busy = false;
		/// <summary>
		/// Stays true until Window_Loaded finishes building the UI; while true,
		/// PdoComboBox_SelectionChanged returns early and CboChanQty_SelectionChanged leaves
		/// GroupSet untouched.
		/// </summary>
		private bool _notChangedCfg = true;
		/// <summary>
		/// Outcome of the last configure, start or stop command; OperatingTimer_Elapsed reads it
		/// each second to decide which buttons are enabled.
		/// </summary>
		private FuncButtonStatus _funcBtnState = FuncButtonStatus.NotStarted;      //按钮状态
		/// <summary>
		/// 0 means no capture is being waited for; StartTrace sets it to 1, and the polling code
		/// then cycles it through 1..11 and shows it as a row of '&gt;' characters.
		/// </summary>
		private byte _readDataProgress = 0;
		/// <summary>
		/// Set after a block read in RefreshDataTimer_Elapsed so that the next tick, seeing
		/// progress 0, restores the START caption and stops the timer once.
		/// </summary>
		private bool _readingData = false;
		private string shadow_SampleT = "";
		/// <summary>
		/// These three flags gate which source modes BtnChSelectMode_Click may switch to: A allows
		/// mode 2, P allows mode 1 and M allows mode 0. UpdateButtonStatus clears them.
		/// </summary>
		private bool isChSelectModeA_Disp = true;
		private bool isChSelectModeP_Disp = true;
		private bool isChSelectModeM_Disp = true;
		/// <summary>
		/// Snapshot of _cdx.Data.Trace.SimpleT in milliseconds taken when a capture starts;
		/// SaveTraceData multiplies it by the row index to fill the Time(ms) column.
		/// </summary>
		private double _SamplingInterval = 0;
        /// <summary>
        /// Axis and port numbers copied from the connection once in the constructor.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        #endregion

        #region 构造&析构（Construction & Destruction）
        /// <summary>
        /// The owner window and the drive connection must be supplied; the timers are only created
        /// here and get their intervals and handlers in Window_Loaded.
        /// </summary>
        public WinDataTracking(Window mainWin, DriveMaster.DorveDor mcdx)
		{
			InitializeComponent();
			DataContext = VM;
			Owner = mainWin;
			// 串口句柄
			_cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;

			  _viewer = new DrawingProg();
			  _unitEndSign = new char[] { ' ', '.', '.' };
			  // The axis is zero-based internally and shown one-based, so axis 0 appears as "...
			  // [<remark>] [<axis label>1]".
			  Title = Res.Helper.Trace + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
			  WindowStartupLocation = WindowStartupLocation.Manual;

			  // DispatcherTimer ticks on the UI thread, so the handlers can touch controls
			  // directly without marshalling.
			  _refreshDataTimer = new DispatcherTimer(DispatcherPriority.Normal);
			  _readAutoTimer = new DispatcherTimer(DispatcherPriority.Normal);
			  _operatingTimer = new DispatcherTimer(DispatcherPriority.Normal);

        }
		#endregion

		#region 公开方法（Public Methods）
		/// <summary>
		/// Assigns a monitor item to channel chNO (0..7), switching it to monitor mode and clearing
		/// any debug-variable settings. The group comes from the unit, so channels with equal units
		/// share one curve group. Being async void, the method returns to the caller at the first
		/// await, which is the 30 ms delay inside GenerateColor, before the colour, group and title
		/// are set.
		/// </summary>
		public async void SelectMonitor(int chNO, string monName, int monMumber)
		{
			// Only eight channels exist; an index outside 0..7 is ignored without any message.
			if (chNO < 0 || chNO > 7)
				return;

			VM.CurrentSelectedConfig.Channels[chNO].ChSelectMode = 0;
			VM.CurrentSelectedConfig.Channels[chNO].MonNumber = monMumber;
			// MonUnit is trimmed of dots only, while the displayed name is trimmed of spaces and
			// dots as well; e.g. unit "mm." with name "Pos" gives MonUnit "mm" and MonName
			// "Pos[mm]".
			VM.CurrentSelectedConfig.Channels[chNO].MonUnit = _cdx.Data.Mon[monMumber].Unit.TrimEnd('.');
			VM.CurrentSelectedConfig.Channels[chNO].MonType = _cdx.Data.Mon[monMumber].DataType;
			VM.CurrentSelectedConfig.Channels[chNO].MonName = string.Format("{0}[{1}]", monName, _cdx.Data.Mon[monMumber].Unit.TrimEnd(_unitEndSign));
			VM.CurrentSelectedConfig.Channels[chNO].DebugName = null;
			VM.CurrentSelectedConfig.Channels[chNO].DebugAddress = 0;
			VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.INT32;
			VM.CurrentSelectedConfig.Channels[chNO].Cpu = CPU.CPU1;
			VM.CurrentSelectedConfig.Channels[chNO].ChColor = await GenerateColor();
			// GenerateGroup returns the key of an existing group with the same unit, or adds a new
			// group for it.
			VM.CurrentSelectedConfig.Channels[chNO].ChGroup = GenerateGroup(VM.CurrentSelectedConfig.Channels[chNO].MonUnit);
			// The channel-count selection only grows here so the newly filled channel stays
			// visible; e.g. index 2 (three channels) and chNO 5 give 5, i.e. six channels.
			VM.CurrentSelectedConfig.SelectedIndexChannle = Math.Max(VM.CurrentSelectedConfig.SelectedIndexChannle, chNO);  //由于选择监控项有可能为0

			// Lets the pending collection-change notifications run before RefreshChannelTitle
			// rebuilds the title list.
			await Dispatcher.Yield();   // 异步集合变更，需要先等集合变更完成

			RefreshChannelTitle(chNO);
		}
		/// <summary>
		/// Assigns a PDO entry to channel chNO (0..7) in mode 1, with a new colour and a group. The
		/// group key is looked up from the channel's existing MonUnit value rather than from the
		/// PDO fields.
		/// </summary>
		public async void SelectPdoData(int chNO, int pdoMode, int pdoNumber, string pdoName, string pdoDataType)
		{
			if (chNO < 0 || chNO > 7)
				return;

			VM.CurrentSelectedConfig.Channels[chNO].ChSelectMode = 1;
			VM.CurrentSelectedConfig.Channels[chNO].PdoMode = pdoMode;
			VM.CurrentSelectedConfig.Channels[chNO].PdoNumber = pdoNumber;
			VM.CurrentSelectedConfig.Channels[chNO].PdoName = pdoName;
			VM.CurrentSelectedConfig.Channels[chNO].PdoDataType = pdoDataType;

			VM.CurrentSelectedConfig.Channels[chNO].ChColor = await GenerateColor();
			VM.CurrentSelectedConfig.Channels[chNO].ChGroup = GenerateGroup(VM.CurrentSelectedConfig.Channels[chNO].MonUnit);
			VM.CurrentSelectedConfig.SelectedIndexChannle = Math.Max(VM.CurrentSelectedConfig.SelectedIndexChannle, chNO);  //由于选择监控项有可能为0

			await Dispatcher.Yield();   // 异步集合变更，需要先等集合变更完成
		}
		/// <summary>
		/// Assigns a debug variable at the given address and CPU to channel chNO in mode 2. Unlike
		/// the two methods above, chNO is not range-checked here, so the caller must pass 0..7. The
		/// group key is the variable name, so each distinct name gets its own group. The type text
		/// is mapped to a DEBUG_TYPE; the method returns true once all fields are set.
		/// </summary>
		public async Task<bool> SelectVariable(int chNO, string name, uint address, string type, CPU cpu)
		{
			VM.CurrentSelectedConfig.Channels[chNO].ChSelectMode = 2;
			VM.CurrentSelectedConfig.Channels[chNO].DebugName = name;
			VM.CurrentSelectedConfig.Channels[chNO].DebugAddress = address;
			VM.CurrentSelectedConfig.Channels[chNO].Cpu = cpu;
			VM.CurrentSelectedConfig.Channels[chNO].ChColor = await GenerateColor();
			VM.CurrentSelectedConfig.Channels[chNO].ChGroup = GenerateGroup(name);

			// Matching is on the trimmed upper-case text, so "float" maps to FLOAT32, "int" to
			// INT16, and "uint" or "bool" to UINT16.
			switch (type.Trim().ToUpper())
			{
				case "INT32":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.INT32;
					break;
				case "INT64":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.INT64;
					break;
				case "UINT32":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.UINT32;
					break;
				case "UINT64":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.UINT64;
					break;
				case "FLOAT64":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.FLOAT64;
					break;
				case "FLOAT32":
				case "FLOAT":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.FLOAT32;
					break;
				case "INT16":
				case "INT":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.INT16;
					break;
				case "UINT16":
				case "UINT":
				case "BOOL":
					VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.UINT16;
					break;
				default:
					// Here the type must have at least two characters, because Substring(0, 2)
					// throws on shorter text; any type starting with "IQ", e.g. "iq24", becomes
					// IQx and anything else falls back to INT32.
					if ((type.Trim().ToUpper()).Substring(0, 2) == "IQ")
					{
						VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.IQx;
					}
					else
					{
						VM.CurrentSelectedConfig.Channels[chNO].DebugDataType = DEBUG_TYPE.INT32;
					}
					break;
			}
			VM.CurrentSelectedConfig.SelectedIndexChannle = Math.Max(VM.CurrentSelectedConfig.SelectedIndexChannle, chNO);  //由于选择监控项有可能为0

			return true;
		}
		/// <summary>
		/// The selected index is reset to -1 before the clear so the bound combo box is not left
		/// pointing into an emptied list; the title list then holds only the current MonName.
		/// </summary>
		private void RefreshChannelTitle(int chNO)
		{
			VM.CurrentSelectedConfig.Channels[chNO].SelectedIndexMonitorTitle = -1;
			VM.CurrentSelectedConfig.Channels[chNO].MonTitleCollection.Clear();
			VM.CurrentSelectedConfig.Channels[chNO].MonTitleCollection.Add(VM.CurrentSelectedConfig.Channels[chNO].MonName);
			VM.CurrentSelectedConfig.Channels[chNO].SelectedIndexMonitorTitle = 0;
		}
        /// <summary>
        /// Re-derives unit and display name of monitor-mode channels from the drive's monitor
        /// table. A valid monNum updates only channels using that monitor and refreshes their
        /// title; an invalid one (-1) resyncs every monitor channel whose stored unit differs.
        /// Unless isLoadInit is set, the trigger-level label and TrigLevelSet are then recomputed
        /// for the trigger channel.
        /// </summary>
        public void RefreshChannelUnit(int monNum, bool isLoadInit)
        {
            // Any number outside the monitor table, negatives included, is turned into -1, which
            // means "check all monitor channels".
            if (monNum < 0 || monNum >= _cdx.Data.Mon.Count) { monNum = -1; }

            // With no view model or no current config the null-conditional comparison is false and
            // the loop does not run.
            for (int index = 0; index < VM?.CurrentSelectedConfig?.ChannelQty; index++)
            {
                if (VM.CurrentSelectedConfig.Channels[index].ChSelectMode != 0)
                    continue;

                if (VM.CurrentSelectedConfig.Channels[index].MonName == null)
                    continue;

                int monNumber = VM.CurrentSelectedConfig.Channels[index].MonNumber;
                // In this all-channels branch the name and unit are updated but the title list is
                // not rebuilt.
                if (monNum == -1)
                {
                    //change only local config, and not changed for other config in memory, until save current config to file
                    if (VM.CurrentSelectedConfig.Channels[index].MonUnit !=
                        _cdx.Data.Mon[monNumber].Unit.TrimEnd('.'))
                    {
                        VM.CurrentSelectedConfig.Channels[index].MonUnit = _cdx.Data.Mon[monNumber].Unit.TrimEnd('.');
                        VM.CurrentSelectedConfig.Channels[index].MonName = string.Format("{0}[{1}]",
                            _cdx.Data.Mon[monNumber].Name[0], _cdx.Data.Mon[monNumber].Unit.TrimEnd(_unitEndSign));
                    }
                }
                else
                {
                    // Only channels that use the requested monitor number are touched in this
                    // branch.
                    if (VM.CurrentSelectedConfig.Channels[index].MonNumber != monNum)
                        continue;
                    if (monNum < _cdx.Data.Mon.Count && VM.CurrentSelectedConfig.Channels[index].MonUnit != _cdx.Data.Mon[monNum].Unit.TrimEnd('.'))
                    {
                        VM.CurrentSelectedConfig.Channels[index].MonUnit = _cdx.Data.Mon[monNum].Unit.TrimEnd('.');
                        VM.CurrentSelectedConfig.Channels[index].MonName = string.Format("{0}[{1}]", _cdx.Data.Mon[monNum].Name[0], 
                            _cdx.Data.Mon[monNum].Unit.TrimEnd(_unitEndSign));

                        RefreshChannelTitle(index);
                    }
                }

                //refresh trigger level unit, if the channel is the trigger channel
                if (!isLoadInit)
                {
                    // The level display only applies to level triggering (not bit triggering) and
                    // only to the channel chosen as trigger channel.
                    if (!VM.CurrentSelectedConfig.IsBitTrig &&
                        VM.CurrentSelectedConfig.TrigChannel == index)
                    {
                        if (VM.CurrentSelectedConfig.Channels[index].MonUnit.Length == 0)
                            lbBitLevel.Content = "";
                        else
                        {
                            lbBitLevel.Content = string.Format("[{0}]", _cdx.Data.Mon[monNumber].Unit.TrimEnd(_unitEndSign));

                            // TrigLevel holds the raw drive value; IntToMonValue reinterprets it
                            // by monitor type and the unit's ValueFactor scales it for display,
                            // e.g. INT16 raw 0xFFF6 gives -10, and factor 0.1 gives -1.
                            double value = IntToMonValue(_cdx.Data.Mon[monNumber].DataType, (uint)VM.CurrentSelectedConfig.TrigLevel); //取出原始内存值
                            VM.CurrentSelectedConfig.TrigLevelSet = value * _cdx.Data.Mon[monNumber].ValueFactor[_cdx.Data.Mon[monNumber].UnitSelect];
                            double dataValue = value * _cdx.Data.Mon[monNumber].ValueFactor[_cdx.Data.Mon[monNumber].UnitSelect];
                            // Formatting with the monitor's DisplayFormat and parsing back rounds
                            // the value to the displayed precision, e.g. format "0.00" turns
                            // 1.23456 into 1.23; both steps use the current culture.
                            VM.CurrentSelectedConfig.TrigLevelSet = Convert.ToDouble(dataValue.ToString(_cdx.Data.Mon[monNumber].DisplayFormat[_cdx.Data.Mon[monNumber].UnitSelect]));      //给下拉框的输入用
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Updates only the unit label, and only when level triggering is active and the channel
		/// being edited is the trigger channel.
		/// </summary>
		public void RefreshTrigLevlUnit(int monNum, int curModifyChan)
		{
			if (monNum < 0 || monNum >= _cdx.Data.Mon.Count) { monNum = -1; }

			if (monNum != -1 && !VM.CurrentSelectedConfig.IsBitTrig && curModifyChan == VM.CurrentSelectedConfig.TrigChannel)
			{
				lbBitLevel.Content = string.Format("[{0}]", _cdx.Data.Mon[monNum].Unit.TrimEnd(_unitEndSign));
			}
		}

		/// <summary>
		/// Builds one label per visible channel: "n: name", "n: [CPUk] name" for debug variables (k
		/// is the CPU enum value plus one), or "CHn of Trace" when the source has no name. Channels
		/// with a mode other than 0, 1 or 2 add nothing, so the list can be shorter than
		/// ChannelQty.
		/// </summary>
		public List<string> GetChannelParam()
		{
			var names = new List<string>();
			var str_CHpara = string.Empty;
			for (int i = 0, n = VM.CurrentSelectedConfig.ChannelQty; i < n; i++)
			{
				var chParam = VM.CurrentSelectedConfig.Channels[i];

				if (chParam.ChSelectMode == 0)
				{
					if (chParam.MonName != null && chParam.MonName.Length > 0)
					{
						names.Add(string.Format("{0}: {1}", i + 1, chParam.MonName));
					}
					else
					{
						names.Add(string.Format("CH{0} of Trace", i + 1));
					}

				}
				else if (chParam.ChSelectMode == 1)
				{
					if (chParam.PdoName != null && chParam.PdoName.Length > 0)
					{
						names.Add(string.Format("{0}: {1}", i + 1, chParam.PdoName));
					}
					else
					{
						names.Add(string.Format("CH{0} of Trace", i + 1));
					}
				}
				else if (chParam.ChSelectMode == 2)
				{
					if (chParam.DebugName != null && chParam.DebugName.Length > 0)
					{
						names.Add(string.Format("{0}: [CPU{1}] {2}", i + 1, (int)chParam.Cpu + 1, chParam.DebugName));
					}
					else
					{
						names.Add(string.Format("CH{0} of Trace", i + 1));
					}
				}
			}

			return names;
		}
		#endregion

		#region 事件回调（Event Callbacks）
		/// <summary>
		/// The order matters: configurations must be loaded by InitUI before sample time, channel
		/// visibility and units are computed from the current one. Timers are wired next, and
		/// _notChangedCfg is cleared only after that. The viewer is initialised last.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			/* 初始化监控项 */
			InitUI();

			// 更新采样周期
			RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
			RefreshChannelConfig(VM.CurrentSelectedConfig.ChannelQty, false);
			SynchronousMonitorUnit(true);

			/* 初始化定时器 */
			_refreshDataTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			_refreshDataTimer.Tick += RefreshDataTimer_Elapsed;

			_operatingTimer.Interval = new TimeSpan(0, 0, 0, 1);
			_operatingTimer.Tick += OperatingTimer_Elapsed;
			_operatingTimer.Start();

			// Cleared after setup so the selection-changed events raised while the UI is being
			// filled neither clear GroupSet nor query the drive for PDO information.
			_notChangedCfg = false;

			/* 初始化曲线显示控件 */
     _viewer.InitViewer(WinHost, "");
     // Per-axis CSV path; InitUI, BtnRead_Click and ReadBlockData all use this same path so the
     // viewer always reloads the latest capture.
     _viewer.FileName = AppDomain.CurrentDomain.BaseDirectory + "Data\\TraceDataAxis" + _cdx.Axis + ".csv";
     //时间坐标轴，语言切换，一开始就得初始化
     string culName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
     // Message 4 carries the lower-cased UI culture name, e.g. "zh-cn", and is sent right after
     // initialisation.
     _viewer.SendMsgToViewer(4, culName.ToLower());

		}
		/// <summary>
		/// Stops all three timers and sets IsStart false, which ends the test polling loop at its
		/// next check. Clearing _cdx.wTrace allows a new trace window to be opened. All
		/// configurations are then saved to the same per-device file that InitCfgUI reads.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			_refreshDataTimer.Stop();
			_readAutoTimer.Stop();
			_operatingTimer.Stop();
			IsStart = false;
			_cdx.wTrace = null;         //清空窗体实体，允许再次新建窗体///////
			Owner.Activate();       //始终把主窗体放大最前面
			var filename = GlobalToolKit.TRACE_PATH;
			// File name rule shared with InitCfgUI: TRACE_PATH + device type + "-" + axis, with
			// "-en" added when the language contains "en", e.g. type "X", axis 1, English gives
			// "X-1-en.dat"; without a device type a fixed prefix is used.
			if (_cdx?.Data?.Info?.Connection?.FirstDeviceType != null)
			{
				if (GlobalToolKit.Language.Contains("en"))
					filename = string.Format("{0}{1}-{2}-en.dat", GlobalToolKit.TRACE_PATH,
						_cdx?.Data?.Info?.Connection?.FirstDeviceType, _cdx.Axis);
				else
					filename = string.Format("{0}{1}-{2}.dat", GlobalToolKit.TRACE_PATH,
						_cdx?.Data?.Info?.Connection?.FirstDeviceType, _cdx.Axis);
			}
			else
			{
				filename = string.Format("{0}CDS7S-{1}.dat", GlobalToolKit.TRACE_PATH, _cdx.Axis);
			}
			var json = JsonConvert.SerializeObject(VM.ConfigCollection, Newtonsoft.Json.Formatting.Indented);
			File.WriteAllText(filename, json);
		}
		/// <summary>
		/// Marks only the chosen configuration as IsSelected, which InitCfgUI uses to restore the
		/// same choice on the next load, then redraws channels, timing and trigger UI and resyncs
		/// units including the trigger level.
		/// </summary>
		private async void CboConfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (VM.CurrentSelectedConfig == null)
				return;     //程序初始化时获取不到CurrentSelectedConfig

			var SelectedIndex = (sender as ComboBox).SelectedIndex;
			if (SelectedIndex >= 0)
			{
				// The loop condition is false when the collection is null, so nothing is marked in
				// that case.
				for (int Index = 0; Index < VM?.ConfigCollection?.Count; ++Index )
				{
					// 先擦掉上一个显示
					VM.ConfigCollection[Index].IsSelected = SelectedIndex == Index ? true : false;
				}
			}

			RefreshConfig();
			SynchronousMonitorUnit(false);
		}
		/// <summary>
		/// Restores defaults for the current configuration, shows all eight channels, and
		/// immediately checks and sends the cleared configuration to the drive.
		/// </summary>
		private async void BtnClear_Click(object sender, RoutedEventArgs e)
		{
			SetDefaultConfig();
			/* 跟新显示监控项 */
			RefreshChannelConfig(VM.CurrentSelectedConfig.ChannelQty);

			await AsyncConfigToMachine();
		}
		/// <summary>
		/// Rebuilds the trigger-channel list for the new channel count, taken as
		/// SelectedIndexChannle + 1. After loading, GroupSet is also rebuilt from the visible
		/// channels, using the unit for monitors, "pdo" for PDO channels, "addr" for debug
		/// variables and "bitaddr" for bit channels.
		/// </summary>
		private void CboChanQty_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			#region 窗口加载前不处理
			if (!this.IsLoaded)
				return;
			#endregion

			if (VM.CurrentSelectedConfig != null)
			{
				// The combo box index is zero-based, so index 3 means four channels.
				var count = VM.CurrentSelectedConfig.SelectedIndexChannle + 1;
				RefreshChannelConfig(count, false);

				var trigerCH = VM.CurrentSelectedConfig.TrigChannel;
				VM.CurrentSelectedConfig.TrigerChannel.Clear();
				// Keeps the stored groups while the configuration is first being shown, so they
				// are only rebuilt on a user change.
				if (!_notChangedCfg)    // for combox changed
					VM.CurrentSelectedConfig.GroupSet.Clear();
				for (int i = 0; i < count; i++)
				{
					VM.CurrentSelectedConfig.TrigerChannel.Add(string.Format("{0}{1}", Res.Helper.通道, i + 1));
					if (!_notChangedCfg)
					{
						var cpar = VM.CurrentSelectedConfig.Channels[i];
						var ss = "";
						if (cpar.ChSelectMode == 0)
							ss = cpar.MonUnit;
						else if (cpar.ChSelectMode == 1)
							ss = "pdo";
						else if (cpar.ChSelectMode == 2)
							ss = "addr";
						AddGroup(ss, cpar.ChGroup);
						if (cpar.ShowBit)
						{
							foreach (var item in cpar.BitChannel)
								AddGroup("bitaddr", item.BitGroup);
						}
					}
				}
				// A trigger channel beyond the new count is reset to the first channel, e.g.
				// trigger channel 5 with the count reduced to four becomes 0.
				if (trigerCH >= VM.CurrentSelectedConfig.TrigerChannel.Count)
					trigerCH = 0;
				VM.CurrentSelectedConfig.TrigChannel = trigerCH;
			}
		}
		private void CboChanLen_DropDownClosed(object sender, EventArgs e)
		{

		}
		/// <summary>
		/// Recomputes interval and total time once the user has closed the sample-time list.
		/// </summary>
		private void CboSampleTime_DropDownClosed(object sender, EventArgs e)
		{
			RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
		}
		private void ChColorSelect_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var chCfg = (sender as FrameworkElement).DataContext as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
				return;
		}
		/// <summary>
		/// Cycles the channel source 0 → 1 → 2 → 0, skipping any mode whose display flag has been
		/// cleared; e.g. from 0 with PDO hidden and addresses shown it goes to 2, and with both
		/// hidden it stays at 0.
		/// </summary>
		private void BtnChSelectMode_Click(object sender, RoutedEventArgs e)
		{
			var testButton = sender as Button;
			DataTraceConfig.ChannelParameter chCfg = testButton.DataContext as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
				return;

			switch (chCfg.ChSelectMode)
			{
				case 0:
					if (isChSelectModeP_Disp)
					{
						chCfg.ChSelectMode = 1;
					}
					else if (isChSelectModeA_Disp)
					{
						chCfg.ChSelectMode = 2;
					}
					else
						chCfg.ChSelectMode = 0;
					break;
				case 1:
					if (isChSelectModeA_Disp)
					{
						chCfg.ChSelectMode = 2;
					}
					else
					if (isChSelectModeM_Disp)
					{
						chCfg.ChSelectMode = 0;
					}
					else
						chCfg.ChSelectMode = 1;
					break;
				case 2:
					if (isChSelectModeM_Disp)
					{
						chCfg.ChSelectMode = 0;
					}
					else if(isChSelectModeP_Disp)
					{
						chCfg.ChSelectMode = 1;
					}
					else
						chCfg.ChSelectMode = 2;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// When checked, the channel must already have a source; otherwise ShowBit is undone and a
		/// message shown. Bit descriptions are collected for some monitors, and a 32-bit selector
		/// dialog opens on the current mask. Each selected bit becomes a BitChannelParam with its
		/// own colour and the shared "BitGroup" group. Unchecking removes all bit channels.
		/// </summary>
		private async void ChkShowBit_Click(object sender, RoutedEventArgs e)
		{
			var context = (sender as FrameworkElement).DataContext;
			var chCfg = context as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
				return;

			string chTitle = "";
			if (chCfg.ShowBit)
			{
				var bitDescription = new List<string>();
				if (chCfg.ChSelectMode == 0)
				{
					if (chCfg.MonName == null || chCfg.MonName.Trim().Length == 0)
					{
						// ShowBit is reset before the message so the channel does not stay in bit
						// mode without bits.
						chCfg.ShowBit = false;
						MessageBox.Show(Properties.Resources.请选选择监控数据项, Properties.Resources.操作提示,
							MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
						return;
					}

					// Monitor 11 is the fault code per the existing comment; its bit descriptions
					// are the alarm names in the first language.
					if (chCfg.MonNumber == 11)   //故障代码
					{
						//描述不同语言
						var dataItem = _cdx.Data.Alarm;
						for (var i = 0; i < dataItem.Count; i++)
						{
							bitDescription.Add(dataItem[i].Name[0]);
						}
					}
					else
					{
						List<global::DorveDor.Property.Monitor_DataIO.BitProp> ioStatus = null;
						// These monitor numbers have per-bit IO name tables; any other monitor
						// leaves the description list empty, so its bits get generic names below.
						switch (chCfg.MonNumber)
						{
							case 13: ioStatus = _cdx.Data.MonSta.StandDataDI.IO; break;
							case 14: ioStatus = _cdx.Data.MonSta.StandDataDO.IO; break;
							case 18: ioStatus = _cdx.Data.MonSta.InterIO.IO; break;
							case 211: ioStatus = _cdx.Data.MonSta.InterDataDI.IO; break;
							case 212: ioStatus = _cdx.Data.MonSta.InterDataDO.IO; break;
							case 213: ioStatus = _cdx.Data.MonSta.NormalDataDI.IO; break;
							case 214: ioStatus = _cdx.Data.MonSta.NormalDataDO.IO; break;
						}
						if (ioStatus != null)
						{
							//描述不同语言
							for (var i = 0; i < ioStatus.Count; i++)
							{
								bitDescription.Add(ioStatus[i].Name == null ? "" : ioStatus[i].Name[0]);
							}
						}
					}
					chTitle = chCfg.MonName;
				}
				else if (chCfg.ChSelectMode == 1)
				{
					if (chCfg.PdoName == null || chCfg.PdoName.Trim().Length == 0)
					{
						chCfg.ShowBit = false;
						MessageBox.Show(Properties.Resources.您选择的Pdo编号无效, Properties.Resources.操作提示,
							MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
						return;
					}

					chTitle = chCfg.PdoName;
				}
				else if (chCfg.ChSelectMode == 2)
				{
					if (chCfg.DebugName == null || chCfg.DebugName.Trim().Length == 0)
					{
						chCfg.ShowBit = false;
						MessageBox.Show(Properties.Resources.请先输入调试变量地址, Properties.Resources.操作提示,
							MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Yes);
						return;
					}

					chTitle = chCfg.DebugName;
				}

				// The dialog opens with the current mask, so previous choices are pre-ticked.
				var bitSelectDlg = new WinBitSelector(chCfg.BitSelect, bitDescription);
				if (bitSelectDlg.ShowDialog() == true)
				{
					chCfg.BitSelect = bitSelectDlg.Value;
					chCfg.BitChannel.Clear();
					byte i = 0;
					// Each of the 32 bits is tested with an unsigned shift, e.g. mask 0x5 produces
					// bit channels for bits 0 and 2.
					while (i < 32)
					{
						if ((chCfg.BitSelect & ((UInt32)1 << i)) > 0)
						{
							var bitChParam = new DataTraceConfig.ChannelParameter.BitChannelParam();
							bitChParam.BitNo = i;
							bitChParam.BitShow = true;
							// Each GenerateColor waits 30 ms, so selecting many bits takes roughly
							// 30 ms per bit before the list is complete.
							bitChParam.BitColor = await GenerateColor();
							bitChParam.BitGroup = GenerateGroup("BitGroup");

							// Bits with a description are named "i.description"; others get the
							// channel title, e.g. "Speed[rpm]-Bit.7".
							if (i < bitDescription.Count)
							{
								bitChParam.BitName = i + "." + bitDescription[i];
								bitChParam.NameEffective = true;
							}
							else
							{
								bitChParam.BitName = chTitle + "-Bit." + i;
							}
							chCfg.BitChannel.Add(bitChParam);
						}

						i++;
					}

					(sender as CheckBox).ToolTip = "0x" + chCfg.BitSelect.ToString("X8");
				}
			}
			else
			{
				chCfg.BitChannel.Clear();
			}
		}

		/// <summary>
		/// The drop-down is closed at once and a WinMonSelector dialog opened near the mouse
		/// instead. On OK the chosen monitor fills the channel's name, number, unit and type, a
		/// group is derived from the unit and the title list rebuilt. Config is enabled afterwards
		/// whether or not a choice was made.
		/// </summary>
		private void CboMonName_DropDownOpened(object sender, EventArgs e)
		{
			var comboBox = sender as ComboBox;
			comboBox.IsDropDownOpen = false;    //不立即显示

			var chCfg = comboBox.DataContext as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
				return;

			var winSelector = new WinMonSelector(_cdx);
			// https://stackoverflow.com/a/47634153
			Point position = Mouse.GetPosition(this);
   winSelector.WindowStartupLocation = WindowStartupLocation.Manual;
   winSelector.Left = Left + position.X - 20;      //转换后的鼠标坐标
   winSelector.Top = Top + position.Y;          //下移一行 

			// Cancelling leaves the channel's previous monitor settings untouched.
			if (winSelector.ShowDialog() == true)
			{
				chCfg.MonName = winSelector.SelMonName.ToString();
				chCfg.MonNumber = winSelector.SelMonNum;
				chCfg.MonUnit = winSelector.SelUnit;
				chCfg.MonType = winSelector.SelDataType;
				chCfg.ChGroup = GenerateGroup(chCfg.MonUnit);

				chCfg.SelectedIndexMonitorTitle = -1;
				chCfg.MonTitleCollection.Clear();
				chCfg.MonTitleCollection.Add(chCfg.MonName);
				chCfg.SelectedIndexMonitorTitle = 0;

				// Channel No is one-based while TrigChannel is zero-based, hence the minus one.
				RefreshTrigLevlUnit(chCfg.MonNumber, chCfg.No - 1);
			}

			btnConfig.IsEnabled = true;
		}

		/// <summary>
		/// After loading, a change on a PDO-mode channel reads the drive's PDO mapping and, if the
		/// selected entry resolves in the object dictionary, updates the channel's PDO name and
		/// data type.
		/// </summary>
		private async void PdoComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_notChangedCfg)
				return;
			ComboBox cbo = sender as ComboBox;

			var context = cbo.DataContext;

			var chCfg = context as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
			{
				return;
			}
			else
			{
				if (chCfg?.ChSelectMode != 1)
				{
					return;
				}
				var pdoDataType = string.Empty;
				var pdoName = string.Empty;
				// Strings are passed by value, so the results come back in the returned array as
				// [found, dataType, name].
				var ret = await ReadPdoInfo(chCfg.PdoMode, pdoDataType, pdoName, chCfg.PdoNumber);
				
				pdoDataType = (string)ret[1];
				pdoName = (string)ret[2];
				if ((bool)ret[0])
				{
					chCfg.PdoDataType = pdoDataType;
					chCfg.PdoName = pdoName;
				}
			}
		}

		/// <summary>
		/// Enter commits the address typed in the box; leaving the box does the same via
		/// TxtAddress_LostFocus.
		/// </summary>
		private void TxtAddress_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				SetDebugAddress(sender);
			}
		}

		/// <summary>
		/// Accepts the address text only when it is exactly 10 characters long, parses it with
		/// GetStringValue(10) and stores it as the channel's 32-bit debug address.
		/// </summary>
		private void SetDebugAddress(object sender)
		{
			var chCfg = (sender as Control).DataContext as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
				return;

			var tbDebugAddress = sender as TextBox;
			if (tbDebugAddress == null)
				return;

			// Any other length shows a message and leaves the stored address unchanged.
			if (tbDebugAddress.Text.Length != 10)
			{
				MessageBox.Show(Res.Helper.数据长度不正确, Properties.Resources.操作提示, MessageBoxButton.OK);
				return;
			}

			tbDebugAddress.Foreground = Brushes.Black;
			// Black foreground clears any error colour set on the box.
			chCfg.DebugAddress = (UInt32)(tbDebugAddress.Text.GetStringValue(10));

			return;
		}
		/// <summary>
		/// Toggles whether the channel curve is shown and pushes the change to the viewer through
		/// message 2.
		/// </summary>
		private void WinTrace_chkShowClick(object sender, RoutedEventArgs e)
		{
			var chCfg = (sender as Control).DataContext as DataTraceConfig.ChannelParameter;
			if (chCfg == null)
				return;

			chCfg.ChShow = !chCfg.ChShow;
			SendChangeParam(chCfg);
		}
		/// <summary>
		/// Ignored until the window has loaded; afterwards the trigger unit label follows the
		/// chosen trigger channel.
		/// </summary>
		private void CboTrigChan_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!this.IsLoaded)
				return;           //for first time loading

			ComboBox trigChCbo = sender as ComboBox;
			if (VM.CurrentSelectedConfig == null)
				return;

			SetTrigUnit();
		}
		/// <summary>
		/// Maps the combo box index 0..6 onto TRIG_MODE in the same order; any other index leaves
		/// the mode as it was. The trigger-level controls are then enabled or disabled for that
		/// mode.
		/// </summary>
		private void CboTrigMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The event can fire during InitializeComponent before txtTrigLevel exists; this check
			// skips that case.
			if (txtTrigLevel == null)
				return;

			var index = (sender as ComboBox).SelectedIndex;

			switch (index)
			{
				case 0:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.自动模式;
					break;
				case 1:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.上升沿触发;
					break;
				case 2:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.下降沿触发;
					break;
				case 3:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.双边沿触发;
					break;
				case 4:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.超出误差带触发;
					break;
				case 5:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.落入误差带触发;
					break;
				case 6:
					VM.CurrentSelectedConfig.TrigMode = TRIG_MODE.外部同步输入触发;
					break;
				default:
					break;
			}

			if (VM.CurrentSelectedConfig != null)
				RefreshTrigModeConfig((int)VM.CurrentSelectedConfig.TrigMode);
		}
		/// <summary>
		/// Validates the trigger level text against the trigger channel's data type. A monitor uses
		/// its monitor type, a PDO is checked as UINT32 and a debug variable uses its DEBUG_TYPE
		/// name. An invalid value turns the text red and disables Config, so it cannot be sent.
		/// </summary>
		private void TxtTrigLevel_TextChanged(object sender, TextChangedEventArgs e)
		{
			#region 窗口加载前不处理
			if (!this.IsLoaded)
				return;
			#endregion

			TextBox tbTrigLevel = sender as TextBox;
			String dataType = "";
			if (VM.CurrentSelectedConfig != null){
				int TrigChannel = VM.CurrentSelectedConfig.TrigChannel;
				try
				{
					DataTraceConfig.ChannelParameter channel = VM.CurrentSelectedConfig.Channels[TrigChannel];

					if (channel.ChSelectMode == 0)
					{
						int monNumber = VM.CurrentSelectedConfig.Channels[TrigChannel].MonNumber;
						// Before the monitor table is read, dataType stays empty and IsValueValid
						// rejects the text.
						if (_cdx.Data.Mon.Count != 0)
						{
							dataType = _cdx.Data.Mon[monNumber].DataType;
						}
					}
					if (channel.ChSelectMode == 1)
					{
						dataType = "UINT32";
					}
					if (channel.ChSelectMode == 2)
					{
						// The enum name feeds IsValueValid's switch, e.g. "IQ24" is accepted only
						// as a whole 32-bit integer.
						dataType = VM.CurrentSelectedConfig.Channels[TrigChannel].DebugDataType.ToString();
					}
					if (IsValueValid(tbTrigLevel.Text, dataType))
					{
						tbTrigLevel.Foreground = Brushes.Blue;
						btnConfig.IsEnabled = true;

					}else{
						tbTrigLevel.Foreground = Brushes.Red;
						btnConfig.IsEnabled = false;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("TxtTrigLevel_TextChanged:"+ ex?.StackTrace);
				}
			}
		}
		/// <summary>
		/// TrigBitMode and IsBitTrig are kept in step here, then SetTrigShowUI swaps between the
		/// level box and the bit box.
		/// </summary>
		private void ChkBitTrig_Click(object sender, RoutedEventArgs e)
		{
			bool bitMode;
			if (chkBitTrig.IsChecked == false)
			{
				bitMode = false;
				VM.CurrentSelectedConfig.TrigBitMode = TRIG_BITMODE.DISABLE;
			}
			else
			{
				bitMode = true;
				VM.CurrentSelectedConfig.TrigBitMode = TRIG_BITMODE.ENABLE;
			}
			VM.CurrentSelectedConfig.IsBitTrig = bitMode;
			SetTrigShowUI(bitMode);
		}

		/// <summary>
		/// Checking configures and starts a capture, then disables the manual buttons. The
		/// operating timer is stopped so it does not re-enable them, and the auto timer repeats
		/// configure-and-start every InterTime seconds. Unchecking stops the auto timer, re-enables
		/// the buttons and restarts the operating timer.
		/// </summary>
		private async void ChkAutoRead_Click(object sender, RoutedEventArgs e)
		{
			var chk = sender as CheckBox;
			if (chk.IsChecked == true)
			{
				// Both click handlers are async void and are not awaited; the 1 ms delay only
				// yields once between sending the configuration and starting.
				BtnConfig_Click(btnConfig, null);

				await Task.Delay(1);

				BtnStart_Click(btnStart, null);

				btnConfig.IsEnabled = false;
				btnStart.IsEnabled = false;
				btnRead.IsEnabled = false;
				btnSave.IsEnabled = false;
				_operatingTimer.Stop();

				// InterTime is whole seconds, e.g. 5 gives a new capture attempt every five
				// seconds.
				_readAutoTimer.Interval = new TimeSpan(0, 0, 0, VM.CurrentSelectedConfig.InterTime, 0);
				// Removing before adding keeps exactly one subscription however often the box is
				// toggled.
				_readAutoTimer.Tick -= ReadAutoTimer_Tick;
				_readAutoTimer.Tick += ReadAutoTimer_Tick;
				_readAutoTimer.Start();
			}
			else
			{
				_readAutoTimer.Stop();
				btnConfig.IsEnabled = true;
				btnStart.IsEnabled = true;
				btnRead.IsEnabled = true;
				btnSave.IsEnabled = true;

				_operatingTimer.Start();
			}
		}

        /// <summary>
        /// Fetch all the elements in visual tree of a dependency object of given type T and of the specified name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns>Collection of elements of type T</returns>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Walks the visual tree depth-first, yielding each matching element before its
            // descendants; results are produced lazily as the caller enumerates, and a null root
            // yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion continues through non-matching children too, so matches nested
                    // inside other element types are found.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the loading overlay only while the connection reports remaining work, and the
        /// finally block hides it even if sending the configuration throws.
        /// </summary>
        private async void BtnConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //启动数据完成就不显示了;显示loading层
                if(_cdx?.Remaining>0)        {
                        Loading.Visibility = Visibility.Visible; 
                    }
                await AsyncConfigToMachine();
            }
            finally
            {
                Loading.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the configuration only if CheckPacket passes. The operating timer is then
        /// restarted so buttons follow the new state, and it runs even when the drive rejects the
        /// configuration. On a failed check the timer is stopped and Start/Read/Save disabled,
        /// since the timer would otherwise re-enable them.
        /// </summary>
        async Task<bool> AsyncConfigToMachine()
        {
            bool ok = await CheckPacket();
            if (ok)
            {
                /* 写入驱动器 */
                ok = await ConfigToMachine();
                _operatingTimer.Start();
            }
            else
            {
                // 校验失败，功能按钮不可编辑
                _operatingTimer.Stop();
                btnStart.IsEnabled = false;
                btnRead.IsEnabled = false;
                btnSave.IsEnabled = false;
            }
            return ok;
        }
        /// <summary>
        /// Toggles start/stop via StartTrace, but only while the agc check box is not checked, with
        /// the loading overlay shown when the connection has pending work.
        /// </summary>
        public async void BtnStart_Click(object sender, RoutedEventArgs e)
		{
         //启动数据完成就不显示了
         //显示loading层
         try
         {
            if (_cdx?.Remaining > 0)
            {
               Loading.Visibility = Visibility.Visible;
            }
            //看一下auto 按钮是否被选中了
            if (agc.IsChecked != true)
					await StartTrace();
         }
         finally
         {
            Loading.Visibility = Visibility.Collapsed;
         }
      }
      /// <summary>API funktion</summary>
      /// <returns></returns>
      public async void BtnStartAll_Click()
      {
         // Unlike BtnStart_Click, this entry point ignores the agc check box and always calls
         // StartTraceAll.
         try
         {
            //启动数据完成就不显示了
            //显示loading层
            if (_cdx?.Remaining > 0)
            {
               Loading.Visibility = Visibility.Visible;
            }
            await StartTraceAll();
         }
         finally
         {
            Loading.Visibility = Visibility.Collapsed;
         }
      }
      /// <summary>
      /// Reads the trace block from the drive, shows the receive status in the label and title,
      /// then writes it to the viewer's CSV; message 1 is sent to the viewer only when the file was
      /// written.
      /// </summary>
      private async void BtnRead_Click(object sender, RoutedEventArgs e)
		{
			// 保存trace至驱动器内存
			bool ret = await _cdx.BlockDataRead(BLOCK_CODE.TRACE, BLOCK_SUBCODE.NONE, "", CommunicationProtocol.CommandPriorityLevel.High);
			lbStatus.Content = "ReadTraceData: " + _cdx.LastRxStatus;
         // Online the title includes the device remark and one-based axis; offline the axis is
         // shown as "???".
         if (_cdx.isDriveProOnLine)
            Title = Properties.Resources.数据追踪 + " [" + lbStatus.Content?.ToString() + "] [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
         else
            Title = Properties.Resources.数据追踪 + " [" + lbStatus.Content?.ToString() + "] [" + Res.Helper.轴号 + "???]";
         // 刷新trace数据至曲线显示控件，保存csv至临时文件夹
         bool ret2 = await SaveTraceData(VM.CurrentSelectedConfig, false, _viewer.FileName);
			lbStatus.Content = "SaveViewerData: " + (ret2 == true ? "OK" : "Error");
			if (ret2)
				_viewer.SendMsgToViewer(1);
		}
		/// <summary>
		/// Saves the current capture to a user-chosen CSV, starting in the directory remembered in
		/// the per-user registry. After a successful save it stores that directory and offers to
		/// open the file with its associated program.
		/// </summary>
		private async void BtnSave_Click0(object sender, RoutedEventArgs e)
		{
			var saveDefDir = string.Empty;
			RegistryKey CurrKey = Registry.CurrentUser;
			RegistryKey cfgKey = CurrKey.OpenSubKey(@"Software\ExampleVendor\DrivePro\Path");
			if (cfgKey != null)
				saveDefDir = cfgKey.GetValue("TraceSave") as string;    //configuration file last save directory
			// Data folder for software
			if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Data")){
				Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Data");
			}
			// Falls back to the application's Data folder when the remembered directory is
			// missing, empty or no longer exists.
			if (saveDefDir == string.Empty || saveDefDir == null || !Directory.Exists(saveDefDir))
				saveDefDir = AppDomain.CurrentDomain.BaseDirectory + "Data";
			var saveDlg = new Microsoft.Win32.SaveFileDialog
			{
				Filter = string.Format("Files (*.{0})|*.{0}", "csv"),
				FileName = "TraceData_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv",
				Title = Res.Helper.保存,
				InitialDirectory = saveDefDir
			};
			// Cancelling the dialog does nothing further.
			if (saveDlg.ShowDialog() == true)       //fileName(full path) returned by function of ShowDialog
			{
				var fileFullPath = @saveDlg.FileName;
				var sta = await SaveTraceData(VM.CurrentSelectedConfig, true, fileFullPath);
				lbStatus.Content = "SaveTraceData: " + (sta == true ? "OK" : "Error");
            if (_cdx.isDriveProOnLine)
               Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else
               Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
            if (sta)
				{
					// The key is opened writable, or created, so the directory can be stored for
					// the next save.
					var userKey = CurrKey.OpenSubKey(@"Software\ExampleVendor\DrivePro\Path", true);
					if (userKey == null)
						userKey = CurrKey.CreateSubKey(@"Software\ExampleVendor\DrivePro\Path", true);
					if (userKey != null)
						userKey.SetValue("TraceSave", Path.GetDirectoryName(fileFullPath));

					if (MessageBox.Show(Properties.Resources.保存数据成功_需要打开请按_Y, Properties.Resources.导出数据, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
					{
						try
						{
							// Quoting keeps a path containing spaces together as a single argument
							// for the shell.
							fileFullPath = "\"" + fileFullPath + "\"";
							Process.Start(new ProcessStartInfo(fileFullPath) { UseShellExecute = true });
						}
						catch (Exception)
						{
							MessageBox.Show(Properties.Resources.打开应用程序失败);
						}
					}
				}
			}
   }
   /// <summary>
   /// Same flow as BtnSave_Click0 without any registry lookup. saveDefDir starts empty, so the
   /// dialog always opens in the Data folder. The suggested name carries remark, axis, port and a
   /// timestamp, e.g. "&lt;remark&gt;_0_3_&lt;timestamp&gt;_TraceData.csv".
   /// </summary>
   private async void BtnSave_Click(object sender, RoutedEventArgs e)
   {
      var saveDefDir = string.Empty;
      // Data folder for software
      if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Data"))
      {
         Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Data");
      }
      // Always true here because saveDefDir was just set to empty, so the Data folder is the
      // starting directory.
      if (saveDefDir == string.Empty || saveDefDir == null || !Directory.Exists(saveDefDir))
         saveDefDir = AppDomain.CurrentDomain.BaseDirectory + "Data";
      var saveDlg = new Microsoft.Win32.SaveFileDialog
      {
         Filter = string.Format("Files (*.{0})|*.{0}", "csv"),
         FileName = _cdx.Data.Info.ID.RemarkInfo.Value + "_" + _cdx.Axis + "_" + _cdx.PortNumber + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_TraceData.csv",
         Title = Res.Helper.保存,
         InitialDirectory = saveDefDir
      };
      if (saveDlg.ShowDialog() == true)       //fileName(full path) returned by function of ShowDialog
      {
         var fileFullPath = @saveDlg.FileName;
         var sta = await SaveTraceData(VM.CurrentSelectedConfig, true, fileFullPath);
         lbStatus.Content = "SaveTraceData: " + (sta == true ? "OK" : "Error");
         if (_cdx.isDriveProOnLine)
            Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
         else
            Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
         if (sta)
         {
            if (MessageBox.Show(Res.Helper.轴号 + (_cdx.Axis + 1) + Properties.Resources.保存数据成功_需要打开请按_Y, Properties.Resources.导出数据, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                  try
                  {
                     fileFullPath = "\"" + fileFullPath + "\"";
                     Process.Start(new ProcessStartInfo(fileFullPath) { UseShellExecute = true });
                  }
                  catch (Exception)
                  {
                     MessageBox.Show(Res.Helper.轴号+(_cdx.Axis + 1) + Properties.Resources.打开应用程序失败);
                  }
            }
         }
      }
   }
   /// <summary>
   /// Keeps the hosted viewer the same size as its host control.
   /// </summary>
   private void WinHost_Resize(object sender, EventArgs e)
		{
			_viewer.Resize(WinHost.Width, WinHost.Height);
		}
		/// <summary>
		/// Maps _funcBtnState onto button enablement once per second while communication is up, and
		/// disables every button while it is down. In NotStarted, Config keeps whatever state it
		/// had; after a successful start only Start (now STOP) stays usable.
		/// </summary>
		private void OperatingTimer_Elapsed(object sender, EventArgs e)
		{
			if (_cdx.CommOK)
			{
				switch (_funcBtnState)
				{
					// Nothing configured yet: capture and export are blocked until a configuration
					// succeeds.
					case FuncButtonStatus.NotStarted:
						{
							btnStart.IsEnabled = false;
							btnRead.IsEnabled = false;
							btnSave.IsEnabled = false;
						}
						break;
					case FuncButtonStatus.CfgSuccess:
						{
							btnConfig.IsEnabled = true;
							btnStart.IsEnabled = true;
							btnRead.IsEnabled = false;
							btnSave.IsEnabled = true;
						}
						break;
					case FuncButtonStatus.StartSuccess:
						{
							btnConfig.IsEnabled = false;
							btnStart.IsEnabled = true;
							btnRead.IsEnabled = false;
							btnSave.IsEnabled = false;
						}
						break;
					case FuncButtonStatus.StopSuccess:
						{
							btnConfig.IsEnabled = true;
							btnStart.IsEnabled = true;
							btnRead.IsEnabled = true;
							btnSave.IsEnabled = true;
						}
						break;
					default:
						{
							btnConfig.IsEnabled = false;
							btnStart.IsEnabled = false;
							btnRead.IsEnabled = false;
							btnSave.IsEnabled = false;
						}
						break;
				}
			}
			else
			{
				btnConfig.IsEnabled = false;
				btnStart.IsEnabled = false;
				btnRead.IsEnabled = false;
				btnSave.IsEnabled = false;
			}

		}
        /// <summary>按键状态切换</summary>
        /// <returns></returns>
        public void btnState()
        {
        }
		/// <summary>
		/// While a capture is awaited (progress &gt; 0), each tick advances the spinner and '&gt;'
		/// progress and polls the drive's internal state. Once the drive reports the trace stored
		/// and at least four ticks have passed, it stops the timer, sends STOP, reads the block and
		/// marks data as read. The tick after that restores the caption.
		/// </summary>
		private async void RefreshDataTimer_Elapsed(object sender, EventArgs e)
		{
			// Progress 0 means no capture is pending.
			if (_readDataProgress > 0)
			{
				// The old value is compared before the increment, so the value runs 2, 3 … 11 and
				// then wraps to 1, giving one to eleven '>' characters.
				if (_readDataProgress++ > 10)       //读取中
					_readDataProgress = 1;
				// The spinner turns 10 degrees per tick and wraps at 360, i.e. one turn every 36
				// ticks.
				lineRotate.Angle += 10;
				if (lineRotate.Angle >= 360)
					lineRotate.Angle = 0;
				lbStatus.Content = new string('>', _readDataProgress);
				if (_cdx.isDriveProOnLine)
					Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
				else
					Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
				// The monitor address table must contain "SystemInternalState", otherwise the
				// dictionary lookup throws.
				var Nums = new [] { (UInt16)_cdx.Data.dicSpecificMonitorAddr["SystemInternalState"] };
				await _cdx.Monitor(MON_CODE.NONE, 1, Nums);
				// Starting from 1, progress reaches 5 after four ticks, so a stale "stored" state
				// right after START is not taken as completion.
				if (_cdx.Data.MonSta.SysInter.TraceSave == global::DorveDor.Property.Monitor_SysInterSta.TRACESAVE.数据跟踪存储完成 && _readDataProgress >= 5)
				{
					_readDataProgress = 0;
					_refreshDataTimer.Stop();
					btnStart.Content = "START";

					var ret = await _cdx.TraceStart(START_CODE.STOP, "", CommunicationProtocol.CommandPriorityLevel.High);
					// A successful STOP enables Read and Save; a failed one falls back to the
					// configured state.
					_funcBtnState = ret == true ? FuncButtonStatus.StopSuccess : FuncButtonStatus.CfgSuccess;

					await ReadBlockData();
					_readingData = true;
				}
			}
			else
			{
				// Runs once after a read: restores the START caption and stops the timer.
				if (_readingData)
				{
					_readingData = false;
					btnStart.Content = "START";
					_refreshDataTimer.Stop();
				}
			}

		}
		/// <summary>
		/// Polls the drive every 300 ms after a successful start until it reports the trace stored,
		/// then stops the trace, sets the button state and reads the block. It also updates the
		/// spinner, progress and title each pass. The loop ends early when IsStart becomes false,
		/// on STOP or window close. Each pass awaits before calling the next, so the chain does not
		/// deepen the call stack.
		/// </summary>
		public async void test()
		{
			if (_readDataProgress++ > 10)       //读取中
				_readDataProgress = 1;
			lineRotate.Angle += 10;
			if (lineRotate.Angle >= 360)
				lineRotate.Angle = 0;
			lbStatus.Content = new string('>', _readDataProgress);
			if (_cdx.isDriveProOnLine)
				Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
			else
				Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
			var Nums = new [] { (UInt16)_cdx.Data.dicSpecificMonitorAddr["SystemInternalState"] };
			await _cdx.Monitor(MON_CODE.NONE, 1, Nums);
			// Unlike the timer handler, there is no minimum progress count here, and
			// _readDataProgress is not reset after completion.
			if (_cdx.Data.MonSta.SysInter.TraceSave == global::DorveDor.Property.Monitor_SysInterSta.TRACESAVE.数据跟踪存储完成)
			{
				_refreshDataTimer.Stop();
				btnStart.Content = "START";

				var ret = await _cdx.TraceStart(START_CODE.STOP, "", CommunicationProtocol.CommandPriorityLevel.High);
				_funcBtnState = ret == true ? FuncButtonStatus.StopSuccess : FuncButtonStatus.CfgSuccess;

				await ReadBlockData();

			}
			else
			{
				// IsStart is the only exit besides completion; StartTrace's STOP branch and
				// Window_Closing clear it.
				if (IsStart)
				{
					await Task.Delay(300);
					test(); //再次调用
				}
			}

		}
      /// <summary>
      /// Gate for the test polling loop, set true on a successful START and false on STOP or close.
      /// </summary>
      bool IsStart = true;  //一输开始采集才改变此值
        /// <summary>
        /// Each auto-read tick sends the configuration first and starts a capture only if that
        /// succeeded, storing the result in Isadopt.
        /// </summary>
        private async void ReadAutoTimer_Tick(object sender, EventArgs e)
		{
			Isadopt = await AsyncConfigToMachine();
			await Task.Delay(1);
			if (Isadopt)
				await StartTrace();
		}
		/// <summary>
		/// Result of the last configuration write made by the auto-read timer.
		/// </summary>
		bool Isadopt = false;       //如果写配置成功的话就采集数据

		#endregion

		#region 私有方法（Private Methods）

		/// <summary>
		/// Loads the configuration list, then, only when online, points the viewer at the axis's
		/// previous CSV if one exists, which is the same path Window_Loaded sets afterwards.
		/// </summary>
		private void InitUI()
		{
			/* 加载采样配置 */
			InitCfgUI();

			/* 自动加载上次追踪的数据 */
			if (_cdx.isDriveProOnLine)
			{
				// Example path: axis 0 gives "<app dir>Data\TraceDataAxis0.csv".
				var fileName = "TraceDataAxis" + _cdx.Axis + ".csv";
				string saveFile = AppDomain.CurrentDomain.BaseDirectory + "Data\\" + fileName;
				if (File.Exists(saveFile))
				{
					_viewer.FileName = saveFile;
				}
			}
		}

		/// <summary>
		/// Loads the configuration list from the per-device JSON file named as in Window_Closing,
		/// creating eight default configurations and the file when it is missing. A loaded list
		/// that is empty is refilled with eight defaults. Any configuration with a channel whose
		/// monitor number is not in the current monitor table is replaced by defaults keeping its
		/// name. The configuration marked IsSelected becomes current, else the first one.
		/// </summary>
		private void InitCfgUI()
		{
         var filename = GlobalToolKit.TRACE_PATH;
         // The device type decides which file belongs to the connected product, so switching
         // products loads a different configuration set.
         if (_cdx?.Data?.Info?.Connection?.FirstDeviceType !=null)
         {
            if(GlobalToolKit.Language.Contains("en"))
               filename = string.Format("{0}{1}-{2}-en.dat", GlobalToolKit.TRACE_PATH, _cdx?.Data?.Info?.Connection?.FirstDeviceType,_cdx.Axis);
            else
               filename = string.Format("{0}{1}-{2}.dat", GlobalToolKit.TRACE_PATH, _cdx?.Data?.Info?.Connection?.FirstDeviceType, _cdx.Axis);
         }
         else
         {
            filename = string.Format("{0}CDS7S-{1}.dat", GlobalToolKit.TRACE_PATH, _cdx.Axis);
         }

         // The first Add indexes lsVer[5] without a null-conditional, so the version list must
         // contain at least six entries here.
         if (!File.Exists(filename))//如果软件的默认数据路径下面没有对应的Trace配置文件，新建一个；主要用于不同产品切换时，将Trace配置文件切换成实际连接产品型号对应的ChannelSelect
			{
					 VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置1, VerInfo = _cdx.Data.lsVer[5].DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置2, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
					 VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置3, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置4, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
					 VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置5, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置6, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
					 VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置7, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置8, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
					 VM.CurrentSelectedConfig = VM.ConfigCollection[0];
					 var json = JsonConvert.SerializeObject(VM.ConfigCollection, Newtonsoft.Json.Formatting.Indented);
					 File.WriteAllText(filename, json);

			}
			else
			using (StreamReader sr = File.OpenText(filename))//对应的配置文件存在，读到VM中
				using (JsonReader reader = new JsonTextReader(sr))
				{
					JsonSerializer serializer = new JsonSerializer();
					// A null result, e.g. from an empty file, becomes an empty collection so the
					// default refill below applies.
					VM.ConfigCollection = serializer.Deserialize<ObservableCollection<DataTraceConfig>>(reader) ?? new ObservableCollection<DataTraceConfig>();
					/* 如果加载出错，或是没有配置项 */
					if (VM?.ConfigCollection?.Count == 0)
					{
						VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置1, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置2, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
						VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置3, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置4, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
						VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置5, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置6, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
						VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置7, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置8, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
					}
                // 清除不存在的监控项（主要通过检测数据追踪是否存在相应编辑过的监控数据）
                for (int Index = 0; Index < VM?.ConfigCollection?.Count; ++Index)
                {
                    // 所有变量只要有一个不存在，它的监控项就会进行调整！
                    bool deleted = false;
                    // Every channel is checked, including PDO and variable channels, using their
                    // MonNumber value.
                    for (int i = 0; i < VM.ConfigCollection[Index].Channels.Count; ++i)
                    {
                        // Example: a saved channel using monitor 300 on a device without monitor
                        // 300 resets that whole configuration.
                        if (_cdx.Data.Mon.Where(m => m.Number == VM.ConfigCollection[Index].Channels[i].MonNumber).Count() < 1)
                        {
                            deleted = true;
                            break;
                        }
                    }
                    if (deleted)
                    {
                        var name= VM.ConfigCollection[Index].Name;
                        // The replacement keeps only the name; VerInfo is left at its default.
                        VM.ConfigCollection[Index] = new DataTraceConfig(true) { Name = name };
                    }
                }
					// Falls back to the first configuration when none is flagged, so the list must
					// not be empty at this point, which the refill above ensures.
					VM.CurrentSelectedConfig = VM?.ConfigCollection?.Where(c => c.IsSelected)?.Count() > 0 ? VM?.ConfigCollection?.Where(c => c.IsSelected)?.FirstOrDefault() : VM.ConfigCollection[0];
				}
			RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
			RefreshTrigModeConfig((int)VM.CurrentSelectedConfig.TrigMode);
		}
		/// <summary>
		/// Resets the current configuration to defaults: eight channels of 1024 points, sample
		/// factor 1, trigger at 50 % and level 0, with bit triggering off. Every channel returns to
		/// monitor mode with no source. The trigger list and controls are rebuilt. Channel colours
		/// and groups are not touched.
		/// </summary>
		private void SetDefaultConfig()
		{
			VM.CurrentSelectedConfig.Description = "";
			VM.CurrentSelectedConfig.Remark = "";
			VM.CurrentSelectedConfig.ChannelQty = 8;
			VM.CurrentSelectedConfig.ChannelDataLen = 1024;
			VM.CurrentSelectedConfig.SampleTime = 1;
			VM.CurrentSelectedConfig.TrigPos = 50;
			VM.CurrentSelectedConfig.TrigLevel = 0;
			VM.CurrentSelectedConfig.IsReadAuto = false;
			VM.CurrentSelectedConfig.IsSaveAuto = false;
			VM.CurrentSelectedConfig.IsSaveSysTime = false;
			VM.CurrentSelectedConfig.TrigBitMode = TRIG_BITMODE.DISABLE;
			VM.CurrentSelectedConfig.IsBitTrig = false;

			/* 下拉触发通道列表的内容恢复默认 */
			VM.CurrentSelectedConfig.TrigerChannel.Clear();
			// i numbers the trigger entries one-based, giving "<channel label>1" … "<channel
			// label>8".
			int i = 0;
			foreach (var item in VM.CurrentSelectedConfig.Channels)
			{
				item.ChSelectMode = 0;
				item.MonName = null;
				item.MonNumber = 0;
				item.PdoMode = 0;
				item.PdoName = null;
				item.PdoNumber = 0;
				item.DebugName = null;
				item.DebugDataType = DEBUG_TYPE.INT32;
				item.DebugAddress = 0;
				item.Cpu = CPU.CPU1;
				item.ShowBit = false;
				item.BitChannel.Clear();

				VM.CurrentSelectedConfig.TrigerChannel.Add(string.Format("{0}{1}", Res.Helper.通道, i + 1));
				i++;
			}
			VM.CurrentSelectedConfig.TrigChannel = 0;
			// Selecting the last index makes every channel visible.
			VM.CurrentSelectedConfig.SelectedIndexChannle = VM.CurrentSelectedConfig.Channels.Count - 1;

			// trigger mode and channel reset
			lbBitLevel.Content = "";
			lbBitLevelDesc.Content = Properties.Resources.触发电平;
			txtTrigLevel.Visibility = Visibility.Visible;
			txtTrigBit.Visibility = Visibility.Collapsed;
			chkBitTrig.IsChecked = false;
		}

		/// <summary>
		/// Gives a random colour only to channels and bit channels that have none; each colour
		/// costs about 30 ms, and the async void method returns at the first await.
		/// </summary>
		private async void SetDefaultChannelColor()
		{
			/* 随机生成通道颜色 */
			foreach (var item in VM.CurrentSelectedConfig.Channels)
			{
				if (item.ChColor.Length == 0)
				{
					item.ChColor = await GenerateColor();
				}

				foreach (var subItem in item.BitChannel)
				{
					if (subItem.BitColor.Length == 0)
					{
						subItem.BitColor = await GenerateColor();
					}
				}
			}
		}
		/// <summary>
		/// Removes from GroupSet every group key that no channel or bit channel of the current
		/// configuration uses.
		/// </summary>
		private void SaveConfig(DataTraceConfig cfg)
		{
			// Iterating by index from the end lets entries be removed without shifting the ones
			// not yet visited.
			for (int i = VM.CurrentSelectedConfig.GroupSet.Count() - 1; i != -1; i--)
			{
				var itemG = VM.CurrentSelectedConfig.GroupSet.ElementAt(i);
				var notExist = false;
				foreach (var item in VM.CurrentSelectedConfig.Channels)
				{
					foreach (var item2 in item.BitChannel)
					{
						if (itemG.Key == item2.BitGroup)
						{
							notExist = true;
							break;
						}
					}
					// notExist becomes true when the key is in use by the channel itself or by one
					// of its bit channels.
					if (itemG.Key == item.ChGroup)
					{
						notExist = true;
					}
					if (notExist)
					{
						break;
					}
				}
				// A key with no user left is dropped from the group table.
				if (!notExist)
				{
					VM.CurrentSelectedConfig.GroupSet.Remove(itemG.Key);
				}
			}

			var json = JsonConvert.SerializeObject(VM.ConfigCollection, Newtonsoft.Json.Formatting.Indented);
		}

		/// <summary>
		/// Reads a stored configuration from the per-axis registry key, falling back to a shared
		/// key, under the value "Index&lt;cfgIndex&gt;". Text shorter than 10 characters or text
		/// that does not parse resets the current configuration to defaults and returns false.
		/// </summary>
		private bool ReadConfig(int cfgIndex, ref DataTraceConfig traceConfig)
		{
			bool ret = true;
			RegistryKey reg = Registry.CurrentUser.OpenSubKey(@"Software\ExampleVendor\DriveMaster\Trace\Axis" + _cdx.Axis, true);

			if (reg == null)
			{
				reg = Registry.CurrentUser.OpenSubKey(@"Software\ExampleVendor\DrivePro\Trace", true);
			}
			// A missing value yields the default "", which is shorter than 10 characters and so
			// leads to defaults.
			string json = reg.GetValue(@"Index" + cfgIndex, "") as string;
			if (json != null)
			{
				// Ten characters is the minimum accepted for a JSON configuration.
				if (json.Length < 10)
				{
					ret = false;
					SetDefaultConfig();
				}
				else
				{
					traceConfig = Class_JSON.JsonToObject<DataTraceConfig>(json);
					if (traceConfig == null)
					{
						ret = false;
						SetDefaultConfig();
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Converts the display trigger level into the raw value the drive expects for the trigger
		/// channel's source, and builds the per-channel CPU mask. It sends the configuration and
		/// records the outcome in _funcBtnState and the status text. On success it copies each
		/// channel's debug type and byte size into the shared trace tables that decode the samples
		/// later read back.
		/// </summary>
		private async Task<bool> ConfigToMachine()
		{
			/* 触发配置转换为绝对值 */
               DataTraceConfig.ChannelParameter trigChCfg = VM.CurrentSelectedConfig.Channels[VM.CurrentSelectedConfig.TrigChannel];

               // Monitor mode: the level is divided by the selected unit's factor, then encoded by
               // monitor type.
               if (trigChCfg.ChSelectMode == 0)             // monitor setting
               {
                       // Example: TrigLevelSet 100 with factor 0.1 gives a raw value of 1000.
                       double TrigLevelBase = VM.CurrentSelectedConfig.TrigLevelSet / 
                       _cdx.Data.Mon[trigChCfg.MonNumber].ValueFactor[
                         _cdx.Data.Mon[trigChCfg.MonNumber].UnitSelect];       //得到原始监控值
                       string dataType = trigChCfg.MonType;
                       try
                       {
                           // Convert throws on out-of-range values, e.g. 40000 for an INT16
                           // monitor; the catch shows a message and returns false before anything
                           // is sent.
                           VM.CurrentSelectedConfig.TrigLevel = MonValueToInt(dataType, TrigLevelBase); //再转换成监控内存值
                       }
                       catch (Exception)
                        {
                            MessageBox.Show("触发电平设置错误");
                            return false;
                        }
               }
               else if (trigChCfg.ChSelectMode == 1)
               {
                   // PDO mode: the level is passed through unchanged.
                   VM.CurrentSelectedConfig.TrigLevel = VM.CurrentSelectedConfig.TrigLevelSet;
               }
               else if (trigChCfg.ChSelectMode == 2)
               {
                   // Variable mode: the level is encoded for the variable type, e.g. IQ24 scales
                   // by 2^24.
                   VM.CurrentSelectedConfig.TrigLevel = ValueToDebugData(trigChCfg.DebugDataType, VM.CurrentSelectedConfig.TrigLevelSet);
               }

               /* 设置cpu值 */
               VM.CurrentSelectedConfig.cpu = 0;
               // Bit i is cleared for channels on CPU1 and set for any other CPU, e.g. only
               // channel 2 on another CPU gives mask 0b100 = 4.
               for (int i = 0; i < VM.CurrentSelectedConfig.ChannelQty; i++)
               {
                    if (VM.CurrentSelectedConfig.Channels[i].Cpu == CPU.CPU1)
                    {
                        VM.CurrentSelectedConfig.cpu &= (ushort)(0xFFFF - (0x1 << i));
                    }
                    else
                    {
                        VM.CurrentSelectedConfig.cpu |= (ushort)(0x1 << i);
                    }
               }

			// The whole current configuration goes to the drive at high priority.
			var ret = await _cdx.TraceConfigureEx(VM.CurrentSelectedConfig, "", CommunicationProtocol.CommandPriorityLevel.High);
			// A rejected configuration drops back to NotStarted, which disables Start/Read/Save on
			// the next timer tick.
			_funcBtnState = ret == true ? FuncButtonStatus.CfgSuccess : FuncButtonStatus.NotStarted;
			lbStatus.Content = "TraceConfigure: " + _cdx.LastRxStatus;
			if(_cdx.isDriveProOnLine)
				Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
			else
				Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
			// The tables are only updated when the drive accepted the configuration, so they
			// always describe the channels actually configured.
			if (ret)
			{
				// configure for the variable from console run again 更新Trace通道类型
				for (int i = 0, n = VM.CurrentSelectedConfig.ChannelQty; i < n; i++)
				{
					string txt = VM.CurrentSelectedConfig.Channels[i].DebugDataType.ToString();
					var debugType = VM.CurrentSelectedConfig.Channels[i].DebugDataType;
					// Sizes come from the enum name: "INT32" gives 4, "INT16" 2, "FLOAT64" 8, and
					// "IQ24" falls to the default 4 because only "_iq…" names are listed.
					_cdx.Data.Trace.ChannelDataType[i] = debugType;
					_cdx.Data.Trace.DataSize[i] = GetDebugTypeSize(txt);
				}
			}

			return ret;
		}

		/// <summary>
		/// Enables the Config button when isIllegalInput is true and disables it otherwise.
		/// </summary>
		private void IllegalInput(int sampletime, bool isIllegalInput)
		{
			if (isIllegalInput)
			{
				btnConfig.IsEnabled = true;
			}
			else
			{
				btnConfig.IsEnabled = false;
			}
		}

		/// <summary>
		/// The base period is the larger of 62.5 µs and monitor 215's value. The interval is
		/// SampleTime × base, stored in milliseconds in Trace.SimpleT and shown with a unit. The
		/// total time is SampleTime × ChannelDataLen × base. Example: SampleTime 2 and base 62.5
		/// give 125 µs ("0.125" ms in SimpleT); with 1024 points the total is 128000 µs, shown as
		/// "128ms". The values are read from the current configuration.
		/// </summary>
		private void RefreshSampleTime(int sampletime)
		{
			// No monitor table yet means the base period cannot be read, so nothing is computed.
			if (_cdx.Data.Mon.Count == 0)
				return;     //还没有获取到参数

			/* 计算所选的采样档次所对应的基数 */
			var calcTime = Math.Max(62.5, _cdx.Data.Mon[215].Value);

			/* 计算采样间隔 */
			var sampleCalc = VM.CurrentSelectedConfig.SampleTime * calcTime;
			// Converted from microseconds to milliseconds, which is the unit of the CSV time
			// column.
			_cdx.Data.Trace.SimpleT = sampleCalc / 1000;
			var timeUnit = "us";
			// Values of one million µs or more are shown in seconds and values of a thousand or
			// more in milliseconds, e.g. 2500 µs is shown as "2.5ms".
			if (sampleCalc >= 1E6)
			{
				sampleCalc /= 1E6;
				timeUnit = "s";
			}
			else if (sampleCalc >= 1E3)
			{
				sampleCalc /= 1E3;
				timeUnit = "ms";
			}
			else
			{
				timeUnit = "us";
			}
			VM.CurrentSelectedConfig.SampleTimeCalc = string.Format("{0:0.###}{1}", sampleCalc, timeUnit);
			labSampleTime.Content = string.Format("x {0:0.##}us = {1:0.###}{2}", calcTime, sampleCalc, timeUnit);

			/* 采样档次计算结果 */
			var stimeCalc = VM.CurrentSelectedConfig.SampleTime * VM.CurrentSelectedConfig.ChannelDataLen * calcTime;
			// AllTime keeps microseconds; SaveTraceData uses it to place the trigger on the time
			// axis.
			VM.CurrentSelectedConfig.AllTime = stimeCalc;
			timeUnit = "us";
			if (stimeCalc >= 1E6)
			{
				stimeCalc /= 1E6;
				timeUnit = "s";
			}
			else if (stimeCalc >= 1E3)
			{
				stimeCalc /= 1E3;
				timeUnit = "ms";
			}
			else
			{
				timeUnit = "us";
			}
			labAllTime.Content = string.Format(Properties.Resources.总时间_0_0_1, stimeCalc, timeUnit);
		}
		/// <summary>
		/// Queues an empty delegate at ApplicationIdle priority; BeginInvoke returns at once, and
		/// the delegate runs only after all higher-priority dispatcher work, such as layout and
		/// rendering.
		/// </summary>
		public static void Refresh(DependencyObject obj)
		{
			obj.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
#pragma warning disable
				new NoArgDelegate(delegate { }));
#pragma warning restore
		}
		private delegate void NoArgDelegate();

		/// <summary>
		/// Shows the first channelCount channels and collapses the rest. Each visible monitor
		/// channel's title list is rebuilt, or left empty when clearChannelTitle is set. Config is
		/// enabled whenever any channel is visible. The trigger-channel list is rebuilt only if its
		/// length differs from the new count.
		/// </summary>
		private void RefreshChannelConfig(int channelCount, bool clearChannelTitle = false)
		{
			for (int i = 0; i < VM?.CurrentSelectedConfig?.Channels?.Count; i++)
			{
				VM.CurrentSelectedConfig.Channels[i].IsVisible =
					(i < channelCount) ? Visibility.Visible : Visibility.Collapsed;

				/* 清空当前显示的监控项 */
				if (VM.CurrentSelectedConfig.Channels[i].IsVisible == Visibility.Visible)
				{
					if (VM.CurrentSelectedConfig.Channels[i].ChSelectMode == 0)
					{
						VM.CurrentSelectedConfig.Channels[i].SelectedIndexMonitorTitle = -1;
						VM.CurrentSelectedConfig.Channels[i].MonTitleCollection.Clear();
						if (!clearChannelTitle)
						{
							VM.CurrentSelectedConfig.Channels[i].MonTitleCollection.Add(
								VM.CurrentSelectedConfig.Channels[i].MonName);
							VM.CurrentSelectedConfig.Channels[i].SelectedIndexMonitorTitle = 0;
						}
					}
					btnConfig.IsEnabled = true;
				}
			}

			/* 下拉触发通道列表的内容刷新 */
			if (VM.CurrentSelectedConfig.TrigerChannel.Count != channelCount)
			{
				// Rebuilt from scratch so it lists exactly channelCount entries.
				VM.CurrentSelectedConfig.TrigerChannel.Clear();
				for (int i = 0; i < channelCount; i++)
				{
					VM.CurrentSelectedConfig.TrigerChannel.Add(string.Format("{0}{1}", Res.Helper.通道, i + 1));
				}
				// A trigger channel that no longer exists is reset to the first channel.
				if (VM.CurrentSelectedConfig.TrigChannel >= VM.CurrentSelectedConfig.TrigerChannel.Count)   //for if no channel
					VM.CurrentSelectedConfig.TrigChannel = 0;
			}
		}

		/// <summary>
		/// For each monitor-mode channel, refreshes units for every channel using the same monitor
		/// number, so a shared monitor is processed once per channel using it.
		/// </summary>
		private void SynchronousMonitorUnit(bool isLoadInit)
		{
			for (int i = 0; i < VM.CurrentSelectedConfig.ChannelQty; i++)
			{
				if (VM?.CurrentSelectedConfig?.Channels[i]?.ChSelectMode == 0)
				{
					// isLoadInit true skips the trigger-level recomputation during window loading.
					RefreshChannelUnit(VM.CurrentSelectedConfig.Channels[i].MonNumber, isLoadInit);
				}
			}
		}

		private void InitConfigDisplay(bool clearChannelTitle = false)
		{
			var len = VM.CurrentSelectedConfig.ChannelQty;
		}

		/// <summary>
		/// Redraws what depends on the current configuration after switching: channel visibility
		/// and titles, timing text, and the level or bit trigger controls.
		/// </summary>
		private void RefreshConfig()
		{
			RefreshChannelConfig(VM.CurrentSelectedConfig.ChannelQty);
			RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
			SetTrigShowUI(VM.CurrentSelectedConfig.IsBitTrig);
		}

		/// <summary>
		/// Auto mode (index 0) and external sync input (index 6) take no trigger level or bit, so
		/// those inputs are disabled; every other mode enables them and updates the unit label.
		/// </summary>
		private void RefreshTrigModeConfig(int trigModeIndex)
		{
			switch (trigModeIndex)
			{
				case 0:
				case 6:
					txtTrigLevel.IsEnabled = false;
					txtTrigBit.IsEnabled = false;
					chkBitTrig.IsEnabled = false;
					break;
				default:
					txtTrigLevel.IsEnabled = true;
					txtTrigBit.IsEnabled = true;
					chkBitTrig.IsEnabled = true;
					SetTrigUnit();
					break;
			}
		}

		/// <summary>
		/// Builds one row per bit channel in the given StackPanel. Each row is a four-column grid
		/// holding a number label, the bit name, a collapsed curve toggle bound to BitShow, and a
		/// collapsed group text box bound two-way to BitGroup whose background follows
		/// GroupConflict. The sender must be a StackPanel.
		/// </summary>
		private void RefreshBitChannelShow(object sender, DataTraceConfig.ChannelParameter bitChParam)
		{
			StackPanel spBitChannel = sender as StackPanel;

			int i = 0;

			// Clearing first means repeated calls replace the rows instead of adding duplicates.
			spBitChannel.Children.Clear();
			foreach (var item in bitChParam.BitChannel)
			{
				// Build individual node
				Grid aContainer = new Grid
				{
					DataContext = item
				};
				// Columns: number (auto), name (fills the rest), curve button (auto), group box
				// (auto).
				aContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
				aContainer.ColumnDefinitions.Add(new ColumnDefinition());
				aContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
				aContainer.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
				spBitChannel.Children.Add(aContainer);

				Label aLabel = new Label();
				// Parent number then one-based position, e.g. the second bit of channel 3 is
				// labelled "3.2".
				aLabel.Content = (bitChParam.No) + "." + (i + 1);
				aLabel.Width = 25;
				aLabel.VerticalAlignment = VerticalAlignment.Center;
				aLabel.Margin = new Thickness(20, 0, 0, 0);

				Border aBorder = new Border
				{
					DataContext = item,
					HorizontalAlignment = HorizontalAlignment.Left,
					CornerRadius = new CornerRadius(3),     //圆角
					Margin = new Thickness(1),
					Child = aLabel,
				};
				aContainer.Children.Add(aBorder);
				Grid.SetColumn(aBorder, 0);

				Label tbBitName = new Label();
				tbBitName.Width = 221;
				tbBitName.HorizontalAlignment = HorizontalAlignment.Left;

				tbBitName.Content = " " + item.BitName;
				aContainer.Children.Add(tbBitName);
				Grid.SetColumn(tbBitName, 1);

				Image imgCurve = new Image
				{
					Width = 16,
					Height = 16,
					ToolTip = Properties.Resources.显示曲线,
				};

				Button btnCurve = new Button
				{
					Content = imgCurve,
					Margin = new Thickness(0, 0, 1, 1)
				};
				// The converter turns the BitShow value into the icon image source.
				Binding curveBind = new Binding("BitShow");
				curveBind.Source = item;
				curveBind.Converter = new CurveShowToImageConverter();
				BindingOperations.SetBinding(imgCurve, Image.SourceProperty, curveBind);
				btnCurve.Click += BitChShow_Click;
				aContainer.Children.Add(btnCurve);
				// The button is created and bound but collapsed, so the toggle is not reachable
				// from this row.
				btnCurve.Visibility = Visibility.Collapsed;   //隐藏
     Grid.SetColumn(btnCurve, 2);

				//描述不同语言
				TextBox tbGroup = new TextBox()
				{
					Name = "txtBitGrouping",
					MinWidth = 30,
					MinHeight = 21.0,
				};
				//分组Group
				Binding bGrp = new Binding("BitGroup")
				{
					Mode = BindingMode.TwoWay,
					Source = item
				};
				BindingOperations.SetBinding(tbGroup, TextBox.TextProperty, bGrp);
				// GroupConflict drives the background colour through the converter, flagging a
				// group clash.
				Binding bAssign = new Binding("GroupConflict")
				{
					Source = item,
					Converter = new GroupConflictToColorConverter()
				};
				BindingOperations.SetBinding(tbGroup, TextBox.BackgroundProperty, bAssign);
				aContainer.Children.Add(tbGroup);
				Grid.SetColumn(tbGroup, 3);
				tbGroup.Visibility = Visibility.Collapsed;

				i++;
			}
		}

		/// <summary>
		/// Lets the user pick a bit channel's colour with the WinForms dialog and pushes the new
		/// colour to the viewer.
		/// </summary>
		private void BitChColorSelect_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			DataTraceConfig.ChannelParameter.BitChannelParam bitChParam =
				(sender as FrameworkElement).DataContext as DataTraceConfig.ChannelParameter.BitChannelParam;
			System.Windows.Forms.ColorDialog colorDlg = new System.Windows.Forms.ColorDialog();
			if (colorDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				System.Drawing.Color color = colorDlg.Color;
				// Stored as "#RRGGBB", e.g. R 255, G 128, B 0 gives "#FF8000".
				bitChParam.BitColor = string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);

				SendChangeParam(bitChParam);
			}
		}

		/// <summary>
		/// On Enter, validates the typed group number for a bit channel. Empty text is refused with
		/// a message. A number whose group already holds a non-bit unit is refused with a red
		/// background. Otherwise the group is stored, the background reset to white and the change
		/// sent to the viewer.
		/// </summary>
		private void BitGrouping_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				DataTraceConfig.ChannelParameter.BitChannelParam bitChParam =
					(sender as Control).DataContext as DataTraceConfig.ChannelParameter.BitChannelParam;
				if (bitChParam == null)
				{
					return;
				}
				// Line breaks are removed and the text trimmed before validation.
				var groupText = (sender as TextBox).Text.Replace("\r", "").Replace("\n", "").Trim();
				if (groupText.Length == 0)
				{
					MessageBox.Show(Properties.Resources.组号不能为空_请输入合法的组号);
				}
				else
				{
					byte newGroup = 0;
					// AppendGroup checks the unit against "bitaddr", parses the byte and registers
					// a new group.
					if (AppendGroup(groupText, "bitaddr", ref newGroup))
					{
						bitChParam.BitGroup = newGroup;
						(sender as TextBox).Background = new SolidColorBrush(Color.FromRgb(255, 255, 255));
						(sender as TextBox).Text = groupText;
						// byte.Parse reads the same text that TryParse accepted, so the value
						// equals newGroup.
						bitChParam.BitGroup = byte.Parse(groupText);
						SendChangeParam(bitChParam);
					}
					else
					{
						(sender as TextBox).Background = new SolidColorBrush(Color.FromRgb(255, 0, 0));
					}
				}


			}
		}

		/// <summary>
		/// Toggles a bit curve's visibility and sends the new state to the viewer.
		/// </summary>
		private void BitChShow_Click(object sender, RoutedEventArgs e)
		{
			DataTraceConfig.ChannelParameter.BitChannelParam bitChParam =
				(sender as Button).DataContext as DataTraceConfig.ChannelParameter.BitChannelParam;
			if (bitChParam == null)
				return;

			bitChParam.BitShow = !bitChParam.BitShow;
			SendChangeParam(bitChParam);
		}

		/// <summary>
		/// Returns a random "#RRGGBB" colour after a 30 ms delay; the delay per the existing
		/// comment is there for the bit-channel display.
		/// </summary>
		private async Task<string> GenerateColor()
		{
			/* why delay? 有效解决了位通道显示中文问题 avoid the bits selected autocompress the words! */
			await Task.Delay(30);
			var rand = new Random();
			// Random.Next's upper bound is exclusive, so each component is 0..254 and "FF" never
			// appears.
			var color = string.Format("#{0:X2}{1:X2}{2:X2}", (byte)rand.Next(0, 255), (byte)rand.Next(0, 255), (byte)rand.Next(0, 255));
			return color;
		}
		/// <summary>
		/// Returns the key of the first group already holding this unit text; otherwise it adds and
		/// returns the lowest free key. Example: with {0:"rpm", 1:"A"}, "A" gives 1 and "mm" adds
		/// and returns 2.
		/// </summary>
		private byte GenerateGroup(string unit)
		{
			/* 检测有无相同单位的监控分组 */
			byte group = 0;
			bool bNewGroup = true;
			foreach (var item in VM.CurrentSelectedConfig.GroupSet)
			{
				if (item.Value == unit)
				{
					group = item.Key;
					bNewGroup = false;
					break;
				}
			}
			if (bNewGroup)      //不同的单位，监控分配到不同的组（不同配置文件中，不存在的组会被覆盖掉）；曲线与单位一一对应
			{
				// Scans keys 0..254 for the first one not in use; if all are taken the loop ends
				// with 255.
				for (group = 0; group < 255; group++)
				{
					bool existed = false;
					foreach (var item in VM.CurrentSelectedConfig.GroupSet)
					{
						if (item.Key == group)
						{
							existed = true;
							break;
						}
					}
					if (!existed)
					{
						break;  //找到第一个没有存在的group
					}
				}
				// The new group is recorded with its unit so later channels with the same unit
				// reuse it.
				VM.CurrentSelectedConfig.GroupSet.Add(group, unit);
			}

			return group;
		}

		/// <summary>
		/// Validates a user-typed group number for the given unit. Empty text and a key whose group
		/// holds a different unit are rejected with a message. Text that is not a byte (0..255) is
		/// rejected silently. A valid new key is added with this unit. Example: with {3:"rpm"},
		/// text "3" for "bitaddr" is refused.
		/// </summary>
		private bool AppendGroup(string groupText, string unit, ref byte newGroup)
		{
			var ret = true;
			if (groupText.Length == 0)
			{
				MessageBox.Show(Properties.Resources.组号不能为空_请输入合法的组号);
				ret = false;
			}
			foreach (var item in VM.CurrentSelectedConfig.GroupSet)
			{
				// Keys are compared as text, so "03" does not match key 3 here but would parse to
				// 3 below.
				if (item.Key.ToString() == groupText)
				{
					if (item.Value != unit)
					{
						MessageBox.Show(Properties.Resources.不是同一个单位_不能分配到一个组);
						ret = false;
					}
				}
			}
			// The parse runs only when no earlier check failed.
			if (!ret || !byte.TryParse(groupText, out newGroup))
				return false;
			// An existing key with the same unit is accepted without change.
			if (!VM.CurrentSelectedConfig.GroupSet.ContainsKey(newGroup))
				VM.CurrentSelectedConfig.GroupSet.Add(newGroup, unit);
			return ret;
		}
		/// <summary>
		/// Adds the group only when the key is new, so the first unit registered for a key wins.
		/// </summary>
		private void AddGroup(string groupText, byte groupid)
		{
			if (!VM.CurrentSelectedConfig.GroupSet.ContainsKey(groupid))
				VM.CurrentSelectedConfig.GroupSet.Add(groupid, groupText);
		}

		/// <summary>
		/// Message 2 carries "id,colour,shown,group", e.g. "2,#FF8000,1,0"; channelID is the column
		/// id assigned in SaveTraceData.
		/// </summary>
		private void SendChangeParam(DataTraceConfig.ChannelParameter chCfg)
		{
			var txt = string.Format("{0},{1},{2},{3}", chCfg.channelID, chCfg.ChColor, chCfg.ChShow ? 1 : 0, chCfg.ChGroup);
			_viewer.SendMsgToViewer(2, txt);
		}

		/// <summary>
		/// Same message format for a bit channel, using its own column id.
		/// </summary>
		private void SendChangeParam(DataTraceConfig.ChannelParameter.BitChannelParam bitChCfg)
		{
			var txt = string.Format("{0},{1},{2},{3}", bitChCfg.ChannelID, bitChCfg.BitColor, bitChCfg.BitShow ? 1 : 0, bitChCfg.BitGroup);
			_viewer.SendMsgToViewer(2, txt);
		}

		/// <summary>
		/// Returns whether the text parses as the named type using the current culture, e.g. "1.5"
		/// fails for INT32 and "-3" fails for UINT16. Types starting with "IQ" accept only whole
		/// 32-bit integers, and any unlisted type is rejected.
		/// </summary>
		private bool IsValueValid(string value, string dataType)
		{
			bool ret = false;
			byte BYTEValue = 0;
			Int16 INT16Value = 0;
			UInt16 UINT16Value = 0;
			Int32 INT32Value = 0;
			UInt32 UINT32Value = 0;
			Int64 INT64Value = 0;
			UInt64 UINT64Value = 0;
			float FLOATValue = 0;
			double DOUBLEValue = 0;

			switch (dataType)
			{
				case "BYTE":
					ret = byte.TryParse(value, out BYTEValue);
					break;
				case "INT16":
					ret = Int16.TryParse(value, out INT16Value);
					break;
				case "UINT16":
					ret = UInt16.TryParse(value, out UINT16Value);
					break;
				case "INT32":
					ret = Int32.TryParse(value, out INT32Value);
					break;
				case "UINT32":
					ret = UInt32.TryParse(value, out UINT32Value);
					break;
				case "INT64":
					ret = Int64.TryParse(value, out INT64Value);
					break;
				case "UINT64":
					ret = UInt64.TryParse(value, out UINT64Value);
					break;
				case "FLOAT32":
					ret = float.TryParse(value, out FLOATValue);
					break;
				case "DOUBLE64":
					ret = double.TryParse(value, out DOUBLEValue);
					break;
				case "DOUBLE":
					ret = double.TryParse(value, out DOUBLEValue);
					break;
				default:
					// The length check keeps Substring from throwing on short or empty type names.
					if (dataType.Length > 2 && dataType.Substring(0, 2) == "IQ")
					{
						// just support int trig level for iq type
						ret = Int32.TryParse(value, out INT32Value);
					}
					else
					{
						ret = false;
					}
					break;

			}
			return ret;
		}

		/// <summary>
		/// false shows the level text box and the level caption; true shows the bit text box with
		/// the "Bit" label. The check box is set to match, so the call also keeps the check box in
		/// step when driven from code.
		/// </summary>
		private void SetTrigShowUI(bool trigMode)
		{
			if (trigMode == false)   // 返回电平显示
			{
				lbBitLevel.Content = "";
				lbBitLevelDesc.Content = Properties.Resources.触发电平;
				txtTrigLevel.Visibility = Visibility.Visible;
				txtTrigBit.Visibility = Visibility.Collapsed; 
				chkBitTrig.IsChecked = false;
			}
			else
			{
				lbBitLevel.Content = "Bit";
				lbBitLevelDesc.Content = Properties.Resources.触发位;
				txtTrigLevel.Visibility = Visibility.Collapsed;
				txtTrigBit.Visibility = Visibility.Visible;
				chkBitTrig.IsChecked = true;
			}
			SetTrigUnit();  // 设置单位
		}

		/// <summary>
		/// Sets the label beside the trigger value. Level triggering on a monitor channel shows
		/// "[unit]" with trailing spaces and dots trimmed, or nothing when the unit is empty. Other
		/// sources show "Bit" only when bit mode is enabled. Bit triggering always shows "Bit".
		/// </summary>
		private void SetTrigUnit()
		{
			// A trigger combo without a selection reports -1; it is treated as the first channel.
			if (VM.CurrentSelectedConfig.TrigChannel == -1)
				VM.CurrentSelectedConfig.TrigChannel = 0;

			if (!VM.CurrentSelectedConfig.IsBitTrig)
			{
				var trig = VM.CurrentSelectedConfig.Channels[VM.CurrentSelectedConfig.TrigChannel];
				if (trig.ChSelectMode == 0)
				{
					if (VM.CurrentSelectedConfig.Channels[VM.CurrentSelectedConfig.TrigChannel].MonUnit.Length == 0)        //为了这出现“[.]”单位
						lbBitLevel.Content = "";
					else
						lbBitLevel.Content = string.Format("[{0}]",
						VM.CurrentSelectedConfig.Channels[VM.CurrentSelectedConfig.TrigChannel].MonUnit.TrimEnd(_unitEndSign));
				}
				else
				{
					// For PDO and variable channels there is no unit to show.
					lbBitLevel.Content = (VM.CurrentSelectedConfig.TrigBitMode == TRIG_BITMODE.ENABLE) ? "Bit" : "";     //有时需 提示
				}
			} else lbBitLevel.Content = "Bit";
		}

		/* 数据类型转换函数 */
		public static ulong ValueToDebugData(DEBUG_TYPE type, double value)
		{
			// Encodes a display value as the raw 64-bit pattern for a debug variable type.
			// Integers are truncated toward zero and reinterpreted as unsigned, floats keep their
			// IEEE bit pattern, and IQn types are scaled by 2^n. Any other type returns 0.
			string TypeName = string.Empty;
			IntPtr bytes;
			ulong tmp = 0;
			int len = 0;
			int tmpIQ = 0;
			Single FloatValue = 0;

			switch (type)
			{
				case DEBUG_TYPE.INT16:
					tmp = (UInt16)value;
					break;
				case DEBUG_TYPE.UINT16:
					tmp = (UInt16)value;
					break;
				case DEBUG_TYPE.INT32:
					// Casting through Int32 keeps the two's-complement pattern, e.g. -1 becomes
					// 0xFFFFFFFF.
					tmp = (UInt32)(Int32)value;
					break;
				case DEBUG_TYPE.UINT32:
					tmp = (UInt32)value;
					break;
				case DEBUG_TYPE.INT64:
					tmp = (UInt64)(Int64)value;
					break;
				case DEBUG_TYPE.UINT64:
					tmp = (UInt64)value;
					break;
				// The float's four bytes are copied into the low half of an eight-byte buffer,
				// e.g. 1.0 gives 0x3F800000 with the upper half zero.
				case DEBUG_TYPE.FLOAT32:     //转float为UINT32
					FloatValue = (float)value;
					len = Marshal.SizeOf(FloatValue);
					bytes = Marshal.AllocHGlobal(len);
					try
					{
						Marshal.StructureToPtr(FloatValue, bytes, false);
						// Eight bytes are allocated even for a float so ToUInt64 can read a full
						// value, with the unused upper bytes zero.
						byte[] BytesValue = new byte[8];
						Marshal.Copy(bytes, BytesValue, 0, len);
						tmp = BitConverter.ToUInt64(BytesValue, 0);
					}
					finally
					{
						Marshal.FreeHGlobal(bytes);
					}
					break;
				case DEBUG_TYPE.DOUBLE64:     //转double为UINT64
				case DEBUG_TYPE.FLOAT64:
					len = Marshal.SizeOf(value);
					bytes = Marshal.AllocHGlobal(len);
					try
					{
						Marshal.StructureToPtr(value, bytes, false);
						byte[] BytesValue = new byte[8];
						Marshal.Copy(bytes, BytesValue, 0, len);
						tmp = BitConverter.ToUInt64(BytesValue, 0);
					}
					finally
					{
						Marshal.FreeHGlobal(bytes);
					}
					break;
				default:
					// Only the IQ0..IQ31 range is handled; any other type returns 0.
					if (type >= DEBUG_TYPE.IQ0 && type <= DEBUG_TYPE.IQ31)
					{
						tmpIQ = (int)(type - DEBUG_TYPE.IQ0);
						// Example: IQ24 with 1.5 gives 1.5 × 16777216 = 25165824, then kept as a
						// 32-bit pattern.
						tmp = (UInt32)(Int64)(value * Math.Pow(2, tmpIQ));
					}
					break;
			}
			return tmp;
		}

		/// <summary>
		/// Reinterprets a raw 32-bit value by monitor type for display; unknown types are converted
		/// as unsigned.
		/// </summary>
		public double IntToMonValue(string type, UInt32 value)     //类型转换函数
		{
			double retData = 0;

			switch (type)
			{
				// Only the low 16 bits count, read as signed, e.g. 0x0000FFFF gives -1.
				case "INT16":
					retData = (Int16)value;
					break;
				case "UINT16":
					retData = (UInt16)value;
					break;
				case "INT32":
					retData = (Int32)value;
					break;
				case "UINT32":
					retData = value;
					break;
				// Bytes are taken least significant first and read back as a float, e.g.
				// 0x3F800000 gives 1.0.
				case "FLOAT32":
					byte[] bytes = new byte[4];
					bytes[0] = (byte)(value & 0x000000FF);
					bytes[1] = (byte)((value & 0x0000FF00) >> 8);
					bytes[2] = (byte)((value & 0x00FF0000) >> 16);
					bytes[3] = (byte)((value & 0xFF000000) >> 24);
					retData = BitConverter.ToSingle(bytes, 0);
					break;
				// Unlisted types are treated as unsigned 32-bit.
				default:
					retData = (double)value;
					break;
			}
			return retData;
		}

		/// <summary>
		/// Inverse of IntToMonValue: encodes a raw monitor value as 32 bits. Convert rounds to the
		/// nearest integer, ties to even, and throws OverflowException when the value does not fit;
		/// ConfigToMachine catches that.
		/// </summary>
		public UInt32 MonValueToInt(string type, double value)
		{
			UInt32 ret = 0;
			switch (type)
			{
				case "INT16":
					// A negative INT16 is sign-extended to 32 bits, e.g. -1 becomes 0xFFFFFFFF,
					// and IntToMonValue's low-16-bit read turns it back into -1.
					ret = (UInt32)Convert.ToInt16(value);
					break;
				case "UINT16":
					ret = Convert.ToUInt16(value);
					break;
				case "INT32":
					ret = (UInt32)Convert.ToInt32(value);
					break;
				case "UINT32":
					ret = Convert.ToUInt32(value);
					break;
				// The float's IEEE bit pattern is returned as an unsigned integer, e.g. 1.0 gives
				// 0x3F800000.
				case "FLOAT32":     //转float为UINT32
					float FloatValue = (float)value;
					int len = Marshal.SizeOf(FloatValue);
					IntPtr bytes = Marshal.AllocHGlobal(len);
					try
					{
						Marshal.StructureToPtr(FloatValue, bytes, false);
						byte[] BytesValue = new byte[8];
						Marshal.Copy(bytes, BytesValue, 0, len);
						ret = BitConverter.ToUInt32(BytesValue, 0);
					}
					finally
					{
						Marshal.FreeHGlobal(bytes);
					}
					break;
				default:
					ret = (UInt32)value;
					break;
			}

			return ret;
		}

		/// <summary>
		/// Maps a variable's C-style type name, case-insensitively, to the DEBUG_TYPE used for
		/// tracing. Any type containing "*" is treated as a 32-bit unsigned pointer, and unknown
		/// names default to UINT32. Eight-bit and plain char types are widened to 16 bits, plain
		/// "int" maps to INT16, and "long" maps to INT32.
		/// </summary>
		public static DEBUG_TYPE GetDebugTypeFromVar(string type)
		{
			DEBUG_TYPE ret = DEBUG_TYPE.INT16;
			// The pointer test runs before the name switch, so "int *" becomes UINT32 rather than
			// INT16.
			if (type.Contains("*"))
			{
				ret = DEBUG_TYPE.UINT32;
				return ret;
			}
			switch (type.ToLower())
			{
				//一些长度问题得考虑一下，之前都有的长度为4个字节，所以此处不能全部都写2个字节
				case "uint64":
					ret = DEBUG_TYPE.UINT64;
					break;
				case "int64":
					ret = DEBUG_TYPE.INT64;
					break;
				case "double64":
					ret = DEBUG_TYPE.DOUBLE64;
					break;
				case "uint16":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "uint32":
					ret = DEBUG_TYPE.UINT32;
					break;
				case "int8":
					ret = DEBUG_TYPE.INT16;
					break;
				case "uint8":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "int16":
					ret = DEBUG_TYPE.INT16;
					break;
				case "int32":
					ret = DEBUG_TYPE.INT32;
					break;
				case "float32":
					ret = DEBUG_TYPE.FLOAT32;
					break;
				case "float64":
					ret = DEBUG_TYPE.FLOAT64;
					break;
				// The bare "_iq" type is treated as 24 fractional bits.
				case "_iq":
					ret = DEBUG_TYPE.IQ24;
					break;
				case "_iq1":
					ret = DEBUG_TYPE.IQ1;
					break;
				case "_iq2":
					ret = DEBUG_TYPE.IQ2;
					break;
				case "_iq3":
					ret = DEBUG_TYPE.IQ3;
					break;
				case "_iq4":
					ret = DEBUG_TYPE.IQ4;
					break;
				case "_iq5":
					ret = DEBUG_TYPE.IQ5;
					break;
				case "_iq6":
					ret = DEBUG_TYPE.IQ6;
					break;
				case "_iq7":
					ret = DEBUG_TYPE.IQ7;
					break;
				case "_iq8":
					ret = DEBUG_TYPE.IQ8;
					break;
				case "_iq9":
					ret = DEBUG_TYPE.IQ9;
					break;
				case "_iq10":
					ret = DEBUG_TYPE.IQ10;
					break;
				case "_iq11":
					ret = DEBUG_TYPE.IQ11;
					break;
				case "_iq12":
					ret = DEBUG_TYPE.IQ12;
					break;
				case "_iq13":
					ret = DEBUG_TYPE.IQ13;
					break;
				case "_iq14":
					ret = DEBUG_TYPE.IQ14;
					break;
				case "_iq15":
					ret = DEBUG_TYPE.IQ15;
					break;
				case "_iq16":
					ret = DEBUG_TYPE.IQ16;
					break;
				case "_iq17":
					ret = DEBUG_TYPE.IQ17;
					break;
				case "_iq18":
					ret = DEBUG_TYPE.IQ18;
					break;
				case "_iq19":
					ret = DEBUG_TYPE.IQ19;
					break;
				case "_iq20":
					ret = DEBUG_TYPE.IQ20;
					break;
				case "_iq21":
					ret = DEBUG_TYPE.IQ21;
					break;
				case "_iq22":
					ret = DEBUG_TYPE.IQ22;
					break;
				case "_iq23":
					ret = DEBUG_TYPE.IQ23;
					break;
				case "_iq24":
					ret = DEBUG_TYPE.IQ24;
					break;
				case "_iq25":
					ret = DEBUG_TYPE.IQ25;
					break;
				case "_iq26":
					ret = DEBUG_TYPE.IQ26;
					break;
				case "_iq27":
					ret = DEBUG_TYPE.IQ27;
					break;
				case "_iq28":
					ret = DEBUG_TYPE.IQ28;
					break;
				case "_iq29":
					ret = DEBUG_TYPE.IQ29;
					break;
				case "_iq30":
					ret = DEBUG_TYPE.IQ30;
					break;
				case "_iq31":
					ret = DEBUG_TYPE.IQ31;
					break;
				case "uchar":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "void":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "bool":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "char":
					ret = DEBUG_TYPE.INT16;
					break;
				case "signed char":
					ret = DEBUG_TYPE.INT16;
					break;
				case "unsigned char":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "wchar_t":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "short":
					ret = DEBUG_TYPE.INT16;
					break;
				case "signed short":
					ret = DEBUG_TYPE.INT16;
					break;
				case "unsigned short":
					ret = DEBUG_TYPE.UINT16;
					break;
				// Plain, signed and unsigned int are taken as 16-bit here, matching the sizes in
				// GetDebugTypeSize.
				case "int":
					ret = DEBUG_TYPE.INT16;
					break;
				case "signed int":
					ret = DEBUG_TYPE.INT16;
					break;
				case "unsigned int":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "long":
					ret = DEBUG_TYPE.INT32;
					break;
				case "signed long":
					ret = DEBUG_TYPE.INT32;
					break;
				case "unsigned long":
					ret = DEBUG_TYPE.UINT32;
					break;
				case "float":
					ret = DEBUG_TYPE.FLOAT32;
					break;
				case "double":
					ret = DEBUG_TYPE.DOUBLE64;
					break;
				case "long long":
					ret = DEBUG_TYPE.INT64;
					break;
				case "pint":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "pint8":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "puint8":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "pint16":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "puint16":
					ret = DEBUG_TYPE.UINT16;
					break;
				case "pint32":
					ret = DEBUG_TYPE.UINT32;
					break;
				case "puint32":
					ret = DEBUG_TYPE.UINT32;
					break;
				// Unrecognised names are traced as 32-bit unsigned.
				default:
					ret = DEBUG_TYPE.UINT32;
					break;
			}
			return ret;
		}
		/// <summary>
		/// Returns the byte size for the same type names as GetDebugTypeFromVar, defaulting to 4.
		/// ConfigToMachine passes DEBUG_TYPE enum names, e.g. "UINT64" gives 8, "UINT16" 2 and
		/// "IQ5" the default 4.
		/// </summary>
		public static int GetDebugTypeSize(string type)
		{
			int ret = 2;
			// Pointers are 4 bytes, matching the UINT32 choice in GetDebugTypeFromVar.
			if (type.Contains("*"))
			{
				ret = 4;
				return ret;
			}
			switch (type.ToLower())
			{
				case "uint64":
					ret = 8;
					break;
				case "int64":
					ret = 8;
					break;
				case "double64":
					ret = 8;
					break;
				case "uint16":
					ret = 2;
					break;
				case "uint32":
					ret = 4;
					break;
				case "int8":
					ret = 2;
					break;
				case "uint8":
					ret = 2;
					break;
				case "int16":
					ret = 2;
					break;
				case "int32":
					ret = 4;
					break;
				case "float32":
					ret = 4;
					break;
				case "float64":
					ret = 8;
					break;
				case "_iq":
					ret = 4;
					break;
				case "_iq1":
					ret = 4;
					break;
				case "_iq2":
					ret = 4;
					break;
				case "_iq3":
					ret = 4;
					break;
				case "_iq4":
					ret = 4;
					break;
				case "_iq5":
					ret = 4;
					break;
				case "_iq6":
					ret = 4;
					break;
				case "_iq7":
					ret = 4;
					break;
				case "_iq8":
					ret = 4;
					break;
				case "_iq9":
					ret = 4;
					break;
				case "_iq10":
					ret = 4;
					break;
				case "_iq11":
					ret = 4;
					break;
				case "_iq12":
					ret = 4;
					break;
				case "_iq13":
					ret = 4;
					break;
				case "_iq14":
					ret = 4;
					break;
				case "_iq15":
					ret = 4;
					break;
				case "_iq16":
					ret = 4;
					break;
				case "_iq17":
					ret = 4;
					break;
				case "_iq18":
					ret = 4;
					break;
				case "_iq19":
					ret = 4;
					break;
				case "_iq20":
					ret = 4;
					break;
				case "_iq21":
					ret = 4;
					break;
				case "_iq22":
					ret = 4;
					break;
				case "_iq23":
					ret = 4;
					break;
				case "_iq24":
					ret = 4;
					break;
				case "_iq25":
					ret = 4;
					break;
				case "_iq26":
					ret = 4;
					break;
				case "_iq27":
					ret = 4;
					break;
				case "_iq28":
					ret = 4;
					break;
				case "_iq29":
					ret = 4;
					break;
				case "_iq30":
					ret = 4;
					break;
				case "_iq31":
					ret = 4;
					break;
				case "uchar":
					ret = 2;
					break;
				case "void":
					ret = 2;
					break;
				case "bool":
					ret = 2;
					break;
				case "char":
					ret = 2;
					break;
				case "signed char":
					ret = 2;
					break;
				case "unsigned char":
					ret = 2;
					break;
				case "wchar_t":
					ret = 2;
					break;
				case "short":
					ret = 2;
					break;
				case "signed short":
					ret = 2;
					break;
				case "unsigned short":
					ret = 2;
					break;
				case "int":
					ret = 2;
					break;
				case "signed int":
					ret = 2;
					break;
				case "unsigned int":
					ret = 2;
					break;
				case "long":
					ret = 4;
					break;
				case "signed long":
					ret = 4;
					break;
				case "unsigned long":
					ret = 4;
					break;
				case "float":
					ret = 4;
					break;
				case "double":
					ret = 8;
					break;
				case "long long":
					ret = 8;
					break;
				case "pint":
					ret = 2;
					break;
				case "pint8":
					ret = 2;
					break;
				case "puint8":
					ret = 2;
					break;
				case "pint16":
					ret = 2;
					break;
				case "puint16":
					ret = 2;
					break;
				case "pint32":
					ret = 4;
					break;
				case "puint32":
					ret = 4;
					break;
				default:
					// Anything not listed, including enum names such as "IQ24" or "INT32"'s
					// siblings not covered above, is taken as 4 bytes.
					ret = 4;
					break;
			}
			return ret;
		}

		/// <summary>
		/// Toggles the capture based on the Start button caption. "STOP" sends STOP and, on
		/// success, switches back to "START" and ends polling. "START" snapshots the sample
		/// interval, queries the internal state and sends START; on success it switches to "STOP"
		/// and begins polling with test(). It returns false only when another start or stop is in
		/// progress.
		/// </summary>
		private async Task<bool> StartTrace()
		{
			try
			{
				// A click arriving while a previous command is still awaited is dropped.
				if (_busy)
				{
					return false;
				}
				_busy = true;
				// The caption is the capture state; any other caption sends nothing.
				if ((string)btnStart.Content == "STOP")
				{
					//1.停止追踪
					var ret = await _cdx.TraceStart(START_CODE.STOP, "", CommunicationProtocol.CommandPriorityLevel.High);
					if (ret == true)
					{
						btnStart.Content = "START";
						IsStart = false;
					}
					lbStatus.Content = "TraceStop: " + _cdx.LastRxStatus;
					_funcBtnState = ret == true ? FuncButtonStatus.StopSuccess : FuncButtonStatus.CfgSuccess;
				}
				else if ((string)btnStart.Content == "START")
				{
					// Taken now so the CSV time column uses the interval that was configured when
					// this capture started.
					_SamplingInterval = _cdx.Data.Trace.SimpleT;

					//2.追踪开始
					var Nums = new [] { (UInt16)_cdx.Data.dicSpecificMonitorAddr["SystemInternalState"] };
					await _cdx.Monitor(MON_CODE.NONE, 1, Nums, true);       //e.g. for triggered data save

					var ret = await _cdx.TraceStart(START_CODE.START, "", CommunicationProtocol.CommandPriorityLevel.High);
					// Polling starts only when the drive accepted START.
					if (ret == true)
					{
						btnStart.Content = "STOP";
						_readDataProgress = 1;
						IsStart = true;
						// test runs on its own until the drive reports the trace stored or IsStart
						// is cleared.
						test();
					}

					// A failed START leaves the configured state, so Config stays usable.
					_funcBtnState = ret == true ? FuncButtonStatus.StartSuccess : FuncButtonStatus.CfgSuccess;
					lbStatus.Content = "TraceStart: " + _cdx.LastRxStatus;
				}
				if (_cdx.isDriveProOnLine)
					Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
				else
					Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
				_busy = false;
			}
			catch (Exception)
			{
				_busy = false;
			}
			return true;
		}
      /// <summary>
      /// Runs the same start/stop sequence as StartTrace, including the _busy guard and polling; it
      /// is reached from BtnStartAll_Click without the agc check.
      /// </summary>
      private async Task<bool> StartTraceAll()
      {
         try
         {
            if (_busy)
            {
               return false;
            }
            _busy = true;
            if ((string)btnStart.Content == "STOP")
            {
               //1.停止追踪
               var ret = await _cdx.TraceStart(START_CODE.STOP, "", CommunicationProtocol.CommandPriorityLevel.High);
               if (ret == true)
               {
                  btnStart.Content = "START";
                  IsStart = false;
               }
               lbStatus.Content = "TraceStop: " + _cdx.LastRxStatus;
               _funcBtnState = ret == true ? FuncButtonStatus.StopSuccess : FuncButtonStatus.CfgSuccess;
            }
            else if ((string)btnStart.Content == "START")
            {
               _SamplingInterval = _cdx.Data.Trace.SimpleT;

               //2.追踪开始
               var Nums = new[] { (UInt16)_cdx.Data.dicSpecificMonitorAddr["SystemInternalState"] };
               await _cdx.Monitor(MON_CODE.NONE, 1, Nums, true);       //e.g. for triggered data save

               var ret = await _cdx.TraceStart(START_CODE.START, "", CommunicationProtocol.CommandPriorityLevel.High);
               if (ret == true)
               {
                  btnStart.Content = "STOP";
                  _readDataProgress = 1;
                  IsStart = true;
                  test();
               }

               _funcBtnState = ret == true ? FuncButtonStatus.StartSuccess : FuncButtonStatus.CfgSuccess;
               lbStatus.Content = "TraceStart: " + _cdx.LastRxStatus;
            }
            if (_cdx.isDriveProOnLine)
               Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else
               Title = string.Format(Properties.Resources.数据追踪_0_1, lbTraceStatus.Content, lbStatus.Content) + " [" + Res.Helper.轴号 + "???]";
            _busy = false;
         }
         catch (Exception)
         {
            _busy = false;
         }
         return true;
      }
      /// <summary>
      /// Reads the trace block from the drive, shows the receive status in label and title, writes
      /// the samples to the viewer's CSV and notifies the viewer with message 1 when writing
      /// succeeded. Exceptions are logged, and the method returns true in every case.
      /// </summary>
      private async Task<bool> ReadBlockData()
		{
			try
			{
				await _cdx.BlockDataRead(BLOCK_CODE.TRACE, BLOCK_SUBCODE.NONE, "", CommunicationProtocol.CommandPriorityLevel.High);

				// Dispatcher.Invoke runs the delegate at once when already on the UI thread, so
				// the title is updated before the file is written.
				this.Dispatcher.Invoke(new Action(() =>
				{
					lbStatus.Content = "ReadTraceData: " + _cdx.LastRxStatus;
					if (_cdx.isDriveProOnLine)
						Title = string.Format("{0}[{1}][{2}][{3}{4}]",
							Properties.Resources.数据追踪,lbStatus.Content,_cdx.Data.Info.ID.RemarkInfo.Value,Res.Helper.轴号,_cdx.Axis + 1);
					else
						Title = Properties.Resources.数据追踪 + " [" + lbStatus.Content?.ToString() + "] [" + Res.Helper.轴号 + "???]";
				}));

				// Uses the current configuration and writes to the viewer's file without the
				// save-button header handling.
				var ret = await SaveTraceData(VM.CurrentSelectedConfig, false, _viewer.FileName);
            Logger.Info("读取数据："+ ret.ToString()+ "; 文件路径：" + _viewer.FileName);
				lbStatus.Content = "SaveViewerData: " + (ret == true ? "OK" : "Error");

				if (ret)
					_viewer.SendMsgToViewer(1);
			}
			catch (Exception ex)
			{
            Logger.Info("异常信息：" + ex.Message +";"+ ex.StackTrace);
         }

         return true;
		}
      //检测文件是否正在被使用
      public async Task<bool> IsFileInUse(string fileName)
      {
         // Reports whether the file can be opened for exclusive reading. Any failure, such as
         // another process holding it, the file being missing or access being denied, counts as in
         // use. The loop body runs once and contains no await, so the task completes
         // synchronously.
         bool fileInUse = false;

         FileStream fileStream = null;

         int tryTimes = 0;

         while (true)
         {
            try
            {
               // FileShare.None fails if any other handle is open, which is what marks the file as
               // busy.
               fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None);


               fileInUse = false;

               break;
            }
            catch(Exception ex)
            {
               fileInUse = true;
               break;
            }
            finally
            {
               if (fileStream != null)
                  fileStream.Close();
            }
         }
         return fileInUse;
      }
		//刷新驱动器中Pdo配置信息，正在使用中
		private async Task<object[]> ReadPdoInfo(int kind, string pdoDataType, string pdoName, int num = 0)
		{
			// Reads the drive's PDO index table (RXPDO for kind 0, TXPDO otherwise) into 18 words.
			// Entry num packs a 16-bit object index, an 8-bit subindex and an 8-bit length. The
			// pair is looked up in the object dictionary and its data type and first-language name
			// are returned. The result is [found, dataType, name], and the input strings come back
			// unchanged when nothing is found.
			var ret = false;
			var objData = new uint[18];
			OBJ_READ dataKind;
			if (kind == 0)
			{
				dataKind = OBJ_READ.RXPDO;
			}
			else
			{
				dataKind = OBJ_READ.TXPDO;
			}

			// The object-read request reads with code 15 into the 18-word buffer at low priority.
			var readOk = await _cdx.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_PDO_INDEX, objData, "", CommunicationProtocol.CommandPriorityLevel.Low);

			// Only entries 0..15 are looked up; a failed read or a larger num returns false.
			if (readOk && num < 16)
			{
				// Object字典格式16位index+8位Subindex+8位长度
				uint obj = objData[num];
				//如果obj非空
				if (0 != obj)
				{
					// Example: 0x20010208 splits into index 0x2001 and subindex 0x02, while the
					// low byte (length) is not used for the lookup.
					var index = (ushort)((obj >> 16) & 0xFFFF);
					var subIndex = (byte)((obj >> 8) & 0xFF);
					var objDict = _cdx.Data.Obj.Find(x => x.Index == index && x.subIndex == subIndex);
					if (objDict != null)
					{
						pdoDataType = objDict.DataType;
						pdoName = objDict.Name[0];
						ret = true;
					}
				}

			}

			// Returned as an object array because the strings cannot be passed back by reference
			// from an async method.
			return new object[] { ret, pdoDataType, pdoName };


		}

		/// <summary>
		/// Leaving the address box commits it the same way as pressing Enter.
		/// </summary>
		private void TxtAddress_LostFocus(object sender, RoutedEventArgs e)
		{
			SetDebugAddress(sender);
		}

		/// <summary>
		/// Keeps the combo text as it was when the mouse entered, in shadow_SampleT.
		/// </summary>
		private void CboSampleTime_MouseEnter(object sender, MouseEventArgs e)
		{
			var sampleTime = sender as ComboBox;
			shadow_SampleT = sampleTime.Text;
		}

		/// <summary>
		/// Recomputes timing whenever the sample-time text changes, once a configuration exists.
		/// </summary>
		private void CboSampleTimeTextChanged(object sender, TextChangedEventArgs e)
		{
			if (VM.CurrentSelectedConfig!=null)
				RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
		}

		private void CboChanLen_DropDownOpened(object sender, EventArgs e)
		{
			// Limits the points-per-channel choices by channel count: one channel allows all four,
			// two allow the first three, three or four allow the first two, and five to eight
			// allow only the first. Other counts leave the items as they are.
			switch (VM.CurrentSelectedConfig.ChannelQty)
			{
				case 1:
					foreach (var item in VM.lstSampleDotItem)
					{
						item.IsEnabled = true;
					}
					break;
				case 2:
					VM.lstSampleDotItem[0].IsEnabled = true;
					VM.lstSampleDotItem[1].IsEnabled = true;
					VM.lstSampleDotItem[2].IsEnabled = true;
					VM.lstSampleDotItem[3].IsEnabled = false;
					break;
				case 3:
				case 4:
					VM.lstSampleDotItem[0].IsEnabled = true;
					VM.lstSampleDotItem[1].IsEnabled = true;
					VM.lstSampleDotItem[2].IsEnabled = false;
					VM.lstSampleDotItem[3].IsEnabled = false;
					break;
				case 5:
				case 6:
				case 7:
				case 8:
					VM.lstSampleDotItem[0].IsEnabled = true;
					VM.lstSampleDotItem[1].IsEnabled = false;
					VM.lstSampleDotItem[2].IsEnabled = false;
					VM.lstSampleDotItem[3].IsEnabled = false;
					break;
			}
		}
		private void CboChanQty_DropDownOpened(object sender, EventArgs e)
		{
			var dropbox = sender as ComboBox;
			// Limits the channel count by points per channel so that channels × points stays at
			// most 8192: 1024 allows all eight, 2048 up to four, 4096 up to two and 8192 only one.
			// Items are assumed to be ordered one to eight channels.
			switch (VM.CurrentSelectedConfig.ChannelDataLen)
			{
				case 1024:
					foreach (var item in dropbox.Items)
					{
						(item as ComboBoxItem).IsEnabled = true;
					}
					break;
				case 2048:
					(dropbox.Items[0] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[1] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[2] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[3] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[4] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[5] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[6] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[7] as ComboBoxItem).IsEnabled = false;
					break;
				case 4096:
					(dropbox.Items[0] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[1] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[2] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[3] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[4] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[5] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[6] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[7] as ComboBoxItem).IsEnabled = false;
					break;
				case 8192:
					(dropbox.Items[0] as ComboBoxItem).IsEnabled = true;
					(dropbox.Items[1] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[2] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[3] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[4] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[5] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[6] as ComboBoxItem).IsEnabled = false;
					(dropbox.Items[7] as ComboBoxItem).IsEnabled = false;
					break;
			}
		}

		/// <summary>
		/// Counts channels that have any source or any bit channels, over all channels and not just
		/// the visible ones. When none has anything selected, the drive trace and the viewer are
		/// cleared before configuring. A false result shows the group warning, and
		/// AsyncConfigToMachine then sends nothing.
		/// </summary>
		private async Task<bool> CheckPacket()
		{

			var isOK = true;
			var chCnt = VM.CurrentSelectedConfig.ChannelQty;
			var bitCnt = 0;

			// A bit-mode channel with bits counts once, as does a channel with a monitor, PDO or
			// variable name.
			foreach (var item in VM.CurrentSelectedConfig.Channels)
			{
				if (item != null && item.ShowBit && item.BitChannel?.Count > 0)     //位通道由多个实际变量组成
				{
					bitCnt++;
				}
				else
				{
					if (item != null && (item.MonName != null || item.DebugName != null || item.PdoName != null))
						bitCnt++;
				}
			}

			if (isOK == true)
			{
				for (int i = 0; i < chCnt; i++)
				{
					var chA = VM.CurrentSelectedConfig.Channels[i];

					for (int n = 0; n < chCnt; n++)
					{
						var chB = VM.CurrentSelectedConfig.Channels[n];

						if (chB.ShowBit)
						{
							// nothing to do
						}
						else
						{
							if (chA != chB && chA.ChGroup == chB.ChGroup)
							{
								string unitA = "";
								switch (chA.ChSelectMode)
								{
									case 0: unitA = chA.MonUnit; break;
									case 1: unitA = "pdo"; break;
									case 2: unitA = "addr"; break;
								}

								string unitB = "";
								switch (chB.ChSelectMode)
								{
									case 0: unitB = chB.MonUnit; break;
									case 1: unitB = "pdo"; break;
									case 2: unitB = "addr"; break;
								}
							}
						}
					}

					if (!isOK)
					{
						break;
					}
				}
			}

			// With nothing selected anywhere, the drive's trace memory and the viewer are cleared.
			if (isOK == true && bitCnt == 0)
			{
				await _cdx.TraceClear();        //清除波形（需要转到驱动器内部实现）
				_viewer.SendMsgToViewer(Define.SET_CLEAR);
			}


			// 警告不一致的组号
			if (isOK == false)
			{
				MessageBox.Show(Properties.Resources.各个通道的组号不统一, Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			return isOK;

		}
		/// <summary>
		/// Takes the chosen point count from the selected SampleDot item and recomputes interval
		/// and total time.
		/// </summary>
		private async void CboChanLen_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			#region 窗口加载前不处理
			if (!this.IsLoaded)
				return;
			#endregion

			if (VM.CurrentSelectedConfig != null)
			{
				// SampleDotNum is converted with Convert.ToInt32, so it must hold a whole number.
				VM.CurrentSelectedConfig.ChannelDataLen = Convert.ToInt32((((ComboBox)sender).SelectedItem as SampleDot).SampleDotNum);
				RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
			}
		}

		/// <summary>
		/// Returns 1 when bit index of b is set, else 0; index comes from BitNo, which
		/// ChkShowBit_Click creates in the range 0..31.
		/// </summary>
		private static int GetBit(ulong b, int index)
		{
			// The mask 1 << index is an int, so it covers bits 0..31 of the low word.
			var ret = ((long)b & (1 << index)) != 0 ? 1 : 0;
			return ret;
		}

		/// <summary>
		/// Writes the captured samples as CSV. First come brace-coded header lines with
		/// description, remark, sample period, points, trigger channel and, outside auto mode, the
		/// trigger position and level. Then rows of column ids, colours, visibility, groups and
		/// field names follow, and one row per sample with time and values. When IsSaveAuto is set,
		/// the same bytes also go to a timestamped copy in the Data folder. Returns true when both
		/// files were written; on failure it logs, closes both and shows the stack trace.
		/// </summary>
		public async Task<bool> SaveTraceData(DataTraceConfig _cfg, bool isSaveBtn, string sFile = "")
		{
			bool ret = false;
			// A null configuration or empty path returns false without touching any file.
			if (_cfg == null || sFile.Length == 0)
			{
				return false;
			}

			string buf_fileName = sFile;
			FileStream file = null;
			FileStream autoFile = null;

			try
			{
				string sAutoFile = "";
				// The copy is written next to the viewer's file with the axis and a timestamp in
				// its name.
				if (_cfg.IsSaveAuto)
				{
					sAutoFile = AppDomain.CurrentDomain.BaseDirectory;
					sAutoFile = sAutoFile + "Data\\TraceDataAxis" + _cdx.Axis + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_ABC.csv";
					autoFile = new FileStream(sAutoFile, FileMode.OpenOrCreate);
				}

				// Data folder for software
				string sPath = Path.GetDirectoryName(buf_fileName);
				if (!Directory.Exists(sPath))
				{
					Directory.CreateDirectory(sPath);
				}

				// 文件头描述
				// Question:do the viewer opend the file ,so it could not be deleted? removed failed?
				if (File.Exists(sFile))
				{
					// The old file is deleted, then the code waits a second before re-creating it
					// under the same name.
					File.Delete(sFile);
					await Task.Delay(1000);
               Logger.Info("删除文件:" + sFile);
            }
            Logger.Info(File.Exists(sFile) ?"文件存在:":"文件不存在"+ sFile);
            // Save file to display
            file = File.Create(sFile);
				// 从文件地址转换为文件标题
				string[] sArray = sFile.Split('\\');                       //得到的文件名
				string txtData = string.Empty;

				// Auto mode has no trigger, so the header omits position and level.
				if (_cfg.TrigMode == TRIG_MODE.自动模式)
				{
					txtData = "{\\cff0066" + Res.Helper.描述 + _cfg.Description + "}\r\n" +
							  "{\\cff6600" + Res.Helper.备注 + _cfg.Remark + "}\r\n" +
							  "{\\cff6600" + Res.Helper.采样周期 + _cfg.SampleTimeCalc + Res.Helper.通道点数 + _cfg.ChannelDataLen + Res.Helper.触发通道 + (_cfg.TrigChannel + 1) +
							  
							  "}\r\n{\\c999999"+ Res.Helper.文件 + sArray[sArray.Length-1]+ Res.Helper.时间 + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "}\r\n";
				}
				else
				{
					// Trigger position in milliseconds: AllTime (µs) × TrigPos % ÷ 1000, e.g.
					// 128000 µs at 50 % gives 64 ms.
					var xPos = _cfg.AllTime * (_cfg.TrigPos / 100.0) / 1000;

					if (_cfg.IsBitTrig)
					{
						txtData = "{\\cff0066" + Res.Helper.描述 + _cfg.Description + "}\r\n" +
									"{\\cff6600" + Res.Helper.备注 + _cfg.Remark + "}\r\n" +
									"{\\cff6600" + Res.Helper.采样周期 + _cfg.SampleTimeCalc + Res.Helper.通道点数 + _cfg.ChannelDataLen + Res.Helper.触发通道 + (_cfg.TrigChannel + 1) + Res.Helper.触发模式 + _cfg.TrigMode +
									"X:" + string.Format("{0:0.##}", xPos) + " Y:" + string.Format("{0:0.#####}", _cfg.TrigBit) + "Bit" +
									"}\r\n{\\c999999"+ Res.Helper.文件 + sArray[sArray.Length - 1] + Res.Helper.时间 + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "}\r\n";
					}
					else
					{
						// The level's unit is shown only for monitor channels; other sources show
						// "-".
						string sUnit = "-";
						// Saved Monitor Para Title
						var trigCh = _cfg.Channels[_cfg.TrigChannel];

						if (trigCh.ChSelectMode == 0)   // 监控
						{
							sUnit = trigCh.MonUnit;
						}

						#region 文件头信息
						txtData = "{\\cff0066描述:" + _cfg.Description + "}\r\n" +
									"{\\cff6600备注:" + _cfg.Remark + "}\r\n" +
									"{\\cff6600" + Res.Helper.采样周期 + _cfg.SampleTimeCalc + Res.Helper.通道点数 + _cfg.ChannelDataLen + Res.Helper.触发通道 + (_cfg.TrigChannel + 1) + Res.Helper.触发模式 + _cfg.TrigMode +
									"X:" + string.Format("{0:0.##}", xPos) + " Y:" + string.Format("{0:0.#####}", _cfg.TrigLevelSet) +
									sUnit + "}\r\n{\\c999999文件：" + sArray[sArray.Length - 1] + Res.Helper.时间 + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "}\r\n";
						#endregion
					}
				}
				// Header bytes use Encoding.Default, and every later line uses the same encoding.
				Byte[] buff0 = System.Text.Encoding.Default.GetBytes(txtData);
				file.Write(buff0, 0, buff0.Length);
				if (autoFile != null)
				{
					autoFile.Write(buff0, 0, buff0.Length);
				}

				// Save Monitor Orgin data
				// 每一列对应通道ID、通道颜色、通道分组
				string chNo = "CH:";
				string color = "Color:";
				string isShow = "IsShow:";
				string group = "Grouping:";
				string field = "Time(ms)";
				byte index = 0;
				byte chCount = 0;
				// Column ids run across channels and their bits in order, e.g. channel 0 with two
				// bits takes ids 0, 1 and 2 and channel 1 takes 3; SendChangeParam later addresses
				// curves by these ids.
				foreach (var item in _cfg.Channels)
				{
					// Only the first ChannelQty channels are written.
					if (_cfg.ChannelQty == chCount)
					{
						break;
					}
					chCount++;
					// The id is assigned here and kept on the channel object, so it stays valid
					// for later viewer messages.
					item.channelID = index++;
					chNo = chNo + "," + item.channelID;
					color = color + "," + item.ChColor;
					isShow = isShow + "," + (item.ChShow ? "1" : "0");
					group = group + "," + item.ChGroup;

					string fatherField = "";
					if (item.ChSelectMode == 0)
					{
						fatherField = item.MonName;
					}
					else if (item.ChSelectMode == 1)
					{
						fatherField = item.PdoName;
					}
					else if (item.ChSelectMode == 2)
					{
						fatherField = item.DebugName;
					}

					// A channel without a source name still gets id, colour, visibility and group
					// entries but no field name, and its bits are skipped.
					if(fatherField == null)
					{
						//目前没有Select Variable，触发无效变量不会引起异常
					}
					else
					{

						// An empty name is replaced with "CH_" plus the already incremented index,
						// e.g. the first channel becomes "CH_1".
						field = field + "," + (fatherField.Trim().Length != 0 ? fatherField : "CH_" + index.ToString());

						if (item.ShowBit)
						{
							byte bitIndex = 0;
							foreach (var subItem in item.BitChannel)
							{
								// Each bit gets the next id after its parent channel.
								subItem.ChannelID = index++;
								chNo = chNo + "," + subItem.ChannelID;
								color = color + "," + subItem.BitColor;
								isShow = isShow + "," + (subItem.BitShow ? "1" : "0");
								group = group + "," + subItem.BitGroup;
								field = field + "," + subItem.BitName;
								bitIndex++;
							}
						}
					}
				}

				#region 行结束
				chNo += "\r\n";
				color += "\r\n";
				isShow += "\r\n";
				group += "\r\n";
				field += "\r\n";

				txtData = chNo + color + isShow + group + field;
				#endregion

				Byte[] buff1 = System.Text.Encoding.Default.GetBytes(txtData);
				file.Write(buff1, 0, buff1.Length);
				if (autoFile != null)
				{
					autoFile.Write(buff1, 0, buff1.Length);
				}

				// Save Monitor Values by Lines

				string fmt = "";
				// The number of rows is taken from channel 0's sample list.
				var recordCount = _cdx.Data.Trace.ChannelValue[0].Count;

				for (int i = 0; i < recordCount; i++)
				{
					// Time column: row index × sample interval in ms, e.g. row 8 at 0.125 ms gives
					// "1".
					string record = (i * _SamplingInterval).ToString();
					for (int j = 0; j < chCount; j++)
					{
						if (j >= _cfg.Channels.Count)
						{
							// do nothing
						}
						else
						{
							var item = _cfg.Channels[j];

							/* 做一次循环次数验证，防止第二次追踪导致的错误 */
							if (_cdx.Data.Trace.ChannelValue[j].Count == 0)
							{
								// A channel with no samples from this read contributes no value to
								// the row.
								continue;
							}

							/* 读取值 */
							double dataItem = _cdx.Data.Trace.ChannelValue[j][i];

							// NaN samples are written as 0.
							if (double.IsNaN(dataItem))
							{
								dataItem = 0;
							}

							// Variable channels are formatted by type: float32 with up to 6
							// decimals, float64/double with up to 11, and IQ types with up to 7.
							if (item.ChSelectMode == 2)     // 变量显示不同数据格式
							{
								var dataType = _cdx.Data.Trace.ChannelDataType[j];
								switch (dataType)
								{
									case DEBUG_TYPE.FLOAT32:
										fmt = "0.0#####";
										break;
									case DEBUG_TYPE.FLOAT64:
									case DEBUG_TYPE.DOUBLE64:
										fmt = "0.0##########";
										break;
									default:
										if (dataType >= DEBUG_TYPE.IQ0 && dataType <= DEBUG_TYPE.IQ31)
										{
											fmt = "0.0######";
										}
										break;
								}
								record = record + "," + dataItem.ToString(fmt);
							}
							else
							{
								record = record + "," + dataItem.ToString();
							}

							if (item.ShowBit)
							{
								// Each bit is written as bit × 3 + BitNo × 10, so every bit draws
								// in its own band, e.g. bit 2 gives 26 when set and 20 when clear.
								foreach (var subItem in item.BitChannel)
								{
									// nDataTrace改变
									record = record + "," + (GetBit((ulong)dataItem, subItem.BitNo) * 3 + subItem.BitNo * 10);

								}
							}
						}
					}
					// Each sample row is written to the file and to the auto copy before the next
					// row is built.
					txtData = record + "\r\n";
					Byte[] buff2 = System.Text.Encoding.Default.GetBytes(txtData);
					file.Write(buff2, 0, buff2.Length);
					if (autoFile != null)
					{
						autoFile.Write(buff2, 0, buff2.Length);
					}
				}

				// Flushing and closing here release the file before the viewer is told to reload
				// it.
				file.Flush();
				file.Close();
            Logger.Info("数据追踪文件写入完成");
            if (autoFile != null)
				{
					autoFile.Flush();
					autoFile.Close();
				}

				ret = true;
			}
			catch (Exception ex)
			{
            // After a failure, both streams are closed so the files are not left locked, and false
            // is returned.
            Logger.Info("保存数据追踪文件发生异常"+ex.Message);
            file?.Close();
            autoFile?.Close();
            MessageBox.Show(Res.Helper.数据追踪文件保存失败 + ":" + ex?.StackTrace);
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Keeps the trigger bit text within 0..31. Anything that is not all digits, including
		/// empty text, shows a message and resets the text to "0"; 32 or more resets it to "31".
		/// Each reset raises this handler again, and that pass then accepts the corrected value.
		/// </summary>
		private void TxtTrigBit_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (VM.CurrentSelectedConfig == null)
				return;

			TextBox tb_TrigCHBit = sender as TextBox;
			// The regex also rejects a leading sign or spaces.
			if (!IsDecimal(tb_TrigCHBit.Text))
			{
				MessageBox.Show(Res.Helper.请输入数字 + ":0--31", Properties.Resources.操作提示, MessageBoxButton.OK);
				txtTrigBit.Text = "0";
				return;
			}

			int bitvalue = 0;
			int.TryParse(tb_TrigCHBit.Text, out bitvalue);
			// The digit check above means TryParse fails only on numbers too large for an int,
			// which then stay 0 and pass.
			if (bitvalue >= 32)
			{
				MessageBox.Show(Res.Helper.输入限制 + ":0--31", Properties.Resources.操作提示, MessageBoxButton.OK);
				txtTrigBit.Text = "31";
				return;
			}
		}

		/// <summary>
		/// True only for one or more ASCII digits with nothing else, e.g. "12" passes and "-1" or
		/// "1.0" fail.
		/// </summary>
		bool IsDecimal(string str)
		{
			return Regex.IsMatch(str, @"^[0-9]+$");
		}

		/// <summary>
		/// A positive idisp hides the named source mode from channel cycling; nothing here sets a
		/// flag back to true, so a hidden mode stays hidden for the window's life.
		/// </summary>
		public void UpdateButtonStatus(string strCHSelectModeName, int idisp)
		{
			switch (strCHSelectModeName)
			{
				case "btnChSelectModeA":
					if (idisp > 0) isChSelectModeA_Disp = false;
					break;
				case "btnChSelectModeP":
					if (idisp > 0) isChSelectModeP_Disp = false;
					break;
				case "btnChSelectModeM":
					if (idisp > 0) isChSelectModeM_Disp = false;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Shows or hides the left settings panel, using the button's own caption "&gt;" or "&lt;"
		/// as the current state.
		/// </summary>
		private void BtnDispHide_Click(object sender, RoutedEventArgs e)                     // hide the left setting pannel
		{
			if ((sender as Button)?.Content.ToString() == ">")
			{
				VM.IsVisibleLeftPanel = Visibility.Visible;
				(sender as Button).Content = "<";
			}
			else
			{
				VM.IsVisibleLeftPanel = Visibility.Collapsed;
				(sender as Button).Content = ">";
			}
		}

		/// <summary>
		/// Message 3 with the text "close process" is sent to the viewer once the window has
		/// closed.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			_viewer.SendMsgToViewer(3, "close process");
		}
		/// <summary>
		/// Colours the trigger level box by validity while the user types. PreviewTextInput fires
		/// before the typed character is applied, so the text checked is the content before this
		/// keystroke. Unlike TxtTrigLevel_TextChanged, it does not change the Config button.
		/// </summary>
		private void txtTrigLevel_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			#region 窗口加载前不处理
			if (!this.IsLoaded)
				return;
			#endregion

			TextBox tbTrigLevel = sender as TextBox;
			// The data type is resolved the same way as in TxtTrigLevel_TextChanged.
			String dataType = "";
			int TrigChannel = VM.CurrentSelectedConfig.TrigChannel;
			try
			{
				DataTraceConfig.ChannelParameter channel = VM.CurrentSelectedConfig.Channels[TrigChannel];

				if (channel.ChSelectMode == 0)
				{
					int monNumber = VM.CurrentSelectedConfig.Channels[TrigChannel].MonNumber;
					if (_cdx.Data.Mon.Count != 0)
					{
						dataType = _cdx.Data.Mon[monNumber].DataType;
					}
				}
				if(channel.ChSelectMode == 1)
				{
					dataType = "UINT32";
				}
				if (channel.ChSelectMode == 2)
				{
					dataType = VM.CurrentSelectedConfig.Channels[TrigChannel].DebugDataType.ToString();
				}
				// Blue for a valid value, red otherwise.
				if (IsValueValid(tbTrigLevel.Text, dataType))
				{
					tbTrigLevel.Foreground = Brushes.Blue;
				}else{
					tbTrigLevel.Foreground = Brushes.Red;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("TxtTrigLevel_TextChanged:" + ex?.StackTrace);
			}
		}
		//导出配置
		private void btnCONFIGExport_Click(object sender, RoutedEventArgs e)
		{
			// Exports all configurations as indented JSON to a user-chosen .dat file, starting in
			// the last export directory from the registry or the user's Documents folder, and
			// remembers the directory after saving. Cancelling the dialog shows the failure
			// message.
			var CONFIGSaveDir = string.Empty;
			RegistryKey CurrKey = Registry.CurrentUser;
			RegistryKey cfgKey = CurrKey.OpenSubKey(@"Software\ExampleVendor\DrivePro\Path");
			if (cfgKey != null)
			{
				CONFIGSaveDir = cfgKey.GetValue("TraceCONFIGSave") as string;    //configuration file last save directory
			}
			// Data folder for software
			if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Data"))
			{
				Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Data");
			}
			// A missing or vanished directory falls back to the Documents folder.
			if (CONFIGSaveDir == string.Empty || CONFIGSaveDir == null || !Directory.Exists(CONFIGSaveDir))
				CONFIGSaveDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

			// The suggested name combines device type and timestamp, so exports from different
			// products are kept apart.
			var saveDlg = new WinForms.SaveFileDialog
			{
				Title = "保存Trace配置文件",                          //changed on 3.19 for v33    bus7
				Filter = "Files (*.dat*)|*.dat*",
				DefaultExt = "dat",
				FileName = string.Format(_cdx?.Data?.Info?.Connection?.FirstDeviceType+"_TraceCONFIG_{0}", DateTime.Now.ToString("yyyyMMdd_HHmmss")),
				InitialDirectory = CONFIGSaveDir
			};

			// The file holds the same JSON layout that InitCfgUI and btnCONFIGImport_Click read.
			if (saveDlg.ShowDialog() == WinForms.DialogResult.OK)
			{
				var json = JsonConvert.SerializeObject(VM.ConfigCollection, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(saveDlg.FileName, json);

				// The key is created when absent so the export directory can be stored.
				RegistryKey userKey = CurrKey.OpenSubKey(@"Software\ExampleVendor\DrivePro\Path", true);
				if (userKey == null)
					userKey = CurrKey.CreateSubKey(@"Software\ExampleVendor\DrivePro\Path", true);
				if (userKey != null)
					userKey.SetValue("TraceCONFIGSave", Path.GetDirectoryName(saveDlg.FileName));

				MessageBox.Show(Res.Helper.导出配置文件成功, Res.Helper.配置导出提示, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			else
				MessageBox.Show(Res.Helper.导出配置文件失败, Res.Helper.配置导出提示, MessageBoxButton.OK, MessageBoxImage.Hand);
		}
		//导入配置
		private void btnCONFIGImport_Click(object sender, RoutedEventArgs e)
		{
			// Replaces all configurations with those in a chosen JSON .dat file. An empty file
			// refills eight defaults, and any configuration using a monitor number unknown to the
			// device is reset. The configuration marked IsSelected, or the first one, becomes
			// current, and timing and trigger controls are refreshed.
			var openIniDir = string.Empty;
			RegistryKey CurrKey = Registry.CurrentUser;
			RegistryKey cfgKey = CurrKey.OpenSubKey(@"Software\ExampleVendor\DrivePro\Path");
			if (cfgKey != null)
			{
				openIniDir = cfgKey.GetValue("TraceCONFIGSave") as string;    //configuration file last save directory
			}

			var odlg = new WinForms.OpenFileDialog
			{
				Filter = "Files (*.dat*)|*.dat*",  //changed on 3.19 for v33    bus7
				Title = "选择Trace配置文件",
				InitialDirectory = string.IsNullOrEmpty(openIniDir) ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) : openIniDir
			};

			// Cancelling leaves the current list untouched.
			WinForms.DialogResult rt = odlg.ShowDialog();
			if (rt == WinForms.DialogResult.OK)
			{
				// The list is cleared before reading, so a file that fails to parse leaves it
				// empty until the refill below.
				VM.ConfigCollection.Clear();
				using (StreamReader sr = File.OpenText(odlg.FileName))
				{
					using (JsonReader reader = new JsonTextReader(sr))
					{
						JsonSerializer serializer = new JsonSerializer();
						// The deserialised collection replaces the old instance, so bindings
						// follow the view model's change notification.
						VM.ConfigCollection = serializer.Deserialize<ObservableCollection<DataTraceConfig>>(reader) ?? new ObservableCollection<DataTraceConfig>();
						/* 如果加载出错，或是没有配置项 */
						if (VM?.ConfigCollection?.Count == 0)
						{
							VM.ConfigCollection.Add(new DataTraceConfig(true) { Name =  Properties.Resources.配置1, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置2, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
							VM.ConfigCollection.Add(new DataTraceConfig(true) { Name =  Properties.Resources.配置3, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置4, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
							VM.ConfigCollection.Add(new DataTraceConfig(true) { Name =  Properties.Resources.配置5, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置6, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
							VM.ConfigCollection.Add(new DataTraceConfig(true) { Name =  Properties.Resources.配置7, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion }); VM.ConfigCollection.Add(new DataTraceConfig(true) { Name = Properties.Resources.配置8, VerInfo = _cdx.Data.lsVer[5]?.DeviceDataBaseVerion });
						}
						// 清除不存在的监控项（主要通过检测数据追踪是否存在相应编辑过的监控数据）
						for (int Index = 0; Index < VM?.ConfigCollection?.Count; ++Index)
						{
							// 所有变量只要有一个不存在，它的监控项就会进行调整！
							bool deleted = false;
							for (int i = 0; i < VM.ConfigCollection[Index].Channels.Count; ++i)
							{
								if (_cdx.Data.Mon.Where(m => m.Number == VM.ConfigCollection[Index].Channels[i].MonNumber).Count() < 1)
								{
									deleted = true;
									break;
								}
							}
							if (deleted)
							{
								var name = VM.ConfigCollection[Index].Name;
								VM.ConfigCollection[Index] = new DataTraceConfig(true) { Name = name };
							}
						}
						// Same selection rule as InitCfgUI: the flagged configuration, else the
						// first.
						VM.CurrentSelectedConfig = VM?.ConfigCollection?.Where(c => c.IsSelected)?.Count() > 0 ? VM?.ConfigCollection?.Where(c => c.IsSelected)?.FirstOrDefault() : VM.ConfigCollection[0];
					}
				}
				RefreshSampleTime(VM.CurrentSelectedConfig.SampleTime);
				RefreshTrigModeConfig((int)VM.CurrentSelectedConfig.TrigMode);
			}
		}
		/// <summary>
		/// Stores the check box state as the text "true" or "false" in the Start button's Tag.
		/// </summary>
		private void agc_Click(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked == true)
				btnStart.Tag = "true";
			else
				btnStart.Tag = "false";

		}

       #endregion

   }

	public partial class WinDataTracking
	{
		/// <summary>
		/// Outcome of the last trace command, stepping through configured, started and stopped;
		/// OperatingTimer_Elapsed maps each value onto button enablement.
		/// </summary>
		enum FuncButtonStatus
		{
			NotStarted = 0,
			CfgSuccess,
			StartSuccess,
			StopSuccess
		}
	}
}
