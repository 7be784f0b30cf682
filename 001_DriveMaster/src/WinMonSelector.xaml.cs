using System.Linq;
using System.Windows;
using System.Windows.Input;
using static DorveDor.Property;

namespace DriveMaster
{
    /// <summary>
    /// Picks one of the drive's monitor items (Data.Mon) for a trace channel. ShowDialog returns true
    /// with the choice in SelMonName ("name[unit]"), SelMonNum (its number, the index in Data.Mon),
    /// SelUnit and SelDataType.
    /// </summary>
    public partial class WinMonSelector : Window
    {
        public string SelMonName { get; private set; }
        public int SelMonNum { get; private set; }
        public string SelUnit { get; private set; }
        public string SelDataType { get; private set; }

        public WinMonSelector(DorveDor cdx)
        {
            InitializeComponent();
            Title = Properties.Resources.请选选择监控数据项;
            dgMon.ItemsSource = cdx.Data.Mon.Where(m => !string.IsNullOrEmpty(m.Name[0])).ToList();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (dgMon.SelectedItem is not MonitorData mon) return;

            SelMonName = string.Format("{0}[{1}]", mon.Name[0], mon.Unit?.TrimEnd(' ', '.'));
            SelMonNum = mon.Number;
            SelUnit = mon.Unit;
            SelDataType = mon.DataType;
            DialogResult = true;
        }

        private void dgMon_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            btnOK_Click(sender, e);
        }
    }
}
