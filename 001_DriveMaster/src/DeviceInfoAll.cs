/*
 * Collects, for one configuration item, an IDInformation for each of up to eight drive axes and
 * exposes each axis's DeviceDataBaseVerion as a bindable string. The constructor walks a list of
 * axis numbers and, for each one, picks an item from the matching drive's lsID or lsVer list. When
 * no drive list is given, it uses the fallback item instead, then assigns the result to the axis
 * property. Each axis setter copies the item's version into the per-axis string property and
 * raises PropertyChanged. Name, Icon and LocalDataBaseVerion all read from the current item kept
 * by the constructor.
 */
using DorveDor;
using static DorveDor.Property;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;

namespace DriveMaster
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand, so each setter below raises PropertyChanged with
    /// an explicit property name string.
    /// </summary>
    public class DeviceInfoAll : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling member's name when no argument is passed;
        /// the setters in this class invoke PropertyChanged directly instead.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Each axis starts with its own new IDInformation, so an axis that the constructor never
        /// assigns still returns a non-null item.
        /// </summary>
        private IDInformation _IDInfoAxis1 = new();
        private IDInformation _IDInfoAxis2 = new();
        private IDInformation _IDInfoAxis3 = new();
        private IDInformation _IDInfoAxis4 = new();
        private IDInformation _IDInfoAxis5 = new();
        private IDInformation _IDInfoAxis6 = new();
        private IDInformation _IDInfoAxis7 = new();
        private IDInformation _IDInfoAxis8 = new();
        /// <summary>
        /// Axis 1 of eight identical blocks. Reading it has a side effect: the getter pushes the
        /// item's current version into DeviceDataBaseVerion1, which may raise a change event during
        /// the read.
        /// </summary>
        public IDInformation? IDInfoAxis1
        {
            get { DeviceDataBaseVerion1 = _IDInfoAxis1.DeviceDataBaseVerion; return _IDInfoAxis1; }
            // The setter only acts when the new value differs by != from the stored one. It then
            // reads DeviceDataBaseVerion from the new value, so the value assigned must be
            // non-null.
            set { if (_IDInfoAxis1 != value) { _IDInfoAxis1 = value; DeviceDataBaseVerion1 = _IDInfoAxis1.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion1")); } }
        }
        /// <summary>
        /// Same pattern as IDInfoAxis1, for axis 2.
        /// </summary>
        public IDInformation? IDInfoAxis2
        {
            get { DeviceDataBaseVerion2 = _IDInfoAxis2.DeviceDataBaseVerion; return _IDInfoAxis2; }
            set { if (_IDInfoAxis2 != value) { _IDInfoAxis2 = value; DeviceDataBaseVerion2 = _IDInfoAxis2.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion2")); } }
        }
        public IDInformation? IDInfoAxis3
        {
            get { DeviceDataBaseVerion3 = _IDInfoAxis3.DeviceDataBaseVerion; return _IDInfoAxis3; }
            set { if (_IDInfoAxis3 != value) { _IDInfoAxis3 = value; DeviceDataBaseVerion3 = _IDInfoAxis3.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion3")); } }
        }
        public IDInformation? IDInfoAxis4
        {
            get { DeviceDataBaseVerion4 = _IDInfoAxis4.DeviceDataBaseVerion; return _IDInfoAxis4; }
            set { if (_IDInfoAxis4 != value) { _IDInfoAxis4 = value; DeviceDataBaseVerion4 = _IDInfoAxis4.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion4")); } }
        }
        public IDInformation? IDInfoAxis5
        {
            get { DeviceDataBaseVerion5 = _IDInfoAxis5.DeviceDataBaseVerion; return _IDInfoAxis5; }
            set { if (_IDInfoAxis5 != value) { _IDInfoAxis5 = value; DeviceDataBaseVerion5 = _IDInfoAxis5.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion5")); } }
        }
        public IDInformation? IDInfoAxis6
        {
            get { DeviceDataBaseVerion6 = _IDInfoAxis6.DeviceDataBaseVerion; return _IDInfoAxis6; }
            set { if (_IDInfoAxis6 != value) { _IDInfoAxis6 = value; DeviceDataBaseVerion6 = _IDInfoAxis6.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion6")); } }
        }
        public IDInformation? IDInfoAxis7
        {
            get { DeviceDataBaseVerion7 = _IDInfoAxis7.DeviceDataBaseVerion; return _IDInfoAxis7; }
            set { if (_IDInfoAxis7 != value) { _IDInfoAxis7 = value; DeviceDataBaseVerion7 = _IDInfoAxis7.DeviceDataBaseVerion; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion7")); } }
        }
        /// <summary>
        /// Same pattern as IDInfoAxis1, for axis 8.
        /// </summary>
        public IDInformation? IDInfoAxis8
        {
            get { DeviceDataBaseVerion8 = _IDInfoAxis8.DeviceDataBaseVerion; return _IDInfoAxis8; }
            set { if (_IDInfoAxis8 != value) { _IDInfoAxis8 = value; DeviceDataBaseVerion8 = _IDInfoAxis8.DeviceDataBaseVerion;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion8")); } }
        }
        /// <summary>
        /// Holds the fallback item mdc; Name, Icon and LocalDataBaseVerion all dereference it, so
        /// mdc must be non-null before those are read.
        /// </summary>
        IDInformation IDInfoAxisCur { get; set; }

        /// <summary>
        /// Entries of lstNum are zero-based axis numbers, and position i in lstNum pairs with
        /// lstCD[i]. curID indexes each drive's lsID or lsVer list, and isID picks between them.
        /// </summary>
        public DeviceInfoAll(List<int> lstNum, List<DorveDor>? lstCD, int curID, IDInformation? mdc, bool isID)
        {
            IDInfoAxisCur = mdc;
            // Example: lstNum = [0, 2], two drives, curID 3, isID true. Axis 1 gets
            // lstCD[0].Data.lsID[3] and axis 3 gets lstCD[1].Data.lsID[3]. The other six axes keep
            // their defaults.
            for (int i = 0; i < lstNum.Count; i++)
            {
                // Starts from mdc so that id has a value even when no drive list is given.
                IDInformation id = mdc;
                // When lstCD is non-null it needs at least lstNum.Count entries, and each drive's
                // list needs more than curID entries, or the indexing throws.
                if (lstCD != null)
                {
                    if (isID)
                    {
                        id = lstCD[i].Data.lsID[curID];
                    }
                    else
                    {
                        id = lstCD[i].Data.lsVer[curID];
                    }
                }
                // Maps axis numbers 0 to 7 onto IDInfoAxis1 to IDInfoAxis8. Assigning through the
                // properties, not the fields, keeps the version strings and change events in step.
                switch (lstNum[i])
                {
                    case 0:
                        // Without a drive list every listed axis gets the same mdc item.
                        if (lstCD != null)
                        {
                            IDInfoAxis1 = id;
                        }
                        else
                            IDInfoAxis1 = mdc;
                        break;
                    case 1:
                        if (lstCD != null)
                        {
                            IDInfoAxis2 = id;
                        }
                        else
                            IDInfoAxis2 = mdc;
                        break;
                    case 2:
                        if (lstCD != null)
                        {
                            IDInfoAxis3 = id;
                        }
                        else
                            IDInfoAxis3 = mdc;
                        break;
                    case 3:
                        if (lstCD != null)
                        {
                            IDInfoAxis4 = id;
                        }
                        else
                            IDInfoAxis4 = mdc;
                        break;
                    case 4:
                        if (lstCD != null)
                        {
                            IDInfoAxis5 = id;
                        }
                        else
                            IDInfoAxis5 = mdc;
                        break;
                    case 5:
                        if (lstCD != null)
                        {
                            IDInfoAxis6 = id;
                        }
                        else
                            IDInfoAxis6 = mdc;
                        break;
                    case 6:
                        if (lstCD != null)
                        {
                            IDInfoAxis7 = id;
                        }
                        else
                            IDInfoAxis7 = mdc;
                        break;
                    case 7:
                        if (lstCD != null)
                        {
                            IDInfoAxis8 = id;
                        }
                        else
                            IDInfoAxis8 = mdc;
                        break;
                    // Axis numbers outside 0 to 7 are ignored, so their drives' data is skipped.
                    default:                        
                        break;
                }
            }
            
        }
        /// <summary>
        /// Read-only, with no change notification; the value comes from the item passed as mdc.
        /// </summary>
        public string Name
        {
            get
            {
                return IDInfoAxisCur.Name;
            }
        }

        /// <summary>
        /// Backing strings start at "0". They are written only through the DeviceDataBaseVerion
        /// setters, which in turn are driven by the axis properties.
        /// </summary>
        private string _DeviceDataBaseVerion1 = "0";
        private string _DeviceDataBaseVerion2 = "0";
        private string _DeviceDataBaseVerion3 = "0";
        private string _DeviceDataBaseVerion4 = "0";
        private string _DeviceDataBaseVerion5 = "0";
        private string _DeviceDataBaseVerion6 = "0";
        private string _DeviceDataBaseVerion7 = "0";
        private string _DeviceDataBaseVerion8 = "0";
        /// <summary>
        /// The getter reads the version live from IDInfoAxis1 rather than from
        /// _DeviceDataBaseVerion1. It therefore always reflects the current axis item, and the
        /// field only records the last value pushed in.
        /// </summary>
        public string DeviceDataBaseVerion1 { get { return IDInfoAxis1.DeviceDataBaseVerion;}
            // Raises PropertyChanged with the property name "DeviceDataBaseVerion1", which the
            // grid column binds to; the axis setter raises it as well when the item is replaced.
            set { if (_DeviceDataBaseVerion1 != value) { _DeviceDataBaseVerion1 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion1")); } }
        }
        /// <summary>
        /// Same pattern as DeviceDataBaseVerion1, for axis 2; axes 3 to 8 follow the same pattern.
        /// </summary>
        public string DeviceDataBaseVerion2
        {
            get { return IDInfoAxis2.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion2 != value) { _DeviceDataBaseVerion2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion2")); } }
        }
        public string DeviceDataBaseVerion3
        {
            get { return IDInfoAxis3.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion3 != value) { _DeviceDataBaseVerion3 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion3")); } }
        }
        public string DeviceDataBaseVerion4
        {
            get { return IDInfoAxis4.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion4 != value) { _DeviceDataBaseVerion4 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion4")); } }
        }
        public string DeviceDataBaseVerion5
        {
            get { return IDInfoAxis5.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion5 != value) { _DeviceDataBaseVerion5 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion5")); } }
        }
        public string DeviceDataBaseVerion6
        {
            get { return IDInfoAxis6.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion6 != value) { _DeviceDataBaseVerion6 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion6")); } }
        }
        public string DeviceDataBaseVerion7
        {
            get { return IDInfoAxis7.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion7 != value) { _DeviceDataBaseVerion7 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion7")); } }
        }
        public string DeviceDataBaseVerion8
        {
            get { return IDInfoAxis8.DeviceDataBaseVerion; }
            set { if (_DeviceDataBaseVerion8 != value) { _DeviceDataBaseVerion8 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeviceDataBaseVerion8")); } }
        }

        /// <summary>
        /// Read-only and passed straight through from the current item; no change event is raised
        /// for it.
        /// </summary>
        public BitmapSource Icon
        {
            get
            {
                return IDInfoAxisCur.Icon;
            }
        }

        /// <summary>
        /// Starts at "0" and is written only by the LocalDataBaseVerion setter; the getter never
        /// reads it.
        /// </summary>
        private string _LocalDataBaseVerion = "0";
        public string LocalDataBaseVerion
        {
            get {
                // For an item whose Name contains the fixed marker text, an empty local version
                // falls back to the device version. Every other item always shows its device
                // version.
                if (IDInfoAxisCur.Name.Contains("监控数据"))
                    return IDInfoAxisCur.LocalDataBaseVerion == "" ? IDInfoAxisCur.DeviceDataBaseVerion : IDInfoAxisCur.LocalDataBaseVerion;
                else
                    return IDInfoAxisCur.DeviceDataBaseVerion;
            }
            // Stores the value and raises PropertyChanged with the name "LocalDataBaseVerion",
            // but the getter above is computed from IDInfoAxisCur, so assigning here does not
            // change what is read.
            set { if (_LocalDataBaseVerion != value) { _LocalDataBaseVerion = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LocalDataBaseVerion")); } }
        }
        
    }
}
