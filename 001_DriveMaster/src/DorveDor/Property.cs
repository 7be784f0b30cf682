/*
 * Provides the bindable records behind a servo drive tool's views, nested in one container class,
 * and turns raw integers read from the drive into enums, formatted text, brushes and icons. Raw
 * readings come in through Update methods or Value setters. These decode bit fields or look codes
 * up in tables, then assign derived properties, and most of those raise PropertyChanged only when
 * their stored value really changes. DorveDorData owns one instance or list of each record plus
 * the code tables and the specific-address map. MonitorData.Update reads those tables, so they
 * must be handed to each monitor item before its first reading arrives. The XML-attributed classes
 * at the end form the element and attribute tree that XmlSerializer writes and reads for a
 * parameter set.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows.Input;
using Properties = DriveMaster.Properties;

namespace DorveDor
{
    /// <summary>
    /// Acts only as an outer scope: every record type is nested here, so outside code names them
    /// Property.X. ServoParameter nests a second class also called Property, and inside
    /// ServoParameter that inner class hides this one, which is why DorveDorData and MonitorData
    /// write Property.ServoParameter explicitly.
    /// </summary>
    public class Property
    {
        /* ************************************************************************************************
         * class CoffVariableProp: Notify property for coff variable
         ************************************************************************************************/
        public class CoffVariableProp : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// One variable row of the symbol tree. The constructor parses a comma-separated symbol
            /// record, Value receives raw reads and colours the row by change, and ValueText and
            /// ValueHexText hold the display texts. The CallerMemberName default is never relied on
            /// here, because every setter passes its property name explicitly.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Child rows for the tree. Nothing in this class adds to it; ChildCount is counted
            /// separately by each child's constructor, so the two can differ.
            /// </summary>
            public ObservableCollection<CoffVariableProp> Child { get; } =
                new ObservableCollection<CoffVariableProp>();

            /// <summary>
            /// Set once by the constructor from its optional argument. Null marks a top-level
            /// variable, whose Level stays 0.
            /// </summary>
            public CoffVariableProp Parent { get; } = null;
            /// <summary>
            /// Indentation in pixels. The constructor overwrites the 10 default with Level*10, so a
            /// root gets 0 and a grandchild 20. A record too short to parse keeps 10.
            /// </summary>
            public int MarginLeft { get; } = 10;

            /// <summary>
            /// True until the first Value assignment, so the very first read never paints the row
            /// red as a change.
            /// </summary>
            private bool _initialState = true;
            private bool _IsDataPointer = false;
            private uint _Address = 0;
            private uint _AddressPointer = 0;
            /// <summary>
            /// Raw 64-bit contents as last read. ValueHexText and, for bitfields, ValueText are
            /// derived from it.
            /// </summary>
            private ulong _Value = 0;
            private int _level = 0;

            /// <summary>
            /// Blue means the last read repeated the previous raw value, and red means it differed;
            /// see the Value setter.
            /// </summary>
            private Brush _foreground = System.Windows.Media.Brushes.Blue;
            private Brush _background = System.Windows.Media.Brushes.White;
            private string _ValueText;
            private string _ValueHexText = "";
            private bool _isExpand = false;
            private int _childCount = 0;
            private string _toolTip;
            private Visibility _isVisible = Visibility.Visible;
            private Visibility _isParent = Visibility.Collapsed;

            /// <summary>
            /// Icon frames cut from the flag sheet. The constructor indexes it with values from 5
            /// to 14, so the sheet must yield at least 15 frames or the icon lookup throws.
            /// </summary>
            private readonly List<BitmapSource> _varPropIconSet;
            /// <summary>
            /// Static state shared by every instance: the address of the bitfield group now being
            /// parsed. Consecutive bitfield members that share an address get consecutive bit
            /// offsets through it.
            /// </summary>
            private static uint _preAddress = 0;
            /// <summary>
            /// Next free bit offset inside the current bitfield group. It resets to 0 when the
            /// address changes or an ordinary variable is parsed, so the members of one struct must
            /// be constructed in record order and not interleaved across threads.
            /// </summary>
            private static int _preOffset = 0;

            /// <summary>
            /// Parses one symbol record into the read-only properties, chooses an icon and a read
            /// width, and registers itself with the parent. A record with fewer than 8 fields
            /// leaves every property at its default. Because bitfield offsets come from static
            /// fields, the result depends on which records were constructed just before this one.
            /// </summary>
            public CoffVariableProp(string propText, CoffVariableProp _parent = null)
            {
                // Loads the icon frames before any icon index is used further down in this
                // constructor.
                if (_varPropIconSet == null)
                {
                    _varPropIconSet = DriveMaster.ExFunctions.BitmapCut("Src/AdvancedDebug/Img/VarFlag.png", 0, 0, 0, 0);
                }
                // format of propText: num,type,refAddr,dataTypeName,varname,arraysize,address,dataLen,memberOffset
                OriginalAttribute = propText;

                // Get parent node
                Parent = _parent;

                // Fields are positional. Example: '3,S,0x0,MyStruct,obj,0,0x8000,12,0' gives
                // Number 3, VarType S, DataType MyStruct, Name obj, ArraySize 0, Address 0x8000,
                // Bytes 12 and Offset 0. The reference address '0x0' is only three characters
                // long, so ReferenceAddress stays 0. A comma inside a field would shift every
                // later field.
                string[] element = propText.Split(',');

                // A short record produces an object with null Name and DataType, no icon, Level 0,
                // MarginLeft 10 and IsParent still Collapsed, and the parent's ChildCount is not
                // incremented.
                if(element.Length < 8) // Invalid VarProp text
                {
                }
                else
                {  // Parse and set all properties
                    // Empty numeric fields are skipped and keep 0. Non-numeric text throws
                    // FormatException out of the constructor and no object is created.
                    if (element[0].Length > 0)  Number = Convert.ToInt32(element[0]);
                    VarType = element[1];
                    // Hex fields must carry a two-character prefix, which Remove strips. Text of
                    // three characters or fewer, such as '0x0', leaves the address at 0 because
                    // the length test fails.
                    if (element[2].Length > 3) // Ignore the '0x' prefix
                        ReferenceAddress = Convert.ToUInt32(element[2].Remove(0, 2), 16);

                    DataType = element[3];
                    Name = element[4];
                    if (element[5].Length > 0) ArraySize = Convert.ToInt32(element[5]);

                    // Example: '0x1A2B' loses its prefix and parses base 16 to 6699. The
                    // assignment goes through the notifying Address setter, but no handler can be
                    // attached yet.
                    if (element[6].Length > 3) // Ignore the '0x' prefix
                        this.Address = Convert.ToUInt32(element[6].Remove(0, 2), 16);
                    if (element[7].Length > 0) Bytes = Convert.ToInt32(element[7]);

                    // Pointer detection is textual: any '*' in the type name marks a pointer,
                    // which later forces HasChildren and 8-digit hex text.
                    IsPointer = DataType.Contains("*"); // save time to determine pointer
                    // The ninth field, the member offset, is optional. Eight-field records get
                    // Offset 0, and an empty ninth field also leaves it at 0.
                    if (element.Length >= 9)
                    {
                        if (element[8].Length > 0) Offset = Convert.ToInt32(element[8]);
                    }
                    else
                    {
                        Offset = 0;
                    }

                    // Assigned in every branch below before it is used to pick the icon.
                    int iconIndex;
                    // Assign bitfiled information
                    if (Name.Contains(":"))
                    {
                        // When variable is bitfield, this variable is refered addess automatically.
                        if (_preAddress != Address)
                        {
                            // A bitfield whose address differs from the previous bitfield's
                            // address starts a new group at bit 0.
                            _preAddress = Address;
                            _preOffset = 0;
                        }

                        int bitsize;
                        // Name has the form 'name:width', and the text after the first colon is
                        // the width. Example: 'a:3' then 'b:5' at the same address get BitOffset 0
                        // and 3, and the next member would start at 8. A non-numeric width makes
                        // TryParse give 0, so BitLen is 0 and the member displays like an ordinary
                        // variable.
                        int.TryParse(Name.Split(':')[1], out bitsize);
                        BitOffset = _preOffset;
                        BitLen = bitsize;

                        _preOffset += bitsize;
                    }
                    else
                    {
                        // Any ordinary variable ends the current group, so a later bitfield at the
                        // same address starts again from bit 0.
                        _preAddress = 0;
                        _preOffset = 0;
                    }

                    // Assign icon to coffVar property
                    iconIndex = 5; // default is variable icon

                    // Composite records (S or U, which the setters below treat as 'Enum or
                    // struct') get icons 6 and 7 and are always expandable. Every other type picks
                    // an icon from its byte size.
                    switch (this.VarType)
                    {
                        case "S":
                            iconIndex = 6;
                            HasChildren = true; // implict to expand sub-variable
                            break;
                        case "U":
                            iconIndex = 7;
                            HasChildren = true; // implict to expand sub-variable
                            break;
                        default:
                            // Sizes other than 1, 2, 4 or 8 bytes fall back to the same icon as 1
                            // byte.
                            switch (this.Bytes)
                            {
                                case 1: iconIndex = 11; break;
                                case 2: iconIndex = 12; break;
                                case 4: iconIndex = 13; break;
                                case 8: iconIndex = 14; break;
                                default: iconIndex = 11; break;
                            }
                            // Check what is the icon set if it is bitfield type
                            if (this.Name.Contains(":"))
                            {
                                // Bitfields override the size icon with icon 8, whatever their
                                // storage size.
                                iconIndex = 8;
                            }
                            break;
                    }

                    // Array has sub-variables
                    if (this.ArraySize > 0)
                    {
                        // Arrays are expandable whatever their element type.
                        HasChildren = true; // implict to expand sub-variable
                    }

                    // Pointers are expandable as well, so a pointer to a scalar still shows an
                    // expander.
                    if (this.IsPointer)
                    {
                        HasChildren = true; // implict to expand sub-variable
                    }

                    // The index must lie within the icon frames, or ArgumentOutOfRangeException
                    // escapes the constructor.
                    this.Icon = _varPropIconSet[iconIndex];
                    // The read width comes from the type name through GetDebugTypeSize, not from
                    // the Bytes field. Any size other than 1, 2, 4 or 8 that it returns maps to
                    // BIT32.
                    int len = DriveMaster.DorveDor.GetDebugTypeSize(this.DataType);
                    switch (len)
                    {
                        case 1: this.DataLen = Enums.DEBUG_DATA_TYPE.BIT8; break;
                        case 2: this.DataLen = Enums.DEBUG_DATA_TYPE.BIT16; break;
                        case 4: this.DataLen = Enums.DEBUG_DATA_TYPE.BIT32; break;
                        case 8: this.DataLen = Enums.DEBUG_DATA_TYPE.BIT64; break;
                        default: this.DataLen = Enums.DEBUG_DATA_TYPE.BIT32; break;
                    }

                    // Depth is one more than the parent's. A root keeps its current Level, which
                    // is still 0 at this point.
                    Level = (Parent == null) ? this.Level : Parent.Level + 1;

                    // Example: Level 2 gives a 20-pixel margin. The property is get-only, so it
                    // can be assigned only here in the constructor.
                    MarginLeft = Level * 10;

                    // calculate children of Parent
                    if (Parent != null) Parent.ChildCount++;
                    // Expandable rows show the expander. Other rows use Hidden rather than
                    // Collapsed, so WPF still reserves the expander's space and the names stay
                    // aligned.
                    this.IsParent = (HasChildren == true) ? Visibility.Visible : Visibility.Hidden;
                }
            }

            // Properties ...
            public string OriginalAttribute { get; }

            /// <summary>
            /// Record number from the first field, 0 when the field is empty.
            /// </summary>
            public int Number { get; }

            public string VarType { get; }

            public string Name { get; }

            public string DataType { get; }

            /// <summary>
            /// Read width chosen by the constructor from the type name's size.
            /// </summary>
            public Enums.DEBUG_DATA_TYPE DataLen { get; }
            public bool IsDataPointer // true = data is 8-bytes and its content is pointer
            {
                get
                {
                    return _IsDataPointer;
                }
                set
                {
                    if (_IsDataPointer != value)
                    {
                        _IsDataPointer = value;
                        OnPropertyChanged("IsDataPointer");
                    }
                }
            }
            /// <summary>
            /// Parsed from the seventh field by the constructor. The setter notifies only on a real
            /// change, so reassigning the same address raises nothing.
            /// </summary>
            public uint Address
            {
                get
                {
                    return this._Address;
                }
                set
                {
                    if (this._Address != value)
                    {
                        this._Address = value;
                        OnPropertyChanged("Address");
                    }
                }
            }
            /// <summary>
            /// Stored and notified only; no code in this class sets it.
            /// </summary>
            public uint AddressPointer
            {
                get
                {
                    return this._AddressPointer;
                }
                set
                {
                    if (this._AddressPointer != value)
                    {
                        this._AddressPointer = value;
                        OnPropertyChanged("AddressPointer");
                    }
                }
            }
            /// <summary>
            /// Parsed from the third field, and 0 when that field is three characters or fewer.
            /// </summary>
            public uint ReferenceAddress { get; }

            public int ArraySize { get; }

            public int Bytes { get; }

            /// <summary>
            /// Member offset inside the enclosing struct, from the optional ninth field.
            /// </summary>
            public int Offset { get; }

            /// <summary>
            /// Bit position inside the storage unit, assigned from the shared group counter. Unlike
            /// the other parsed fields it has a public setter.
            /// </summary>
            public int BitOffset { get; set; }

            /// <summary>
            /// Width of a bitfield, 0 otherwise. A nonzero width makes ValueText show extracted
            /// bits instead of the supplied text.
            /// </summary>
            public int BitLen { get; }

            public bool IsPointer { get; }

            /// <summary>
            /// True for composites, arrays and pointers. It decides IsParent in the constructor.
            /// </summary>
            public bool HasChildren { get; }

            public BitmapSource Icon { get; }

            /// <summary>
            /// Tree depth. The constructor derives it from the parent, and MarginLeft is computed
            /// from it only once, so a later change does not move the row.
            /// </summary>
            public int Level
            {
                get
                {
                    return _level;
                }
                set
                {
                    if (_level != value)
                    {
                        _level = value;
                        OnPropertyChanged("Level");
                    }
                }
            }
            public Brush Foreground
            {
                get
                {
                    return _foreground;
                }
                set
                {
                    if (_foreground != value)
                    {
                        _foreground = value;
                        OnPropertyChanged("Foreground");
                    }
                }
            }
            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    if (_background != value)
                    {
                        _background = value;
                        OnPropertyChanged("Background");
                    }
                }
            }
            /// <summary>
            /// Takes a new raw read. It colours the row by change, stores the bits and rebuilds the
            /// hex text, whose digit count is Bytes*4 capped at 16. Example: Bytes 2 gives 'X8', so
            /// 0x1234 shows '00001234'; Bytes 4 or more gives 16 digits, and composites and
            /// pointers always use 8 digits.
            /// </summary>
            public ulong Value
            {
                get
                {
                    return _Value;
                }
                set
                {
                    // From the second read on, red marks a changed raw value and blue a repeat of
                    // the same one. Brushes are compared by reference, so the Foreground setter
                    // notifies only when the colour really switches.
                    if (!_initialState) // not first update this property
                    {
                        if(_Value != value)
                        {
                            this.Foreground = System.Windows.Media.Brushes.Red;
                        }
                        else
                        {
                            this.Foreground = System.Windows.Media.Brushes.Blue;
                        }
                    }
                    // Cleared before the value is stored, so only the very first assignment skips
                    // the colouring.
                    _initialState = false;

                    this._Value = value;
                    int num = (int)Math.Min(this.Bytes * 4, 16);
                    if(VarType == "S" || VarType == "U") // is Enum or struct
                    {
                        num = 8;
                    }
                    if (this.IsPointer)
                    {
                        num = 8; // is a pointer
                    }
                    // The hex text is refreshed before the Value notification, so Value handlers
                    // already see the matching hex.
                    ValueHexText = this._Value.ToString("X" + num.ToString());
                    OnPropertyChanged("Value");
                }
            }
            /// <summary>
            /// Display text supplied by the reader. Composites get braces around it. For bitfields
            /// the supplied text is replaced by the bits of the current raw Value, so Value must be
            /// assigned first. Example: Value 0xB4, BitOffset 2, BitLen 3 gives
            /// (0xB4&gt;&gt;2)&amp;7 = 0x2D&amp;7 = 5.
            /// </summary>
            public string ValueText
            {
                get { return this._ValueText; }
                set
                {
                    // For composites the raw text is wrapped, e.g. 'a=1' becomes '{a=1}'.
                    if (VarType == "S" || VarType == "U") // is Enum or struct
                    {
                        _ValueText = "{" + value + "}";
                    }
                    else
                    {
                        if (BitLen != 0)
                        {
                            // Bits come from _Value, not from the text argument.
                            _ValueText = GetBits(this._Value, BitOffset, BitLen).ToString();
                        }
                        else
                        {
                            _ValueText = value;
                        }
                    } 

                    // Raised on every assignment, even when the text is unchanged, so each read
                    // refreshes bound text.
                    OnPropertyChanged("ValueText");
                    OnPropertyChanged("ValueState");
                }
            }
            /// <summary>
            /// Hex text set by the Value setter. The change test compares the incoming text with
            /// the stored one, so for composites, whose stored text carries braces, every
            /// assignment rewraps and notifies again.
            /// </summary>
            public string ValueHexText
            {
                get { return this._ValueHexText; }
                set
                {
                    if(_ValueHexText != value)
                    {
                        if (VarType == "S" || VarType == "U") // is Enum or struct
                            _ValueHexText = "{" + value + "}";
                        else
                            _ValueHexText = value;
                        OnPropertyChanged("ValueHexText");
                        OnPropertyChanged("ValueState");
                    }
                }
            }
            /// <summary>
            /// Hover text for the row, notified only when it changes.
            /// </summary>
            public string ToolTip
            {
                get { return _toolTip; }
                set
                {
                    if (_toolTip != value)
                    {
                        _toolTip = value;
                        OnPropertyChanged("ToolTip");
                    }
                }
            }
            
            /// <summary>
            /// Expansion flag for the tree; this class only stores it and notifies.
            /// </summary>
            public bool IsExpand
            {
                get
                {
                    return _isExpand;
                }
                set
                {
                    if (_isExpand != value)
                    {
                        _isExpand = value;
                        OnPropertyChanged("IsExpand");
                    }
                }
            }
            /// <summary>
            /// Incremented by each child's constructor, so it counts children parsed with this
            /// parent, not items in Child.
            /// </summary>
            public int ChildCount
            {
                get
                {
                    return _childCount;
                }
                set
                {
                    if (_childCount != value)
                    {
                        _childCount = value;
                        OnPropertyChanged("ChildCount");
                    }
                }
            }

            /// <summary>
            /// Row visibility, separate from IsParent, which only governs the expander.
            /// </summary>
            public Visibility IsVisible
            {
                get
                {
                    return _isVisible;
                }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        OnPropertyChanged("IsVisible");
                    }
                }
            }
            /// <summary>
            /// Visible for expandable rows and Hidden otherwise. It starts Collapsed until a valid
            /// record is parsed.
            /// </summary>
            public Visibility IsParent
            {
                get
                {
                    return _isParent;
                }
                set
                {
                    if (_isParent != value)
                    {
                        _isParent = value;
                        OnPropertyChanged("IsParent");
                    }
                }
            }

            // Gets the specified number of bits from value starting at start.
            private ulong GetBits(ulong value, int start, int length)
            {
                // Shifts the field down to bit 0, then shifts left and back right by 64-length to
                // clear every bit above the field.
                ulong result = (ulong)0;
                // Example: start 4, length 4 on 0xABCD. 0xABCD>>4 is 0xABC, <<60 leaves
                // 0xC000000000000000, and >>60 gives 0xC.
                result = value >> start;
                result <<= 64 - length;
                result >>= 64 - length;

                return result;
            }
        }

        /* ************************************************************************************************
        * class CommandInfo
        * ************************************************************************************************/
        public class CommandInfo : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Statistics for one command exchange. UpdateTxd and UpdateRxd update the per-frame
            /// and running totals, and the error helpers append text to ErrorInfo. Every setter
            /// below raises only on a real change.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            private string _command = "";
            /// <summary>
            /// Command label this record tracks; stored and notified only.
            /// </summary>
            public string Command
            {
                get { return _command; }
                set
                {
                    if (_command != value)
                    {
                        _command = value;
                        OnPropertyChanged("Command");
                    }
                }
            }

            private string _txdHex;
            /// <summary>
            /// Last sent frame as space-separated hex; bytes {0x01, 0xA0} become '01 A0'.
            /// </summary>
            public string TxHex
            {
                get { return _txdHex; }
                set
                {
                    if (_txdHex != value)
                    {
                        _txdHex = value;
                        OnPropertyChanged("TxHex");
                    }
                }
            }

            private string _rxdHex;
            /// <summary>
            /// Last received frame in the same hex form. A failed reply leaves the previous text.
            /// </summary>
            public string RxHex
            {
                get { return _rxdHex; }
                set
                {
                    if (_rxdHex != value)
                    {
                        _rxdHex = value;
                        OnPropertyChanged("RxHex");
                    }
                }
            }

            private int _settingStatus;
            /// <summary>
            /// Status value kept for display; UpdateSetStatus takes its code as an argument and
            /// does not read this.
            /// </summary>
            public int SettingStatus
            {
                get { return _settingStatus; }
                set
                {
                    if (_settingStatus != value)
                    {
                        _settingStatus = value;
                        OnPropertyChanged("SettingStatus");
                    }
                }
            }

            private List<string> _errorInfo = new List<string>();
            /// <summary>
            /// Rolling log of timestamped receive failures and status texts. Replacing the list
            /// notifies, but Add and RemoveAt do not, because List raises no change events, so
            /// views must be refreshed another way to see new entries.
            /// </summary>
            public List<string> ErrorInfo
            {
                get { return _errorInfo; }
                set
                {
                    if (_errorInfo != value)
                    {
                        _errorInfo = value;
                        OnPropertyChanged("ErrorInfo");
                    }
                }
            }
            private List<string> _setStatusDescription = new List<string>();
            /// <summary>
            /// Indexed by status code in UpdateSetStatus. Entry 0 is never appended, because only
            /// codes above 0 are looked up.
            /// </summary>
            public List<string> SetStatusDescription
            {
                get { return _setStatusDescription; }
                set
                {
                    if (_setStatusDescription != value)
                    {
                        _setStatusDescription = value;
                        OnPropertyChanged("SetStatusDescription");
                    }
                }
            }



            private int _responseTime = 0;
            /// <summary>
            /// Time of the latest reply, in whatever unit the caller passes to UpdateRxd.
            /// </summary>
            public int ResponseTime
            {
                get { return _responseTime; }
                set
                {
                    if (_responseTime != value)
                    {
                        _responseTime = value;
                        OnPropertyChanged("ResponseTime");
                    }
                }
            }
            private int _responseTimeMax = 0;
            /// <summary>
            /// Largest time passed to UpdateRxd since creation; nothing here resets it.
            /// </summary>
            public int ResponseTimeMax
            {
                get { return _responseTimeMax; }
                set
                {
                    if (_responseTimeMax != value)
                    {
                        _responseTimeMax = value;
                        OnPropertyChanged("ResponseTimeMax");
                    }
                }
            }
            private int _txBytes = 0;
            /// <summary>
            /// Length of the last sent frame; the running sum is kept in TotalTxBytes.
            /// </summary>
            public int TxBytes
            {
                get { return _txBytes; }
                set
                {
                    if (_txBytes != value)
                    {
                        _txBytes = value;
                        OnPropertyChanged("TxBytes");
                    }
                }
            }
            private int _rxBytes = 0;
            /// <summary>
            /// Length of the last received frame.
            /// </summary>
            public int RxBytes
            {
                get { return _rxBytes; }
                set
                {
                    if (_rxBytes != value)
                    {
                        _rxBytes = value;
                        OnPropertyChanged("RxBytes");
                    }
                }
            }
            private int _txCount = 0;
            /// <summary>
            /// Sent-frame count. It grows only for non-null frames.
            /// </summary>
            public int TxCount
            {
                get { return _txCount; }
                set
                {
                    if (_txCount != value)
                    {
                        _txCount = value;
                        OnPropertyChanged("TxCount");
                    }
                }
            }
            private int _rxCount = 0;
            /// <summary>
            /// Count of non-null replies. Failures go to ErrorCount instead.
            /// </summary>
            public int RxCount
            {
                get { return _rxCount; }
                set
                {
                    if (_rxCount != value)
                    {
                        _rxCount = value;
                        OnPropertyChanged("RxCount");
                    }
                }
            }
            private int _errorCount = 0;
            /// <summary>
            /// Failures from UpdateRxd and UpdateErrorCount together.
            /// </summary>
            public int ErrorCount
            {
                get { return _errorCount; }
                set
                {
                    if (_errorCount != value)
                    {
                        _errorCount = value;
                        OnPropertyChanged("ErrorCount");
                    }
                }
            }

            private int _totalTime = 0;
            /// <summary>
            /// Sum of all response times, failures included. It is an int, so unchecked addition
            /// wraps to negative after int.MaxValue.
            /// </summary>
            public int TotalTime
            {
                get { return _totalTime; }
                set
                {
                    if (_totalTime != value)
                    {
                        _totalTime = value;
                        OnPropertyChanged("TotalTime");
                    }
                }
            }
            private int _totalTxBytes = 0;
            /// <summary>
            /// Running total of sent bytes, same int range as TotalTime.
            /// </summary>
            public int TotalTxBytes
            {
                get { return _totalTxBytes; }
                set
                {
                    if (_totalTxBytes != value)
                    {
                        _totalTxBytes = value;
                        OnPropertyChanged("TotalTxBytes");
                    }
                }
            }
            private int _totalRxBytes = 0;
            /// <summary>
            /// Running total of received bytes.
            /// </summary>
            public int TotalRxBytes
            {
                get { return _totalRxBytes; }
                set
                {
                    if (_totalRxBytes != value)
                    {
                        _totalRxBytes = value;
                        OnPropertyChanged("TotalRxBytes");
                    }
                }
            }

            /// <summary>
            /// Records one sent frame: hex text, its length, the running byte total and the frame
            /// count. Example: a 6-byte frame after 10 earlier bytes sets TxBytes 6 and
            /// TotalTxBytes 16 and adds 1 to TxCount. A null frame changes nothing.
            /// </summary>
            public void UpdateTxd(byte[] txd ,string error = "")
            {
                if (txd != null)
                {
                    TxHex = BitConverter.ToString(txd).Replace('-', ' ');
                    TxBytes = txd.Length;
                    TotalTxBytes += TxBytes;
                    TxCount++;
                }
            }
            /// <summary>
            /// Records one reply. The time is always counted, even for a failure. A non-null frame
            /// is logged like UpdateTxd; a null frame appends the error text with an hh:mm:ss.fff
            /// stamp and adds one to ErrorCount.
            /// </summary>
            public void UpdateRxd(byte[] rxd, int time, string error = "")
            {

                ResponseTime = time;
                // Example: a maximum of 15 and a new time of 9 keeps 15; a time of 22 raises it to
                // 22.
                ResponseTimeMax = Math.Max(_responseTimeMax, time);
                TotalTime += time;

                if (rxd != null)
                {
                    RxHex = BitConverter.ToString(rxd).Replace('-', ' ');
                    RxBytes = rxd.Length;
                    TotalRxBytes += RxBytes;
                    RxCount++;
                }
                else
                {
                    // Trims before adding, so the log never exceeds 21 entries: at 21 the oldest
                    // is dropped and the new one brings it back to 21.
                    if (ErrorInfo.Count > 20)
                        ErrorInfo.RemoveAt(0);

                    ErrorInfo.Add(DateTime.Now.ToString("hh:mm:ss.fff") + " " + error);
                    ErrorCount++;
                }
            }
            /// <summary>
            /// Counts a failure without adding any log text.
            /// </summary>
            public void UpdateErrorCount()
            {
                ErrorCount++;
            }
            /// <summary>
            /// Appends the description for a nonzero status code to ErrorInfo. Code 0, negative
            /// codes and codes past the description list add nothing. This append does not trim the
            /// log and does not change ErrorCount.
            /// </summary>
            public void UpdateSetStatus(int status)
            {
                if (status > 0)
                {
                    if (status < SetStatusDescription.Count)
                    {
                        ErrorInfo.Add(SetStatusDescription[status]);
                    }
                }
            }
        }

        /* ************************************************************************************************
        *090.DEVICE INFORMATION
        * 090.01控制模式
        * ************************************************************************************************/
        public class DevCtrlMode : INotifyPropertyChanged
        {
            /// <summary>
            /// Declared in order so that each member's value equals the raw mode number decoded in
            /// Update (NM 0 to CST 10). DevCiA402Sta.Update casts the raw mode straight to this
            /// enum, so the order must not change.
            /// </summary>
            public enum CTRLMODE
            {
                NM,
                PP,
                VL,
                PV,
                PT,
                Reserved,
                HM,
                IP,
                CSP,
                CSV,
                CST,
                UNDEFINED
            }
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged when a handler is attached; Mode and Description call it only
            /// on real changes.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            private CTRLMODE _mode;
            /// <summary>
            /// Decoded operation mode. UNDEFINED covers every number Update does not list.
            /// </summary>
            public CTRLMODE Mode
            {
                get { return _mode; }
                set
                {
                    if (_mode != value)
                    {
                        _mode = value;
                        OnPropertyChanged("Mode");
                    }
                }
            }

            private string _description;
            /// <summary>
            /// English description paired with Mode; both are always assigned together by Update.
            /// </summary>
            public string Description
            {
                get { return _description; }
                set
                {
                    if (_description != value)
                    {
                        _description = value;
                        OnPropertyChanged("Description");
                    }
                }
            }

            /// <summary>
            /// Decodes a raw operation-mode number into Mode and a description. 5 maps to Reserved,
            /// and anything outside 0 to 10, negatives included, maps to UNDEFINED. Example: 8
            /// gives CSP and the cyclic sync position text.
            /// </summary>
            public void Update(int value)
            {
                switch (value)
                {
                    case 0:
                        Mode = CTRLMODE.NM;
                        Description = "(NM) No mode change/no mode assigned";
                        break;
                    case 1:
                        Mode = CTRLMODE.PP;
                        Description = "(PP) Profile position mode";
                        break;
                    case 2:
                        Mode = CTRLMODE.VL;
                        Description = "(VL) Velocity mode";
                        break;
                    case 3:
                        Mode = CTRLMODE.PV;
                        Description = "(PV) Profile velocity mode";
                        break;
                    case 4:
                        Mode = CTRLMODE.PT;
                        Description = "(PT) Torque profile mode";
                        break;
                    case 5:
                        Mode = CTRLMODE.Reserved;
                        Description = "Reserved";
                        break;
                    case 6:
                        Mode = CTRLMODE.HM;
                        Description = "(HM) Homing mode";
                        break;
                    case 7:
                        Mode = CTRLMODE.IP;
                        Description = "(IP) Interpolated position mode";
                        break;
                    case 8:
                        Mode = CTRLMODE.CSP;
                        Description = "(CSP) Cyclic sync position mode";
                        break;
                    case 9:
                        Mode = CTRLMODE.CSV;
                        Description = "(CSV) Cyclic sync velocity mode";
                        break;
                    case 10:
                        Mode = CTRLMODE.CST;
                        Description = "(CST) Cyclic sync torque mode";
                        break;
                    default:
                        Mode = CTRLMODE.UNDEFINED;
                        Description = "Undefined";
                        break;
                }
            }
        }

        /* ************************************************************************************************
        * class DevCiA402Sta.cs
        * 090.04伺服运行状态
        * ************************************************************************************************/
        public class DevCiA402Sta : INotifyPropertyChanged
        {
            /// <summary>
            /// Each two-member enum decodes one status bit: bit value 0 gives the first member and
            /// 1 the second, so member order carries the bit's meaning.
            /// </summary>
            public enum POWER
            {
                掉电,
                上电
            }

            public enum ALARM
            {
                未发生警告,
                发生警告
            }

            public enum MOTOR
            {
                未出力,
                出力中
            }

            public enum REMOTE
            {
                NotProcessed,
                Processed
            }

            public enum TARGET
            {
                未完成,
                完成
            }

            public enum LIMIT
            {
                未限幅,
                限幅中
            }

            /// <summary>
            /// Backing fields for the decoded status word. All start at their first member, the
            /// bit-0 meaning, until Update runs.
            /// </summary>
            private POWER _power;
            private ALARM _alarm;
            private MOTOR _motor;
            private REMOTE _remote;
            private TARGET _target;
            private LIMIT _limit;
            private string _modeStatus;
            /// <summary>
            /// Holds the status word masked with 0x6F.
            /// </summary>
            private int _stateMachine;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Bit 4 of the status word; notifies only on change.
            /// </summary>
            public POWER Power
            {
                get
                {
                    return _power;
                }
                set
                {
                    if (_power != value)
                    {
                        _power = value;
                        OnPropertyChanged("Power");
                    }
                }
            }

            /// <summary>
            /// Unlike the other flags, this setter notifies on every Update, even when bit 7 is
            /// unchanged.
            /// </summary>
            public ALARM Alarm
            {
                get
                {
                    return _alarm;
                }
                set
                {
                    _alarm = value;
                    OnPropertyChanged("Alarm");
                }
            }
            /// <summary>
            /// Bit 8 of the status word.
            /// </summary>
            public MOTOR Motor
            {
                get
                {
                    return _motor;
                }
                set
                {
                    if (_motor != value)
                    {
                        _motor = value;
                        OnPropertyChanged("Motor");
                    }
                }
            }
            /// <summary>
            /// Bit 9 of the status word.
            /// </summary>
            public REMOTE Remote
            {
                get
                {
                    return _remote;
                }
                set
                {
                    if (_remote != value)
                    {
                        _remote = value;
                        OnPropertyChanged("Remote");
                    }
                }
            }
            /// <summary>
            /// Bit 10 of the status word.
            /// </summary>
            public TARGET Target
            {
                get
                {
                    return _target;
                }
                set
                {
                    if (_target != value)
                    {
                        _target = value;
                        OnPropertyChanged("Target");
                    }
                }
            }
            /// <summary>
            /// Bit 11 of the status word.
            /// </summary>
            public LIMIT Limit
            {
                get
                {
                    return _limit;
                }
                set
                {
                    if (_limit != value)
                    {
                        _limit = value;
                        OnPropertyChanged("Limit");
                    }
                }
            }
            /// <summary>
            /// Localized text built from bits 12 and 13, whose meaning depends on the control mode
            /// passed to Update.
            /// </summary>
            public String ModeStatus
            {
                get
                {
                    return _modeStatus;
                }
                set
                {
                    if (_modeStatus != value)
                    {
                        _modeStatus = value;
                        OnPropertyChanged("ModeStatus");
                    }
                }
            }

            /// <summary>
            /// Notified only when the masked bits change.
            /// </summary>
            public int StateMachine
            {
                get
                {
                    return _stateMachine;
                }
                set
                {
                    if (_stateMachine != value)
                    {
                        _stateMachine = value;
                        OnPropertyChanged("StateMachine");
                    }
                }
            }

            /// <summary>
            /// Decodes one status word. Bits 4 and 7 to 11 become the flag enums, bits 12 and 13
            /// become a mode-specific text, and the masked state bits go to StateMachine. ctrlMode
            /// must be the raw mode number in the same numbering as DevCtrlMode.Update, e.g. 3 for
            /// PV.
            /// </summary>
            public void Update(int value, int ctrlMode)
            {
                int statusValue = 0;
                int statusError = 0;
                try
                {
                    //_p00441_bits[4]
                    Power = (POWER)((value >> 4) & 1);
                    //_p00441_bits[7]
                    Alarm = (ALARM)((value >> 7) & 1);
                    //_p00441_bits[8]
                    Motor = (MOTOR)((value >> 8) & 1);
                    //_p00441_bits[9]
                    Remote = (REMOTE)((value >> 9) & 1);
                    //_p00441_bits[10]
                    Target = (TARGET)((value >> 10) & 1);
                    //_p00441_bits[11]
                    Limit = (LIMIT)((value >> 11) & 1);

                    // Example: 0x1637 sets bits 0, 1, 2, 4, 5, 9, 10 and 12. That gives Power 1,
                    // Alarm 0, Motor 0, Remote 1, Target 1, Limit 0, statusValue 1 and statusError
                    // 0, and StateMachine becomes 0x1637 & 0x6F = 0x27.
                    statusValue = (value >> 12) & 1;
                    statusError = (value >> 13) & 1;

                    // PV, HM and CSP report both flags in the text; CSV and CST report only bit
                    // 12. Every other mode, including numbers that are not enum members, clears
                    // the text. Casting an int to an enum never throws.
                    switch ((DevCtrlMode.CTRLMODE)ctrlMode)
                    {
                        case DevCtrlMode.CTRLMODE.PV:
                            ModeStatus = (statusValue == 1 ? Properties.Res.Helper.电机处于静止中 : Properties.Res.Helper.电机处于旋转中) + ", "
                                       + (statusError == 1 ? Properties.Res.Helper.发生速度跟踪错误 : Properties.Res.Helper.未发生速度跟踪错误);
                            break;
                        case DevCtrlMode.CTRLMODE.HM:
                            ModeStatus = (statusValue == 1 ? Properties.Res.Helper.原点已寻找到 : Properties.Res.Helper.原点尚未寻找到) + ", "
                                       + (statusError == 1 ? Properties.Res.Helper.寻原点发生错误 : Properties.Res.Helper.寻原点未发生错误);
                            break;
                        case DevCtrlMode.CTRLMODE.CSP:
                            ModeStatus = (statusValue == 1 ? Properties.Res.Helper.位置目标值有效 : Properties.Res.Helper.位置目标值无效) + ", "
                                       + (statusError == 1 ? Properties.Res.Helper.发生位置跟踪错误 : Properties.Res.Helper.未发生位置跟踪错误);
                            break;
                        case DevCtrlMode.CTRLMODE.CSV:
                            ModeStatus = statusValue == 1 ? Properties.Res.Helper.速度目标值有效 : Properties.Res.Helper.速度目标值无效;
                            break;
                        case DevCtrlMode.CTRLMODE.CST:
                            ModeStatus = statusValue == 1 ? Properties.Res.Helper.转矩目标值有效 : Properties.Res.Helper.转矩目标值无效;
                            break;
                        default:
                            ModeStatus = "";
                            break;
                    }

                    // 0x6F keeps bits 0 to 3, 5 and 6 and drops bit 4, which Power already
                    // reports.
                    StateMachine = value & 0x6f;
                }
                catch
                {

                }
            }
        }

        /*********************************************************************************
        * class Trace
        * Trace信息
        ********************************************************************************/
        public class TraceData
        {
            /// <summary>
            /// Sampling period. It stays 0 until a value in the accepted range is assigned.
            /// </summary>
            private double _simpleT = 0;                    // 采样时间
            /// <summary>
            /// Fixed capacity of 16 for the per-channel arrays, independent of the channel count
            /// given to the constructor, which sizes only ChannelValue.
            /// </summary>
            private const byte _channelCount = 16;          // 支持跟踪变量默认个数

            /// <summary>
            /// One flag per channel in a fixed 16-slot array.
            /// </summary>
            public bool[] ByAddress { get; } = new bool[_channelCount];                // 通道变量根据通道进行赋值
            /// <summary>
            /// Data type per channel, 16 slots whatever the channel count.
            /// </summary>
            public Enums.DEBUG_TYPE[] ChannelDataType { get; } = new Enums.DEBUG_TYPE[_channelCount];      // 每个通道的类型
            /// <summary>
            /// Byte length per channel, 16 slots.
            /// </summary>
            public int[] DataSize { get; } = new int[_channelCount];                   // 每个通道的字节长度
            /// <summary>
            /// Raw integers as first read; starts empty.
            /// </summary>
            public List<int> OriginalValue { get; } = new List<int>();          // 最开始读取到的值
            /// <summary>
            /// One sample list per channel, sized by the constructor. Indexing past that count
            /// throws even though the other arrays have 16 slots.
            /// </summary>
            public List<double>[] ChannelValue { get; }          // 每个通道的跟踪值
            /// <summary>
            /// Channel names; starts empty and is not tied to the channel count.
            /// </summary>
            public List<string> ChannelName { get; } = new List<string>();       // 每个通道的名字

            /*********************************************************************************
            * 构造函数
            * channel：通道数
            ********************************************************************************/
            public TraceData(int channel)
            {
                // Every list is created up front so callers can Add to any channel without null
                // checks. A negative channel count throws OverflowException here, and 0 leaves an
                // empty array.
                ChannelValue = new List<double>[channel];
                for (int i = 0; i != channel; i++)
                {
                    ChannelValue[i] = new List<double>();
                }
            }

            /*********************************************************************************
            * 采样周期
            ********************************************************************************/
            public double SimpleT
            {
                get
                {
                    return _simpleT;
                }
                set
                {
                    if (_simpleT != value)
                    {
                        // Values outside the open interval 0 to 65535 are dropped without error
                        // and the old period is kept; assigning 0 or 70000 leaves it unchanged.
                        if (0 < value && value < 65535)
                        {
                            _simpleT = value;
                        }
                    }
                }
            }
        }

        /*********************************************************************************
         * class TraceFault
         * 故障记录相关信息
        ********************************************************************************/
        public class TraceFault
        {
            /// <summary>
            /// Sampling period for fault records; 0 until a value in range is assigned.
            /// </summary>
            private double _simpleT = 0;                    // 采样时间

            /// <summary>
            /// Raw integers as first read.
            /// </summary>
            public List<int> OriginalValue { get; } = new List<int>();          // 最开始读取到的值
            /// <summary>
            /// A public field, not a property, with two more lists than channels. With the 16
            /// channels DorveDorData uses, indices 0 to 17 are valid.
            /// </summary>
            public List<double>[] ChannelValue;          // 每个通道的跟踪值
            /// <summary>
            /// Channel names; starts empty.
            /// </summary>
            public List<string> ChannelName { get; } = new List<string>();       // 每个通道的名字

            public TraceFault(int channel)
            {
                // Each list is created here, so none of the channel + 2 slots is null.
                ChannelValue = new List<double>[channel + 2];
                for (int i = 0; i < channel + 2; i++)
                {
                    ChannelValue[i] = new List<double>();
                }
            }
            /*********************************************************************************
            * 采样周期
            ********************************************************************************/
            public double SimpleT
            {
                get
                {
                    return _simpleT;
                }
                set
                {
                    if (_simpleT != value)
                    {
                        // Narrower than TraceData: only periods strictly between 0 and 500 are
                        // accepted, so 500 itself is rejected.
                        if (0 < value && value < 500)
                        {
                            _simpleT = value;
                        }
                    }
                }
            }
        }

        /*********************************************************************************
        * 000组控制参数
        * class: ServoParameter
        ********************************************************************************/
        public class ServoParameter : DriveMaster.ViewModelBase
        {
            /// <summary>
            /// Decoded attribute word of one servo parameter. Inside ServoParameter it hides the
            /// outer Property class. Only DefaultVersion notifies; the other members are plain
            /// auto-properties.
            /// </summary>
            public class Property
            {
                // Declare the event
                public event PropertyChangedEventHandler PropertyChanged;

                /// <summary>
                /// Used only by the DefaultVersion setter.
                /// </summary>
                public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }
                }
                /// <summary>
                /// Unpacks the 32-bit attribute word. Bits 0 to 2 give the axis, 3 and 4 the mask
                /// type, 5 to 15 the address, 16 to 19 the data type, 20 read/write, 21
                /// 'SV-ON'/'SV-OFF', 22 one of two Effect texts, 23 Restore, 27 the SDO flag and 28
                /// to 31 the default version. Bits 24 to 26 are not read, and the priority comes
                /// from the caller.
                /// </summary>
                public Property(uint value, Enums.PRO_PRIORITY pRO)
                {
                    // Example: 0x20530211 gives axis 1, mask type 2, address 16, data type 3, 'RW'
                    // (bit 20), 'SV-OFF', the first Effect text (bit 22), Restore 'N', SDO 'N' and
                    // default version 2.
                    AxisNumber = (int)(value & 0x07);
                    MaskType = (Enums.SVR_MASKTYPE)(int)((value >> 3) & 0x03);
                    Address = (int)(value >> 5) & 0x7ff;
                    DataType = (Enums.SVR_DATATYPE)(int)((value >> 16) & 0x0f);
                    // Only 'RW' or 'RO' is produced here, although ServoParameter.Update also
                    // accepts 'Y' when choosing an icon.
                    RW = ((value >> 20) & 1) == 1 ? "RW" : "RO";
                    WrSvrOn = ((value >> 21) & 1) == 1 ? "SV-ON" : "SV-OFF";
                    // The text is a localized resource, so later comparisons against it use the
                    // same resource and not a literal.
                    Effect = ((value >> 22) & 1) == 1 ? Properties.Res.Helper.立即 : Properties.Res.Helper.重上电;
                    Restore = ((value >> 23) & 1) == 1 ? "Y" : "N";
                    // Priority is not in the attribute word; it is supplied by the caller.
                    UserPriority = pRO;
                    ValueChangedBySdo = ((value >> 27) & 1) == 1 ? "Y" : "N"; ;
                    // Shifting a uint right by 28 leaves only 4 bits, so the version is 0 to 15.
                    DefaultVersion = (int)(value >> 28) & 0x0f;
                }
                public int AxisNumber { get; set; }
                public Enums.SVR_MASKTYPE MaskType { get; set; }
                public int Address { get; set; }
                public Enums.SVR_DATATYPE DataType { get; set; }

                public string RW { get; set; }
                public string WrSvrOn { get; set; }
                public string Effect { get; set; }

                public string Restore { get; set; }
                public Enums.PRO_PRIORITY UserPriority { get; set; }

                public string ValueChangedBySdo { get; set; }

                private int _defaultVersion;
                /// <summary>
                /// The only member of this class that raises PropertyChanged, and only on a real
                /// change.
                /// </summary>
                public int DefaultVersion
                {
                    get { return _defaultVersion; }
                    set
                    {
                        // Assert
                        if (_defaultVersion != value)
                        {
                            // Store
                            _defaultVersion = value;
                            // Call
                            OnPropertyChanged("DefaultVersion");
                        }
                    }
                }


            }

            /// <summary>
            /// Two display names, created empty by the constructor.
            /// </summary>
            public String[] Name { get; set; }
            /// <summary>
            /// Plain number with no notification; the decoded parameter address lives in
            /// Attribute.Address.
            /// </summary>
            public Int32 Address { get; set; }
            /// <summary>
            /// Little-endian bytes of the low 32 bits of Value, refreshed only when Value changes.
            /// MonitorData reads byte 1 of the parameters with Index 17 and 18 to choose encoder
            /// fault entries.
            /// </summary>
            public byte[] ByteSet { get; } = new byte[4];

            private bool _setTag = false;
            private bool _isCheckedDataGridItem = false;
            /// <summary>
            /// Null until a write result is assigned.
            /// </summary>
            private Boolean? _IsWriteOk = null;
            private bool _isEnableCheck = true;
            private bool _isVisibility = true;
            /// <summary>
            /// Starts as NULL, the uncoloured state.
            /// </summary>
            private Enums.PRM_DIFF_CODE _different = Enums.PRM_DIFF_CODE.NULL;
            private bool _hasModified = false;
            private long _value = 0;
            private string _valueText = "0";
            private Int64 _defaultValue = 0;
            private string _defaultValueText = "0";
            private Int64 _minimumValue = 0;
            private string _minimumValueText = "0";
            private Int64 _maximumValue = 0;
            private string _maximumValueText = "0";
            /// <summary>
            /// Default attribute decoded from 0 with normal priority, so ValueToText has a mask
            /// type before Update supplies the real one.
            /// </summary>
            private Property _attribute = new Property(0, Enums.PRO_PRIORITY.普通用户);
            private string _unitText = "";
            /// <summary>
            /// Option texts, replaced as a whole through the Items setter.
            /// </summary>
            private ObservableCollection<string> _Items = new ObservableCollection<string>();
            private string _ToolTip = null;
            private Brush _versionForeground = System.Windows.Media.Brushes.Black;
            private Brush _valueForeground = System.Windows.Media.Brushes.Black;
            private Brush _background = System.Windows.Media.Brushes.White;
            private Brush _setStateColorValue = System.Windows.Media.Brushes.Black;
            private Brush _setStateColorMaximum = System.Windows.Media.Brushes.Black;
            private Brush _setStateColorMinimum = System.Windows.Media.Brushes.Black;
            private Brush _setStateColorDefaultValue = System.Windows.Media.Brushes.Black;

            /// <summary>
            /// Names and byte descriptions start as empty strings, never null.
            /// </summary>
            public ServoParameter()
            {
                Name = new string[2] { String.Empty, String.Empty };
                ByteDescription = new string[4] { String.Empty, String.Empty, String.Empty, String.Empty };
            }

            /// <summary>
            /// Notifies on every assignment, so writing the same result again still refreshes the
            /// view.
            /// </summary>
            public Boolean? IsWriteOk
            {
                get => _IsWriteOk;
                set
                {
                    _IsWriteOk = value;
                    OnPropertyChanged("IsWriteOk");
                }
            }

            /// <summary>
            /// Stored flag; notifies only on change.
            /// </summary>
            public bool SetTag
            {
                get
                {
                    return _setTag;
                }
                set
                {
                    if (_setTag != value)
                    {
                        _setTag = value;
                        OnPropertyChanged("SetTag");
                    }
                }
            }

            /// <summary>
            /// Row check-box state, notified only on change.
            /// </summary>
            public bool IsCheckedDataGridItem
            {
                get
                {
                    return _isCheckedDataGridItem;
                }
                set
                {
                    if (_isCheckedDataGridItem != value)
                    {
                        _isCheckedDataGridItem = value;
                        OnPropertyChanged("IsCheckedDataGridItem");
                    }
                }
            }

            /// <summary>
            /// Whether the check box is usable, notified only on change.
            /// </summary>
            public bool IsEnableCheck
            {
                get
                {
                    return _isEnableCheck;
                }
                set
                {
                    if (_isEnableCheck != value)
                    {
                        _isEnableCheck = value;
                        OnPropertyChanged("IsEnableCheck");
                    }
                }
            }

            /// <summary>
            /// Row visibility flag, notified only on change.
            /// </summary>
            public bool IsVisibility
            {
                get
                {
                    return _isVisibility;
                }
                set
                {
                    if (_isVisibility != value)
                    {
                        _isVisibility = value;
                        OnPropertyChanged("IsVisibility");
                    }
                }
            }

            /// <summary>
            /// Comparison outcome against another parameter set, and changing it recolours the row.
            /// VALUE paints red value text on light yellow, VER red version text on pink, VALUE_VER
            /// both red on pink, and NULL restores white with black text.
            /// </summary>
            public Enums.PRM_DIFF_CODE Different
            {
                get { return _different; }
                set
                {
                    if (_different != value)
                    {
                        _different = value;
                        switch (_different)
                        {
                            case Enums.PRM_DIFF_CODE.NULL:
                                Background = System.Windows.Media.Brushes.White;
                                VersionForeground = System.Windows.Media.Brushes.Black;
                                ValueForeground = System.Windows.Media.Brushes.Black;
                                break;
                            case Enums.PRM_DIFF_CODE.VALUE:
                                Background = System.Windows.Media.Brushes.LightYellow;
                                VersionForeground = System.Windows.Media.Brushes.Black;
                                ValueForeground = System.Windows.Media.Brushes.Red;
                                break;
                            case Enums.PRM_DIFF_CODE.VER:
                                Background = System.Windows.Media.Brushes.LightPink;
                                VersionForeground = System.Windows.Media.Brushes.Red;
                                ValueForeground = System.Windows.Media.Brushes.Black;
                                break;
                            case Enums.PRM_DIFF_CODE.VALUE_VER:
                                Background = System.Windows.Media.Brushes.LightPink;
                                VersionForeground = System.Windows.Media.Brushes.Red;
                                ValueForeground = System.Windows.Media.Brushes.Red;
                                break;
                            // LOST changes only the background, so the text colours stay as the
                            // previous state left them.
                            case Enums.PRM_DIFF_CODE.LOST:
                                Background = System.Windows.Media.Brushes.LightGray;
                                break;
                        }
                        OnPropertyChanged("Different");
                    }
                }
            }
            /// <summary>
            /// The colouring below runs on every assignment, even an unchanged one. Setting false
            /// therefore wipes any Different colouring back to white and black without changing
            /// Different, and the next change of Different is needed to recolour.
            /// </summary>
            public bool HasModified
            {
                get
                {
                    return _hasModified;
                }
                set
                {
                    if (_hasModified != value)
                    {
                        _hasModified = value;
                        OnPropertyChanged("HasModified");
                    }
                    // Modified rows are light green with black text, which overrides any Different
                    // colouring until Different changes again.
                    if (_hasModified)
                    {
                        Background = System.Windows.Media.Brushes.LightGreen;
                        VersionForeground = System.Windows.Media.Brushes.Black;
                        ValueForeground = System.Windows.Media.Brushes.Black;
                    }
                    else
                    {
                        Background = System.Windows.Media.Brushes.White;
                        VersionForeground = System.Windows.Media.Brushes.Black;
                        ValueForeground = System.Windows.Media.Brushes.Black;
                    }

                }
            }
            /// <summary>
            /// Raw value as read from the drive. A change refreshes ByteSet and ValueText. Example:
            /// 0x1234 gives ByteSet 34 12 00 00.
            /// </summary>
            public long Value
            {
                get { return _value; }
                set
                {
                    if (_value != value)
                    {
                        _value = value;

                        // Access by byte for setting-in item
                        uint tmp = (uint)value;
                        // The uint conversion keeps only the low 32 bits of the long, so higher
                        // bits do not appear in ByteSet.
                        ByteSet[0] = (byte)(tmp & 0x00FF);
                        ByteSet[1] = (byte)((tmp & 0xFF00) >> 8);
                        ByteSet[2] = (byte)((tmp & 0xFF0000) >> 16);
                        ByteSet[3] = (byte)((tmp & 0xFF000000) >> 24);

                        // The text follows Attribute as it is at the moment of the change.
                        // Attribute must be assigned first, as Update does, or the text uses the
                        // default mask type.
                        ValueText = ValueToText(_value);
                        OnPropertyChanged("Value");
                    }
                }
            }

            /// <summary>
            /// Formatted current value; set through Value and notified on change.
            /// </summary>
            public string ValueText
            {
                get { return _valueText; }
                set
                {
                    if (_valueText != value)
                    {
                        _valueText = value;
                        OnPropertyChanged("ValueText");
                    }
                }
            }
            /// <summary>
            /// Like Value, but without a byte copy; the text is formatted with the current
            /// Attribute.
            /// </summary>
            public Int64 DefaultValue
            {
                get { return _defaultValue; }
                set
                {
                    if (_defaultValue != value)
                    {
                        _defaultValue = value;
                        DefaultValueText = ValueToText(_defaultValue);
                        OnPropertyChanged("DefaultValue");
                    }
                }
            }
            /// <summary>
            /// Formatted default value, notified on change.
            /// </summary>
            public string DefaultValueText
            {
                get { return _defaultValueText; }
                set
                {
                    if (_defaultValueText != value)
                    {
                        _defaultValueText = value;
                        OnPropertyChanged("DefaultValueText");
                    }
                }
            }

            /// <summary>
            /// Lower limit, formatted on change with the current Attribute.
            /// </summary>
            public Int64 MinimumValue
            {
                get { return _minimumValue; }
                set
                {
                    if (_minimumValue != value)
                    {
                        _minimumValue = value;
                        MinimumValueText = ValueToText(_minimumValue);
                        OnPropertyChanged("MinimumValue");
                    }
                }
            }
            /// <summary>
            /// Formatted lower limit.
            /// </summary>
            public string MinimumValueText
            {
                get { return _minimumValueText; }
                set
                {
                    if (_minimumValueText != value)
                    {
                        _minimumValueText = value;
                        OnPropertyChanged("MinimumValueText");
                    }
                }
            }
            /// <summary>
            /// Upper limit, formatted on change with the current Attribute.
            /// </summary>
            public Int64 MaximumValue
            {
                get { return _maximumValue; }
                set
                {
                    if (_maximumValue != value)
                    {
                        _maximumValue = value;
                        MaximumValueText = ValueToText(_maximumValue);
                        OnPropertyChanged("MaximumValue");
                    }
                }
            }
            /// <summary>
            /// Formatted upper limit.
            /// </summary>
            public string MaximumValueText
            {
                get { return _maximumValueText; }
                set
                {
                    if (_maximumValueText != value)
                    {
                        _maximumValueText = value;
                        OnPropertyChanged("MaximumValueText");
                    }
                }
            }

            /// <summary>
            /// Formats a value by mask type and data type. VALUE parameters print in decimal after
            /// truncating to the declared width; BYTES and BITS print hex with 4 digits for 16-bit
            /// types and 8 otherwise. Example: 65535 as INT16 VALUE shows '-1', and 0x1F as UINT16
            /// BITS shows '0x001F'. Any other mask type, or a VALUE parameter with none of the four
            /// data types, gives an empty string.
            /// </summary>
            private string ValueToText(long value)
            {
                string valueText = String.Empty;

                try
                {
                    switch (Attribute.MaskType)
                    {
                        case Enums.SVR_MASKTYPE.VALUE:
                            if (Attribute.DataType == Enums.SVR_DATATYPE.UINT16)
                                valueText = ((UInt16)value).ToString();
                            if (Attribute.DataType == Enums.SVR_DATATYPE.UINT32)
                                valueText = ((UInt32)value).ToString();
                            if (Attribute.DataType == Enums.SVR_DATATYPE.INT16)
                                valueText = ((Int16)value).ToString();
                            if (Attribute.DataType == Enums.SVR_DATATYPE.INT32)
                                valueText = ((Int32)value).ToString();
                            break;
                        case Enums.SVR_MASKTYPE.BYTES:
                        case Enums.SVR_MASKTYPE.BITS:
                            if (Attribute.DataType == Enums.SVR_DATATYPE.INT16 || Attribute.DataType == Enums.SVR_DATATYPE.UINT16)
                                valueText = "0x" + string.Format("{0:X4}", value);
                            else
                                valueText = "0x" + string.Format("{0:X8}", value);
                            break;
                    }
                }
                catch (Exception)
                {
                    // The casts are unchecked and do not throw, so this fallback is reached only
                    // when Attribute is null.
                    valueText = value.ToString();
                }
                return valueText;
            }

            /// <summary>
            /// Colour of the version text, driven by Different and HasModified.
            /// </summary>
            public Brush VersionForeground
            {
                get
                {
                    return _versionForeground;
                }
                set
                {
                    if (_versionForeground != value)
                    {
                        _versionForeground = value;
                        OnPropertyChanged("VersionForeground");
                    }
                }
            }
            /// <summary>
            /// Colour of the value text, driven by Different and HasModified.
            /// </summary>
            public Brush ValueForeground
            {
                get
                {
                    return _valueForeground;
                }
                set
                {
                    if (_valueForeground != value)
                    {
                        _valueForeground = value;
                        OnPropertyChanged("ValueForeground");
                    }
                }
            }

            /// <summary>
            /// Row background, driven by Different and HasModified.
            /// </summary>
            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    if (_background != value)
                    {
                        _background = value;
                        OnPropertyChanged("Background");
                    }
                }
            }

            /// <summary>
            /// Replacing the attribute does not reformat texts already produced, which is why
            /// Update assigns it before the values.
            /// </summary>
            public Property Attribute
            {
                get { return _attribute; }
                set
                {
                    if (_attribute != value)
                    {
                        _attribute = value;
                        OnPropertyChanged("Attribute");
                    }
                }
            }
            /// <summary>
            /// Object index from a full Update record. MonitorData searches parameters by this
            /// number.
            /// </summary>
            public Int32 Index { get; set; }
            /// <summary>
            /// Subindex from a full Update record.
            /// </summary>
            public Int32 SubIndex { get; set; }
            /// <summary>
            /// Numeric unit code from a full Update record; UnitText is set separately.
            /// </summary>
            public UInt16 Unit { get; set; }
            /// <summary>
            /// Unit text for display, notified on change.
            /// </summary>
            public string UnitText
            {
                get { return _unitText; }
                set
                {
                    if (_unitText != value)
                    {
                        _unitText = value;
                        OnPropertyChanged("UnitText");
                    }
                }
            }

            public string Group { get; set; }
            public string Specification { get; set; }
            public string Remark { get; set; }
            public int DefaultVersion { get; set; }
            /// <summary>
            /// Four texts, one per byte of ByteSet, created empty by the constructor.
            /// </summary>
            public string[] ByteDescription { get; set; }

            /// <summary>
            /// Replacing the collection always notifies; changes inside it notify through
            /// ObservableCollection itself.
            /// </summary>
            public ObservableCollection<string> Items
            {
                get => _Items;
                set
                {
                    _Items = value;
                    OnPropertyChanged("Items");
                }
            }

            /// <summary>
            /// Icon chosen by Update from Database.lsSvrProp.
            /// </summary>
            public BitmapSource Icon { get; set; }

            /// <summary>
            /// Notifies on every assignment.
            /// </summary>
            public string ToolTip
            {
                get => _ToolTip;
                set
                {
                    _ToolTip = value;
                    OnPropertyChanged("ToolTip");
                }
            }

            /// <summary>
            /// Reset to black by every Update before the record is applied.
            /// </summary>
            public Brush SetStateColorValue
            {
                get
                {
                    return _setStateColorValue;
                }
                set
                {
                    if (_setStateColorValue != value)
                    {
                        _setStateColorValue = value;
                        OnPropertyChanged("SetStateColorValue");
                    }
                }
            }

            /// <summary>
            /// Reset to black by every Update.
            /// </summary>
            public Brush SetStateColorMaximum
            {
                get
                {
                    return _setStateColorMaximum;
                }
                set
                {
                    if (_setStateColorMaximum != value)
                    {
                        _setStateColorMaximum = value;
                        OnPropertyChanged("SetStateColorMaximum");
                    }
                }
            }
            /// <summary>
            /// Named without the 'Set' prefix its siblings use and notified under that same name,
            /// so bindings must use StateColorMinimum.
            /// </summary>
            public Brush StateColorMinimum
            {
                get
                {
                    return _setStateColorMinimum;
                }
                set
                {
                    if (_setStateColorMinimum != value)
                    {
                        _setStateColorMinimum = value;
                        OnPropertyChanged("StateColorMinimum");
                    }
                }
            }
            /// <summary>
            /// Not reset by Update, unlike the other three state colours.
            /// </summary>
            public Brush SetStateColorDefaultValue
            {
                get
                {
                    return _setStateColorDefaultValue;
                }
                set
                {
                    if (_setStateColorDefaultValue != value)
                    {
                        _setStateColorDefaultValue = value;
                        OnPropertyChanged("SetStateColorDefaultValue");
                    }
                }
            }

            /// <summary>
            /// Applies one read record. Null, empty or 2 to 8 items are ignored; one item updates
            /// only the value; 9 or more items form a full record ordered value, default, minimum,
            /// maximum, attribute word, index, subindex, unit, and the ninth item is not read. The
            /// attribute is decoded first so the texts use it, then an icon is chosen.
            /// </summary>
            public void Update(List<object> lsData, Dictionary<UInt16, string> servoParamUnit, Enums.PRO_PRIORITY pRO)
            {
                if (lsData == null)
                {
                    return;
                }

                // The colours are reset even when the record is then ignored as too short.
                SetStateColorValue = System.Windows.Media.Brushes.Black;
                StateColorMinimum = System.Windows.Media.Brushes.Black;
                SetStateColorMaximum = System.Windows.Media.Brushes.Black;

                if (lsData.Count == 1)
                {
                    // Parsing through ToString accepts any boxed integer or numeric string and
                    // throws FormatException otherwise.
                    Value = Int64.Parse(lsData[0].ToString());
                    return;
                }
                else if (lsData.Count < 9)
                {
                    return;
                }

                {
                    // Unboxing casts need the boxed types to be exactly uint for the attribute
                    // word and UInt16 for index, subindex and unit; any other boxed type throws
                    // InvalidCastException. The priority argument goes into the new attribute.
                    Attribute = new Property((uint)lsData[4], pRO);
                    Value = Int64.Parse(lsData[0].ToString());
                    DefaultValue = Int64.Parse(lsData[1].ToString());
                    MinimumValue = Int64.Parse(lsData[2].ToString());
                    MaximumValue = Int64.Parse(lsData[3].ToString());

                    Index = (UInt16)lsData[5];
                    SubIndex = (UInt16)lsData[6];
                    Unit = (UInt16)lsData[7];

                    int iconIndex = 0;
                    // Icons index into Database.lsSvrProp. VALUE uses 0 for read-only, 1 for
                    // writable with Effect equal to the first resource text or 'IMMEDIATE', and 2
                    // for other writable ones. BYTES uses 3, 4 and 5 and BITS uses 6, 7 and 8 the
                    // same way. Example: a writable BITS parameter with the other Effect gets icon 8.
                    switch (Attribute.MaskType)
                    {
                        case Enums.SVR_MASKTYPE.VALUE:
                            iconIndex = Attribute.RW == "RW" || Attribute.RW == "Y"
                                             ? (Attribute.Effect == Properties.Res.Helper.立即 ||
                                                Attribute.Effect == "IMMEDIATE"
                                                    ? 1
                                                    : 2)
                                             : 0;
                            break;
                        case Enums.SVR_MASKTYPE.BYTES:
                            iconIndex = Attribute.RW == "RW" || Attribute.RW == "Y"
                                             ? (Attribute.Effect == Properties.Res.Helper.立即 ||
                                                Attribute.Effect == "IMMEDIATE"
                                                    ? 4
                                                    : 5)
                                             : 3;
                            break;
                        case Enums.SVR_MASKTYPE.BITS:
                            iconIndex = Attribute.RW == "RW" || Attribute.RW == "Y"
                                             ? (Attribute.Effect == Properties.Res.Helper.立即 ||
                                                Attribute.Effect == "IMMEDIATE"
                                                    ? 7
                                                    : 8)
                                             : 6;
                            break;
                    }
                    // Any other mask type leaves index 0, the read-only VALUE icon.
                    Icon = Database.lsSvrProp[iconIndex];
                }
            }
        }

        /*********************************************************************************
         * class MonitorData
         * 监视界面相关数据类型
        ********************************************************************************/
        public class MonitorData : INotifyPropertyChanged
        {
            /// <summary>
            /// One monitor item. Raw readings go into OriginalValue, which reinterprets them by
            /// DataType into ValueBase and calls Update. Update scales the value by the selected
            /// unit, formats it and, for items whose Number is one of the named special addresses,
            /// decodes a Remark from the injected tables.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Lookup tables injected by the owner, each mapping a raw code to its text. Update
            /// reads one only when this item's Number matches that table's key in
            /// SpecificMonitorAddr. They start null, so SpecificMonitorAddr and every table this
            /// item uses must be set before the first reading, or Update's catch skips the refresh.
            /// </summary>
            public Dictionary<UInt32, string> InitCode { get; set; }
            public Dictionary<UInt32, string> EnCPU2Code { get; set; }
            /// <summary>
            /// Keyed by raw fault code; Update shows the entry's Name.
            /// </summary>
            public Dictionary<UInt32, Database.ErrInfo> ErrorCode { get; set; }
            /// <summary>
            /// Maps branch names such as 'ErrorCode' or 'InitState' to monitor numbers. The keys
            /// must match the strings tested in Update exactly.
            /// </summary>
            public Dictionary<string, int> SpecificMonitorAddr { get; set; }
            public Dictionary<UInt32, string> AlarmCode { get; set; }
            public Dictionary<UInt32, string> HomingErrorCode { get; set; }
            public Dictionary<UInt32, string> CiA402CmdCode { get; set; }
            public Dictionary<UInt32, string> CiA402StaCode { get; set; }
            public Dictionary<UInt32, string> RunMode { get; set; }
            public Dictionary<UInt32, string> SyncMode { get; set; }
            public Dictionary<UInt32, string> ALStaCodeReg { get; set; }
            public Dictionary<UInt32, string> NotReady { get; set; }
            public Dictionary<UInt32, string> MPPAEC { get; set; }
            public Dictionary<UInt32, string> ECFOSF { get; set; }
            public Dictionary<UInt32, string> LongmenCtrlErrCode { get; set; }
            public Dictionary<UInt32, string> NMTstatus { get; set; }
            /// <summary>
            /// Parameter list used only to find encoder type parameters with Index 17 and 18. Null
            /// skips encoder fault decoding.
            /// </summary>
            public List<Property.ServoParameter> Svr { get; set; } = null;
            /// <summary>
            /// Stored only; Update does not read it.
            /// </summary>
            public string TableName { get; set; } = null;

            /// <summary>
            /// Name and Description start as two empty strings each.
            /// </summary>
            public MonitorData()
            {
                Name = new String[2] { String.Empty, String.Empty };
                Description = new String[2] { String.Empty, String.Empty };
            }

            /// <summary>
            /// Monitor number compared with the values in SpecificMonitorAddr to select a decoding
            /// branch.
            /// </summary>
            public int Number { get; set; }
            public UInt16 Index { get; set; }
            public Enums.PRO_PRIORITY User { get; set; }
            /// <summary>
            /// Alias for Name[0]. Writes go straight into the array, so they raise no notification.
            /// </summary>
            public String Title
            {
                get => Name[0];
                set { Name[0] = value;}
            }

            public String[] Name { get; set; } = new String[2] { String.Empty, String.Empty };
            /// <summary>
            /// Two description texts, created empty by the constructor.
            /// </summary>
            public String[] Description { get; set; }

            //監視項目選択時に，正常参照対象か，それ以外かでチェックボックスがあるかを切り分ける
            public bool Normal { get; set; }

            //読み込み頻度 [ms]
            public int ReadFrequency { get; set; }

            private bool _customize1 = false;
            public bool Customize1
            {
                get
                {
                    return _customize1;
                }
                set
                {
                    if (_customize1 != value)
                    {
                        _customize1 = value;
                        OnPropertyChanged("Customize1");
                    }
                }
            }

            private bool _customize2 = false;
            public bool Customize2
            {
                get
                {
                    return _customize2;
                }
                set
                {
                    if (_customize2 != value)
                    {
                        _customize2 = value;
                        OnPropertyChanged("Customize2");
                    }
                }
            }

            private uint _originalValue = 0;
            /// <summary>
            /// Entry point for a raw reading. On change it notifies, reinterprets the bits through
            /// ValueBase using DataType, and reruns Update. An identical reading does nothing at
            /// all. DataType must be non-null before the first change, or ValueBase throws from
            /// ToUpper.
            /// </summary>
            public uint OriginalValue
            {
                get
                {
                    return _originalValue;
                }
                set
                {
                    if (_originalValue != value)
                    {
                        _originalValue = value;
                        OnPropertyChanged("OriginalValue");
                        // The uint is passed as a double and converted back to uint inside
                        // ValueBase, so the 32-bit pattern survives the round trip exactly.
                        ValueBase = value;
                        Update();
                    }
                }
            }

            /// <summary>
            /// Set true by Update for items whose Remark is decoded; nothing here clears it.
            /// </summary>
            public bool isNeedUpdate { get; set; }

            private double _valueBase = 0;
            /// <summary>
            /// Reinterprets the low 32 bits by DataType. Example: 0xFFFE as INT16 gives -2, as
            /// UINT16 65534, and 0x3F800000 as FLOAT32 gives 1.0. Each assignment notifies, even
            /// with the same value.
            /// </summary>
            public double ValueBase
            {
                get
                {
                    return _valueBase;
                }
                set
                {
                    _valueBase = IntToMonValue(DataType.ToUpper(), (uint)value);
                    OnPropertyChanged("ValueBase");
                }
            }
            /// <summary>
            /// Little-endian bytes of Value, all zero until the first change.
            /// </summary>
            private byte[] _byteSet = new byte[4] { 0, 0, 0, 0 };
            public byte[] ByteSet
            {
                get
                {
                    return _byteSet;
                }
                set
                {
                    if (_byteSet != value)
                    {
                        _byteSet = value;
                        OnPropertyChanged("ByteSet");
                    }
                }
            }
            private double _value = 0;
            /// <summary>
            /// Scaled value written by Update. A change refreshes ByteSet's elements in place,
            /// without a ByteSet notification, because the array instance stays the same.
            /// </summary>
            public double Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (_value != value)
                    {
                        _value = value;

                        // Access by byte for setting-in ata
                        uint tmp = (uint)value;
                        // The double is converted to uint first, so any fraction is dropped before
                        // the bytes are taken.
                        ByteSet[0] = (byte)(tmp & 0x00FF);
                        ByteSet[1] = (byte)((tmp & 0xFF00) >> 8);
                        ByteSet[2] = (byte)((tmp & 0xFF0000) >> 16);
                        ByteSet[3] = (byte)((tmp & 0xFF000000) >> 24);

                        OnPropertyChanged("Value");
                    }
                }
            }
            private string _valueText = "0";
            /// <summary>
            /// Formatted text written by Update, notified on change.
            /// </summary>
            public string ValueText
            {
                get
                {
                    return _valueText;
                }
                set
                {
                    if (_valueText != value)
                    {
                        _valueText = value;
                        OnPropertyChanged("ValueText");
                    }
                }
            }
            /// <summary>
            /// Type name such as INT16 or FLOAT32. It is upper-cased before use, so its case does
            /// not matter for ValueBase.
            /// </summary>
            public string DataType { get; set; }
            private int _unitSelect = 0;
            /// <summary>
            /// Index into UnitSet, ValueFactor and DisplayFormat. Assigning reruns Update when the
            /// value changes or the current index is 0, so choosing again while at the first unit
            /// always refreshes. It raises no notification of its own.
            /// </summary>
            public int UnitSelect
            {
                get
                {
                    return _unitSelect;
                }
                set
                {
                    if (_unitSelect != value || _unitSelect == 0)
                    {
                        _unitSelect = value;
                        Update();
                    }
                }
            }
            private List<string> _unitSet = new List<string>();
            /// <summary>
            /// Unit choices in the form '[unit]=...'. Update shows the part before '=' without
            /// brackets.
            /// </summary>
            public List<string> UnitSet
            {
                get
                {
                    return _unitSet;
                }
                set
                {
                    if (_unitSet != value)
                    {
                        _unitSet = value;
                        OnPropertyChanged("UnitSet");
                    }
                }
            }
            private string _unit = string.Empty;
            /// <summary>
            /// Unit text produced by Update, notified on change.
            /// </summary>
            public string Unit
            {
                get
                {
                    return _unit;
                }
                set
                {
                    if (_unit != value)
                    {
                        _unit = value;
                        OnPropertyChanged("Unit");
                    }
                }
            }
            /// <summary>
            /// Multiplier per unit. It must have an entry for every index UnitSelect can take, or
            /// Update throws and the refresh is skipped.
            /// </summary>
            public List<double> ValueFactor { get; set; } = new List<double>();
            private List<string> _displayFormat = new List<string>();
            /// <summary>
            /// Numeric format per unit, such as 'F2', used for items without a special decoding.
            /// </summary>
            public List<string> DisplayFormat
            {
                get
                {
                    return _displayFormat;
                }
                set
                {
                    if (_displayFormat != value)
                    {
                        _displayFormat = value;
                        OnPropertyChanged("DisplayFormat");
                    }
                }
            }

            public string Group { get; set; }
            /// <summary>
            /// Stored only; Update does not read it.
            /// </summary>
            public string LinkTable { get; set; }

            public bool isUpdate { get; set; } = false;
            public BitmapSource Icon { get; set; }
            private string _remark = string.Empty;
            /// <summary>
            /// Description decoded by Update for special items. Some branches keep the previous
            /// text when a code is unknown.
            /// </summary>
            public string Remark
            {
                get
                {
                    return _remark;
                }
                set
                {
                    if (_remark != value)
                    {
                        _remark = value;
                        OnPropertyChanged("Remark");
                    }
                }
            }

            /// <summary>
            /// Recomputes the display from ValueBase. It scales by the selected unit's factor into
            /// Value. If Number matches a named special address, it shows the raw bits in hex and
            /// fills Remark from the matching table; otherwise it formats the scaled value. Finally
            /// it sets Unit. Any exception, such as a missing key, stops the rest and is only
            /// written to debug output, leaving earlier assignments in place.
            /// </summary>
            public void Update()
            {
                try
                {
                    int unitSelect = UnitSelect;
                    // Only UnitSet's count is checked. An index at or past it falls back to unit
                    // 0, so index 3 with two units uses unit 0.
                    if (unitSelect >= _unitSet.Count) unitSelect = 0;

                    string displayFormat = DisplayFormat[unitSelect];

                    bool flag = false;
                    UInt32 tmpt = 0;
                    // Example: raw 1500 with factor 0.1 gives Value 150.
                    double vB = ValueBase * ValueFactor[unitSelect];
                    Value = vB;

                    // Hex output and table lookups use the unscaled raw bits.
                    tmpt = (UInt32)ValueBase;
                    // Each branch needs its key in SpecificMonitorAddr and a Number equal to that
                    // key's value. The first match wins, so a number listed under two keys uses
                    // the earlier branch.
                    if (SpecificMonitorAddr.Keys.Contains("ErrorCode") && Number == SpecificMonitorAddr["ErrorCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        Remark = "";
                        // Linear search by key. Remark is cleared first, so an unknown code shows
                        // no text.
                        foreach (var p in ErrorCode)
                        {
                            if (p.Key == tmpt)
                            {
                                Remark = p.Value.Name;
                                break;
                            }
                        }
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("AlarmCode") && Number == SpecificMonitorAddr["AlarmCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // Unknown alarm codes clear Remark.
                        if (AlarmCode.ContainsKey(tmpt))
                        {
                            var value = AlarmCode[tmpt];
                            Remark = value;
                        }
                        else
                        {
                            Remark = "";
                        }
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("InitState") && Number == SpecificMonitorAddr["InitState"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X8}";
                        // 0 gets the fixed completion text, known codes come from InitCode
                        // directly, and some other codes are matched by range.
                        if (tmpt == 0x00000000)
                        {
                            Remark = Properties.Res.Helper.完成;
                        }
                        else if (InitCode.ContainsKey(tmpt))
                        {
                            Remark = InitCode[tmpt];
                        }
                        else // 特殊情况解析
                        {
                            Remark = "";
                            // Four ranges each share one template, stored under the range's base
                            // code, with the low 16 bits put in place of 'XXX'. Example:
                            // 0x0201002A uses InitCode[0x02010000] with 'XXX' replaced by 42. Each
                            // upper bound is exclusive, so 0x0201FFFF falls outside. The base key
                            // must exist in InitCode, or the lookup throws.
                            if (((tmpt >= 0x02010000) && (tmpt < 0x0201ffff))
                                || ((tmpt >= 0x02030000) && (tmpt < 0x0203ffff))
                                || ((tmpt >= 0x0b020000) && (tmpt < 0x0b02ffff))
                                || ((tmpt >= 0x0b040000) && (tmpt < 0x0b04ffff)))
                            {
                                if ((tmpt >= 0x02010000) && (tmpt < 0x0201ffff))
                                {
                                    Remark = InitCode[0x02010000];
                                }
                                else if ((tmpt >= 0x02030000) && (tmpt < 0x0203ffff))
                                {
                                    Remark = InitCode[0x02030000];
                                }
                                else if ((tmpt >= 0x0b020000) && (tmpt < 0x0b02ffff))
                                {
                                    Remark = InitCode[0x0b020000];
                                }
                                else if ((tmpt >= 0x0b040000) && (tmpt < 0x0b04ffff))
                                {
                                    Remark = InitCode[0x0b040000];
                                }

                                Remark = Remark.Replace("XXX", (tmpt & 0xFFFF).ToString());

                            }
                        }
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("Cpu2SysEnableState") && Number == SpecificMonitorAddr["Cpu2SysEnableState"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // Direct indexing: an unknown code throws KeyNotFoundException. The outer
                        // catch then stops this refresh with ValueText and Unit unchanged,
                        // although Value was already updated. The same holds for the other tables
                        // indexed this way below.
                        Remark = EnCPU2Code[tmpt];
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("CiA402CmdCode") && Number == SpecificMonitorAddr["CiA402CmdCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        Remark = CiA402CmdCode[tmpt];
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("CiA402StaCode") && Number == SpecificMonitorAddr["CiA402StaCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // An unknown status code keeps the previous Remark rather than clearing
                        // it.
                        if (CiA402StaCode.Keys.Contains(tmpt))
                        {
                            Remark = CiA402StaCode[tmpt];
                        }
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("RunModeCode") && Number == SpecificMonitorAddr["RunModeCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        Remark = RunMode[tmpt];
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("SyncModeCode") && Number == SpecificMonitorAddr["SyncModeCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        Remark = SyncMode[tmpt];
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("ALStaCodeReg") && Number == SpecificMonitorAddr["ALStaCodeReg"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        Remark = ALStaCodeReg[tmpt];
                    }


                    else if (SpecificMonitorAddr.Keys.Contains("ServoNotReadyCode") && Number == SpecificMonitorAddr["ServoNotReadyCode"])
                    {

                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // A lifted comparison with a null count is false, so a missing table skips
                        // the lookup. Indexing by the value relies on the table's keys running 0
                        // to Count-1.
                        if ((tmpt < NotReady?.Count))
                        {
                            Remark = NotReady[tmpt];
                        }
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("Port0RxErrorCount") && Number == SpecificMonitorAddr["Port0RxErrorCount"] ||
                                 SpecificMonitorAddr.Keys.Contains("Port1RxErrorCount") && Number == SpecificMonitorAddr["Port1RxErrorCount"])
                    {

                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // The low byte counts illegal frames and the high byte counts receive
                        // errors. Example: 0x0305 gives 5 and 3.
                        var tmp = (UInt16)tmpt;
                        byte iligalPacket = (byte)(tmp);
                        byte rxerror = (byte)((tmp >> 8));
                        Remark = string.Format(Properties.Res.Helper.非法帧错误数 + iligalPacket.ToString() + " ," + Properties.Res.Helper.RX错误数 + rxerror.ToString());
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("PortForwardingRxErrorCount") && Number == SpecificMonitorAddr["PortForwardingRxErrorCount"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X8}";
                        // Each byte is one port's counter, with port 0 in the low byte. Example:
                        // 0x04030201 gives ports 0 to 3 the counts 1, 2, 3 and 4.
                        byte errCnt0 = (byte)(tmpt);
                        byte errCnt1 = (byte)(tmpt >> 8);
                        byte errCnt2 = (byte)(tmpt >> 16);
                        byte errCnt3 = (byte)(tmpt >> 24);
                        Remark = string.Format(Properties.Res.Helper.端口 + "0:" + errCnt0.ToString() + "," +
                                               Properties.Res.Helper.端口 + "1:" + errCnt1.ToString() + "," +
                                               Properties.Res.Helper.端口 + "2:" + errCnt2.ToString() + "," +
                                               Properties.Res.Helper.端口 + "3:" + errCnt3.ToString());
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("PdiErrorCount") && Number == SpecificMonitorAddr["PdiErrorCount"] ||
                             SpecificMonitorAddr.Keys.Contains("ALControlReg") && Number == SpecificMonitorAddr["ALControlReg"] ||
                             SpecificMonitorAddr.Keys.Contains("ALStateReg") && Number == SpecificMonitorAddr["ALStateReg"])
                    {
                        // These registers show as 4-digit hex with no Remark.
                        flag = true;
                        displayFormat = "0x{0:X4}";
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("StandardInput") && Number == SpecificMonitorAddr["StandardInput"] ||
                             SpecificMonitorAddr.Keys.Contains("StandardOutput") && Number == SpecificMonitorAddr["StandardOutput"] ||
                             SpecificMonitorAddr.Keys.Contains("SystemInternalState") && Number == SpecificMonitorAddr["SystemInternalState"] ||
                             SpecificMonitorAddr.Keys.Contains("InternalIOState") && Number == SpecificMonitorAddr["InternalIOState"] ||
                             SpecificMonitorAddr.Keys.Contains("DLControlReg") && Number == SpecificMonitorAddr["DLControlReg"] ||
                             SpecificMonitorAddr.Keys.Contains("InternalDigitalInputStatus") && Number == SpecificMonitorAddr["InternalDigitalInputStatus"] ||
                             SpecificMonitorAddr.Keys.Contains("InternalDigitalOutputStatus") && Number == SpecificMonitorAddr["InternalDigitalOutputStatus"] ||
                             SpecificMonitorAddr.Keys.Contains("GeneralDigitalInputStatus") && Number == SpecificMonitorAddr["GeneralDigitalInputStatus"] ||
                             SpecificMonitorAddr.Keys.Contains("GeneralDigitalOutputStatus") && Number == SpecificMonitorAddr["GeneralDigitalOutputStatus"])
                    {
                        // These registers show as 8-digit hex with no Remark.
                        flag = true;
                        displayFormat = "0x{0:X8}";
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("FaultCodeOfPoleLocationError") && Number == SpecificMonitorAddr["FaultCodeOfPoleLocationError"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // Reads a newline-separated list by 1-based position, using the scaled
                        // _value, not the raw bits. A line is used only if it contains '-', and
                        // its first two characters are dropped, so a second line '2-text' gives
                        // Remark 'text'. A value of 0 or past the list clears Remark; a matching
                        // line without '-' keeps the previous one.
                        var tmp = Database.lsFaultCodeOfPoleLocationError.Split('\n');
                        if ((int)_value >= 1 && tmp.Length >= (int)_value)
                        {

                            if (tmp[(int)_value - 1].Contains("-"))
                            {
                                Remark = tmp[(int)_value - 1].Substring(2);
                            }
                        }
                        else
                        {
                            Remark = "";
                        }
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("MPPAEC") && Number == SpecificMonitorAddr["MPPAEC"])
                    {
                        // MPPAEC and ECFOSF update Remark only for known codes and keep the normal
                        // number format. An unknown code leaves the previous Remark.
                        if (MPPAEC.ContainsKey(tmpt))
                        {
                            var value = MPPAEC[tmpt];
                            Remark = value;
                            isNeedUpdate = true;
                        }
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("ECFOSF") && Number == SpecificMonitorAddr["ECFOSF"])
                    {
                        if (ECFOSF.ContainsKey(tmpt))
                        {
                            var value = ECFOSF[tmpt];
                            Remark = value;
                            isNeedUpdate = true;
                        }
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("FirstEncoderInternalFault") && Number == SpecificMonitorAddr["FirstEncoderInternalFault"])
                    {
                        // 找到编码器1类型参数，获取其值
                        var encIndex = Svr?.Find(x => x.Index == 17);
                        // Remark comes from the first fault entry for port '1st' whose EncNumber
                        // equals byte 1 of parameter 17's value. Without that parameter or a
                        // matching entry, Remark is left unchanged.
                        if (encIndex != null)
                        {
                            var index = encIndex.ByteSet[1];
                            string key = "0x" + tmpt.ToString("X8");

                            var lsPort1Faults = Database.lsencInnerFaults.Where(x => (x.EncPort == "1st") && (x.EncNumber == index));
                            var data = lsPort1Faults.FirstOrDefault();

                            if (data != null)
                            {
                                Remark = data?.Desc;
                                isNeedUpdate = true;
                            }
                        }
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("SecondEncoderInternalFault") && Number == SpecificMonitorAddr["SecondEncoderInternalFault"])
                    {
                        // 找到编码器2类型参数，获取其值
                        var encIndex = Svr?.Find(x => x.Index == 18);
                        // Same rule as above, using parameter 18 and port '2nd'.
                        if (encIndex != null)
                        {
                            var index = encIndex.ByteSet[1];
                            string key = "0x" + tmpt.ToString("X8");

                            var lsPort1Faults = Database.lsencInnerFaults.Where(x => (x.EncPort == "2nd") && (x.EncNumber == index));
                            var data = lsPort1Faults.FirstOrDefault();

                            if (data != null)
                            {
                                Remark = data?.Desc;
                                isNeedUpdate = true;
                            }
                        }
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("HomingErrorCode") && Number == SpecificMonitorAddr["HomingErrorCode"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        // Indexed directly, so an unknown code ends the refresh through the catch.
                        Remark = HomingErrorCode[tmpt];
                        isNeedUpdate = true;
                    }
                    else if (SpecificMonitorAddr.Keys.Contains("NMTstatus") && Number == SpecificMonitorAddr["NMTstatus"])
                    {
                        flag = true;
                        displayFormat = "0x{0:X4}";
                        Remark = NMTstatus[tmpt];
                        isNeedUpdate = true;
                    }
                    // Code-like items print the raw uint with a composite format, so 0x1A with
                    // '0x{0:X4}' gives '0x001A'. Other items print the scaled double with the
                    // unit's format string.
                    if (flag)
                    {
                        ValueText = string.Format(displayFormat, tmpt);
                    }
                    else
                    {
                        ValueText = vB.ToString(displayFormat);
                    }

                    // Example: UnitSet ['[rpm]=1', '[r/s]=0.0167'] shows 'rpm ...'. The ellipsis
                    // is added whenever more than one unit exists.
                    string unit = UnitSet[unitSelect];
                    unit = unit.Split('=')[0].Trim('[', ']');
                    if (_unitSet.Count > 1)
                        unit += " ...";
                    Unit = unit;
                }
                catch (Exception e)
                {
                    Debug.WriteLine("[Update] " + e?.StackTrace);
                }
            }

            /// <summary>
            /// Reinterprets a raw 32-bit register by type name. Narrow types keep only their low
            /// bits, with sign extension for signed ones. FLOAT32 reads the bits as an IEEE single,
            /// and unknown names give the unsigned value. Example: 0x000080FF as INT8 gives -1 and
            /// as INT16 gives -32513.
            /// </summary>
            public static double IntToMonValue(string type, UInt32 value)
            {
                double ret = 0;
                switch (type)
                {
                    case "INT8":
                        ret = (sbyte)value;
                        break;
                    case "UINT8":
                        ret = (byte)value;
                        break;
                    case "INT16":
                        ret = (Int16)value;
                        break;
                    case "UINT16":
                        ret = (UInt16)value;
                        break;
                    case "INT32":
                        ret = (Int32)value;
                        break;
                    case "UINT32":
                        ret = value;
                        break;
                    case "FLOAT32":
                        // The bytes are assembled little-endian, which matches BitConverter on
                        // little-endian machines, so the float has the register's bit pattern.
                        byte[] tmpbyte = new byte[4];
                        tmpbyte[0] = (byte)(value & 0x000000ff);
                        tmpbyte[1] = (byte)((value & 0x0000ff00) >> 8);
                        tmpbyte[2] = (byte)((value & 0x00ff0000) >> 16);
                        tmpbyte[3] = (byte)((value & 0xff000000) >> 24);
                        ret = BitConverter.ToSingle(tmpbyte, 0);
                        break;
                    default:
                        ret = value;
                        break;
                }
                return ret;
            }

            /// <summary>
            /// Converts a display value back to raw bits for writing. Integer types round to the
            /// nearest integer (Convert rounds halves to even) and throw OverflowException outside
            /// the type's range, and signed results keep their two's-complement bits, e.g. -2 as
            /// INT16 gives 0xFFFFFFFE. Types without a case, INT8 and UINT8 included, use a
            /// truncating cast.
            /// </summary>
            public static UInt32 MonValueToInt(string type, double value)
            {
                uint ret = 0;
                switch (type)
                {
                    case "INT16":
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
                    case "FLOAT32":
                        // FLOAT32 copies the single's four bytes through unmanaged memory to get
                        // its bit pattern, so 1.0 becomes 0x3F800000. The buffer is freed in
                        // finally even if the copy fails.
                        Single value2 = (Single)value;
                        int iTypeSize = Marshal.SizeOf(value2);

                        IntPtr iBuf = Marshal.AllocHGlobal(iTypeSize);
                        try
                        {
                            Marshal.StructureToPtr(value2, iBuf, false);
                            byte[] bytes = new byte[8];
                            Marshal.Copy(iBuf, bytes, 0, iTypeSize);
                            ret = BitConverter.ToUInt32(bytes, 0);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(iBuf);
                        }

                        break;
                    default:
                        ret = (UInt32)value;
                        break;
                }
                return ret;
            }
        }

        /*********************************************************************************
        * Monitor_HomingErrorCode.cs
        ********************************************************************************/
        public class Monitor_HomingErrorCode : INotifyPropertyChanged
        {
            /// <summary>
            /// Member order gives the numeric code, 0 to 10.
            /// </summary>
            public enum FAILCODE
            {
                正常,
                原点开关错误,
                正限位开关错误,
                负限位开关错误,
                TP1开关错误,
                TP2开关错误,
                寻原点参数设置错误,
                寻原点起始速度错误,
                寻原点方法错误,
                寻原点搜索距离超限,
                限位开关范围内未搜索到原点,
            }

            private FAILCODE _FailCode;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Notifies on every assignment, even for the same code.
            /// </summary>
            public FAILCODE FailCode
            {
                get
                {
                    return _FailCode;
                }
                set
                {
                    _FailCode = value;
                    OnPropertyChanged("FailCode");
                }
            }
            /// <summary>
            /// Casts the raw code straight to the enum. Numbers outside 0 to 10 do not throw; they
            /// are stored as unnamed enum values, so the catch is not reached for them.
            /// </summary>
            public void Update(int value)
            {
                try
                {
                    FailCode = ((FAILCODE)(int)(value));
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(Properties.Res.Helper.寻原点失败错误代码 + e?.StackTrace);
                }
            }
        }

        /*********************************************************************************
        * 运行状态
        * Monitor_SysInterSta.cs
        * 090.03运行状态
        ********************************************************************************/
        public class Monitor_SysInterSta : INotifyPropertyChanged
        {
            /// <summary>
            /// In each enum below, member order is the raw value of its bit field.
            /// </summary>
            public enum FIRMWAREENCRYPTION
            {
                固件未加密,
                固件已加密
            }

            public enum PDOSTA
            {
                PDO索引信息未发生变化,
                PDO索引信息发生变化
            }

            public enum TESTMODE
            {
                正常运行模式,
                单板测试模式
            }

            public enum REBOOT
            {
                系统正常运行,
                系统上电或软复位
            }

            public enum MOTORMODE
            {
                实际电机运行模式,
                虚拟电机运行模式
            }

            /// <summary>
            /// Nine members for a 4-bit field. Raw values 9 to 15 become unnamed enum values.
            /// </summary>
            public enum CONTROLER
            {
                本地,
                DriveMaster,
                EtherCAT_Master,
                DI,
                ProfinetMaster,
                CANopenMaster,
                未定义5,
                未定义6,
                未定义7
            }

            public enum TRACESAVE
            {
                数据跟踪存储未完成,
                数据跟踪存储完成
            }

            /// <summary>
            /// Eight members, covering every value of its 3-bit field.
            /// </summary>
            public enum TRACESTA
            {
                数据跟踪空闲,
                数据跟踪采样中,
                数据跟踪采样完成,
                数据跟踪上传数据中,
                数据跟踪上传数据完成,
                未定义5,
                未定义6,
                未定义7
            }

            public enum FAULTSAVE
            {
                故障数据记录存储中,
                故障数据记录存储完毕
            }

            public enum ENCODERSTA
            {
                实际编码器模式,
                虚拟编码器模式
            }

            public enum FAULTTYPE
            {
                无故障,
                不可复位故障
            }

            /// <summary>
            /// Three members for a 2-bit field, so raw value 3 is unnamed.
            /// </summary>
            public enum GANTRYAXIS
            {
                非龙门轴,
                龙门主轴,
                龙门从轴
            }

            ///<summary>
            ///bit 0(系统中)：区分CPU1固件是否被加密载入
            ///0:固件未加密
            ///1:固件已外挂加密
            ///</summary>
            private FIRMWAREENCRYPTION _CPU1;
            ///<summary>
            ///bit 1(CPU2)：区分CPU2固件是否被加密载入
            ///0:固件未加密
            ///1:固件已加密
            ///</summary>
            private FIRMWAREENCRYPTION _CPU2;
            ///<summary>
            ///bit 2(CPU2)：跟踪波形采样结束后，表示波形存储处理结束标识
            ///0:数据跟踪存储未完成
            ///1:数据跟踪存储完成
            ///</summary>
            private TRACESAVE _TraceSave;
            ///<summary>
            ///bit3(CPU2)：数据跟踪状态信息
            ///0:数据跟踪空闲
            ///1:数据跟踪采样中
            ///2:数据跟踪采样完成
            ///3:数据跟踪上传数据中
            ///4:数据跟踪上传数据完成
            ///</summary>
            private TRACESTA _TraceSta;
            ///<summary>
            ///bit 6(CPU1)：发生故障时,故障数据存储完成标识
            ///0:发生故障时,故障数据记录存储中
            ///1:发生故障时,故障数据记录存储完毕
            ///</summary>
            private FAULTSAVE _FaultSave;
            ///<summary>
            ///bit 7 PDO index mapping信息变化标记
            ///0：当前PDO映射索引未产生变化
            ///1：当前PDO映射索引数据发生变化
            ///</summary>
            private PDOSTA _TxPDO;
            ///<summary>
            ///bit 8 PDO index mapping信息变化标记
            ///0：当前PDO映射索引未产生变化
            ///1：当前PDO映射索引数据发生变化
            ///</summary>
            private PDOSTA _RxPDO;
            /// <summary>
            /// bit 9 单板模式或者正常运行模式
            /// 1：单板模式，自动化
            /// 0：正常运行模式
            /// </summary>
            private TESTMODE _TestMode;
            /// <summary>
            /// bit10  系统上电后或者软复位标识
            /// 0：系统正常运行
            /// 1：系统上电或软复位
            /// </summary>
            private REBOOT _Reboot;
            /// <summary>
            /// bit11 电机实际运行模式/虚拟
            /// 0：实际电机运行模式
            /// 1：虚拟电机运行模式
            /// </summary>
            private MOTORMODE _MtMode;
            /// <summary>
            /// bit15:12通讯下位机类型
            /// 0：本地
            /// 1：DriveMaster
            /// 2：EtherCAT master
            /// 3：DI
            /// 4：ProfinetMaster
            /// 5：CANopenMaster
            /// 6:未定义
            /// ---------------
            /// 15：未定义
            /// </summary>
            private CONTROLER _Controler;
            /// <summary>
            /// bit16   编码器通讯状态
            /// 0：实际编码通讯模式
            /// 1：虚拟编码通讯模式
            /// </summary>
            private ENCODERSTA _EncoderState;
            /// <summary>
            /// bit17   故障类型
            /// 0：无故障
            /// 1：不可复位故障
            /// </summary>
            private FAULTTYPE _FaultType;
            /// <summary>
            /// bit19:20轴类型
            /// 0: 非龙门轴
            /// 1: 龙门主轴
            /// 2: 龙门从轴
            /// </summary>
            private GANTRYAXIS _GantryAxis;
            /// <summary>
            /// Raw register as last assigned; every decoded field below is derived from it.
            /// </summary>
            private UInt32 _Value;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raises PropertyChanged for the decoded fields when they change, and for Value on
            /// every assignment.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Bit 0 of the register.
            /// </summary>
            public FIRMWAREENCRYPTION CPU1
            {
                get
                {
                    return _CPU1;
                }
                set
                {
                    if (_CPU1 != value)
                    {
                        _CPU1 = value;
                        OnPropertyChanged("CPU1");
                    }
                }
            }

            /// <summary>
            /// Bit 1 of the register.
            /// </summary>
            public FIRMWAREENCRYPTION CPU2
            {
                get
                {
                    return _CPU2;
                }
                set
                {
                    if (_CPU2 != value)
                    {
                        _CPU2 = value;
                        OnPropertyChanged("CPU2");
                    }
                }
            }

            /// <summary>
            /// Bit 2 of the register.
            /// </summary>
            public TRACESAVE TraceSave
            {
                get
                {
                    return _TraceSave;
                }
                set
                {
                    if (_TraceSave != value)
                    {
                        _TraceSave = value;
                        OnPropertyChanged("TraceSave");
                    }
                }
            }

            /// <summary>
            /// Bits 3 to 5 of the register.
            /// </summary>
            public TRACESTA TraceSta
            {
                get
                {
                    return _TraceSta;
                }
                set
                {
                    if (_TraceSta != value)
                    {
                        _TraceSta = value;
                        OnPropertyChanged("TraceSta");
                    }
                }
            }

            /// <summary>
            /// Bit 6 of the register.
            /// </summary>
            public FAULTSAVE FaultSave
            {
                get
                {
                    return _FaultSave;
                }
                set
                {
                    if (_FaultSave != value)
                    {
                        _FaultSave = value;
                        OnPropertyChanged("FaultSave");
                    }
                }
            }

            /// <summary>
            /// Bit 7 of the register.
            /// </summary>
            public PDOSTA TxPDO
            {
                get
                {
                    return _TxPDO;
                }
                set
                {
                    if (_TxPDO != value)
                    {
                        _TxPDO = value;
                        OnPropertyChanged("TxPDO");
                    }
                }
            }

            /// <summary>
            /// Bit 8 of the register.
            /// </summary>
            public PDOSTA RxPDO
            {
                get
                {
                    return _RxPDO;
                }
                set
                {
                    if (_RxPDO != value)
                    {
                        _RxPDO = value;
                        OnPropertyChanged("RxPDO");
                    }
                }
            }
            /// <summary>
            /// Bit 9 of the register.
            /// </summary>
            public TESTMODE TestMode
            {
                get
                {
                    return _TestMode;
                }
                set
                {
                    if (_TestMode != value)
                    {
                        _TestMode = value;
                        OnPropertyChanged("TestMode");
                    }
                }
            }

            /// <summary>
            /// Bit 10 of the register.
            /// </summary>
            public REBOOT Reboot
            {
                get
                {
                    return _Reboot;
                }
                set
                {
                    if (_Reboot != value)
                    {
                        _Reboot = value;
                        OnPropertyChanged("Reboot");
                    }
                }
            }

            /// <summary>
            /// Bit 11 of the register.
            /// </summary>
            public MOTORMODE MtMode
            {
                get
                {
                    return _MtMode;
                }
                set
                {
                    if (_MtMode != value)
                    {
                        _MtMode = value;
                        OnPropertyChanged("MtMode");
                    }
                }
            }

            /// <summary>
            /// Bits 12 to 15 of the register.
            /// </summary>
            public CONTROLER Controler
            {
                get
                {
                    return _Controler;
                }
                set
                {
                    if (_Controler != value)
                    {
                        _Controler = value;
                        OnPropertyChanged("Controler");
                    }
                }
            }

            /// <summary>
            /// This setter and the next two store without notifying, so bindings to them do not
            /// refresh when Value changes.
            /// </summary>
            public ENCODERSTA EncoderState
            {
                get
                {
                    return _EncoderState;
                }
                set
                {
                    _EncoderState = value;
                }
            }

            /// <summary>
            /// Decoded from bits 17 and 18 by the Value setter.
            /// </summary>
            public FAULTTYPE FaultType
            {
                get
                {
                    return _FaultType;
                }
                set
                {
                    _FaultType = value;
                }
            }
            /// <summary>
            /// 龙门轴的标识信号
            /// </summary>
            public GANTRYAXIS GantryAxis
            {
                get
                {
                    return _GantryAxis;
                }
                set
                {
                    _GantryAxis = value;
                }
            }

            /// <summary>
            /// Decodes the system status register. Bits 0, 1 and 2 are flags, 3 to 5 the trace
            /// state, 6 to 11 flags, 12 to 15 the controller, 16 the encoder mode, 17 and 18 the
            /// fault type, and 19 and 20 the gantry axis. Example: 0x00081019 gives CPU1 1,
            /// TraceSta 3, Controler 1 and GantryAxis 1, with the rest 0.
            /// </summary>
            public UInt32 Value
            {
                get
                {
                    return _Value;
                }
                set
                {
                    _Value = value;
                    // Enum casts cannot throw, so this catch only sees exceptions from change
                    // handlers.
                    try
                    {
                        CPU1 = (FIRMWAREENCRYPTION)(value & 0x01);
                        CPU2 = (FIRMWAREENCRYPTION)((value >> 1) & 0x01);
                        TraceSave = (TRACESAVE)((value >> 2) & 0x01);
                        TraceSta = (TRACESTA)((value >> 3) & 0x07);
                        FaultSave = (FAULTSAVE)((value >> 6) & 0x01);
                        TxPDO = (PDOSTA)((value >> 7) & 0x01);
                        RxPDO = (PDOSTA)((value >> 8) & 0x01);
                        TestMode = (TESTMODE)((value >> 9) & 0x01);
                        Reboot = (REBOOT)((value >> 10) & 0x01);
                        MtMode = (MOTORMODE)((value >> 11) & 0x01);
                        Controler = (CONTROLER)((value >> 12) & 0x0f);
                        EncoderState = (ENCODERSTA)((value >> 16) & 0x1);
                        FaultType = (FAULTTYPE)((value >> 17) & 0x03);
                        GantryAxis = (GANTRYAXIS)((value >> 19) & 0x03);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(Properties.Res.Helper.系统内部状态Update + e?.StackTrace);
                    }
                    // Raised last, once every decoded field is current, and on every assignment.
                    OnPropertyChanged("Value");
                }
            }

        }

        /* ************************************************************************************************
        * CiA402运行状态
        * Monitor_CiA402Sta.cs
        * 090.02执行状态
        * ************************************************************************************************/
        public class Monitor_CiA402Sta : INotifyPropertyChanged
        {
            /// <summary>
            /// Flag-style values, one bit per state, but Update assigns exactly one state at a
            /// time.
            /// </summary>
            public enum STA
            {
                未准备好 = 0x01,
                禁止接通主电源 = 0x02,
                准备好接通主电源 = 0x04,
                主电源已接通 = 0x08,
                正常运行 = 0x10,
                紧急停止中 = 0x20,
                故障处理中 = 0x40,
                故障 = 0x80,
                停机进行中 = 0x100,
                伺服禁止中 = 0x200
            }

            private STA _Sta;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Notifies on every assignment, even when the state repeats.
            /// </summary>
            public STA Sta
            {
                get
                {
                    return _Sta;
                }
                set
                {
                    _Sta = value;
                    OnPropertyChanged("Sta");
                }
            }
            /// <summary>
            /// Maps a masked status pattern to one state, and several patterns share a state, so
            /// 0x0000 and 0x0020 both give 未准备好 and 0x0027 gives 正常运行. Values not listed, such as
            /// 0x0237 with bits outside the mask, leave Sta unchanged.
            /// </summary>
            public void Update(int value)
            {
                try
                {
                    switch (value)
                    {
                        case 0x0000:
                        case 0x0020:
                            Sta = STA.未准备好;
                            break;
                        case 0x0040:
                        case 0x0060:
                            Sta = STA.禁止接通主电源;
                            break;
                        case 0x000f:
                        case 0x002f:
                            Sta = STA.故障处理中;
                            break;
                        case 0x0008:
                        case 0x0028:
                            Sta = STA.故障;
                            break;
                        case 0x0007:
                            Sta = STA.紧急停止中;
                            break;
                        case 0x0021:
                            Sta = STA.准备好接通主电源;
                            break;
                        case 0x0023:
                            Sta = STA.主电源已接通;
                            break;
                        case 0x0027:
                            Sta = STA.正常运行;
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(Properties.Res.Helper.CiA402状态Update + e?.StackTrace);
                }
            }
        }

        /* ************************************************************************************************
        * Monitor_ALStaRegister.cs
        * 090.09系统初始化状态
        * ************************************************************************************************/
        public class Monitor_ALStaRegister : INotifyPropertyChanged
        {
            // define
            public enum STA_REQ_CMD
            {
                /// <summary>
                /// Values follow the raw state number, with 3 for Bootstrap and 8 for the last
                /// state.
                /// </summary>
                初始化 = 0x01,
                预运行 = 0x02,
                Bootstrap = 0x03,
                安全运行 = 0x04,
                运行 = 0x08
            }

            private STA_REQ_CMD _StaReqCmd;
            private int _StaMac;
            private UInt32 _Value = 0;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Setting the state also sets StaMac to its number, so both notify together every
            /// time.
            /// </summary>
            public STA_REQ_CMD StaReqCmd
            {
                get
                {
                    return _StaReqCmd;
                }
                set
                {
                    _StaReqCmd = value;
                    OnPropertyChanged("StaReqCmd");
                    StaMac = (int)value;
                }
            }

            /// <summary>
            /// Numeric copy of StaReqCmd, kept for bindings that need an int.
            /// </summary>
            public int StaMac
            {
                get
                {
                    return _StaMac;
                }
                set
                {
                    _StaMac = value;
                    OnPropertyChanged("StaMac");
                }
            }

            /// <summary>
            /// Keeps the low 4 bits as the state; 0x0018 gives 8. Values such as 0 or 5 become
            /// unnamed enum values rather than throwing. Only StaReqCmd and StaMac notify, not
            /// Value.
            /// </summary>
            public UInt32 Value
            {
                get { return _Value; }
                set
                {
                    _Value = value;
                    try
                    {
                        StaReqCmd = (STA_REQ_CMD)(value & 0x000f);
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Debug.WriteLine(Properties.Res.Helper.系统初始化状态Update + e?.StackTrace);
                    }
                }
            }
        }

        /* ************************************************************************************************
        * Monitor_DataIO.cs
        * 090.08标准数据DI状态
        * ************************************************************************************************/
        public class Monitor_DataIO : INotifyPropertyChanged
        {
            /// <summary>
            /// One row per bit of a packed IO register. Name[0] is the label, and Values lists a
            /// text per bit value, optionally as 'code:text'.
            /// </summary>
            public class BitProp : INotifyPropertyChanged
            {
                /// <summary>
                /// Row type text, 'IO' by default.
                /// </summary>
                private string _Type = "IO";
                private int _Bit = 0;
                private int _Size = 0;
                private string[] _Name;
                private string[] _Values;
                private int _User = 0;
                private string _Remark;

                private int _Value = 0;
                private string _sValue;

                // Declare the event
                public event PropertyChangedEventHandler PropertyChanged;

                public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }
                }

                public string Type
                {
                    get
                    {
                        return _Type;
                    }
                    set
                    {
                        _Type = value;
                        OnPropertyChanged("Type");
                    }
                }
                public int Bit
                {
                    get
                    {
                        return _Bit;
                    }
                    set
                    {
                        _Bit = value;
                        OnPropertyChanged("Bit");
                    }
                }
                public int Size
                {
                    get
                    {
                        return _Size;
                    }
                    set
                    {
                        _Size = value;
                        OnPropertyChanged("Size");
                    }
                }

                /// <summary>
                /// Setting names shows the bare label until a value arrives. An empty array throws
                /// from the index.
                /// </summary>
                public string[] Name
                {
                    get
                    {
                        return _Name;
                    }
                    set
                    {
                        _Name = value;
                        OnPropertyChanged("Name");
                        if (_Name != null)
                        {
                            sValue = _Name[0];
                        }
                    }
                }
                /// <summary>
                /// Per-value texts consulted by the Value setter.
                /// </summary>
                public string[] Values
                {
                    get
                    {
                        return _Values;
                    }
                    set
                    {
                        _Values = value;
                        OnPropertyChanged("Values");
                    }
                }

                public int User
                {
                    get
                    {
                        return _User;
                    }
                    set
                    {
                        _User = value;
                        OnPropertyChanged("User");
                    }
                }
                public string Remark
                {
                    get
                    {
                        return _Remark;
                    }
                    set
                    {
                        _Remark = value;
                        OnPropertyChanged("Remark");
                    }
                }
                /// <summary>
                /// Builds sValue as label plus text. With Values ['0:off', '1:on'] and label 'DI1
                /// ', value 1 gives 'DI1 on' and value 5 gives 'DI1 [5]'. Nothing is built while
                /// Name or Values is null.
                /// </summary>
                public int Value
                {
                    get
                    {
                        return _Value;
                    }
                    set
                    {
                        _Value = value;
                        OnPropertyChanged("Value");
                        if (Name == null || Values == null)
                        {
                            return;
                        }

                        string msg = string.Empty;
                        if (value < Values.Length)
                        {
                            // Only the part after the first colon is shown, so text after a second
                            // colon is dropped. Entries without a colon are appended whole.
                            msg = Values[value];
                            string[] tmp = msg.Split(':');
                            if (tmp.Length > 1)
                                sValue = Name[0] + tmp[1];
                            else
                                sValue = Name[0] + tmp[0];
                        }
                        else
                        {
                            sValue = Name[0] + string.Format("[{0}]", value);
                        }

                    }
                }
                /// <summary>
                /// Display text built from the label and the current bit value.
                /// </summary>
                public string sValue
                {
                    get
                    {
                        return _sValue;
                    }
                    set
                    {
                        _sValue = value;
                        OnPropertyChanged("sValue");
                    }
                }
            }

            private uint _Value;

            /// <summary>
            /// Rows in bit order: row i receives bit i of Value, so the list must be built before
            /// values arrive.
            /// </summary>
            public List<BitProp> IO = new List<BitProp>();

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Pushes every bit on every assignment, even when the register is unchanged, so each
            /// row notifies on each read.
            /// </summary>
            public uint Value
            {
                get
                {
                    return _Value;
                }
                set
                {
                    _Value = value;
                    for (int i = 0; i < IO.Count; i++)
                    {
                        // GetBit's result for position i becomes the row's Value.
                        IO[i].Value = DriveMaster.DorveDor.GetBit(value, i);
                    }
                    OnPropertyChanged("Value");
                }
            }
        }

        /* ************************************************************************************************
        * Monitor_InitCode.cs
        * 090.05初始化状态
        * ************************************************************************************************/
        public class Monitor_InitCode : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            private uint _Value;
            /// <summary>
            /// Stores the raw init code and notifies without decoding it. MonitorData.Update does
            /// the text lookup for monitor items.
            /// </summary>
            public uint Value
            {
                get
                {
                    return _Value;
                }
                set
                {
                    _Value = value;

                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Groups one decoder per status register so views can bind to fixed paths. Each object is
        /// created once here, and only its inputs change afterwards.
        /// </summary>
        public class MonitorSta
        {
            /* ********************************************************************************************
             * 090.系统初始化状态
             * ********************************************************************************************/
            // 090.05初始化状态
            public Monitor_InitCode SysInit = new Monitor_InitCode();

            /* ********************************************************************************************
             * 090.标准IO
             * ********************************************************************************************/
            // 090.08标准数据DI状态
            public Monitor_DataIO StandDataDI = new Monitor_DataIO();
            // 090.19标准数据DO状态
            public Monitor_DataIO StandDataDO = new Monitor_DataIO();

            /* ********************************************************************************************
             * 090.系统内部状态
             * ********************************************************************************************/
            // 090.06系统内部状态
            public Monitor_SysInterSta SysInter = new Monitor_SysInterSta();
            // 090.15系统内部输入输出IO
            public Monitor_DataIO InterIO = new Monitor_DataIO();

            /* ********************************************************************************************
             * 090.CiA402
             * ********************************************************************************************/
            // 090.02执行状态
            public Monitor_CiA402Sta CIA402 = new Monitor_CiA402Sta();

            /* ********************************************************************************************
             * 090.寻原点结果代码
             * ********************************************************************************************/
            // 090.24寻原点结果代码
            public Monitor_HomingErrorCode HomingErrorCode = new Monitor_HomingErrorCode();

            /* ********************************************************************************************
             * 090.内部输入电平与状态监控
             * ********************************************************************************************/
            public Monitor_DataIO InterDataDI = new Monitor_DataIO();
            /// <summary>
            /// Its IO rows start empty, like every Monitor_DataIO here.
            /// </summary>
            public Monitor_DataIO InterDataDO = new Monitor_DataIO();

            /* ********************************************************************************************
             * 090.外部输入输出电平与状态监控
             * ********************************************************************************************/
            public Monitor_DataIO NormalDataDI = new Monitor_DataIO();
            /// <summary>
            /// Separate decoder for the output side; fill its rows independently.
            /// </summary>
            public Monitor_DataIO NormalDataDO = new Monitor_DataIO();

            /* ********************************************************************************************
             * 090.AL状态寄存器/控制寄存器
             * ********************************************************************************************/
            // 090.09系统初始化状态
            public Monitor_ALStaRegister ALStaReg = new Monitor_ALStaRegister();
            /// <summary>
            /// These three share the generic bit-row decoder, and their IO lists must be filled
            /// with rows before any bit text shows.
            /// </summary>
            public Monitor_DataIO ALCtlReg = new Monitor_DataIO();
            public Monitor_DataIO DLStaReg = new Monitor_DataIO();
            public Monitor_DataIO DLCtlReg = new Monitor_DataIO();
        }

        /*********************************************************************************
        * class MotorPrmIdentifyData
        * 结果项
        ********************************************************************************/
        public class MotorPrmIdentData : INotifyPropertyChanged
        {

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// One result row of motor parameter identification. Value converts by DataType and
            /// builds sValue, sValue may update the editable copy sValueSet, and Desc supplies the
            /// option lines both look up.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Name starts as two nulls, unlike most records here, which use empty strings.
            /// </summary>
            public MotorPrmIdentData()
            {
                Name = new String[2];
            }

            public int Index { get; set; }
            public string Group { get; set; }
            public String[] Name { get; set; }
            public bool ShowSetButton { get; set; } = false;
            public Enums.PRO_PRIORITY Priority { get; set; }
            public bool RW { get; set; }
            public string Unit { get; set; }

            private string _desc = String.Empty;
            /// <summary>
            /// Multi-line option text. Each line becomes one entry of lsDesc, which the option
            /// lookups search for a 'value:' prefix. Null or empty text leaves the previous list in
            /// place.
            /// </summary>
            public string Desc
            {
                get
                {
                    return _desc;
                }
                set
                {
                    _desc = value;

                    OnPropertyChanged("Desc");
                    if (_desc != null && _desc.Length > 0)
                    {
                        lsDesc = _desc.Split('\n').ToList();
                    }
                }
            }

            private List<string> _lsDesc = new List<string>();
            /// <summary>
            /// Replaced as a whole by Desc, so bindings get the new list through this notification.
            /// </summary>
            public List<string> lsDesc
            {
                get
                {
                    return _lsDesc;
                }
                set
                {
                    _lsDesc = value;
                    OnPropertyChanged("lsDesc");
                }
            }

            public string DataType { get; set; }

            private double _vmin = 0;
            /// <summary>
            /// Minimum as a number; its text form is kept separately in sVmin.
            /// </summary>
            public double Vmin
            {
                get
                {
                    return _vmin;
                }
                set
                {
                    _vmin = value;
                    OnPropertyChanged("Vmin");
                }
            }
            private string _sVmin = "0";
            public string sVmin
            {
                get
                {
                    return _sVmin;
                }
                set
                {
                    _sVmin = value;
                    OnPropertyChanged("sVmin");
                }
            }

            private double _vmax = 0;
            /// <summary>
            /// Maximum as a number; its text form is kept separately in sVmax.
            /// </summary>
            public double Vmax
            {
                get
                {
                    return _vmax;
                }
                set
                {
                    _vmax = value;
                    OnPropertyChanged("Vmax");
                }
            }
            private string _sVmax = "0";
            public string sVmax
            {
                get
                {
                    return _sVmax;
                }
                set
                {
                    _sVmax = value;
                    OnPropertyChanged("sVmax");
                }
            }

            private double _vdef = 0; //Default
            /// <summary>
            /// Default value as a number; its text form is kept separately in sVdef.
            /// </summary>
            public double Vdef
            {
                get
                {
                    return _vdef;
                }
                set
                {
                    _vdef = value;
                    OnPropertyChanged("Vdef");
                }
            }
            private string _sVdef = "0";
            public string sVdef
            {
                get
                {
                    return _sVdef;
                }
                set
                {
                    _sVdef = value;
                    OnPropertyChanged("sVdef");
                }
            }

            private double _value = 0;
            /// <summary>
            /// Converts by DataType and builds sValue, then rewrites sValue for indexes 3 and 4.
            /// The type comparisons are case-sensitive, and the float branch expects 'float32'; it
            /// reads the number's bits as a single, so 1065353216 (0x3F800000) becomes 1.0 and
            /// '1.000'.
            /// </summary>
            public double Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                    if (DataType == "UINT16")
                    {
                        _value = (UInt16)value;
                        sValue = ((UInt16)_value).ToString();
                    }
                    if (DataType == "UINT32")
                    {
                        _value = (int)(UInt32)value;
                        sValue = ((UInt32)_value).ToString();
                    }
                    if (DataType == "INT16")
                    {
                        _value = (Int16)value;
                        sValue = ((Int16)_value).ToString();
                    }
                    if (DataType == "INT32")
                    {
                        _value = (Int32)value;
                        sValue = ((Int32)_value).ToString();
                    }
                    if (DataType == "float32")
                    {
                        byte[] tmpbyte = new byte[4];
                        tmpbyte[0] = (byte)((UInt32)value & 0x000000ff);
                        tmpbyte[1] = (byte)(((UInt32)value & 0x0000ff00) >> 8);
                        tmpbyte[2] = (byte)(((UInt32)value & 0x00ff0000) >> 16);
                        tmpbyte[3] = (byte)(((UInt32)value & 0xff000000) >> 24);
                        _value = BitConverter.ToSingle(tmpbyte, 0);
                        sValue = _value.ToString("f3");
                    }

                    //Index 3 自动调整执行过程，结果说明描述文本
                    if (Index == 3)
                    {
                        // Index 3 packs progress in the low byte and result in the high byte.
                        // Example: 0x0102 gives the third progress text and the second result
                        // text. A byte past its list keeps the plain number.
                        byte Process = (byte)((UInt16)Value & 0x00FF);
                        byte Result = (byte)(((UInt16)Value & 0xFF00) >> 8);
                        string[] process = new string[] { Properties.Res.Helper.未开始, Properties.Res.Helper.进行中, Properties.Res.Helper.完成 };
                        string[] result = new string[] { Properties.Res.Helper.未开始, Properties.Res.Helper.成功, Properties.Res.Helper.失败 };
                        if (Process < process.Length && Result < result.Length)
                        {
                            sValue = Properties.Res.Helper.执行过程 + process[Process] + "," + Properties.Res.Helper.执行结果 + result[Result];
                        }
                    }
                    //Index 4 自动调整设置值，描述文本
                    else if (Index == 4)
                    {
                        // Index 4 swaps the number for the full option line, matching an ASCII or
                        // a full-width colon. Contains also matches longer codes, so value 1
                        // matches a line '11:...'. Since sValue changes inside the loop, later
                        // lines are tested against the replaced text.
                        for (int i = 0; i < lsDesc.Count; i++)
                        {
                            if (lsDesc[i].Contains(sValue.ToString() + ":"))
                            {
                                sValue = lsDesc[i];
                            }
                            if (lsDesc[i].Contains(sValue.ToString() + "："))
                            {
                                sValue = lsDesc[i];
                            }
                        }
                    }

                    OnPropertyChanged("Value");
                }
            }

            /// <summary>
            /// True until the first sValue assignment. With IsUpdate it decides whether sValueSet
            /// follows sValue.
            /// </summary>
            public bool IsInit { get; set; } = true;
            public bool IsUpdate { get; set; } = false;
            private string _sValue = "0";

            /// <summary>
            /// After the first assignment, sValueSet follows sValue only while IsUpdate is true, so
            /// edits in sValueSet survive later reads. For dropdown indexes 0, 1, 4, 6 and 10 it
            /// takes the matching option line instead.
            /// </summary>
            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                    if (IsInit || IsUpdate)
                    {
                        IsInit = false;

                        //下拉列表项必须使用for循环找到当前的下拉菜单属性值
                        if (Index == 0 || Index == 1 || Index == 4 || Index == 6 || Index == 10)
                        {
                            foreach (var e in lsDesc)
                            {
                                if (e.Contains(sValue.ToString() + ":"))
                                {
                                    sValueSet = e;
                                }
                                if (e.Contains(sValue.ToString() + "："))
                                {
                                    sValueSet = e;
                                }
                            }
                        }
                        else
                        {
                            sValueSet = sValue;
                        }
                    }

                    OnPropertyChanged("sValue");
                }
            }

            private string _sValueSet = "0";
            public string sValueSet
            {
                // Read-only items always mirror sValue, whatever was set.
                get
                {
                    if (RW == false)
                    {
                        _sValueSet = sValue;
                    }
                    return _sValueSet;
                }
                set
                {
                    _sValueSet = value;
                    OnPropertyChanged("sValueSet");
                }
            }

            /// <summary>
            /// Text range, '(0~0)' until assigned.
            /// </summary>
            private string _sRange = "(0~0)";
            public string sRange
            {
                get
                {
                    return _sRange;
                }
                set
                {
                    _sRange = value;
                    OnPropertyChanged("sRange");
                }
            }

            public string Remark { get; set; }

            public int Queue { get; set; }

            public BitmapSource Icon { get; set; }

            private Brush _background = System.Windows.Media.Brushes.White;
            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    _background = value;
                    OnPropertyChanged("Background");
                }
            }

            private Brush _Foreground = System.Windows.Media.Brushes.Black;
            public Brush Foreground
            {
                get
                {
                    return _Foreground;
                }
                set
                {
                    _Foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }

            private bool _isEnabled = true;
            /// <summary>
            /// Read-only items report false from both getter and setter, so they cannot be enabled.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    if (RW == false)
                    {
                        _isEnabled = false;
                    }
                    return _isEnabled;
                }
                set
                {
                    _isEnabled = value;
                    if (RW == false)
                    {
                        _isEnabled = false;
                    }

                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /* ************************************************************************************************
         * Trial Run
         * ************************************************************************************************/
        [Serializable]
        public class TrialRunData : DriveMaster.ViewModelBase,ICloneable
        {
            /// <summary>
            /// MemberwiseClone copies references, so the clone shares the LsDesc collection, the
            /// Name array and the brushes with the original.
            /// </summary>
            public Property.TrialRunData ShallowClone()
            {
                return this.Clone() as Property.TrialRunData;
            }
            // クローンメソッドの実装
            public object Clone() { return this.MemberwiseClone(); }

            /// <summary>
            /// Copies through a JSON round trip. Only public properties that Newtonsoft reads and
            /// writes survive, Icon is excluded by JsonIgnore, and the parameterless constructor
            /// runs first. Setters with side effects also run while the copy is filled.
            /// </summary>
            public Property.TrialRunData DeepClone()
            {
                string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);

                Property.TrialRunData cloneObj = Newtonsoft.Json.JsonConvert.DeserializeObject<Property.TrialRunData>(jsonData);
                return cloneObj;
            }

            /// <summary>
            /// Explicit interface form, forwarding to the public Clone.
            /// </summary>
            object ICloneable.Clone()
            {
                return Clone();
            }
            /// <summary>
            /// Returns a new command object on every read. Its argument's text becomes sValueSet
            /// unless it is '-1', the index a selector reports with nothing selected.
            /// </summary>
            public ICommand SelectionChanged
            {
                get => new DriveMaster.AnotherCommandImplementation(UpdateValueExecute);
            }

            private void UpdateValueExecute(object obj)
            {
                try
                {
                    // A null argument throws on ToString and is swallowed, leaving sValueSet
                    // unchanged.
                    if (obj.ToString() != "-1") sValueSet = obj.ToString();
                }
                catch (Exception)
                {
                }
            }

            public TrialRunData(Property.TrialRunData t)
            {
            }

            public int Index { get; set; }
            public string Group { get; set; }
            public String[] Name { get; set; }
            /// <summary>
            /// Reads Name[0], so it throws while Name is null.
            /// </summary>
            public string TitleName { get => Name[0]; }
            public bool ShowSetButton { get; set; } = false;

            public Enums.PRO_PRIORITY Priority { get; set; }
            public bool RW { get; set; }
            public string Unit { get; set; }

            private string _desc = String.Empty;
            /// <summary>
            /// Unlike MotorPrmIdentData, this refills the existing LsDesc in place, so bound lists
            /// see Clear and Add notifications rather than a new collection. Equal text is ignored
            /// outright.
            /// </summary>
            public string Desc
            {
                get
                {
                    return _desc;
                }
                set
                {
                    if (_desc != value)
                    {
                        _desc = value;

                        OnPropertyChanged("Desc");
                        if (_desc != null && _desc.Length > 0)
                        {
                            LsDesc.Clear();
                            string[] tmp = _desc.Split('\n');
                            if (tmp == null)
                            {

                            }
                            else
                                tmp.ToList().ForEach(d => { LsDesc.Add(d); });
                        }
                    }
                }
            }
            private ObservableCollection<string> _lsDesc = new ObservableCollection<string>();
            /// <summary>
            /// Option lines consulted by the sValue setter for dropdown indexes.
            /// </summary>
            public ObservableCollection<string> LsDesc
            {
                get
                {
                    return _lsDesc;
                }
                set
                {
                    if (_lsDesc != value)
                    {
                        _lsDesc = value;
                        OnPropertyChanged("LsDesc");
                    }

                }
            }
            public string DataType { get; set; }

            private double _vmin = 0;
            /// <summary>
            /// Changing the minimum rebuilds sVmin and sRange; Vmin 10 with sVmax '500' gives '(10
            /// ~ 500)'.
            /// </summary>
            public double Vmin
            {
                get
                {
                    return _vmin;
                }
                set
                {
                    if (_vmin != value)
                    {
                        _vmin = value;
                        OnPropertyChanged("Vmin");
                        sVmin = _vmin.ToString();
                        OnPropertyChanged("sVmin");
                        if (sVmin.Length + sVmax.Length == 0)
                        {
                            sRange = String.Empty;
                        }
                        else
                        {
                            sRange = String.Format("({0} ~ {1})", sVmin, sVmax);
                        }
                    }
                }
            }

            private string _sVmin = "0";
            public string sVmin
            {
                get
                {
                    return _sVmin;
                }
                set
                {
                    if (_sVmin != value)
                    {
                        _sVmin = value;
                        OnPropertyChanged("sVmin");
                    }
                }
            }

            private double _vmax = 0;
            /// <summary>
            /// Changing the maximum rebuilds sVmax and sRange the same way.
            /// </summary>
            public double Vmax
            {
                get
                {
                    return _vmax;
                }
                set
                {
                    if (_vmax != value)
                    {
                        _vmax = value;
                        sVmax = _vmax.ToString();
                        OnPropertyChanged("Vmax");
                        if (sVmin.Length + sVmax.Length == 0)
                        {
                            sRange = String.Empty;
                        }
                        else
                        {
                            sRange = String.Format("({0} ~ {1})", sVmin, sVmax);
                        }
                    }
                }
            }
            private string _sVmax = "0";
            public string sVmax
            {
                get
                {
                    return _sVmax;
                }
                set
                {
                    if (_sVmax != value)
                    {
                        _sVmax = value;
                        OnPropertyChanged("sVmax");
                    }
                }
            }

            private int _value = 0;
            /// <summary>
            /// Stores an int and formats sValue by DataType. UINT16 and INT16 also truncate the
            /// stored value, so 70000 as UINT16 is stored and shown as 4464, and -1 as UINT32 shows
            /// 4294967295.
            /// </summary>
            public int Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    if (_value != value)
                    {

                        _value = value;
                        // The generic text is set first so unknown data types still show the
                        // number. The typed branches then overwrite it, which can run the sValue
                        // setter twice.
                        sValue = _value.ToString();
                        if (DataType == "UINT16")
                        {
                            _value = (UInt16)value;
                            sValue = ((UInt16)_value).ToString();
                        }
                        if (DataType == "UINT32")
                        {
                            _value = (int)value;
                            sValue = ((UInt32)_value).ToString();
                        }
                        if (DataType == "INT16")
                        {
                            _value = (Int16)value;
                            sValue = ((Int16)_value).ToString();
                        }
                        if (DataType == "INT32")
                        {
                            _value = (int)value;
                            sValue = ((Int32)_value).ToString();
                        }

                        OnPropertyChanged("Value");
                    }
                }
            }


            /// <summary>
            /// True until sValue first changes.
            /// </summary>
            public bool IsInit { get; set; } = true;
            public bool IsUpdate { get; set; } = false;
            private string _sValue = "0";
            /// <summary>
            /// Acts only when the text differs. While IsInit or IsUpdate is set, sValueSet copies
            /// it, and for indexes 1, 9, 21, 37, 39 and 44 it becomes the option line containing
            /// 'value:'.
            /// </summary>
            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    if (_sValue != value)
                    {
                        _sValue = value;
                        if (IsInit || IsUpdate)
                        {
                            IsInit = false;
                            sValueSet = sValue;

                            // Only the ASCII colon is matched here, unlike MotorPrmIdentData.
                            if (Index == 39 || Index == 9 || Index == 21 || Index == 37 || Index == 1 || Index == 44)
                            {
                                foreach (var e in LsDesc)
                                {
                                    if (e.Contains(sValue.ToString() + ":"))
                                    {
                                        sValueSet = e;
                                    }
                                }
                            }
                        }
                        OnPropertyChanged("sValue");

                    }

                }
            }

            private string _sValueSet = "0";
            /// <summary>
            /// Read-only items return sValue; writable ones return the last value set.
            /// </summary>
            public string sValueSet
            {
                get
                {
                    if (RW == false)
                    {
                        _sValueSet = sValue;
                    }
                    return _sValueSet;
                }
                set
                {
                    if (_sValueSet != value)
                    {
                        _sValueSet = value;
                        OnPropertyChanged("sValueSet");
                    }

                }
            }

            private string _sRange = "(0~0)";
            /// <summary>
            /// Rebuilt by Vmin and Vmax; notifies only on change.
            /// </summary>
            public string sRange
            {
                get
                {
                    return _sRange;
                }
                set
                {
                    if (_sRange != value)
                    {
                        _sRange = value;

                        OnPropertyChanged("sRange");
                    }

                }
            }

            public string Remark { get; set; }

            public int Queue { get; set; }

            /// <summary>
            /// Excluded from DeepClone's JSON, so a deep copy has no icon.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public BitmapSource Icon { get; set; }

            private Brush _background = System.Windows.Media.Brushes.White;
            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    if (_background != value)
                    {
                        _background = value;
                        OnPropertyChanged("Background");
                    }

                }
            }

            private Brush _Foreground = System.Windows.Media.Brushes.Black;
            public Brush Foreground
            {
                get
                {
                    return _Foreground;
                }
                set
                {
                    if (_Foreground != value)
                    {
                        _Foreground = value;
                        OnPropertyChanged("Foreground");
                    }

                }
            }

            private bool _isEnabled = true;
            /// <summary>
            /// Read-only items always report false.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    if (RW == false)
                    {
                        _isEnabled = false;
                    }
                    return _isEnabled;
                }
                set
                {
                    _isEnabled = value;
                    if (RW == false)
                    {
                        _isEnabled = false;
                    }
                    OnPropertyChanged("IsEnabled");
                }
            }

            private Boolean? _IsWriteOk = null;
            /// <summary>
            /// Notifies on every assignment.
            /// </summary>
            public Boolean? IsWriteOk
            {
                get => _IsWriteOk;
                set
                {
                    _IsWriteOk = value;
                    OnPropertyChanged("IsWriteOk");
                }
            }
            private Visibility _IsVisibile = Visibility.Visible;
            /// <summary>
            /// Notifies on every assignment.
            /// </summary>
            public Visibility IsVisibile
            {
                get => _IsVisibile;
                set
                {
                    _IsVisibile = value;
                    OnPropertyChanged("IsVisibile");
                }
            }

            /// <summary>
            /// Name gets two null slots, which must be filled before TitleName is shown.
            /// </summary>
            public TrialRunData()
            {
                Name = new String[2];
            }
        }

        /* ************************************************************************************************
         * 出厂试验
         * ************************************************************************************************/
        public class ProdTestData : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// One factory-test row. Value splits the number into text and bytes, sValue drives the
            /// editable copy sValueSet, and ValueSet parses the edited text back to a number.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Fills the three progress texts and the three result texts in fixed order, indexed 0
            /// to 2.
            /// </summary>
            public ProdTestData()
            {
                lsDescProc.Add(Properties.Res.Helper.未开始);
                lsDescProc.Add(Properties.Res.Helper.进行中);
                lsDescProc.Add(Properties.Res.Helper.测试完成);

                lsDescResult.Add(Properties.Res.Helper.未测试);
                lsDescResult.Add(Properties.Res.Helper.测试成功);
                lsDescResult.Add(Properties.Res.Helper.测试失败);
            }

            public int Number { get; set; }
            public string Group { get; set; }
            public string Name { get; set; }
            public int User { get; set; }
            public bool RW { get; set; }
            public string Unit { get; set; }

            private string _desc = String.Empty;
            /// <summary>
            /// Splits the option text into lsDesc lines. Null or empty text keeps the old list.
            /// </summary>
            public string Desc
            {
                get
                {
                    return _desc;
                }
                set
                {
                    _desc = value;

                    OnPropertyChanged("Desc");
                    if (_desc != null && _desc.Length > 0)
                    {
                        lsDesc = _desc.Split('\n').ToList();
                    }
                }
            }

            private List<string> _lsDesc = new List<string>();
            public List<string> lsDesc
            {
                get
                {
                    return _lsDesc;
                }
                set
                {
                    _lsDesc = value;
                    OnPropertyChanged("lsDesc");
                }
            }
            /// <summary>
            /// Progress texts filled by the constructor.
            /// </summary>
            public List<string> lsDescProc { get; set; } = new List<string>();
            /// <summary>
            /// Result texts filled by the constructor.
            /// </summary>
            public List<string> lsDescResult { get; set; } = new List<string>();
            public string DataType { get; set; }

            private int _vmin = 0;
            /// <summary>
            /// Minimum as an int, notified on every assignment.
            /// </summary>
            public int Vmin
            {
                get
                {
                    return _vmin;
                }
                set
                {
                    _vmin = value;
                    OnPropertyChanged("Vmin");
                }
            }
            private int _vmax = 0;
            /// <summary>
            /// Maximum as an int, notified on every assignment.
            /// </summary>
            public int Vmax
            {
                get
                {
                    return _vmax;
                }
                set
                {
                    _vmax = value;
                    OnPropertyChanged("Vmax");
                }
            }
            private string _sVmin = "0";
            public string sVmin
            {
                get
                {
                    return _sVmin;
                }
                set
                {
                    _sVmin = value;
                    OnPropertyChanged("sVmin");
                }
            }

            private string _sVmax = "0";
            public string sVmax
            {
                get
                {
                    return _sVmax;
                }
                set
                {
                    _sVmax = value;
                    OnPropertyChanged("sVmax");
                }
            }
            private string _sRange = "(0~0)";
            /// <summary>
            /// Text range, '(0~0)' until assigned.
            /// </summary>
            public string sRange
            {
                get
                {
                    return _sRange;
                }
                set
                {
                    _sRange = value;
                    OnPropertyChanged("sRange");
                }
            }

            private String _testType;
            /// <summary>
            /// Test type text; stored and notified only.
            /// </summary>
            public String TestType
            {
                get
                {
                    return _testType;
                }
                set
                {
                    _testType = value;
                    OnPropertyChanged("TestType");
                }
            }
            private String _editMode;
            /// <summary>
            /// 'SELECT' makes sValue look up the matching option line.
            /// </summary>
            public String EditMode
            {
                get
                {
                    return _editMode;
                }
                set
                {
                    _editMode = value;
                    OnPropertyChanged("EditMode");
                }
            }

            private byte[] _Byte = new byte[4] { 0, 0, 0, 0 };
            /// <summary>
            /// Little-endian bytes of Value for 16- and 32-bit types. UINT16 replaces the array and
            /// notifies, UINT32 writes into the current array without notifying, and other types
            /// leave it as it was.
            /// </summary>
            public byte[] Byte
            {
                get
                {
                    return _Byte;
                }
                set
                {
                    _Byte = value;
                    OnPropertyChanged("Byte");
                }
            }

            private int _value = 0;
            /// <summary>
            /// Stores the int, notifies, then formats sValue by DataType; UINT16 also fills Byte,
            /// ValueHi and ValueLo. Example: 0x1234 as UINT16 gives Byte 34 12 00 00, ValueLo 0x34
            /// and ValueHi 0x12.
            /// </summary>
            public int Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    byte[] buff = new byte[4] { 0x00, 0x00, 0x00, 0x00 };
                    _value = value;
                    OnPropertyChanged("Value");
                    sValue = _value.ToString();
                    if (DataType == "UINT16")
                    {
                        sValue = ((UInt16)_value).ToString();
                        buff[0] = (byte)((UInt16)value & 0x00ff);
                        buff[1] = (byte)(((UInt16)value & 0xff00) >> 8);
                        Byte = buff;
                        if (Number == 9)
                        {
                            Debug.WriteLine(String.Format("{0}, {1}, {2}", value, Byte[0], Byte[1]));
                        }
                        ValueHi = (byte)(((UInt16)value & 0xff00) >> 8);
                        ValueLo = (byte)((UInt16)value & 0x00ff);
                    }
                    if (DataType == "UINT32")
                    {
                        sValue = ((UInt32)_value).ToString();
                        // Masking an int with the uint constant promotes both to long, so the top
                        // byte of a negative value is still taken correctly; -1 gives FF FF FF FF.
                        Byte[0] = (byte)(value & 0x000000ff);
                        Byte[1] = (byte)((value & 0x0000ff00) >> 8);
                        Byte[2] = (byte)((value & 0x00ff0000) >> 16);
                        Byte[3] = (byte)((value & 0xff000000) >> 24);
                    }
                    if (DataType == "INT16")
                    {
                        sValue = ((Int16)_value).ToString();
                    }
                    if (DataType == "INT32")
                    {
                        sValue = ((Int32)_value).ToString();
                    }
                }
            }

            private byte _valueLo = 0;
            /// <summary>
            /// Low byte of a UINT16 Value.
            /// </summary>
            public byte ValueLo
            {
                get
                {
                    return _valueLo;
                }
                set
                {
                    _valueLo = value;
                    OnPropertyChanged("ValueLo");
                }
            }
            private byte _valueHi = 0;
            /// <summary>
            /// High byte of a UINT16 Value.
            /// </summary>
            public byte ValueHi
            {
                get
                {
                    return _valueHi;
                }
                set
                {
                    _valueHi = value;
                    OnPropertyChanged("ValueHi");
                }
            }

            /// <summary>
            /// True until sValue is first assigned.
            /// </summary>
            public bool IsInit { get; set; } = true;
            public bool IsUpdate { get; set; } = false;
            private string _sValue = "0";
            /// <summary>
            /// While IsInit or IsUpdate is set, sValueSet copies it and, in SELECT mode, becomes
            /// the option line containing 'value:'.
            /// </summary>
            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                    if (IsInit || IsUpdate)
                    {
                        IsInit = false;

                        sValueSet = sValue;
                        if (EditMode == "SELECT")
                        {
                            foreach (var e in lsDesc)
                            {
                                if (e.Contains(sValue.ToString() + ":"))
                                {
                                    sValueSet = e;
                                }
                            }
                        }
                    }

                    OnPropertyChanged("sValue");
                }
            }
            private int _ValueSet = 0;
            /// <summary>
            /// Writable items parse the number from sValueSet, taking the part before ':' of an
            /// option line, so '2:Auto' gives 2. Read-only items return Value. Non-numeric text
            /// throws FormatException from the getter. An assigned value is replaced on the next
            /// read.
            /// </summary>
            public int ValueSet
            {
                get
                {
                    if (RW == false)
                    {
                        _ValueSet = Value;
                    }
                    else
                    {
                        String tmp = sValueSet;
                        if (sValueSet.Contains(":"))
                        {
                            tmp = sValueSet.Split(':')[0];
                        }
                        _ValueSet = Convert.ToInt32(tmp);
                    }
                    return _ValueSet;
                }
                set
                {
                    _ValueSet = value;
                    OnPropertyChanged("ValueSet");
                }
            }
            private string _sValueSet = "0";
            /// <summary>
            /// Read-only items return sValue; writable ones return the last value set.
            /// </summary>
            public string sValueSet
            {
                get
                {
                    if (RW == false)
                    {
                        _sValueSet = sValue;
                    }
                    return _sValueSet;
                }
                set
                {
                    _sValueSet = value;
                    OnPropertyChanged("sValueSet");
                }
            }

            public BitmapSource Icon { get; set; }

            private Brush _background = System.Windows.Media.Brushes.White;
            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    _background = value;
                    OnPropertyChanged("Background");
                }
            }

            private Brush _Foreground = System.Windows.Media.Brushes.White;
            public Brush Foreground
            {
                get
                {
                    return _Foreground;
                }
                set
                {
                    _Foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
            private bool _isEnabled = true;
            /// <summary>
            /// Read-only items always report false.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    if (RW == false)
                    {
                        _isEnabled = false;
                    }
                    return _isEnabled;
                }
                set
                {
                    _isEnabled = value;
                    if (RW == false)
                    {
                        _isEnabled = false;
                    }
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        /* ************************************************************************************************
        * 设备信息页面(基本信息，数据库版本等)
        * ************************************************************************************************/
        public class DeviceInfo : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Device information page: identity entries, local database versions and connection
            /// details, each kept in a fixed sub-object.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Get-only sub-objects created once, so bindings keep the same instances and only
            /// their contents change.
            /// </summary>
            public IDInfo ID { get; } = new IDInfo();
            public DatabaseVersionInfo DbVersion { get; } = new DatabaseVersionInfo();
            public ConnectionInfo Connection { get; } = new ConnectionInfo();

            public class IDInfo : INotifyPropertyChanged
            {
                /// <summary>
                /// One identity entry. Its number, length, type, access and name describe the item,
                /// and Value holds the text read from the device. Only Value raises a change event,
                /// and only on change.
                /// </summary>
                public class cIDInfo : INotifyPropertyChanged
                {
                    // Inherited from LINK-UP manual

                    public int ID_No_cIDInfo { get; set; }
                    public int DataLength_cIDInfo { get; set; }
                    public int DataType_cIDInfo { get; set; }
                    public string RWProperty_cIDInfo { get; set; }
                    public string Name_cIDInfo { get; set; }

                    // Declare the event
                    public event PropertyChangedEventHandler PropertyChanged;

                    public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                    {
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                    }

                    private string _value;
                    public string Value
                    {
                        get
                        {
                            return _value;
                        }
                        set
                        {
                            if (_value != value)
                            {
                                _value = value;
                                OnPropertyChanged("Value");
                            }
                        }
                    }
                    /// <summary>
                    /// Extra text for the entry; stored without notification.
                    /// </summary>
                    public string AddInfo { get; set; }
                }

                // Declare the event
                public event PropertyChangedEventHandler PropertyChanged;

                public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }

                private string _deviceTypeAddInfo;

                /// <summary>
                /// Extra text for the device type; notified on change.
                /// </summary>
                public string DeviceTypeAddInfo
                {
                    get
                    {
                        return _deviceTypeAddInfo;
                    }
                    set
                    {
                        if (_deviceTypeAddInfo != value)
                        {
                            _deviceTypeAddInfo = value;
                            OnPropertyChanged("DeviceTypeAddInfo");
                        }
                    }
                }

                /// <summary>
                /// Fixed slots, one per identity item. Each starts with default fields and an empty
                /// value.
                /// </summary>
                public cIDInfo DeviceType { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=2
                public cIDInfo DeviceName { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=109
                public cIDInfo ProductCode { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=12
                public cIDInfo SerialNumber { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=13
                public cIDInfo ProductionDate { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=230
                public cIDInfo StationAddress { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=171
                public cIDInfo HardwareVersion { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=67
                public cIDInfo SoftwareVersionFirst { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=8
                public cIDInfo SoftwareVersionSecond { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=9
                public cIDInfo FirmwareInfoFirst { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=202
                public cIDInfo FirmwareInfoSecond { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=205
                public cIDInfo CoCpuProtocolVersion { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=204
                public cIDInfo CoCpuFirmwareVersion { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=206
                public cIDInfo DeviceDescriptionFileVersion { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=200
                public cIDInfo PcbVersion { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=102
                public cIDInfo RemarkInfo { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=203
                public cIDInfo FirstEncoderModel { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=0
                public cIDInfo SecondEncoderModel { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=0
                public cIDInfo MotorModel { get; } = new cIDInfo(); // Inherited from LINK-UP manual ID=0
                public cIDInfo ProfinetDeviceName { get; } = new cIDInfo();
                public cIDInfo ProfinetIPAdress { get; } = new cIDInfo();
                public cIDInfo ProfinetIPSubnetMask { get; } = new cIDInfo();
                public cIDInfo ProfinetGatewayAdress { get; } = new cIDInfo();
                public cIDInfo ProfinetMacAdress { get; } = new cIDInfo();
                public cIDInfo ProfinetCPUVer { get; } = new cIDInfo();
            }

            /// <summary>
            /// Version strings per local database. They raise no change notification, so views must
            /// be refreshed another way after assignment.
            /// </summary>
            public class DatabaseVersionInfo
            {
                public string DriveProProtocol { get; set; }
                public string StandardServoParameter { get; set; }
                public string DBStandardServoParameter { get; set; }
                public string ObjectDictionary { get; set; }
                public string Eeprom { get; set; }
                public string ProductTestDatabase { get; set; }
                public string MonitorDatabase { get; set; }
                public string IoDatabase { get; set; }
                public string InnerIoDatabase { get; set; }
                public string SystemInitStatus { get; set; }
                public string SystemErrorCode { get; set; }
                public string CustomServoParameter { get; set; }
                public string TrialRunDatabase { get; set; }
                public string SystemIdentifyDatabase { get; set; }
                public string MotorIdentifyDatabase { get; set; }
                public string MechAnalysisDatabase { get; set; }
                public string IDDatabaseVersion { get; set; }
            }

            /// <summary>
            /// Connection details. Setting DeviceType derives the other type fields.
            /// </summary>
            public class ConnectionInfo
            {
                private string _ProtocolType;
                private string _DeviceType;
                public string ProtocolType
                {
                    get => _ProtocolType;
                    set
                    {
                        _ProtocolType = value;
                    }
                }
                /// <summary>
                /// Splits the type string on '-'. The first segment always goes to FirstDeviceType.
                /// A five-segment string that starts with one particular series code also sets
                /// ProductSeries and takes CustomNumber from the last segment, and two series codes
                /// get a replacement prefix in LafterDeviceName and LafterDeviceType. A null string
                /// sets nothing, and fields derived from an earlier value are never cleared.
                /// </summary>
                public string DeviceType
                {
                    get => _DeviceType;
                    set
                    {
                        _DeviceType = value;
                        var data = _DeviceType?.Split('-');
                        if (data != null && data.Length != 0) FirstDeviceType = data[0];
                        if (data?.Length == 5 && data[0] == "CDRD") { ProductSeries = data[0]; CustomNumber = data[4]; }
                        if (data != null && data.Length != 0)
                        {
                            //设备名片替换相关信息
                            var replace = data;
                            // replace is the same array as data, not a copy. FirstDeviceType and
                            // ProductSeries were assigned before this, so they keep the original
                            // first segment, while the joined result carries the new one.
                            if (data[0] == "CDRD") { replace[0] = "XSFD"; LafterDeviceName = "XSFD"; LafterDeviceType = string.Join("-", replace); }
                            if (data[0] == "CDRA") { replace[0] = "XSFA"; LafterDeviceName = "XSFA"; LafterDeviceType = string.Join("-", replace); }


                        }
                    }
                }
                /// <summary>
                /// First dash-separated segment of the last DeviceType.
                /// </summary>
                public string FirstDeviceType { get; set; }
                public string DeviceName { get; set; }
                public string ProtocolVersion { get; set; }
                public string ProductSeries { get; set; }
                public string CustomNumber { get; set; }
                /// <summary>
                /// 用于确认分支
                /// 同时用于确认是否固件与软件ID相同
                /// 0:使用固件本身的分支对应数据库
                /// else：使用数据库中写入的备份固件库，现在固件中会带备份IDDatabase分支信息(MACC中的10004Dh,11168Dh), 32位
                /// </summary>
                public uint FirmwareBranchNumber { get; set; }
                /// <summary>
                /// Unchanged for types without a replacement prefix.
                /// </summary>
                public string LafterDeviceType { get; set; }
                public string LafterDeviceName { get; set; }
            }
        }

        /* ************************************************************************************************
        * 变量
        * ************************************************************************************************/
        public class IDInformation : INotifyPropertyChanged
        {
            /// <summary>
            /// Both version texts start empty, never null.
            /// </summary>
            private string m_DeviceDataBaseVerion = "";
            private string m_LocalDataBaseVerion = "";

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Search number of the ID item.
            /// </summary>
            public int Number { get; set; }     //ID ID search number
            public int DataLength { get; set; } //ID's length
            public string Name { get; set; }    //ID Name

            public string DataType { get; set; }    //int,string

            /// <summary>
            /// Version text reported by the device; notified on change.
            /// </summary>
            public string DeviceDataBaseVerion  //device database ID name
            {
                get
                {
                    return m_DeviceDataBaseVerion;
                }
                set
                {
                    if (m_DeviceDataBaseVerion != value)
                    {
                        m_DeviceDataBaseVerion = value;
                        OnPropertyChanged("DeviceDataBaseVerion");
                    }
                }
            }
            /// <summary>
            /// Version text from the local database; notified on change.
            /// </summary>
            public string LocalDataBaseVerion    //local database ID name
            {
                get
                {
                    return m_LocalDataBaseVerion;
                }
                set
                {
                    if (m_LocalDataBaseVerion != value)
                    {
                        m_LocalDataBaseVerion = value;
                        OnPropertyChanged("LocalDataBaseVerion");
                    }
                }
            }

            /// <summary>
            /// Plain access number kept alongside the text form in RW_Property.
            /// </summary>
            public int Right { get; set; }    //ID RW Property
            public string RW_Property { get; set; }    //ID RW Property
            public BitmapSource Icon { get; set; }    //color display
        }

        /* ************************************************************************************************
        * 变量
        * ************************************************************************************************/
        public class DBDevType : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Plain lists with no notification. Only AddInfoCollection is created up front; the
            /// lists start null.
            /// </summary>
            public string Series { get; set; }
            public List<string> Current { get; set; }
            public List<string> Voltage { get; set; }
            public List<string> Encoder1 { get; set; }
            public List<string> Encoder2 { get; set; }
            public List<string> NetType { get; set; }
            public List<string> Option1 { get; set; }
            public List<string> Option2 { get; set; }
            public List<string> Special { get; set; }
            public Dictionary<string, string> AddInfoCollection { get; set; } = new Dictionary<string, string>();
        }

        /* ************************************************************************************************
        * 变量 for CDRA
        * ************************************************************************************************/
        public class DBDevTypeCDRA : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }


            /// <summary>
            /// Same shape as DBDevType for this family, with only AddInfoCollection created up
            /// front.
            /// </summary>
            public string Series { get; set; }
            public List<string> AxisNum { get; set; }
            public List<string> PowerType { get; set; }
            public List<string> VoltageLeval { get; set; }


            public List<string> EncoderType { get; set; }
            public List<string> SafeBrake { get; set; }
            public List<string> CustomNum { get; set; }

            public Dictionary<string, string> AddInfoCollection { get; set; } = new Dictionary<string, string>();
        }

        /* ************************************************************************************************
        * 变量 for CDRD
        * ************************************************************************************************/
        public class DBDevTypeCDRD : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }


            /// <summary>
            /// Like the previous family, but AdditionalInfo is also created empty.
            /// </summary>
            public string Series { get; set; }
            public List<string> AxisOutputCurrentType { get; set; }
            public List<string> VoltageLeval { get; set; }


            public List<string> EncoderType { get; set; }
            public List<string> SafeBrake { get; set; }
            public List<string> CustomNum { get; set; }

            public List<string> AdditionalInfo { get; set; } = new List<string>();
            public Dictionary<string, string> AddInfoCollection { get; set; } = new Dictionary<string, string>();
        }
        /* ************************************************************************************************
        * 变量 for CCR
        * ************************************************************************************************/
        public class DBDevTypeCCR : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Here AdditionalInfo starts null; only AddInfoCollection is created up front.
            /// </summary>
            public string Series { get; set; }
            public List<string> AxisOutputCurrentType { get; set; }
            public List<string> VoltageLeval { get; set; }
            public List<string> NetType { get; set; }
            public List<string> CustomNum { get; set; }
            public List<string> AdditionalInfo { get; set; }
            public Dictionary<string, string> AddInfoCollection { get; set; } = new Dictionary<string, string>();
        }

        /* ************************************************************************************************
        * 变量 for 历史故障
        * ************************************************************************************************/
        public class HisFaultLog : INotifyPropertyChanged
        {
            //詳細故障記録
            public DetailFault[] Details = new DetailFault[16];

            public class Fault : INotifyPropertyChanged
            {
                /// <summary>
                /// Sixteen parallel slots: NO, Desc and IsVisible share an index, so a slot's
                /// number, text and visibility must be updated together.
                /// </summary>
                public ObservableCollection<UInt16> NO { get; set; } = new ObservableCollection<UInt16>();//内部的位置
                public ObservableCollection<String> Desc { get; set; } = new ObservableCollection<String>();
                public ObservableCollection<Visibility> IsVisible { get; set; } = new ObservableCollection<Visibility>();

                public event PropertyChangedEventHandler PropertyChanged;

                public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }
                }
                /// <summary>
                /// Fills all 16 slots with 0, an empty text and Collapsed, so indexes 0 to 15 are
                /// always valid.
                /// </summary>
                public Fault()
                {
                    for (int i = 0; i < 16; i++)
                    {
                        NO.Add((UInt16)0);
                        Desc.Add("");
                        IsVisible.Add(Visibility.Collapsed);
                    }
                }
            }
            public class Alarm : INotifyPropertyChanged
            {
                /// <summary>
                /// Same 16-slot parallel layout as Fault.
                /// </summary>
                public ObservableCollection<UInt16> NO { get; set; } = new ObservableCollection<UInt16>();//内部的位置
                public ObservableCollection<String> Desc { get; set; } = new ObservableCollection<String>();
                public ObservableCollection<Visibility> IsVisible { get; set; } = new ObservableCollection<Visibility>();

                public event PropertyChangedEventHandler PropertyChanged;

                public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }
                }
                /// <summary>
                /// Fills all 16 slots as Fault does.
                /// </summary>
                public Alarm()
                {
                    for (int i = 0; i < 16; i++)
                    {
                        NO.Add((UInt16)0);
                        Desc.Add("");
                        IsVisible.Add(Visibility.Collapsed);
                    }
                }
            }
            public class DetailFault : INotifyPropertyChanged
            {
                /// <summary>
                /// A1 to A4 store their text in _thisPwrOnTime, _thisRunTime, _TotalPwrOnTime and
                /// _TotalRunTime respectively.
                /// </summary>
                private string _thisPwrOnTime;
                private string _thisRunTime;
                private string _TotalPwrOnTime;
                private string _TotalRunTime;
                private string _sTime;
                private UInt32 _Time;
                private string _sDate;

                /// <summary>
                /// Sixteen parallel slots, filled by the constructor like Fault.
                /// </summary>
                public ObservableCollection<UInt16> NO { get; set; } = new ObservableCollection<UInt16>();
                public ObservableCollection<String> Desc { get; set; } = new ObservableCollection<String>();
                public ObservableCollection<Visibility> IsVisible { get; set; } = new ObservableCollection<Visibility>();

                private UInt32 _Date = 0;

                // Declare the event
                public event PropertyChangedEventHandler PropertyChanged;
                public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(name));
                    }
                }

                /// <summary>
                /// Prepares the 16 detail slots with zeros, empty texts and Collapsed.
                /// </summary>
                public DetailFault()
                {
                    for (int i = 0; i < 16; i++)
                    {
                        NO.Add((UInt16)0);
                        Desc.Add("");
                        IsVisible.Add(Visibility.Collapsed);
                    }
                }
                public string A1
                {
                    get
                    {
                        return _thisPwrOnTime;
                    }
                    set
                    {
                        _thisPwrOnTime = value;
                        OnPropertyChanged("A1");
                    }
                }
                public string A2
                {
                    get
                    {
                        return _thisRunTime;
                    }
                    set
                    {
                        _thisRunTime = value;
                        OnPropertyChanged("A2");
                    }
                }
                public string A3
                {
                    get
                    {
                        return _TotalPwrOnTime;
                    }
                    set
                    {
                        _TotalPwrOnTime = value;
                        OnPropertyChanged("A3");
                    }
                }
                public string A4
                {
                    get
                    {
                        return _TotalRunTime;
                    }
                    set
                    {
                        _TotalRunTime = value;
                        OnPropertyChanged("A4");
                    }
                }


                /// <summary>
                /// Set only by Time; these byte fields raise no notification of their own.
                /// </summary>
                public byte Week { get; set; }
                public byte Second { get; set; }
                public byte Minute { get; set; }
                public byte Hour { get; set; }


                public string 故障发生时刻 { get => _sTime; set { _sTime = value; OnPropertyChanged("故障发生时刻"); } }

                /// <summary>
                /// Unpacks the time word lowest byte first: week, second, minute, hour. Example:
                /// 0x0E1E0503 gives 'Week3 14:30:05'. Only the text notifies.
                /// </summary>
                public UInt32 Time
                {
                    get { return _Time; }
                    set
                    {
                        _Time = value;
                        Week = (byte)((value) & 0xFF);
                        Second = (byte)((value >> 8) & 0xFF);
                        Minute = (byte)((value >> 16) & 0xFF);
                        Hour = (byte)((value >> 24) & 0xFF);
                        故障发生时刻 = String.Format("Week{0} {1:D2}:{2:D2}:{3:D2}", Week, Hour, Minute, Second);
                    }
                }

                public byte Day { get; set; }
                public byte Month { get; set; }
                public UInt16 Year { get; set; }

                public string 故障发生日期 { get => _sDate; set { _sDate = value; OnPropertyChanged("故障发生日期"); } }

                /// <summary>
                /// Unpacks day from byte 0, month from byte 1 and year from the upper 16 bits, then
                /// shows them zero-padded as year-month-day with 4, 2 and 2 digits. Only the text
                /// notifies.
                /// </summary>
                public UInt32 Date
                {
                    get { return _Date; }
                    set
                    {
                        _Date = value;
                        Day = (byte)((value) & 0xFF);
                        Month = (byte)((value >> 8) & 0xFF);
                        Year = (UInt16)((value >> 16) & 0xFFFF);
                        故障发生日期 = String.Format("{0:D4}-{1:D2}-{2:D2}", Year, Month, Day);
                    }
                }

            }
            /// <summary>
            /// History and current faults share the Fault layout; alarms use their own class of the
            /// same shape.
            /// </summary>
            public Fault hisFault = new Fault();
            public Alarm hisAlarm = new Alarm();
            public Fault curFault = new Fault();

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }

            /// <summary>
            /// Creates all 16 detail records, so Details never holds nulls.
            /// </summary>
            public HisFaultLog()
            {
                for (int i = 0; i < 16; i++)
                {
                    Details[i] = new DetailFault();
                }
            }
        }

        /* ************************************************************************************************
        * 変量 for ADC 参数
        * ************************************************************************************************/
        public class AdcParameter : INotifyPropertyChanged
        {
            /// <summary>
            /// Value as last assigned, after any integer truncation.
            /// </summary>
            private float _value = 0;
            private string _sValue = "0.000";
            private bool _IsVaild = false;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            public int Number { get; set; }
            public string Name { get; set; }
            public string DataType { get; set; }
            public string Unit { get; set; }

            /// <summary>
            /// Stores the float and first formats it with up to five decimals, so 1.5 gives '1.5'.
            /// Integer DataTypes then truncate and reformat it, so 1.5 as INT16 becomes 1 and '1'.
            /// </summary>
            public float Value
            {
                get { return _value; }
                set
                {
                    _value = value;
                    sValue = _value.ToString("0.#####");
                    if (DataType == "UINT16")
                    {
                        _value = (UInt16)value;
                        sValue = ((UInt16)_value).ToString();
                    }
                    if (DataType == "UINT32")
                    {
                        _value = (int)(UInt32)value;
                        sValue = ((UInt32)_value).ToString();
                    }
                    if (DataType == "INT16")
                    {
                        _value = (Int16)value;
                        sValue = ((Int16)_value).ToString();
                    }
                    if (DataType == "INT32")
                    {
                        _value = (int)value;
                        sValue = ((Int32)_value).ToString();
                    }
                    OnPropertyChanged("Value");
                }
            }

            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                    OnPropertyChanged("sValue");
                }
            }

            /// <summary>
            /// Validity flag, notified on every assignment.
            /// </summary>
            public bool IsVaild
            {
                get
                {
                    return _IsVaild;
                }
                set
                {
                    _IsVaild = value;
                    OnPropertyChanged("IsVaild");
                }
            }

            private Brush _background = System.Windows.Media.Brushes.White;
            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    _background = value;
                    OnPropertyChanged("Background");
                }
            }

            private Brush _Foreground = System.Windows.Media.Brushes.Black;
            public Brush Foreground
            {
                get
                {
                    return _Foreground;
                }
                set
                {
                    _Foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
        }
        /* ************************************************************************************************
        * 変量 for 设备信息表管理
        * ************************************************************************************************/
        public class DevInfoExport : INotifyPropertyChanged
        {
            /// <summary>
            /// Last assigned value after type truncation.
            /// </summary>
            private float _value = 0;
            private string _sValue = "0";
            /// <summary>
            /// Null until a current value is assigned.
            /// </summary>
            private string _sCurrValue = null;
            private bool _NotSynchronized = false;
            private bool _IsVaild = false;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            public int Number { get; set; }
            public int Addr { get; set; }
            public string Name { get; set; }
            public string DataType { get; set; }
            public string Unit { get; set; }
            public string Prop { get; set; }

            /// <summary>
            /// Formats by DataType without a generic fallback, so unknown types keep the previous
            /// sValue. FLOAT32 uses up to five decimals, so 0.1234567 gives '0.12346'; 'String'
            /// uses the float's default text.
            /// </summary>
            public float Value
            {
                get { return _value; }
                set
                {
                    _value = value;
                    if (DataType == "UINT16")
                    {
                        _value = (UInt16)value;
                        sValue = ((UInt16)_value).ToString();
                    }
                    if (DataType == "UINT32")
                    {
                        _value = (int)(UInt32)value;
                        sValue = ((UInt32)_value).ToString();
                    }
                    if (DataType == "INT16")
                    {
                        _value = (Int16)value;
                        sValue = ((Int16)_value).ToString();
                    }
                    if (DataType == "INT32")
                    {
                        _value = (int)value;
                        sValue = ((Int32)_value).ToString();
                    }
                    if (DataType == "FLOAT32")
                    {
                        _value = (float)value;
                        sValue = ((float)_value).ToString("0.#####");
                    }
                    if (DataType == "String")
                    {
                        sValue = value.ToString();

                    }
                    OnPropertyChanged("Value");
                }
            }


            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                    OnPropertyChanged("sValue");
                }
            }
            /// <summary>
            /// Current value text, notified on every assignment.
            /// </summary>
            public string sCurrValue
            {
                get
                {
                    return _sCurrValue;
                }
                set
                {
                    _sCurrValue = value;
                    OnPropertyChanged("sCurrValue");
                }
            }

            /// <summary>
            /// Flag notified on every assignment.
            /// </summary>
            public bool NotSynchronized
            {
                get
                {
                    return _NotSynchronized;
                }
                set
                {
                    _NotSynchronized = value;
                    OnPropertyChanged("NotSynchronized");
                }
            }

            /// <summary>
            /// Validity flag, notified on every assignment.
            /// </summary>
            public bool IsVaild
            {
                get
                {
                    return _IsVaild;
                }
                set
                {
                    _IsVaild = value;
                    OnPropertyChanged("IsVaild");
                }
            }
            //import
            public bool Import
            {
                get; set;
            }
            private Brush _background = System.Windows.Media.Brushes.White;

            public Brush Background
            {
                get
                {
                    return _background;
                }
                set
                {
                    _background = value;
                    OnPropertyChanged("Background");
                }
            }

            private Brush _Foreground = System.Windows.Media.Brushes.Black;
            public Brush Foreground
            {
                get
                {
                    return _Foreground;
                }
                set
                {
                    _Foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
        }

        /* ************************************************************************************************
        * 変量 for FAULT/ALM LOG
        * ************************************************************************************************/
        public class ErrorCode : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            /// <summary>
            /// Reset texts in fixed order, so ProReset 0 selects the first and 1 the second.
            /// </summary>
            public ErrorCode()
            {
                Name = new String[2] { String.Empty, String.Empty };
                lsProReset.Add(Properties.Res.Helper.不可复位故障);
                lsProReset.Add(Properties.Res.Helper.可复位故障);
            }

            /// <summary>
            /// Number of the fault row.
            /// </summary>
            public int Number { get; set; }
            public String[] Name { get; set; }
            public int Index { get; set; }
            public string sIndex { get; set; }
            public string ProClr { get; set; }
            public string ProShield { get; set; }
            public string ProDistribut { get; set; }
            /// <summary>
            /// Filled by the constructor with exactly two texts.
            /// </summary>
            public List<string> lsProReset { get; set; } = new List<string>();
            private int _ProReset = 0;
            public int ProReset
            {
                get
                {
                    return _ProReset;
                }
                set
                {
                    _ProReset = value;
                    OnPropertyChanged("ProReset");
                }
            }
            private int _Group = 0;
            public int Group
            {
                get
                {
                    return _Group;
                }
                set
                {
                    _Group = value;
                    OnPropertyChanged("Group");
                }
            }
            /// <summary>
            /// Shows '-' until a count is assigned.
            /// </summary>
            private string _faultStatisticsCount = "-";
            public string FaultStatisticsCount
            {
                get
                {
                    return _faultStatisticsCount;
                }
                set
                {
                    _faultStatisticsCount = value;
                    OnPropertyChanged("FaultStatisticsCount");
                }
            }

            public string Cause { get; set; }
            public string Treatment { get; set; }
            /// <summary>
            /// Raw status number for the fault.
            /// </summary>
            public UInt16 ErrorSta { get; set; }//值对应的原因

            private System.Windows.Media.Brush _SetStaColor = null;

            public System.Windows.Media.Brush SetStaColor
            {
                get { return _SetStaColor; }
                set
                {
                    _SetStaColor = value;
                    OnPropertyChanged("SetStaColor");
                }
            }

        }
        /* ************************************************************************************************
        * 変量 for alarm LOG
        * ************************************************************************************************/
        public class AlarmCode : INotifyPropertyChanged
        {
            private System.Windows.Media.Brush _SetStaColor = null;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            /// <summary>
            /// Names start as two empty strings, never null.
            /// </summary>
            public AlarmCode()
            {
                Name = new String[2] { String.Empty, String.Empty };
            }

            public int Number { get; set; }
            public String[] Name { get; set; }
            public int Index { get; set; }
            public string sIndex { get; set; }
            public string Cause { get; set; }
            public string Treatment { get; set; }

            public System.Windows.Media.Brush SetStaColor
            {
                get { return _SetStaColor; }
                set
                {
                    _SetStaColor = value;
                    OnPropertyChanged("SetStaColor");
                }
            }
        }
        /* ************************************************************************************************
        * 变量 for tuning
        * ************************************************************************************************/
        //自动调整参数
        public class ParameterIdentify : INotifyPropertyChanged
        {
            /// <summary>
            /// Raw value as last assigned.
            /// </summary>
            private int _value = 0;
            private string _sValue = "0";
            private int _vdef = 0;
            private string _sVdef = "0";
            private int _vmin = 0;
            private string _sVmin = "0";
            private int _vmax = 0;
            private string _sVmax = "0";
            private Brush _Background = System.Windows.Media.Brushes.White;

            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            /// <summary>
            /// Names start as two empty strings.
            /// </summary>
            public ParameterIdentify()
            {
                Name = new String[2] { String.Empty, String.Empty };
            }

            public int Address { get; set; }
            public string Group { get; set; }
            public String[] Name { get; set; }
            public string Priority { get; set; }
            public string RW { get; set; }
            public string sUnit { get; set; }
            public string Spec { get; set; }
            public string Type { get; set; }

            public Brush Background
            {
                get
                {
                    return _Background;
                }
                set
                {
                    _Background = value;
                    OnPropertyChanged("Background");
                }
            }

            /// <summary>
            /// Stores the raw int and derives sValue from Type and Address. Some UINT16 addresses
            /// get descriptive texts, other UINT16 addresses the number, and UINT32 the unsigned
            /// number. Any other Type, including null, leaves sValue unchanged.
            /// </summary>
            public int Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                    string tmp = string.Empty;
                    try
                    {
                        switch (Type)
                        {
                            case "UINT16":
                                switch (Address)
                                {
                                    // Addresses 0 and 3 map 1 and 2 to texts and anything else to
                                    // an empty string.
                                    case 0x00://Motor Control Mode
                                        tmp = "";
                                        if (value == 1)
                                        {
                                            tmp = Properties.Res.Helper._1上使能;
                                        }
                                        else if (value == 2)
                                        {
                                            tmp = Properties.Res.Helper._2下使能;
                                        }
                                        sValue = tmp;

                                        break;
                                    case 0x01:
                                    case 0x02:
                                        // Addresses 1 and 2 show a text only for 1, and an empty
                                        // string otherwise.
                                        sValue = (value == 1 ? Properties.Res.Helper.有效 : "");

                                        break;
                                    case 0x03:
                                        tmp = "";
                                        if (value == 1)
                                        {
                                            tmp = "1:" + Properties.Res.Helper.旋转电机;
                                        }
                                        else if (value == 2)
                                        {
                                            tmp = "2:" + Properties.Res.Helper.直线电机;
                                        }
                                        sValue = tmp;

                                        break;
                                    // Address 0x0C: codes 3, 4 and 5 share one text, and codes
                                    // above 7 or negative give an empty string.
                                    case 0x0C://IDSys_TryRun
                                        switch (value)
                                        {
                                            case 0:
                                                sValue = Properties.Res.Helper._0参数初始化等待试运行命令;
                                                break;
                                            case 1:
                                                sValue = Properties.Res.Helper._1试运行进行中;
                                                break;
                                            case 2:
                                                sValue = Properties.Res.Helper._2试运行结束等待系统辨识命令;
                                                break;
                                            case 3:
                                            case 4:
                                            case 5:
                                                sValue = Properties.Res.Helper._35系统辨识中;
                                                break;
                                            case 6:
                                                sValue = Properties.Res.Helper._6辨识完成;
                                                break;
                                            case 7:
                                                sValue = Properties.Res.Helper._7空闲驱动器下使能时状态;
                                                break;
                                            default:
                                                sValue = "";
                                                break;
                                        }

                                        break;
                                    // Address 0x0E is a bit set, and each of bits 0 to 2 adds its
                                    // text, comma-separated. Value 5 gives the bit 0 and bit 2
                                    // texts joined by a comma, and 0 gives the normal text.
                                    case 0x0E://IDSys_MePtP_AlertNo
                                        tmp = "";
                                        if ((value & 0x01) > 0)
                                        {
                                            tmp = Properties.Res.Helper.匀速段运行时间过短;
                                        }
                                        if ((value & 0x02) > 0)
                                        {
                                            tmp += (tmp.Length > 0 ? "," : "") + Properties.Res.Helper.加速转矩过小;
                                        }
                                        if ((value & 0x04) > 0)
                                        {
                                            tmp += (tmp.Length > 0 ? "," : "") + Properties.Res.Helper.刚度设定超限;
                                        }
                                        sValue = (tmp.Length == 0 ? Properties.Res.Helper.正常 : tmp);

                                        break;
                                    // Address 0x0F handles bits 0 and 1 the same way.
                                    case 0x0F://IDSys_MePtP_AlertNo
                                        tmp = "";
                                        if ((value & 0x01) > 0)
                                        {
                                            tmp = Properties.Res.Helper.减速距离过小;
                                        }
                                        if ((value & 0x02) > 0)
                                        {
                                            tmp += (tmp.Length > 0 ? "," : "") + Properties.Res.Helper.规划参数错误;
                                        }
                                        sValue = (tmp.Length == 0 ? Properties.Res.Helper.正常 : tmp);

                                        break;
                                    default:
                                        sValue = ((UInt16)_value).ToString();
                                        break;
                                }
                                break;
                            case "UINT32":
                                // Negative ints print as their unsigned pattern, so -1 shows
                                // 4294967295.
                                sValue = ((UInt32)_value).ToString();
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // On any exception the plain signed number is shown.
                        sValue = _value.ToString();
                        System.Diagnostics.Debug.WriteLine("Parameter Identify Value: " + e.Message);
                    }

                    OnPropertyChanged("Value");
                }
            }

            /// <summary>
            /// Display text, notified on every assignment.
            /// </summary>
            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    _sValue = value;
                    OnPropertyChanged("sValue");
                }
            }

            /// <summary>
            /// Numeric default, set by sVdef parsing or directly.
            /// </summary>
            public int Vdef
            {
                get
                {
                    return _vdef;
                }
                set
                {
                    _vdef = value;
                    OnPropertyChanged("Vdef");
                }
            }

            /// <summary>
            /// Parses the text into Vdef for UINT16 and UINT32 types; '70000' as UINT32 sets 70000.
            /// Other types store only the text. On a parse failure the text reverts to Vdef, as sVmin does.
            /// </summary>
            public string sVdef
            {
                get
                {
                    return _sVdef;
                }
                set
                {
                    _sVdef = value;
                    try
                    {
                        switch (Type)
                        {
                            case "UINT16":
                                Vdef = Convert.ToUInt16(_sVdef);
                                break;
                            case "UINT32":
                                Vdef = (int)Convert.ToUInt32(_sVdef);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        sVdef = _vdef.ToString();
                        System.Diagnostics.Debug.WriteLine("Parameter Identify DefValue: " + e.Message);
                    }
                    OnPropertyChanged("sVdef");
                }
            }

            /// <summary>
            /// Numeric minimum, set by sVmin parsing.
            /// </summary>
            public int Vmin
            {
                get
                {
                    return _vmin;
                }
                set
                {
                    _vmin = value;
                    OnPropertyChanged("Vmin");
                }
            }

            /// <summary>
            /// On a parse failure the catch writes the current Vmin back as text, which re-enters
            /// this setter with a valid number, so 'abc' reverts to '10' when Vmin is 10.
            /// </summary>
            public string sVmin
            {
                get
                {
                    return _sVmin;
                }
                set
                {
                    _sVmin = value;
                    try
                    {
                        switch (Type)
                        {
                            case "UINT16":
                                Vmin = Convert.ToUInt16(_sVmin);
                                break;
                            case "UINT32":
                                Vmin = (int)Convert.ToUInt32(_sVmin);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        sVmin = _vmin.ToString();
                        System.Diagnostics.Debug.WriteLine("Parameter Identify MinValue: " + e.Message);
                    }

                    OnPropertyChanged("sVmin");
                }
            }

            /// <summary>
            /// Numeric maximum, set by sVmax parsing.
            /// </summary>
            public int Vmax
            {
                get
                {
                    return _vmax;
                }
                set
                {
                    _vmax = value;
                    OnPropertyChanged("Vmax");
                }
            }

            /// <summary>
            /// Parses the text into Vmax for UINT16 and UINT32 types, the same way sVdef does.
            /// </summary>
            public string sVmax
            {
                get
                {
                    return _sVmax;
                }
                set
                {
                    _sVmax = value;
                    try
                    {
                        switch (Type)
                        {
                            case "UINT16":
                                Vmax = Convert.ToUInt16(_sVmax);
                                break;
                            case "UINT32":
                                Vmax = (int)Convert.ToUInt32(_sVmax);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        sVmax = _vmax.ToString();
                        System.Diagnostics.Debug.WriteLine("Parameter Identify MaxValue: " + e.Message);
                    }

                    OnPropertyChanged("sVmax");
                }
            }
        }
        /* ************************************************************************************************
        * class EncoderControl
        * XML变元
        ********************************************************************************************* */
        public class EncoderControl : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            /// <summary>
            /// Flat record of text fields, flags included. Its properties raise no notification.
            /// </summary>
            public string Series { get; set; }
            public string DevEncoder1 { get; set; }
            public string DevEncoder2 { get; set; }
            public string SvrEncoder1 { get; set; }
            public string SvrEncoder2 { get; set; }
            public string IndexEncoder1 { get; set; }
            public string IndexEncoder2 { get; set; }
            public string IsErrClear { get; set; }
            public string IsErrRead { get; set; }
            public string IsSingleClear { get; set; }
            public string IsMultiClear { get; set; }
            public string IsInitSet { get; set; }
        }


        /* ************************************************************************************************
        * 配置管理
        * ************************************************************************************************/
        public class ObjectData : INotifyPropertyChanged
        {
            // Declare the event
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// One object-dictionary row for the configuration tree. All notifications are gated by
            /// IsUpdate.
            /// </summary>
            public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
            /// <summary>
            /// Gates every notification in this class. While it is false, setters store silently,
            /// so rows can be filled without view traffic; set it true before changes that should
            /// reach the view.
            /// </summary>
            public bool IsUpdate { get; set; } = false;
            private string _sValue = "0";
            private int _vmax = 0;
            private string _sVmax = "0";
            private int _vmin = 0;
            private string _sVmin = "0";
            /// <summary>
            /// Defaults to P0C0 until assigned.
            /// </summary>
            public Enums.OBJTYPE PCBType { get; set; } = Enums.OBJTYPE.P0C0;
            private int _childCount = 0;
            private bool _isExpand = false;
            public int MarginLeft { get; set; } = 10;
            private Visibility _isVisible = Visibility.Visible;
            private Visibility _isParent = Visibility.Collapsed;

            /// <summary>
            /// Names start empty and Desc is an empty string.
            /// </summary>
            public ObjectData()
            {
                Name = new string[2] { String.Empty, String.Empty };
                Desc = String.Empty;
            }

            public UInt16 Num { get; set; }
            public string CiAType { get; set; }
            public BitmapSource Icon { get; set; }
            public string ObjID { get; set; }
            public string PrmType { get; set; }
            public UInt16 Index { get; set; }

            public Byte subIndex { get; set; }
            public string sSubIndex { get; set; }

            public string ObjType { get; set; }
            public String[] Name { get; set; }
            public string DataType { get; set; }
            public string DirWR { get; set; }
            public Enums.OBJ_MASKTYPE MaskType { get; set; }
            public Enums.PRO_PRIORITY User { get; set; }
            public string RW { get; set; }
            public string PDOMap { get; set; }
            public string DevType { get; set; }
            public string Desc { get; set; }
            /// <summary>
            /// Plain int with no notification; sValue carries the displayed text separately.
            /// </summary>
            public int Value { get; set; }


            /// <summary>
            /// Equal text is ignored outright.
            /// </summary>
            public string sValue
            {
                get
                {
                    return _sValue;
                }
                set
                {
                    if (_sValue == value) return;
                    _sValue = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("sValue");
                }
            }

            /// <summary>
            /// Formats by DataType, reinterpreting the int at the declared width, so -1 shows '255'
            /// as UINT8 and '4294967295' as UINT32. BOOL shows 'True' only when the low 16 bits
            /// equal 1.
            /// </summary>
            public int Vmax
            {
                get
                {
                    return _vmax;
                }
                set
                {
                    _vmax = value;

                    //根据数据类型确定显示的数据格式
                    try
                    {
                        switch (DataType)
                        {
                            case "UINT8":
                                sVmax = ((Byte)value).ToString();
                                break;
                            case "UINT16":
                                sVmax = ((UInt16)value).ToString();
                                break;
                            case "UINT32":
                                sVmax = ((UInt32)value).ToString();
                                break;
                            case "INT8":
                                sVmax = ((sbyte)value).ToString();
                                break;
                            case "INT16":
                                sVmax = ((Int16)value).ToString();
                                break;
                            case "INT32":
                                sVmax = ((Int32)value).ToString();
                                break;

                            case "BOOL":
                                sVmax = ((UInt16)value == 1) ? "True" : "False";
                                break;
                            case "PDO Mapping":
                                sVmax = value.ToString();
                                break;
                            case "STRING":
                                sVmax = value.ToString();
                                break;
                            case "-":
                                sVmax = value.ToString();
                                break;
                            default:
                                sVmax = value.ToString();
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        sVmax = value.ToString();
                        System.Diagnostics.Debug.WriteLine("DIC Vmax: " + e.Message);
                    }

                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("Vmax");
                }
            }

            /// <summary>
            /// Text form of Vmax; notifies only under IsUpdate.
            /// </summary>
            public string sVmax
            {
                get
                {
                    return _sVmax;
                }
                set
                {

                    _sVmax = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("sVmax");
                }
            }

            /// <summary>
            /// Same formatting rules as Vmax, applied to the minimum.
            /// </summary>
            public int Vmin
            {
                get
                {
                    return _vmin;
                }
                set
                {
                    _vmin = value;

                    //根据数据类型确定显示的数据格式
                    try
                    {
                        switch (DataType)
                        {
                            case "UINT8":
                                sVmin = ((Byte)value).ToString();
                                break;
                            case "UINT16":
                                sVmin = ((UInt16)value).ToString();
                                break;
                            case "UINT32":
                                sVmin = ((UInt32)value).ToString();
                                break;
                            case "INT8":
                                sVmin = ((sbyte)value).ToString();
                                break;
                            case "INT16":
                                sVmin = ((Int16)value).ToString();
                                break;
                            case "INT32":
                                sVmin = ((Int32)value).ToString();
                                break;

                            case "BOOL":
                                sVmin = ((UInt16)value == 1) ? "True" : "False";
                                break;
                            case "PDO Mapping":
                                sVmin = value.ToString();
                                break;
                            case "STRING":
                                sVmin = value.ToString();
                                break;
                            case "-":
                                sVmin = value.ToString();
                                break;
                            default:
                                sVmin = value.ToString();
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        sVmin = value.ToString();
                        System.Diagnostics.Debug.WriteLine("DIC Vmin: " + e.Message);
                    }


                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("Vmin");
                }
            }
            /// <summary>
            /// Text form of Vmin; notifies only under IsUpdate.
            /// </summary>
            public string sVmin
            {
                get
                {
                    return _sVmin;
                }
                set
                {
                    _sVmin = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("sVmin");
                }
            }

            public string sUnit { get; set; }

            /// <summary>
            /// Plain flag with no notification.
            /// </summary>
            public bool HasChildren { get; set; }

            /// <summary>
            /// The tree-state setters store even an unchanged value and notify only under IsUpdate.
            /// </summary>
            public int ChildCount
            {
                get
                {
                    return _childCount;
                }
                set
                {
                    _childCount = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("ChildCount");
                }
            }

            public bool IsExpand
            {
                get
                {
                    return _isExpand;
                }
                set
                {
                    _isExpand = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("IsExpand");
                }
            }

            public Visibility IsVisible
            {
                get
                {
                    return _isVisible;
                }
                set
                {
                    _isVisible = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("IsVisible");
                }

            }
            public Visibility IsParent
            {
                get
                {
                    return _isParent;
                }
                set
                {
                    _isParent = value;
                    //only update when expand or editing
                    if (IsUpdate == true) OnPropertyChanged("IsParent");
                }
            }
        }

        /// <summary>
        /// Plain mapping row; DorveDorData keeps a list of them.
        /// </summary>
        public class IDDatabaseMap
        {
            public int Num_Public { get; set; }
            public string Name { get; set; }
            public int Num_Private { get; set; }
        }

        /* ************************************************************************************************
        * 变量
        * ************************************************************************************************/
        public class DorveDorData
        {
            //--------------------------
            //报警
            public List<ErrorCode> Error = new List<ErrorCode>();   //故障码.
            /// <summary>
            /// Every list and table shared by the views and decoders, as public fields created
            /// empty here. This one has the value type MonitorData.ErrorCode expects, keyed by raw
            /// fault code.
            /// </summary>
            public Dictionary<UInt32, Database.ErrInfo> dicErrorCode = new Dictionary<UInt32, Database.ErrInfo>();

            //--------------------------
            //　警告
            public List<AlarmCode> Alarm = new List<AlarmCode>();    //警告码
            /// <summary>
            /// Alarm texts keyed by raw code, the shape MonitorData.AlarmCode expects.
            /// </summary>
            public Dictionary<UInt32, string> dicAlarmCode = new Dictionary<UInt32, string>();

            /// <summary>
            /// Despite the ls prefix, these are dictionaries keyed by raw code, with the shapes
            /// MonitorData.Update reads.
            /// </summary>
            public Dictionary<UInt32, string> lsInitCode = new Dictionary<uint, string>();
            public Dictionary<UInt32, string> lsEnCPU2Code = new Dictionary<UInt32, string>();
            public Dictionary<UInt32, string> lsHomingErrorCode = new Dictionary<uint, string>();
            public Dictionary<UInt32, string> lsCiA402CmdCode = new Dictionary<uint, string>();
            public Dictionary<UInt32, string> lsCiA402StaCode = new Dictionary<uint, string>();

            public Dictionary<UInt32, string> lsRunMode = new Dictionary<UInt32, string>();
            public Dictionary<UInt32, string> lsSyncMode = new Dictionary<UInt32, string>();
            public Dictionary<UInt32, string> lsALStaCodeReg = new Dictionary<UInt32, string>();

            public Dictionary<UInt32, string> lsNotReady = new Dictionary<uint, string>();
            public Dictionary<UInt32, string> lsMPPAEC = new Dictionary<uint, string>();
            public Dictionary<UInt32, string> lsECFOSF = new Dictionary<uint, string>();
            public Dictionary<UInt32, string> lsLongmenCtrlErrCode = new Dictionary<UInt32, string>();

            //--------------------------
            //　device信息:　ID/DBバージョン
            //
            //驱动器的信息
            public Property.DeviceInfo Info = new DeviceInfo();
            // 控制模式
            public Property.DevCtrlMode CtrlMode = new DevCtrlMode();
            // 运行状态
            public Property.DevCiA402Sta CiA402Sta = new DevCiA402Sta();
            /// <summary>
            /// Texts for NMT status codes, read by direct index in MonitorData.
            /// </summary>
            public Dictionary<UInt32, string> NMTstatus = new Dictionary<uint, string>();

            //--------------------------
            //ステータス
            //状态
            public MonitorSta MonSta = new Property.MonitorSta();
            /// <summary>
            /// Address lists, created empty.
            /// </summary>
            public List<int> lstMonRefreshAlwaysNormalAddress = new List<int>();
            public List<int> lstMonRefreshAlwaysCurSelAddress = new List<int>();
            public List<int> lstMonRefreshNeedTempUpdate = new List<int>();
            /// <summary>
            /// Monitor items for one-time refresh.
            /// </summary>
            public List<MonitorData> MonRefreshOneTime = new List<Property.MonitorData>();
            /// <summary>
            /// Keyed by UInt16, the same type as MonitorData.Index.
            /// </summary>
            public Dictionary<UInt16, MonitorData> MonRefreshCurSelect = new Dictionary<UInt16, Property.MonitorData>();
            public Dictionary<UInt16, MonitorData> MonRefreshCurOpen = new Dictionary<UInt16, Property.MonitorData>();

            /// <summary>
            /// Monitor items. Each one's Update relies on the tables above and the specific-address
            /// map below being assigned to it.
            /// </summary>
            public List<MonitorData> Mon = new List<MonitorData>();
            /// <summary>
            /// The same parameter list type MonitorData.Svr expects for encoder lookups.
            /// </summary>
            public List<Property.ServoParameter> Svr = new List<Property.ServoParameter>();

            public Dictionary<UInt16, string> SvrUnit = new Dictionary<UInt16, string>();

            /// <summary>
            /// ConcurrentBag keeps no insertion order and raises no change events; TryRunObser is
            /// the collection a view can observe.
            /// </summary>
            public System.Collections.Concurrent.ConcurrentBag<Property.TrialRunData> TryRun = new System.Collections.Concurrent.ConcurrentBag<TrialRunData>();
            public ObservableCollection<TrialRunData> TryRunObser = new ObservableCollection<TrialRunData>();

            /// <summary>
            /// Motor identification rows.
            /// </summary>
            public List<MotorPrmIdentData> PIMotor = new List<Property.MotorPrmIdentData>(); //电机识别过程状态及结果
            public List<ProdTestData> Test = new List<Property.ProdTestData>(); //出厂试验

            public ObservableCollection<MonitorData> MonObser = new ObservableCollection<MonitorData>();

            //--------------------------
            //参数
            public List<AdcParameter> Adc = new List<AdcParameter>();
            public List<DevInfoExport> DIE = new List<DevInfoExport>();
            /// <summary>
            /// Raw byte buffer: the last EEPROM page read (READ_PAGE), 32 words, low byte first.
            /// </summary>
            public System.Collections.Generic.List<byte> EEPROM = new System.Collections.Generic.List<byte>();
            public List<DBDevType> DType = new List<Property.DBDevType>();
            public List<DBDevTypeCDRA> DTypeCDRA = new List<Property.DBDevTypeCDRA>();
            public List<DBDevTypeCDRD> DTypeCDRD = new List<Property.DBDevTypeCDRD>();
            public List<DBDevTypeCCR> DTypeCCR = new List<Property.DBDevTypeCCR>();

            public List<IDInformation> lsID = new List<Property.IDInformation>();
            public List<IDInformation> lsVer = new List<Property.IDInformation>();
            /// <summary>
            /// Tuning parameter rows.
            /// </summary>
            public List<ParameterIdentify> PrmIdent = new List<Property.ParameterIdentify>();   //自动调整 Parameter
            public List<EncoderControl> EnoderCtl = new List<EncoderControl>();   //管理操作

            /// <summary>
            /// Fault history with 16 details created by its constructor.
            /// </summary>
            public HisFaultLog AF = new Property.HisFaultLog();
            public Enums.ENCODER_ERR_CODE EncErr1 = Enums.ENCODER_ERR_CODE.无故障;
            public Enums.ENCODER_ERR_CODE EncErr2 = Enums.ENCODER_ERR_CODE.无故障;

            //-------------
            // trace，
            public TraceData Trace = new TraceData(8);
            /// <summary>
            /// Sixteen channels give 18 sample lists.
            /// </summary>
            public TraceFault FailureTrace = new TraceFault(16);

            public List<ObjectData> Obj = new List<ObjectData>(); //ODList

            /// <summary>
            /// Null until assigned.
            /// </summary>
            public ErrorCompensatCharacteristic ecc = null;

            //======================================
            public Dictionary<string, int> dicSpecificMonitorAddr = new Dictionary<string, int>();
            //-------------
            public List<MechAnalysisParam> MAParam = new List<Property.MechAnalysisParam>();
            /// <summary>
            /// Fault rows, created empty.
            /// </summary>
            public List<MechAnalysisFault> MAFault = new List<Property.MechAnalysisFault>();
            /// <summary>
            /// Name-to-number map, created empty.
            /// </summary>
            public Dictionary<string, int> MAParamMap = new Dictionary<string, int>();


            /// <summary>
            /// ID mapping rows, created empty.
            /// </summary>
            public List<IDDatabaseMap> lstIDDatabaseMap = new List<Property.IDDatabaseMap>();
        }

        //============================
        // 変量 for 数据库版本情报相关
        public class DbVersionInfo
        {
            /// <summary>
            /// All fields start as empty strings, never null.
            /// </summary>
            public string KeyName { get; set; } = "";
            public string DataValue { get; set; } = "";
            public string UpdateRecoder { get; set; } = "";
            public string UpdateDate { get; set; } = "";
            public string Comment { get; set; } = "";

        }


        //============================
        // 変量 for 机构仿真 故障/诊断分析
        //
        public class MechAnalysisParam
        {
            /// <summary>
            /// Limits are text and the two values are untyped objects, so callers convert them
            /// using DataType.
            /// </summary>
            public Int32 Num { get; set; }
            public string Name { get; set; }
            public string DataType { get; set; }
            public string UpperLimit { get; set; }
            public string LowerLimit { get; set; }
            public string RWAttributes { get; set; }
            public string Description { get; set; }
            public string Unit { get; set; }
            /// <summary>
            /// Value from the device, stored as whatever object was assigned.
            /// </summary>
            public Object EquipmentValue { get; set; }
            public Object LocalValue { get; set; }
        }

        public class MechAnalysisFault
        {
            /// <summary>
            /// Fault row with number, name and suggestion.
            /// </summary>
            public Int32 Num { get; set; }
            public string FaultName { get; set; }
            public string Suggest { get; set; }
        }

        // 设备信息表管理 导入导出相关信息项
        public class MadaInfo
        {
            /// <summary>
            /// Root of the exported XML. Version becomes an attribute and DriveInfo a child
            /// element. XmlSerializer needs the public parameterless constructors these classes
            /// have by default.
            /// </summary>
            private string _Version;

            /// <summary>
            /// Serialized as a child element named DriveInfo, after the property.
            /// </summary>
            public Property.DriveInfos DriveInfo { get; set; }
            /// <summary>
            /// Written as an attribute on the root. A missing attribute on import leaves it null.
            /// </summary>
            [XmlAttribute("Version")]
            public string Version
            {
                get
                {
                    return _Version;
                }
                set
                {
                    _Version = value;
                }
            }
        }

        public class DriveInfos
        {
            /// <summary>
            /// These four strings are attributes of the DriveInfo element.
            /// </summary>
            [XmlAttribute("SWversion")]
            public string SWversion { get; set; }
            [XmlAttribute("Name")]
            public string Name { get; set; }

            [XmlAttribute("VendorId")]
            public string VendorId { get; set; }

            [XmlAttribute("ProductId")]
            public string ProductId { get; set; }

            /// <summary>
            /// Stored independently of ListAxis; nothing here keeps it equal to the number of Axis
            /// elements.
            /// </summary>
            [XmlAttribute("AxisNum")]
            public Int32 AxisNum { get; set; }

            /// <summary>
            /// XmlElement on a list writes each item as a repeated Axis element directly under the
            /// parent, with no wrapping element. A null list writes none.
            /// </summary>
            [XmlElement("Axis")]
            public List<Property.Axis> ListAxis { get; set; }

        }
        public class Axis
        {
            /// <summary>
            /// Axis number written as an attribute.
            /// </summary>
            [XmlAttribute("Number")]
            public Int32 Number { get; set; }

            /// <summary>
            /// Child element holding this axis's parameters.
            /// </summary>
            public Property.DriveParametersInfo DriveParameters { get; set; }
        }

        public class DriveParametersInfo
        {
            /// <summary>
            /// Stored independently of the number of ParameterInfo elements.
            /// </summary>
            [XmlAttribute("PrmNum")]
            public Int32 PrmNum { get; set; }

            /// <summary>
            /// Each parameter is written as a repeated ParameterInfo element with no wrapper.
            /// </summary>
            [XmlElement("ParameterInfo")]
            public List<Property.ParameterInfo> Parameter { get; set; }
        }
        public class ParameterInfo
        {
            /// <summary>
            /// Id is an attribute; the other fields are child elements.
            /// </summary>
            [XmlAttribute("Id")]
            public Int32 Id { get; set; }

            /// <summary>
            /// All values are kept as text, and no numeric conversion happens in these classes.
            /// </summary>
            [XmlElement("Name")]
            public string Name { get; set; }

            [XmlElement("Index")]
            public string Index { get; set; }

            [XmlElement("Subindex")]
            public string Subindex { get; set; }

            [XmlElement("Type")]
            public string Type { get; set; }
            /// <summary>
            /// 設定(現在)値
            /// </summary>
            [XmlElement("Vcur")]
            public string Vcur { get; set; }

            /// <summary>
            /// Vcur, Vdef, Vmin and Vmax are separate child elements. On import a missing element
            /// leaves the property null.
            /// </summary>
            [XmlElement("Vdef")]
            public string Vdef { get; set; }

            [XmlElement("Vmin")]
            public string Vmin { get; set; }

            [XmlElement("Vmax")]
            public string Vmax { get; set; }

            /// <summary>
            /// Access text as written in the file.
            /// </summary>
            [XmlElement("RW")]
            public string RW { get; set; }
        }
    }
}
