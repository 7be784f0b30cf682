/*
 * Dialog that edits a uint one bit at a time, with each checkbox in wpBits standing for one bit
 * position in child order. The constructor ticks boxes from the given value and labels them,
 * optionally from lsDesc. OK rebuilds Value from the ticked boxes and closes with DialogResult
 * true. Cancel leaves Value as passed in.
 */
namespace DriveMaster
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;

    public partial class WinBitSelector : Window
    {
        public uint Value { get; set; }

        public WinBitSelector(uint v, List<string> lsDesc = null)
        {
            InitializeComponent();
            Title = Properties.Resources.位选择;

            // i counts only the checkboxes that are visited, so box n is bit n, and btnOK_Click
            // must walk them in the same order.
            var i = 0;
            Value = v;

            Topmost = true;

            foreach (CheckBox btn in wpBits.Children)
            {
                if (btn == null) continue;

                btn.IsChecked = DorveDor.GetBit(v, i) == 1;

                // With lsDesc ["Run","Stop"], the first two labels read "0. Run" and "1. Stop" and
                // the rest are just "2", "3", ….
                if (lsDesc != null && lsDesc.Count > i)
                {
                    btn.Content = string.Format("{0}. {1}", i, lsDesc[i]);
                }
                else
                {
                    btn.Content = i.ToString();
                }

                i++;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var i = 0;
            // Starting from zero lets unticked boxes clear their bits, and any bits above the last
            // checkbox are not carried over from the original value.
            var v = (uint)0;

            foreach (CheckBox btn in wpBits.Children)
            {
                if (btn == null) continue;

                if (btn.IsChecked == true)
                {
                    v = (uint)DorveDor.SetBit(v, i);
                }

                i++;
            }

            Value = v;

            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void btnSetAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox btn in wpBits.Children)
            {
                if (btn == null) continue;

                btn.IsChecked = true;
            }
        }

        private void btnClsAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox btn in wpBits.Children)
            {
                if (btn == null) continue;

                btn.IsChecked = false;
            }
        }
    }
}
