/*
 * Restores servo parameters to factory defaults, either for one axis or, when built with the
 * all-axes flag, for every axis in the main window's list. After the user confirms, the dialog
 * hides, a loading overlay opens, and ServoParameterInit is sent with a code chosen by the radAll
 * radio button. The code then polls one monitor entry until its low byte reads 0x02 or 20 seconds
 * pass, and offers or performs a software reset. Monitor entry 208 is added to each affected
 * axis's lstMonRefreshNeedTempUpdate list for the full-init code and removed afterwards.
 * Global.Main.isSetAll and the CmdFlag of other axes on the same port decide whether a reset
 * covers one axis or the whole port.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static DorveDor.Enums;
using DriveProUserAuthority;

namespace DriveMaster
{
    /// <summary>
    /// WinServoInit.xaml 的交互逻辑
    /// </summary>
    public partial class WinServoInit : Window
    {
        #region 字段集

        /// <summary>
        /// Axis this dialog acts on in single-axis mode; fixed by the constructor and also used by
        /// HasElseFlag to find sibling axes on its port.
        /// </summary>
        private DorveDor _cdx;
        /// <summary>
        /// Supplies the default axis, the logged-in user's rank and the axis list that AlltoDefault
        /// walks.
        /// </summary>
        private MainWindow mainWin;

        #endregion {字段集}

        /// <summary>
        /// 是否全部设置为默认值
        /// </summary>
        private bool isAllSet = false;

        /// <summary>
        /// Copied once at construction from _cdx and never refreshed, so they keep the values the
        /// axis had when the dialog opened.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;

        /// <param name="m_cdx">要恢复的轴；为null时取主窗口当前轴</param>
        public WinServoInit(MainWindow m_main, bool m_isAllSet, DorveDor m_cdx = null)
        {
            // Must run first, because radAll and Title are touched further down in the
            // constructor.
            InitializeComponent();

            mainWin = m_main;
            // A null m_cdx falls back to the main window's current axis; this must happen before
            // the Axis and PortNumber reads below.
            _cdx = m_cdx ?? m_main.CDX;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            isAllSet = m_isAllSet;

            if (_cdx.isDriveProOnLine)
            {
                // The axis is shown 1-based, so Axis 0 appears as 1, and the ID remark is included
                // only when the drive is online.
                Title = Properties.Resources.伺服参数初始化 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            }
            else
            {
                Title = Properties.Resources.伺服参数初始化 + " [" + Properties.Res.Helper.轴号 + "???]";

            }

            // The radio button is visible only when the user type is at or above 高级工程师 in the
            // enum's order; otherwise the user cannot toggle it, and both handlers read whatever
            // state it already has.
            radAll.Visibility = m_main.gLogin.User.UserType >= DriveProUserAuthority.Authority.UserTypes.高级工程师 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 是否有其他Cmdflag状态的
        /// </summary>
        /// <returns></returns>
        private bool HasElseFlag()
        {
            bool res = false;

            // Scans every axis in the global list, with no early exit, and keeps only those on the
            // same port as _cdx.
            for (int i = 0; i < Global.Main.lsCDX.Count; i++)
            {
                if (_cdx.PortNumber == Global.Main.lsCDX[i].PortNumber)
                {
                    // The reference comparison skips this dialog's own axis, so the result is true
                    // only when another axis on the port has a nonzero CmdFlag.
                    if (_cdx != Global.Main.lsCDX[i] && Global.Main.lsCDX[i].CmdFlag != 0)
                    {
                        res = true;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Runs the whole restore on the UI thread through awaits: confirm, hide, send the command,
        /// poll for completion, then offer a reset.
        /// </summary>
        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null) return;

            MessageBoxResult nRes = MessageBox.Show(Properties.Resources.确定要恢复参数出厂值吗,
                                                    Properties.Resources.伺服参数,
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Asterisk);

            // A No answer leaves the dialog open and unchanged; nothing has been sent to the drive
            // yet.
            if (nRes == MessageBoxResult.No)
            {
                return;
            }

            try
            {
                // The window is hidden before the long operation so it cannot be clicked while the
                // loading overlay is up. Close at the end runs only if no exception escapes.
                Hide();
                Global.Main.IsOpenLoading();

                if (isAllSet)
                {
                    // After the all-axes run, entry 208 is removed from every axis whatever
                    // AlltoDefault returned, undoing the additions it made for the full-init code.
                    await AlltoDefault();
                    mainWin.lsCDX.ForEach(c => c.Data.lstMonRefreshNeedTempUpdate.Remove(208));
                }
                else
                {
                    CTRL_CODE code = radAll.IsChecked == true ? CTRL_CODE.伺服参数所有信息初始化 : CTRL_CODE.伺服参数当前值恢复默认值;

                    if (radAll.IsChecked == true)
                    {
                        // Entry 208 is added before the command is sent, so the list already
                        // contains it while the full-init polling below runs.
                        _cdx.Data.lstMonRefreshNeedTempUpdate.Add(208);
                    }

                    // When this returns false, a failure message is shown but the status bar still
                    // updates and both polling blocks are skipped.
                    bool ret = await _cdx.ServoParameterInit(code);

                    if (!ret)
                    {
                        MessageBox.Show(Properties.Resources.恢复参数出厂值失败, Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    // Writes the last receive status and response time of this exchange to the
                    // servo window's status bar, for success and failure alike.
                    Global.Main.win.wServo.sbiStatus.Content = string.Format(Properties.Resources.恢复参数出厂值_0_响应时间_1_ms, _cdx.LastRxStatus, _cdx.LogCOM.ResponseTime);

                    if (ret && code == CTRL_CODE.伺服参数当前值恢复默认值)
                    {
                        // This initial value is overwritten on each pass; the timeout is measured
                        // from startdate.
                        TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
                        DateTime startdate = DateTime.Now;
                        Byte byteHi = 0, byteLo = 0;
                        string sPromDesc = "";
                        // Lookup tables for the status bytes: StrPro[2] is used once the low byte
                        // reports completion, and strResult is indexed by the high byte, where 1
                        // maps to the success text and 2 to the failure text.
                        string[] StrPro = new string[] { Properties.Resources.未开始, Properties.Resources.进行中, Properties.Resources.完成 };
                        string[] strResult = new string[] { Properties.Resources.未开始, Properties.Resources.成功0, Properties.Resources.失败0 };

                        Global.Main.UpdateLoadingMessage(Properties.Resources.伺服参数恢复出厂值中_请稍后);

                        do
                        {
                            ushort[] Nums = new ushort[] { 2 };

                            // Requests only monitor entry 2. The result is read back from
                            // Data.Mon[2] and not from cmdCmp.
                            var cmdCmp = await _cdx.Monitor(MON_CODE.NONE, 1, Nums, false);

                            // Splits the 16-bit value; for example, 0x0102 gives byteHi 1 and
                            // byteLo 2, which means finished with success.
                            byteHi = (Byte)((_cdx.Data.Mon[2].OriginalValue >> 8) & 0xFF);
                            byteLo = (Byte)(_cdx.Data.Mon[2].OriginalValue & 0xFF);

                            // A low byte of 1 means running, 2 means finished, and any other value
                            // counts as not started, so polling goes on.
                            if (byteLo == 0x01)
                            {
                                sPromDesc = Properties.Resources.伺服参数恢复出厂值中_请稍后;
                            }
                            else if (byteLo == 0x02)
                            {
                                sPromDesc = string.Format(Properties.Resources.伺服参数恢复出厂值_0_执行_1, StrPro[2], strResult[byteHi]);

                                // Success is detected by comparing resource strings, which for
                                // distinct texts amounts to byteHi equal to 1.
                                if (strResult[byteHi] == Properties.Resources.成功0)
                                {
                                    //操作一次成功 直接退出
                                    if (Global.Main.isSetAll)
                                    {
                                        // In set-all mode, the reset prompt appears only when no
                                        // other axis on this port still has a CmdFlag set.
                                        // Otherwise isSetAll stays true and this axis exits the
                                        // loop without a reset.
                                        if (!HasElseFlag())
                                        {
                                            if (MessageBox.Show(Properties.Resources.恢复参数出厂值成功_需要软复位按_Yes, Properties.Resources.伺服参数, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                            {
                                                // Resets every axis that shares this port one after
                                                // another, each followed by a wait that takes its
                                                // 1-based axis number.
                                                for (int i = 0; i < Global.Main.lsCDX.Count; i++)
                                                {
                                                    if (Global.Main.lsCDX[i].PortNumber == _cdx.PortNumber)
                                                    {
                                                        bool sta = await Global.Main.lsCDX[i].SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);

                                                        if (sta)
                                                        {
                                                            sta = await Global.Main.WaitSoftwareReset(Global.Main.lsCDX[i].Axis + 1);
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleared whether the user chose Yes or No, so later
                                            // restores go back to the single-axis reset prompt.
                                            Global.Main.isSetAll = false;

                                        }

                                    }
                                    else
                                    {
                                        if (MessageBox.Show(Properties.Resources.恢复参数出厂值成功_需要软复位按_Yes, Properties.Resources.伺服参数, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                        {
                                            // Only this axis is reset; the wait starts only if the
                                            // reset command itself succeeded.
                                            bool sta = await _cdx.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);

                                            if (sta)
                                            {
                                                sta = await Global.Main.WaitSoftwareReset(_cdx.Axis + 1);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                sPromDesc = Properties.Resources.伺服参数恢复出厂值未开始_请稍后;
                            }

                            // The loop stops on completion or after 20 seconds. There is no delay
                            // between polls, so the polling rate depends on how long each Monitor
                            // round trip takes.
                            ts = DateTime.Now - startdate;
                        } while ((byteLo != 0x02 && ts.TotalSeconds < 20));

                        // Covers both a timeout and a completed-but-failed result; the success
                        // case was already handled inside the loop.
                        if (byteLo != 0x02 || strResult[byteHi] != Properties.Resources.成功0)
                        {
                            MessageBox.Show(Properties.Resources.恢复参数出厂值失败, Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }

                    // Same flow as above, but for the full-init code it polls monitor entry 208
                    // instead of entry 2.
                    if (ret && code == CTRL_CODE.伺服参数所有信息初始化)
                    {
                        TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
                        DateTime startdate = DateTime.Now;
                        Byte byteHi = 0, byteLo = 0;
                        string sPromDesc = "";
                        string[] StrPro = new string[] { Properties.Resources.未开始, Properties.Resources.进行中, Properties.Resources.完成 };
                        string[] strResult = new string[] { Properties.Resources.未开始, Properties.Resources.成功0, Properties.Resources.失败0 };

                        Global.Main.UpdateLoadingMessage(Properties.Resources.伺服参数恢复出厂值中_请稍后);

                        do
                        {
                            ushort[] Nums = new ushort[] { 208 };

                            var cmdCmp = await _cdx.Monitor(MON_CODE.NONE, 1, Nums, false);

                            byteHi = (Byte)((_cdx.Data.Mon[208].OriginalValue >> 8) & 0xFF);
                            byteLo = (Byte)(_cdx.Data.Mon[208].OriginalValue & 0xFF);

                            if (byteLo == 0x01)
                            {
                                sPromDesc = Properties.Resources.伺服参数初始化中_请稍后;
                            }
                            else if (byteLo == 0x02)
                            {
                                sPromDesc = string.Format(Properties.Resources.伺服参数初始化_0_执行_1, StrPro[2], strResult[byteHi]);

                                // Entry 208 is dropped as soon as completion is seen, whether the
                                // result was success or failure.
                                if (_cdx.Data.lstMonRefreshNeedTempUpdate.Contains(208))
                                {
                                    _cdx.Data.lstMonRefreshNeedTempUpdate.Remove(208);
                                }

                                if (strResult[byteHi] == Properties.Resources.成功0)
                                {
                                    //操作一次成功 直接退出
                                    if (Global.Main.isSetAll)
                                    {
                                        if (!HasElseFlag())
                                        {
                                            if (MessageBox.Show(Properties.Resources.恢复参数出厂值成功_需要软复位按_Yes, Properties.Resources.伺服参数, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                            {
                                                for (int i = 0; i < Global.Main.lsCDX.Count; i++)
                                                {
                                                    if (Global.Main.lsCDX[i].PortNumber == _cdx.PortNumber)
                                                    {
                                                        bool sta = await Global.Main.lsCDX[i].SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);

                                                        if (sta)
                                                        {
                                                            sta = await Global.Main.WaitSoftwareReset(Global.Main.lsCDX[i].Axis + 1);
                                                        }
                                                    }
                                                }
                                            }
                                            Global.Main.isSetAll = false;

                                        }

                                    }
                                    else
                                    {
                                        if (MessageBox.Show(Properties.Resources.恢复参数出厂值成功_需要软复位按_Yes, Properties.Resources.伺服参数, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                        {
                                            bool sta = await _cdx.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);

                                            if (sta)
                                            {
                                                sta = await Global.Main.WaitSoftwareReset(_cdx.Axis + 1);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                sPromDesc = Properties.Resources.伺服参数初始化未开始_请稍后;
                            }

                            ts = DateTime.Now - startdate;
                        } while ((byteLo != 0x02 && ts.TotalSeconds < 20));

                        if (byteLo != 0x02 || strResult[byteHi] != Properties.Resources.成功0)
                        {
                            MessageBox.Show(Properties.Resources.恢复参数出厂值失败, Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }

                    // Removes 208 again, so the entry is cleared even when the command failed or
                    // polling timed out before completion.
                    if (code == CTRL_CODE.伺服参数所有信息初始化)
                    {
                        _cdx.Data.lstMonRefreshNeedTempUpdate.Remove(208);
                    }
                }
            }
            finally
            {
                // Closes the overlay even if a drive call throws.
                Global.Main.IsCloseLoading();
            }

            Close();
        }

        /// <summary>
        /// Restores all axes in list order and stops at the first failure, returning false. Axes
        /// already handled stay restored, and none are reset. For example, if the third axis (i =
        /// 2) fails, axes 1 and 2 have been initialized and the reset loop never runs.
        /// </summary>
        private async Task<bool> AlltoDefault()
        {
            // Same radio-button choice as the single-axis path, applied to every axis.
            CTRL_CODE code = radAll.IsChecked == true ? CTRL_CODE.伺服参数所有信息初始化 : CTRL_CODE.伺服参数当前值恢复默认值;

            if (radAll.IsChecked == true)
            {
                // Entry 208 is added to every axis before any command is sent, so axes not yet
                // reached already carry it; the caller removes it from all of them afterwards.
                for (int i = 0; i < mainWin.lsCDX.Count; i++)
                {
                    mainWin.lsCDX[i].Data.lstMonRefreshNeedTempUpdate.Add(208);
                }
            }

            for (int i = 0; i < mainWin.lsCDX.Count; i++)
            {
                bool ret = await mainWin.lsCDX[i].ServoParameterInit(code);

                if (!ret)
                {
                    // Axis labels are 1-based, so i = 0 is shown as axis 1.
                    MessageBox.Show("[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.恢复参数出厂值失败, Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // Polling matches the single-axis path, but no reset prompt is shown here;
                // resetting is left to the final loop.
                if (code == CTRL_CODE.伺服参数当前值恢复默认值)
                {
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
                    DateTime startdate = DateTime.Now;
                    Byte byteHi = 0, byteLo = 0;
                    string sPromDesc = "";
                    string[] StrPro = new string[] { Properties.Resources.未开始, Properties.Resources.进行中, Properties.Resources.完成 };
                    string[] strResult = new string[] { Properties.Resources.未开始, Properties.Resources.成功0, Properties.Resources.失败0 };

                    Global.Main.UpdateLoadingMessage("[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数恢复出厂值中_请稍后);

                    do
                    {
                        ushort[] Nums = new ushort[] { 2 };

                        var cmdCmp = await mainWin.lsCDX[i].Monitor(MON_CODE.NONE, 1, Nums, false);

                        // The same high-byte/low-byte split as the single-axis path, read from
                        // axis i's own copy of monitor entry 2.
                        byteHi = (Byte)((mainWin.lsCDX[i].Data.Mon[2].OriginalValue >> 8) & 0xFF);
                        byteLo = (Byte)(mainWin.lsCDX[i].Data.Mon[2].OriginalValue & 0xFF);

                        if (byteLo == 0x01)
                        {
                            sPromDesc = "[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数恢复出厂值中_请稍后;
                        }
                        else if (byteLo == 0x02)
                        {
                            sPromDesc = "[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数恢复出厂值_0_执行_1;
                            sPromDesc = string.Format(sPromDesc, StrPro[2], strResult[byteHi]);
                        }
                        else
                        {
                            sPromDesc = "[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数恢复出厂值未开始_请稍后;
                        }

                        ts = DateTime.Now - startdate;
                    } while ((byteLo != 0x02 && ts.TotalSeconds < 20));

                    // A timeout or a failed result on any axis ends the whole run before later
                    // axes are started.
                    if (byteLo != 0x02 || strResult[byteHi] != Properties.Resources.成功0)
                    {
                        MessageBox.Show("[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.恢复参数出厂值失败, Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }

                if (code == CTRL_CODE.伺服参数所有信息初始化)
                {
                    TimeSpan ts = new TimeSpan(DateTime.Now.Ticks);
                    DateTime startdate = DateTime.Now;
                    Byte byteHi = 0, byteLo = 0;
                    string sPromDesc = "";
                    string[] StrPro = new string[] { Properties.Resources.未开始, Properties.Resources.进行中, Properties.Resources.完成 };
                    string[] strResult = new string[] { Properties.Resources.未开始, Properties.Resources.成功0, Properties.Resources.失败0 };

                    Global.Main.UpdateLoadingMessage("[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数恢复出厂值中_请稍后);

                    do
                    {
                        ushort[] Nums = new ushort[] { 208 };

                        var cmdCmp = await mainWin.lsCDX[i].Monitor(MON_CODE.NONE, 1, Nums, false);

                        // Reads axis i's own copy of entry 208 after the one-item Monitor request.
                        byteHi = (Byte)((mainWin.lsCDX[i].Data.Mon[208].OriginalValue >> 8) & 0xFF);
                        byteLo = (Byte)(mainWin.lsCDX[i].Data.Mon[208].OriginalValue & 0xFF);

                        if (byteLo == 0x01)
                        {
                            sPromDesc = "[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数初始化中_请稍后;
                        }
                        else if (byteLo == 0x02)
                        {
                            sPromDesc = "[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.伺服参数初始化_0_执行_1;
                            sPromDesc = string.Format(sPromDesc, StrPro[2], strResult[byteHi]);

                            // Clears 208 for this axis once it reports completion; the caller's
                            // later removal across all axes covers any that never got this far.
                            if (mainWin.lsCDX[i].Data.lstMonRefreshNeedTempUpdate.Contains(208))
                            {
                                mainWin.lsCDX[i].Data.lstMonRefreshNeedTempUpdate.Remove(208);
                            }
                        }
                        else
                        {
                            sPromDesc = Properties.Resources.伺服参数初始化未开始_请稍后;
                        }

                        ts = DateTime.Now - startdate;
                    } while ((byteLo != 0x02 && ts.TotalSeconds < 20));

                    // Same stop rule for the full-init code: the first axis that does not report
                    // success ends the run.
                    if (byteLo != 0x02 || strResult[byteHi] != Properties.Resources.成功0)
                    {
                        MessageBox.Show("[" + Properties.Resources.轴 + (i + 1) + "]" + Properties.Resources.恢复参数出厂值失败, Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
            }


            // Reached only after every axis succeeded, and resets each axis without asking the
            // user.
            for (int i = 0; i < mainWin.lsCDX.Count; i++)
            {
                bool sta = await Global.Main.lsCDX[i].SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);

                if (sta)
                {
                    // The current axis is switched to each reset axis before waiting, so
                    // afterwards it points at the last axis whose reset command succeeded.
                    Global.Main.CDX = Global.Main.lsCDX[i];
                    Global.Main.UpdateLoadingMessage("[" + Properties.Resources.轴 + (i + 1) + "]软复位中，请稍后...");
                    // Uses NewWaitSoftwareReset, unlike the single-axis path, and passes the
                    // 1-based axis number.
                    sta = await Global.Main.NewWaitSoftwareReset(Global.Main.lsCDX[i].Axis + 1);
                }
            }

            // Returns true once every axis initialized, even if some software reset commands
            // returned false.
            return true;
        }
    }
}
