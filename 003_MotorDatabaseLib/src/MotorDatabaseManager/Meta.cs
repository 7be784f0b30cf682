/*
 * Describes a motor record as a set of field descriptors. MotorMeta holds 36 Meta objects, and
 * each carries a display name, a group, a position and a value type. Numeric fields also carry a
 * stored unit, a display unit and a conversion formula text. Text fields use MetaText and choice
 * fields use MetaCommbox, which keeps its option list and can show or hide dependent child fields
 * when its value changes. ToList gathers every field in Position order, links each one back to its
 * owning motor and runs its FactorCalc with the field's Params, so fields should rely on Parent
 * only after a ToList call. The create and delete commands act only while
 * GlobalClass.g.CurrentMode is "EditMode", and deletion is handed to
 * GlobalClass.g.DeleteSelectedMotor.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace MotorDatabaseLib.MotorDatabaseManager
{
    /*
         * 类 名：MotorMeta
         * 描 述：电机基类
    */
    [Serializable]
    public class MotorMeta : ViewModelBase, IDataErrorInfo
    {
        public MotorMeta()
        {
            PropertyInfo[] aInfo = this.GetType().GetProperties();
        }

        /// <summary>
        /// Starts at -1 until an identifier is assigned, and the setter raises a change
        /// notification under the literal name "Id".
        /// </summary>
        int id = -1;
        public int Id { get => id; set { id = value; OnPropertyChanged("Id"); } }

        /// <summary>
        /// A fixed version string. Json.NET writes public get-only properties, so it appears in
        /// serialized motors, but reading JSON back cannot change it.
        /// </summary>
        public string Ver => "V0.0.0.1";

        private string _Comment;
        public string Comment { get => _Comment; set { _Comment = value; OnPropertyChanged("Comment"); } }

        /// <summary>
        /// Defaults to true and is excluded from JSON, so every deserialized motor starts out
        /// accepted whatever its state was when it was saved.
        /// </summary>
        private bool _Accepted = true;
        [JsonIgnore]
        public bool Accepted { get => _Accepted; set { _Accepted = value; OnPropertyChanged("Accepted"); } }

        /// <summary>
        /// A three-state check mark kept only in memory. Its setter raises no change notification,
        /// so a bound view shows a change made in code only when it reads the property again.
        /// </summary>
        private bool? _IsChecked = null;
        [JsonIgnore]
        public bool? IsChecked { get => _IsChecked; set { _IsChecked = value; } }

        /// <summary>
        /// Each descriptor is built in its field initializer with a display name, a group heading
        /// and a Position. Position runs from 0 to 35 across the class and matches the order in
        /// which ToList adds the fields. Groups are contiguous: basic information 0–6, basic
        /// parameters 7–21, protection 22–24, encoder 25–32 and brake 33–35.
        /// </summary>
        private MetaText _MotorBrand = new MetaText
        {
            Name = "电机品牌",
            DataType = typeof(String),
            Value = null,
            GroupName = "基本信息",
            Position = 0,
        };
        /// <summary>
        /// Setters swap in a whole descriptor object, and the new object gets no Parent link until
        /// ToList runs again.
        /// </summary>
        public MetaText MotorBrand { get => _MotorBrand; set { _MotorBrand = value; OnPropertyChanged("MotorBrand"); } }

        private MetaText _MotorType = new MetaText
        {
            Name = "电机型号",
            DataType = typeof(String),
            Value = null,
            GroupName = "基本信息",
            Position = 1,
        };
        public MetaText MotorType { get => _MotorType; set { _MotorType = value; OnPropertyChanged("MotorType"); } }
        /// <summary>
        /// Name is a view over MotorType.Value rather than stored state. The getter formats it
        /// through null-propagation, so a null MotorType or a null Value reads as an empty string.
        /// The setter writes through without a null check, so it needs MotorType to be set. It
        /// notifies both MotorType and Name because one write changes what both bindings show.
        /// </summary>
        public string Name { get => $"{MotorType?.Value}"; set { MotorType.Value = value; OnPropertyChanged("MotorType"); OnPropertyChanged("Name"); } }

        private MetaCommbox _FlangeNum = new MetaCommbox
        {
            Name = "法兰号",
            DataType = typeof(String),
            Value = null,
            GroupName = "基本信息",
            Position = 2,
        };
        public MetaCommbox FlangeNum { get => _FlangeNum; set { _FlangeNum = value; OnPropertyChanged("FlangeNum"); } }

        private MetaText _MotorCode = new MetaText
        {
            Name = "电机编码",
            DataType = typeof(String),
            Value = null,
            GroupName = "基本信息",
            Position = 3,
        };
        public MetaText MotorCode { get => _MotorCode; set { _MotorCode = value; OnPropertyChanged("MotorCode"); } }

        /// <summary>
        /// One of the three descriptors with a preset value, together with VoltageLevel and
        /// ProtectLevel; every other descriptor starts with a null Value.
        /// </summary>
        private MetaCommbox _MotorClass = new MetaCommbox
        {
            Name = "电机类型",
            DataType = typeof(String),
            Value = "旋转电机",
            GroupName = "基本信息",
            Position = 4,
        };
        public MetaCommbox MotorClass { get => _MotorClass; set { _MotorClass = value; OnPropertyChanged("MotorClass"); } }

        private MetaCommbox _InsulationLevel = new MetaCommbox
        {
            Name = "绝缘等级",
            DataType = typeof(String),
            Value = null,
            GroupName = "基本信息",
            Position = 5,
        };
        public MetaCommbox InsulationLevel { get => _InsulationLevel; set { _InsulationLevel = value; OnPropertyChanged("InsulationLevel"); } }

        private MetaText _HardwareVersion = new MetaText
        {
            Name = "硬件版本",
            DataType = typeof(String),
            Value = null,
            GroupName = "基本信息",
            Position = 6,
        };
        public MetaText HardwareVersion { get => _HardwareVersion; set { _HardwareVersion = value; OnPropertyChanged("HardwareVersion"); } }

        private MetaCommbox _VoltageLevel = new MetaCommbox
        {
            Name = "电压等级",
            DataType = typeof(String),
            Value = "AC 220V",
            GroupName = "基本参数",
            Unit = $"{"V"}",
            Position = 7,
        };
        public MetaCommbox VoltageLevel { get => _VoltageLevel; set { _VoltageLevel = value; OnPropertyChanged("VoltageLevel"); } }

        /// <summary>
        /// Numeric descriptors pair Unit with DisplayUnit. In this class, the descriptors whose two
        /// units differ carry a Params formula, and those whose units are equal, such as W and W
        /// here, carry none.
        /// </summary>
        private MetaText _PowerRating = new MetaText
        {
            Name = "额定功率",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"W"}",
            DisplayUnit = $"{"W"}",
            Position = 8,
        };
        public MetaText PowerRating { get => _PowerRating; set { _PowerRating = value; OnPropertyChanged("PowerRating"); } }

        private MetaText _CurrentRating = new MetaText
        {
            Name = "额定电流",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"mArms"}",
            DisplayUnit = $"{"Arms"}",
            Params = $"{"mArms=Arms/1000"}",
            Position = 9,
        };
        public MetaText CurrentRating { get => _CurrentRating; set { _CurrentRating = value; OnPropertyChanged("CurrentRating"); } }

        /// <summary>
        /// Stored as per mille of the rated current but shown in Arms, so this field depends on
        /// CurrentRating. Taking the formula text as written, 6 Arms maximum over 2 Arms rated
        /// gives 1000×6/2 = 3000‰.
        /// </summary>
        private MetaText _CurrentMax = new MetaText
        {
            Name = "最大电流",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"‰"}",
            DisplayUnit = $"{"Arms"}",
            Params = $"{"‰=1000×最大电流Arms/额定电流Arms"}",
            Position = 10,
        };
        public MetaText CurrentMax { get => _CurrentMax; set { _CurrentMax = value; OnPropertyChanged("CurrentMax"); } }

        private MetaText _RatedTorque = new MetaText
        {
            Name = "额定转矩",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"mNm"}",
            DisplayUnit = $"{"Nm"}",
            Params = $"{"mNm=Nm/1000"}",
            Position = 11,
        };
        public MetaText RatedTorque { get => _RatedTorque; set { _RatedTorque = value; OnPropertyChanged("RatedTorque"); } }

        /// <summary>
        /// Uses the same per-mille scheme, measured against RatedTorque. By the formula text, 9 Nm
        /// maximum over 3 Nm rated gives 1000×9/3 = 3000‰.
        /// </summary>
        private MetaText _MaxTorque = new MetaText
        {
            Name = "最大转矩",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"‰"}",
            DisplayUnit = $"{"Nm"}",
            Params = "‰=1000×最大转矩Nm/额定转矩Nm",
            Position = 12,
        };
        public MetaText MaxTorque { get => _MaxTorque; set { _MaxTorque = value; OnPropertyChanged("MaxTorque"); } }

        private MetaText _RatedSpeed = new MetaText
        {
            Name = "额定转速",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"Rev/min"}",
            DisplayUnit = $"{"Rev/min"}",
            Position = 13,
        };
        public MetaText RatedSpeed { get => _RatedSpeed; set { _RatedSpeed = value; OnPropertyChanged("RatedSpeed"); } }

        private MetaText _MaxSpeed = new MetaText
        {
            Name = "最高转速",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"Rev/min"}",
            DisplayUnit = $"{"Rev/min"}",
            Position = 14,
        };
        public MetaText MaxSpeed { get => _MaxSpeed; set { _MaxSpeed = value; OnPropertyChanged("MaxSpeed"); } }

        private MetaText _TorqueConstant = new MetaText
        {
            Name = "转矩常数",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"mNm/Arms"}",
            DisplayUnit = $"{"Nm/Arms"}",
            Params = $"{"mNm/Arms=Nm/Arms/1000"}",
            Position = 15,
        };
        public MetaText TorqueConstant { get => _TorqueConstant; set { _TorqueConstant = value; OnPropertyChanged("TorqueConstant"); } }

        /// <summary>
        /// This formula text relates two equal magnitudes: 1 V per 1000 rpm is 1 mV per rpm, so a
        /// value of 25 reads the same in both units.
        /// </summary>
        private MetaText _BackEMF = new MetaText
        {
            Name = "反电势系数",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"mV/rpm"}",
            DisplayUnit = $"{"V/krpm"}",
            Params = $"{"mV/rpm=V/krpm"}",
            Position = 16,
        };
        public MetaText BackEMF { get => _BackEMF; set { _BackEMF = value; OnPropertyChanged("BackEMF"); } }

        private MetaText _LineR = new MetaText
        {
            Name = "线绕组电阻",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"mΩ"}",
            DisplayUnit = $"{"Ω"}",
            Params = $"{"mΩ=Ω/1000"}",
            Position = 17,
        };
        public MetaText LineR { get => _LineR; set { _LineR = value; OnPropertyChanged("LineR"); } }

        private MetaText _LineH = new MetaText
        {
            Name = "线绕组电感",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"μH"}",
            DisplayUnit = $"{"mH"}",
            Params = $"{"μH=mH/1000"}",
            Position = 18,
        };
        public MetaText LineH { get => _LineH; set { _LineH = value; OnPropertyChanged("LineH"); } }

        private MetaText _RotorInertia = new MetaText
        {
            Name = "转动惯量",
            DataType = typeof(double),
            Value = null,
            GroupName = "基本参数",
            Unit = $"{"mkg.cm^2"}",
            DisplayUnit = $"{"x10^-4kg.m^2"}",
            Params = $"{"mkg.cm^2=1000×10^-4kg.m^2"}",
            Position = 19,
        };
        public MetaText RotorInertia { get => _RotorInertia; set { _RotorInertia = value; OnPropertyChanged("RotorInertia"); } }

        /// <summary>
        /// Typed uint and has no unit, unlike the double-typed physical quantities around it.
        /// </summary>
        private MetaText _PolePairs = new MetaText
        {
            Name = "极对数",
            DataType = typeof(uint),
            Value = null,
            GroupName = "基本参数",
            Position = 20,
        };
        public MetaText PolePairs { get => _PolePairs; set { _PolePairs = value; OnPropertyChanged("PolePairs"); } }

        private MetaCommbox _ProtectLevel = new MetaCommbox
        {
            Name = "防护等级",
            DataType = typeof(String),
            Value = "未知",
            GroupName = "基本参数",
            Position = 21,
        };
        public MetaCommbox ProtectLevel { get => _ProtectLevel; set { _ProtectLevel = value; OnPropertyChanged("ProtectLevel"); } }

        /// <summary>
        /// The protection fields store and show values in the same unit, % or sec, and have no
        /// conversion formula.
        /// </summary>
        private MetaText _Instantaneousoverloadmultiples = new MetaText
        {
            Name = "允许瞬时过载倍数",
            DataType = typeof(double),
            Value = null,
            GroupName = "保护参数",
            Unit = $"%",
            DisplayUnit = $"%",
            Position = 22,
        };
        public MetaText Instantaneousoverloadmultiples { get => _Instantaneousoverloadmultiples; set { _Instantaneousoverloadmultiples = value; OnPropertyChanged("Instantaneousoverloadmultiples"); } }

        private MetaText _InstantaneousoverloadTime = new MetaText
        {
            Name = "允许瞬时过载时间",
            DataType = typeof(double),
            Value = null,
            GroupName = "保护参数",
            Unit = $"sec",
            DisplayUnit = $"sec",
            Position = 23,
        };
        public MetaText InstantaneousoverloadTime { get => _InstantaneousoverloadTime; set { _InstantaneousoverloadTime = value; OnPropertyChanged("InstantaneousoverloadTime"); } }

        private MetaText _ThermalTimeConstant = new MetaText
        {
            Name = "热时间常数",
            DataType = typeof(double),
            Value = null,
            GroupName = "保护参数",
            Unit = $"sec",
            DisplayUnit = $"sec",
            Position = 24,
        };
        public MetaText ThermalTimeConstant { get => _ThermalTimeConstant; set { _ThermalTimeConstant = value; OnPropertyChanged("ThermalTimeConstant"); } }

        private MetaText _EncodeBrand = new MetaText
        {
            Name = "编码器品牌",
            DataType = typeof(String),
            Value = null,
            GroupName = "编码器参数",
            Position = 25,
        };
        public MetaText EncodeBrand { get => _EncodeBrand; set { _EncodeBrand = value; OnPropertyChanged("EncodeBrand"); } }

        private MetaCommbox _EncodeType = new MetaCommbox
        {
            Name = "编码器类型",
            DataType = typeof(String),
            Value = null,
            GroupName = "编码器参数",
            Position = 26,
        };
        public MetaCommbox EncodeType { get => _EncodeType; set { _EncodeType = value; OnPropertyChanged("EncodeType"); } }

        /// <summary>
        /// Resolution fields are counted in bits. The single-turn and multi-turn fields are uint,
        /// while the subdivided one at position 32 is Double.
        /// </summary>
        private MetaText _SingleResolution = new MetaText
        {
            Name = "单圈分辨率",
            DataType = typeof(uint),
            Value = null,
            GroupName = "编码器参数",
            Position = 27,
            Unit = "bit",
            DisplayUnit = "bit",
        };
        public MetaText SingleResolution { get => _SingleResolution; set { _SingleResolution = value; OnPropertyChanged("SingleResolution"); } }

        private MetaText _MultiResolution = new MetaText
        {
            Name = "多圈分辨率",
            DataType = typeof(uint),
            Value = null,
            GroupName = "编码器参数",
            Position = 28,
            Unit = "bit",
            DisplayUnit = "bit",
        };
        public MetaText MultiResolution { get => _MultiResolution; set { _MultiResolution = value; OnPropertyChanged("MultiResolution"); } }

        private MetaCommbox _CommunicationRate = new MetaCommbox
        {
            Name = "通信速率",
            DataType = typeof(String),
            Value = null,
            GroupName = "编码器参数",
            Position = 29,
        };
        public MetaCommbox CommunicationRate { get => _CommunicationRate; set { _CommunicationRate = value; OnPropertyChanged("CommunicationRate"); } }

        private MetaText _ResolutionAB = new MetaText
        {
            Name = "分辨率(AB脉冲4倍频前)",
            DataType = typeof(Double),
            Value = null,
            GroupName = "编码器参数",
            Position = 30,
            Unit = "Pulse/Rev",
            DisplayUnit = "Pulse/Rev",
        };
        public MetaText ResolutionAB { get => _ResolutionAB; set { _ResolutionAB = value; OnPropertyChanged("ResolutionAB"); } }

        private MetaText _SingleTurnSinCycle = new MetaText
        {
            Name = "单圈正余弦周期数",
            DataType = typeof(Double),
            Value = null,
            GroupName = "编码器参数",
            Position = 31,
        };
        public MetaText SingleTurnSinCycle { get => _SingleTurnSinCycle; set { _SingleTurnSinCycle = value; OnPropertyChanged("SingleTurnSinCycle"); } }

        private MetaText _SingleResolutionSinCycle = new MetaText
        {
            Name = "单圈分辨率(细分后)",
            DataType = typeof(Double),
            Value = null,
            GroupName = "编码器参数",
            Position = 32,
            Unit = "bit",
            DisplayUnit = "bit",
        };
        public MetaText SingleResolutionSinCycle { get => _SingleResolutionSinCycle; set { _SingleResolutionSinCycle = value; OnPropertyChanged("SingleResolutionSinCycle"); } }

        /// <summary>
        /// In the brake group, the supply voltage is a choice list, while the excitation current is
        /// a numeric text field in A.
        /// </summary>
        private MetaCommbox _HoldingBrakeControl = new MetaCommbox
        {
            Name = "抱闸选项",
            DataType = typeof(String),
            Value = null,
            GroupName = "抱闸参数",
            Position = 33,
        };
        public MetaCommbox HoldingBrakeControl { get => _HoldingBrakeControl; set { _HoldingBrakeControl = value; OnPropertyChanged("HoldingBrakeControl"); } }

        private MetaCommbox _HoldingBrakeV = new MetaCommbox
        {
            Name = "供电电压",
            DataType = typeof(String),
            Value = null,
            GroupName = "抱闸参数",
            Position = 34,
            Unit = "V",
            DisplayUnit = "V"
        };
        public MetaCommbox HoldingBrakeV { get => _HoldingBrakeV; set { _HoldingBrakeV = value; OnPropertyChanged("HoldingBrakeV"); } }

        private MetaText _HoldingBrakeA = new MetaText
        {
            Name = "励磁电流",
            DataType = typeof(Double),
            Value = null,
            GroupName = "抱闸参数",
            Position = 35,
            Unit = "A",
            DisplayUnit = "A",
        };
        public MetaText HoldingBrakeA { get => _HoldingBrakeA; set { _HoldingBrakeA = value; OnPropertyChanged("HoldingBrakeA"); } }

        /// <summary>
        /// Each command is created on its first read and cached in its backing field, so bindings
        /// keep receiving the same instance.
        /// </summary>
        private ICommand _CreateMotorCommand = null;
        public ICommand CreateMotorCommand => _CreateMotorCommand ?? (_CreateMotorCommand = new RelayCommand(x =>
        {
            // Creation is refused with a message box unless GlobalClass.g.CurrentMode equals
            // "EditMode" exactly. Any other value, null included, is treated as browse mode.
            if (GlobalClass.g.CurrentMode != "EditMode")
            {
                MessageBox.Show("浏览模式不支持新建电机");
                return;
            }
        }));

        private ICommand _ThisBaseCreateMotorCommand = null;
        public ICommand ThisBaseCreateMotorCommand => _ThisBaseCreateMotorCommand ?? (_ThisBaseCreateMotorCommand = new RelayCommand(x =>
        {
            if (GlobalClass.g.CurrentMode != "EditMode")
            {
                MessageBox.Show("浏览模式不支持新建电机");
                return;
            }
            MotorMeta mm = x as MotorMeta;
            if (mm != null)
            {
            }
        }));

        private ICommand _DeleteMotorCommand = null;
        public ICommand DeleteMotorCommand => _DeleteMotorCommand ?? (_DeleteMotorCommand = new RelayCommand(x =>
        {
            if (GlobalClass.g.CurrentMode != "EditMode")
            {
                MessageBox.Show("浏览模式不支持删除电机");
                return;
            }
            // The motor to delete is the command parameter, not this instance, so the view must
            // pass the row's MotorMeta. Any other parameter falls through without action or
            // message.
            MotorMeta mm = x as MotorMeta;
            if (mm != null)
            {
                // aErr starts empty and is passed by ref, so DeleteSelectedMotor can write a value
                // back into it.
                string aErr = "";
                bool ret = GlobalClass.g.DeleteSelectedMotor(mm, ref aErr);
                if (ret)
                {
                }
            }
        }));

        /// <summary>
        /// Excluded from JSON. It holds the result of the latest validation call and is overwritten
        /// each time the indexer runs.
        /// </summary>
        private string _Error = null;
        [JsonIgnore]
        public string Error { get => _Error; set { _Error = value; OnPropertyChanged($"Error"); } }

        /// <summary>
        /// This is the IDataErrorInfo entry point. WPF bindings with error validation query the
        /// indexer once per bound property name, and a null or empty return means that property has
        /// no error.
        /// </summary>
        public string this[string columnName] => OnValidate(columnName);
        private string OnValidate(string metaName)
        {
            string aErr = null;
            switch (metaName)
            {
                case "":
                        break;
                default:
                    break;
            }
            Error = aErr;
            return aErr;
        }

        /// <summary>
        /// Builds a new list on every call but fills it with the live descriptor objects, so edits
        /// made through the list change this motor. All 36 fields are added in ascending Position
        /// order.
        /// </summary>
        public List<Meta> ToList()
        {
            List<Meta> aMetas = new List<Meta>();
            aMetas.Add(MotorBrand);
            aMetas.Add(MotorType);
            aMetas.Add(FlangeNum);
            aMetas.Add(MotorCode);
            aMetas.Add(MotorClass);
            aMetas.Add(InsulationLevel);
            aMetas.Add(HardwareVersion);
            aMetas.Add(VoltageLevel);
            aMetas.Add(PowerRating);
            aMetas.Add(CurrentRating);
            aMetas.Add(CurrentMax);
            aMetas.Add(RatedTorque);
            aMetas.Add(MaxTorque);
            aMetas.Add(RatedSpeed);
            aMetas.Add(MaxSpeed);
            aMetas.Add(TorqueConstant);
            aMetas.Add(BackEMF);
            aMetas.Add(LineR);
            aMetas.Add(LineH);
            aMetas.Add(RotorInertia);
            aMetas.Add(PolePairs);
            aMetas.Add(ProtectLevel);
            aMetas.Add(Instantaneousoverloadmultiples);
            aMetas.Add(InstantaneousoverloadTime);
            aMetas.Add(ThermalTimeConstant);
            aMetas.Add(EncodeBrand);
            aMetas.Add(EncodeType);
            aMetas.Add(SingleResolution);
            aMetas.Add(MultiResolution);
            aMetas.Add(CommunicationRate);
            aMetas.Add(ResolutionAB);
            aMetas.Add(SingleTurnSinCycle);
            aMetas.Add(SingleResolutionSinCycle);
            aMetas.Add(HoldingBrakeControl);
            aMetas.Add(HoldingBrakeV);
            aMetas.Add(HoldingBrakeA);
            // Runs after all the adds, so every descriptor is linked to this motor and receives
            // its own Params through FactorCalc. This includes any descriptor swapped in through a
            // setter since the last call.
            aMetas.ForEach(x => { x.Parent = this; x.FactorCalc(x.Params); });
            return aMetas;
        }
    }

    /*
    * 类 名：MetaText
    * 描 述：电机属性文本型模型类
    */
    [Serializable]
    public class MetaText : Meta
    {

        /// <summary>
        /// Adds nothing to Meta. The distinct type is what separates free-text fields from
        /// MetaCommbox choice fields in MotorMeta.
        /// </summary>
        public MetaText() : base()
        {

        }
    }

    /*
    * 类 名：MetaCommbox
    * 描 述：轴参数下拉控件型模型类
    */
    [Serializable]
    public class MetaCommbox : Meta
    {
        /// <summary>
        /// The option list starts empty. Replacing it through the setter raises no change
        /// notification, so views bound to the old collection keep showing that collection.
        /// </summary>
        private ObservableCollection<object> _Items = new ObservableCollection<object>();
        public ObservableCollection<object> Items { get => _Items; set { _Items = value; } }


        private Type _ItemType = null;
        public Type ItemType { get => _ItemType; set => _ItemType = value; }

        private ICommand _MetaSelectionChangedCommand = null;
        /// <summary>
        /// The binding parameter is passed on, but MetaSelectionChanged tests this descriptor's own
        /// Value, not the parameter.
        /// </summary>
        public ICommand MetaSelectionChangedCommand => _MetaSelectionChangedCommand ?? (_MetaSelectionChangedCommand = new RelayCommand(x =>
        {
            MetaSelectionChanged(x);
        }));

        public void MetaSelectionChanged(object parms)
        {
            //元数据下拉菜单发生值变化时, 更新子项的可见性
            for (int i = 0; i < Childs?.Count; i++)
            {
                // tmpVisible keeps the child's visibility from before this change, because the
                // next line overwrites IsVisible and the else branch compares the old value with
                // the new one. When Childs is null, Childs?.Count yields null, the loop comparison
                // is false, and a descriptor without children skips the loop.
                bool? tmpVisible = Childs[i].IsVisible;
                // A child is shown only when its Matcher contains the current selection as text,
                // and a null Value is formatted as an empty string before the test. For a
                // selection of "AC 220V", a child whose Matcher holds that entry becomes visible
                // and the other children are hidden.
                Childs[i].IsVisible = Childs[i].Matcher.Contains($"{Value}");
                // Checked after the visibility update, so a required child (IsAllowNull false)
                // that is now visible but still empty takes this branch.
                if (Childs[i].IsVisible == true && Childs[i].IsAllowNull == false && Childs[i].Value == null)
                {
                    Childs[i].Value = null;
                }
                else if (tmpVisible == true && Childs[i].IsVisible == false && Childs[i].IsAllowNull == false && Childs[i].Value == null)
                {
                    Childs[i].Value = null;
                }
            }
        }
    }
}
