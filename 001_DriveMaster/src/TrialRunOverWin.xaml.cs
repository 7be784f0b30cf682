/*
 * Asks the user to confirm a trial run and reports the result by setting TrailRunOk on the
 * WinSysParamIdent window passed in: 1 when confirmed, 2 otherwise. It then reactivates that
 * window when this one closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using DriveMaster.Properties;
using DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// TrialRunOverWin.xaml 的交互逻辑
    /// </summary>
    public partial class TrialRunOverWin : Window
    {
        private WinSysParamIdent m_wsp;
        /// <summary>
        /// Set only by Cancel, so Window_Closed reports 2 even if robOK is still checked.
        /// </summary>
        private bool m_cancelled;

        public TrialRunOverWin(WinSysParamIdent wsp)
        {
            InitializeComponent();
            m_wsp = wsp;
            this.Title = Helper.试运行确认;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            m_wsp.TrailRunOk = 2;
            m_cancelled = true;
            Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (robOK.IsChecked == true)
            {
                m_wsp.TrailRunOk = 1;
            }
            else
            {
                m_wsp.TrailRunOk = 2;
            }
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs on every close, including the title-bar button, so this final assignment
            // decides TrailRunOk whatever the button handlers wrote.
            if (!m_cancelled && robOK.IsChecked == true)
            {
                m_wsp.TrailRunOk = 1;
            }
            else
            {
                m_wsp.TrailRunOk = 2;
            }
            m_wsp.Activate();
        }
    }
}
