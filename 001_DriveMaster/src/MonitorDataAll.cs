/*
 * Groups one monitoring item, read from up to eight drive axes, into a single bindable object so a
 * screen row can show every axis's value next to each other. The constructor walks a list of axis
 * numbers. For each one it places that drive's MonitorData at the chosen monitor index into one of
 * eight fixed slots and marks the matching column visible. Each slot setter copies the slot's
 * ValueText into a cached string, so a ValueTextN change notification is raised only when the text
 * actually differs. Descriptive data such as Group, Name, Index and Icon comes from the one
 * representative MonitorData in MonDataAxisCur. Unit and Remark are copied from that
 * representative once, at the end of construction.
 */
using static DorveDor.Property;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace DriveMaster
{
    /// <summary>
    /// 모니터링 이벤트(최대 8축)
    /// </summary>
    public class MonitorDataAll : INotifyPropertyChanged
    {
        #region Event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property. When it is called with no argument from
        /// inside a property, the compiler supplies that property's name, and with no subscribers
        /// attached the call does nothing.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
        #region 모니터링 데이터
        public MonitorData MonDataAxis1
        {
            get
            {
                // Reading this slot also pushes its current text through the ValueText1 setter. A
                // plain read can therefore raise a ValueText1 notification when the text has
                // changed since it was last cached. Only axis 1 refreshes on read; the other slots
                // refresh their text only when a new object is assigned.
                this.ValueText1 = this._MonDataAxis1.ValueText;
                return this._MonDataAxis1;
            }
            set
            {
                // Assigning the object already held does nothing. A null value is stored first and
                // then throws when its ValueText is read on the next line.
                if (this._MonDataAxis1 != value)
                {
                    this._MonDataAxis1 = value;
                    this.ValueText1 = this._MonDataAxis1.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis1));
                }
            }
        }
        /// <summary>
        /// Unlike axis 1, reading this slot returns the stored object without touching ValueText2.
        /// The same holds for slots 3 to 8: their cached text and its notification change only
        /// through these setters or a direct assignment of ValueTextN.
        /// </summary>
        public MonitorData MonDataAxis2
        {
            get
            {
                return this._MonDataAxis2;
            }
            set
            {
                if (this._MonDataAxis2 != value)
                {
                    this._MonDataAxis2 = value;
                    this.ValueText2 = this._MonDataAxis2.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis2));
                }
            }
        }
        public MonitorData MonDataAxis3
        {
            get
            {
                return this._MonDataAxis3;
            }
            set
            {
                if (this._MonDataAxis3 != value)
                {
                    this._MonDataAxis3 = value;
                    this.ValueText3 = this._MonDataAxis3.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis3));
                }
            }
        }
        public MonitorData MonDataAxis4
        {
            get
            {
                return this._MonDataAxis4;
            }
            set
            {
                if (this._MonDataAxis4 != value)
                {
                    this._MonDataAxis4 = value;
                    this.ValueText4 = this._MonDataAxis4.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis4));
                }
            }
        }
        public MonitorData MonDataAxis5
        {
            get
            {
                return this._MonDataAxis5;
            }
            set
            {
                if (this._MonDataAxis5 != value)
                {
                    this._MonDataAxis5 = value;
                    this.ValueText5 = this._MonDataAxis5.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis5));
                }
            }
        }
        public MonitorData MonDataAxis6
        {
            get
            {
                return this._MonDataAxis6;
            }
            set
            {
                if (this._MonDataAxis6 != value)
                {
                    this._MonDataAxis6 = value;
                    this.ValueText6 = this._MonDataAxis6.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis6));
                }
            }
        }
        public MonitorData MonDataAxis7
        {
            get
            {
                return this._MonDataAxis7;
            }
            set
            {
                if (this._MonDataAxis7 != value)
                {
                    this._MonDataAxis7 = value;
                    this.ValueText7 = this._MonDataAxis7.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis7));
                }
            }
        }
        public MonitorData MonDataAxis8
        {
            get
            {
                return this._MonDataAxis8;
            }
            set
            {
                if (this._MonDataAxis8 != value)
                {
                    this._MonDataAxis8 = value;
                    this.ValueText8 = this._MonDataAxis8.ValueText;
                    OnPropertyChanged(nameof(MonDataAxis8));
                }
            }
        }
        /// <summary>
        /// Representative MonitorData that supplies the shared descriptive values below. Replacing
        /// it raises only MonDataAxisCur, so bindings to Group, Name, Icon and the other forwarded
        /// values get no signal to read them again.
        /// </summary>
        public MonitorData MonDataAxisCur
        {
            get
            {
                return this._MonDataAxisCur;
            }
            set
            {
                if (this._MonDataAxisCur != value)
                {
                    this._MonDataAxisCur = value;
                    OnPropertyChanged(nameof(MonDataAxisCur));
                }
            }
        }

        /// <summary>
        /// Every slot starts as its own empty MonitorData. Slots the constructor never fills
        /// therefore still return an object rather than null, and their ValueText getters can be
        /// read without a null check.
        /// </summary>
        private MonitorData _MonDataAxis1 = new MonitorData();
        private MonitorData _MonDataAxis2 = new MonitorData();
        private MonitorData _MonDataAxis3 = new MonitorData();
        private MonitorData _MonDataAxis4 = new MonitorData();
        private MonitorData _MonDataAxis5 = new MonitorData();
        private MonitorData _MonDataAxis6 = new MonitorData();
        private MonitorData _MonDataAxis7 = new MonitorData();
        private MonitorData _MonDataAxis8 = new MonitorData();
        private MonitorData _MonDataAxisCur = new MonitorData();
        #endregion

        #region Override
        private BitmapSource _Icon = null;
        /// <summary>
        /// The icon is stored on MonDataAxisCur rather than in this class, so setting it changes
        /// the icon of whatever object was passed in as the representative. There is no equality
        /// check, so every assignment notifies even when the icon is unchanged.
        /// </summary>
        public BitmapSource Icon
        {
            get => this.MonDataAxisCur.Icon;
            set
            {
                {
                    this.MonDataAxisCur.Icon = value;
                    OnPropertyChanged(nameof(Icon));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Icon"));
                }
            }
        }
        /// <summary>
        /// Read-only forwards to MonDataAxisCur with no backing fields, so each read returns the
        /// value of whichever representative object is current at that moment.
        /// </summary>
        public string Group => this.MonDataAxisCur.Group;
        public int Number => this.MonDataAxisCur.Number;
        public string[] Name => this.MonDataAxisCur.Name;
        private string _unit = string.Empty;
        /// <summary>
        /// Unit is an independent string copy filled once by the constructor. Later edits to
        /// MonDataAxisCur.Unit do not reach it unless this setter is called.
        /// </summary>
        public string Unit
        {
            get => this._unit;
            set
            {
                if (this._unit != value)
                {
                    this._unit = value;
                    OnPropertyChanged(nameof(Unit));
                }
            }
        }
        public string DataType => this.MonDataAxisCur.DataType;
        public ushort Index => this.MonDataAxisCur.Index;
        private string _remark = "";
        /// <summary>
        /// Remark is likewise a copy taken from MonDataAxisCur at construction time and does not
        /// follow later changes to the representative's remark.
        /// </summary>
        public string Remark
        {
            get => this._remark;
            set
            {
                if (this._remark != value)
                {
                    this._remark = value;
                    OnPropertyChanged(nameof(Remark));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Remark"));
                }
            }
        }

        /// <summary>
        /// Each _ValueTextN holds only the last text that was notified. The public getter ignores
        /// it and reads the slot's live ValueText, so the field serves purely as the comparison
        /// that suppresses repeat notifications. Because it starts at "0", a first text of "0"
        /// raises nothing, while a first text of "12.5" raises ValueText1.
        /// </summary>
        private string _ValueText1 = "0";
        public string ValueText1
        {
            // Reading through MonDataAxis1 re-enters its getter, which writes the same text back
            // through this setter. ValueText2 to ValueText8 read their slots without that round
            // trip.
            get => this.MonDataAxis1.ValueText;
            set
            {
                if (this._ValueText1 != value)
                {
                    this._ValueText1 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText1"));
                }
            }
        }
        private string _ValueText2 = "0";
        public string ValueText2
        {
            get => this.MonDataAxis2.ValueText;
            set
            {
                if (this._ValueText2 != value)
                {
                    this._ValueText2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText2"));
                }
            }
        }
        private string _ValueText3 = "0";
        public string ValueText3
        {
            get => this.MonDataAxis3.ValueText;
            set
            {
                if (this._ValueText3 != value)
                {
                    this._ValueText3 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText3"));
                }
            }
        }
        private string _ValueText4 = "0";
        public string ValueText4
        {
            get => this.MonDataAxis4.ValueText;
            set
            {
                if (this._ValueText4 != value)
                {
                    this._ValueText4 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText4"));
                }
            }
        }
        private string _ValueText5 = "0";
        public string ValueText5
        {
            get => this.MonDataAxis5.ValueText;
            set
            {
                if (this._ValueText5 != value)
                {
                    this._ValueText5 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText5"));
                }
            }
        }
        private string _ValueText6 = "0";
        public string ValueText6
        {
            get => this.MonDataAxis6.ValueText;
            set
            {
                if (this._ValueText6 != value)
                {
                    this._ValueText6 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText6"));
                }
            }
        }
        private string _ValueText7 = "0";
        public string ValueText7
        {
            get => this.MonDataAxis7.ValueText;
            set
            {
                if (this._ValueText7 != value)
                {
                    this._ValueText7 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText7"));
                }
            }
        }
        private string _ValueText8 = "0";
        public string ValueText8
        {
            get => this.MonDataAxis8.ValueText;
            set
            {
                if (this._ValueText8 != value)
                {
                    this._ValueText8 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ValueText8"));
                }
            }
        }

        /// <summary>
        /// Column visibility flags start Collapsed and are switched to Visible only by the
        /// constructor, for the axes it fills. Flags exist for the first six slots.
        /// </summary>
        private Visibility _vis1 = Visibility.Collapsed;
        public Visibility Vis1
        {
            get => this._vis1;
            set
            {
                if (this._vis1 != value)
                {
                    this._vis1 = value;
                    OnPropertyChanged(nameof(Vis1));
                }
            }
        }
        private Visibility _vis2 = Visibility.Collapsed;
        public Visibility Vis2
        {
            get => this._vis2;
            set
            {
                if (this._vis2 != value)
                {
                    this._vis2 = value;
                    OnPropertyChanged(nameof(Vis2));
                }
            }
        }
        private Visibility _vis3 = Visibility.Collapsed;
        public Visibility Vis3
        {
            get => this._vis3;
            set
            {
                if (this._vis3 != value)
                {
                    this._vis3 = value;
                    OnPropertyChanged(nameof(Vis3));
                }
            }
        }
        private Visibility _vis4 = Visibility.Collapsed;
        public Visibility Vis4
        {
            get => this._vis4;
            set
            {
                if (this._vis4 != value)
                {
                    this._vis4 = value;
                    OnPropertyChanged(nameof(Vis4));
                }
            }
        }
        private Visibility _vis5 = Visibility.Collapsed;
        public Visibility Vis5
        {
            get => this._vis5;
            set
            {
                if (this._vis5 != value)
                {
                    this._vis5 = value;
                    OnPropertyChanged(nameof(Vis5));
                }
            }
        }
        private Visibility _vis6 = Visibility.Collapsed;
        public Visibility Vis6
        {
            get => this._vis6;
            set
            {
                if (this._vis6 != value)
                {
                    this._vis6 = value;
                    OnPropertyChanged(nameof(Vis6));
                }
            }
        }
        #endregion

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="lstNum">축번호 리스트</param>
        /// <param name="lstCD">DorveDor 공간</param>
        /// <param name="curMon">현재 선택된 맵번호</param>
        /// <param name="mdc">대표 매핑</param>
        public MonitorDataAll(List<int> lstNum, List<DorveDor> lstCD, int curMon, MonitorData mdc)
        {
            // The representative is set before any slot so the Unit and Remark copies at the end
            // can read it. Every setter here runs before a subscriber can attach, so the
            // notifications they raise go nowhere.
            this.MonDataAxisCur = mdc;

            // lstNum and lstCD are walked by the same index i, so when lstCD is given it must have
            // at least as many entries as lstNum. Entry i of lstNum names the axis slot that drive
            // i fills.
            for (int i = 0; i < lstNum.Count; ++i)
            {
                // Drives whose monitor list has no entry at curMon are skipped, which leaves that
                // slot with its empty default object and its column collapsed. Example: lstNum {0,
                // 3}, curMon 2, drive 0 has 5 entries and drive 1 has 2. Drive 0's Mon[2] goes to
                // slot 1 and Vis1 turns Visible, while drive 1 is skipped because 2 <= 2, so Vis4
                // stays Collapsed.
                if (lstCD != null && lstCD[i].Data.Mon.Count <= curMon)
                    continue;

                // Axis numbers are zero-based, so axis 0 lands in MonDataAxis1 and axis 7 in
                // MonDataAxis8. Without a drive list, every listed axis receives the same mdc
                // object, so all of those slots show one identical value.
                switch (lstNum[i])
                {
                    case 0:
                        if (lstCD != null) this.MonDataAxis1 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis1 = mdc;
                        this.Vis1 = Visibility.Visible;
                        break;
                    case 1:
                        if (lstCD != null) this.MonDataAxis2 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis2 = mdc;
                        this.Vis2 = Visibility.Visible;
                        break;
                    case 2:
                        if (lstCD != null) this.MonDataAxis3 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis3 = mdc;
                        this.Vis3 = Visibility.Visible;
                        break;
                    case 3:
                        if (lstCD != null) this.MonDataAxis4 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis4 = mdc;
                        this.Vis4 = Visibility.Visible;
                        break;
                    case 4:
                        if (lstCD != null) this.MonDataAxis5 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis5 = mdc;
                        this.Vis5 = Visibility.Visible;
                        break;
                    case 5:
                        if (lstCD != null) this.MonDataAxis6 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis6 = mdc;
                        this.Vis6 = Visibility.Visible;
                        break;
                    // Axes 6 and 7 fill their slots without changing any visibility flag.
                    case 6:
                        if (lstCD != null) this.MonDataAxis7 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis7 = mdc;
                        break;
                    case 7:
                        if (lstCD != null) this.MonDataAxis8 = lstCD[i].Data.Mon[curMon];
                        else this.MonDataAxis8 = mdc;
                        break;
                    // Axis numbers outside 0 to 7 are ignored and fill no slot.
                    default:
                        break;
                }
            }

            // Unit and Remark come from the representative rather than from any axis slot, so
            // every column shares one unit and one remark.
            this.Unit = MonDataAxisCur.Unit;
            this.Remark = MonDataAxisCur.Remark;
        }
    }
}
