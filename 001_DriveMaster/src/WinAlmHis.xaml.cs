/*
 * Shows one drive axis's current faults, fault history, alarms and detailed fault records as a
 * tree, and lets the user clear parts of that history. The constructor sets the title from the
 * shared DorveDor instance and calls AddGroup. AddGroup rebuilds the whole tree from the fault
 * data that instance holds, binding each node to that data. SetNodeExpandedState then expands the
 * roots. A right-click on a clearable root shows the context menu. A menu click clears the chosen
 * history on the device, re-reads all four categories and calls AddGroup again so the tree matches
 * the new data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static DorveDor.Enums;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace DriveMaster
{
    ///<summary>
    ///Interaction logic for WinAlmHis.xaml
    ///</summary>
    public partial class WinAlmHis : Window
    {
        /// <summary>
        /// 接口文件实例化
        /// </summary>
        private DorveDor _cdx;

        ///<summary>
        ///WinAlmHis
        ///</summary>
        public WinAlmHis(DorveDor mcdx)
        {
            InitializeComponent();

            //窗口标题
            _cdx = mcdx;

            // Axis is zero-based, so it is shown plus one: online with Axis 0, the title ends in
            // "[remark text] [轴号1]". Offline, "???" stands in for the axis.
            if (_cdx.isDriveProOnLine) Title = Properties.Resources._历史故障 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else Title = Properties.Resources._历史故障 + " [" + Properties.Res.Helper.轴号 + "???]";

            AddGroup();
        }

        public void AddGroup()
        {
            // Clearing first lets AddGroup run again after a clear without adding the roots twice.
            trvAlmHis.Items.Clear();

            // 定义树的根节点名称
            string[] strG = { Properties.Resources.当前故障0, Properties.Resources.历史故障代码, Properties.Resources.当前告警, Properties.Resources.详细历史故障记录 };

            TreeViewItem tviParent, tviChild;

            // Add root nodes
            for (int strGIndex = 0; strGIndex < strG.Length; strGIndex++)
            {
                // Each root gets its text from strG at the same index the switch below uses, so
                // the two orders must stay in step.
                tviParent = new TreeViewItem { Header = strG[strGIndex], Margin = new Thickness(5, 2, 2, 2), Foreground = Brushes.DarkBlue, FontWeight = FontWeights.Bold };

                var count = 0;

                switch (strGIndex)
                {
                    case 0:
                        // ParentNode控制绑定玩以后添加子Node
                        for (count = 0; count < 16; count++)
                        {
                            // Slots holding a zero code are skipped. With codes only in slots 0
                            // and 3, two children appear, bound to Desc[0] and Desc[3].
                            if (_cdx.Data.AF.curFault.NO[count] != 0)
                            {
                                var textBlock = new TextBlock { Margin = new Thickness(2) };

                                tviChild = new TreeViewItem { Header = textBlock, FontWeight = FontWeights.Normal };
                                // The path is resolved against the DataContext set on the child,
                                // so the text follows the fault object's Desc values.
                                textBlock.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(string.Format("Desc[{0}]", count)));

                                tviChild.DataContext = _cdx.Data.AF.curFault;
                                tviParent.Items.Add(tviChild);
                            }
                        }
                        // The right-click handler matches this Tag when it decides whether to show
                        // the menu.
                        tviParent.Tag = "当前故障";
                        break;

                    case 1:
                        // ParentNode控制绑定玩以后添加子Node
                        for (count = 0; count < 16; count++)
                        {
                            if (_cdx.Data.AF.hisFault.NO[count] != 0)
                            {
                                var textBlock = new TextBlock { Margin = new Thickness(2) };

                                tviChild = new TreeViewItem { Header = textBlock, FontWeight = FontWeights.Normal };
                                textBlock.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(string.Format("Desc[{0}]", count)));

                                tviChild.DataContext = _cdx.Data.AF.hisFault;
                                tviParent.Items.Add(tviChild);
                            }
                        }
                        tviParent.Tag = "历史故障代码";
                        break;

                    case 2:
                        // ParentNode控制绑定玩以后添加子Node
                        for (count = 0; count < 16; count++)
                        {
                            if (_cdx.Data.AF.hisAlarm.NO[count] != 0)
                            {
                                var textBlock = new TextBlock { Margin = new Thickness(2) };

                                tviChild = new TreeViewItem { Header = textBlock, FontWeight = FontWeights.Normal };
                                textBlock.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(string.Format("Desc[{0}]", count)));

                                tviChild.DataContext = _cdx.Data.AF.hisAlarm;
                                tviParent.Items.Add(tviChild);
                            }
                        }
                        // The right-click handler matches no case for this tag, so right-clicking
                        // this root leaves the menu as it is.
                        tviParent.Tag = "当前历史告警";
                        break;

                    case 3:
                        // ParentNode控制绑定玩以后添加子Node
                        for (count = 0; count < 16; count++)
                        {
                            // All 16 records get a node even when empty. The header number is
                            // one-based, so record index 0 shows as 1.
                            var textBlock = new TextBlock { Text = string.Format(Properties.Resources.历史故障记录_0, count + 1), Margin = new Thickness(2) };

                            tviChild = new TreeViewItem { Header = textBlock, FontWeight = FontWeights.Normal };

                            for (var countIn = 0; countIn < 16; countIn++)
                            {
                                // Entries Collapsed at build time are never added. Added entries
                                // also bind Visibility, so they hide if their flag later becomes
                                // Collapsed.
                                if (_cdx.Data.AF.Details[count].IsVisible[countIn] == Visibility.Collapsed) continue;
                                var tviChildIn = new TreeViewItem();
                                tviChildIn.SetBinding(TreeViewItem.HeaderProperty, new System.Windows.Data.Binding(string.Format("Desc[{0}]", countIn)));
                                tviChildIn.SetBinding(TreeViewItem.VisibilityProperty, new System.Windows.Data.Binding(string.Format("IsVisible[{0}]", countIn)));
                                tviChild.Items.Add(tviChildIn);
                            }

                            // The four A1–A4 rows are added only when at least one entry is
                            // Visible. A record whose flags are all Hidden or Collapsed gets no
                            // extra rows.
                            if (_cdx.Data.AF.Details[count].IsVisible.Where(x => x == Visibility.Visible).ToList().Count > 0)
                            {
                                var tviChildIn = new TreeViewItem();
                                tviChildIn.SetBinding(TreeViewItem.HeaderProperty, new System.Windows.Data.Binding("A1"));
                                tviChild.Items.Add(tviChildIn);
                                tviChildIn = new TreeViewItem();
                                tviChildIn.SetBinding(TreeViewItem.HeaderProperty, new System.Windows.Data.Binding("A2"));
                                tviChild.Items.Add(tviChildIn);
                                tviChildIn = new TreeViewItem();
                                tviChildIn.SetBinding(TreeViewItem.HeaderProperty, new System.Windows.Data.Binding("A3"));
                                tviChild.Items.Add(tviChildIn);
                                tviChildIn = new TreeViewItem();
                                tviChildIn.SetBinding(TreeViewItem.HeaderProperty, new System.Windows.Data.Binding("A4"));
                                tviChild.Items.Add(tviChildIn);
                            }

                            // Nested nodes inherit this DataContext, so their Desc, IsVisible and
                            // A1–A4 bindings all resolve against this record.
                            tviChild.DataContext = _cdx.Data.AF.Details[count];
                            tviParent.Items.Add(tviChild);
                        }
                        tviParent.Tag = "详细历史故障记录";
                        break;
                }

                // Add the root node
                trvAlmHis.Items.Add(tviParent);
            }

            // Expand all root nodes
            SetNodeExpandedState(trvAlmHis, true);
        }

        // 展开折叠节点递归用函数
        private void SetNodeExpandedState(ItemsControl control, bool expandNode)
        {
            // Walks the tree recursively and sets IsExpanded on every node that has children. Any
            // exception is swallowed, and nodes not yet reached keep their state.
            try
            {
                if (control != null)
                {
                    foreach (var item in control.Items)
                    {
                        // A null container ends the whole walk, not just this item, so later
                        // siblings are left unchanged.
                        var cnt = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                        if (cnt == null) return;
                        // The walk stops at the detailed-records root, matched by header text, so
                        // that root stays collapsed. Child headers are TextBlocks, so they never
                        // match this string.
                        if (cnt.Header.ToString() == Properties.Resources.详细历史故障记录) return;
                        if (cnt != null && cnt.HasItems)
                        {
                            cnt.IsExpanded = expandNode;

                            if (cnt != null && cnt.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                            {
                                // Forcing layout generates the child containers, so the recursive
                                // call can find them through ContainerFromItem.
                                cnt.UpdateLayout();
                            }
                            SetNodeExpandedState(cnt, expandNode);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void trvAlmHis_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void trvAlmHis_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (trvAlmHis.SelectedItem == null)
                return;

            // Child nodes carry no Tag, so only the two roots named below make the menu visible.
            // Any other selection leaves its visibility unchanged.
            switch (((System.Windows.Controls.TreeViewItem)trvAlmHis.SelectedItem).Tag as string)
            {
                case "历史故障代码":
                    menu.Visibility = Visibility.Visible;
                    break;

                case "详细历史故障记录":
                    menu.Visibility = Visibility.Visible;
                    break;

                default:
                    break;
            }
        }

        private async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            if (item == null) return;

            // All three flags start FALSE, and the menu item's name sets exactly one of them to
            // TRUE. An unknown name returns before any device call.
            var hisErr = ALM_CLR_CODE.FALSE;
            var detHisErr = ALM_CLR_CODE.FALSE;
            var errNum = ALM_CLR_CODE.FALSE;

            switch (item.Name)
            {
                case "mnuBtn0":
                    hisErr = ALM_CLR_CODE.TRUE;
                    break;

                case "mnuBtn1":
                    detHisErr = ALM_CLR_CODE.TRUE;
                    break;

                case "mnuBtn2":
                    errNum = ALM_CLR_CODE.TRUE;
                    break;

                default:
                    return;
            }

            // 历史故障清除
            var sta = await _cdx.AlarmHistoryClear(hisErr, detHisErr, errNum);
            // The message is the menu item's header followed by the success or failure text.
            System.Windows.MessageBox.Show(item.Header + (sta ? Properties.Resources.成功 : Properties.Resources.失败), Properties.Resources.操作提示, MessageBoxButton.OK);

            //查询详细历史故障记录
            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_DET_HIS_FAULT, false);

            //查询历史告警代码
            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_HIS_ALARM, false);

            //查询历史故障代码
            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_HIS_FAULT, false);

            //查询当前故障(当前告警)代码
            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_CUR_FAULT, false);

            // The rebuild runs only after all four reads, so the tree shows the refreshed data.
            AddGroup();
        }
    }
}
