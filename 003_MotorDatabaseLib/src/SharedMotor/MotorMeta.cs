/*
 * Describes one motor parameter row: its group, alias, name, tip and unit. It also holds one
 * string per drive series column and three key-to-number maps for three of those series. ProType
 * picks the column, and Init2 is a delegate the caller supplies to fill the row from a drive.
 * Every data-member setter stores the value and notifies by name. ProType, Init2, Itemkv and
 * GroupNameList are not data members, so they are left out of data-contract output.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class MotorMeta : Meta
    {
        /// <summary>
        /// Static, so every MotorMeta returns the same collection of three group names; a change
        /// made through one instance is seen by all.
        /// </summary>
        private static ObservableCollection<string> _GroupNameList = new ObservableCollection<string>{"电机基本参数","电机保护参数" ,"编码器参数"};
        /// <summary>
        /// Has no setter and no DataMember, so the list is never replaced through this property and
        /// never serialized.
        /// </summary>
        public ObservableCollection<string> GroupNameList
        {
            get
            {
                return _GroupNameList;
            }
        }

        private string _GroupName;
        private string _AliasGroupName;
        private string _ParamName;
        private string _TipMessage;
        private string _Unit;
        /// <summary>
        /// One string per drive series column, each stored as given; ProType names which of them
        /// applies.
        /// </summary>
        private string _CDD5;
        private string _CDMD;
        private string _CDS7LE;


        private string _CDRA;
        private string _CDRD;
        private string _CDLD;
        private string _CDMA;
        private string _CDM;
        private string _CDME;
        private string _CDA10;

        /// <summary>
        /// These maps start empty. Their values are nullable, so a key can be present with no
        /// number. Only CDRA, CDRD and CDLD have such maps.
        /// </summary>
        private Dictionary<string,Nullable<int>> _ItemCDRA = new Dictionary<string, Nullable<int>>();
        private Dictionary<string, Nullable<int>> _ItemCDRD = new Dictionary<string, Nullable<int>>();
        private Dictionary<string, Nullable<int>> _ItemCDLD = new Dictionary<string, Nullable<int>>();
        /// <summary>
        /// Public field that starts null and is not a data member.
        /// </summary>
        public Dictionary<string,Nullable<int>> Itemkv= null;

       /// <summary>
       /// Leaves Position, ThisType and IsReadOnly at Meta's defaults.
       /// </summary>
       public MotorMeta()
        {

        }
        /// <summary>
        /// With the defaults, new MotorMeta(t) sets ThisType to t, Position to 0 and IsReadOnly to
        /// false. ThisTypeName is left untouched.
        /// </summary>
        public MotorMeta(Type tp,Nullable<int> Pos = 0, Nullable<bool> b = false)
        {
            this.Position = Pos;
            this.ThisType = tp;
            this.IsReadOnly = b;
        }


        [DataMember]
        public string GroupName
        {
            get
            {
                return _GroupName;
            }

            set
            {
                _GroupName = value;
                OnPropertyChanged("GroupName");
            }
        }

        [DataMember]
        public string AliasGroupName
        {
            get
            {
                return _AliasGroupName;
            }

            set
            {
                _AliasGroupName = value;
                OnPropertyChanged("AliasGroupName");
            }
        }

        [DataMember]
        public string ParamName
        {
            get
            {
                return _ParamName;
            }

            set
            {
                _ParamName = value;
                OnPropertyChanged("ParamName");
            }
        }

        [DataMember]
        public string TipMessage
        {
            get
            {
                return _TipMessage;
            }

            set
            {
                _TipMessage = value;
                OnPropertyChanged("TipMessage");
            }
        }

        [DataMember]
        public string Unit
        {
            get
            {
                return _Unit;
            }

            set
            {
                _Unit = value;
                OnPropertyChanged("Unit");
            }
        }

        [DataMember]
        public string CDD5
        {
            get
            {
                return _CDD5;
            }

            set
            {
                _CDD5 = value;
                OnPropertyChanged("CDD5");
            }
        }

        [DataMember]
        public string CDMD
        {
            get
            {
                return _CDMD;
            }

            set
            {
                _CDMD = value;
                OnPropertyChanged("CDMD");
            }
        }

        [DataMember]
        public string CDS7LE
        {
            get
            {
                return _CDS7LE;
            }

            set
            {
                _CDS7LE = value;
                OnPropertyChanged("CDS7LE");
            }
        }

        [DataMember]
        public string CDRA
        {
            get
            {
                return _CDRA;
            }

            set
            {
                _CDRA = value;
                OnPropertyChanged("CDRA");
            }
        }

        /// <summary>
        /// Replacing the dictionary notifies. Adding or changing keys does not, since Dictionary
        /// raises no change events.
        /// </summary>
        [DataMember]
        public Dictionary<string, Nullable<int>> ItemCDRA
        {
            get
            {
                return _ItemCDRA;
            }

            set
            {
                _ItemCDRA = value;
                OnPropertyChanged("ItemCDRA");
            }
        }

        [DataMember]
        public string CDRD
        {
            get
            {
                return _CDRD;
            }

            set
            {
                _CDRD = value;
                OnPropertyChanged("CDRD");
            }
        }

        [DataMember]
        public Dictionary<string, Nullable<int>> ItemCDRD
        {
            get
            {
                return _ItemCDRD;
            }

            set
            {
                _ItemCDRD = value;
                OnPropertyChanged("ItemCDRD");
            }
        }

        [DataMember]
        public string CDLD
        {
            get
            {
                return _CDLD;
            }

            set
            {
                _CDLD = value;
                OnPropertyChanged("CDLD");
            }
        }

        [DataMember]
        public Dictionary<string, Nullable<int>> ItemCDLD
        {
            get
            {
                return _ItemCDLD;
            }

            set
            {
                _ItemCDLD = value;
                OnPropertyChanged("ItemCDLD");
            }
        }
        [DataMember]
        public string CDMA
        {
            get
            {
                return _CDMA;
            }

            set
            {
                _CDMA = value;
                OnPropertyChanged("CDMA");
            }
        }

        [DataMember]
        public string CDM
        {
            get
            {
                return _CDM;
            }

            set
            {
                _CDM = value;
                OnPropertyChanged("CDM");
            }
        }

        [DataMember]
        public string CDME
        {
            get
            {
                return _CDME;
            }

            set
            {
                _CDME = value;
                OnPropertyChanged("CDME");
            }
        }

        [DataMember]
        public string CDA10
        {
            get
            {
                return _CDA10;
            }

            set
            {
                _CDA10 = value;
                OnPropertyChanged("CDA10");
            }
        }

        /// <summary>
        /// 当前驱动器系列 (CDD5/CDMD/CDRA/CDRD/CDLD), 选择读取哪一列地址
        /// </summary>
        public string ProType
        {
            get
            {
                return _ProType;
            }

            set
            {
                _ProType = value;
                OnPropertyChanged("ProType");
            }
        }
        /// <summary>
        /// Starts null, so no column is chosen until ProType is assigned.
        /// </summary>
        private string _ProType;

        /// <summary>
        /// 由驱动器参数初始化本项: (驱动器, 本项, 驱动器系列)
        /// </summary>
        public Func<object, object, string, Task<bool>> Init2 { get; set; }

        /// <summary>
        /// Ignores value and reports success with an already completed task, so a raw-data refresh
        /// changes nothing on this row.
        /// </summary>
        public override async Task<bool> RawDataUpdate(Nullable<uint> value = null) => await Task.FromResult(true);
    }

}
