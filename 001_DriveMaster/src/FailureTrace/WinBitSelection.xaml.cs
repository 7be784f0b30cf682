/*
 * Shows a dialog of check boxes, one per internal I/O bit of the drive, and turns the checked
 * boxes into a 32-bit mask. The constructor stores the drive object and builds the title.
 * Window_Initialized labels the boxes from the bit list and hides the rest, and Window_Loaded then
 * ticks boxes from CurrSelect. The OK handler packs the visible checked boxes back into
 * CurrSelect, using each box's position among the children as its bit index. Callers set
 * CurrSelect before showing the window and read it after it closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DriveMaster.Properties;
using System.Diagnostics.CodeAnalysis;

namespace DriveMaster.Src.FailureTrace
{
    /// <summary>
    /// WinBitSelection.xaml 的交互逻辑
    /// </summary>
    public partial class WinBitSelect : System.Windows.Window
    {
        /// <summary>
        /// Drive whose monitoring data supplies the bit names and whose axis number appears in the
        /// title.
        /// </summary>
        private readonly DorveDor _cdx = null;

        /// <summary>
        /// Bit n matches the nth child of BitSelect.
        /// </summary>
        public UInt32 CurrSelect { get; set; } = 0;

        public WinBitSelect(DorveDor mcdx)
        {
            _cdx = mcdx;
            InitializeComponent();
            // When the drive is offline, question marks replace the remark and axis number. The
            // axis is shown one-based, so axis 0 appears as 1.
            if (_cdx.isDriveProOnLine)
            {
                this.Title = Properties.Resources.显示位选择 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "][" + Properties.Res.Helper.轴号 +
                    (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = Properties.Resources.显示位选择 + "[" + Properties.Res.Helper.轴号 + "???]";
            }
        }

        /// <summary>
        /// With 20 children and 16 bits, boxes 16 to 19 are collapsed. The last child is collapsed
        /// even when there are enough bits, and so is any box whose bit has no name. Because the
        /// local mask starts at 0, every labelled box is unchecked here.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            byte i = 0;
            uint currSelect = 0;
            List<global::DorveDor.Property.Monitor_DataIO.BitProp> miListInterBits = _cdx.Data.MonSta.InterIO.IO;

            i = 0;
            foreach (object temp in BitSelect.Children)
            {
                CheckBox chkb = temp as CheckBox;
                if (i + 1 >= BitSelect.Children.Count || i >= miListInterBits.Count)
                {
                    chkb.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (chkb == null || miListInterBits[i].Name == null)
                    {
                        if (chkb != null)
                            chkb.Visibility = Visibility.Collapsed;
                        // The index still advances so that later boxes stay aligned with their
                        // bits.
                        i++;
                        continue;
                    }
                    // The label is the bit index, a dot and the first element of the bit's Name.
                    chkb.Content = (i.ToString() + "." + miListInterBits[i].Name[0]);
                    if (DriveMaster.DorveDor.GetBit(currSelect, i) == 1)
                        chkb.IsChecked = true;
                    else
                        chkb.IsChecked = false;

                    i++;
                }
            }
        }
        private void btnAllClear_Click(object sender, RoutedEventArgs e)
        {
            foreach (object c in BitSelect.Children)
            {
                (c as CheckBox).IsChecked = false;
            }
        }
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (object c in BitSelect.Children)
            {
                (c as CheckBox).IsChecked = true;
            }
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            byte i = 0;
            UInt32 result = 0;
            foreach (object c in BitSelect.Children)
            {
                // Only visible, checked boxes set bits, so collapsed boxes ticked by Select All or
                // Window_Loaded are dropped. i advances for every child, so bit positions match
                // child positions.
                if ((c as CheckBox).IsChecked == true && (c as CheckBox).Visibility == Visibility.Visible)
                {
                    result = (UInt32)DriveMaster.DorveDor.SetBit(result, i);
                }
                i++;
            }
            CurrSelect = result;

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// This runs after Window_Initialized, so ticks from CurrSelect land on boxes that are
        /// already labelled. Boxes whose bit is clear keep the state set there.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int i = 0;
            foreach (object c in BitSelect.Children)
            {
                if (DriveMaster.DorveDor.GetBit(CurrSelect, i++) == 1)
                {
                    (c as CheckBox).IsChecked = true;
                }
            }
        }
    }
}
