/*
 * The command information window: one row per protocol command of the drive (listCmds, with its
 * reply count, errors, response times and last reply), the error log of the selected command, and the
 * last frames sent and received (LogCOM), refreshed twice a second.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static DorveDor.Property;

namespace DriveMaster
{
    /// <summary>
    /// WinCmdInfo.xaml 的交互逻辑
    /// </summary>
    public partial class WinCmdInfo : Window
    {
        private readonly DorveDor _cdx;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        public WinCmdInfo(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = mainWin;
            _cdx = mcdx;
            dtgCmds.ItemsSource = _cdx.listCmds;
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            txtSend.Text = _cdx.LogCOM.Tx.HexData;
            txtRecv.Text = $"{_cdx.LogCOM.Rx.HexData}  ({_cdx.LogCOM.ResponseTime}ms {_cdx.LastRxStatus})";
            if (dtgCmds.SelectedItem is CommandInfo ci && !lsbErrorInfo.Items.Cast<string>().SequenceEqual(ci.ErrorInfo))
            {
                lsbErrorInfo.ItemsSource = ci.ErrorInfo.ToList();
            }
        }

        private void DtgCmds_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lsbErrorInfo.ItemsSource = (dtgCmds.SelectedItem as CommandInfo)?.ErrorInfo.ToList();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _timer.Stop();
        }
    }
}
