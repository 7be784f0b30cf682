/*
 * Window code-behind that builds the tree headers, sets a WinEtherCATMonitorViewModel as
 * DataContext and polls the EtherCAT AL status every 500 ms. Selecting a tree item switches the
 * tab control tbl to the matching page, and item0 is selected on load. The res flag is set at the
 * end of the constructor and cleared in Window_Closed, which ends the polling loop. The
 * context-menu handler stores a trace channel number in the view model's chNo, and the view
 * model's send-trace command reads it later.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DriveMaster.Src.EtherCATMonitor
{
    /// <summary>
    /// WinEtherCATMonitor2.xaml 的交互逻辑
    /// </summary>
    public partial class WinEtherCATMonitor2 : Window
    {

        private IReadPdoAll icc;
        private MainWindow _mainWin;
        /// <summary>
        /// Keeps the Refresh loop running. It is true from the end of the constructor until the
        /// window closes.
        /// </summary>
        private bool res = false;
        public WinEtherCATMonitor2(MainWindow mainWin, IReadPdoAll readPdo, DorveDor mcdx)
        {
            this.InitializeComponent();
            this.Owner = mainWin;
            this._mainWin = mainWin;

            // When the drive is online, the title shows its remark and a 1-based axis number, so
            // Axis 0 is shown as 1. Otherwise it shows a placeholder.
            if (mcdx != null && mcdx.isDriveProOnLine)
            {
                this.Title = DriveMaster.Properties.Resources.EtherCAT监控 + " [" + mcdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (mcdx.Axis + 1).ToString() + "]";

            }
            else
            {
                this.Title = DriveMaster.Properties.Resources.EtherCAT监控 + " [" + Properties.Res.Helper.轴号 + "???]";
            }


            // This must come after InitializeComponent, because item0 to item3 are created from
            // the XAML there.
            this.InitTreeView();
            this.DataContext = new WinEtherCATMonitorViewModel(readPdo, mcdx);

            // res must be true before Refresh starts, or its while loop would exit on its first
            // check.
            res = true;
            Refresh(mainWin);

        }

        private void InitTreeView()
        {
            this.CustomizeTreeViewItem(this.item0, Properties.Resources.EtherCAT_监控, "EtherCatIco.ico");
            this.CustomizeTreeViewItem(this.item1, Properties.Resources.PDO_监控, "PdoList.png");
            this.CustomizeTreeViewItem(this.item2, "Transmit PDO", "Transmit.png");
            this.CustomizeTreeViewItem(this.item3, "Receive PDO", "Receive.png");
        }

        /// <summary>
        /// This is async void, so the constructor gets control back at the first await, and each
        /// pass runs on the UI thread. Each pass pushes the current AL state machine value to
        /// ucEtherCATSta and then waits 500 ms. After Window_Closed clears res, the pending delay
        /// finishes and the loop exits without another refresh.
        /// </summary>
        private async void Refresh(MainWindow main)
        {
            while (res)
            {
                ucEtherCATSta.Refresh(main.CDX.Data.MonSta.ALStaReg.StaMac);
                await Task.Delay(500);
            }
        }

        /// <summary>
        /// Replaces the item's header with a horizontal stack holding a 16x16 icon and the title
        /// text. iconFileName is resolved under the Img folder in the application resources.
        /// </summary>
        private void CustomizeTreeViewItem(TreeViewItem item, string title, string iconFileName)
        {
            StackPanel stackPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };

            Image image = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Src/EtherCATMonitor/Img/" + iconFileName)),
                Width = 16,
                Height = 16
            };

            TextBlock textBlock = new TextBlock
            {
                Text = title,
                Margin = new Thickness(5, 0, 0, 0)
            };

            stackPanel.Children.Add(image);
            stackPanel.Children.Add(textBlock);

            item.Header = stackPanel;
        }

        /// <summary>
        /// Maps item0 to item3 onto tab indexes 0 to 3. If none of them is selected, the current
        /// tab stays.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (item0.IsSelected)
            {
                tbl.SelectedIndex = 0;
            }
            else if (item1.IsSelected)
            {
                tbl.SelectedIndex = 1;
            }
            else if (item2.IsSelected)
            {
                tbl.SelectedIndex = 2;
            }
            else if (item3.IsSelected)
            {
                tbl.SelectedIndex = 3;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            res = false;
        }

        /// <summary>
        /// The menu item's Tag becomes the channel number. A null Tag gives 0, and a non-numeric
        /// string throws FormatException.
        /// </summary>
        private void TraceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;

            if (menuItem != null)
            {
                var viewModel = this.DataContext as WinEtherCATMonitorViewModel;
                if (viewModel != null)
                {
                    viewModel.chNo = Convert.ToInt32(menuItem.Tag);
                }
            }
        }

        /// <summary>
        /// Selecting item0 raises SelectedItemChanged, so tab 0 is shown first.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            item0.IsSelected = true;
        }
    }
}
