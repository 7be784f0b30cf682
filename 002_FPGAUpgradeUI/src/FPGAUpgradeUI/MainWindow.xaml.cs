/*
 * The FPGA upgrade window: picks the .tdf file, the port and the flash, and runs
 * UpgradeCore.DownloadFirmware on a worker thread with its progress and log shown here.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FPGAUpgrade;
using FPGAUpgradeCore;
using Microsoft.Win32;

namespace FPGAUpgradeUI
{
    public partial class MainWindow : Window
    {
        private readonly UpgradeCore _core = UpgradeCore.Instance;
        /// <summary>
        /// Set by the FINISH report, so a run that returns without it was cancelled.
        /// </summary>
        private bool _finished;

        public MainWindow()
        {
            InitializeComponent();
            cmbPort.ItemsSource = SerialPort.GetPortNames();
            if (cmbPort.Items.Count > 0)
            { cmbPort.SelectedIndex = 0; }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "FPGA固件文件 (*.tdf)|*.tdf" };
            if (dialog.ShowDialog(this) == true)
            {
                _core.FileName = dialog.FileName;
                txtFile.Text = _core.FileExtensionVerification() ? _core.FirmwareFileName() : string.Empty;
            }
        }

        private async void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (!_core.FileExtensionVerification())
            {
                MessageBox.Show("请选择有效的.tdf固件文件！", Title);
                return;
            }
            if (cmbPort.SelectedItem == null)
            {
                MessageBox.Show("请选择串口！", Title);
                return;
            }
            _core.ProtName = (string)cmbPort.SelectedItem;
            _core.SelectFlash = (rdoMaster.IsChecked == true) ? FlashAddress.Master : FlashAddress.Backup;
            // UpgradeCore never clears Exit itself.
            _core.Exit = false;
            _finished = false;
            pbProgress.Value = 0;
            txtLog.Clear();
            SetInputs(false);
            try
            {
                await Task.Run(() => _core.DownloadFirmware(Progress, Log));
                if (!_finished)
                { AppendLog("固件升级已取消"); }
            }
            catch (Exception ex)
            {
                AppendLog(ex.Message);
                MessageBox.Show(ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            { SetInputs(true); }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _core.Exit = true;
        }

        /// <summary>
        /// A download still running is cancelled and waited for, so its finally block closes the
        /// port and deletes the temp file.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_core.Downloading)
            {
                _core.Exit = true;
                while (_core.Downloading)
                { Thread.Sleep(50); }
            }
        }

        private void SetInputs(bool enabled)
        {
            btnBrowse.IsEnabled = enabled;
            cmbPort.IsEnabled = enabled;
            rdoMaster.IsEnabled = enabled;
            rdoBackup.IsEnabled = enabled;
            btnDownload.IsEnabled = enabled;
            btnCancel.IsEnabled = !enabled;
        }

        // The two callbacks run on the worker thread; BeginInvoke keeps them from waiting on the
        // UI thread, which Window_Closing may hold.
        private void Progress(FEEDBACK_KIND kind, int value)
        {
            if (kind == FEEDBACK_KIND.FINISH)
            { _finished = true; }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (kind)
                {
                    case FEEDBACK_KIND.INITIAL:
                        pbProgress.Maximum = value;
                        pbProgress.Value = 0;
                        break;
                    case FEEDBACK_KIND.SCHEDULE:
                        pbProgress.Value = value;
                        break;
                    case FEEDBACK_KIND.FINISH:
                        pbProgress.Value = pbProgress.Maximum;
                        break;
                }
            }));
        }

        private void Log(string message)
        {
            Dispatcher.BeginInvoke(new Action(() => AppendLog(message)));
        }

        private void AppendLog(string message)
        {
            txtLog.AppendText(message + Environment.NewLine);
            txtLog.ScrollToEnd();
        }
    }
}
