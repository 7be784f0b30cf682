/*
 * Lists the drive's fault codes by group and, when the drive is online, lets the user read and
 * change each code's group and reset mode. Offline, the constructor loads codes from a local
 * database table; online, it reads the whole fault configuration from the drive. Successful reads,
 * writes and imports end in BindingGroupToButton. That method rebuilds the All button and group
 * buttons 0 to 7, each carrying its filtered list in Tag, and shows the group held in btnNow
 * again. A successful write is followed by a read-back before the rebuild.
 */
using DorveDor;
using static DorveDor.Database;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DriveMaster
{
    /// <summary>
    /// WinErrCode.xaml 的交互逻辑
    /// </summary>
    public partial class WinErrCode : System.Windows.Window
    {
        #region Private 成员变量
        // 规包对象
        private DorveDor _cdx;

        // 搜索出来的记录集
        List<string> sList = new List<string>();

        // 错误代码List
        List<ErrorCode> ImpErr = new List<ErrorCode>();

        // 组按钮
        Button btnNow = null;

        // 轴号
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;


        // 日志对象
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Private 成员变量

        /// <summary>
        /// 构造函数
        /// </summary>
        public WinErrCode(DorveDor mcdx)
        {
            InitializeComponent();

            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;

            // Axis is zero-based, so the title adds 1: Axis 0 is shown as axis 1.
            this.Title = Properties.Resources.故障代码查询 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";


            // 为离线状态时则显示供查询的错误代码
            if (!_cdx.isDriveProOnLine)
            {
                string verErrTab = "V1.0.0.0_Enum_Error";
                verErrTab = Database.Database_GetMaxVerTableName(_cdx, "_Enum_Error");
                // The hard-coded name is the fallback when no table name comes back.
                if (verErrTab == "")
                {
                    verErrTab = "V1.0.0.0_Enum_Error";
                }
                _cdx.Data.lsVer[9].LocalDataBaseVerion = verErrTab.Substring(0, 8);

                // Fills _cdx.Data.Error from the chosen table, and the group buttons are built
                // from that list.
                Database.Database_GetErrorCode(_cdx, verErrTab, ref _cdx.Data.Error);

                BindingGroupToButton();

                // Offline, these three buttons are hidden; search, grouping and import stay
                // available.
                this.btnExport.Visibility = Visibility.Hidden;
                this.btnResetCfg.Visibility = Visibility.Hidden;
                btnReadAll.Visibility = Visibility.Hidden;
            }
            else //在线状态则为驱动器的错误设置界面
            {
                // 读取故障配置
                this.btnReadAll_Click(btnReadAll, null);
            }
        }

        /// <summary>
        /// 绑定Data组为按钮
        /// </summary>
        private void BindingGroupToButton()
        {
            //所有错误信息
            this.spGroup.Children.Clear();
            // Codes with Number 0 or less are left out of the All list and every group list.
            IEnumerable<ErrorCode> allgroup = _cdx.Data.Error.Where(v => v.Number > 0);
            List<ErrorCode> aerrs = new List<ErrorCode>();
            foreach (var item in allgroup)
            {
                aerrs.Add(item);
            }

            // The All button is named "btnGroup", and btnImport_Click finds it by this name, so
            // the two must match.
            Button allbtn = new Button()
            {
                Name = "btnGroup",
                Content = "All",
                Foreground = Brushes.Purple,
                Width = 80,
                Height = 25,
                Margin = new Thickness(5),
            };
            allbtn.Tag = aerrs;
            allbtn.Click += btnGroup_Click;
            this.spGroup.Children.Add(allbtn);
            // btnNow is set only on the first build; later rebuilds keep whichever button was
            // clicked last.
            if (btnNow==null)
            {
                btnNow = allbtn;
            }
            // 生成分组的内容，数据分到每个新List里
            for (int i = 0; i <= 7; i++)
            {
                var oOriErr = _cdx.Data.Error.Where(v => v.Group == i).Where(v => v.Number > 0);
                List<ErrorCode> aerrs1 = new List<ErrorCode>();
                foreach (var item in oOriErr)
                {
                    aerrs1.Add(item);
                }
                // 生成按钮们
                Button btn = new Button()
                {
                    Name = "btnGroup" + i.ToString(),
                    Content = string.Format(Properties.Resources.第_0_组, i),
                    Foreground = Brushes.Sienna,
                    Width = 80,
                    Height = 25,
                    Margin = new Thickness(5),
                };
                btn.Tag = aerrs1;
                btn.Click += btnGroup_Click;
                this.spGroup.Children.Add(btn);
                // A rebuild creates new buttons and lists, so the button held in btnNow is no
                // longer in the panel. Copying the fresh list into its Tag, matched by name such
                // as "btnGroup3", makes the final click show current data for that group.
                if (btnNow.Name == btn.Name)
                {
                    btnNow.Tag = btn.Tag;
                }

            }

            btnGroup_Click(btnNow, null);
        }

        private void btnGroup_Click(object sender, RoutedEventArgs e)
        {
            Button btnGroup = sender as Button;
            if (btnGroup == null) return;
            if (btnGroup.Tag is List<ErrorCode>)
            {
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);
                // Clearing first makes the grid re-read its items even when the same list is
                // assigned again.
                this.dtgError.ItemsSource = null;
                dtgError.ItemsSource = btnGroup.Tag as List<ErrorCode>;
                System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);
                // Remembered so that BindingGroupToButton can return to this group after a
                // rebuild.
                btnNow = btnGroup;
            }
        }

        /// <summary>
        /// 读取单个错误设置
        /// </summary>
        async private void dtgError_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click does nothing offline, since every step here talks to the drive.
            if (this._cdx.isDriveProOnLine)
            {
                bool sta = false;
                DataGrid dtg = e.Source as DataGrid;
                if (dtg == null) 
                    return;
                // Nothing is sent unless a column is current and the selected item is an
                // ErrorCode.
                if (dtg.CurrentColumn == null)
                {
                    return;
                }

                ErrorCode err = (ErrorCode)dtg.SelectedItem;
                if (err == null)
                {
                    return;
                }

                // On failure, the status label shows _cdx.LastRxStatus instead of a success
                // message.
                sta = await this._cdx.AlarmConfig(ALARM_CFG_RW.READ, err.Number, ALARM_CFG_RESETSTA.不可复位故障, 0, 1, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                labStatus.Content = sta ? DriveMaster.Properties.Resources.读取成功 : this._cdx.LastRxStatus;

                WinErrCfg errcfg = new WinErrCfg(err);
                errcfg.ShowDialog();
                // Only an OK result writes anything. The new group and reset mode come from
                // errcfg.errcode, and the read-back and the rebuild each run only if the step
                // before succeeded.
                if (errcfg.DialogResult==true)
                {
                    sta = await this._cdx.AlarmConfig(ALARM_CFG_RW.WRITE, errcfg.errcode.Number, (ALARM_CFG_RESETSTA)errcfg.errcode.ProReset, (ushort)errcfg.errcode.Group, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                    labStatus.Content = sta ? DriveMaster.Properties.Resources.写入成功 : this._cdx.LastRxStatus;
                    if (sta) 
                    {
                        sta = await this._cdx.AlarmConfig(ALARM_CFG_RW.READ, err.Number, ALARM_CFG_RESETSTA.不可复位故障, 0, 1, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                    }

                    if (sta)
                    {
                        BindingGroupToButton();
                    }                    
                }
            }
            
        }

        /// <summary>
        /// 设置错误分组
        /// </summary>
        async private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                //配置错误分组
                ErrorCode err = this.dtgError.SelectedItem as ErrorCode;
                if (err == null) return;
                TextBox txt = sender as TextBox;
                ushort GroupNo = 0;
                // Text that is not a ushort, e.g. "-1" or "70000", turns red and sends nothing.
                if (!UInt16.TryParse(txt.Text, out GroupNo))
                {
                    txt.Foreground = Brushes.Red;
                    return;
                }

                bool sta = false;
                sta = await this._cdx.AlarmConfig(ALARM_CFG_RW.WRITE, err.Number, ALARM_CFG_RESETSTA.不可复位故障, (ushort)GroupNo, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                labStatus.Content = sta ? DriveMaster.Properties.Resources.写入成功 : this._cdx.LastRxStatus;

                if (sta)
                {
                    sta = await this._cdx.AlarmConfig(ALARM_CFG_RW.READ, err.Number, ALARM_CFG_RESETSTA.不可复位故障, 0, 1, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
                // Replaces the typed text with err.Group and colours it blue if that equals the
                // requested number, red otherwise; e.g. typing 9 when err.Group holds 2 shows a
                // red "2".
                txt.Text = err.Group.ToString();
                txt.Foreground = err.Group == GroupNo ? Brushes.Blue : Brushes.Red;
             
                if (sta)
                {
                    BindingGroupToButton();
                }
            }
        }

        /// <summary>
        /// 读取所有错误设置
        /// </summary>
        async private void btnReadAll_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Wait);
            // Reads the whole alarm configuration first, then the fault statistics in blocks of at
            // most 64 entries.
            bool sta = await this._cdx.ReadAllAlarmConfig();
            Logger.Info("Read All Alarm Config, " + this._cdx.LastRxStatus);
            ushort no = 1;
            ushort length = 60;
            ushort[] objData = new ushort[60];

            // 整64的部分
            int temint = (_cdx.Data.Error.Count - 1) / 64;
            int rem = (_cdx.Data.Error.Count - 1) % 64;
            for (int i = 0; i < (_cdx.Data.Error.Count - 1) / 64; i++)
            {
                sta = await this._cdx.Fault_StatisticsRead((ushort)(i * 64 + 1), 64, "", CommunicationProtocol.CommandPriorityLevel.Low);
            }
            // 余数不为0就多读1次
            if ((_cdx.Data.Error.Count - 1) % 64 != 0)
            {
                sta = await this._cdx.Fault_StatisticsRead((ushort)((_cdx.Data.Error.Count - 1) / 64 * 64 + 1), (ushort)((_cdx.Data.Error.Count - 1) % 64), "", CommunicationProtocol.CommandPriorityLevel.Low);
            }
            // Rebuilds the buttons after all reads, so the grid shows the refreshed configuration.
            BindingGroupToButton();
            System.Windows.Input.Mouse.SetCursor(System.Windows.Input.Cursors.Arrow);

        }

        #region searchbox
        private void txtFind_GotFocus(object sender, RoutedEventArgs e)
        {
            labFindTips.Visibility = Visibility.Collapsed;
        }

        private void txtFind_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtFind.Text == null || txtFind.Text.Length == 0)
            {
                labFindTips.Visibility = Visibility.Visible;
            }
        }
        private void txtFind_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnFind_Click(btnFind, null);
            }
        }
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            string find = txtFind.Text;
            bool b = false;
            bool c = false;
            bool d = false;
            // An empty query restores the full _cdx.Data.Error list.
            if (find == null || find.Length == 0)
            {
                this.dtgError.ItemsSource = null;
                dtgError.ItemsSource = _cdx.Data.Error;
            }
            else
            {
                List<ErrorCode> lalarm = new List<ErrorCode>();
                foreach (ErrorCode ac in _cdx.Data.Error)
                {
                    b = c = d = false;   // 每行重新判断，不沿用上一行的匹配结果
                    // Uses the same three-way match as the alarm search: number text, sIndex
                    // ignoring case, or Name[0] with case kept. Any one of them is enough.
                    if (ac.Number != 0)
                    {
                        b = ac.Number.ToString().Contains(find);
                    }
                    if (ac.sIndex != null)
                    {
                        c = ac.sIndex.ToUpper().Contains(find.ToUpper());
                    }
                    if (ac.Name[0] != null)
                    {
                        d = ac.Name[0].Contains(find);
                    }

                    if (b | c | d)
                    {
                        lalarm.Add(ac);
                    }
                }
                this.dtgError.ItemsSource = null;
                dtgError.ItemsSource = lalarm;
            }
        }
        #endregion searchbox

        /// <summary>
        /// 重置故障配置
        /// </summary>
        async private void btnResetCfg_Click(object sender, RoutedEventArgs e)
        {
            // On success, everything is read again so the grid shows the configuration after the
            // reset.
            bool sta = await this._cdx.EepromReadOrWrite(EVM_CODE.RESET_FAULT_CONFIG,0,0,0,"", CommunicationProtocol.CommandPriorityLevel.High);
            labStatus.Content = sta ?  DriveMaster.Properties.Resources.重置故障配置成功 : DriveMaster.Properties.Resources.重置故障配置失败 + this._cdx.LastRxStatus;
            if(sta)
            {
                this.btnReadAll_Click(btnReadAll, null);
            }
            
        }

        /// <summary>
        /// 导出错误组别
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export passes true as the first argument, where import passes false; ImpErr is
            // passed by reference in both.
            bool sta = Database.File_ErrCfgData(true, 0, ref ImpErr, _cdx);
        }

        /// <summary>
        /// 导入错误组别
        /// </summary>
        async private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Offline, the imported file replaces the displayed list and nothing is sent to a
            // drive.
            if (_cdx.isDriveProOnLine==false)
            {
                ImpErr.Clear();
                _cdx.Data.Error.Clear();
                // At this point Data.Error and ImpErr refer to one emptied list object.
                _cdx.Data.Error = ImpErr;
                spGroup.Children.Clear();
                dtgError.ItemsSource = null;
                bool sta = Database.File_ErrCfgData(false, 0, ref ImpErr, _cdx);
                BindingGroupToButton();
                if (spGroup.Children.Count > 0)
                {
                    Button btn = new Button();
                    // Clicks every group button in turn and then the All button, which was found
                    // by its name "btnGroup", so All is what ends up shown.
                    foreach (var item in spGroup.Children)
                    {
                        if (item is Button)
                        {
                            Button btnGroup = item as Button;
                            if (btnGroup.Name == "btnGroup")
                                btn = btnGroup;
                            btnGroup_Click(btnGroup, null);
                        }
                    }
                    btnGroup_Click(btn, null);
                }
                return;
            }
            string s1 = string.Empty;
            ImpErr.Clear();
            bool sta1 = Database.File_ErrCfgData(false, 0, ref ImpErr, _cdx);
         
            if (sta1)
            {
                // Pairs imported and current entries by position, not by Number, up to the shorter
                // list. Only entries whose group or reset mode differ are written.
                for (int i = 0; i < Math.Min(ImpErr.Count, _cdx.Data.Error.Count); i++)
                {
                    if (ImpErr[i].Group != _cdx.Data.Error[i].Group || ImpErr[i].ProReset != (int)_cdx.Data.Error[i].ProReset)
                    {

                        sta1 = await _cdx.AlarmConfig(ALARM_CFG_RW.WRITE, ImpErr[i].Number, (ALARM_CFG_RESETSTA)ImpErr[i].ProReset, (ushort)ImpErr[i].Group, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High);

                        labStatus.Content = sta1 ? DriveMaster.Properties.Resources.写入成功 : _cdx.LastRxStatus;
                        if (sta1)
                        {
                            sta1 = await _cdx.AlarmConfig(ALARM_CFG_RW.READ, ImpErr[i].Number, ALARM_CFG_RESETSTA.不可复位故障, 0, 1, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                        }
                        // Compared again after the write and read-back. An entry that still
                        // differs is added to the failure text as "number.[name]".
                        if (ImpErr[i].Group != _cdx.Data.Error[i].Group || ImpErr[i].ProReset != (int)_cdx.Data.Error[i].ProReset)
                        {
                            s1 = s1 + string.Format("{0}.[{1}] \r\n",ImpErr[i].Number,ImpErr[i].Name[0]);
                        }
                        
                    }
                }
                this.BindingGroupToButton();
                // A non-empty failure text lists the entries that could not be set; otherwise the
                // import is reported as successful.
                if (s1 != string.Empty)
                {
                    MessageBox.Show(DriveMaster.Properties.Resources.设置失败的参数如下 + s1, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show(DriveMaster.Properties.Resources.参数导入成功, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                }

            }
            else
            {
                // Reached when File_ErrCfgData returns false; no entries are written.
                MessageBox.Show(Properties.Res.Helper.参数导入失败, Properties.Resources.操作提示, MessageBoxButton.OK);
            }

        }
    }
}
