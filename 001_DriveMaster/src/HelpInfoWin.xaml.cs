/*
 * Shows a caller-supplied string as read-only, wrapped, vertically scrolling text in a window
 * titled from the localized help resource.
 */
using System.Windows;
using System.Windows.Controls;

namespace DriveMaster
{
    /// <summary>
    /// HelpInfoWin.xaml 的交互逻辑
    /// </summary>
    public partial class HelpInfoWin : Window
    {
        /// <summary>
        /// 帮助窗口
        /// </summary>
        /// <param name="str"></param>
        public HelpInfoWin(string str)
        {
            InitializeComponent();
            txt_helpInfo.Text = str;
            this.Title = Properties.Resources.帮助;
        }
    }
}
