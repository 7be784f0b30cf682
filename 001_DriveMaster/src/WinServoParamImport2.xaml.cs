/*
 * Shows two servo parameter grids side by side for importing or comparing, and keeps them aligned.
 * The constructor picks the title and which import buttons and product-number selectors appear,
 * based on the compare flag and the mode. Window_Loaded finds each grid's ScrollViewer so that
 * vertical scrolling is mirrored between the two grids. Selecting a row in either grid selects and
 * scrolls to the row with the same Address in the other grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static DorveDor.Property;
using System.Windows.Media;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// WinServoParamImport2.xaml 的交互逻辑
    /// </summary>
    public partial class WinServoParamImport2 : Window
    {
        private MainWindow m_MainWin;
        private DorveDor _cdx;
        public bool hasModifiedLeft;
        public bool hasModifiedRight;
        public WinServoParamImport2(MainWindow mainWin, WinServoParam owner, DorveDor mcdx,
            bool isOnlyCompare, int CompareMode)
        {
            InitializeComponent();
            Owner = owner;
            m_MainWin = mainWin;
            // The view model receives isOnlyCompare; the window itself does not keep it.
            DataContext = new WinServoParamImport2VewModel(mainWin, mcdx, isOnlyCompare);
            Title = Properties.Resources.参数导入 + "[" + Res.Helper.离线在线 + "]";
            if (isOnlyCompare)
            {
                //仅对比：0离线离线(两个文件)，1离线在线(驱动器和文件)，2在线在线(两个轴)
                string[] modes = { Res.Helper.离线离线, Res.Helper.离线在线, Res.Helper.在线在线 };
                // CompareMode indexes modes directly, so a value outside 0 to 2 throws here, but
                // only when isOnlyCompare is true.
                Title = Res.Helper.伺服参数对比 + "[" + modes[CompareMode] + "]";
                btnApplyRight2Left.Visibility = Visibility.Collapsed;
            }
            // Mode 0 compares two files, so the left side gets an import button instead of a
            // product selector. Mode 2 compares two axes, so the right side shows a product
            // selector in place of its import button.
            if (CompareMode == 0)
            {
                lb_ProductNumLeft.Visibility = cb_ProductNumLeft2.Visibility = Visibility.Collapsed;
                btnImportLeft.Visibility = Visibility.Visible;
            }
            else if (CompareMode == 2)
            {
                lb_ProductNumRight.Content = lb_ProductNumLeft.Content;
                lb_ProductNumRight2.Visibility = btnImport.Visibility = Visibility.Collapsed;
                cb_ProductNumRight2.Visibility = Visibility.Visible;
            }
        }

        ScrollViewer currentView;
        ScrollViewer importView;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This walks two levels down from each DataGrid to its ScrollViewer, which depends on
            // the grid's template. It runs at Loaded because the visual tree does not exist during
            // the constructor. If the cast yields null, the subscription below throws.
            currentView = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(gridCurrent, 0), 0) as ScrollViewer;
            importView = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(gridImport, 0), 0) as ScrollViewer;
            currentView.ScrollChanged += sv1_ScrollChanged;
            importView.ScrollChanged += sv2_ScrollChanged;
        }

        private void sv1_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Moving the other viewer raises its ScrollChanged, which writes back the same offset
            // here.
            importView.ScrollToVerticalOffset(currentView.VerticalOffset);
        }

        private void sv2_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            currentView.ScrollToVerticalOffset(importView.VerticalOffset);
        }

        private void GridCurrent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var help1 = (sender as DataGrid).SelectedItem as ServoParameter;
            if (help1 != null)
            {
                var address = help1.Address;
                // This is a linear search by Address, and the first match wins. If nothing
                // matches, the other grid's selection stays unchanged. Setting SelectedIndex fires
                // GridImport_SelectionChanged, which reselects the same address in this grid.
                for (int i = 0; i != gridImport.Items.Count; i++)
                {
                    help1 = (ServoParameter)gridImport.Items[i];
                    if (address != help1.Address)
                        continue;
                    gridImport.SelectedIndex = i;
                    gridImport.ScrollIntoView(help1);
                    break;
                }
            }
        }

        private void GridImport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var help1 = (sender as DataGrid).SelectedItem as ServoParameter;
            if (help1 != null)
            {
                var address = help1.Address;
                for (int i = 0; i != gridCurrent.Items.Count; i++)
                {
                    help1 = (ServoParameter)gridCurrent.Items[i];
                    if (address != help1.Address)
                        continue;
                    gridCurrent.SelectedIndex = i;
                    gridCurrent.ScrollIntoView(help1);
                    break;
                }
            }
        }
        /// <summary>
        /// Falls back to the main window when no owner is set.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            (Owner ?? m_MainWin).Activate();
        }
    }
}
