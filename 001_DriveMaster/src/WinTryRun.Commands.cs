/*
 * Runs the forward, reverse and stop buttons of the trial-run panel in simple speed mode. Each
 * click writes a command to the drive through _cdx.TrialRun, then reads the same register back.
 * Only when the read-back value matches the state the command asked for does it change the sibling
 * buttons, the captions and _isBtnSetValuable, so the panel follows the drive rather than the
 * click. The rest of the code is support types: a framework element that hosts exactly one Visual,
 * a plain Visibility holder, and a value converter that blanks its target and refuses ConvertBack.
 */
using static DorveDor.Enums;
using static DorveDor.Property;
using System;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DriveMaster
{
    #region Command
    #region Class
    
    /// <summary>
    /// 推本窗口控制器命令类
    /// </summary>
    public partial class WinTryRun : Window, IDisposable
    {      
        #region Function × Button Optional
       
        /// <summary>
        /// "正转/反转/停止"按钮单击事件
        /// </summary>
        /// <param name="sender">触发事件对象</param>
        /// <param name="e">事件鼠标参数</param>
        private async void Locate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This flag stays false unless the write succeeds, the read-back succeeds and the
            // drive reports the expected value; it gates every button change, so a failed step
            // leaves the panel exactly as it was.
            bool read = false;
            // The pattern match both rejects senders that are not buttons and binds button for the
            // rest of the handler; clicks from other controls return before anything is sent.
            if (!(sender is System.Windows.Controls.Button button)) return;
            // Focus moves to the clicked button before any await, so it leaves whatever control
            // held it while the commands are in flight.
            button.Focus();

            // Only the simple speed group is handled; if SelectedTabItem is null the
            // null-conditional yields null, the comparison fails, and the click is ignored without
            // setting e.Handled.
            if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.简易速度模式)
            {
                // The Tag chooses the direction, while the button's current Content chooses start
                // or stop, so one button toggles between starting and stopping its own direction.
                string Tag = button?.Tag as string;

                switch (Tag)
                {
                    case "forward":
                        // If the Content matches neither the start caption nor the stop caption,
                        // neither branch runs and no command is written.
                        if (button?.Content.Equals(DriveMaster.Properties.Resources.正转) ?? false)
                        {
                            //1.Write
                            var writeResult = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, TRY_RUN.JogForwardON, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                            // The log records the value that was sent (JogForwardON) together with
                            // the write status, not a value read from the drive.
                            Logger.Info(string.Format("TrialRunWite: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], TRY_RUN.TestRunOn, writeResult?.bResult));
                            // A null result and a false bResult both count as failure, and in
                            // either case the read-back is skipped.
                            if (writeResult?.bResult??false)
                            {
                                //2.Read
                                var res = await _cdx.TrialRun(TRIAL_RUN_RW.READ, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High ) ;
                                // Forward is confirmed only when the register reads back 1; for
                                // example, a successful read that returns 0 leaves read false and
                                // the buttons untouched.
                                if ((res?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value == 1) read = true;

                                Logger.Info(string.Format("TrialRunRead: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value, res?.bResult));
                            }
                            if (read)
                            {
                                // Each tag looked up here must exist in ButtonCollection, because
                                // the FirstOrDefault result is used directly with no null check.
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = true;
                                // The continuerun check state is copied into _isBtnSetValuable.
                                // Only when it is checked does forward turn into a stop button;
                                // when it is unchecked the caption stays the start caption, so the
                                // next click sends start again.
                                _isBtnSetValuable = SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsChecked;
                                if (_isBtnSetValuable) SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Content = DriveMaster.Properties.Res.Helper.停止;
                            }
                        }
                        else if (button?.Content.Equals(DriveMaster.Properties.Resources.停止) ?? false)
                        {
                            //1.Write
                            var writeResult = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, TRY_RUN.TestRunOFF, false, "", CommunicationProtocol.CommandPriorityLevel.High );
                            // The stop write sends TestRunOFF to the same register that start
                            // wrote, and the log pairs that value with the write status.
                            Logger.Info(string.Format("TrialRunRead: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], TRY_RUN.TestRunOFF, writeResult?.bResult));
                          
                            if (writeResult?.bResult??false)
                            {
                                //2.Read
                                var res = await _cdx.TrialRun(TRIAL_RUN_RW.READ, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High ) ;
                                Logger.Info(string.Format("TrialRunRead: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value, res?.bResult));

                                // Stop is confirmed by a read-back of 0, the value that releases
                                // the button lock below.
                                if ((res?.bResult??false) && _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value == 0) read = true;
                            }
                            if (read)
                            {
                                // After a confirmed stop, servo, forward and reverse are enabled
                                // again, but write stays disabled.
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
                                // Clearing the flag and restoring the start caption return forward
                                // to its idle state, so its next click starts again.
                                _isBtnSetValuable = false;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Content = DriveMaster.Properties.Res.Helper.正转;
                            }
                        }
                        // The event is marked handled whether or not the drive confirmed the
                        // command.
                        e.Handled = true;
                        break;
                    // Reverse repeats the forward sequence, using JogReverseON as the start value.
                    case "reverse":
                        if (button?.Content.Equals(DriveMaster.Properties.Resources.反转) ?? false)
                        {
                            //1.Write
                            var writeResult = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, TRY_RUN.JogReverseON, false, "", CommunicationProtocol.CommandPriorityLevel.High );
                            // As on the forward path, the logged value is the command sent, not a
                            // read-back.
                            Logger.Info(string.Format("TrialRun: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], TRY_RUN.JogReverseON, writeResult?.bResult));
                          
                            if (writeResult?.bResult??false)
                            {
                                //2.Read
                                var res = await _cdx.TrialRun(TRIAL_RUN_RW.READ, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High ) ;
                                Logger.Info(string.Format("TrialRunRead: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value, res?.bResult));

                                // Reverse is confirmed through the string form sValue, which must
                                // equal exactly "-1". The forward and stop paths compare the
                                // numeric Value instead.
                                if ((res?.bResult ?? false) && (_cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).sValue == "-1")) read = true;
                            }
                            if (read)
                            {

                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                                // While reverse runs, forward is disabled so the direction cannot
                                // change mid-run, and reverse stays enabled so it can act as the
                                // stop button.
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
                                // The same continuerun check as on the forward path decides
                                // whether reverse switches to a stop caption or stays a start
                                // button.
                                _isBtnSetValuable = SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsChecked;
                                if (_isBtnSetValuable) SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Content = DriveMaster.Properties.Res.Helper.停止;
                            }
                        }
                        else if (button?.Content.Equals(DriveMaster.Properties.Resources.停止) ?? false)
                        {
                            //1.Write
                            var writeResult = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, TRY_RUN.TestRunOFF, false, "", CommunicationProtocol.CommandPriorityLevel.High );
                            Logger.Info(string.Format("TrialRun: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], TRY_RUN.TestRunOFF, writeResult?.bResult));
                          
                            if (writeResult?.bResult??false)
                            {
                                //2.Read
                                var res = await _cdx.TrialRun(TRIAL_RUN_RW.READ, TRY_RUN.InCmdTestRun, TRY_RUN.TestRunOn, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High) ;
                                Logger.Info(string.Format("TrialRunRead: {0}. {1}, Value:{2}, Sta:{3}", TRY_RUN.InCmdTestRun, 
                                    _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Name[0], 
                                    _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value, 
                                    res?.bResult));

                                // The reverse stop uses the same read-back of 0 as the forward
                                // stop.
                                if ((res?.bResult??false) && _cdx.Data.TryRun.ElementAt(TRY_RUN.InCmdTestRun).Value == 0) read = true;
                            }
                            if (read)
                            {
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = true;
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
                                _isBtnSetValuable = false;
                                // Only the reverse caption is restored here, because it is the
                                // button that was showing the stop caption.
                                SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Content = DriveMaster.Properties.Res.Helper.反转;
                            }
                        }
                        e.Handled = true;
                        break;
                    // Unknown tags fall through without sending anything and leave e.Handled
                    // unchanged.
                    default:
                        break;
                }
            }
        }

        #endregion

    }
    #endregion

    /// <summary>
    /// 自定义面板，主要用于使用[ ZoomBorder ]时的子面板类
    /// </summary>
    public class VisualHost : FrameworkElement
    {
        /// <summary>
        /// 子控件 Visual
        /// </summary>
        private Visual child;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="child"></param>
        public VisualHost(Visual child)
        {
            // A null child is rejected at construction, which lets GetVisualChild and
            // VisualChildrenCount assume the child exists.
            if (child == null)
            {
                // The exception is an ArgumentException whose message, not its parameter name, is
                // "child".
                throw new ArgumentException("child");
            }
            this.child = child;
            // AddVisualChild registers the visual as this element's child so layout and rendering
            // reach it; the two overrides below tell WPF how to enumerate it.
            AddVisualChild(child);
        }

        /// <summary>
        /// 重写：
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        protected override Visual GetVisualChild(int index)
        {
            // Only index 0 returns the child; any other index returns null rather than throwing.
            return (index == 0) ? child : null;
        }

        /// <summary>
        /// 重写：
        /// </summary>
        protected override int VisualChildrenCount
        {
            // The count is fixed at 1, which matches the single non-null child the constructor
            // guarantees.
            get { return 1; }
        }
    }

    /// <summary>
    /// Holds one settable Visibility value and no other state.
    /// </summary>
    public class Test
    {
        public Visibility visibility { get; set; }
    }
    /** <summary>
     * 点动速度 Text 触发控件焦点且获取焦点值：Convert 自定义回调函数
     /** </summary>
     */
    public class ValueSpeedBackConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value">这个value值是Binding源  </param>
        /// <param name="targetType">要绑定的属性类型</param>
        /// <param name="parameter">这个参数是用来在Xaml中传值用的</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert ignores value, targetType, parameter and culture and always returns an empty
            // string, so any target bound through it shows blank text.
            string Propertys = "";
            return Propertys;
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //回到源绑定属性方法(尽可能不用)
            throw new System.NotSupportedException();
        }
    }

    #endregion
}
