/*
 * Holds the device-status panel, which lights the latest CANopen NMT state, and the
 * fault-trace recording settings that the user interface binds to. FaultTraceConfig carries the
 * capture-wide values: channel count, sample interval, its text form, and data length per channel.
 * It also holds lists of per-channel and per-bit settings, and every setter raises PropertyChanged
 * with its own property name so bound controls refresh. A new configuration already holds sixteen
 * channel entries numbered 1 to 16, while the bit list starts empty. The nested ChannelParameter
 * and BitParameter types notify the same way, so edits to single entries reach the view without
 * replacing the lists.
 */
#define CODE_ANALYSIS
using static DorveDor.Enums;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Media;
namespace DriveMaster
{
    /// <summary>
    /// CANopenView.xaml 的互動邏輯
    /// </summary>
    public partial class CANopenView : UserControl
    {
        private Border[] lsBrSta;

        public CANopenView()
        {
            // InitializeComponent must run first because it creates the state boxes and the text
            // blocks from the markup.
            InitializeComponent();
            lsBrSta = new Border[] { brSta0, brSta1, brSta2, brSta3 };
            foreach (var item in lsBrSta)
            {
                item.Tag = item.Background;
                item.Background = Brushes.WhiteSmoke;
            }
        }
        public void Refresh(int? status)
        {
            // NMT state code, monitor 162 (CiA 301, toggle bit masked): 0 Init, 0x7F Pre-Op, 5 Op,
            // 4 Stopped.
            // The box of the current state takes its colour, the others turn grey.
            int index = -1;
            switch (status & 0x7F)
            {
                case 0x00: index = 0; break;
                case 0x7F: index = 1; break;
                case 0x05: index = 2; break;
                case 0x04: index = 3; break;
            }
            for (int i = 0; i < lsBrSta.Length; i++)
            {
                lsBrSta[i].Background = i == index ? (Brush)lsBrSta[i].Tag : Brushes.WhiteSmoke;
            }
        }
    }
    /// <summary>
    /// 配置錯誤記錄資料
    /// </summary>
    public class FaultTraceConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// 記錄錯誤的bit
        /// </summary>
        public uint SelectBit { get; set; } = 0;
        /// <summary>
        /// SelectBit 串連區域
        /// </summary>
        public Dictionary<byte, string> GroupSet { get; set; } = new Dictionary<byte, string>();
        /// <summary>
        /// Fixed count of channel entries that the constructor creates. It is separate from
        /// ChannelQty, so changing ChannelQty later leaves Channels at sixteen entries.
        /// </summary>
        private readonly byte ChannelNumber = 16;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 取得或設定擷取通道數量
        /// </summary>
        private int _ChannelQty = 16;
        /// <summary>
        /// 取得或設定資料取樣間隔時間
        /// </summary>
        private int _SampleTime = 1;
        /// <summary>
        /// Text form of the sample interval, starting as "0". Nothing here derives it from
        /// SampleTime; it changes only through its own setter.
        /// </summary>
        private string _SampleTimeCalc = "0";
        /// <summary>
        /// 取得或設定每個通道的資料長度
        /// </summary>
        private int _ChannelDataLen = 1024;
        /// <summary>
        /// 取得或設定每個通道組態的集合。
        /// </summary>
        private List<ChannelParameter> _Channels = new List<ChannelParameter>();
        /// <summary>
        /// Starts empty, unlike _Channels, so there are no bit entries until a list is assigned
        /// through Bits or items are added to it.
        /// </summary>
        private List<BitParameter> _Bits = new List<BitParameter>();
        public FaultTraceConfig()
        {
            // Runs i from 0 to 15 and stores i + 1, so the entries are numbered 1 to 16. Each one
            // starts as a non-PDO channel with switch title "M" and empty MON and PDO names.
            for (int i = 0; i != ChannelNumber; i++)
            {
                _Channels.Add(new ChannelParameter() { No = (i + 1), SwitchTitle = "M", IsPDO = false, MonName = "", PdoName = "" });
            }
        }
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            // With no subscribers, the null-conditional call does nothing. The event is raised
            // synchronously on the caller's thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// 取得或設定擷取通道數量
        /// </summary>
        public int ChannelQty
        {
            get { return _ChannelQty; }
            set
            {
                _ChannelQty = value;
                // The notice is raised on every assignment, even when the value is unchanged;
                // every setter in this file works this way.
                OnPropertyChanged("ChannelQty");
            }
        }
        /// <summary>
        /// 取得或設定資料取樣間隔時間
        /// </summary>
        public int SampleTime
        {
            get { return _SampleTime; }
            set
            {
                _SampleTime = value;
                OnPropertyChanged("SampleTime");
            }
        }
        public string SampleTimeCalc
        {
            get { return _SampleTimeCalc; }
            set
            {
                _SampleTimeCalc = value;
                OnPropertyChanged("SampleTimeCalc");
            }
        }
        /// <summary>
        /// 取得或設定每個通道的資料長度
        /// </summary>
        public int ChannelDataLen
        {
            get { return _ChannelDataLen; }
            set
            {
                _ChannelDataLen = value;
                OnPropertyChanged("ChannelDataLen");
            }
        }
        /// <summary>
        /// 取得或設定每個通道組態的集合。
        /// </summary>
        public List<ChannelParameter> Channels
        {
            get { return _Channels; }
            set
            {
                _Channels = value;
                // Only replacing the whole list notifies. Adding or removing entries in the List
                // raises nothing, while edits to a single entry notify through that entry's own
                // PropertyChanged.
                OnPropertyChanged("Channels");
            }
        }
        public List<BitParameter> Bits
        {
            get { return _Bits; }
            set
            {
                // Same as Channels: assigning a new list notifies, but changing the contents of
                // the current list does not.
                _Bits = value;
                OnPropertyChanged("Bits");
            }
        }
        /// <summary>
        /// 每個通道組態的類別
        /// </summary>
        public class ChannelParameter : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                // Each channel raises its own event, so a view bound to one entry refreshes
                // without any notice from the configuration.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
            /// <summary>
            /// 取得或設定通道的數目
            /// </summary>
            private int _No = 1;
            /// <summary>
            /// The default of 1 fits a single entry; the configuration constructor overwrites it
            /// with 1 to 16 in list order.
            /// </summary>
            public int No
            {
                get { return _No; }
                set
                {
                    _No = value;
                    OnPropertyChanged("No");
                }
            }
            /// <summary>
            /// 取得或設定MON資料名稱
            /// </summary>
            private string _MonName = string.Empty;
            public string MonName
            {
                get { return _MonName; }
                set
                {
                    _MonName = value;
                    OnPropertyChanged("MonName");
                }
            }
            private string _PdoName;
            /// <summary>
            /// Unlike most properties here, PdoName, MonUnit and PdoDataType are plain properties
            /// whose writes raise no PropertyChanged.
            /// </summary>
            public string PdoName { get => _PdoName; set => _PdoName = value; }

            /// <summary>
            /// 取得或設定MON類型
            /// </summary>
            private MON_TYPE _MonType = MON_TYPE.INT16;
            public MON_TYPE MonType
            {
                get { return _MonType; }
                set
                {
                    _MonType = value;
                    OnPropertyChanged("MonType");
                }
            }
            private int _MonMumber = 0;
            public int MonNumber
            {
                get { return _MonMumber; }
                set
                {
                    _MonMumber = value;
                    OnPropertyChanged("MonNumber");
                }
            }
            private string _MonUnit = string.Empty;
            public string MonUnit { get => _MonUnit; set => _MonUnit = value; }
            /// <summary>
            /// 取得或設定PDO編號
            /// </summary>
            private ushort _PdoNumber = 0;
            /// <summary>
            /// The PDO number is kept as a ushort, so it ranges from 0 to 65535 and starts at 0.
            /// </summary>
            public ushort PdoNumber
            {
                get { return _PdoNumber; }
                set
                {
                    _PdoNumber = value;
                    OnPropertyChanged("PdoNumber");
                }
            }
            /// <summary>
            /// PDO map: 1:CAN Read, 2:CAN Write
            /// </summary>
            public byte PDOType { get; set; }
            //MAP address
            public ushort PdoIndex { get; set; }
            /// <summary>
            /// 取得或設定是否使用PDO資料
            /// </summary>
            private bool _IsPDO;
            public bool IsPDO
            {
                get { return _IsPDO; }
                set
                {
                    _IsPDO = value;
                    OnPropertyChanged("IsPDO");
                }
            }
            public string PdoDataType { get; set; }
            /// <summary>
            /// 開關按鍵通道名
            /// </summary>
            private string _SwitchTitle;
            public string SwitchTitle
            {
                get { return _SwitchTitle; }
                set
                {
                    _SwitchTitle = value;
                    OnPropertyChanged("SwitchTitle");
                }
            }
            /// <summary>
            /// 自定義通道名
            /// </summary>
            private string _CHTitle;
            public string CHTitle
            {
                get { return _CHTitle; }
                set
                {
                    _CHTitle = value;
                    OnPropertyChanged("CHTitle");
                }
            }
            /// <summary>
            /// Items is an ObservableCollection, so adding or removing strings notifies bound lists
            /// through CollectionChanged. Replacing the whole collection raises "Items" instead.
            /// </summary>
            private ObservableCollection<string> _Items = new ObservableCollection<string>();
            public ObservableCollection<string> Items
            {
                get => _Items;
                set { _Items = value; OnPropertyChanged("Items"); }
            }
            /// <summary>
            /// The constructor does not set this, so every entry starts with 0 until it is
            /// assigned.
            /// </summary>
            public byte channelID { get; set; }
            private bool _ChShow = true;
            public bool ChShow
            {
                get { return _ChShow; }
                set
                {
                    _ChShow = value;
                    OnPropertyChanged("ChShow");
                }
            }
            private string _ChColor = "";
            /// <summary>
            /// The color is text that starts empty, and its format is not checked here.
            /// </summary>
            public string ChColor
            {
                get { return _ChColor; }
                set
                {
                    _ChColor = value;
                    OnPropertyChanged("ChColor");
                }
            }
            /// <summary>
            /// 通道連接區域
            /// </summary>
            private byte _ChGroup = 0;
            /// <summary>
            /// Group number stored as a byte starting at 0. The configuration's GroupSet is keyed
            /// by the same byte type.
            /// </summary>
            public byte ChGroup
            {
                get { return _ChGroup; }
                set
                {
                    _ChGroup = value;
                    OnPropertyChanged("ChGroup");
                }
            }
        }
        /// <summary>
        /// One entry per recorded bit, with the same notify-on-set pattern as ChannelParameter. Its
        /// No starts at 0, and nothing in this file creates instances.
        /// </summary>
        public class BitParameter : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
            private int _No = 0;
            public int No
            {
                get { return _No; }
                set
                {
                    _No = value;
                    OnPropertyChanged("No");
                }
            }
            private string _BitName = "";
            public string BitName
            {
                get { return _BitName; }
                set
                {
                    _BitName = value;
                    OnPropertyChanged("BitName");
                }
            }
            private string _BitColor = "";
            public string BitColor
            {
                get { return _BitColor; }
                set
                {
                    _BitColor = value;
                    OnPropertyChanged("BitColor");
                }
            }
            private bool _BitShow = true;
            public bool BitShow
            {
                get { return _BitShow; }
                set
                {
                    _BitShow = value;
                    OnPropertyChanged("BitShow");
                }
            }
            /// <summary>
            /// There is no initializer, so the group starts at 0, the same as ChGroup.
            /// </summary>
            private byte _BitGroup;
            /// <summary>
            /// Bit 連接區域
            /// </summary>
            public byte BitGroup
            {
                get { return _BitGroup; }
                set
                {
                    _BitGroup = value;
                    OnPropertyChanged("BitGroup");
                }
            }

            /// <summary>
            /// Not set in this file, so it stays 0 until it is assigned.
            /// </summary>
            public byte channelID { get; set; }
        }
    }
}
