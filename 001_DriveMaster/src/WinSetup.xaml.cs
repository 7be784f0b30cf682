/*
 * The software settings dialog over WinSetupViewModel: the read timeout, the delay between reads and the
 * size limit of the Logs folder, and cleaning the logs. OK with valid values writes them into
 * GlobalToolKit.SysConfig, applies the read timeout to the open port, saves it and returns true.
 */
using System.Windows;
using DriveMaster.Src.SoftwareConfig;

namespace DriveMaster
{
    /// <summary>
    /// WinSetup.xaml 的交互逻辑
    /// </summary>
    public partial class WinSetup : Window
    {
        private readonly WinSetupViewModel vm = new WinSetupViewModel();

        public WinSetup(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            DataContext = vm;
        }

        /// <summary>
        /// 确定：保存设置
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (vm[nameof(vm.TimeOut)] != null || vm[nameof(vm.DelayLoop)] != null || vm[nameof(vm.VolumeUpLimitLog)] != null)
                return;
            GlobalToolKit.SysConfig.ReadTimeOut = vm.TimeOut;
            Global.Main?.CDX?.SetReadTimeOut(vm.TimeOut);
            GlobalToolKit.SysConfig.Delay = vm.DelayLoop;
            GlobalToolKit.SysConfig.VolumeUpLimitLog = vm.VolumeUpLimitLog;
            GlobalToolKit.SaveConfig();
            DialogResult = true;
        }
    }
}
