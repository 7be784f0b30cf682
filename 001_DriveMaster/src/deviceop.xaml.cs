/*
 * Code-behind for the indentation timing panel. Its properties write formatted text straight into
 * the named labels instead of going through bindings, and they update the labels only when a value
 * actually changes. T1 fills two labels, and T2 fills one label coloured by a 60 ms threshold.
 * CalcTime derives T2 from the stored distance, speed and T1.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriveMaster
{
    /// <summary>
    /// ucParamIndent.xaml 的交互逻辑
    /// </summary>
    public partial class ucParamIndent : UserControl
    {
        private double distance;

        private double speed;

        private double _t1;

        private double _t2;

        private string _planningSpeed;

        public ucParamIndent()
        {
            InitializeComponent();
        }


        [Description("Distance")]
        [Category("公共")]
        public double Distance
        {
            get { return distance; }
            set
            {       
                // Storing a distance does not recompute T2 or touch any label; the value only
                // feeds CalcTime.
                this.distance = value;
            }
        }

        [Description("Speed")]
        [Category("公共")]
        public double Speed
        {
            get { return speed; }
            set
            {
                speed = value;
            }
        }

        [Description("T1")]
        [Category("公共")]
        public double T1
        {
            get { return _t1; }
            set
            {
                // Both labels get the same T1 text. Because _t1 starts at 0, assigning 0 first
                // leaves the labels as the XAML created them.
                if (_t1 != value)
                {

                    labT1a.Content = $"({value}ms)";
                    labT1b.Content = $"({value}ms)";
                }
                _t1 = value;
            }
        }

        public double T2
        {
            get { return _t2; }
            set
            {
                if (_t2 != value)
                {
                    _t2 = value;
                    labT2.Content = $"({_t2}ms)";
                    // The threshold is inclusive: 60 turns the text green, while 59.9 stays red.
                    labT2.Foreground = _t2 >= 60 ? Brushes.Green : Brushes.Red;
                }
            }
        }

        public string PlanningSpeed
        {
            get { return _planningSpeed; }
            set
            {
                // Strings compare by value here, so reassigning the same text skips both label
                // writes.
                if (_planningSpeed != value)
                {
                    _planningSpeed = value;
                    PlanningSpeedAbove.Content = _planningSpeed;
                    PlanningSpeedBelow.Content = _planningSpeed;
                }
            }
        }

        private void CalcTime()
        {
            try
            {
                // Example: distance 2, speed 10 and T1 30 give 2*60*10/10 - 30 = 90, so the label
                // shows (90ms) in green. Assigning through T2 rather than _t2 is what refreshes
                // the label.
                T2 = distance * 60 * 10 / speed - T1;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex?.StackTrace);
            }
        }
    }
}
