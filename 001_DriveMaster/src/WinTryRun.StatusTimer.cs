/*
 * Refreshes the selected trial-run tab from the drive's cached state on each status timer tick.
 * Tabs in the 误差补偿测量模式 and 寻原点模式 groups are left alone, apart from showing their fault-clear
 * button on a fault. For other tabs, the tick locks or unlocks the tab's TrialRunData entries when
 * the motor's output state changes, using _sevoEnableSta so each change is applied only once. On a
 * CiA402 fault it writes and reads back trial-run items 1 and 31, and resets button captions only
 * when the read-back value is 0. It finishes by updating two monitor values and disabling the
 * action buttons while the drive is offline.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using DorveDor;

namespace DriveMaster
{
    /// <summary>
    /// WinTryRun.xaml 的交互逻辑
    /// </summary>
    public partial class WinTryRun
    {
        /// <summary>
        /// 加载TryRun内容
        /// </summary>
        public async void StatusTimer_Tick(object sender, EventArgs e)
        {
            // Starts false on every tick and is set only after a write whose read-back succeeded
            // with value 0; it is shared by both fault steps below.
            bool isCmdOk = false;
            // For these two groups nothing after this block runs, including the monitor update and
            // the offline lockout at the end.
            if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.误差补偿测量模式 || 
                SelectedTabItem?.Group == TRIAL_RUN_GROUP.寻原点模式 )
            {
                // This button is found by its caption Properties.Resources.故障清除, not by Tag, and
                // the tab must contain it because FirstOrDefault's result is dereferenced.
                if (_cdx.Data.MonSta.CIA402.Sta == Monitor_CiA402Sta.STA.故障 && SelectedTabItem != null)
                {
                    SelectedTabItem.ButtonCollection.Where((b) => b.Content == Properties.Resources.故障清除).FirstOrDefault().Visibility = System.Windows.Visibility.Visible;
                }
                //切换页面时不要改变按钮状态
                return;
            }
            // Runs on the first tick that sees 出力中; _sevoEnableSta stops the loop from repeating
            // on later ticks while the motor stays in that state.
            if(_cdx.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
            {
                if(!_sevoEnableSta)
                {
                    _sevoEnableSta = true;
                    //SevoEnableSta运行模式下tabitem
                    foreach (var trd in SelectedTabItem?.LsTRD ?? Enumerable.Empty<TrialRunData>())
                    {
                        // Index 27 keeps its enabled state while the motor is outputting.
                        if (trd.Index == 27)
                            continue;
                        trd.IsEnabled = false;
                    }
                }

            }
            else
            {//未运行可改变
                // On the first tick after output stops, the entries are re-enabled once; indexes
                // 25, 26, 37 and 38 keep whatever state they had.
                if (_sevoEnableSta)
                {
                    _sevoEnableSta = false;
                    // The flag is cleared before this check, so if no tab is selected the
                    // re-enable is not retried on later ticks and the rest of this tick is
                    // skipped.
                    if (SelectedTabItem == null)
                        return;
                    foreach (var trd in SelectedTabItem.LsTRD)
                    {
                        if (trd.Index == 25)
                            continue;
                        else if (trd.Index == 26)
                            continue;
                        else if (trd.Index == 37)
                            continue;
                        else if (trd.Index == 38)
                            continue;
                        trd.IsEnabled = true;
                    }
                }
            }
            if(_cdx.Data.MonSta.CIA402.Sta == Monitor_CiA402Sta.STA.故障)
            {
                if (SelectedTabItem == null)
                    return;
                // From here on, buttons are looked up by Tag, and each lookup requires the tab to
                // hold a button with that Tag.
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("faltreset")).FirstOrDefault().Visibility = System.Windows.Visibility.Visible;
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = false; 
                // When either direction button shows something other than its idle caption
                // (Res.Helper.正转 / 反转), item 1 is written and read back; only a read-back value of
                // 0 restores both captions.
                if (SelectedTabItem?.ButtonCollection.Where((b) => b.Tag.Equals("forward")).FirstOrDefault().Content != Res.Helper.正转 ||
                SelectedTabItem?.ButtonCollection.Where((b) => b.Tag.Equals("reverse")).FirstOrDefault().Content != Res.Helper.反转)
                {
                    var rst_cmd = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 1, 1);
                    // The {1} and Value:0 parts of this log line are fixed text; only the item
                    // name and the write result vary.
                    Logger.Info($"TrialRunWrite: {1}. {_cdx.Data.TryRun.ElementAt(1).Name[0]}, Value:0, Sta:{rst_cmd?.bResult}");
                    if(rst_cmd?.bResult ?? false)
                    {
                        var cmd = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 1, 1);
                        Logger.Info($"TrialRunRead: {1}. {_cdx.Data.TryRun.ElementAt(1).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(1).Value}, Sta:{cmd?.bResult}");
                        // A null reply counts as failure through the ?? false.
                        if ((cmd?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(1).Value == 0)
                        {
                            isCmdOk = true;
                        }
                    }
                    if (isCmdOk)
                    {
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("forward")).FirstOrDefault().Content = Res.Helper.正转;
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("reverse")).FirstOrDefault().Content = Res.Helper.反转;
                    }
                }
                // While the servo button reads 伺服使能 or the start button reads 启动, the only change
                // is disabling the forward button, and only if it is still enabled.
                if (SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().Content.Equals(Res.Helper.伺服使能) ||
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("start")).FirstOrDefault().Content.Equals(Res.Helper.启动))
                {//伺服禁止or启动
                    if (SelectedTabItem?.ButtonCollection.Where((b) => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled ?? false)
                    {
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
                    }
                }
                else if(SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().Content.Equals(Res.Helper.伺服禁止) ||
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().Content.Equals(Res.Helper.停止))
                {
                    // When the servo caption is 伺服禁止 or 停止, item 31 is written and read back; a
                    // read-back value of 0 returns the tab to its idle layout.
                    var sevo_cmd = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 31, 1);
                    if (sevo_cmd?.bResult ?? false)
                    {
                        var sevo_read = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 31, 1);
                        if ((sevo_read?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(31).Value == 0)
                        {
                            isCmdOk = true;
                        }
                    }
                    if (isCmdOk)
                    {
                        // In the three speed and torque groups the servo caption goes back to
                        // 伺服使能; in every other group the start caption goes back to 启动.
                        if(SelectedTabItem.Group == TRIAL_RUN_GROUP.简易速度模式||
                        SelectedTabItem.Group == TRIAL_RUN_GROUP.编程速度模式||
                        SelectedTabItem.Group == TRIAL_RUN_GROUP.编程转矩模式)
                        {//伺服[禁止]
                            SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().Content = Res.Helper.伺服使能;
                        }
                        else
                        {//启动[停止]
                            SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("start")).FirstOrDefault().Content = Res.Helper.启动;
                        }
                        // After the reset, servo, forward and reverse are disabled and only
                        // continuerun is enabled.
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = false;
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
                        SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("continuerun")).FirstOrDefault().IsEnabled = true;
                        if (SelectedTabItem?.ButtonCollection.Where((b) => b.Tag.Equals("continuerun")).FirstOrDefault().IsChecked ?? false)
                        {
                            _isBtnSetValuable = false;
                        }                 
                    }
                }
            }
            else
            {
                if (SelectedTabItem == null)
                    return;
                // The reset button is visible only after a fault, so collapsing it and re-enabling
                // write happens once per cleared fault rather than on every tick.
                if (SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("faltreset")).FirstOrDefault().Visibility == System.Windows.Visibility.Visible)
                {
                    SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("faltreset")).FirstOrDefault().Visibility = System.Windows.Visibility.Collapsed;
                    SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
                }
            }
            //通过主画面界面或者主画下的伺服按键进入TryRun时原有的ServoEnable不会改变，需改变为禁止
            if (_mainWin.isTryRunNeedServoOff == true && isBtn_ServoEnableClick == false)
            {
                // SelectedTabItem is non-null at this point in the usual flow because both
                // branches above return when it is null.
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().Content = Res.Helper.伺服禁止;
                _mainWin.isTryRunNeedServoOff = false;
                isBtn_ServoEnableClick = false;                          
            }

            // Monitor 58 is shown as the product of Mon[58] and Mon[180] with two decimals; for
            // example, 1.5 × 2 gives "3.00".
            SelectedTabItem.MonitorDataCollection.Where(m => m.Number == 58).ToList().FirstOrDefault().ValueText = (_cdx.Data.Mon[58].ValueBase * _cdx.Data.Mon[180].ValueBase).ToString("0.00");
            // The "0" format rounds to a whole number, so 12.6 is shown as "13".
            SelectedTabItem.MonitorDataCollection.Where(m => m.Number == 71).ToList().FirstOrDefault().ValueText = _cdx.Data.Mon[71].ValueBase.ToString("0");
            // Offline, these six buttons are disabled on every tick, which overrides any enabling
            // done earlier in the same tick, such as write at the fault-clear step.
            if (!_cdx.isDriveProOnLine)
            {
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = false;
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("positionclear")).FirstOrDefault().IsEnabled = false;
                SelectedTabItem.ButtonCollection.Where((b) => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = false;
            }
        }
    }
}
