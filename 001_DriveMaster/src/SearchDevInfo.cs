/*
 * Observable record for one drive found during a port scan, suited to a bound list. Each setter
 * stores its value and raises PropertyChanged under the property's name, most of them only when
 * the value differs. Selecting or deselecting a record swaps its Background brush, which raises a
 * second notification so a bound highlight follows the selection.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace DriveMaster
{
    public class SearchDevInfo : INotifyPropertyChanged
    {
        private string _comPort;
        private int _axisAddrss;
        private string _devName;
        private string _RemarkInfo;
        private string _devType;
        private string _devSN;
        private bool _selected;
        /// <summary>
        /// Each record starts with its own DorveDor built from null and two zeros, so Cdx is never
        /// null until it is replaced.
        /// </summary>
        private DorveDor _cdx = new DorveDor(null, 0, 0);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the caller's name when the argument is omitted. The setters
        /// below pass names explicitly, and each must match its property name for bindings to
        /// refresh.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public DorveDor Cdx
        {
            get { return _cdx; }
            // Unlike the other setters, this one notifies even when the same instance is assigned
            // again.
            set { _cdx = value; OnPropertyChanged("Cdx"); }
        }

        public string ComPort
        {
            get { return _comPort; }
            set { if (_comPort != value) { _comPort = value; OnPropertyChanged("ComPort"); } }
        }

        public int AxisAddrss
        {
            get { return _axisAddrss; }
            set { if (_axisAddrss != value) { _axisAddrss = value; OnPropertyChanged("AxisAddrss"); } }
        }

        public string DevName
        {
            get { return _devName; }
            set { if (_devName != value) { _devName = value; OnPropertyChanged("DevName"); } }
        }

        public string RemarkInfo
        {
            get { return _RemarkInfo; }
            set { if (_RemarkInfo != value) { _RemarkInfo = value; OnPropertyChanged("RemarkInfo"); } }
        }

        public string DevType
        {
            get { return _devType; }
            set { if (_devType != value) { _devType = value; OnPropertyChanged("DevType"); } }
        }

        public string DevSN
        {
            get { return _devSN; }
            set { if (_devSN != value) { _devSN = value; OnPropertyChanged("DevSN"); } }
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    // Two notifications fire in order: Selected first, then Background through its
                    // own setter.
                    _selected = value;
                    OnPropertyChanged("Selected");
                    // Deselecting sets Transparent, not the initial White, so a row that was
                    // selected once no longer has a white fill.
                    Background = value ? Brushes.MintCream : Brushes.Transparent;
                }
            }
        }

        private Brush _Foreground = Brushes.Black;
        /// <summary>
        /// Rows start with a white background. Within this class only Selected changes Background,
        /// and Foreground stays black unless it is set from outside.
        /// </summary>
        private Brush _Background = Brushes.White;
        public Brush Foreground
        {
            get { return _Foreground; }
            set
            {
                // Brushes compare by reference, so a new brush of the same colour still counts as
                // a change and raises a notification.
                if (_Foreground != value)
                {
                    _Foreground = value;
                    OnPropertyChanged("Foreground");
                }
            }
        }

        public Brush Background
        {
            get { return _Background; }
            set
            {
                if (_Background != value)
                {
                    _Background = value;
                    OnPropertyChanged("Background");
                }
            }
        }
    }
}
