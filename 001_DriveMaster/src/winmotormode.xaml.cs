/*
 * Reads and changes the motor run mode, which is kept in the top byte of servo parameter 103. When
 * the window opens, it reads the parameter and checks Rad1 for mode 0 or Rad2 for mode 1. OK
 * writes the parameter back with only that byte changed. The user may then soft-reset the drive,
 * and the window waits through the reset before it closes.
 */
using static DorveDor.Enums;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace DriveMaster
{
    public partial class WinMotorMode : Window
    {
        readonly DorveDor _cdx;
        /// <summary>
        /// Axis and port are fixed when the window is created; the methods below read the axis from
        /// _cdx.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;

        public WinMotorMode(MainWindow mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            this.Owner = mainWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            if (_cdx.isDriveProOnLine)
            {
                this.Title = Properties.Resources.电机运行模式 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = Properties.Resources.电机运行模式 + " [" + Properties.Res.Helper.轴号 + "???]";
            }

            ReadMode();
        }

        /// <summary>
        /// 读取完成后再显示当前的电机运行模式
        /// </summary>
        private async void ReadMode()
        {
            // Runs without blocking the constructor, so the radio buttons are set only after the
            // read finishes.
            await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, new ushort[] { 103 });

            // Takes bits 24–31: 0x01001234 gives 0x01, which selects Rad2. Any value other than 0
            // or 1 leaves both buttons unchecked.
            var TmpValH = (((uint)_cdx.Data.Svr[103].Value) >> 24) & 0xff;
            if (TmpValH == 0x00) { Rad1.IsChecked = true; }
            if (TmpValH == 0x01) { Rad2.IsChecked = true; }
        }

        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            bool ret = false;
            uint ModeVal = 0x00;
            // With neither button checked, the mode written stays 0.
            if (Rad1.IsChecked == true) { ModeVal = 0x00; }
            if (Rad2.IsChecked == true) { ModeVal = 0x01; }

            UInt32 TmpVal = (UInt32)_cdx.Data.Svr[103].Value;
            // Uses the cached parameter value from ReadMode, so the other three bytes are written
            // back unchanged; 24 and 8 match the shift and mask that ReadMode uses.
            TmpVal = DorveDor.SetBits(TmpVal, ModeVal, 24, 8);

            ret = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 103, TmpVal);
            if (ret)
            {
                // The change takes effect only after a power cycle, so a soft reset is offered.
                MessageBoxResult result = MessageBox.Show(Properties.Resources.电机运行模式已切换_需要重新上电才有效 + "\r\n" + Properties.Resources.需要软复位请按_Y,
                     Properties.Resources.操作提示, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    ret = await this._cdx.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2);
                    if (ret)
                    {
                        // The window is hidden rather than closed while the owner waits for the
                        // 1-based axis to come back, and it is closed afterwards.
                        this.Hide();
                        ret = await (this.Owner as MainWindow).WaitSoftwareReset(_cdx.Axis + 1);
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show(Properties.Res.Helper.轴 + (_cdx.Axis + 1).ToString() + Properties.Resources.软复位失败,
                            Properties.Resources.操作提示, MessageBoxButton.OK);
                    }

                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.电机运行模式已切换失败, Properties.Resources.操作提示, MessageBoxButton.OK);

            }

        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            Owner.Activate();
        }

    }
}
