/*
 * Shows one error code's number, index and first name in a dialog, lets the user pick its reset
 * mode and group from two combo boxes, and writes both selections back into errcode when the set
 * button is pressed.
 */
using static DorveDor.Property;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DriveMaster
{
    /// <summary>
    /// WinErrCfg.xaml 的交互逻辑
    /// </summary>
    public partial class WinErrCfg : Window
    {
        #region Field

        public ErrorCode errcode = new ErrorCode();

        #endregion Field

        public WinErrCfg(ErrorCode error)
        {
            InitializeComponent();

            this.Title = DriveMaster.Properties.Resources.故障配置;
            errcode = error;
            labDesc.Content = string.Format("{0}. [0x{1}] {2}", errcode.Number, errcode.sIndex, errcode.Name[0]);
            cboReset.SelectedIndex = errcode.ProReset;
            cboGroup.SelectedIndex = errcode.Group;

            // A ProDistribut of "N" locks the group box, so saving keeps the group index loaded
            // above.
            if (errcode.ProDistribut == "N")
            {
                cboGroup.IsEnabled = false;
            }
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            errcode.ProReset = cboReset.SelectedIndex;
            errcode.Group = cboGroup.SelectedIndex;

            this.DialogResult = true;
            this.Close();
        }
    }
}
