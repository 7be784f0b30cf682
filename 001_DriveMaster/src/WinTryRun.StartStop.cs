/*
 * Switches the drive's trial-run mode to match the selected tab, using a read–write–read handshake
 * over _cdx.TrialRun. First, a nonzero direction (entry 1) and then a started control (entry 31)
 * are stopped after the user confirms; each stop counts only when a read-back returns 0. Next, the
 * mode value is written to entry 0: 5 or 7 for the two special groups, otherwise Group minus one.
 * After a verified read-back, the tab's buttons are set by SelectedIndex. The field ranges are
 * then re-evaluated to enable or disable "write", and point-to-point mode gets extra handling. The
 * method returns false on a failed stop or a failed mode switch, and true when the user declines
 * or the sequence finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;

using Microsoft.Win32;

using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// 试运行界面
    /// </summary>
    public partial class WinTryRun : Window
    {
        private async Task<bool> TryRunStartStop(int iStartDir)
        {
            if (SelectedTabItem == null) return false;
            CommandSerialPort cr;
            bool isSuccess = false;
            //1、先读出来方向值，如果不是0，就就要发送0方向
            //读方向
            int iDir = 0;
            // After each READ, the code takes the drive's answer from
            // _cdx.Data.TryRun.ElementAt(index).Value, here entry 1.
            cr = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 1, 1);
            if (_cdx.Data.TryRun.ElementAt(1).Value != 0)
            {
                // Choosing No leaves the drive untouched and reports true, so the caller treats it
                // as handled.
                if (System.Windows.MessageBox.Show(Properties.Resources.当前试运行方向不为零_是否要停止, Properties.Resources.操作提示, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return true;
                //写方向
                cr = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 1, 1);
                Logger.Info($@"TrialRunWrite: {1}. {_cdx.Data.TryRun.ElementAt(1).Name[0]}, Value:{iDir}, Sta:{cr?.bResult}");
                // The stop succeeds only if both the write and a follow-up read report success and
                // the read-back value is 0. Otherwise the user sees the failure and false is
                // returned.
                if (cr?.bResult ?? false )
                {
                    cr = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 1, 1);
                    Logger.Info($@"TrialRunRead: {1}. {_cdx.Data.TryRun.ElementAt(1).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(1).Value}, Sta:{cr?.bResult}");
                    if ((cr?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(1).Value == 0)
                    {
                        isSuccess = true;
                    }
                }
                if (!isSuccess)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.试运行方向停止失败, Properties.Resources.操作提示, System.Windows.MessageBoxButton.OKCancel);
                    return false;
                }
                cr = null;
            }

            //2、读控制值，如果为启动状态，就列设置为停止
            cr = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 31, 1);
            // A control value of 1 means the run is started. It must be brought back to 0 before
            // the mode can change.
            if (_cdx.Data.TryRun.ElementAt(31).Value == 1)
            {
                if (System.Windows.MessageBox.Show(Properties.Resources.当前试运行控制为启动状态_是否要停止, Properties.Resources.操作提示, System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return true;

                //写控制
                cr = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 31, 1);
                Logger.Info($@"TrialRunRead: {31}. {_cdx.Data.TryRun.ElementAt(31).Name[0]}, Value:{0}, Sta:{cr?.bResult}");
                if (cr?.bResult ?? false)
                {
                    cr = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 31, 1);
                    Logger.Info($@"TrialRunRead: {31}. {_cdx.Data.TryRun.ElementAt(31).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(31).Value}, Sta:{cr?.bResult}");
                    if ((cr?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(31).Value == 0)
                    {
                        isSuccess = true;
                    }
                }
                if (!isSuccess)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.试运行控制停止失败, Properties.Resources.操作提示, System.Windows.MessageBoxButton.OKCancel);
                    return false;
                }

                // Once the run is stopped, every field of the tab becomes editable again.
                if (SelectedTabItem != null)
                {
                    foreach (var item in SelectedTabItem?.LsTRD)
                    {
                        item.IsEnabled = true;
                    }
                }

                cr = null;
            }
            //3、发送试运行模式
            //找原点
            if ((SelectedTabItem?.Group == TRIAL_RUN_GROUP.误差补偿测量模式) ||
                (SelectedTabItem?.Group == TRIAL_RUN_GROUP.寻原点模式))
            {
                //找原点或补偿测量模式直接切换到这个模式
                if (SelectedTabItem.Group == TRIAL_RUN_GROUP.误差补偿测量模式)
                {
                    // The third compensation field is cleared and given a white background before
                    // the mode is entered, so no stale result stays shown.
                    SelectedTabItem.DeviationCompensateParamCollection[2].Text = "";
                    SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    cr = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0, 1, (ushort)5);
                }
                else
                {
                    cr = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0, 1, (ushort)7);
                }
                // Only this branch clears _mainWin.PauseAutoReadSingleSwitchModule on failure. The
                // mode read-back below is not compared against the written value.
                if (cr?.bResult != true)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.切换模式失败, Properties.Resources.操作提示, System.Windows.MessageBoxButton.OKCancel);
                    _mainWin.PauseAutoReadSingleSwitchModule = false;
                    return false;
                }
                cr = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, 1);
            }
            else
            {
                // The mode value is derived from the group enum. For example, a group whose
                // underlying value is 3 writes 2 to entry 0, and the button setup runs only if
                // entry 0 reads back 2.
                iDir = (int)SelectedTabItem.Group - 1;
                cr = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0, 1, (ushort)iDir);
                if (cr?.bResult ?? false)
                {
                    cr = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, 1);
                    if ((cr?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0).Value == iDir)
                    {
                        if (SelectedTabItem == null) return false;
                        #region MyRegion
                        // The layout is chosen by SelectedIndex, the tab position, and not by
                        // Group. Cases 0–4 arm _isFirstModeFive so that the point-to-point notice
                        // below can show again; case 5 leaves it unchanged.
                        switch (SelectedIndex)
                        {
                            case 0:
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Visibility = Visibility.Visible;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Visibility = Visibility.Visible;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().Visibility = Visibility.Collapsed;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().Content = Res.Helper.伺服使能;
                                _isFirstModeFive = true;
                                break;
                            case 1:
                            case 3:
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Visibility = Visibility.Visible;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Visibility = Visibility.Visible;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().Content = Res.Helper.伺服使能;
                                _isFirstModeFive = true;
                                break;
                            case 2:
                            case 4://来回运行模式
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Visibility = Visibility.Collapsed;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Visibility = Visibility.Collapsed;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().Content = Res.Helper.启动;
                                _isFirstModeFive = true;
                                break;
                            case 5:
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Visibility = Visibility.Collapsed;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Visibility = Visibility.Collapsed;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().Content = Res.Helper.启动;
                                break;
                            default: break;
                        }
                        #endregion
                    }
                    //禁用写入按钮，范围限制如果不合法
                    bool isRangOut= false;

                    // This runs whenever the mode write succeeded, even if the read-back did not
                    // match. It checks the stored Value, not sValueSet, and skips the same indices
                    // as the mouse-enter handler.
                    SelectedTabItem?.LsTRD?.
                        Where(t => t.Index != 9 &&
                        t.Index != 21 &&
                        t.Index != 37 &&
                        t.Index != 39 &&
                        t.Index != 1)
                        .ToList<TrialRunData>()
                        .ForEach(t =>
                        {
                            //增加范围限制
                            if (SelectedTabItem.LsTRD[0].Index < 12 || SelectedTabItem.LsTRD[0].Index > 15)
                            {
                                if (t.Value < t.Vmin || t.Value > t.Vmax)
                                {
                                    isRangOut = true;
                                }
                            }
                        });

                    if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.编程转矩模式 ||
                        SelectedTabItem?.Group == TRIAL_RUN_GROUP.正弦波转矩模式)
                    {
                        var item = SelectedTabItem?.ServoParamCollection[0];
                        // The torque groups additionally require ServoParamCollection[0] to lie
                        // within its limits, matching the mouse-enter handler.
                        isRangOut = (item.Value < item.MinimumValue || item.Value > item.MaximumValue) ? true : isRangOut;
                    }
                    if (SelectedTabItem != null)
                    {
                        SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = isRangOut ? false : true;
                    }

                    //检索模式，如果为0，则主动禁用
                    if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.点到点位置模式)
                    {
                        // When this Svr byte is 1, writing stays disabled and entry 43 is not
                        // written. The notice is shown once, until a later switch re-arms
                        // _isFirstModeFive.
                        if (_cdx.Data.Svr[0].ByteSet[1] == 1)
                        {
                            if (_isFirstModeFive)
                            {
                                _isFirstModeFive = false;
                                System.Windows.MessageBox.Show(Res.Helper.UnlimitedEnableMode, Properties.Resources.操作提示, System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                            SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                            return true;
                        }
                        else
                        {
                            // Entry 39's selected text decides which field pair is editable. Text
                            // containing "0:" enables 25/26, and text containing "1:" enables
                            // 37/38. Any other text leaves all four fields as they were.
                            if (_cdx.Data.TryRun.ElementAt(39).sValueSet.Contains("0:"))
                            {
                                _cdx.Data.TryRun.ElementAt(25).IsEnabled = true;
                                _cdx.Data.TryRun.ElementAt(26).IsEnabled = true;
                                _cdx.Data.TryRun.ElementAt(37).IsEnabled = false;
                                _cdx.Data.TryRun.ElementAt(38).IsEnabled = false;
                            }
                            else if (_cdx.Data.TryRun.ElementAt(39).sValueSet.Contains("1:"))
                            {
                                _cdx.Data.TryRun.ElementAt(25).IsEnabled = false;
                                _cdx.Data.TryRun.ElementAt(26).IsEnabled = false;
                                _cdx.Data.TryRun.ElementAt(37).IsEnabled = true;
                                _cdx.Data.TryRun.ElementAt(38).IsEnabled = true;
                            }
                        }
                        // Entry 43 is written only in point-to-point mode, and only when the Svr
                        // byte check above did not return.
                        cr = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 43, 1);
                    }
                }
            }

            // True is also returned when the mode write itself reported failure in this branch,
            // since that case skips all the steps above.
            return true;

        }
    }
}
