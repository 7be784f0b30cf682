/*
 * Displays MainWindow.lsLog, scrolling to the newest entry every 500 ms while open. Menu items
 * clear the log after confirmation or export it to a text file. The list binds directly to
 * Main.lsLog, so clearing here empties the main window's log as well.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using NLog;
using res = DriveMaster.Properties.Resources;
using DriveMaster.Properties.Res;
using MessageBox = System.Windows.MessageBox;

namespace DriveMaster
{
    /// <summary>
    /// WinLog.xaml 的交互逻辑
    /// </summary>
    public partial class WinLog : Window
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private MainWindow Main;

        private System.Windows.Threading.DispatcherTimer timer;

        public WinLog(MainWindow win)
        {
            InitializeComponent();
            this.Main = win;
            this.Owner = win;
            Title = Helper.日志;
            lsbLog.ItemsSource = Main.lsLog;

            // DispatcherTimer ticks on the UI thread, so the handler can touch the ListBox
            // directly.
            timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.Tick += Timer_Elapsed;
            timer.Start();
            // Stops the timer on close; a running DispatcherTimer is kept referenced by the
            // dispatcher and would keep ticking.
            this.Closed += WinLog_Closed;
        }

        private void WinLog_Closed(object sender, EventArgs e)
        {
            timer.Stop();
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            // Guards the empty case, where Items[Count - 1] would be out of range.
            if (this.lsbLog.Items.Count > 0)
            {
                this.lsbLog.ScrollIntoView(this.lsbLog.Items[this.lsbLog.Items.Count - 1]);
            }

            // Prints the last index each tick, which is -1 when the list is empty.
            Debug.WriteLine(this.lsbLog.Items.Count - 1);
        }

        private void mnuLogClear_Click(object sender, RoutedEventArgs e)
        {
            // Anything but Yes, including closing the box, leaves the log untouched.
            if (MessageBox.Show(res.确定要清除所有日志信息吗, res.提示, MessageBoxButton.YesNo, MessageBoxImage.Warning) !=
                MessageBoxResult.Yes) return;
            Main.lsLog.Clear();
        }

        private void lsbLog_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
           
        }

        private void MnuLogExport_Click(object sender, RoutedEventArgs e)
        {
            string path = "";

            var dlg = new System.Windows.Forms.SaveFileDialog();
            // Produces the filter "Files (*.txt)|*.txt".
            dlg.Filter = string.Format("Files (*.{0})|*.{0}", "txt");
            // Suggested name is DriveMasterLog_ followed by a yyyyMMdd_HHmmss timestamp.
            dlg.FileName = "DriveMasterLog_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
            dlg.Title = res.保存;
            var dr = dlg.ShowDialog();
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                path = dlg.FileName;
            }
            else
            {
                return;
            }
            // FileMode.Create overwrites an existing file of the same name.
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);
            foreach (string sLog in Main.lsLog)
            {
                sw.WriteLine(sLog);
            }

            // Closing the writer flushes its buffered lines; it is closed before the underlying
            // stream.
            sw.Close();
            fs.Close();
        }
    }
}
