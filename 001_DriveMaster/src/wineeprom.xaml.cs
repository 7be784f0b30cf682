using static CommunicationProtocol;
using static DorveDor.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;

namespace DriveMaster
{
    public partial class WinEEPROM : Window
    {
        public WinEEPROM(MainWindow win)
        {
            InitializeComponent();
            Owner = win;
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

            for (int i = 0; i <= 32 - 1; i += 1)
            {
                DataGridTemplateColumn TmpColumn = new() { Header = string.Format("{0}", i * 2), Width = 60 };

                DataTemplate TmpDataTemplate = new();
                FrameworkElementFactory TmpFEFSP = new(typeof(StackPanel));
                TmpFEFSP.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);

                FrameworkElementFactory TmpFEFTxb = new(typeof(TextBox));
                Binding TmpBind = new("sValue0[i]");

                TmpFEFTxb.SetBinding(TextBox.TextProperty, TmpBind);
                TmpFEFTxb.AddHandler(PreviewKeyDownEvent, new KeyEventHandler(txbValue_PreviewKeyDown));
                TmpFEFTxb.SetValue(Grid.RowProperty, 0);

                FrameworkElementFactory TmpFEFLab = new(typeof(Label));
                TmpBind = new Binding("sValue1[i]");
                TmpFEFLab.SetValue(Grid.RowProperty, 1);

                TmpFEFSP.AppendChild(TmpFEFTxb);
                TmpFEFSP.AppendChild(TmpFEFLab);
                TmpDataTemplate.VisualTree = TmpFEFSP;

                TmpColumn.CellTemplate = TmpDataTemplate;
                dataGrid.Columns.Add(TmpColumn);
            }
        }

        private void txbValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox)
            {
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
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

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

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
            Owner.Activate();
        }
    }
}
