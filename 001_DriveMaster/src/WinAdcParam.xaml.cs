/*
 * Dialog that lists the drive's valid ADC calibration parameters in a grid so they can be edited,
 * written, read back, imported and exported. Values come from the device through the DorveDor
 * object and RefreshData binds them to dtgADC. TxbValue_TextChanged checks each edit as it is
 * typed, records each invalid entry as a bit in _outFlag, and keeps Set All disabled while any bit
 * is set. Writes and reads flash the affected cells from green-yellow (success) or red (failure)
 * to white.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorveDor;
using static DorveDor.Property;
using System.Diagnostics.CodeAnalysis;
using static CommunicationProtocol;
using static DorveDor.Enums;

namespace DriveMaster
{
    /// <summary>
    /// WinAdcParam.xaml 的交互逻辑
    /// </summary>
    public partial class WinAdcParam : Window
    {
        private DorveDor _cdx;
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        /// <summary>
        /// Bit n is set while the entry with Number n has invalid text. Set All is enabled only
        /// while the whole mask is zero.
        /// </summary>
        private ushort _outFlag = 0x0000;


        /// <summary>
        /// The title shows the device remark and the 1-based axis (Axis 0 shows as 1) when the
        /// drive is online, otherwise a placeholder axis.
        /// </summary>
        public WinAdcParam(Window mainWin, DorveDor mcdx)
        {
            InitializeComponent();
            this.Owner = mainWin;
            this._cdx = mcdx;
            this._axisNum = _cdx.Axis;
            this._PortNum = _cdx.PortNumber;
            if (_cdx.isDriveProOnLine)
            {
                this.Title = DriveMaster.Properties.Resources.ADC参数设置 + " [" + this._cdx.Data.Info.ID.RemarkInfo.Value + "] [" + DriveMaster.Properties.Res.Helper.轴号 + (this._cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = DriveMaster.Properties.Resources.ADC参数设置 + " [" + DriveMaster.Properties.Res.Helper.轴号 +"???]";
            }
            
        }



        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads from the device before binding, so the grid opens with values just read from
            // the device.
            bool sta = await this._cdx.AdcalRead(this._cdx.dbName, "", CommandPriorityLevel.High);

            RefreshData();
        }

        public void RefreshData()
        {
            // A new list is built on each call, so assigning ItemsSource rebinds the grid. Entries
            // with IsVaild false are left out, so grid rows need not match Adc indices.
            var lsADC = new System.Collections.Generic.List<AdcParameter>();
            for (int i = 0; i < this._cdx.Data.Adc.Count; i++)
            {
                if (!this._cdx.Data.Adc[i].IsVaild) continue;
                lsADC.Add(this._cdx.Data.Adc[i]);
            }
            this.dtgADC.ItemsSource = lsADC;
        }

        public void UpdateButtonStatus()
        {
            // This only ever disables the button. Re-enabling happens in TxbValue_TextChanged.
            if (this.btnSetAll.IsEnabled)
            {
                this.btnSetAll.IsEnabled = _outFlag == 0 ? true : false;
            }
        }


        private async void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Up is clamped at 0, so from row 1 or row 0 it lands on 0. Down is clamped at the
                // last row.
                dtgADC.SelectedIndex = dtgADC.SelectedIndex - 1 <= 0 ? 0 : dtgADC.SelectedIndex - 1;
                return;
            }
            else if (e.Key == Key.Down)
            {
                dtgADC.SelectedIndex = dtgADC.SelectedIndex + 1 >= dtgADC.Items.Count ? dtgADC.Items.Count - 1 : dtgADC.SelectedIndex + 1;
                return;
            }
            else if (e.Key != Key.Return) return;

            TextBox txt = sender as TextBox;
            if (txt == null)
                return;
            AdcParameter adc = (AdcParameter)txt.DataContext;
            if (adc == null)
                return;
            // Text turned red by TxbValue_TextChanged is never sent to the device.
            if (txt.Foreground == Brushes.Red)//TxbValue_TextChanged 把非法输入的文本框标红
                return;
            try
            {
                double value = 0;
                value = ExFunctions.GetStringValue(txt.Text, 10);
                bool sta = await this._cdx.AdcalWrite((ADCAL_WR_SEL)adc.Number, (float)value, "", CommandPriorityLevel.High);
                // The animation fades over 1000 ms. Each flash gets its own brush, so each cell
                // animates on its own.
                var ani = new System.Windows.Media.Animation.ColorAnimation(sta ? Colors.GreenYellow : Colors.Red, Colors.White, TimeSpan.FromMilliseconds(1000));
                var bkg = new SolidColorBrush();
                bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                txt.Background = bkg;

                if (sta)
                {
                    await this._cdx.AdcalRead(this._cdx.dbName, "", CommandPriorityLevel.High);
                }
            }
            catch (System.Exception)
            {
                MessageBox.Show(txt.Text + DriveMaster.Properties.Res.Helper.数据非法); ;
            }
            // Reached only for an Enter that passed the checks above. The early returns leave the
            // key unhandled.
            e.Handled = true;
        }

        /// <summary>
        /// Each valid entry's cached text is written in turn, awaiting each write. A parse error
        /// shows a message for that entry and the loop goes on.
        /// </summary>
        private async void BtnSetAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (AdcParameter adc in this._cdx.Data.Adc)
            {
                if (!this._cdx.Data.Adc[adc.Number].IsVaild) continue;
                try
                {
                    double value = 0;
                    value = ExFunctions.GetStringValue(adc.sValue, 10);
                    bool sta = await this._cdx.AdcalWrite((ADCAL_WR_SEL)adc.Number, (float)value, "", CommandPriorityLevel.High);
                    var ani = new System.Windows.Media.Animation.ColorAnimation(sta ? Colors.GreenYellow : Colors.Red, Colors.White, TimeSpan.FromMilliseconds(1000));
                    var bkg = new SolidColorBrush();
                    bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                    adc.Background = bkg;
                }
                catch (System.Exception)
                {
                    MessageBox.Show(adc.sValue + DriveMaster.Properties.Res.Helper.数据非法); ;
                }
            }
        }
        private async void BtnReadAll_Click(object sender, RoutedEventArgs e)
        {
            bool sta = await this._cdx.AdcalRead(this._cdx.dbName, "", CommandPriorityLevel.High);
            // Clears every invalid-entry bit, since the cached values have just been re-read. This
            // does not re-enable Set All by itself.
            this._outFlag = 0x00;
            foreach (AdcParameter adc in this._cdx?.Data?.Adc)
            {
                var ani = new System.Windows.Media.Animation.ColorAnimation(sta ? Colors.GreenYellow : Colors.Red, Colors.White, TimeSpan.FromMilliseconds(1000));
                var bkg = new SolidColorBrush();
                bkg.BeginAnimation(SolidColorBrush.ColorProperty, ani);
                adc.Background = bkg;
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            bool sta = Database.File_ADCData(true, 0, this._cdx);
        }

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            bool sta = Database.File_ADCData(false, 0, this._cdx);
            // After loading, the Set All handler writes the values. Because it is async void, this
            // handler returns before those writes finish.
            BtnSetAll_Click(this.btnSetAll, null);
        }
        private void TxbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            bool isRed = true;
            TextBox txb = (TextBox)sender;
            AdcParameter adc = txb.DataContext as AdcParameter;
            if (adc == null) return;

            double tmp = 0;
            // The text must parse as a double and pass IsDecimal. It is then stored in both the
            // bound item and the cached list, so Set All writes it.
            if (Double.TryParse(txb.Text, out tmp) && this._cdx.IsDecimal(txb.Text))
            {
                adc.sValue = txb.Text;
                this._cdx.Data.Adc[adc.Number].sValue = txb.Text;
                // Even-numbered parameters must be greater than zero, while odd-numbered ones
                // accept any valid number. For example, Number 2 with "0" turns red, and Number 3
                // with "-5" stays black.
                if ((adc.Number % 2) == 0)
                {
                    if (tmp > 0) { isRed = false; }
                }
                else
                {
                    isRed = false;
                }
            }

            if (isRed == false)
            {
                txb.Foreground = Brushes.Black;
                int a = (_outFlag & (ushort)(0x1 << adc.Number)) > 0 ? 1 : 0;
                if (a > 0)
                {
                    // Subtraction binds before &, so the mask is 0xFFFF minus the bit. For Number
                    // 3 that mask is 0xFFF7, which clears only bit 3.
                    _outFlag = (ushort)(_outFlag & 0xFFFF - (ushort)(0x1 << adc.Number));
                }
                this.btnSetAll.IsEnabled = _outFlag == 0 ? true : false;
            }
            else
            {
                // For example, Number 3 ORs in 0x8, and Set All stays disabled until every bit is
                // cleared again.
                _outFlag = (ushort)(_outFlag | (0x1 << adc.Number));
                txb.Foreground = Brushes.Red;
                if (this.btnSetAll.IsEnabled) { this.btnSetAll.IsEnabled = false; }
            }


        }

        private void DtgADC_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtgADC.SelectedIndex < 0) return;
            // Column 2 is the template column holding the txbValue box. FindName looks it up
            // inside the selected row's cell.
            var partFrameworkElement = dtgADC.Columns[2].GetCellContent(dtgADC.Items[dtgADC.SelectedIndex]);
            DataGridTemplateColumn templateColumn = dtgADC.Columns[2] as DataGridTemplateColumn;
            TextBox txb = templateColumn.CellTemplate.FindName("txbValue", partFrameworkElement) as TextBox;
            if (txb != null)
            {
                txb.Focus();
                // Puts the caret at the end of the text.
                txb.Select(txb.Text.Length, 1);
            }
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            this.Owner.Activate();
        }

    }
}
