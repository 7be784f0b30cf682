/*
 * Shows the drive's identification parameters in a grid and lets the user filter them by group and
 * re-read them. The constructor sets the title, reads every entry from address 0, binds the grid
 * to the shared PrmIdent collection and fills the group combo. The combo has one label per
 * PRM_IDENTIFY_GROUP name. Closing the drop-down rebinds the grid to either the full collection or
 * a filtered list. Double-clicking a row re-reads that one entry, and the read-all button re-reads
 * every entry; both then show the last receive status and response time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static DorveDor.Enums;
using System.Diagnostics.CodeAnalysis;
using static DorveDor.Property;
using static CommunicationProtocol;
using System.Collections.Generic;

namespace DriveMaster
{
    ///<summary>
    ///Interaction logic for WinPrmIdentify.xaml
    ///</summary>
    public partial class WinPrmIdentify : System.Windows.Window
    {
        /// <summary>
        /// 接口文件实例化
        /// </summary>
        private DorveDor _cdx;

        ///<summary>
        ///WinPrmIdentify
        ///</summary>
        public WinPrmIdentify(DorveDor mcdx)
        {
            InitializeComponent();

            //窗口标题
            _cdx = mcdx;

            if (_cdx.isDriveProOnLine) Title = Properties.Res.Helper.伺服参数读取 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else Title = Properties.Res.Helper.伺服参数读取 + " [" + Properties.Res.Helper.轴号 + "???]";

            // 执行读取
            var t = _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, _cdx.Data.PrmIdent.Count);

            // The grid shows the shared collection itself, so the reads update the same objects it
            // displays.
            dtgPrmIdent.ItemsSource = _cdx.Data.PrmIdent;

            //根据枚举信息有多少行，加多少行
            string[] strPrmIdentify = Enum.GetNames(typeof(PRM_IDENTIFY_GROUP));
            // One combo entry is added per enum name, in declaration order, so combo indices
            // follow the enum's order.
            for (int count = 0; count < strPrmIdentify.Length; count++)
            {
                StackPanel spnl = new StackPanel()
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal ,
                };

                // Enum names with no case in the switch get an empty label.
                var str = SwitchPRM_IDENTIFY_GROUP4MultiLanguage(strPrmIdentify[count]);

                Label lbl1 = new Label()
                {
                    Content = str,
                    Padding = new Thickness(5, 2, 2, 2),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center
                };

                spnl.Children.Add(lbl1);

                cboGroup.Items.Add(spnl);
            }

            cboGroup.SelectedIndex = 0;

            cboGroup.DropDownClosed += CboGroup_DropDownClosed;
        }

        private string SwitchPRM_IDENTIFY_GROUP4MultiLanguage(string v)
        {
            string str = "";

            switch (v)
            {
                case "所有":
                    str = Properties.Res.Helper.所有;
                    break;

                case "辨识命令":
                    str = Properties.Res.Helper.辨识命令;
                    break;

                case "辨识参数":
                    str = Properties.Res.Helper.辨识参数;
                    break;

                case "辨识状态":
                    str = Properties.Res.Helper.辨识状态;
                    break;

                case "辨识数据":
                    str = Properties.Res.Helper.辨识数据;
                    break;

                default:
                    break;
            }

            return str;
        }

        private void CboGroup_DropDownClosed(object sender, EventArgs e)
        {
            // The selected entry's label text becomes the filter key below.
            StackPanel j = cboGroup.Items[(cboGroup.SelectedIndex)] as StackPanel;
            Label k = j.Children[0] as Label;

            // 选择到所有
            if (cboGroup.SelectedIndex == 0)
            {
                // Clearing ItemsSource before re-assigning makes the grid rebind even when the
                // same collection is set again.
                dtgPrmIdent.ItemsSource = null;
                dtgPrmIdent.ItemsSource = _cdx.Data.PrmIdent;
            }
            else
            {
                List<ParameterIdentify> lst = new List<ParameterIdentify>();

                for (int i = 0; i < _cdx.Data.PrmIdent.Count; i++)
                {
                    // Rows match only when Group holds exactly the same string as the label in the
                    // current language.
                    if (_cdx.Data.PrmIdent[i].Group == k.Content.ToString())
                    {
                        lst.Add(_cdx.Data.PrmIdent[i]);
                    }
                }

                dtgPrmIdent.ItemsSource = null;
                // The filtered list is new but holds the same objects as PrmIdent, so later reads
                // still update what it shows.
                dtgPrmIdent.ItemsSource = lst;
            }
        }

        private void dtgPrmIdent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var senderTemp = e.Source as DataGrid;
            if (senderTemp == null) return;

            // Only a double-click that leaves a current column and a selected row triggers a read.
            if (senderTemp.CurrentColumn == null) return;

            var curItem = (ParameterIdentify)dtgPrmIdent.SelectedItem;

            if (curItem == null) return;

            // 执行读取
            var v = _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, curItem.Address, 1);
            // The read covers only the clicked entry: its address, with a count of 1.
            sbiStatus.Content = String.Format(Properties.Resources.读取_0_响应时间_1_ms, _cdx.LastRxStatus, _cdx.LogCOM.ResponseTime);
        }

        private void btnReadAll_Click(object sender, RoutedEventArgs e)
        {
            // 执行读取
            var v = _cdx.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, _cdx.Data.PrmIdent.Count);
            // Reads from address 0 for as many entries as the collection holds, then shows the
            // status of that transfer.
            sbiStatus.Content = String.Format(Properties.Resources.读取_0_响应时间_1_ms, _cdx.LastRxStatus, _cdx.LogCOM.ResponseTime);
        }
    }
}
