/*
 * Runs a repeated brake test on a drive. A DispatcherTimer alternately writes 1 and 0 to trial-run
 * item 31, reads it back and checks the value, and logs each attempt to the text box and to NLog.
 * The button handler reads the loop count and interval from the text boxes, starts or stops the
 * timer, and resets the counter Cun. The tick handler counts each completed attempt, whether it
 * succeeded or not, and stops the timer once Cun reaches Loop. The value to write flips only after
 * a verified success. Closing the window stops the timer.
 */
using System;
using System.Linq;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using NLog;
using static CommunicationProtocol;
using static DorveDor.Enums;

namespace DriveMaster.Src.Help
{
    /// <summary>
    /// ServoTestView.xaml 的交互逻辑
    /// </summary>
    public partial class ServoTestView : Window
    {
        //  声明一个logger
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Started and stopped by the button handler and by Closed. The tick handler also stops it
        /// itself at the limit.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Loop is the number of attempts, ms is the interval in milliseconds, and Cun is the
        /// number of attempts made so far. Loop and ms are read from the text boxes at start.
        /// </summary>
        private int Loop = 0;
        private int ms = 0;
        private int Cun = 0;

        public ServoTestView(DorveDor cdx)
        {
            InitializeComponent();

            // Both are captured by the tick lambda. bWriteFlag picks writing 1 (true) or 0 (false)
            // and is not reset between runs. bBusy guards the async tick.
            bool bWriteFlag = true;
            bool bBusy = false;

            Closed += (s, args) => dispatcherTimer.Stop();

            //=======Wpf计时器=======
            dispatcherTimer.Tick += async (sender, e) =>
            {
                // Ticks keep firing while an await is pending. This early return stops two
                // write/read sequences from interleaving, and finally clears the flag even after
                // an exception.
                if (bBusy)
                {
                    return;
                }
                bBusy = true;
                try
                {
                    // With Loop set to 10, the tenth attempt sets Cun to 10, and the next tick
                    // takes the else branch and stops.
                    if(Cun < Loop)
                    {
                       if (bWriteFlag)//打开抱闸直到操作成功
                       {
                         // An open counts as done only if the write succeeds, the read-back
                         // succeeds and element 31 of TryRun then holds 1. Any failure still
                         // increments Cun but leaves bWriteFlag true, so the next tick tries the
                         // open again.
                         if ((await cdx?.TrialRun(TRIAL_RUN_RW.WRITE, 31, 1, 1, false, "", CommandPriorityLevel.High)).bResult)
                         {
                              if ((await cdx?.TrialRun(TRIAL_RUN_RW.READ, 31, 1, 1, false, "", CommandPriorityLevel.High)).bResult)
                              {
                                  if (cdx?.Data?.TryRun.ElementAt(31)?.Value == 1)
                                  {
                                       MessageLogger.Text = String.Format("第{0}次 打开抱闸成功", ++Cun);
                                       bWriteFlag = false;

                                        Logger.Info(String.Format("第{0}次 打开抱闸成功", Cun));
                                  }
                                  else
                                  {
                                        MessageLogger.Text = String.Format("第{0}次 打开抱闸读取值错误", ++Cun);

                                        Logger.Info(String.Format("第{0}次 打开抱闸读取值错误", Cun));
                                  }
                             }
                             else
                             {
                                   MessageLogger.Text = String.Format("第{0}次 打开抱闸读取失败", ++Cun);

                                   Logger.Info(String.Format("第{0}次 打开抱闸读取失败", Cun));
                             }
                        }
                        else
                        {
                              MessageLogger.Text = String.Format("第{0}次 打开抱闸写入失败", ++Cun);

                              Logger.Info(String.Format("第{0}次 打开抱闸写入失败", Cun));
                        }
                       }
                       else
                       {
                            // Mirrors the open path with value 0. Only a verified 0 sets
                            // bWriteFlag back to true.
                            if ((await cdx?.TrialRun(TRIAL_RUN_RW.WRITE, 31, 1, 0, false, "", CommandPriorityLevel.High)).bResult)
                            {
                                if ((await cdx?.TrialRun(TRIAL_RUN_RW.READ, 31, 1, 0, false, "", CommandPriorityLevel.High)).bResult)
                                {
                                    if (cdx?.Data?.TryRun.ElementAt(31)?.Value == 0)
                                    {
                                        MessageLogger.Text = String.Format("第{0}次 关闭抱闸成功", ++Cun);
                                        bWriteFlag = true;

                                        Logger.Info(String.Format("第{0}次 关闭抱闸成功", Cun));
                                     }
                                     else
                                     {
                                        MessageLogger.Text = String.Format("第{0}次 关闭抱闸读取值错误", ++Cun);

                                        Logger.Info(String.Format("第{0}次 关闭抱闸读取值错误", Cun));
                                    }
                                }
                                else
                                {
                                    MessageLogger.Text = String.Format("第{0}次 关闭抱闸读取失败", ++Cun);

                                    Logger.Info(String.Format("第{0}次 关闭抱闸读取失败", Cun));
                                }
                            }
                            else
                            {
                                MessageLogger.Text = String.Format("第{0}次 关闭抱闸写入失败\n", ++Cun);

                                Logger.Info(String.Format("第{0}次 关闭抱闸写入失败", Cun));
                            }
                        }
                    }
                    else
                    {
                        MessageLogger.Text = "已达到测试次数上限！！";
                        dispatcherTimer.Stop();
                        // Restores the caption so that the next click takes the start branch of
                        // BtnTest_Click.
                        BtnTest.Content = "开始测试";
                        return;
                    }
                   
                }
                catch(Exception ex)
                {
                    // Exceptions are logged but do not increment Cun, so a failing tick is retried
                    // without using up an attempt.
                    this.MessageLogger.AppendText(ex?.StackTrace + "\n");

                   Logger.Info(ex?.StackTrace);
                }
                finally
                {
                    bBusy = false;
                }
                // Both early returns skip this. Otherwise it keeps the newest message in view.
                this.MessageLogger.ScrollToEnd();
            };

        }

        /// <summary>
        /// Branches on the button's caption, so the caption doubles as the run state.
        /// </summary>
        private void BtnTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //  开始测试
            if ((sender as System.Windows.Controls.Button)?.Content?.ToString() == "开始测试")
            {
                this.MessageLogger.AppendText("========================Start==============================\n");
                Logger.Info("========================Start==============================");

                this.MessageLogger.AppendText("开始测试\n");
                Logger.Info("开始测试");

                (sender as System.Windows.Controls.Button).Content = "停止测试";

                string str = TextLoop.Text;
                // A failed parse leaves 0, and Loop 0 makes the first tick stop at once.
                Int32.TryParse(str, out Loop);
                this.MessageLogger.AppendText(String.Format("循环次数:{0}\n", Loop));
                Logger.Info(String.Format("循环次数:{0}", Loop));

                str = TextGap.Text;
                Int32.TryParse(str, out ms);
                this.MessageLogger.AppendText(String.Format("间隔:{0}ms\n", ms));
                Logger.Info(String.Format("间隔:{0}ms", ms));

                // A negative interval is clamped to 0. For example, 500 ms becomes 5,000,000
                // ticks.
                dispatcherTimer.Interval = new TimeSpan(TimeSpan.TicksPerMillisecond * Math.Max(0, ms));//定时触发间隔，单位毫秒（1毫秒 = 10000个Tick）
                dispatcherTimer.Start();

                // Reset after Start is safe: the first tick cannot run before this handler
                // returns, because both run on the UI thread.
                Cun = 0;
            }
            else if ((sender as System.Windows.Controls.Button)?.Content?.ToString() == "停止测试")
            {
                this.MessageLogger.AppendText("停止测试\n");
                Logger.Info("停止测试");

                this.MessageLogger.AppendText("========================End==============================\n");
                Logger.Info("========================End==============================");

                (sender as System.Windows.Controls.Button).Content = "开始测试";

                // Stopping the timer does not cancel a tick that is already awaiting. That tick
                // may still finish and write one more message.
                dispatcherTimer.Stop();
            }
        }
    }
}
