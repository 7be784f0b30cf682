/*
 * Holds the settings for one data trace capture: channel count, sample interval, per-channel data
 * length, record mode, trigger choices, auto upload and auto save options, and a collection of
 * per-channel parameters. Every settable property stores into its backing field and then calls
 * OnPropertyChanged from ViewModelBase, so bound views refresh. Validation works through
 * IDataErrorInfo: the indexer passes each column name to OnValidate, which range-checks a few
 * properties and writes the outcome to Error. The nested ChannelParameter describes one monitored
 * channel, and its nested BitChannelParam describes one bit of that channel's value.
 */
using DorveDor;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;

namespace DriveMaster
{
    [Serializable]
    public class DataTraceConfig : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Assigning a new collection raises a change for the property itself. Adding or removing
        /// items is signalled by the ObservableCollection instead.
        /// </summary>
        private ObservableCollection<string> _TrigerChannel = new ObservableCollection<string>();
        public ObservableCollection<string> TrigerChannel
        {
            get { return _TrigerChannel; }
            set
            {
                _TrigerChannel = value;
                OnPropertyChanged(nameof(TrigerChannel));
            }
        }

        private bool _IsSelected = false;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        private string _Name = "";
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _VerInfo = "";
        public string VerInfo
        {
            get { return _VerInfo; }
            set
            {
                _VerInfo = value;
                OnPropertyChanged(nameof(VerInfo));
            }
        }

        /// <summary>监测通道数量</summary>
        public int SelectedIndexChannle
        {
            // Zero-based mirror of ChannelQty for an index-style binding. With the default
            // ChannelQty of 8 the getter returns 7.
            get { return ChannelQty - 1; }
            set
            {

                // Writing goes through the ChannelQty setter, so both notifications are raised.
                // For example, setting 3 stores ChannelQty = 4. There is no range check here, so
                // -1 yields a count of 0.
                ChannelQty = value + 1;
                OnPropertyChanged(nameof(SelectedIndexChannle));
            }
        }

        /// <summary>
        /// Defaults to 8, the same number of channels the constructor creates when asked to
        /// initialise them.
        /// </summary>
        private int _ChannelQty = 8;
        public int ChannelQty
        {
            get { return _ChannelQty; }
            set
            {
                _ChannelQty = value;
                OnPropertyChanged(nameof(ChannelQty));
            }
        }

        /// <summary>监测缩小值--采样时间间隔</summary>
        private int _SampleTime = 1;
        /// <summary>
        /// OnValidate accepts 1 through 65535, the largest 16-bit unsigned value. The default of 1
        /// is within that range.
        /// </summary>
        public int SampleTime
        {
            get { return _SampleTime; }
            set
            {
                _SampleTime = value;
                OnPropertyChanged(nameof(SampleTime));
            }
        }

        /// <summary>
        /// Kept as text with a starting value of "0". Nothing in this class derives it from
        /// SampleTime, so it changes only when assigned.
        /// </summary>
        private string _SampleTimeCalc = "0";
        public string SampleTimeCalc
        {
            get { return _SampleTimeCalc; }
            set
            {
                _SampleTimeCalc = value;
                OnPropertyChanged(nameof(SampleTimeCalc));
            }
        }

        /// <summary>通道数据长度</summary>
        private int _ChannelDataLen = 1024;
        /// <summary>
        /// OnValidate accepts 1 through 8192. The default of 1024 passes.
        /// </summary>
        public int ChannelDataLen
        {
            get { return _ChannelDataLen; }
            set
            {
                _ChannelDataLen = value;
                OnPropertyChanged(nameof(ChannelDataLen));
            }
        }

        /// <summary>
        /// 记录模式
        /// </summary>
        private Enums.OUT_MODE _OutMode = Enums.OUT_MODE.无效;
        /// <summary>
        /// Starts at the enum member 无效 until a mode is assigned.
        /// </summary>
        public Enums.OUT_MODE OutMode
        {
            get { return _OutMode; }
            set
            {
                _OutMode = value;
                OnPropertyChanged(nameof(OutMode));
            }
        }

        /// <summary>
        /// 位触发开故
        /// </summary> 
        private Enums.TRIG_BITMODE _TrigBitMode = Enums.TRIG_BITMODE.DISABLE;
        /// <summary>
        /// Starts at DISABLE and is stored independently of the IsBitTrig flag below.
        /// </summary>
        public Enums.TRIG_BITMODE TrigBitMode
        {
            get { return _TrigBitMode; }
            set
            {
                _TrigBitMode = value;
                OnPropertyChanged(nameof(TrigBitMode));
            }
        }

        /// <summary>
        /// Nothing in this class keeps this flag and TrigBitMode in step with each other.
        /// </summary>
        private bool _IsBitTrig = false;
        /// <summary>是否选择位触发</summary>
        public bool IsBitTrig
        {
            get { return _IsBitTrig; }
            set
            {
                _IsBitTrig = value;
                OnPropertyChanged(nameof(IsBitTrig));
            }
        }

        /// <summary>
        /// Defaults to 1, which matches the No of the first channel the constructor creates, since
        /// channel numbers start at 1.
        /// </summary>
        private int _TrigChannel = 1;
        /// <summary>触发通道</summary>
        public int TrigChannel
        {
            get { return _TrigChannel; }
            set
            {
                _TrigChannel = value;
                OnPropertyChanged(nameof(TrigChannel));
            }
        }

        /// <summary>
        /// OnValidate limits it to 0 through 31, which covers 32 bit positions. The default of 1
        /// passes.
        /// </summary>
        private int _TrigBit = 1;
        /// <summary>触发位选择</summary>
        public int TrigBit
        {
            get { return _TrigBit; }
            set
            {
                _TrigBit = value;
                OnPropertyChanged(nameof(TrigBit));
            }
        }

        /// <summary>
        /// Defaults to the enum member 自动模式.
        /// </summary>
        private Enums.TRIG_MODE _TrigMode = Enums.TRIG_MODE.自动模式;
        /// <summary>
        /// 触发模式：为 0 时，自动模式，即不管有没有触发信号，都会开始采集
        /// 为 1 时，常规模式，仅限于数据包限制次数在 100 HZ 及其以下时使用，100 HZ 以上采
        /// 集绝大部分时候，数据是不会稳定在某一范围内的，所以 TrigLevel 和 TrigWidth 将发
        /// 挥作用, TrigPos 只有在常规模式下才生效
        /// </summary>
        public Enums.TRIG_MODE TrigMode
        {
            get { return _TrigMode; }
            set
            {
                _TrigMode = value;
                OnPropertyChanged(nameof(TrigMode));
            }
        }

        /// <summary>
        /// Stored separately from TrigLevel, and nothing in this class copies one into the other.
        /// Its OnValidate case produces no message.
        /// </summary>
        private double _TrigLevelSet = 0;
        /// <summary>
        /// 触发电平设置
        /// </summary>
        public double TrigLevelSet
        {
            get { return _TrigLevelSet; }
            set
            {
                _TrigLevelSet = value;
                OnPropertyChanged(nameof(TrigLevelSet));
            }
        }

        /// <summary>
        /// A plain double with no validation case of its own.
        /// </summary>
        private double _TrigLevel = 0;
        /// <summary>
        /// Trigger Level Set
        /// </summary>
        public double TrigLevel
        {
            get { return _TrigLevel; }
            set
            {
                _TrigLevel = value;
                OnPropertyChanged(nameof(TrigLevel));
            }
        }

        /// <summary>
        /// A percentage with a default of 50. OnValidate has no case for it, so values outside 0 to
        /// 100 are stored without a message.
        /// </summary>
        private int _TrigPos = 50;
        /// <summary>
        /// 触发后数据存储位置。整个监测的数据包大小是固定的，即 MonPackSize 是不变的，当
        /// 触发后，定位到当前数据存储的位置，向前偏移 MonPackSize * TrigPos / 100 就认为
        /// 是触发数据产生的地方，例如：17 通道 10 个数据，MonPackSize=170， TrigPos=30%，当触
        /// 发位触发时，计算当前数据包产生的位置，根据公式算出当前数据包产生的时间位置，
        /// 向前一个 170/100*30=51 个数据就是认为是触发点，也就是说后面接收到的数据包将
        /// 有 119 个数据
        /// </summary>
        public int TrigPos
        {
            get { return _TrigPos; }
            set
            {
                _TrigPos = value;
                OnPropertyChanged(nameof(TrigPos));
            }
        }

        /// <summary>
        /// A raw 16-bit value at configuration level, separate from the per-channel Cpu enum in
        /// ChannelParameter.
        /// </summary>
        private System.UInt16 _cpu = 0;
        public UInt16 cpu
        {
            get { return _cpu; }
            set
            {
                _cpu = value;
                OnPropertyChanged(nameof(cpu));
            }
        }

        /// <summary>
        /// 监测通道参数数组
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ChannelParameter> _Channels = new ObservableCollection<ChannelParameter>();
        /// <summary>
        /// Empty unless the constructor runs with IsInitChannel true. The setter replaces the whole
        /// collection and raises a single change notification.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ChannelParameter> Channels
        {
            get { return _Channels; }
            set
            {
                _Channels = value;
                OnPropertyChanged(nameof(Channels));
            }
        }

        /// <summary>
        /// 通道数据组
        /// </summary>
        [IgnoreDataMember]
        public Dictionary<byte, string> GroupSet { get; set; } = new Dictionary<byte, string>();

        /// <summary>
        /// With IsInitChannel true, adds eight ChannelParameter entries numbered 1 to 8. The count
        /// is fixed at 8 and does not read ChannelQty. The default of false leaves Channels empty.
        /// </summary>
        public DataTraceConfig(bool IsInitChannel = false)
        {
            if (IsInitChannel)
            {
                for (int i = 0; i < 8; i++)
                {
                    // No is one-based, so the loop index 0 becomes channel 1 and index 7 becomes
                    // channel 8.
                    this._Channels.Add(new ChannelParameter { No = i + 1 });
                }
            }
        }

        /// <summary>
        /// Starts with placeholder text rather than null, so bindings show a value before one is
        /// assigned.
        /// </summary>
        private string _desc = "no Description";
        public string Description
        {
            get { return _desc; }
            set
            {
                _desc = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Like Description, starts with placeholder text rather than null.
        /// </summary>
        private string _remark = "no comment";
        /// <summary>备注</summary>
        public string Remark
        {
            get { return _remark; }
            set
            {
                _remark = value;
                OnPropertyChanged(nameof(Remark));
            }
        }

        /// <summary>
        /// A double defaulting to 0. No code in this class computes it from SampleTime or
        /// ChannelDataLen.
        /// </summary>
        private double _allTime = 0;
        /// <summary>记录时间--總长度</summary>
        public double AllTime
        {
            get { return _allTime; }
            set
            {
                _allTime = value;
                OnPropertyChanged(nameof(AllTime));
            }
        }

        /// <summary>
        /// Together with InterTime, controls periodic upload. This class only stores the flag.
        /// </summary>
        private bool _isReadAuto = false;
        /// <summary>自动上傳--是否周期上傳筆記數據</summary>
        public bool IsReadAuto
        {
            get { return _isReadAuto; }
            set
            {
                _isReadAuto = value;
                OnPropertyChanged(nameof(IsReadAuto));
            }
        }

        /// <summary>
        /// Period in seconds, defaulting to 1. OnValidate has no case for it, so 0 or negative
        /// values are stored without a message.
        /// </summary>
        private int _interTime = 1;
        /// <summary>自动上傳--周期上傳筆記數據時間:单位-秒</summary>
        public int InterTime
        {
            get { return _interTime; }
            set
            {
                _interTime = value;
                OnPropertyChanged(nameof(InterTime));
            }
        }

        /// <summary>
        /// Only stored here. Any saving happens elsewhere.
        /// </summary>
        private bool _isSaveAuto = false;
        /// <summary>自动保存--是否自动保存數據上傳成功數據至本地數據庫</summary>
        public bool IsSaveAuto
        {
            get { return _isSaveAuto; }
            set
            {
                _isSaveAuto = value;
                OnPropertyChanged(nameof(IsSaveAuto));
            }
        }

        private bool _isSaveSysTime = false;
        /// <summary>是否需要记录系统时间</summary>
        public bool IsSaveSysTime
        {
            get { return _isSaveSysTime; }
            set
            {
                _isSaveSysTime = value;
                OnPropertyChanged(nameof(IsSaveSysTime));
            }
        }

        /// <summary>
        /// Overwritten by every indexer call, so it holds the message for the most recently
        /// validated column. It is null if that column passed or has no rule.
        /// </summary>
        private string _Error = null;
        public string Error
        {
            get => _Error;
            set
            {
                _Error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        /// <summary>
        /// IDataErrorInfo entry point. Data binding asks with a property name, and a null result
        /// means the value is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return OnValidate(columnName);
            }
        }
        /// <summary>
        /// Only ChannelDataLen, SampleTime and TrigBit can produce a message, and any other name
        /// returns null. For example, ChannelDataLen = 9000 gives "Value out of range!", while 8192
        /// passes.
        /// </summary>
        private string OnValidate(string metaName)
        {
            string res = null;
            switch (metaName)
            {
                case "ChannelDataLen":
                    // Both ends are inclusive: 1 and 8192 are accepted, while 0 and 8193 are
                    // rejected.
                    if (this.ChannelDataLen < 1 || this.ChannelDataLen > 8192)
                    {
                        res = "Value out of range!";
                    }
                    break;
                case "SampleTime":
                    if (this.SampleTime < 1 || this.SampleTime > 65535 )
                    {
                        res = "Value out of range!";
                    }
                    break;
                case "TrigBit":
                    // TrigBit = 32 is rejected and 31 is accepted. Zero is allowed here even
                    // though the default is 1.
                    if (this.TrigBit < 0 || this.TrigBit > 31)
                    {
                        res = "Value out of range!";
                    }
                    break;
                case "TrigLevelSet":
                    if (this.TrigLevelSet < 0 || this.TrigLevelSet > 65535)
                    {
                    }
                    break;
            }
            // Assigned even when res is null, which clears a message left by an earlier column and
            // raises the Error change notification.
            this.Error = res;
            return res;
        }

        /// <summary>
        /// Settings for one monitored channel. Every setter raises a change notification.
        /// ChSelectMode, PdoMode, PdoNumber, PdoName and PdoDataType raise it only when the value
        /// actually differs from the stored one.
        /// </summary>
        [Serializable]
        public class ChannelParameter : ViewModelBase
        {
            /// <summary>
            /// Defaults to Visible and carries IgnoreDataMember, marking it as display state rather
            /// than a data member.
            /// </summary>
            private System.Windows.Visibility _IsVisible = Visibility.Visible;
            [IgnoreDataMember]
            public Visibility IsVisible
            {
                get { return _IsVisible; }
                set
                {
                    _IsVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }

            private ObservableCollection<string> _MonTitleCollection = new ObservableCollection<string>();
            public ObservableCollection<string> MonTitleCollection
            {
                get { return _MonTitleCollection; }
                set
                {
                    _MonTitleCollection = value;
                    OnPropertyChanged(nameof(MonTitleCollection));
                }
            }

            private int _SelectedIndexMonitorTitle = 0;
            public int SelectedIndexMonitorTitle
            {
                get { return _SelectedIndexMonitorTitle; }
                set
                {
                    _SelectedIndexMonitorTitle = value;
                    OnPropertyChanged(nameof(SelectedIndexMonitorTitle));
                }
            }

            /// <summary>
            /// Set to 1 through 8 by the outer constructor. Otherwise it stays 0 until assigned.
            /// </summary>
            private int _No = 0;
            public int No
            {
                get { return _No; }
                set
                {
                    _No = value;
                    OnPropertyChanged(nameof(No));
                }
            }

            private int _chSelectMode = 0;
            public int ChSelectMode
            {
                get { return _chSelectMode; }
                set
                {
                    // The equality check skips the notification when the same value is assigned
                    // again, so bindings are not refreshed needlessly.
                    if (_chSelectMode != value)
                    {
                        _chSelectMode = value;
                        OnPropertyChanged(nameof(ChSelectMode));
                    }
                }
            }

            
            private string _MonName = System.String.Empty;
            /// <summary>监测名称</summary>
            public string MonName
            {
                get { return _MonName; }
                set
                {
                    _MonName = value;
                    OnPropertyChanged(nameof(MonName));
                }
            }
            /// <summary>
            /// A free-form string with a default of "INT16", kept separate from the DebugDataType
            /// enum below.
            /// </summary>
            private string _MonType = "INT16";
            /// <summary>监测类型</summary>
            public string MonType
            {
                get { return _MonType; }
                set
                {
                    _MonType = value;
                    OnPropertyChanged(nameof(MonType));
                }
            }
            private int _MonNumber = 0;
            /// <summary>线序号</summary>
            public int MonNumber
            {
                get { return _MonNumber; }
                set
                {
                    _MonNumber = value;
                    OnPropertyChanged(nameof(MonNumber));
                }
            }
            private string _MonUnit = System.String.Empty;
            /// <summary>单位，对CoE有效</summary>
            public string MonUnit
            {
                get { return _MonUnit; }
                set
                {
                    _MonUnit = value;
                    OnPropertyChanged(nameof(MonUnit));
                }
            }


            /// <summary>
            /// A plain int, so values other than the documented 0 and 1 are stored without
            /// complaint.
            /// </summary>
            private int _pdoMode = 0;
            /// <summary>类型：0表示PDO，1表示Cdo对象字典</summary>
            public int PdoMode
            {
                get { return _pdoMode; }
                set
                {
                    if (_pdoMode != value)
                    {
                        _pdoMode = value;
                        OnPropertyChanged(nameof(PdoMode));
                    }
                }
            }
            private int _pdoNumber = 0;
            /// <summary>PDO序号</summary>
            public int PdoNumber
            {
                get { return _pdoNumber; }
                set
                {
                    if (_pdoNumber != value)
                    {
                        _pdoNumber = value;
                        OnPropertyChanged(nameof(PdoNumber));
                    }
                }
            }

            private string _pdoName = null;
            /// <summary>PDO名称</summary>
            public string PdoName
            {
                get { return _pdoName; }
                set
                {
                    // String inequality in C# compares content, so assigning an equal string
                    // raises no notification.
                    if (_pdoName != value)
                    {
                        _pdoName = value;
                        OnPropertyChanged(nameof(PdoName));
                        
                    }
                }
            }

            /// <summary>
            /// Left null until assigned, unlike most string members here, which start empty.
            /// </summary>
            private string _pdoDataType;
            /// <summary>PDO数据类型</summary>
            public string PdoDataType
            {
                get { return _pdoDataType; }
                set
                {
                    if (_pdoDataType != value)
                    {
                        _pdoDataType = value;
                        OnPropertyChanged(nameof(PdoDataType));
                    }
                }
            }

            private string _DebugName = System.String.Empty;
            /// <summary>监视名称</summary>
            public string DebugName
            {
                get { return _DebugName; }
                set
                {
                    _DebugName = value;
                    OnPropertyChanged(nameof(DebugName));
                }
            }


            private Enums.DEBUG_TYPE _DebugDataType = Enums.DEBUG_TYPE.INT32;
            /// <summary>监视类型</summary>
            public Enums.DEBUG_TYPE DebugDataType
            {
                get { return _DebugDataType; }
                set
                {
                    _DebugDataType = value;
                    OnPropertyChanged(nameof(DebugDataType));
                }
            }
            /// <summary>
            /// Filled per instance with the names of Enums.DEBUG_TYPE, ordered by their values.
            /// Each ChannelParameter gets its own array.
            /// </summary>
            private string[] _lsDataType = System.Enum.GetNames(typeof(Enums.DEBUG_TYPE));
            /// <summary>类型字典</summary>
            public string[] lsDataType
            {
                get { return _lsDataType; }
                set
                {
                    _lsDataType = value;
                    OnPropertyChanged(nameof(lsDataType));
                }
            }


            private System.UInt32 _DebugAddress = 0;
            /// <summary>监视地址</summary>
            public System.UInt32 DebugAddress
            {
                get { return _DebugAddress; }
                set
                {
                    _DebugAddress = value;
                    // Keeps the hex text in step with the number, always padded to eight digits.
                    // For example, 4096 becomes "0x00001000". The hex notification fires before
                    // the DebugAddress one.
                    DebugAddressHex = "0x" + value.ToString("X8");
                    OnPropertyChanged(nameof(DebugAddress));
                }
            }
            /// <summary>
            /// The initial "0x0000" has only four digits. It switches to the eight-digit form on
            /// the first assignment to DebugAddress.
            /// </summary>
            private string _DebugAddressHex = "0x0000";
            /// <summary>
            /// Derived display text. Writing it directly does not parse back into DebugAddress.
            /// </summary>
            [IgnoreDataMember]
            public string DebugAddressHex
            {
                get { return _DebugAddressHex; }
                set {
                    _DebugAddressHex = value;
                    OnPropertyChanged(nameof(DebugAddressHex));
                }
            }

            /// <summary>指定CPU</summary>
            private Enums.CPU _Cpu = Enums.CPU.CPU1;
            /// <summary>
            /// Defaults to CPU1, an enum value separate from the outer class's raw cpu number.
            /// </summary>
            public Enums.CPU Cpu
            {
                get { return _Cpu; }
                set
                {
                    _Cpu = value;
                    OnPropertyChanged(nameof(Cpu));
                }
            }
            private bool _Enabled = true;
            /// <summary>
            /// Excluded by both IgnoreDataMember and Newtonsoft.Json's JsonIgnore, while the other
            /// ignored members here carry only IgnoreDataMember.
            /// </summary>
            [IgnoreDataMember]
            [Newtonsoft.Json.JsonIgnore]
            public bool Enabled
            {
                get { return _Enabled; }
                set {
                    _Enabled = value; 
                    OnPropertyChanged(nameof(Enabled));
                }
            }

            /// <summary>
            /// An auto-property without change notification, so bindings are not told when it
            /// changes.
            /// </summary>
            public byte channelID { get; set; }

            private bool _ChShow = true;
            public bool ChShow
            {
                get { return _ChShow; }
                set
                {
                    _ChShow = value;
                    OnPropertyChanged(nameof(ChShow));
                }
            }

            /// <summary>
            /// Starts empty and carries IgnoreDataMember, like the other display-only members.
            /// </summary>
            private string _ChColor = "";
            [IgnoreDataMember]
            public string ChColor
            {
                get { return _ChColor; }
                set
                {
                    _ChColor = value;
                    OnPropertyChanged(nameof(ChColor));
                }
            }
            /// <summary>
            /// A byte, the same type as the keys of the outer GroupSet dictionary. The default is
            /// 0.
            /// </summary>
            private byte _ChGroup = 0;
            public byte ChGroup
            {
                get { return _ChGroup; }
                set
                {
                    _ChGroup = value;
                    OnPropertyChanged(nameof(ChGroup));
                }
            }

            /// <summary>
            /// A flag marked with IgnoreDataMember. This class never sets it itself.
            /// </summary>
            private bool _GroupConflict = false;
            [IgnoreDataMember]
            public bool GroupConflict
            {
                get { return _GroupConflict; }
                set
                {
                    _GroupConflict = value;
                    OnPropertyChanged(nameof(GroupConflict));
                }
            }

            private bool _ShowBit = false;
            public bool ShowBit
            {
                get { return _ShowBit; }
                set
                {
                    _ShowBit = value;
                    OnPropertyChanged(nameof(ShowBit));
                }
            }

            /// <summary>
            /// An unsigned value defaulting to 1.
            /// </summary>
            private uint _BitSelect = 1;
            public uint BitSelect
            {
                get { return _BitSelect; }
                set
                {
                    _BitSelect = value;
                    OnPropertyChanged(nameof(BitSelect));
                }
            }

            private double _ScaleY = 1;
            public double ScaleY
            {
                get { return _ScaleY; }
                set
                {
                    _ScaleY = value;
                    OnPropertyChanged(nameof(ScaleY));
                }
            }

            private double _OffsetY = 0;
            public double OffsetY
            {
                get { return _OffsetY; }
                set
                {
                    _OffsetY = value;
                    OnPropertyChanged(nameof(OffsetY));
                }
            }

            /// <summary>
            /// Starts empty for each channel. Entries are added elsewhere, one per bit.
            /// </summary>
            private ObservableCollection<BitChannelParam> _BitChannel = new ObservableCollection<BitChannelParam>();
            public ObservableCollection<BitChannelParam> BitChannel
            {
                get { return _BitChannel; }
                set
                {
                    _BitChannel = value;
                    OnPropertyChanged(nameof(BitChannel));
                }
            }

            /// <summary>
            /// 位数据监测通道，即选择位监测时有效
            /// </summary>
            [Serializable]
            public class BitChannelParam : ViewModelBase
            {
                /// <summary>
                /// 标记名称是否生效
                /// </summary>
                [IgnoreDataMember]
                public bool NameEffective { get; set; } = false;
                /// <summary>
                /// Holds a byte, the same type as the parent ChannelParameter's channelID.
                /// </summary>
                private byte _ChannelID = 0;
                /// <summary>
                /// 父数据的通道ID
                /// </summary>
                public byte ChannelID
                {
                    get { return _ChannelID; }
                    set { _ChannelID = value; OnPropertyChanged(nameof(ChannelID)); }
                }
                /// <summary>
                /// Starts as an empty string and carries IgnoreDataMember, unlike ChannelID,
                /// BitShow and BitNo.
                /// </summary>
                private string _BitName = "";
                /// <summary>
                /// 位名称
                /// </summary>
                [IgnoreDataMember]
                public string BitName
                {
                    get
                    {
                        return _BitName;
                    }
                    set
                    {
                        _BitName = value;
                        OnPropertyChanged(nameof(BitName));
                    }
                }

                /// <summary>
                /// Left null until assigned, and marked with IgnoreDataMember.
                /// </summary>
                private string _BitColor;
                /// <summary>
                /// 位数据曲线颜色
                /// </summary>
                [IgnoreDataMember]
                public string BitColor
                {
                    get { return _BitColor; }
                    set { _BitColor = value; OnPropertyChanged(nameof(BitColor)); }
                }

                /// <summary>
                /// Defaults to false, so a new bit entry is hidden until switched on. It is not
                /// marked with IgnoreDataMember.
                /// </summary>
                private bool _BitShow;
                /// <summary>
                /// 是否显示位数据
                /// </summary>
                public bool BitShow
                {
                    get { return _BitShow; }
                    set { _BitShow = value; OnPropertyChanged(nameof(BitShow)); }
                }

                private bool _GroupConflict = false;
                [IgnoreDataMember]
                public bool GroupConflict
                {
                    get { return _GroupConflict; }
                    set
                    {
                        _GroupConflict = value;
                        OnPropertyChanged(nameof(GroupConflict));
                    }
                }

                /// <summary>
                /// Left at 0 until assigned, and marked with IgnoreDataMember.
                /// </summary>
                private byte _BitGroup;
                /// <summary>
                /// 同组的通道值相同，如果值存在不同表示错误，组之间的需要进行数据比较显示
                /// </summary>
                [IgnoreDataMember]
                public byte BitGroup
                {
                    get { return _BitGroup; }
                    set
                    {
                        _BitGroup = value;
                        OnPropertyChanged(nameof(BitGroup));
                    }
                }

                /// <summary>
                /// A byte with no range check here, and it is not marked with IgnoreDataMember.
                /// </summary>
                private byte _BitNo;
                public byte BitNo
                {
                    get { return _BitNo; }
                    set { _BitNo = value; OnPropertyChanged(nameof(BitNo)); }
                }
            }
        }
    }
}
