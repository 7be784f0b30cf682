/*
 * Dialog for choosing how servo parameters are compared: offline with offline, offline with
 * online, or online with online. Pressing OK opens WinServoParamImport2 in the chosen mode. The
 * title shows the drive's remark and one-based axis only while the drive is online; otherwise it
 * shows "???".
 */
using System.Windows;
using System.Windows.Controls;

namespace DriveMaster
{
    public partial class ServoParaComparSelectWin : Window
    {
        private MainWindow m_MainWin;
        private DorveDor _cdx;
        public ServoParaComparSelectWin(MainWindow mainWin, DorveDor m_cdx)
        {
            InitializeComponent();
            m_MainWin = mainWin;
            _cdx = m_cdx;
            // Drive data is read for the title only when online, so an offline drive never needs
            // Data.Info populated.
            if (_cdx.isDriveProOnLine )
            {
                Title = DriveMaster.Properties.Res.Helper.伺服参数对比选择界面 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            }
            else
            {
                Title = DriveMaster.Properties.Res.Helper.伺服参数对比选择界面 + " [" + DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }

            btn_OK.Content = DriveMaster.Properties.Resources.确定;
            radio_OffLineOffLine.Content = DriveMaster.Properties.Res.Helper.离线离线;
            radio_OnLineOffLine.Content = DriveMaster.Properties.Res.Helper.离线在线;
            radio_OnLineOnLine.Content = DriveMaster.Properties.Res.Helper.在线在线;
            gb_ModelSelect.Header = DriveMaster.Properties.Res.Helper.伺服参数对比模式选择;
        }
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            WinServoParamImport2 WinImport;
            // Modes are passed as 0, 1 and 2. Mode 0 gets no drive object; if neither of the first
            // two radios is checked, mode 2 is used.
            if (radio_OffLineOffLine.IsChecked == true) {
                WinImport = new WinServoParamImport2(m_MainWin, null,null,true,0);
            } else if(radio_OnLineOffLine.IsChecked == true) {
                WinImport = new WinServoParamImport2(m_MainWin, null,_cdx,true,1);
            } else {
                WinImport = new WinServoParamImport2(m_MainWin, null,_cdx,true,2);
            }
            // Closing first triggers Window_Closed, which activates the main window, before the
            // import window is shown.
            Close();
            WinImport.Show();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            m_MainWin.Activate();
        }
    }
}
