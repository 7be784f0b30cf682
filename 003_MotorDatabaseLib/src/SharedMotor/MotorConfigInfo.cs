/*
 * Describes motor configuration files and a selectable list of them. MotorConfigInfoMeta is one
 * file entry with names, types, a visibility flag and an extension. MotorConfigInfo holds the
 * entries, the current one and an index, and answers IDataErrorInfo lookups through OnValidate.
 * Each property stores its value and notifies by name. Nothing keeps CurrentSelected, Index and
 * Items in step, so callers must set them together.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Text.RegularExpressions;
    using System.Runtime.Serialization;
    using System.Runtime.CompilerServices;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;

    [DataContract]
    public class MotorConfigInfoMeta : ViewModelBase
    {

        private Nullable<int> _ID;
        [DataMember]
        public Nullable<int> ID
        {
            get
            {
                return _ID;
            }

            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private string _FullName;
        [DataMember]
        public string FullName
        {
            get
            {
                return _FullName;
            }

            set
            {
                _FullName = value;
                OnPropertyChanged("FullName");
            }
        }

        /// <summary>
        /// Not derived from FullName and ExtName; whoever fills the entry must keep the two names
        /// consistent.
        /// </summary>
        private string _FullNameWithoutExt;
        [DataMember]
        public string FullNameWithoutExt
        {
            get
            {
                return _FullNameWithoutExt;
            }

            set
            {
                _FullNameWithoutExt = value;
                OnPropertyChanged("FullNameWithoutExt");
            }
        }


        private string _Name;
        [DataMember]
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _MotorType;
        [DataMember]
        public string MotorType
        {
            get
            {
                return _MotorType;
            }

            set
            {
                _MotorType = value;
                OnPropertyChanged("MotorType");
            }
        }
        private string _DriveType;
        [DataMember]
        public string DriveType
        {
            get
            {
                return _DriveType;
            }

            set
            {
                _DriveType = value;
                OnPropertyChanged("DriveType");
            }
        }

        /// <summary>
        /// Null until set, which is distinct from false.
        /// </summary>
        private Nullable<bool> _IsVisabled = default(Nullable<bool>);
        [DataMember]
        public Nullable<bool> IsVisabled
        {
            get
            {
                return _IsVisabled;
            }
            set
            {
                _IsVisabled = value;
                OnPropertyChanged("IsVisabled");
            }
        }

        /// <summary>
        /// Defaults to .dat; any other extension must be assigned explicitly and is not checked.
        /// </summary>
        private String _ExtName = ".dat";
        [DataMember]
        public String ExtName
        {
            get
            {
                return _ExtName;
            }

            set
            {
                _ExtName = value;
                OnPropertyChanged("ExtName");
            }
        }

        public MotorConfigInfoMeta()
        {
            
        }
    }
    [DataContract]
    public class MotorConfigInfo : ViewModelBase, IDataErrorInfo,ICloneable
    {
        private string _UserDir;
        private Type _ThisType;
        private MotorConfigInfoMeta _CurrentSelected = null;
        private string _MotorType = null;
        private ObservableCollection<MotorConfigInfoMeta> _Items = new ObservableCollection<MotorConfigInfoMeta>();
 
        /// <summary>
        /// Starts at -1, outside every zero-based position in Items, so a new instance has no index
        /// chosen.
        /// </summary>
        private int _Index = -1;
        /// <summary>
        /// Requires an ASCII digit first and only digits after it, with leading zeros allowed. For
        /// example, "042" matches, while "", "-1" and "4.2" do not.
        /// </summary>
        Regex Reg = new Regex(@"^[0-9]\d*$");

        /// <summary>
        /// Only ThisType is set here; Items starts empty and CurrentSelected null through the field
        /// initializers.
        /// </summary>
        public MotorConfigInfo()
        {
            ThisType = this.GetType();
        }

        [DataMember]
        public string UserDir
        {
            get
            {
                return _UserDir;
            }

            set
            {
                _UserDir = value;
                OnPropertyChanged("UserDir");
            }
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

        [DataMember]
        public MotorConfigInfoMeta CurrentSelected
        {
            get
            {
                return this._CurrentSelected;
            }
            set
            {
                this._CurrentSelected = value;
                this.OnPropertyChanged("CurrentSelected");
            }
        }

        [DataMember]
        public ObservableCollection<MotorConfigInfoMeta> Items
        {
            get
            {
                return _Items;
            }

            set
            {
                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Index and MotorType carry no DataMember, so DataContractSerializer leaves them out.
        /// </summary>
        public int Index
        {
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

        public string MotorType
        {
            get
            {
                return _MotorType;
            }

            set
            {
                _MotorType = value;
                OnPropertyChanged("MotorType");
            }
        }

        /// <summary>
        /// Shallow copy: the clone shares Items, CurrentSelected and the regex with the original,
        /// so an entry added through one is seen by the other.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #region implement IDataErrorInfo interface 
        private string _Error = null;
        public string Error
        {
            get
            {
                return this._Error;
            }
            set
            {
                this._Error = value;
                this.OnPropertyChanged("Error");
            }
        }

        /// <summary>
        /// Every column lookup goes through OnValidate, which also resets Error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                return this.OnValidate(columnName);
            }
        }
        #endregion

        #region 验证和执行

        /// <summary>
        /// 验证
        /// </summary>
        /// <param name="metaName">本类的变量或超类的变量</param>
        /// <returns></returns>
        private string OnValidate(string metaName)
        {          
            // No rule is checked. Every name yields null, meaning no error, and Error is set to
            // null and notified on each lookup.
            string _msg = null;
            this.Error = _msg;
            return _msg;
        }
        #endregion


    }
    
}
