/*
 * Defines the base model for one motor property: name, type, value, grouping, units, visibility
 * and a tree of child properties. Each setter except Parent and Matcher stores the value and
 * reports the change through OnPropertyChanged, so replacing Parent or Matcher is not announced.
 * Matcher lists the parent's drop-down values for which this item is shown. Childs starts as an
 * empty collection rather than null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MotorDatabaseLib.MotorDatabaseManager
{
    /*
    * 类 名：Meta
    * 描 述：电机属性模型基类 (MetaText, MetaCommbox)
    */
    [Serializable]
    public class Meta : ViewModelBase
    {
        private string _Name;
        public string Name { get => _Name; set { _Name = value; OnPropertyChanged("Name"); } }

        private Type _DataType;
        public Type DataType { get => _DataType; set { _DataType = value; OnPropertyChanged("DataType"); } }

        private object _Value;
        public object Value { get => _Value; set { _Value = value; OnPropertyChanged("Value"); } }

        private string _GroupName;
        public string GroupName { get => _GroupName; set { _GroupName = value; OnPropertyChanged("GroupName"); } }

        private int _Position;
        public int Position { get => _Position; set { _Position = value; OnPropertyChanged("Position"); } }

        private string _Unit;
        public string Unit { get => _Unit; set { _Unit = value; OnPropertyChanged("Unit"); } }

        private string _DisplayUnit;
        public string DisplayUnit { get => _DisplayUnit; set { _DisplayUnit = value; OnPropertyChanged("DisplayUnit"); } }

        /// <summary>
        /// 单位换算说明, 如 "mArms=Arms/1000"
        /// </summary>
        private string _Params;
        public string Params { get => _Params; set { _Params = value; OnPropertyChanged("Params"); } }

        private object _Parent;
        /// <summary>
        /// Parent is a plain back-reference with no change notification.
        /// </summary>
        public object Parent { get => _Parent; set { _Parent = value; } }

        /// <summary>
        /// Both nullable flags start as true, so a new property is visible and may be empty until
        /// told otherwise.
        /// </summary>
        private bool? _IsVisible = true;
        public bool? IsVisible { get => _IsVisible; set { _IsVisible = value; OnPropertyChanged("IsVisible"); } }

        private bool? _IsAllowNull = true;
        public bool? IsAllowNull { get => _IsAllowNull; set { _IsAllowNull = value; OnPropertyChanged("IsAllowNull"); } }

        /// <summary>
        /// 父项下拉值属于其中时本项可见
        /// </summary>
        private List<string> _Matcher = new List<string>();
        public List<string> Matcher { get => _Matcher; set { _Matcher = value; } }

        private ObservableCollection<Meta> _Childs = new ObservableCollection<Meta>();
        public ObservableCollection<Meta> Childs { get => _Childs; set { _Childs = value; OnPropertyChanged("Childs"); } }

        /// <summary>
        /// 记录单位换算说明 (显示单位 ↔ 存储单位)
        /// </summary>
        public void FactorCalc(string parms)
        {
            // Only stores the conversion text in Params. No value is converted here, so Value,
            // Unit and DisplayUnit stay as they were.
            Params = parms;
        }
    }
}
