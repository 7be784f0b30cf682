/*
 * Shows a drive's EEPROM in a grid with one row per page, and lets the user edit a 16-bit word in
 * place. When the window loads, it asks the drive for successive pages until a read fails, and
 * PageRow turns the buffer each read leaves in _cdx.Data.EEPROM into an EepromPage row. Pressing
 * Enter in a cell writes that word, reads its page back and swaps in a fresh row. The page number
 * sets both the word address sent to the drive (page * 32) and the byte address shown in the grid
 * (page * 64).
 */
using static CommunicationProtocol;
using static DorveDor.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;

namespace DriveMaster
{
    public partial class WinEEPROM : Window
    {
        /// <summary>
        /// Drive connection taken from the main window; every page read or word write goes through
        /// it, and the last page read is held in its Data.EEPROM.
        /// </summary>
        private DorveDor _cdx;
        /// <summary>
        /// Replacing an element, rather than changing a row's fields, is what makes the grid show
        /// new values, because EepromPage raises no change notifications.
        /// </summary>
        private ObservableCollection<EepromPage> lsPage = new ObservableCollection<EepromPage>();

        public WinEEPROM(MainWindow win)
        {
            InitializeComponent();
            Owner = win;
            _cdx = win.CDX;
            // The axis index is zero-based, so one is added for display; offline, the title shows
            // "???" in place of the axis number.
            if (win.CDX.isDriveProOnLine)
            {
                Title = Properties.Resources.EEPROM数据 + " [" + win.CDX.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (win.CDX.Axis + 1).ToString() + "]";
            }
            else
            {
                Title = Properties.Resources.EEPROM数据 + " [" + Properties.Res.Helper.轴号 + "???]";
            }

            CreateColumns();
        }

        private void CreateColumns()
        {
            DataGridTextColumn TmpColumn0 = new() { Header = Properties.Resources.页, Width = 50, Binding = new Binding("Page") };
            DataGridTextColumn TmpColumn1 = new() { Header = Properties.Resources.地址, Width = 80, Binding = new Binding("Address") };
            dataGrid.Columns.Add(TmpColumn0);
            dataGrid.Columns.Add(TmpColumn1);

            // Builds 32 value columns, one per 16-bit word of a page; the header is the byte
            // offset i * 2, so the headers run 0, 2, … 62.
            for (int i = 0; i <= 32 - 1; i += 1)
            {
                DataGridTemplateColumn TmpColumn = new() { Header = string.Format("{0}", i * 2), Width = 60 };

                DataTemplate TmpDataTemplate = new();
                FrameworkElementFactory TmpFEFSP = new(typeof(StackPanel));
                TmpFEFSP.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

                FrameworkElementFactory TmpFEFTxb = new(typeof(TextBox));
                // Cell i shows element i of the row's hex strings, with the decimal string below
                // it in a label.
                Binding TmpBind = new("sValue0[" + i + "]");

                TmpFEFTxb.SetBinding(TextBox.TextProperty, TmpBind);
                TmpFEFTxb.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(txbValue_PreviewKeyDown));
                // The column's word index is kept in Tag so the key handler can turn a cell into a
                // word address.
                TmpFEFTxb.SetValue(TagProperty, i);
                TmpFEFTxb.SetValue(Grid.RowProperty, 0);

                FrameworkElementFactory TmpFEFLab = new(typeof(Label));
                TmpBind = new Binding("sValue1[" + i + "]");
                TmpFEFLab.SetBinding(Label.ContentProperty, TmpBind);
                TmpFEFLab.SetValue(Grid.RowProperty, 1);

                TmpFEFSP.AppendChild(TmpFEFTxb);
                TmpFEFSP.AppendChild(TmpFEFLab);
                TmpDataTemplate.VisualTree = TmpFEFSP;

                TmpColumn.CellTemplate = TmpDataTemplate;
                dataGrid.Columns.Add(TmpColumn);
            }
        }

        private async void txbValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
                //回车写入该格的字(十六进制；命令地址按字计，页起始地址加列号)，再重读此页
                TextBox txb = (TextBox)sender;
                // The conditions stop at the first one that fails: text that is not hex sends
                // nothing, and a failed write skips the read-back. For example, typing 1A2B in the
                // column headed 10 (Tag 5) on page 2 writes 0x1A2B to word address 2 * 32 + 5 =
                // 69, then reads the page at word address 64.
                if (e.Key == Key.Enter && txb.DataContext is EepromPage row
                    && ushort.TryParse(txb.Text, NumberStyles.HexNumber, null, out ushort value)
                    && await _cdx.EepromReadOrWrite(EVM_CODE.WRITE_WORD, (ushort)(row.Page * 32 + (int)txb.Tag), value)
                    && await _cdx.EepromReadOrWrite(EVM_CODE.READ_PAGE, (ushort)(row.Page * 32)))
                {
                    // The row is rebuilt from the page just read back, so the grid shows what the
                    // drive now holds, not what was typed.
                    lsPage[lsPage.IndexOf(row)] = PageRow(row.Page);
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (dataGrid.SelectedIndex < 0) return;
            DataGridTemplateColumn TmpDGTC = dataGrid.Columns[4] as DataGridTemplateColumn;
            FrameworkElement FE = TmpDGTC.GetCellContent(dataGrid.Items[dataGrid.SelectedIndex]);
            Grid TmpGrid = TmpDGTC.CellTemplate.FindName("address", FE) as Grid;
            if (TmpGrid != null)
            {

                TextBox TmpTxB = TmpGrid.Children[0] as TextBox;

                MessageBox.Show(TmpTxB.Text);

            }
        }

        /// <summary>
        /// 选中列选框修改所有行列选框状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            ChangeIsChecked((sender as CheckBox).IsChecked.Value);
        }
        /// <summary>
        /// 设置列选框状态
        /// </summary>
        /// <param name="value"></param>
        private void ChangeIsChecked(bool value)
        {
            for (int i = 0; i < dataGrid.Items.Count; i++)
            {
                DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                if (row != null)
                {
                    FrameworkElement element = dataGrid.Columns[0].GetCellContent(row);
                    if (element != null)
                    {
                        CheckBox ch = element as CheckBox;
                        if (ch.IsChecked.Value != value)
                        {
                            ch.IsChecked = value;
                        }
                    }
                }
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //逐页读取(每页32字，命令地址按字计，最多2048页)，直到驱动器不再应答或窗口关闭；表中地址按字节，与列头0~62一致
            dataGrid.ItemsSource = lsPage;
            // Reads at most 2048 pages; the loop also ends once the window is closed (IsLoaded
            // false), so a close during reading stops further requests.
            for (int page = 0; page < 2048 && IsLoaded; page++)
            {
                // The address is counted in words, so page 3 is requested at 96; the first failed
                // read ends the table.
                if (!await _cdx.EepromReadOrWrite(EVM_CODE.READ_PAGE, (ushort)(page * 32)))
                {
                    break;
                }

                lsPage.Add(PageRow(page));
            }
        }

        /// <summary>
        /// 由刚读到的一页(Data.EEPROM)生成表中的一行
        /// </summary>
        private EepromPage PageRow(int page)
        {
            // The displayed address is in bytes, two per word: page 3 gives 0x00C0.
            EepromPage row = new() { Page = page, Address = string.Format("0x{0:X4}", page * 64) };
            byte[] buf = _cdx.Data.EEPROM.ToArray();
            // Expects at most 64 bytes, one array slot per word; an odd trailing byte is ignored.
            // BitConverter uses the machine's byte order, little-endian on x86/x64, so bytes 0x34,
            // 0x12 give 0x1234, shown as "1234" and "4660".
            for (int i = 0; i < buf.Length / 2; i++)
            {
                ushort value = BitConverter.ToUInt16(buf, i * 2);
                row.sValue0[i] = value.ToString("X4");
                row.sValue1[i] = value.ToString();
            }
            return row;
        }

        private void MenuBtn_Click(object sender, RoutedEventArgs e)
        {

            if (!(sender is MenuItem))
            {
                return;
            }


        }

        private void trv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {

        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Gives focus back to the main window once this one closes.
            Owner.Activate();
        }
    }

    /// <summary>
    /// EEPROM的一页：页号、起始字节地址，以及32个字的十六进制和十进制显示
    /// </summary>
    public class EepromPage
    {
        public int Page { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Both arrays hold 32 entries to match the 32 value columns; sValue0 holds four-digit hex
        /// and sValue1 holds decimal.
        /// </summary>
        public string[] sValue0 { get; set; } = new string[32];
        public string[] sValue1 { get; set; } = new string[32];
    }
}
