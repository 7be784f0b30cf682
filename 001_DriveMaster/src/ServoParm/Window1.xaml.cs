/*
 * The servo parameter test of the test menu: lists the drive's servo parameters and reads them all from
 * the drive on "读取", showing the reply status and response time.
 */
using System.Windows;
using static DorveDor.Enums;

namespace DriveMaster.Src.ServoParm
{
    /// <summary>
    /// Window1.xaml 的交互逻辑
    /// </summary>
    public partial class Window1 : Window
    {
        private readonly DorveDor _cdx;

        public Window1(DorveDor mcdx)
        {
            InitializeComponent();
            _cdx = mcdx;
            Title = Properties.Res.Helper.伺服参数读取;
            dtgSvr.ItemsSource = _cdx.Data.Svr;
        }

        /// <summary>
        /// 读取全部伺服参数
        /// </summary>
        private async void BtnRead_Click(object sender, RoutedEventArgs e)
        {
            btnRead.IsEnabled = false;
            await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO);
            lbStatus.Content = string.Format(Properties.Resources.读取_0_响应时间_1_ms, _cdx.LastRxStatus, _cdx.LogCOM.ResponseTime);
            btnRead.IsEnabled = true;
        }
    }
}
