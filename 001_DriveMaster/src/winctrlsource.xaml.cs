/*
 * A WPF dialog lets the user pick the drive's control source: coil, driver motor control, motor
 * control, Profinet or CANopen. It merges that choice into servo parameter 103, then offers or
 * performs a software reset. The constructor hides either Rad2 or Rad3 for LD-type devices and
 * pre-checks the option that matches the owner window's ControlRight. ConfirmSelected writes
 * either to one axis or to every axis on the same port, and updates the main window's ControlRight
 * only after a successful write.
 */
using DorveDor;
using static DorveDor.Enums;
using DriveMaster.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Res = DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// 设置主辅控为线圈还是驱动器
    /// </summary>
    public partial class WinCtrlSource : Window
    {
        /// <summary>
        /// Device whose parameter 103 is read; in single-axis mode it is also the only device
        /// written.
        /// </summary>
        private readonly DorveDor _cdx;
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        private MainWindow mw;
        /// <summary>
        /// When true, ConfirmSelected applies the choice to every device listed under this port in
        /// mw.dic_CDX.
        /// </summary>
        private bool m_isAll = false;

        public WinCtrlSource(MainWindow mainWin, DorveDor mcdx, bool isAll)
        {
            InitializeComponent();
            this.Owner = mainWin;
            mw = mainWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            m_isAll = isAll;
            //LDC1-2驱动器设为电机
            string[] da = _cdx.Data.Info.Connection.DeviceType?.Trim('\0').Trim().Split('-');
            string devtype = da?[0] ?? string.Empty;
            if ((devtype.Contains("CDLD")) || (_cdx.Data.Info.Connection.DeviceName != null && _cdx.Data.Info.Connection.DeviceName.Contains("LD")))
            {
                // Branch 0 shows Rad2 and hides Rad3, branch 1 does the reverse, and any other
                // branch leaves both as the XAML sets them.
                switch (_cdx.Data.Info.Connection.FirmwareBranchNumber)
                {
                    case 0:
                        Rad3.Visibility = Visibility.Collapsed;
                        Rad2.Visibility = Visibility.Visible;
                        break;
                    case 1:
                        Rad3.Visibility = Visibility.Visible;
                        Rad2.Visibility = Visibility.Collapsed;
                        break;
                }
            }

            // If no source matches, or mainWin is null, no option is pre-checked.
            if (mainWin?.ControlRight == (int)Enums.ControlSource.Coil)
            {
                Rad1.IsChecked = true;
            }
            else if (mainWin?.ControlRight == (int)Enums.ControlSource.DriverMotorControl)
            {
                Rad2.IsChecked = true;
            }
            else if (mainWin?.ControlRight == (int)Enums.ControlSource.MotorControl)
            {
                Rad3.IsChecked = true;
            }
            else if (mainWin?.ControlRight == (int)Enums.ControlSource.ProfinetControl)
            {
                _Profinet.IsChecked = true;
            }
            else if (mainWin?.ControlRight == (int)Enums.ControlSource.CANopenControl)
            {
                _CANopen.IsChecked = true;
            }
        }
        /// <summary>
        /// 切换主辅控制权
        /// </summary>
        public async Task<bool> ConfirmSelected()
        {
            bool ret = false;
            uint CtrlVal = 0;
            // Starts at the current right so that, with nothing checked, ControlRight is written
            // back unchanged and CtrlVal stays 0.
            int right = mw.ControlRight;//写入成功后才设置控制权
            if (Rad1.IsChecked == true)
            {
                CtrlVal = 1;
                right = (int)Enums.ControlSource.Coil;
            }
            else if (Rad2.IsChecked == true)
            {
                CtrlVal = 2;
                right = (int)Enums.ControlSource.DriverMotorControl;
            }
            else if (Rad3.IsChecked == true)
            {
                CtrlVal = 3;
                right = (int)Enums.ControlSource.MotorControl;
            }
            else if (_Profinet.IsChecked == true)
            {
                // Profinet and CANopen send the same device value as Rad2; they differ only in the
                // ControlRight recorded in the main window.
                CtrlVal = 2;
                right = (int)Enums.ControlSource.ProfinetControl;
            }
            else if (_CANopen.IsChecked == true)
            {
                CtrlVal = 2;
                right = (int)Enums.ControlSource.CANopenControl;
            }

            // Only _cdx is read here; in all-axes mode the other axes use whatever Svr[103] they
            // already hold.
            await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, new ushort[] { 103 });

            if (m_isAll == true)
            {
                foreach (var item1 in mw.dic_CDX)
                {
                    if (item1.Key == _cdx.PortNumber)
                    {
                        foreach (var item2 in item1.Value)
                        {
                            // Axes already reporting the requested controller get no write and no
                            // reset.
                            if (CtrlVal != (uint)item2.Value.Data.MonSta.SysInter.Controler)
                            {
                                uint tempVal = (uint)item2.Value.Data.Svr[103].Value;
                                tempVal = DorveDor.SetBits(tempVal, CtrlVal, 0, 8);

                                ret = await item2.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 103, tempVal);
                                if (ret)
                                {
                                    mw.ControlRight = right;
                                    // These flags are set on the device object before the reset
                                    // command is sent.
                                    item2.Value.CmdFlag = CMD_FLAG.SOFT_RESET;
                                    item2.Value.IsSoftReset = true;
                                    item2.Value.IsSoftResetFinish = false;
                                    ret = await item2.Value.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2);
                                    if (ret)
                                    {
                                        // The dialog hides after the first successful reset, and
                                        // each axis's reset (1-based axis number) is awaited
                                        // before the next axis is handled.
                                        Hide();
                                        ret = await mw.WaitSoftwareReset((item2.Value.Axis + 1));
                                    }
                                    else
                                    {
                                        MessageBox.Show(Res.Helper.轴 + (item2.Value.Axis + 1) + Properties.Resources.软复位失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Res.Helper.轴 + (item2.Value.Axis + 1) + Properties.Resources.控制权已切换失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                                }
                            }
                        }
                    }
                }
                // The dialog is closed only if some reset succeeded and hid it; otherwise it stays
                // open.
                if (!IsVisible)
                {
                    Close();
                }
            }
            else
            {
                // Returns false here without writing; every other path returns true even if the
                // write or reset failed.
                if (CtrlVal == (uint)_cdx.Data.MonSta.SysInter.Controler) return false;

                uint tempVal = (uint)_cdx.Data.Svr[103].Value;
                tempVal = DorveDor.SetBits(tempVal, CtrlVal, 0, 8);

                ret = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 103, tempVal);
                if (ret)
                {
                    mw.ControlRight = right;
                    // The new value is already written; choosing No leaves the dialog open with
                    // ControlRight changed and no reset.
                    MessageBoxResult messageBoxResult = MessageBox.Show(Properties.Resources.控制权已切换_需要重新上电才有效 + Properties.Resources.需要软复位请按_Y, Properties.Resources.操作提示, MessageBoxButton.YesNo);
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        ret = await _cdx.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2);
                        if (ret)
                        {
                            // Waits one second after the reset command before hiding and waiting
                            // for the axis.
                            await Task.Delay(1000);
                            Hide();
                            ret = await mw.WaitSoftwareReset((_cdx.Axis + 1));
                            Close();
                        }
                        else
                        {
                            MessageBox.Show(Res.Helper.轴 + (_cdx.Axis + 1) + Properties.Resources.软复位失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.控制权已切换失败, Properties.Resources.操作提示, MessageBoxButton.OK);
                }
            }
            return true;
        }

        /// <summary>
        /// The returned flag is ignored, and exceptions from this async void handler are not caught
        /// here.
        /// </summary>
        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            await ConfirmSelected();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs on every close path, including Cancel and the closes inside ConfirmSelected.
            mw.Activate();
        }
    }
}
