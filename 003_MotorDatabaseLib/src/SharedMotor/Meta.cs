/*
 * Defines the shared base for drive and motor parameter metadata: identity (type name, address,
 * byte index), raw and displayed values, layout hints, a child list and a Ghost link to a twin
 * item. The class carries [DataContract], which both the data-contract serializer and Json.NET
 * treat as opt-in, so only members marked [DataMember] are written; Ghost is also marked
 * [JsonIgnore]. Each property setter stores its field and reports the change through
 * OnPropertyChanged. The virtual Clone, SelectionChangedCommand and RawDataUpdate give derived
 * types hooks. By default they copy the object, store a selection or store a raw value.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    /// <summary>
    /// 电机参数元数据基类 (TextMeta/ByteMeta/MotorMeta/MapTableMate ...)
    /// 只有 [DataMember] 成员会被保存; Ghost 不保存.
    /// </summary>
    [DataContract]
    public class Meta : ViewModelBase
    {
        /// <summary>
        /// Backing fields for the properties below. The attributes on those properties, not these
        /// fields, decide what is saved.
        /// </summary>
        private Type _ThisType;
        private string _ThisTypeName;
        private Nullable<int> _Position;
        private Nullable<bool> _IsReadOnly;
        /// <summary>
        /// Both child lists start empty rather than null. RawChild is the one that is saved; Child
        /// is kept only in memory.
        /// </summary>
        private ObservableCollection<Meta> _Child = new ObservableCollection<Meta>();
        private ObservableCollection<object> _RawChild = new ObservableCollection<object>();
        private Meta _Ghost;
        private string _GroupLayoutName;
        private string _ChildHeaderName;
        private Nullable<bool> _IsVisible;
        private Tuple<int, string, string> _CurrentSelected;
        private string _DisplayValue;
        private Nullable<long> _RawValue;
        private Nullable<int> _Address;
        private int _Index;
        private string _ClassStyle;
        private Nullable<long> _RawRestorDefault;
        private Nullable<long> _RawValueMin;
        private Nullable<long> _RawValueMax;
        private Type _RawValueType;
        private Type _ValueType;
        private string _VarName;
        private string _Tips;
        private string _Alias;
        private string _AliasName;
        private string _DisplayUnit;
        private string _Lang;
        private Nullable<bool> _IsOnLine;
        private object _Filters;

        /// <summary>
        /// Fields keep their initializers: empty child lists, 0 for Index, and null for everything
        /// else.
        /// </summary>
        public Meta()
        {

        }

        [DataMember]
        public Type ThisType
        {
            get
            {
                return _ThisType;
            }

            set
            {
                _ThisType = value;
                OnPropertyChanged("ThisType");
            }
        }

        /// <summary>
        /// ThisTypeName is one of the three keys, together with Address and Index, by which
        /// ShellViewModel.SameParam pairs a saved item with a drive item.
        /// </summary>
        [DataMember]
        public string ThisTypeName
        {
            get
            {
                return _ThisTypeName;
            }

            set
            {
                _ThisTypeName = value;
                OnPropertyChanged("ThisTypeName");
            }
        }

        [DataMember]
        public Nullable<int> Position
        {
            get
            {
                return _Position;
            }

            set
            {
                _Position = value;
                OnPropertyChanged("Position");
            }
        }

        [DataMember]
        public Nullable<bool> IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }

            set
            {
                _IsReadOnly = value;
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Child has no [DataMember], so the in-memory child items are not written out. Replacing
        /// the whole collection raises a Child change; adding to or removing from it does not pass
        /// through this setter.
        /// </summary>
        public ObservableCollection<Meta> Child
        {
            get
            {
                return _Child;
            }

            set
            {
                _Child = value;
                OnPropertyChanged("Child");
            }
        }

        /// <summary>
        /// RawChild is saved. Its elements are plain objects, kept apart from the Meta items in
        /// Child.
        /// </summary>
        [DataMember]
        public ObservableCollection<object> RawChild
        {
            get
            {
                return _RawChild;
            }

            set
            {
                _RawChild = value;
                OnPropertyChanged("RawChild");
            }
        }

        /// <summary>
        /// 关联的另一份元数据 (驱动器参数 ↔ 电机配置参数), 互相引用, 不保存
        /// </summary>
        [JsonIgnore]
        public Meta Ghost
        {
            get
            {
                return _Ghost;
            }

            // Setting Ghost links one side only. ShellViewModel.LoadMotorConfig sets both the
            // drive item's and the clone's Ghost so each points at the other.
            set
            {
                _Ghost = value;
                OnPropertyChanged("Ghost");
            }
        }

        [DataMember]
        public string GroupLayoutName
        {
            get
            {
                return _GroupLayoutName;
            }

            set
            {
                _GroupLayoutName = value;
                OnPropertyChanged("GroupLayoutName");
            }
        }

        [DataMember]
        public string ChildHeaderName
        {
            get
            {
                return _ChildHeaderName;
            }

            set
            {
                _ChildHeaderName = value;
                OnPropertyChanged("ChildHeaderName");
            }
        }

        [DataMember]
        public Nullable<bool> IsVisible
        {
            get
            {
                return _IsVisible;
            }

            set
            {
                _IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// CurrentSelected is not saved. The saved choice lives in DisplayValue and is matched back
        /// against the option list when a motor file is loaded.
        /// </summary>
        public Tuple<int, string, string> CurrentSelected
        {
            get
            {
                return _CurrentSelected;
            }

            set
            {
                _CurrentSelected = value;
                OnPropertyChanged("CurrentSelected");
            }
        }

        /// <summary>
        /// DisplayValue is saved. For a ByteMeta it holds the text of the chosen option's first
        /// tuple item; for example, an option (2, …) is matched back when DisplayValue reads "2".
        /// </summary>
        [DataMember]
        public string DisplayValue
        {
            get
            {
                return _DisplayValue;
            }

            set
            {
                _DisplayValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// RawValue is saved and is what a loaded file copies into items other than ByteMeta. A
        /// long holds every INT32, INT16, UINT32 and UINT16 value.
        /// </summary>
        [DataMember]
        public Nullable<long> RawValue
        {
            get
            {
                return _RawValue;
            }

            set
            {
                _RawValue = value;
                OnPropertyChanged("RawValue");
            }
        }

        /// <summary>
        /// 驱动器参数地址
        /// </summary>
        [DataMember]
        public Nullable<int> Address
        {
            // Address is nullable. Two items that both lack one compare as equal in SameParam.
            get
            {
                return _Address;
            }

            set
            {
                _Address = value;
                OnPropertyChanged("Address");
            }
        }

        /// <summary>
        /// 字节参数在参数值中的字节序号 (0..3)
        /// </summary>
        [DataMember]
        public int Index
        {
            // Index is a plain int, so an item with no byte index set has 0 and is matched as byte
            // 0.
            get
            {
                return _Index;
            }

            set
            {
                _Index = value;
                OnPropertyChanged("Index");
            }
        }

        [DataMember]
        public string ClassStyle
        {
            get
            {
                return _ClassStyle;
            }

            set
            {
                _ClassStyle = value;
                OnPropertyChanged("ClassStyle");
            }
        }

        /// <summary>
        /// RawRestorDefault, RawValueMin, RawValueMax, RawValueType, ValueType, Lang and IsOnLine
        /// carry no [DataMember]. They are therefore not saved and stay at their defaults in an
        /// item read back from a file.
        /// </summary>
        public Nullable<long> RawRestorDefault
        {
            get
            {
                return _RawRestorDefault;
            }

            set
            {
                _RawRestorDefault = value;
                OnPropertyChanged("RawRestorDefault");
            }
        }

        public Nullable<long> RawValueMin
        {
            get
            {
                return _RawValueMin;
            }

            set
            {
                _RawValueMin = value;
                OnPropertyChanged("RawValueMin");
            }
        }

        public Nullable<long> RawValueMax
        {
            get
            {
                return _RawValueMax;
            }

            set
            {
                _RawValueMax = value;
                OnPropertyChanged("RawValueMax");
            }
        }

        public Type RawValueType
        {
            get
            {
                return _RawValueType;
            }

            set
            {
                _RawValueType = value;
                OnPropertyChanged("RawValueType");
            }
        }

        public Type ValueType
        {
            get
            {
                return _ValueType;
            }

            set
            {
                _ValueType = value;
                OnPropertyChanged("ValueType");
            }
        }

        [DataMember]
        public string VarName
        {
            get
            {
                return _VarName;
            }

            set
            {
                _VarName = value;
                OnPropertyChanged("VarName");
            }
        }

        [DataMember]
        public string Tips
        {
            get
            {
                return _Tips;
            }

            set
            {
                _Tips = value;
                OnPropertyChanged("Tips");
            }
        }

        [DataMember]
        public string Alias
        {
            get
            {
                return _Alias;
            }

            set
            {
                _Alias = value;
                OnPropertyChanged("Alias");
            }
        }

        [DataMember]
        public string AliasName
        {
            get
            {
                return _AliasName;
            }

            set
            {
                _AliasName = value;
                OnPropertyChanged("AliasName");
            }
        }

        [DataMember]
        public string DisplayUnit
        {
            get
            {
                return _DisplayUnit;
            }

            set
            {
                _DisplayUnit = value;
                OnPropertyChanged("DisplayUnit");
            }
        }

        public string Lang
        {
            get
            {
                return _Lang;
            }

            set
            {
                _Lang = value;
                OnPropertyChanged("Lang");
            }
        }

        public Nullable<bool> IsOnLine
        {
            get
            {
                return _IsOnLine;
            }

            set
            {
                _IsOnLine = value;
                OnPropertyChanged("IsOnLine");
            }
        }

        /// <summary>
        /// Filters is saved as a plain object, so its shape is whatever the caller stores in it.
        /// </summary>
        [DataMember]
        public object Filters
        {
            get
            {
                return _Filters;
            }

            set
            {
                _Filters = value;
                OnPropertyChanged("Filters");
            }
        }

        /// <summary>
        /// 由驱动器参数初始化本项: (本项, 驱动器参数, 字节序号)
        /// </summary>
        public Func<object, object, Nullable<int>, Task<bool>> Init { get; set; }

        /// <summary>
        /// 驱动器参数数据类型名 (INT32/INT16/UINT32/UINT16) 转为类型
        /// </summary>
        public Type Str2Type(string name)
        {
            // The match is case-insensitive because the name is upper-cased first; for example,
            // "uint16" gives ushort. A null name (through ?.) and any other name both fall to
            // default and give null, so a null result means the name is none of the four.
            switch (name?.ToUpper())
            {
                case "INT32":
                    return typeof(int);
                case "INT16":
                    return typeof(short);
                case "UINT32":
                    return typeof(uint);
                case "UINT16":
                    return typeof(ushort);
                default:
                    return null;
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Reference members such as Child, RawChild, Ghost,
        /// Filters and Init point to the same objects as in the original, while values like
        /// RawValue and Index are copied. Derived classes may override this.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Stores the chosen option and completes at once with true; the await adds no real
        /// asynchronous step.
        /// </summary>
        public virtual async Task<bool> SelectionChangedCommand(Tuple<int, string, string> obj)
        {
            CurrentSelected = obj;
            return await Task.FromResult(true);
        }

        /// <summary>
        /// A null argument leaves RawValue unchanged. A uint widens to long without loss; for
        /// example, 4294967295 stays 4294967295. The task always completes with true.
        /// </summary>
        public virtual async Task<bool> RawDataUpdate(Nullable<uint> value = null)
        {
            if (value != null)
            {
                RawValue = value;
            }
            return await Task.FromResult(true);
        }
    }

}
