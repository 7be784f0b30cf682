/*
 * Provides a window that exercises a motor holding brake through the device object passed in by
 * the main window. Opening the window writes a series of trial-run words and closing it writes
 * them back to zero. Buttons send a single release or brake command, or a servo on/off write
 * sequence. Automatic mode alternates release and brake with user-entered millisecond delays,
 * either a set number of times or until stopped. The start, stop and close handlers share a
 * StartLoop flag and a generation counter to control that loop, and the manual and automatic
 * controls swap which buttons are enabled.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DorveDor.Enums;
using DorveDor;
using DriveMaster;

namespace DriveMaster.Src.MotorHoldingBrake
{
    /// <summary>
    /// WinBandbrake.xaml 的交互逻辑
    /// </summary>
    public partial class WinBandbrake : Window
    {
        /// <summary>
        /// Shared device object; every command in this window goes through it.
        /// </summary>
        readonly DriveMaster.DorveDor _cdx;
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        /// <summary>
        /// Cleared by stop and close. The running loop checks it only at the top of each cycle, so
        /// a cycle already underway finishes its release, brake and both delays first.
        /// </summary>
        bool StartLoop = true;
        /// <summary>
        /// Incremented by each start, and each loop keeps its own copy. For example, clicking start
        /// twice gives the first loop gen 1 and the second gen 2, so the first loop quits at its
        /// next check.
        /// </summary>
        int _loopGen = 0;
        public WinBandbrake(MainWindow mainWin, DriveMaster.DorveDor mcdx)
        {
            InitializeComponent();
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            InLoad();
        }
        /// <summary>
        /// Called from the constructor without await, so the constructor returns before these
        /// writes finish. The writes run in order: mode 6, then function 0, then execution 0.
        /// </summary>
        public async void InLoad()
        {
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_MODE, 1, 6);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_FUNCTION, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_EXECUTION, 1, 0);

        }
        private async void Window_Closed(object sender, EventArgs e)
        {
            // Cleared before the reset writes so any running loop stops issuing brake commands
            // after its current cycle.
            StartLoop = false;
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_MODE, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_FUNCTION, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_EXECUTION, 1, 0);
        }

        private async void btnServoON_Click(object sender, RoutedEventArgs e)
        {
            // Writes the same words as the OFF handler, differing only in the execution value.
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_FUNCTION, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_SERVO_STATUS, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_EXECUTION, 1, 1);
        }

        private async void btnServoOFF_Click(object sender, RoutedEventArgs e)
        {
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_FUNCTION, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_SERVO_STATUS, 1, 0);
            await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_EXECUTION, 1, 0);
        }

        private async void btnRelease_Click(object sender, RoutedEventArgs e)
        {
            await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.RELEASE);
        }

        private async void btnBraking_Click(object sender, RoutedEventArgs e)
        {
            await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.BRAKE);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Matches any character outside ASCII 0-9. Setting Handled to true drops the typed
                // text, so only digits reach the box.
                if (new Regex("[^0-9]").IsMatch(e.Text))
                {
                    e.Handled = true;
                }
                else
                    e.Handled = false;
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }

        private async void btnStop_Click(object sender, RoutedEventArgs e)
        {
            StartLoop = false;
            await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.BRAKE);
            btnStart.IsEnabled = true;
            ckManual.IsEnabled = true;
        }

        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            StartLoop = true;
            int gen = ++_loopGen;
            btnStart.IsEnabled = false;
            ckManual.IsEnabled = false;
            try
            {
                // The parsed double is cast to int, which truncates any fraction, so "250.9" gives
                // 250 ms. Empty or non-numeric text throws, and the catch re-enables the controls.
                int releaseNum = (int)Convert.ToDouble(txtrelease.Text.Trim());
                int brakingNum = (int)Convert.ToDouble(txtbraking.Text.Trim());
                int loopNum = Convert.ToInt32(txtloop.Text.Trim());
                // A loop count of 0 means repeat until stop or close.
                if (loopNum == 0)
                {
                    while (StartLoop && gen == _loopGen)
                    {
                        txtsurplus.Text = "0";
                        await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.RELEASE);
                        await Task.Delay(releaseNum);
                        await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.BRAKE);
                        await Task.Delay(brakingNum);
                    }
                }
                else
                {
                   
                    for (int i = loopNum; i > 0; i--)
                    {
                        if (!StartLoop || gen != _loopGen)
                        {
                            break;
                        }
                        // Shows the cycles left after this one, so a count of 3 displays 2, 1,
                        // then 0.
                        txtsurplus.Text = (i -1).ToString();
                        await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.RELEASE);
                        await Task.Delay(releaseNum);
                        await _cdx.DO_CTRL(DO_SEL_MOTOR_BRAKE.BRAKE);
                        await Task.Delay(brakingNum);
                    }
                    txtsurplus.Text = "0";
                }
                // Reached both when the count runs out and when stop or a newer start ends the
                // loop.
                btnStart.IsEnabled = true;
                ckManual.IsEnabled = true;
            }
            catch (Exception)
            {
                btnStart.IsEnabled = true;
                ckManual.IsEnabled = true;
            }
        }

        public void Initialization(bool init)
        {
            // True selects manual mode, which enables only the single-command buttons; false
            // selects automatic mode, which enables start and stop.
            if (init)
            {
                btnRelease.IsEnabled = true;
                btnBraking.IsEnabled = true;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
            }
            else
            {
                btnRelease.IsEnabled = false;
                btnBraking.IsEnabled = false;
                btnStart.IsEnabled = true;
                btnStop.IsEnabled = true;
            }
        }
        private void ckManual_Click(object sender, RoutedEventArgs e)
        {
            Initialization(true);
        }

        private void ckAutomatic_Click(object sender, RoutedEventArgs e)
        {
            Initialization(false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ckManual.IsChecked = true;
            // The handler ignores its arguments, so passing nulls is fine. This makes manual the
            // starting mode.
            ckManual_Click(null,null);
        }

        private void txtloop_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (new Regex("[^0-9]").IsMatch(e.Text))
                {
                    e.Handled = true;
                }
                else
                {
                    // Appends the typed digit to the current text and parses the result. Past
                    // 4294967295, Convert.ToUInt32 throws OverflowException, and the catch rejects
                    // the keystroke.
                    uint textbox = Convert.ToUInt32((sender as TextBox).Text.Trim() + e.Text);
                    if (textbox > uint.MaxValue)
                        e.Handled = true;
                    else
                        e.Handled = false;
                }
            }
            catch (Exception)
            {
                e.Handled = true;
            }
        }
    }
}
