/*
 * Holds one entry of a process-data mapping as a bindable row: identifying fields, a description,
 * size, unit and data type, and for each of eight axes a raw value and a display string. Every
 * property setter stores its field and then raises PropertyChanged through OnPropertyChanged,
 * which fills in the property name itself, so a WPF view bound to these properties refreshes the
 * matching cell. The identifying setters raise the event on every assignment. The per-axis and
 * type setters raise it only when the new value compares unequal to the stored one. The eight Axis
 * flags are plain fields and raise nothing.
 */
using static DorveDor.Enums;
using DriveMaster.Src;
using DriveMaster.Src.EtherCATMonitor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DriveMaster.Src.EtherCATMonitor
{
    /// <summary>
    /// Implements INotifyPropertyChanged so bindings to any property below follow its changes; the
    /// class keeps no other shared state and needs no particular order of property sets.
    /// </summary>
    public class PdoData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When a setter calls this with no argument, the compiler passes that property's name, so
        /// setting Index raises PropertyChanged with "Index". The ?. makes the call do nothing when
        /// no handler is attached, and the event is read only once, so a handler removed in the
        /// meantime is not invoked on null.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private OBJ_READ _pdoKind;
        public OBJ_READ PdoKind
        {
            get { return _pdoKind; }
            set
            {
                // Unlike the value setters further down, this setter and the other identifying
                // setters raise the event even when the same value is assigned again.
                _pdoKind = value;
                OnPropertyChanged();
            }
        }
        private int _number;
        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged();
            }
        }
        private int _index;
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                OnPropertyChanged();
            }
        }
        private int _subIndex;
        public int SubIndex
        {
            get { return _subIndex; }
            set
            {
                _subIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no initial value, so it stays null until set, unlike the axis texts, which start as
        /// a dash.
        /// </summary>
        private string _description;
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }


        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Stored and notified in the same way as Size; nothing in this class reads it.
        /// </summary>
        private int _AxisPDO;
        public int AxisPDO
        {
            get { return _AxisPDO; }
            set
            {
                _AxisPDO = value;
                OnPropertyChanged();
            }
        }
        private string _unit;
        public string Unit
        {
            get { return _unit; }
            set
            {
                _unit = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Every axis value and display text starts as "-", so a bound cell shows a dash until that
        /// axis receives data.
        /// </summary>
        private object _value1 = "-";
        public object Value1
        {
            get { return _value1; }
            set
            {
                // Because the field and the value are typed object, != compares references.
                // Assigning a newly boxed 5 over a stored boxed 5 therefore counts as a change and
                // raises the event, while assigning the same string instance again does not.
                if (_value1 != value)
                {
                    _value1 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText1 = "-";
        public string ValueText1
        {
            get { return _ValueText1; }
            set
            {
                // Both sides here are strings, so != compares content. Assigning equal text raises
                // nothing, which keeps repeated refreshes with identical text from redrawing the
                // cell.
                if (_ValueText1 != value)
                {
                    _ValueText1 = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _value2 = "-";
        public object Value2
        {
            get { return _value2; }
            set
            {
                if (_value2 != value)
                {
                    _value2 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText2 = "-";
        public string ValueText2
        {
            get { return _ValueText2; }
            set
            {
                if (_ValueText2 != value)
                {
                    _ValueText2 = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _value3 = "-";
        public object Value3
        {
            get { return _value3; }
            set
            {
                if (_value3 != value)
                {
                    _value3 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText3 = "-";
        public string ValueText3
        {
            get { return _ValueText3; }
            set
            {
                if (_ValueText3 != value)
                {
                    _ValueText3 = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _value4 = "-";
        public object Value4
        {
            get { return _value4; }
            set
            {
                if (_value4 != value)
                {
                    _value4 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText4 = "-";
        public string ValueText4
        {
            get { return _ValueText4; }
            set
            {
                if (_ValueText4 != value)
                {
                    _ValueText4 = value;
                    OnPropertyChanged();
                }
            }
        }


        private object _value5 = "-";
        public object Value5
        {
            get { return _value5; }
            set
            {
                if (_value5 != value)
                {
                    _value5 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText5 = "-";
        public string ValueText5
        {
            get { return _ValueText5; }
            set
            {
                if (_ValueText5 != value)
                {
                    _ValueText5 = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _value6 = "-";
        public object Value6
        {
            get { return _value6; }
            set
            {
                if (_value6 != value)
                {
                    _value6 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText6 = "-";
        public string ValueText6
        {
            get { return _ValueText6; }
            set
            {
                if (_ValueText6 != value)
                {
                    _ValueText6 = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _value7 = "-";
        public object Value7
        {
            get { return _value7; }
            set
            {
                if (_value7 != value)
                {
                    _value7 = value;
                    OnPropertyChanged();
                }
            }
        }
        private string _ValueText7 = "-";
        public string ValueText7
        {
            get { return _ValueText7; }
            set
            {
                if (_ValueText7 != value)
                {
                    _ValueText7 = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _value8 = "-";
        public object Value8
        {
            get { return _value8; }
            set
            {
                if (_value8 != value)
                {
                    _value8 = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// With Value8, this is the last of the eight per-axis pairs; it follows the same pattern
        /// as ValueText1.
        /// </summary>
        private string _ValueText8 = "-";
        public string ValueText8
        {
            get { return _ValueText8; }
            set
            {
                if (_ValueText8 != value)
                {
                    _ValueText8 = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Plain public fields with no notification, so setting one after binding does not update
        /// the screen. Each defaults to false, and there is one flag per axis, matching Value1 to
        /// Value8.
        /// </summary>
        public bool Axis1Has = false;
        public bool Axis2Has = false;
        public bool Axis3Has = false;
        public bool Axis4Has = false;
        public bool Axis5Has = false;
        public bool Axis6Has = false;
        public bool Axis7Has = false;
        public bool Axis8Has = false;

        private string _pdoDataType;
        public string PdoDataType
        {
            get { return _pdoDataType; }
            set
            {
                // Compares string content, so setting the same type name again raises no event; a
                // change from null to a non-null name counts as a change.
                if (_pdoDataType != value)
                {
                    _pdoDataType = value;
                    OnPropertyChanged();
                }
            }
        }
        private object _pdoObjDict;
        public object PdoObjDict
        {
            get { return _pdoObjDict; }
            set
            {
                // Compares references, as the axis values do, so a different object with equal
                // content still raises the event.
                if (_pdoObjDict != value)
                {
                    _pdoObjDict = value;
                    OnPropertyChanged();
                }
            }
        }

        private OBJ_MASKTYPE _MaskType;
        public OBJ_MASKTYPE MaskType
        {
            get { return _MaskType; }
            set
            {
                // Enum values compare by value, so only an actual change of mask type raises the
                // event.
                if (_MaskType != value)
                {
                    _MaskType = value;
                    OnPropertyChanged();
                }
            }
        }
    }

}
