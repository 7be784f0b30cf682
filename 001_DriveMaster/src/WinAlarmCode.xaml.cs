/*
 * Shows the drive's alarm codes in a grid and lets the user filter them by text. The constructor
 * binds the grid to _cdx.Data.Alarm and builds the title. Search binds the grid to a filtered copy
 * of that list, and the All button rebinds the full list. On the first Loaded event, the window
 * height is fitted to the working area of its screen, converted to WPF units.
 */
using DorveDor;
using static DorveDor.Database;
using static DorveDor.Property;
using DriveMaster.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DrawingFont = System.Drawing.Font;
using System.Drawing;
using DrawingSizeF = System.Drawing.SizeF;
using WForms = System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// WinAlarmCode.xaml 的交互逻辑
    /// </summary>
    public partial class WinAlarmCode : System.Windows.Window
    {
        #region Private 成员变量

        // 规包对象
        private DorveDor _cdx;

        // 搜索出来的记录集
        List<string> sList = new List<string>();

        #endregion Private 成员变量

        const double WindowShadowHeight = 0;
        /// <summary>
        /// WPF's reference DPI. A measured DPI divided by this gives the scale factor, e.g. 144 /
        /// 96 = 1.5.
        /// </summary>
        const double DpiPercent = 96.0;

        #region 构造函数
        /// <summary>
        /// WinAlarmCode 构造函数
        /// </summary>
        public WinAlarmCode(DorveDor mcdx)
        {
            InitializeComponent();
            _cdx = mcdx;
            dtgAlarm.ItemsSource = _cdx.Data.Alarm;
            if (_cdx.isDriveProOnLine)
            {

                // Axis is zero-based, so the title adds 1: Axis 0 is shown as axis 1.
                this.Title = Properties.Resources.告警代码查询 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = Properties.Resources.告警代码查询 + " [" + DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }
        }
        #endregion 构造函数

        /// <summary>
        /// 窗口加载时初始化窗口高度
        /// </summary>
        private void InitWindowActualHeight_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler unsubscribes itself, so the sizing runs only once even if Loaded is
            // raised again.
            this.Loaded -= InitWindowActualHeight_OnLoaded;
            InitWindowActualHeight();
        }

        /// <summary>
        /// Picks one of three cases. With a screen of 1000 and MaxHeight 900, the window takes 900.
        /// With a screen of 600 and a current Height of 700, it shrinks to 600. Otherwise it falls
        /// back to MinHeight.
        /// </summary>
        private void InitWindowActualHeight()
        {
            double screenHeight = GetScreenHeight();
            if (screenHeight > MaxHeight + WindowShadowHeight)
            {
                Height = MaxHeight;
            }
            else if (screenHeight < Height)
            {
                Height = screenHeight - WindowShadowHeight;
            }
            else
            {
                Height = MinHeight;
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string find = txtFind.Text;
            bool b = false;
            bool c = false;
            bool d = false;
            // An empty query leaves the grid as it is; btnAll_Click restores the full list.
            if (find == null || find.Length == 0)
            {
            }
            else
            {
                List<AlarmCode> lalarm = new List<AlarmCode>();
                foreach (AlarmCode ac in _cdx.Data.Alarm)
                {
                    b = c = d = false;   // 每行重新判断，不沿用上一行的匹配结果
                    // A row matches if any one test passes: the decimal text of Number contains
                    // the query (query "12" matches 312), sIndex contains it ignoring case, or
                    // Name[0] contains it with case kept. Number 0 and a null sIndex or Name[0]
                    // skip their test.
                    if (ac.Number != 0)
                    {
                        b = ac.Number.ToString().Contains(find);
                    }
                    if (ac.sIndex != null)
                    {
                        c = ac.sIndex.ToUpper().Contains(find.ToUpper());
                    }
                    if (ac.Name[0] != null)
                    {
                        d = ac.Name[0].Contains(find);
                    }

                    if (b | c | d)
                    {
                        lalarm.Add(ac);
                    }
                }
                dtgAlarm.ItemsSource = lalarm;
            }
        }

        /// <summary>
        /// 参数搜索Text框初始化
        /// </summary>
        private void txtFind_GotFocus(object sender, RoutedEventArgs e)
        {
            labFindTips.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 参数搜索Text框初始化
        /// </summary>
        private void txtFind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtFind.Text == null || txtFind.Text.Length == 0)
            {
                labFindTips.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 当在输入框中敲击回车键时发生参数搜索按钮
        /// </summary>
        private void txtFind_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnFind_Click(btnFind, null);
            }
        }

        private void btnAll_Click(object sender, RoutedEventArgs e)
        {
            dtgAlarm.ItemsSource = _cdx.Data.Alarm;
        }


        /// <summary>
        /// 获取窗体所在屏幕的高度
        /// </summary>
        /// <returns></returns>
        private double GetScreenHeight()
        {
            // The handle exists only once the native window has been created, as it has been by
            // the Loaded event.
            IntPtr windowPtr = new WindowInteropHelper(this).Handle;
            WForms.Screen screen = WForms.Screen.FromHandle(windowPtr);
            double screenHeight = 0;
            using (Graphics g = Graphics.FromHwnd(windowPtr))
            {
                var dpiX = g.DpiX / DpiPercent;
                var dpiY = g.DpiY / DpiPercent;
                // WorkingArea excludes the taskbar and is measured in physical pixels. Dividing by
                // the DPI scale converts it to WPF units, e.g. 1040 px at 144 DPI gives 693.3.
                screenHeight = screen.WorkingArea.Height / dpiY;

            }
            return screenHeight;
        }
    }
}
