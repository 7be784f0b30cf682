/*
 * Shows a relink prompt for one drive's COM port and lists which of five test and analysis windows
 * are loaded and would be stopped. OK stops every such loaded window, including the try-run and
 * machine-test windows of all drives in Main.dic_CDX, then refreshes the servo list and closes.
 * Cancel only closes. In both cases Window_Closed refreshes the monitor for this drive. The
 * title-bar system menu is removed once the window has a native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using DriveMaster.Properties.Res;

namespace DriveMaster
{
    public partial class WinRelink : Window
    {
        private readonly MainWindow Main;
        private readonly DorveDor _cdx;
        private string sPromDesc = string.Empty;
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit for the title-bar system menu, which also carries the close button.
        /// </summary>
        private const int WS_SYSMENU = 0x80000; //窗体｛0x80000｝按钮
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public WinRelink(MainWindow mainWin, DorveDor mcdx, string message)
        {
            InitializeComponent();
            Owner = mainWin;
            Main = mainWin;
            _cdx = mcdx;
            Title = Helper.操作提示 + @"COM" + _cdx.PortNumber;
            // The three arrays are parallel: index i pairs a text line, a window and its label, so
            // their order must match.
            var t = new[] { txb1, txb2, txb3, txb4, txb5 };
            object[] wins = { _cdx.wTryRun, Main.win.wRotor, Main.win.wSysParamIdent, _cdx.wMachineTest, Main.win.wMechanicalAnalysis };
            string[] strWin = { Helper.试运行, Helper.磁极相位角, Helper.参数辨识, Helper.整机测试, Helper.机械特性分析 };
            var cnt = 0;
            for (var i = 0; i < wins.Length; i++)
            {
                // Entries that are null, not a Window, or not loaded collapse their line.
                if (wins[i] == null || !(wins[i] is Window) || !((Window)wins[i]).IsLoaded)
                {
                    t[i].Visibility = Visibility.Collapsed;
                    continue;
                }
                // Numbering counts only shown lines: if just the second and fourth windows are
                // loaded, they read 1. and 2.
                cnt++;
                t[i].Visibility = Visibility.Visible;
                t[i].Text = $@"{cnt}. {strWin[i]}";
                txbRemark.Visibility = Visibility.Visible;
            }
            // The remark heading is shown only when at least one window is listed.
            txbRemark.Visibility = cnt > 0 ? Visibility.Visible : Visibility.Collapsed;
            txtMessage.Text = message;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Try-run windows are stopped for every drive in Main.dic_CDX, not only this dialog's
            // drive, by invoking their button handler with null sender and arguments.
            foreach (var itemList in Main.dic_CDX)
            {
                foreach (var item in itemList.Value)
                {
                    if (item.Value.wTryRun != null && item.Value.wTryRun.IsLoaded)
                    {
                        item.Value.wTryRun.ButtonBase_OnClick(null, null);
                    }
                }
            }

            if (Main.win.wRotor != null && Main.win.wRotor.IsLoaded)
            {
                Main.win.wRotor.ButtonBase_OnClick(null, null);
            }

            if (Main.win.wSysParamIdent != null && Main.win.wSysParamIdent.IsLoaded)
            {
                Main.win.wSysParamIdent.ButtonBase_OnClick(null, null);
            }

            foreach (var itemList in Main.dic_CDX)
            {
                foreach (var item in itemList.Value)
                {
                    if (item.Value.wMachineTest != null && item.Value.wMachineTest.IsLoaded)
                    {
                        item.Value.wMachineTest.ButtonBase_OnClick(null, null);
                    }
                }
            }

            if (Main.win.wMechanicalAnalysis != null && Main.win.wMechanicalAnalysis.IsLoaded)
            {
                Main.win.wMechanicalAnalysis.ButtonBase_OnClick(null, null);
            }
            // After the stops, the servo grid is refreshed and its groups are rebuilt.
            if (Main.win.wServo != null && Main.win.wServo.IsLoaded)
            {
                Main.win.wServo.UpdatedtgSvr(true);
                Main.win.wServo.AddGroup();
            }

            // Closing raises Window_Closed, so the monitor refresh follows.
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle is available by the time Loaded fires, so the style change is made
            // here.
            var hwnd = new WindowInteropHelper(this).Handle;
            // Clearing the system-menu bit removes the close button, so the dialog is left through
            // OK or Cancel.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);//去掉关闭按钮
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs after both OK and Cancel and refreshes monitor data for this dialog's drive.
            Main.win.wMon.RefreshData(_cdx);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
