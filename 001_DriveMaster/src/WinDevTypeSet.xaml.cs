/*
 * Lets the user build a drive's device type code from eight combo boxes and write it to the drive
 * connected through _cdx. The constructor sets the title, gathers the boxes in order and calls
 * Init, which splits the stored device type into eight parts and preselects matching items.
 * Choosing a series refills the other seven boxes from the DType entry at the same index and
 * clears them, while other selection changes copy each chosen code into a label. The button joins
 * the labels into an 18-character code and sends it with IDWrite, then reports the result.
 */
#define CODE_ANALYSIS
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;

namespace DriveMaster
{
    /// <summary>
    /// WinDevTypeSet.xaml 的交互逻辑
    /// </summary>
    public partial class WinDevTypeSet : Window
    {
        #region 成员字段
        DorveDor _cdx;     //驱动器实例
        /// <summary>
        /// Holds the eight code parts in the same order as cbos; an entry stays null when its
        /// segment of the stored type fails the length checks.
        /// </summary>
        string[] subType = new string[8];
        System.Windows.Controls.ComboBox[] cbos;
        /// <summary>
        /// 初始化 设定窗体
        /// </summary>
        /// <param name="win">传递CDS7监视窗体</param>
        public WinDevTypeSet(MainWindow win,DorveDor mcdx)
        {
            InitializeComponent();
            Owner = win;
            _cdx = mcdx;
            // The axis is shown 1-based, so Axis 0 appears as 1.
            if (_cdx.isDriveProOnLine)
                Title = Properties.Resources.产品型号设置 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "]" + "[" + Res.Helper.轴号 + (_cdx.Axis + 1) + "]";
            else
                Title = Properties.Resources.产品型号设置 + "[" + Res.Helper.轴号 + "???]";

            // The order must match subType, because Init pairs cbos[i] with subType[i].
            cbos = new System.Windows.Controls.ComboBox[] { cboSeries, cboCurrent, cboVoltage, cboEncoder1, cboEncoder2, cboNetType, cboOption1, cboOption2 };

            Init();
        }
        private void Init()
        {
            // Fills subType before any box is searched, so Init can compare items against the
            // stored code.
            ConverToArray(_cdx.Data.Info.Connection.DeviceType, ref subType);
            //cboSeries
            foreach (var item in _cdx.Data.DType)
            {
                cboSeries.Items.Add(item.Series);
            }
            // Returns at the index < 0 check when no series is selected yet.
            cbo_DropDownClosed(cboSeries, null);

            foreach (string item in cboSeries.Items)
            {
                // Items are compared by the text before the first colon, so an item "X1:desc"
                // matches a stored part "X1".
                if (item.Split(':')[0] == subType[0])
                {
                    cboSeries.SelectedItem = item;
                    break;
                }
            }
            // Boxes 1 to 7 only have items after a series selection has set their ItemsSource in
            // cbo_DropDownClosed, so a series that was not matched leaves them unselected.
            for (int i = 1; i < cbos.Length; i++)
            {
                foreach (string item in cbos[i].Items)
                {
                    if (item.Split(':')[0] == subType[i])
                    {
                        cbos[i].SelectedItem = item;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Expects 18 characters in four dash-separated segments of 5, 4, 3 and 3 characters:
        /// 5+1+4+1+3+1+3 = 18. The second segment is split 3+1 and the third 2+1. The fourth is
        /// split into three single characters. A segment of the wrong length leaves its entries
        /// unchanged, and segments after the fourth are ignored.
        /// </summary>
        private void ConverToArray(string sdevType, ref string[] subType)
        {
            //18位
            if (sdevType.Length != 18)
                return;

            string[] strs = sdevType?.Trim(new char[] { '\0' }).Trim().Split('-');
            for (int i = 0; i < strs.Length; i++)
            {

                switch (i)
                {
                    case 0:
                        if (strs[i].Length == 5)
                            subType[0]  = strs[0];
                        break;
                    case 1:
                        if (strs[i].Length == 4)
                        {
                            subType[1] = strs[i].Substring(0, 3);
                            subType[2] = strs[i].Substring(3, 1);
                        }
                        break;
                    case 2:
                        if (strs[i].Length == 3)
                        {
                            subType[3] = strs[i].Substring(0, 2);
                            subType[4] = strs[i].Substring(2, 1);
                        }
                        break;
                    case 3:
                        if (strs[i].Length == 3)
                        {
                            subType[5] = strs[i].Substring(0, 1);
                            subType[6] = strs[i].Substring(1, 1);
                            subType[7] = strs[i].Substring(2, 1);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Splits the five dash-separated segments. The first is split 4+1, the second 3+1 and the
        /// third 2+1. The fourth (4 characters) and fifth (3 characters) are kept whole. Any
        /// segment of another length leaves its entries unchanged.
        /// </summary>
        void ConverToArrayCDRA(string sdevType, ref string[] subType)
        {
            //19位
            if (sdevType.Length != 19)
                return;
            string[] strs = sdevType.Split('-');
            for (int i = 0; i < strs.Length; i++)
            {

                switch (i)
                {
                    case 0:// MR-J5-
                        if (strs[i].Length == 5)
                        {
                            subType[0] = strs[0].Substring(0, 4);
                            subType[1] = strs[0].Substring(4, 1);
                        }
                        break;
                    case 1://10B-
                        if (strs[i].Length == 4)
                        {
                            subType[2] = strs[i].Substring(0, 3);
                            subType[3] = strs[i].Substring(3, 1);
                        }
                        break;
                    case 2://G1-
                        if (strs[i].Length == 3)
                        {
                            subType[4] = strs[i].Substring(0, 2);
                            subType[5] = strs[i].Substring(2, 1);
                        }
                        break;
                    case 3://1T-
                        if (strs[i].Length == 4)
                            subType[6] = strs[i];
                        break;
                    case 4://000
                        if (strs[i].Length == 3)
                            subType[7] = strs[i];
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
        #region UI响应方法
        async void Btn_Click(object sender, RoutedEventArgs e)
        {
            string str = string.Empty;
            // With part lengths 5, 3, 1, 2, 1, 1, 1, 1 this gives 5+1+4+1+3+1+3 = 18 characters,
            // the layout ConverToArray reads back.
            str = string.Format("{0}-{1}{2}-{3}{4}-{5}{6}{7}", labSeries.Content, labCurrent.Content, labVoltage.Content, labEncoder1.Content, labEncoder2.Content, labNetType.Content, labOption1.Content, labOption2.Content);
            // An empty or null label shortens the string, and a longer code lengthens it, so both
            // stop here with a warning instead of being written.
            if (str.Length != 18)
            {
                MessageBox.Show(Properties.Resources.设备型号存在空项_请核查信息是否无误, Properties.Resources.操作提示, MessageBoxButton.OK);
                return;
            }

            // Writes the code as the DEV_TYPE ID item at high priority, using Num_Private of the
            // first ID database map entry; the awaited bool selects the success or failure text.
            bool sta = await _cdx.IDWrite(global::DorveDor.Enums.ID_WR_CODE.DEV_TYPE, _cdx.Data.lstIDDatabaseMap[0].Num_Private, str, "", CommunicationProtocol.CommandPriorityLevel.High);
            str = sta ? Properties.Resources.成功 : Properties.Resources.失败;
            MessageBox.Show(Properties.Resources.设备类型设置 + str, Properties.Resources.操作提示, MessageBoxButton.OK);
        }
        //下拉框需要同时更新数据
        void cbo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes reuse the drop-down logic, so series reloads and label updates
            // happen either way.
            cbo_DropDownClosed(sender, null);
        }
        void cbo_DropDownClosed(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Controls.ComboBox cbo))
                return;
            int index = 0;
            // Branches on the control's name, so all boxes can share this handler.
            switch (cbo.Name)
            {
                case nameof(cboSeries):
                    index = cboSeries.SelectedIndex;
                    if (index < 0)
                        return;

                    // The series index can be used as a DType index because Init added the series
                    // items in DType order.
                    cboCurrent.ItemsSource = _cdx.Data.DType[index].Current;
                    cboVoltage.ItemsSource = _cdx.Data.DType[index].Voltage;
                    cboEncoder1.ItemsSource = _cdx.Data.DType[index].Encoder1;
                    cboEncoder2.ItemsSource = _cdx.Data.DType[index].Encoder2;
                    cboNetType.ItemsSource = _cdx.Data.DType[index].NetType;
                    cboOption1.ItemsSource = _cdx.Data.DType[index].Option1;
                    cboOption2.ItemsSource = _cdx.Data.DType[index].Option2;

                    // Clears the dependent selections and labels so codes from a previous series
                    // are never combined with the new one.
                    cboCurrent.SelectedValue = null;
                    cboVoltage.SelectedValue = null;
                    cboEncoder1.SelectedValue = null;
                    cboEncoder2.SelectedValue = null;
                    cboNetType.SelectedValue = null;
                    cboOption1.SelectedValue = null;
                    cboOption2.SelectedValue = null;

                    labCurrent.Content = "";
                    labVoltage.Content = "";
                    labEncoder1.Content = "";
                    labEncoder2.Content = "";
                    labNetType.Content = "";
                    labOption1.Content = "";
                    labOption2.Content = "";
                    return;

                // For the first series, encoder 2 depends on encoder 1. Index 0 of encoder 1
                // offers every encoder 2 entry from index 1 onward. Any other index, including -1
                // when nothing is selected, offers only entry 0.
                case nameof(cboEncoder1):
                    //cdsⅡIp和A系列编码器搭配专属
                    if (cboSeries.SelectedIndex == 0)
                    {
                        var list = new System.Collections.Generic.List<string>();

                        if (cboEncoder1.SelectedIndex != 0)
                            list.Add(_cdx.Data.DType[0].Encoder2[0]);
                        else
                        {
                            for (index = 1; index < _cdx.Data.DType[0].Encoder2.Count; index++)
                            {
                                list.Add(_cdx.Data.DType[0].Encoder2[index]);

                            }
                        }
                        cboEncoder2.ItemsSource = list;
                        cboEncoder2.SelectedValue = null;
                    }

                    // Returns without running the label refresh below.
                    return;
                default:
                    break;
            }
            //从第1位开始，检测cboBox是否有选中项，有则组成字符串
            labSeries.Content = cboSeries.SelectedValue?.ToString().Split(':')[0];
            // A box with no selection leaves its label null, which later makes the joined code too
            // short to write.
            labCurrent.Content = cboCurrent.SelectedValue?.ToString().Split(':')[0];
            labVoltage.Content = cboVoltage.SelectedValue?.ToString().Split(':')[0];
            labEncoder1.Content = cboEncoder1.SelectedValue?.ToString().Split(':')[0];
            labEncoder2.Content = cboEncoder2.SelectedValue?.ToString().Split(':')[0];
            labNetType.Content = cboNetType.SelectedValue?.ToString().Split(':')[0];
            labOption1.Content = cboOption1.SelectedValue?.ToString().Split(':')[0];
            labOption2.Content = cboOption2.SelectedValue?.ToString().Split(':')[0];
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            // Brings the owner window back to the front once this dialog closes.
            this.Owner.Activate();
        }
        
        #endregion

    }
}
