/*
 * Shows a window of servo command buttons for one axis. The constructor binds one ServoCommand per
 * SERVO_CODE member to the existing buttons in wrpCtrl. Each click sends that code through the
 * shared DorveDor object and reports the reply in labStatus. A separate button performs a
 * confirmed software reset and then waits on the owning MainWindow, and closing the window sends
 * DISABLE_OPERATION.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static DorveDor.Enums;
using static CommunicationProtocol;
using DriveMaster.Properties;

namespace DriveMaster
{
    /// <summary>
    /// WinServoControl.xaml 的交互逻辑
    /// </summary>
    public partial class WinServoControl : Window
    {
        private DorveDor _cdx;

        /// <summary>
        /// 轴号
        /// </summary>
        public readonly int _axisNum = 0;

        //端口号
        public readonly int _PortNum = 0;

        //数据集合
        private static List<BitmapSource> lsSvrCtrl;
        public WinServoControl(MainWindow win, DorveDor mcdx)
        {
            InitializeComponent();
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            this.Title = "Servo Control";
            this.Owner = win;
            // The icon list is static, so it is cut from the image once and reused by every later
            // window.
            if (lsSvrCtrl == null)
            {
                lsSvrCtrl = ExFunctions.BitmapCut("Src/Img/ServoControl.png", 0, 0, 0, 0);
            }

            //动态 创建按钮    复用已经定义 的按钮 根据被赋值的对象来显示按钮信息
            var names = Enum.GetNames(typeof(SERVO_CODE));
            // Button i receives the enum name at position i and the value cast from i, which
            // matches only while SERVO_CODE members run 0, 1, 2 and so on; wrpCtrl needs at least
            // as many children and lsSvrCtrl at least as many images, or the indexing throws.
            for (int index = 0; index < names.Length; index++)
            {
                ServoCommand sc = new ServoCommand()
                {
                    Name = names[index],
                    code = (SERVO_CODE)index,
                    Icon = lsSvrCtrl[index]
                };
                (wrpCtrl.Children[index] as Button).DataContext = sc;
            }
            //软复位单独处理
            ServoCommand scReboot = new ServoCommand()
            {
                Name = Properties.Res.Helper.软复位,
                code = SERVO_CODE.SHUT_DOWN,
                Icon = lsSvrCtrl[7]
            };
            // btnReboot_Click does not read this object's code; the DataContext only supplies the
            // name and the eighth icon.
            btnReboot.DataContext = scReboot;
        }

        private async void ButtonOnClick(object sender, RoutedEventArgs args)
        {
            var btn = sender as Button;
            var sc = btn.DataContext as ServoCommand;
            if (sc == null) return;
            // Every button sends CLEAR_FLAG at High priority; the awaited result picks the status
            // colour, and LastRxStatus is read only after the await completes.
            bool sta = await _cdx.ServoCommand(sc.code, SERVO_SUBCODE.CLEAR_FLAG, "", CommunicationProtocol.CommandPriorityLevel.High);
            labStatus.Content = "[" + sc.code.ToString() + "] " + _cdx.LastRxStatus;
            labStatus.Foreground = (sta) ? Brushes.GreenYellow : Brushes.Red;

        }
        

        private void labClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private async void btnReboot_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.确定要软复位吗, Properties.Resources.操作提示, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                bool sta = await _cdx.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                labStatus.Content = "[SOFTWARE_RESET:] " + _cdx.LastRxStatus;
                labStatus.Foreground = (sta) ? Brushes.GreenYellow : Brushes.Red;

                //等待机械手重启好后加载界面
                if (sta)
                {
                    // The axis is passed plus one, the same numbering the failure message shows;
                    // Owner was set to a MainWindow in the constructor, so the cast holds.
                    await (this.Owner as MainWindow).WaitSoftwareReset(_cdx.Axis + 1);
                }
                else
                {
                    MessageBox.Show(Properties.Res.Helper.轴 + (_cdx.Axis + 1).ToString() + Properties.Resources.软复位失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Each close tries to disable the drive, then returns focus to the owner once that command
        /// completes.
        /// </summary>
        private async void Window_Closed(object sender, EventArgs e)
        {
            //关闭使能
            bool sta = await _cdx.ServoCommand(SERVO_CODE.DISABLE_OPERATION, SERVO_SUBCODE.CLEAR_FLAG, "", CommunicationProtocol.CommandPriorityLevel.High);
            this.Owner.Activate();
        }

    }

    internal class ServoCommand
    {
        /// <summary>
        /// 按钮名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 按钮图片
        /// </summary>
        public BitmapSource Icon { get; set; }
        /// <summary>
        /// 驱动器功能码
        /// </summary>
        public SERVO_CODE code { get; set; }
    }
}
