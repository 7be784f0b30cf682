/*
 * Event handlers for the trial-run window. On mouse-enter, a text box's bound TrialRunData is
 * validated, the entry is coloured red or black, and the tab's "write" button is enabled only when
 * every checked field of SelectedTabItem is in range and no Helper.停止 button is present. A loaded
 * combo box preselects the LsDesc entry that matches sValueSet. A tab change, when online, runs
 * TryRunStartStop(0) from the StartStop part of the class. Range state lives in _cdx.Data.TryRun,
 * indexed by the same Index that the text boxes, the combo boxes and LsTRD use.
 */
using static DorveDor.Database;
using static DorveDor.Enums;
using static DorveDor.Property;
using NLog;
using DriveMaster.Properties.Res;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using NLogLevel = NLog.LogLevel;
using Rectangle = System.Drawing.Rectangle;
using WindowsTextBox = System.Windows.Controls.TextBox;

namespace DriveMaster
{
    /// <summary>
    /// WinTryRun.xaml 的互動邏輯
    /// </summary>
    public partial class WinTryRun : Window, IDisposable
    {
        private async void TextBox_MouseEnterAsync(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var isRangOut = true;
            var textBox = (WindowsTextBox)sender;
            var t = textBox.DataContext as TrialRunData;
            if (t == null) return;

            // Fields with Index 1, 9, 21, 37, 39 and 44 are never range-checked here, and they are
            // also skipped in the loop below.
            if (t.Index == 9 || t.Index == 21 || t.Index == 37 || t.Index == 39 || t.Index == 1)
                return;
            if (t.Index == 44) return;

            // This only tests whether any button's content equals Helper.伺服禁止. It is used just for
            // the Index 27 early path.
            var btn = SelectedTabItem.ButtonCollection.Where(b => b.Content.Equals(Properties.Res.Helper.伺服禁止));
            // While such a button exists, Index 27 is only recoloured against its plain
            // Vmin..Vmax. Its sValueSet is not updated and the write button is left untouched.
            if (t.Index == 27 && btn.Any())
            {
                var limit = ExFunctions.GetStringValue(textBox.Text, 10);
                if (limit >= t.Vmin && limit <= t.Vmax)
                    isRangOut = false;

                _cdx.Data.TryRun.ElementAt(t.Index).Foreground = isRangOut ? Brushes.Red : Brushes.Black;

                return;
            }

            // The text is stored in sValueSet before the range check, so the loop below, and the
            // Index 30 cap, see the freshly typed value.
            if (CheckDataType(t.Index, textBox.Text))
            {
                var val = ExFunctions.GetStringValue(textBox.Text, 10);
                t.sValueSet = textBox.Text;

                // Index 27's upper bound is also capped by entry 30's value. For example, with
                // Vmax 3000 and entry 30 set to "1500", typing 2000 is out of range.
                if (t.Index != 27 && val >= t.Vmin && val <= t.Vmax)
                    isRangOut = false;
                else if (val >= t.Vmin
                      && val <= Math.Min(t.Vmax, ExFunctions.GetStringValue(_cdx.Data.TryRun.ElementAt(30).sValueSet, 10)))
                    isRangOut = false;
                    if (!isRangOut)
                { 
                    _cdx.Data.TryRun.ElementAt(t.Index).Foreground = isRangOut ? Brushes.Red : Brushes.Black;

                    // Every field of the tab must parse and lie in range. The first one that fails
                    // returns early, which leaves the write button as it was.
                    foreach (var tt in SelectedTabItem?.LsTRD)
                    {
               
                        if (tt.Index == 9 || tt.Index == 21 || tt.Index == 37 || tt.Index == 39 || tt.Index == 1)
                            continue;

                        if (tt.Index == 44) continue;
            
                        var vmax = tt.Vmax;

                        if (tt.Index == 27)
                            vmax = Math.Min(tt.Vmax, ExFunctions.GetStringValue(_cdx.Data.TryRun.ElementAt(30).sValueSet, 10));

                        // Entry 30 caps entry 27. So editing 30 rebuilds 27's "(min ~ max)" range
                        // text and recolours 27 against min(30's value, 27's Vmax).
                        if (t.Index == 30)
                        {
                            var vetMax = Math.Min(ExFunctions.GetStringValue(_cdx.Data.TryRun.ElementAt(30).sValueSet, 10), _cdx.Data.TryRun.ElementAt(27).Vmax);
                            _cdx.Data.TryRun.ElementAt(27).sRange = string.Format("({0} ~ {1})", _cdx.Data.TryRun.ElementAt(27).sVmin, Math.Min(ExFunctions.GetStringValue(_cdx.Data.TryRun.ElementAt(30).sValueSet, 10), vetMax));

                            var detailVal = (int)ExFunctions.GetStringValue(_cdx.Data.TryRun.ElementAt(27).sValueSet, 10);
                            if ((detailVal >= _cdx.Data.TryRun.ElementAt(27).Vmin && detailVal <= vetMax))
                                _cdx.Data.TryRun.ElementAt(27).Foreground = Brushes.Black;
                            else
                                _cdx.Data.TryRun.ElementAt(27).Foreground = Brushes.Red;
                        }

                        if (CheckDataType(tt.Index, tt.sValueSet))
                        {
                            var val2 = (int)ExFunctions.GetStringValue(tt.sValueSet, 10);
                            if (val2 >= tt.Vmin && val2 <= vmax)
                                continue;
                        }
                        return;
                    }
                    
                    // The torque groups also require ServoParamCollection[0] to lie within its
                    // Minimum/MaximumValue before writing is allowed.
                    if (SelectedTabItem.Group == TRIAL_RUN_GROUP.编程转矩模式 || SelectedTabItem.Group == TRIAL_RUN_GROUP.正弦波转矩模式)
                    {
                        var maxValue = (int)ExFunctions.GetStringValue(SelectedTabItem.ServoParamCollection[0].ValueText, 10);
                        var servoParam = SelectedTabItem.ServoParamCollection[0];
                        isRangOut = servoParam.Value < servoParam.MinimumValue || servoParam.Value > servoParam.MaximumValue ? true : isRangOut;
                        if (isRangOut)
                        {
                            SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                            return;
                        }
                    }

                    // Writing is enabled only when no button shows Helper.停止 as its content.
                    int? cts = SelectedTabItem?.ButtonCollection?.Where(b => b.Content.Equals(Properties.Res.Helper.停止)).Count();
                    SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = cts == 0 ? true : false;
                    cts = null;
                }
                else
                {
                    // Out-of-range input turns the entry red and disables writing.
                    _cdx.Data.TryRun.ElementAt(t.Index).Foreground = isRangOut ? Brushes.Red : Brushes.Black;
                    if (SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled)
                        SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                }
            }
            else
            {
                // Input that fails CheckDataType is treated like out-of-range input.
                _cdx.Data.TryRun.ElementAt(t.Index).Foreground = Brushes.Red;
                if (SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled)
                    SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
            }
        }

        /// <summary>
        /// The combo box selects the index whose LsDesc text equals sValueSet. When none matches,
        /// the loop ends with i == Count and the first entry is selected.
        /// </summary>
        private async void ComboBox_LoadedAsync(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox)
            {
                var comboBox = sender as ComboBox;
                var trd = comboBox.DataContext as TrialRunData;

                if (trd?.LsDesc?.Count > 0)
                {
                    try    
                    {
                        int i;
                        for (i = 0; i < trd.LsDesc.Count; i++)
                        {
                            if (trd.LsDesc[i].Equals(trd.sValueSet))
                            {
                                comboBox.SelectedIndex = i;
                                break;
                            }
                        }

                        if (i >= trd.LsDesc.Count)
                            comboBox.SelectedIndex = 0;
                    }
                    catch
                    {
                        // Any exception while setting the selection is reported by the field's
                        // Name rather than rethrown.
                        MessageBox.Show($"{trd.Name}  err");
                    }
                }
            }
        }

        /// <summary>
        /// When the switch is skipped, the method returns true without contacting the drive.
        /// </summary>
        private async Task<bool> TabControlView_SelectionChangedAsync(object sender, SelectionChangedEventArgs e)
        {
            //页内下拉框的SelectionChanged也冒泡到这里；离线时不切换模式
            if (e.OriginalSource != tabTryRun || SelectedTabItem == null || !_cdx.isDriveProOnLine)
            {
                return true;
            }
            return await TryRunStartStop(0);
        }

        /// <summary>
        /// 切换页面：切换试运行模式（TryRunStartStop）
        /// </summary>
        private async void TabControlView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The bool result is discarded, because the event handler cannot return it.
            await TabControlView_SelectionChangedAsync(sender, e);
        }

    }
}
