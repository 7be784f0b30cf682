/*
 * Runs a servo drive's mechanical analysis from a WPF dialog. Every parameter is read from and
 * written to the drive through the DorveDor object, and the dialog turns the drive's analysis
 * switches on and off. Loaded starts a polling loop that reads the status parameter once a second
 * and turns each state number into enabled panels, buttons and a prompt text. When the drive
 * reports state 11, the excitation and response blocks are read into a temporary file; after the
 * user confirms, a copy goes to the owning window's UpdateDrawingData and the dialog closes. The
 * shared flag _exit ends both the polling loop and the block reader once the window closes.
 * Window_Initialized must bind the view models to their parameter numbers before Loaded calls
 * RefreshParam, since every later step reads them.
 */
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Src.MechanicalAnalysis.Res;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DriveMaster.Src.MechanicalAnalysis
{
    /// <summary>
    /// WinMechanicalAnalysisControl.xaml 的交互逻辑
    /// </summary>
    public partial class WinMechanicalAnalysisControl : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Connection to the drive. Every parameter read, parameter write, data block read and
        /// servo command in this class goes through it at high priority.
        /// </summary>
        private readonly DorveDor _cdx;
        /// <summary>
        /// Cancelled in Window_Closed together with clearing _exit.
        /// </summary>
        private readonly CancellationTokenSource _cancellationToken;
        private readonly CancellationToken _token;

        /// <summary>
        /// View model of parameter 0, the analysis feature switch. Window_Initialized writes 1 to
        /// it on open, StartAnalysis writes 1 again and confirms it, and Window_Closed writes 0
        /// last of all.
        /// </summary>
        public MechAnalysisParamViewModel MechFeatureAnalysisSwitch { get; set; }

        private MechAnalysisParamViewModel _targetSystem;
        /// <summary>
        /// The combo box index is zero-based while the drive value is one-based, so the setter
        /// stores index + 1 into LocalValue.
        /// </summary>
        public MechAnalysisParamViewModel TargetSystem
        {
            get { return _targetSystem; }
            set
            {
                if (_targetSystem != value)
                {
                    _targetSystem = value;
                    // If UserValue is null, Convert.ToInt16 returns 0 and LocalValue becomes 1.
                    // Example: combo index 4 gives LocalValue 5.
                    short index = Convert.ToInt16(value.UserValue);
                    TargetSystem.Param.LocalValue = index + 1;
                    OnPropertyChanged();
                }
            }
        }

        private string _currentTargetSystem;
        /// <summary>
        /// Bound to the target-system combo box's Text. Each new text reruns UpdateParamConfig,
        /// which picks the parameter numbers the amplitude, offset and rotation fields edit.
        /// </summary>
        public string CurrentTargetSystem
        {
            get { return _currentTargetSystem; }
            set
            {
                if (_currentTargetSystem != value)
                {
                    _currentTargetSystem = value;
                    UpdateParamConfig();
                }
            }
        }

        /// <summary>
        /// Written into the data file header as the TargetSystem entry.
        /// </summary>
        public string CurrentTargetSystemText { get; set; }

        /// <summary>
        /// Safe-mode parameter, number 26, held without a view model. The SafeMode setter and both
        /// safe-mode check box handlers set its LocalValue.
        /// </summary>
        private global::DorveDor.Property.MechAnalysisParam _safeModeData;
        private bool _safeMode;
        /// <summary>
        /// The setter only sets the parameter's LocalValue to 1 or 0 and does not write to the
        /// drive. The bound check box's Checked and Unchecked handlers do the writing.
        /// </summary>
        public bool SafeMode
        {
            get { return _safeMode; }
            set
            {
                if (_safeMode != value)
                {
                    _safeMode = value;
                    _safeModeData.LocalValue = (value) ? 1 : 0;
                    OnPropertyChanged();
                }
            }
        }

        private MechAnalysisParamViewModel _canRange;
        /// <summary>
        /// UserValue is a combo index from 0 to 3 that stands for 4000, 2000, 1000 and 500.
        /// RefreshParam and BtnSettingParam_Click translate between the index and the drive value.
        /// </summary>
        public MechAnalysisParamViewModel ScanRange
        {
            get { return _canRange; }
            set
            {
                if (_canRange != value)
                {
                    _canRange = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Its Param is swapped by UpdateParamConfig according to motor type and target system, so
        /// the parameter it edits is number 7, 18, 20 or 22.
        /// </summary>
        private MechAnalysisParamViewModel _excitationAmplitude;

        /// <summary>
        ///  注入振幅
        /// </summary>
        public MechAnalysisParamViewModel ExcitationAmplitude
        {
            get { return _excitationAmplitude; }
            set
            {
                if (_excitationAmplitude != value)
                {
                    _excitationAmplitude = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _excitationAmplitudeRange;
        /// <summary>
        /// Text of the form "[lower ~ upper]", shown as the amplitude text box tooltip and filled
        /// from the active parameter's limits in UpdateParamConfig.
        /// </summary>
        public string ExcitationAmplitudeRange
        {
            get { return _excitationAmplitudeRange; }
            set
            {
                if (_excitationAmplitudeRange != value)
                {
                    _excitationAmplitudeRange = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _excitationAmplitudeUnit;
        public string ExcitationAmplitudeUnit
        {
            get { return _excitationAmplitudeUnit; }
            set
            {
                if (_excitationAmplitudeUnit != value)
                {
                    _excitationAmplitudeUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Its Param is swapped like the amplitude's, between numbers 8, 19, 21 and 23.
        /// ComboBox_SelectionChanged sets its UserValue to 0 for combo indexes 4 and 5.
        /// </summary>
        private MechAnalysisParamViewModel _excitationOffset;
        /// <summary>
        /// 注入偏置
        /// </summary>
        public MechAnalysisParamViewModel ExcitationOffset
        {
            get { return _excitationOffset; }
            set
            {
                if (_excitationOffset != value)
                {
                    _excitationOffset = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _ExcitationOffsetRange;
        public string ExcitationOffsetRange
        {
            get
            {
                return _ExcitationOffsetRange;
            }
            // Unlike the other setters here, this one raises PropertyChanged even when the value
            // is unchanged.
            set
            {               
                _ExcitationOffsetRange = value;
                OnPropertyChanged();
            }
        }

        private string _excitationOffsetUnit;
        public string ExcitationOffsetUnit
        {
            get { return _excitationOffsetUnit; }
            set
            {
                if (_excitationOffsetUnit != value)
                {
                    _excitationOffsetUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// UserValue is the selected index of the polarity combo box. RefreshParam sets it from the
        /// drive value converted to int.
        /// </summary>
        private MechAnalysisParamViewModel _operatingPolarity;
        public MechAnalysisParamViewModel OperatingPolarity
        {
            get { return _operatingPolarity; }
            set
            {
                if (_operatingPolarity != value)
                {
                    _operatingPolarity = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Written into the data file header as the OperatingPolarity entry.
        /// </summary>
        public string OperatingPolarityText { get; set; }


        /// <summary>
        /// Requested sample count. Its UserValue forms the second number of the state-6 prompt,
        /// after the current count.
        /// </summary>
        private MechAnalysisParamViewModel _sampleCount;
        public MechAnalysisParamViewModel SampleCount
        {
            get { return _sampleCount; }
            set
            {
                if (_sampleCount != value)
                {
                    _sampleCount = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Parameter 16. It is read afresh on every poll while the drive stays in state 6, so the
        /// prompt follows the count the drive reports.
        /// </summary>
        private MechAnalysisParamViewModel _currentSampleCount;
        public MechAnalysisParamViewModel CurrentSampleCount
        {
            get { return _currentSampleCount; }
            set
            {
                if (_currentSampleCount != value)
                {
                    _currentSampleCount = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _sampleCountUnit;
        public string SampleCountUnit
        {
            get { return _sampleCountUnit; }
            set
            {
                if (_sampleCountUnit != value)
                {
                    _sampleCountUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _sampleCountRange;
        public string SampleCountRange
        {
            get { return _sampleCountRange; }
            set
            {
                if (_sampleCountRange != value)
                {
                    _sampleCountRange = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Its Param is number 11 or 24, chosen by UpdateParamConfig from the motor type.
        /// </summary>
        private MechAnalysisParamViewModel _allowableRotation;

        /// <summary>
        /// 允许的旋转量
        /// </summary>
        public MechAnalysisParamViewModel AllowableRotation
        {
            get { return _allowableRotation; }
            set
            {
                if (_allowableRotation != value)
                {
                    _allowableRotation = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _allowableRotationRange;
        public string AllowableRotationRange
        {
            get { return _allowableRotationRange; }
            set
            {
                if (_allowableRotationRange != value)
                {
                    _allowableRotationRange = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _allowableRotationUnit;
        public string AllowableRotationUnit
        {
            get { return _allowableRotationUnit; }
            set
            {
                if (_allowableRotationUnit != value)
                {
                    _allowableRotationUnit = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Bound to IsEnabled of the parameter grid. StatusChange sets it true only in idle states
        /// 0 and 1, so parameters can be edited only then.
        /// </summary>
        private bool _measureParamValid;
        public bool MeasureParamValid
        {
            get { return _measureParamValid; }
            set
            {
                if (_measureParamValid != value)
                {
                    _measureParamValid = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Chooses which parameter numbers the amplitude, offset and rotation fields edit, from the
        /// motor type (parameter 25) and the one-based target system. MotorType stays null until
        /// Window_Initialized assigns it, so calls made by the binding before then return at once.
        /// </summary>
        private void UpdateParamConfig()
        {
            if (MotorType == null) return;
            var userValue = Convert.ToInt32(TargetSystem.UserValue) + 1;

            // Enumerable.Range(1, 4) holds 1 to 4 and Range(5, 7) holds 5 to 11. Example: motor
            // type 1 with combo index 5 gives userValue 6, which lies in 5 to 11, so numbers 22,
            // 23 and 24 are loaded. Any other motor type value leaves the current parameters in
            // place.
            if (Convert.ToInt32(MotorType.EquipmentValue) == 0 && Enumerable.Range(1, 4).Contains(userValue))
            {
                UpdateParamConfig(7, 8, 11);
            }
            else if (Convert.ToInt32(MotorType.EquipmentValue) == 0 && Enumerable.Range(5, 7).Contains(userValue))
            {
                UpdateParamConfig(18, 19, 11);
            }
            else if (Convert.ToInt32(MotorType.EquipmentValue) == 1 && Enumerable.Range(1, 4).Contains(userValue))
            {
                UpdateParamConfig(20, 21, 24);
            }
            else if (Convert.ToInt32(MotorType.EquipmentValue) == 1 && Enumerable.Range(5, 7).Contains(userValue))
            {
                UpdateParamConfig(22, 23, 24);
            }
        }

        /// <summary>
        /// Rebinds the amplitude, offset and rotation view models to parameters x, y and z, and
        /// resets each user value to the drive value. Edits not yet set are therefore dropped
        /// whenever the target system changes. Range and unit strings come from the same
        /// parameters. Find returns null when no parameter has the number, and the next property
        /// access then throws.
        /// </summary>
        private void UpdateParamConfig(int x, int y, int z)
        {
            ExcitationAmplitude.Param = _cdx.Data.MAParam.Find(n => n.Num == x);
            ExcitationAmplitude.UserValue = ExcitationAmplitude.Param.EquipmentValue.ToString();
            ExcitationAmplitudeRange = $"[{ExcitationAmplitude.Param.LowerLimit} ~ {ExcitationAmplitude.Param.UpperLimit}]";
            ExcitationAmplitudeUnit = ExcitationAmplitude.Param.Unit;

            ExcitationOffset.Param = _cdx.Data.MAParam.Find(n => n.Num == y);
            ExcitationOffset.UserValue = ExcitationOffset.Param.EquipmentValue.ToString();
            ExcitationOffsetRange = $"[{ExcitationOffset.Param.LowerLimit} ~ {ExcitationOffset.Param.UpperLimit}]";
            ExcitationOffsetUnit = ExcitationOffset.Param.Unit;

            AllowableRotation.Param = _cdx.Data.MAParam.Find(n => n.Num == z);
            AllowableRotation.UserValue = AllowableRotation.Param.EquipmentValue.ToString();
            AllowableRotationUnit = AllowableRotation.Param.Unit;
            AllowableRotationRange = $"[{AllowableRotation.Param.LowerLimit} ~ {AllowableRotation.Param.UpperLimit}]";
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Uses the caller's member name, so each property setter can call it with no argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// True while the window is open. Window_Closed clears it, which ends the polling loop in
        /// Window_Loaded and makes GetMeasurementData return false before its next block.
        /// </summary>
        private bool _exit = true;
        /// <summary>
        /// Outcome of the last data read. 0 means reset or ended by an exception, 2 means all
        /// blocks were written, and 3 means a block read returned null. ProcessMeasurementData
        /// shows a result prompt only for 2 or 3.
        /// </summary>
        private byte _completeMeasData = 0;
        /// <summary>
        /// Number of 256-sample blocks read per channel, 32 or 64, set in the constructor from the
        /// database name. With 64 blocks the file holds 64 × 256 = 16384 data rows.
        /// </summary>
        private int _DataBlockLength = 0;

        public WinMechanicalAnalysisControl(DorveDor mcdx)
        {
            _cdx = mcdx;
            // The registry setting below is loaded after InitializeComponent because it sets
            // btnSpaceEmergencyStop, which exists only once the XAML has been loaded.
            InitializeComponent();
            // Example: a database name containing "CCR" gives 32 blocks, which is 8192 rows per
            // file.
            if (_cdx.dbName.Contains("CDRD") || _cdx.dbName.Contains("CCR"))
            {
                _DataBlockLength = 32;
            }
            else
            {
                _DataBlockLength = 64;
            }
            _cancellationToken = new CancellationTokenSource();
            _token = _cancellationToken.Token;

            LoadSpaceEmergencyStopCfg();
        }

        private void MechanicalAnalysisHandleFunction()
        {
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads every parameter once before polling, so the fields show drive values when the
            // first state arrives.
            await RefreshParam();
            // Starts at 255 so the first status read always counts as a change and StatusChange
            // runs at least once.
            ushort lastState = 255;
            MechAnalysisParam status = AnalysisStatus;
            do
            {
                try
                {
                    // If the read does not return exactly one item, the previous status object is
                    // kept and its last EquipmentValue is compared again.
                    var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { status }, "", CommunicationProtocol.CommandPriorityLevel.High);
                    if (v?.Count == 1)
                        status = v[0];

                    var state = Convert.ToUInt16(status.EquipmentValue);
                    // StatusChange runs only when the state differs from the last one, except in
                    // state 6. State 6 runs on every poll so the sample count prompt keeps up with
                    // the drive.
                    if (lastState != state || state == 6)
                    {
                        lastState = state;
                        await StatusChange(state);
                        System.Diagnostics.Debug.WriteLine($"Status:{state}");
                    }

                    await Task.Delay(1000);
                }
                catch (Exception ex)
                {
                    // On any error the start switch is written 0 and the exception is shown on the
                    // UI thread. The continue skips the one-second delay, so the next read follows
                    // at once.
                    StartSwitch.LocalValue = (ushort)0;
                    await _cdx.WriteAnalyzeParam(StartSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
                    Application.Current.Dispatcher.Invoke(() => ShowExceptionPrompt(ex));
                    continue;
                }
            } while (_exit);
        }

        /// <summary>
        /// Shows the exception's stack trace in the modal prompt window. Code that runs off the UI
        /// thread reaches it through a dispatcher.
        /// </summary>
        private void ShowExceptionPrompt(Exception ex)
        {
            WinMechanicalAnalysisPrompt prompt = new WinMechanicalAnalysisPrompt();
            prompt.ShowDialog(PromptType.UNUSUAL, Helper.RunUnusual, ex?.StackTrace);
        }

        /// <summary>
        /// Maps the drive's analysis state to the prompt text and the enabled flags. In the XAML,
        /// ServoDriveActiveValid enables the enable button, AnalysisControlValid the direction
        /// button, MeasureScheduleValid the time bar, EmergencyStopValid the Stop button and
        /// FaultResetValid the Reset button. Unknown states change nothing, and the returned value
        /// is always false.
        /// </summary>
        private async Task<bool> StatusChange(ushort state)
        {
            var ret = false;
            switch (state)
            {
                case 0:     // EN_MA_IDLE_MODE
                    PromptMessage = Properties.Res.Helper.WizardStep00;
                    MeasureParamValid = true;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = false;
                    FaultResetValid = false;
                    break;
                case 1:     // EN_MA_IDLE_A
                    PromptMessage = Properties.Res.Helper.WizardStep00;
                    // FormIsValid is set true only here and false only in state 11. The root
                    // panel's IsEnabled is bound to it and starts false, so the whole form stays
                    // disabled until the drive reports state 1.
                    FormIsValid = true;
                    MeasureParamValid = true;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = false;
                    FaultResetValid = false;
                    // Returns the enable button to its off look when the drive comes back to state
                    // 1.
                    ServoDriveActiveColor = "LimeGreen";
                    ServoDriveActiveIcon = $"pack://application:,,,/Src/MechanicalAnalysis/Img/off.png";
                    break;
                case 2:     // EN_MA_EXECUTE_ZERO_A
                case 3:     // EN_MA_EXECUTE_ZERO_B
                case 4:     // EN_MA_EXECUTE_TORQUE_OFFSET_A
                case 5:     // EN_MA_EXECUTE_TORQUE_OFFSET_B
                    PromptMessage = Properties.Res.Helper.WizardStep11;
                    MeasureParamValid = false;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = false;
                    FaultResetValid = false;
                    break;
                case 6:     // EN_MA_PREPARE_A
                    // Re-reads the current sample count on each poll in this state. If the read
                    // does not give one item, the last value is shown.
                    var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { CurrentSampleCount.Param }, "", CommunicationProtocol.CommandPriorityLevel.High);
                    if (v?.Count == 1)
                        CurrentSampleCount.Param = v[0];

                    PromptMessage = string.Format(Properties.Res.Helper.WizardStep22, CurrentSampleCount.Param.EquipmentValue.ToString(), SampleCount.UserValue);
                    MeasureParamValid = false;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = true;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = true;
                    FaultResetValid = false;
                    // Reads the drive's actual polarity so the direction button shows the right
                    // icon and RotationDirection holds the value to send.
                    await DeterminePolarity();
                    break;
                case 7:     // EN_MA_PREPARE_B
                    PromptMessage = Properties.Res.Helper.WizardStep33;
                    MeasureParamValid = false;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = true;
                    EmergencyStopValid = true;
                    FaultResetValid = false;
                    break;
                case 8:     // EN_MA_WAITE_ACCELERATE
                    PromptMessage = Properties.Res.Helper.WizardStep44;
                    MeasureParamValid = false;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = true;
                    FaultResetValid = false;
                    break;
                case 9:     // EN_MA_ACCELERATE
                    PromptMessage = Properties.Res.Helper.WizardStep55;
                    MeasureParamValid = false;
                    ServoDriveActiveValid = true;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = true;
                    FaultResetValid = false;
                    break;
                case 10:    // EN_MA_LAST_DECELERATION_A
                    PromptMessage = Properties.Res.Helper.WizardStep66;
                    MeasureParamValid = false;
                    ServoDriveActiveValid = false;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = false;
                    FaultResetValid = false;
                    break;
                case 11:    // EN_MA_LAST_DECELERATION_B
                    PromptMessage = Properties.Res.Helper.WizardStep77;
                    FormIsValid = false;
                    MeasureParamValid = false;
                    ServoDriveActiveValid = false;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = false;
                    FaultResetValid = false;
                    // Not awaited, so the data read runs while the polling loop goes on.
                    // StatusChange runs only when the state changes, so state 11 starts the read
                    // once per entry.
                    ProcessMeasurementData();
                    break;
                case 12:    // EN_MA_EXCEPTION_A
                    // Not awaited. The fault text reaches PromptMessage when the error code read
                    // finishes, and FaultResetValid enables the Reset button.
                    ErrorCodeDeal();
                    MeasureParamValid = false;
                    ServoDriveActiveValid = false;
                    AnalysisControlValid = false;
                    MeasureScheduleValid = false;
                    EmergencyStopValid = false;
                    FaultResetValid = true;
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>设定电机转动方向</summary>
        private async Task<bool> DeterminePolarity()
        {
            // Reads parameter 15. A value of 1 selects forward and -1 selects reverse; any other
            // value leaves RotationDirection, the icon and the title as they were.
            // RotationDirection is only stored locally here, and BtnAnalysisControl_Click writes
            // it to the drive. Always returns false.
            var ret = false;
            var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { ActualOperatingPolarity }, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v?.Count == 1)
                ActualOperatingPolarity = v[0];

            var valueText = Convert.ToInt16(ActualOperatingPolarity.EquipmentValue);
            if (valueText == 1)
            {
                RotationDirection.LocalValue = (short)1;
                WhirlDirectionIcon = $"pack://application:,,,/Src/MechanicalAnalysis/Img/forward.png";
                WhirlDirectionTitle = Properties.Res.Helper.正向测量;
            }
            else if (valueText == -1)
            {
                RotationDirection.LocalValue = (short)-1;
                WhirlDirectionIcon = $"pack://application:,,,/Src/MechanicalAnalysis/Img/reverse.png";
                WhirlDirectionTitle = Properties.Res.Helper.反向测量;
            }

            return ret;
        }

        /// <summary>
        /// Reads the error code and looks up the fault with that number in the fault table. The
        /// fault's name and suggestion fill the prompt text.
        /// </summary>
        private async void ErrorCodeDeal()
        {
            var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { ErrorCode }, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v?.Count == 1)
                ErrorCode = v[0];

            MechAnalysisFault fault = _cdx.Data.MAFault.Find(x => x.Num == Convert.ToUInt16(ErrorCode.EquipmentValue));
            PromptMessage = string.Format(Helper.WizardStep8, fault?.FaultName, fault?.Suggest);
        }

        /// <summary>数据处理</summary>
        private async void ProcessMeasurementData()
        {
            // Shows the block bar at 0 of 64 before reading. The method then reads the sampling
            // frequency, collects every block into a temporary file, clears the ready sign on the
            // drive and asks the user on the UI thread. If the user confirms a full read, the file
            // is copied to a fixed name under the temp path, the temporary file is deleted, the
            // owner redraws from the copy and the dialog closes. The bar is hidden after the
            // prompt is answered.
            CurrentDataCount = 0;
            MaximumDataCount = 64;
            DataCountValid = true;

            var filePath = Environment.CurrentDirectory + "\\Data\\";
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // Path.GetTempFileName creates an empty file with a unique name. GetMeasurementData
            // then recreates it with File.Create.
            TempFileName = Path.GetTempFileName();

            var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { SamplingFrequency }, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v?.Count == 1)
                SamplingFrequency = v[0];
            
            // Reset before reading, so an exception inside GetMeasurementData leaves 0 and no
            // result prompt is shown.
            _completeMeasData = 0;
            // The time step is the reciprocal of the sampling frequency. Example: 2000 gives
            // 0.0005 per row. A frequency of 0 gives 1d / 0, which is infinity in double
            // arithmetic, not an exception.
            await GetMeasurementData(1d / (Convert.ToUInt16(SamplingFrequency.EquipmentValue)), TempFileName);
                      
            // The ready sign is written 0 after every read attempt, whether or not it succeeded.
            ReadySign.LocalValue = (ushort)0;
            await _cdx.WriteAnalyzeParam(ReadySign, "", CommunicationProtocol.CommandPriorityLevel.High);

            // Dispatcher.Invoke blocks until the prompt closes, so DataCountValid is cleared only
            // after the user answers.
            Application.Current.Dispatcher.Invoke(() =>
            {
                WinMechanicalAnalysisPrompt winPrompt = new WinMechanicalAnalysisPrompt();
                string title;
                PromptType type;
                string instructions;
                if (_completeMeasData == 2)
                {
                    title = Properties.Res.Helper.分析完毕;
                    type = PromptType.RESULT_CONFIRMATION;
                    instructions = Properties.Res.Helper.AnalysisIsCompleteInfos;
                }
                else if (_completeMeasData == 3)
                {
                    title = Properties.Res.Helper.分析未完成;
                    type = PromptType.RESULT_FAILURE;
                    instructions = "";
                }
                else return;

                if (winPrompt.ShowDialog(type, title, instructions) == true)
                {
                    // The result goes to the owner through UpdateDrawingData, which needs the
                    // owner to be a WinMechanicalAnalysis.
                    WinMechanicalAnalysis win = Owner as WinMechanicalAnalysis;
                    if(_completeMeasData == 2){               
                        // The copy uses overwrite true, so it replaces a file left under the same
                        // fixed name by an earlier run.
                        CurrentFileName = Path.GetTempPath() + "temM5A2D6.bat";
                        File.Copy(TempFileName, CurrentFileName, true);
                        File.Delete(TempFileName);
                        win.UpdateDrawingData(CurrentFileName);
                        Close();
                    }
                }
            });
            DataCountValid = false;
        }

        /// <summary>获取数据文件</summary>
        /// <param name="timeInterval">时间间隔 单位(ms)</param>
        private async Task<bool> GetMeasurementData(double timeInterval, string fileName)
        {
            // Writes header lines, then for each block i reads 256 excitation floats (channel 0)
            // and 256 response floats (channel 1) and writes them as rows of time, excitation and
            // response. The caller passes the reciprocal of the sampling frequency as
            // timeInterval. The method returns true and sets _completeMeasData to 2 only when
            // every block was read. Returning early disposes the writer, so a partial file remains
            // on disk.
            Random ran = new Random();
            using (FileStream fileStream = File.Create(fileName))
            {
                using (StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8))
                {
                    writer.WriteLine("{\\cff0066}");
                    writer.WriteLine("{\\cff6600备注: }");
                    // The first data header records device type, serial number and every
                    // measurement setting, so the file carries the conditions it was taken under.
                    var headText = $"{{\\cff6600DeviceType:{ _cdx.Data.Info.ID.DeviceType.Value},SerialNumber:{ _cdx.Data.Info.ID.SerialNumber.Value},TargetSystem:{CurrentTargetSystemText}," +
                         $"ScanRange:{ScanRange.Param.LocalValue}," +
                         $"ExcitationAmplitude:{ExcitationAmplitude.UserValue}{ExcitationAmplitudeUnit}," +
                         $"OperatingPolarity:{OperatingPolarityText}," +
                         $"SampleCount:{SampleCount.UserValue}{SampleCountUnit}," +
                         $"AllowableRotation:{AllowableRotation.UserValue}{AllowableRotationUnit}," +
                         $"SmoothingFactor:{SmoothingFactor}}}";
                    writer.WriteLine(headText);

                    // The second header line holds the file name and the local time in yyyy/MM/dd
                    // HH:mm:ss format.
                    headText = $"{{\\c999999文件:{Path.GetFileName(fileName)} 时间:{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")}}}";
                    writer.WriteLine(headText);
                    writer.WriteLine("Time(ms),IncentiveData,ResponseData");

                    // Row index that runs across all blocks, so time keeps rising from block to
                    // block instead of restarting at 0.
                    uint dataCount = 0;
                    // Counts blocks up to _DataBlockLength, which is 32 or 64. The counter i is
                    // also the block number passed to ReadAnalyzeData.
                    for (ushort i = 0; i != _DataBlockLength; i++)
                    {
                        var incentiveData = new float[256];
                        var responseData = new float[256];
                        // This loop ends after one pass: a good read breaks out, and a null result
                        // or an exception returns.
                        while (true)
                        {
                            // Checked before each block, so closing the window stops the read at
                            // the next block boundary.
                            if (!_exit)
                            {
                                return false;
                            }
                            try
                            {
                                // The buffers are passed in and the returned arrays replace them.
                                // A null return counts as failure: it marks result 3, stops the
                                // analysis and returns false.
                                var ret1 = await _cdx.ReadAnalyzeData(0, i, incentiveData, "", CommunicationProtocol.CommandPriorityLevel.High);
                                if (ret1 == null)
                                {
                                    _completeMeasData = 3;
                                    await StopAnalysis();
                                    return false;
                                }
                                incentiveData = ret1;
                                var ret2 = await _cdx.ReadAnalyzeData(1, i, responseData, "", CommunicationProtocol.CommandPriorityLevel.High);
                                if (ret2 == null)
                                {
                                    _completeMeasData = 3;
                                    await StopAnalysis();
                                    return false;
                                }
                                responseData = ret2;
                                break;
                            }
                            catch (Exception ex)
                            {
                                // On an exception the start switch is written 0 and the prompt is
                                // shown. _completeMeasData keeps the 0 set by the caller, so no
                                // result prompt follows.
                                StartSwitch.LocalValue = (ushort)0;
                                await _cdx.WriteAnalyzeParam(StartSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
                                Dispatcher.Invoke(() =>
                                {
                                    ShowExceptionPrompt(ex);
                                });
                                return false;
                            }
                        }
                        // Example with a 0.0005 step: in block 1, j = 0 has dataCount 256, so its
                        // time is 256 × 0.0005 = 0.128.
                        for (var j = 0; j < 256; j++)
                        {
                            writer.WriteLine(string.Format("{0},{1},{2}", dataCount * timeInterval, incentiveData[j], responseData[j]));
                            dataCount++;
                        }
                        // Moves the block bar one step per finished block.
                        CurrentDataCount += 1;
                    }
                    // Set inside the using blocks, before the writer is flushed and closed.
                    _completeMeasData = 2;
                }
            }

            return true;
        }

        private async void Window_Initialized(object sender, EventArgs e)
        {
            // Turns the feature switch on at the drive and binds each view model or raw parameter
            // to its fixed number. Statements after the first await run once that write completes.
            // Window_Loaded and the XAML bindings read these members. Because MotorType stays null
            // until it is set here, UpdateParamConfig does nothing before then.
            MechFeatureAnalysisSwitch = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 0) };
            MechFeatureAnalysisSwitch.Param.LocalValue = (ushort)1;
            await _cdx.WriteAnalyzeParam(MechFeatureAnalysisSwitch.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
            // Assigning TargetSystem runs its setter, which sets LocalValue from UserValue.
            TargetSystem = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 4) };
            _safeModeData = _cdx.Data.MAParam.Find(x => x.Num == 26);
            ScanRange = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 6) };
            ExcitationAmplitude = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 7) };
            ExcitationOffset = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 8) };
            OperatingPolarity = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 9) };
            SampleCount = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 10) };
            CurrentSampleCount = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 16) };
            AllowableRotation = new MechAnalysisParamViewModel() { Param = _cdx.Data.MAParam.Find(x => x.Num == 11) };
            MotorType = _cdx.Data.MAParam.Find(x => x.Num == 25);
            StartSwitch = _cdx.Data.MAParam.Find(x => x.Num == 1);
            RotationDirection = _cdx.Data.MAParam.Find(x => x.Num == 2);
            AnalysisStatus = _cdx.Data.MAParam.Find(x => x.Num == 14);
            ErrorCode = _cdx.Data.MAParam.Find(x => x.Num == 3);

            SamplingFrequency = _cdx.Data.MAParam.Find(x => x.Num == 12);
            ReadySign = _cdx.Data.MAParam.Find(x => x.Num == 17);
            ActualOperatingPolarity = _cdx.Data.MAParam.Find(x => x.Num == 15);
        }

        private async Task<bool> RefreshParam()
        {
            // Reads every analysis parameter from the drive and resets each view model's UserValue
            // and LocalValue to the drive values, so ParameterCheck finds nothing unsaved
            // afterwards. If the read returns null, the old list is kept.
            var v = await _cdx.ReadAnalyzeParam(_cdx.Data.MAParam, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v != null)
                _cdx.Data.MAParam = v;
            MechFeatureAnalysisSwitch.UserValue = MechFeatureAnalysisSwitch.Param.EquipmentValue;
            // The target system becomes zero-based. Example: drive value 3 gives combo index 2 and
            // LocalValue 2.
            var targetSystem = Convert.ToInt32(TargetSystem.Param.EquipmentValue);
            TargetSystem.UserValue = targetSystem - 1;
            TargetSystem.Param.LocalValue = (targetSystem - 1);
            // Changing SafeMode moves the bound check box. A change raises its Checked or
            // Unchecked handler, which writes to the drive or asks for confirmation.
            SafeMode = (((ushort)_safeModeData.EquipmentValue == 1) ? true : false);
            _safeModeData.LocalValue = _safeModeData.EquipmentValue;

            // Maps the drive's scan range to a combo index. Any value other than the four listed
            // gives index 1 and LocalValue 2000. Example: 1000 gives index 2.
            switch (Convert.ToUInt16(ScanRange.Param.EquipmentValue))
            {
                case 4000:
                    ScanRange.UserValue = 0;
                    ScanRange.Param.LocalValue = 4000;
                    break;
                case 2000:
                    ScanRange.UserValue = 1;
                    ScanRange.Param.LocalValue = 2000;
                    break;
                case 1000:
                    ScanRange.UserValue = 2;
                    ScanRange.Param.LocalValue = 1000;
                    break;
                case 500:
                    ScanRange.UserValue = 3;
                    ScanRange.Param.LocalValue = 500;
                    break;
                default:
                    ScanRange.UserValue = 1;
                    ScanRange.Param.LocalValue = 2000;
                    break;
            }
            // Text fields get their user values as strings, which BtnSettingParam_Click later
            // casts back to string before parsing.
            ExcitationAmplitude.UserValue = ExcitationAmplitude.Param.EquipmentValue.ToString();
            ExcitationAmplitude.Param.LocalValue = ExcitationAmplitude.Param.EquipmentValue;
            ExcitationOffset.UserValue = ExcitationOffset.Param.EquipmentValue.ToString();
            ExcitationOffset.Param.LocalValue = ExcitationOffset.Param.EquipmentValue;
            OperatingPolarity.UserValue = (Convert.ToInt32(OperatingPolarity.Param.EquipmentValue));
            OperatingPolarity.Param.LocalValue = OperatingPolarity.Param.EquipmentValue;
            SampleCount.UserValue = SampleCount.Param.EquipmentValue.ToString();
            SampleCount.Param.LocalValue = SampleCount.Param.EquipmentValue;
            // Sample count unit and range text are set here. Amplitude, offset and rotation get
            // theirs in UpdateParamConfig.
            SampleCountUnit = SampleCount.Param.Unit;
            SampleCountRange = $"[{SampleCount.Param.LowerLimit} ~ {SampleCount.Param.UpperLimit}]";
            AllowableRotation.UserValue = AllowableRotation.Param.EquipmentValue.ToString();
            AllowableRotation.Param.LocalValue = AllowableRotation.Param.EquipmentValue;

            return true;
        }

        private async void Window_Closed(object sender, EventArgs e)
        {
            // Stops the loops, then waits 100 ms so the polling loop can see _exit is false. The
            // start switch is switched off first and the feature switch after it.
            _cancellationToken.Cancel();

            _exit = false;
            await Task.Delay(100);
            StartSwitch.LocalValue = (ushort)0;
            await _cdx.WriteAnalyzeParam(StartSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);

            MechFeatureAnalysisSwitch.Param.LocalValue = (ushort)0;
            await _cdx.WriteAnalyzeParam(MechFeatureAnalysisSwitch.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
        }

        private async void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Any key released while the analysis is active stops it, as long as the Space option
            // is checked. The key itself is not tested.
            if (Activated && btnSpaceEmergencyStop.IsChecked == true)
            {
                try
                {
                    await StopAnalysis();
                }
                catch (Exception ex)
                {
                    ShowExceptionPrompt(ex);
                }
            }
        }

        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Rejects typed input that holds any non-digit character, so these fields take only
            // unsigned whole numbers by typing. Example: "-" or "." is refused.
            e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
        }

        /// <summary>
        /// True between a confirmed StartAnalysis and a confirmed StopAnalysis. It decides which
        /// way the enable button toggles and gates the stop in Window_KeyUp.
        /// </summary>
        public bool Activated { get; private set; }

        #region 分析安装参数
        /// <summary>
        /// Raw parameters used without a view model. Window_Initialized assigns them by number: 25,
        /// 1, 2, 14, 17, 12, 3 and 15, in the order listed here.
        /// </summary>
        private MechAnalysisParam MotorType { get; set; }
        private MechAnalysisParam StartSwitch { get; set; }
        private MechAnalysisParam RotationDirection { get; set; }
        private MechAnalysisParam AnalysisStatus { get; set; }
        private MechAnalysisParam ReadySign { get; set; }
        private MechAnalysisParam SamplingFrequency { get; set; }
        private MechAnalysisParam ErrorCode { get; set; }
        private MechAnalysisParam ActualOperatingPolarity { get; set; }
        #endregion 分析过程参数

        #region 自动测量控制任务板
        /// <summary>
        /// Enables the servo enable button. It starts true and is turned off only in states 10, 11
        /// and 12.
        /// </summary>
        private bool _servoDriveActiveValid = true;
        public bool ServoDriveActiveValid
        {
            get { return _servoDriveActiveValid; }
            set
            {
                if (_servoDriveActiveValid != value)
                {
                    _servoDriveActiveValid = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _servoDriveActiveTitle = Properties.Res.Helper.使能开关;
        public string ServoDriveActiveTitle
        {
            get { return _servoDriveActiveTitle; }
            set
            {
                if (_servoDriveActiveTitle != value)
                {
                    _servoDriveActiveTitle = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The enable button shows off.png or on.png. BtnServoDriveActive_Click and state 1 switch
        /// between them, together with the text colour.
        /// </summary>
        private string _servoDriveActiveIcon = "pack://application:,,,/Src/MechanicalAnalysis/Img/off.png";
        public string ServoDriveActiveIcon
        {
            get { return _servoDriveActiveIcon; }
            set
            {
                if (_servoDriveActiveIcon != value)
                {
                    _servoDriveActiveIcon = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _servoDriveActiveColor = "LimeGreen";
        public string ServoDriveActiveColor
        {
            get { return _servoDriveActiveColor; }
            set
            {
                if (_servoDriveActiveColor != value)
                {
                    _servoDriveActiveColor = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Icon of the direction button, which DeterminePolarity switches between forward.png and
        /// reverse.png.
        /// </summary>
        private string _whirlDirectionIcon = "pack://application:,,,/Src/MechanicalAnalysis/Img/forward.png";
        public string WhirlDirectionIcon
        {
            get { return _whirlDirectionIcon; }
            set
            {
                if (_whirlDirectionIcon != value)
                {
                    _whirlDirectionIcon = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _whirlDirectionTitle = Properties.Res.Helper.正向测量;
        public string WhirlDirectionTitle
        {
            get { return _whirlDirectionTitle; }
            set
            {
                if (_whirlDirectionTitle != value)
                {
                    _whirlDirectionTitle = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Foreground of the direction button text. The setter raises PropertyChanged even when the
        /// value is unchanged.
        /// </summary>
        private string _whirlDirectionColor;
        public string WhirlDirectionColor
        {
            get { return _whirlDirectionColor; }
            set
            {
                _whirlDirectionColor = value;
                OnPropertyChanged();
            }
        }

        private int _currentTime;
        /// <summary>
        /// Value of the time bar, counted up in 100 ms steps by BtnAnalysisControl_Click.
        /// </summary>
        public int CurrentTime
        {
            get { return _currentTime; }
            set
            {
                if (_currentTime != value)
                {
                    _currentTime = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _maximumTime;
        /// <summary>
        /// Maximum of the time bar, chosen from the scan range index: 20, 40, 80 or 160 steps.
        /// </summary>
        public int MaximumTime
        {
            get { return _maximumTime; }
            set
            {
                if (_maximumTime != value)
                {
                    _maximumTime = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _promptMessage;
        /// <summary>
        /// Shown at the top of the window. StatusChange and ErrorCodeDeal set it.
        /// </summary>
        public string PromptMessage
        {
            get { return _promptMessage; }
            set
            {
                if (_promptMessage != value)
                {
                    _promptMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _analysisControlValid;
        public bool AnalysisControlValid
        {
            get { return _analysisControlValid; }
            set
            {
                if (_analysisControlValid != value)
                {
                    _analysisControlValid = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _measureScheduleValid;
        public bool MeasureScheduleValid
        {
            get { return _measureScheduleValid; }
            set
            {
                if (_measureScheduleValid != value)
                {
                    _measureScheduleValid = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _emergencyStopValid;
        public bool EmergencyStopValid
        {
            get { return _emergencyStopValid; }
            set
            {
                if (_emergencyStopValid != value)
                {
                    _emergencyStopValid = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Bound to the root panel, so false disables every control in the window.
        /// </summary>
        private bool _formIsValid;
        public bool FormIsValid
        {
            get { return _formIsValid; }
            set
            {
                if (_formIsValid != value)
                {
                    _formIsValid = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _faultResetValid;
        public bool FaultResetValid
        {
            get { return _faultResetValid; }
            set
            {
                if (_faultResetValid != value)
                {
                    _faultResetValid = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion 自动测量控制任务板

        #region 数据采集进度
        private int _currentDataCount;
        /// <summary>
        /// Value of the block bar, raised by one per block in GetMeasurementData.
        /// </summary>
        public int CurrentDataCount
        {
            get { return _currentDataCount; }
            set
            {
                if (_currentDataCount != value)
                {
                    _currentDataCount = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _maximumDataCount;
        /// <summary>
        /// Maximum of the block bar, set to 64 by ProcessMeasurementData before the read.
        /// </summary>
        public int MaximumDataCount
        {
            get { return _maximumDataCount; }
            set
            {
                if (_maximumDataCount != value)
                {
                    _maximumDataCount = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _dataCountValid = false;
        /// <summary>
        /// Enables the block bar only while a data read is in progress.
        /// </summary>
        public bool DataCountValid
        {
            get { return _dataCountValid; }
            set
            {
                if (_dataCountValid != value)
                {
                    _dataCountValid = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion 数据采集进度

        #region 测量结果文件
        /// <summary>
        /// Fixed copy under the temp path that is handed to the owner. TempFileName is the unique
        /// file written during the read and deleted after the copy.
        /// </summary>
        public string CurrentFileName { get; private set; }
        public string TempFileName { get; private set; }
        #endregion 测量结果文件

        #region 平滑处理因子
        /// <summary>
        /// Bound to a text box and written only into the file header as SmoothingFactor.
        /// </summary>
        public int SmoothingFactor { get; set; } = 0;
        #endregion 平滑处理因子

        #region Button_Click 
        private async void BtnServoDriveActive_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to switch while ParameterCheck finds unsaved edits. Otherwise the user is
            // asked to confirm, and the analysis starts or stops according to Activated.
            if (ParameterCheck())
            {
                WinMechanicalAnalysisPrompt winPrompt = new WinMechanicalAnalysisPrompt();
                winPrompt.ShowDialog(PromptType.CONFIRM, Properties.Res.Helper.有参数未保存, Properties.Res.Helper.SaveTheParamFirstt);
            }
            else
            {
                try
                {
                    WinMechanicalAnalysisPrompt winPrompt = new WinMechanicalAnalysisPrompt();
                    bool? ret;
                    if (Activated)
                    {
                        ret = winPrompt.ShowDialog(PromptType.WARN, Properties.Res.Helper.伺服禁止, Properties.Res.Helper.ServoOffPromptt);
                    }
                    else
                    {
                        ret = winPrompt.ShowDialog(PromptType.WARN, Properties.Res.Helper.伺服使能, Properties.Res.Helper.ServoOnPromptt);
                    }
                    if (ret == true)
                    {
                        if (Activated)
                        {
                            // The icon and colour change only after the start or stop returns
                            // without throwing. A failed switch shows the stack trace in a message
                            // box and leaves the button's look as it was.
                            ret = await StopAnalysis();
                            ServoDriveActiveColor = "LimeGreen";
                            ServoDriveActiveIcon = $"pack://application:,,,/Src/MechanicalAnalysis/Img/off.png";
                        }
                        else
                        {
                            ret = await StartAnalysis();
                            ServoDriveActiveColor = "Red";
                            ServoDriveActiveIcon = $"pack://application:,,,/Src/MechanicalAnalysis/Img/on.png";
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex?.StackTrace, Helper.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        private bool ParameterCheck()
        {
            // Returns true when any edited LocalValue differs from the drive value. The target
            // system compares the drive value minus one with LocalValue, which is the zero-based
            // form RefreshParam stores. Example: drive scan range 2000 with LocalValue 1000
            // returns true.
            if (Convert.ToUInt16(TargetSystem.Param.EquipmentValue) - 1 != Convert.ToUInt16(TargetSystem.Param.LocalValue))
            {
                return true;
            }
            else if (Convert.ToUInt16(ScanRange.Param.EquipmentValue) != Convert.ToUInt16(ScanRange.Param.LocalValue))
            {
                return true;
            }
            else if (Convert.ToUInt16(ExcitationAmplitude.Param.EquipmentValue) != Convert.ToUInt16(ExcitationAmplitude.Param.LocalValue))
            {
                return true;
            }
            else if (Convert.ToUInt16(OperatingPolarity.Param.EquipmentValue) != Convert.ToUInt16(OperatingPolarity.Param.LocalValue))
            {
                return true;
            }
            else if (Convert.ToUInt16(SampleCount.Param.EquipmentValue) != Convert.ToUInt16(SampleCount.Param.LocalValue))
            {
                return true;
            }
            else if (Convert.ToUInt16(AllowableRotation.Param.EquipmentValue) != Convert.ToUInt16(AllowableRotation.Param.LocalValue))
            {
                return true;
            }
            else return false;
        }

        private async Task<bool> StartAnalysis()
        {
            // Writes the feature switch and then the start switch. Each write is followed by a 100
            // ms wait and a read-back. A read-back value other than 1 throws, and Activated stays
            // unchanged. The result is that of the last write.
            bool ret = false;
            MechAnalysisParam analysisSwitch = MechFeatureAnalysisSwitch.Param;
            analysisSwitch.LocalValue = 1;
            ret = await _cdx.WriteAnalyzeParam(analysisSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
            await Task.Delay(100);
            var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { analysisSwitch }, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v?.Count == 1)
                analysisSwitch = v[0];

            if (!(Convert.ToUInt16(analysisSwitch.EquipmentValue) == 1))
            {
                throw new Exception(Helper.AnalysisSwitchFailed);
            }
            StartSwitch.LocalValue = 1;
            ret = await _cdx.WriteAnalyzeParam(StartSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
            await Task.Delay(100);
            v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { StartSwitch }, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v?.Count == 1)
                StartSwitch = v[0];

            if (!(Convert.ToUInt16(StartSwitch.EquipmentValue) == 1))
            {
                throw new Exception(Helper.StartSwitchFailed);
            }
            Activated = true;

            return ret;
        }

        private async Task<bool> StopAnalysis()
        {
            bool ret = false;
            // Same write, wait and read-back handshake with 0 on the start switch only; the
            // feature switch stays on until the window closes. A value other than 0 throws and
            // Activated stays true.
            StartSwitch.LocalValue = 0;
            ret = await _cdx.WriteAnalyzeParam(StartSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
            await Task.Delay(100);
            var v = await _cdx.ReadAnalyzeParam(new List<MechAnalysisParam> { StartSwitch }, "", CommunicationProtocol.CommandPriorityLevel.High);
            if (v?.Count == 1)
                StartSwitch = v[0];

            if (Convert.ToUInt16(StartSwitch.EquipmentValue) != 0)
            {
                throw new Exception(Helper.StopSwitchFailed);
            }
            Activated = false;

            return ret;
        }

        private async void BtnAnalysisControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the rotation direction chosen in DeterminePolarity to the drive before
                // starting the time bar.
                await _cdx.WriteAnalyzeParam(RotationDirection, "", CommunicationProtocol.CommandPriorityLevel.High);
                CurrentTime = 0;
                // The bar counts local time only and reads nothing from the drive. Example: scan
                // index 2 gives 80 steps of 100 ms, about 8 seconds.
                switch (ScanRange.UserValue)
                {
                    case 0:
                        MaximumTime = 20;
                        break;
                    case 1:
                        MaximumTime = 40;
                        break;
                    case 2:
                        MaximumTime = 80;
                        break;
                    case 3:
                        MaximumTime = 160;
                        break;
                    default:
                        MaximumTime = 20;
                        break;
                }

                // Ends when CurrentTime reaches MaximumTime exactly. Both start at 0 or above and
                // the step is 1, so the end is always reached.
                while (CurrentTime != MaximumTime)
                {
                    CurrentTime++;
                    await Task.Delay(100);
                }
            }
            catch (Exception ex)
            {
                ShowExceptionPrompt(ex);
            }
        }

        private async void BtnFaultReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the fault reset command. A false result only shows a message, and the
                // steps below still run: the error code is cleared to 0 and written, then the
                // analysis is stopped.
                bool ret = await _cdx.ServoCommand(SERVO_CODE.FAULT_RESET, SERVO_SUBCODE.CLEAR_FLAG, "", CommunicationProtocol.CommandPriorityLevel.High);
                if (!ret)
                {
                    MessageBox.Show(Properties.Resources.故障清除失败0, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
                }
                ErrorCode.LocalValue = 0;
                await _cdx.WriteAnalyzeParam(ErrorCode, "", CommunicationProtocol.CommandPriorityLevel.High);
                await StopAnalysis();
            }
            catch (Exception ex)
            {
                ShowExceptionPrompt(ex);
            }
        }

        private async void BtnEmergencyStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await StopAnalysis();
            }
            catch (Exception ex)
            {
                ShowExceptionPrompt(ex);
            }
        }

        private void BtnSpaceEmergencyStop_Selected(object sender, RoutedEventArgs e)
        {
            SaveSpaceEmergencyStopCfg();
        }

        private void SaveSpaceEmergencyStopCfg()
        {
            // Stores the check box as 1 or 0 under a per-user registry key. CreateSubKey opens the
            // key, or creates it if it is missing.
            var val = btnSpaceEmergencyStop.IsChecked == true ? 1 : 0;
            var key = Registry.CurrentUser.CreateSubKey("Software\\SOLNOZO\\DrivePro\\MechanicalAnalysis", true);
            key.SetValue("SpaceEmergencyStopCfg", val);
        }

        private void LoadSpaceEmergencyStopCfg()
        {
            var key = Registry.CurrentUser.CreateSubKey("Software\\SOLNOZO\\DrivePro\\MechanicalAnalysis", true);
            // A missing value reads as the default 0. Setting IsChecked to true raises Checked,
            // which saves the same value back.
            if (Convert.ToInt32(key.GetValue("SpaceEmergencyStopCfg", 0)) == 1)
            {
                btnSpaceEmergencyStop.IsChecked = true;
            }
            else
            {
                btnSpaceEmergencyStop.IsChecked = false;
            }
        }

        private async void ChkSafeMode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Enabling safe mode is written at once, with no confirmation.
                _safeModeData.LocalValue = 1;
                await _cdx.WriteAnalyzeParam(_safeModeData, "", CommunicationProtocol.CommandPriorityLevel.High);
            }
            catch (Exception ex)
            {
                ShowExceptionPrompt(ex);
            }
        }

        private async void ChkSafeMode_Unchecked(object sender, RoutedEventArgs e)
        {
            WinMechanicalAnalysisPrompt winPrompt = new WinMechanicalAnalysisPrompt();
            // Disabling safe mode asks first. Declining re-checks the box, which raises Checked
            // and writes 1 again.
            if (winPrompt.ShowDialog(PromptType.WARN, Properties.Res.Helper.禁用安全模式, Properties.Res.Helper.DisableSafeModeInstructionss) == true)
            {
                try
                {
                    _safeModeData.LocalValue = 0;
                    await _cdx.WriteAnalyzeParam(_safeModeData, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                catch (Exception ex)
                {
                    ShowExceptionPrompt(ex);
                }
            }
            else
            {
                (sender as CheckBox).IsChecked = true;
                e.Handled = true;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexes 4 and 5 (drive values 5 and 6) disable the offset inputs and set the offset
            // to 0. BtnSettingParam_Click writes that 0 if ValueChange reports a change. Other
            // indexes re-enable the inputs but keep the current value.
            if (cbTargetSystem.SelectedIndex == 4 || cbTargetSystem.SelectedIndex == 5)
            {
                spUrgeMisregistrRight.IsEnabled = false;
                spUrgeMisregistrLeft.IsEnabled = false;
                ExcitationOffset.UserValue = 0;
            }
            else
            {
                spUrgeMisregistrRight.IsEnabled = true;
                spUrgeMisregistrLeft.IsEnabled = true;
            }
        }

        private async void BtnSettingParam_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // First stage checks the three numeric fields. Any failure shows its message and
                // returns before anything is written.
                if (ExcitationAmplitude.UserValue.ToString().Trim().Length == 0)
                {
                    throw new Exception(string.Format(Helper.ParamEmpty, Helper.ExcitationAmplitude));
                }
                // A failed TryParse leaves 0, which is then compared with the limits. The limits
                // are parsed as ushort, so a limit string that is not a whole non-negative number
                // makes ushort.Parse throw; that exception is caught and shown. Example: amplitude
                // "150" with limits "0" and "100" fails the upper check.
                long.TryParse((string)ExcitationAmplitude.UserValue, out long amplitude);
                if (amplitude < ushort.Parse(ExcitationAmplitude.Param.LowerLimit) || amplitude > ushort.Parse(ExcitationAmplitude.Param.UpperLimit))
                {
                    throw new Exception(string.Format(Helper.ValueVerification, Helper.ExcitationAmplitude));
                }
                if (SampleCount.UserValue.ToString().Trim().Length == 0)
                {
                    throw new Exception(string.Format(Helper.ParamEmpty, Helper.SampleCount));
                }
                long.TryParse((string)SampleCount.UserValue, out long sampleCount);
                if (sampleCount < ushort.Parse(SampleCount.Param.LowerLimit) || sampleCount > ushort.Parse(SampleCount.Param.UpperLimit))
                {
                    throw new Exception(string.Format(Helper.ValueVerification, Helper.SampleCount));
                }
                if (AllowableRotation.UserValue.ToString().Trim().Length == 0)
                {
                    throw new Exception(string.Format(Helper.ParamEmpty, Helper.AllowableRotation));
                }
                long.TryParse((string)AllowableRotation.UserValue, out long rotation);
                if (rotation < ushort.Parse(AllowableRotation.Param.LowerLimit) || rotation > ushort.Parse(AllowableRotation.Param.UpperLimit))
                {
                    throw new Exception(string.Format(Helper.ValueVerification, Helper.AllowableRotation));
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee?.Message, Helper.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            try
            {
                // Stored one-based, so combo index 2 becomes 3. It is written only when it differs
                // from the drive value.
                ushort targetSystem = Convert.ToUInt16(TargetSystem.UserValue);
                TargetSystem.Param.LocalValue = targetSystem+1;                
                if (Convert.ToUInt16(TargetSystem.Param.EquipmentValue) != Convert.ToUInt16(TargetSystem.Param.LocalValue))
                {
                    await _cdx.WriteAnalyzeParam(TargetSystem.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }

                // Inverse of the mapping in RefreshParam: index 0 gives 4000 and index 3 gives
                // 500.
                switch (ScanRange.UserValue)
                {
                    case 0:
                        ScanRange.Param.LocalValue = 4000;
                        break;
                    case 1:
                        ScanRange.Param.LocalValue = 2000;
                        break;
                    case 2:
                        ScanRange.Param.LocalValue = 1000;
                        break;
                    case 3:
                        ScanRange.Param.LocalValue = 500;
                        break;
                    default:
                        ScanRange.Param.LocalValue = 2000;
                        break;
                }

                if (Convert.ToUInt16(ScanRange.Param.LocalValue) != Convert.ToUInt16(ScanRange.Param.EquipmentValue))
                {
                    await _cdx.WriteAnalyzeParam(ScanRange.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }

                // Each remaining value is copied to LocalValue and written only when ValueChange
                // reports a change.
                if (ExcitationAmplitude.ValueChange())
                {
                    ExcitationAmplitude.Param.LocalValue = ExcitationAmplitude.UserValue;
                    await _cdx.WriteAnalyzeParam(ExcitationAmplitude.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                if (ExcitationOffset.ValueChange())
                {
                    ExcitationOffset.Param.LocalValue = ExcitationOffset.UserValue;
                    await _cdx.WriteAnalyzeParam(ExcitationOffset.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                if (OperatingPolarity.ValueChange())
                {
                    OperatingPolarity.Param.LocalValue = OperatingPolarity.UserValue;
                    await _cdx.WriteAnalyzeParam(OperatingPolarity.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                if (SampleCount.ValueChange())
                {
                    SampleCount.Param.LocalValue = SampleCount.UserValue;
                    await _cdx.WriteAnalyzeParam(SampleCount.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                if (AllowableRotation.ValueChange())
                {
                    AllowableRotation.Param.LocalValue = AllowableRotation.UserValue;
                    await _cdx.WriteAnalyzeParam(AllowableRotation.Param, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                // Re-reads everything, so the screen shows the values the drive holds. An
                // exception partway through leaves the earlier writes in place on the drive.
                await RefreshParam();
                WinMechanicalAnalysisPrompt winPrompt = new WinMechanicalAnalysisPrompt();
                winPrompt.ShowDialog(PromptType.CONFIRM, Properties.Res.Helper.测量参数设置成功, "");
            }
            catch (Exception ee)
            {
                ShowExceptionPrompt(ee);
            }
        }

        #endregion

    }
}
