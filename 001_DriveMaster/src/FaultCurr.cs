/*
 * Each setter stores the new value and then raises PropertyChanged with its own property name, so
 * a bound view re-reads just that value. The event fires even when the value is unchanged. The
 * secondary label starts collapsed, the font size at 18 and the alignment centred.
 */
namespace DriveMaster
{
    public class FaultCurr : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When no name is passed, CallerMemberName fills in the calling member's name; the setters
        /// here pass it explicitly instead.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string name = "")
        {
            // The event is null while nothing is subscribed, and invoking it then would throw.
            if(this.PropertyChanged != null)
            {
                PropertyChanged(this,
                    new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public string Name1 {
            get { return _name1; }
            set { _name1 = value;
                OnPropertyChanged("Name1"); }
        }
        private string _name1;
        public string Name2
        {
            get { return _name2; }
            set { _name2 = value;
                OnPropertyChanged("Name2");
            }
        }
        private string _name2;
        public System.Windows.Visibility N2Vis
        {
            get { return _n2Vis; }
            set
            {
                _n2Vis = value;
                OnPropertyChanged("N2Vis");
            }
        }
        System.Windows.Visibility _n2Vis = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// The string passed in the setter must match this lower-case name exactly, or bindings to
        /// it never refresh.
        /// </summary>
        public double fontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                OnPropertyChanged("fontSize");
            }
        }
        private double _fontSize = 18;

public System.Windows.HorizontalAlignment Align
        {
            get { return _align; }
            set
            {
                _align = value;
                OnPropertyChanged("Align");
            }
        }
        private System.Windows.HorizontalAlignment _align = System.Windows.HorizontalAlignment.Center;
    }
}
