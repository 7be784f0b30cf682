/*
 * Shows one drive axis's servo parameters as a group tree beside a data grid, in two modes: online
 * from the parameter list held by the drive object, offline from a parameter file the user opens.
 * Picking a tree node puts that node's Tag list into SelectedItemSet, and UpdatedtgSvr binds the
 * grid to it after filtering by the access level _cdx.Prop. Edits go through OnLineServoSet, which
 * shows a settings dialog. Online it writes to the drive, reads the value back through ReadCurrent
 * and compares it using ValueTypeSwitch; offline it changes buf_servoParameterFile, which the save
 * buttons export. Each online window is registered in the main window's dicSvr under its axis
 * number, and that entry is removed on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using static DorveDor.Property;
using static DorveDor.Enums;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DriveMaster.Src.ServoParm;
using System.Windows.Media;
using static CommunicationProtocol;
using System.Diagnostics.CodeAnalysis;

namespace DriveMaster
{
    /// <summary>
    /// ServoParam.xaml 的交互逻辑
    /// </summary>
    public partial class WinServoParam : Window
    {
        /// <summary>
        /// Owner window. Its drive table dic_CDX, its per-axis window table dicSvr and its shared
        /// windows in win are used by the constructor, the axis switchers and the reset-default
        /// command.
        /// </summary>
        private readonly MainWindow _mainWin;
        /// <summary>
        /// Drive object behind every read, write, access-level check and tree build here; the
        /// constructor reads Axis and PortNumber from it in offline mode too, so it must not be
        /// null.
        /// </summary>
        private DorveDor _cdx = null;

        /// <summary>
        /// Single parameter picked in the tree. It is set to null when a group node is picked, and
        /// UpdatedtgSvr reselects it in the grid only if the access level allows it.
        /// </summary>
        private ServoParameter SelectedItem = new ServoParameter();
        /// <summary>
        /// List that the grid shows, taken from the Tag of the picked group node or of the picked
        /// parameter's parent. It starts empty, so the first UpdatedtgSvr call binds an empty list
        /// until a tree node is selected.
        /// </summary>
        private List<ServoParameter> SelectedItemSet = new List<ServoParameter>();

        /// <summary>
        /// Fixed at construction; decides whether edits reach the drive or only the offline file
        /// buffer, and whether Window_Loaded reads anything.
        /// </summary>
        bool b_isOnline = false;
        /// <summary>
        /// Header values filled by the file import: position 0 device name, 1 product type, 2
        /// parameter version, and an optional 3 used as an extra identifier.
        /// </summary>
        private List<string> lstDeviceNameAndProductType = new List<string>();
        /// <summary>
        /// Parameters loaded from an offline file. OnLineServoSet indexes it by Address, and
        /// btnSave and btnSaveAs export this same list.
        /// </summary>
        private List<ServoParameter> buf_servoParameterFile = new List<ServoParameter>();
        /// <summary>
        /// Axis and port number copied from the drive at construction; they do not follow later
        /// changes to _cdx.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;

        /// <summary>
        /// Path of the last file opened successfully. btnSave refuses to write while it is empty,
        /// and btnOpenFile shows it in the status bar.
        /// </summary>
        private string strOffLineFilePath = "";

        /// <summary>
        /// InitializeComponent has to run before any named control is touched. The tree and grid
        /// are built after the mode-specific visibility is set, and the first tree node is selected
        /// last, so the grid fills only once everything exists.
        /// </summary>
        public WinServoParam(MainWindow mainWin, DorveDor mcdx, bool isOnline)
        {
            this.InitializeComponent();
            this.Owner = mainWin;
            _mainWin = mainWin;
            this.b_isOnline = isOnline;

            // Label texts are assigned from resources in code and override whatever the markup
            // holds.
            lbProductType.Content = DriveMaster.Properties.Resources.产品型号0;
            lbDeviceNum.Content = DriveMaster.Properties.Resources.设备名称0;
            lbOpenFile.Content = DriveMaster.Properties.Res.Helper.打开;
            btnImportFile.Content = DriveMaster.Properties.Res.Helper.选择文件;
            mnuOperate.Header = DriveMaster.Properties.Resources.操作;

            _cdx = mcdx;

            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;

            // Offline mode hides the reset command, the import button and all version items, and
            // labels the save buttons; online mode instead hides the offline file panel.
            if (!b_isOnline)
            {
                mnuResetDefault.Visibility = Visibility.Collapsed;
                btnImportFile.Visibility = Visibility.Collapsed;
                Title = DriveMaster.Properties.Res.Helper.离线伺服参数;
                sbiServoParamVersionlb.Visibility = Visibility.Collapsed;
                sbiServoParamVersion.Visibility = Visibility.Collapsed;
                sbiDBServoParamVersionlb.Visibility = Visibility.Collapsed;
                sbiDBServoParamVersion.Visibility = Visibility.Collapsed;

                lbSaveAs.Content = DriveMaster.Properties.Res.Helper.另存为;
                lbSave.Content = DriveMaster.Properties.Res.Helper.保存;
            }
            else
            {
                spOffLineDisp.Visibility = Visibility.Collapsed;
                // Online title is the parameter caption, the drive's remark text and a one-based
                // axis number; for example Axis 0 shows as axis 1. When the drive reports it is
                // not online, the axis shows as "???".
                if (_cdx.isDriveProOnLine) Title = DriveMaster.Properties.Resources.伺服参数 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
                else Title = DriveMaster.Properties.Resources.伺服参数 + " [" + DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }

            // AddGroup rebuilds the tree from _cdx.Data.Svr. UpdatedtgSvr then binds the still
            // empty SelectedItemSet, so the grid stays empty until the first node is selected
            // below.
            AddGroup();
            UpdatedtgSvr();


            // Makes the file import button visible whenever the drive object reports it is not
            // online, whatever mode the window was opened in, which undoes the collapse in the
            // offline branch above.
            if (!_cdx.isDriveProOnLine) btnImportFile.Visibility = Visibility.Visible;
            // One combo entry per drive across every port. ID holds the inner dictionary key as
            // text, Name is the axis caption plus key + 1 (key 2 gives caption 3), and this
            // window's own axis is drawn blue.
            List<AxisSvr> source = new List<AxisSvr>();
            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> portAndDrive in _mainWin.dic_CDX)
            {
                foreach (KeyValuePair<int, DorveDor> drive in portAndDrive.Value)
                {
                    source.Add(new AxisSvr() { ID = drive.Key.ToString(), Name = DriveMaster.Properties.Res.Helper.轴 + (drive.Key + 1).ToString(), colorBrush = drive.Key == mcdx.Axis ? Brushes.Blue : Brushes.Black });
                }
            }
            cmbAxis.ItemsSource = source;
            // Selects only the first top-level node. That raises TrvServoParm_SelectedItemChanged,
            // which loads that group's list into the grid.
            foreach (TreeViewItem item in trvServoParm.Items)
            {
                item.IsSelected = true;
                break;
            }
        }

        /// <summary>
        /// Position of the last tree selection, written by TrvServoParm_SelectedItemChanged and
        /// read by Original_Value. A child index of 0 is treated as the group node itself.
        /// </summary>
        private int selectedGroupIndex = 0;
        private int selectedChildIndex = 0;
        public void Original_Value()
        {
            // Child index 0: walks the top-level nodes and selects the one at selectedGroupIndex,
            // which raises a normal selection change and refreshes the grid.
            if (selectedChildIndex == 0)
            {
                int a = 0;
                foreach (TreeViewItem item in trvServoParm.Items)
                {
                    if (selectedGroupIndex == a)
                    {
                        item.IsSelected = true;
                        break;
                    }
                    a++;
                }
            }
            else
            {
                // Otherwise it walks each group's children by position. The child that matches
                // both indexes is selected and its group expanded, so the restored row is visible
                // in the tree.
                int a = 0;
                foreach (TreeViewItem item in trvServoParm.Items)
                {
                    int i = 0;
                    bool isC = false;
                    foreach (TreeViewItem citem in item.Items)
                    {
                        if (selectedGroupIndex == a && selectedChildIndex == i)
                        {
                            citem.IsSelected = true;
                            isC = true;
                            break;
                        }
                        i++;
                    }
                    if (isC)
                    {
                        item.IsExpanded = true;
                        break;
                    }
                    a++;
                }
            }
        }
        /// <summary>
        /// Rebuilds the tree while keeping the selected top-level group by position. Only a
        /// selected group node is found here; if a child was selected, g stays 0 and the first
        /// group is selected again afterwards.
        /// </summary>
        public void RefreshData()
        {
            int a = 0;
            int g = 0;
            foreach (TreeViewItem item in trvServoParm.Items)
            {
                if (item.IsSelected)
                {
                    g = a;
                    break;
                }
                a++;
            }

            // AddGroup clears and recreates every TreeViewItem, so old node references are gone;
            // only the index g carries the selection across the rebuild.
            AddGroup();
            UpdatedtgSvr();

            a = 0;
            foreach (TreeViewItem item in trvServoParm.Items)
            {
                if (a == g)
                {
                    item.IsSelected = true;
                }
                a++;
            }
        }
        /// <summary>
        /// async void, so callers cannot await it; the read result is discarded and no status text
        /// is updated.
        /// </summary>
        public async void RefreshSvrData()
        {
            await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO);
        }
        /// <summary>
        /// Removing this axis from dicSvr lets cmbAxis_SelectionChanged and Button_Click create a
        /// fresh window for it later, rather than focusing a closed one.
        /// </summary>
        private void WinServoParam_Closed(object sender, EventArgs e)
        {
            _mainWin.dicSvr.Remove(_cdx.Axis);
            _mainWin.Activate();
        }
        /// <summary>
        /// 分组添加
        /// </summary>
        public void AddGroup()
        {
            // The group image is cut into a list of bitmaps indexed by the SVR_GROUP value, so the
            // strip must contain at least one image per enum member, in enum order.
            string svrGroup = @"Src/ServoParm/Img/SvrGroup.png";
            List<BitmapSource> bts = ExFunctions.BitmapCut(svrGroup, 0, 0, 0, 0);

            trvServoParm.Items.Clear();
            foreach (var item in Enum.GetValues(typeof(SVR_GROUP)))
            {
                // Header text comes from the localized group name; group membership compares the
                // parameter's Group string with the enum member's name.
                string sGroupMul = SwitchSVR_GROUP4MultiLanguage(item.ToString());

                var v = _cdx.Data.Svr.Where(p => p.Group == item.ToString());

                StackPanel header = new StackPanel() { Orientation = Orientation.Horizontal };
                Image img = new Image() { Source = bts[(int)item], Width = 20, Height = 20, Stretch = Stretch.Uniform };
                TextBlock txt = new TextBlock() { Text = sGroupMul, Margin = new Thickness(5, 2, 2, 2), Foreground = Brushes.DarkBlue };
                header.Children.Add(img);
                header.Children.Add(txt);
                TreeViewItem tviParent = new TreeViewItem() { Header = header };

                List<ServoParameter> svrs = new List<ServoParameter>();
                // Each parameter whose UserPriority does not exceed the level in _cdx.Prop becomes
                // a child node tagged with that parameter. The label is the Index as four hex
                // digits plus Name[0]; for example Index 26 with name N gives "[001A] N".
                if (v != null ? v.Count() != 0 : false)
                {
                    foreach (var o in v)
                    {
                        if (o.Attribute.UserPriority > (PRO_PRIORITY)_cdx.Prop) continue;
                        svrs.Add(o);
                        TextBlock txtp = new TextBlock() { Text = string.Format("[{0:X4}] {1}", o.Index, o.Name[0]), Margin = new Thickness(2) };
                        tviParent.Items.Add(new TreeViewItem() { Header = txtp, Tag = o });
                    }
                }
                // The "所有" group has a fallback: if no permitted parameter is tagged with that
                // group, every permitted parameter of the drive goes into its Tag list. No child
                // nodes are added, so the tree node stays childless while the grid shows
                // everything.
                if (svrs.Count == 0 && item.ToString() == "所有")
                {
                    foreach (var o in _cdx.Data.Svr)
                    {
                        if (o.Attribute.UserPriority > (PRO_PRIORITY)_cdx.Prop) continue;
                        svrs.Add(o);
                    }
                }

                // This Tag list is what selecting the group hands to UpdatedtgSvr, and what
                // mnuSaveGroup writes out.
                tviParent.Tag = svrs;

                trvServoParm.Items.Add(tviParent);

            }
        }
        /// <summary>
        /// Offline counterpart of AddGroup, built from a list the caller passes in. Here svrs
        /// collects every parameter of the group before the access check, so the grid list holds
        /// more entries than the tree's children; UpdatedtgSvr filters the grid list again.
        /// </summary>
        public void AddGroupOffLine(List<ServoParameter> buf_Svr)
        {
            string svrGroup = @"Src/ServoParm/Img/SvrGroup.png";
            List<BitmapSource> bts = ExFunctions.BitmapCut(svrGroup, 0, 0, 0, 0);

            trvServoParm.Items.Clear();
            foreach (var item in Enum.GetValues(typeof(SVR_GROUP)))
            {
                string sGroupMul = SwitchSVR_GROUP4MultiLanguage(item.ToString());
                List<ServoParameter> lstSvr = new List<ServoParameter>();
                foreach (var item2 in buf_Svr)
                {
                    if (item2.Group == item.ToString()) lstSvr.Add(item2);
                }
                StackPanel header = new StackPanel() { Orientation = Orientation.Horizontal };
                Image img = new Image() { Source = bts[(int)item], Width = 20, Height = 20, Stretch = Stretch.Uniform };
                TextBlock txt = new TextBlock() { Text = sGroupMul, Margin = new Thickness(5, 2, 2, 2), Foreground = Brushes.DarkBlue };
                header.Children.Add(img);
                header.Children.Add(txt);
                TreeViewItem tviParent = new TreeViewItem() { Header = header };

                List<ServoParameter> svrs = new List<ServoParameter>();
                foreach (var o in lstSvr)
                {
                    svrs.Add(o);
                    if (o.Attribute.UserPriority > (PRO_PRIORITY)_cdx.Prop) continue;
                    TextBlock txtp = new TextBlock() { Text = string.Format("[{0:X4}] {1}", o.Index, o.Name[0]), Margin = new Thickness(2) };
                    tviParent.Items.Add(new TreeViewItem() { Header = txtp, Tag = o });

                }
                if (svrs.Count == 0 && item.ToString() == "所有")
                {
                    // The fallback assigns the caller's list itself, so the "所有" group's grid
                    // shows the same objects that OnLineServoSet edits and the save buttons
                    // export.
                    svrs = buf_Svr;
                }
                tviParent.Tag = svrs;

                trvServoParm.Items.Add(tviParent);
                // Selecting the "所有" node while the tree is still being built raises the selection
                // change, so the grid shows it right after a file opens.
                if (item.ToString() == "所有") tviParent.IsSelected = true;
            }
        }
        /// <summary>
        /// 分组名称多语言转换
        /// </summary>
        /// <param name="v"></param>
        private string SwitchSVR_GROUP4MultiLanguage(string v)
        {
            // Maps an SVR_GROUP member name to its localized caption. Any name without a case
            // returns the empty string, so a new enum member with no case here gets a blank tree
            // header.
            string sGroupMul = "";
            switch (v)
            {
                case "所有":
                    sGroupMul = DriveMaster.Properties.Res.Helper.所有;
                    break;
                case "驱动器":
                    sGroupMul = DriveMaster.Properties.Res.Helper.驱动器;
                    break;
                case "电机":
                    sGroupMul = DriveMaster.Properties.Res.Helper.电机;
                    break;
                case "编码器":
                    sGroupMul = DriveMaster.Properties.Res.Helper.编码器;
                    break;
                case "电机抱闸":
                    sGroupMul = DriveMaster.Properties.Res.Helper.电机抱闸;
                    break;
                case "基本控制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.基本控制;
                    break;
                case "高级控制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.高级控制;
                    break;
                case "停机控制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.停机控制;
                    break;
                case "调节器":
                    sGroupMul = DriveMaster.Properties.Res.Helper.调节器;
                    break;
                case "滤波器":
                    sGroupMul = DriveMaster.Properties.Res.Helper.滤波器;
                    break;
                case "位置控制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.位置控制;
                    break;
                case "速度控制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.速度控制;
                    break;
                case "转矩控制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.转矩控制;
                    break;
                case "应用功能":
                    sGroupMul = DriveMaster.Properties.Res.Helper.应用功能;
                    break;
                case "安全保护":
                    sGroupMul = DriveMaster.Properties.Res.Helper.安全保护;
                    break;
                case "振动抑制":
                    sGroupMul = DriveMaster.Properties.Res.Helper.振动抑制;
                    break;
                case "通讯接口":
                    sGroupMul = DriveMaster.Properties.Res.Helper.通讯接口;
                    break;
                case "其他":
                    sGroupMul = DriveMaster.Properties.Res.Helper.其他;
                    break;
                default:
                    break;
            }
            return sGroupMul;
        }
        /// <summary>
        /// 读取选中参数
        /// </summary>
        /// <returns>结果true表示已读取选中参数，false表示未选中参数</returns>
        private async Task<bool> ReadCurrent()
        {
            // Reads one parameter, the grid's selected row, from the drive using that row's
            // Address, then writes the last receive status and response time to the status bar. It
            // returns false only when no row is selected; callers compare values afterwards to
            // judge success.
            var item = (ServoParameter)dtgSvr.SelectedItem;
            if (item == null) return false;
            // The address is narrowed to ushort and sent as a one-element array, matching the
            // count argument 1.
            ushort[] addrs = new ushort[1];
            addrs[0] = (ushort)item.Address;

            bool sta = await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, addrs);
            sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.读取_0_响应时间_1_ms, _cdx.LastRxStatus, _cdx.LogCOM.ResponseTime);
            return true;
        }

        /// <summary>
        /// Index where the next search starts. It lets repeated Find presses step through the
        /// matches, and it returns to 0 when nothing matches from there to the end, so the next
        /// press wraps to the top.
        /// </summary>
        int preFind = 0;
        /// <summary>
        /// 查找伺服参数
        /// </summary>
        private void BtnFind_Click(object sender, RoutedEventArgs e)
        {
            int intAddr = 0;
            int intIndex = 0;
            bool isAddr = false;
            bool isIndex = false;

            string strFind = txtFind.Text;
            // Null or empty search text does nothing and keeps preFind.
            if (strFind == null || strFind.Length == 0) return;

            // The same text can match in three ways: as a decimal Address, as a hex Index, or as a
            // substring of Name[0] or Name[1]. For example "10" matches Address 10 or Index 0x10.
            isAddr = int.TryParse(strFind, out intAddr);
            try
            {
                // Convert.ToInt32 with base 16 throws for text that is not hex, such as "speed".
                // The empty catch then leaves isIndex false, so only the name and address tests
                // apply.
                intIndex = Convert.ToInt32(strFind, 16);
                isIndex = true;
            }
            catch { }

            // Searches only the list currently bound to the grid, which is the selected group
            // after access filtering; each entry needs at least two names.
            List<ServoParameter> buf_servoParameter = dtgSvr.ItemsSource as List<ServoParameter>;
            for (int i = preFind; i < buf_servoParameter.Count; i++)
            {
                if (buf_servoParameter[i].Name[0].Contains(strFind) || buf_servoParameter[i].Name[1].Contains(strFind) || (isAddr && buf_servoParameter[i].Address == intAddr) || (isIndex && buf_servoParameter[i].Index == intIndex))
                {
                    dtgSvr.SelectedIndex = i;
                    dtgSvr.ScrollIntoView(buf_servoParameter[i]);
                    // The next press continues after this hit; the focus moves to the grid so the
                    // highlighted row is visible.
                    preFind = i + 1;
                    dtgSvr.Focus();
                    return;
                }
            }
            preFind = 0;
        }
        private void TxtFind_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the button. Passing null for the event args is
            // harmless because BtnFind_Click does not read them.
            if (e.Key == Key.Return) BtnFind_Click(btnFind, null);
        }

        /// <summary>
        /// 伺服参数窗口中按钮点击事件
        /// </summary>
        private async void Btn_Click(object sender, RoutedEventArgs e)
        {
            // One handler for many buttons and menu items, dispatched on the control's Name. The
            // sender type is compared by its full type name, so a subclass of MenuItem or Button
            // falls through to the plain return.
            bool sta = false;
            string Name = string.Empty;
            string str = string.Empty;
            string sList = string.Empty;
            if (sender.GetType().ToString() == "System.Windows.Controls.MenuItem")
            {
                MenuItem mnuBtn = sender as MenuItem;
                if (mnuBtn == null) return;
                Name = mnuBtn.Name.ToString();
            }
            else if (sender.GetType().ToString() == "System.Windows.Controls.Button")
            {
                Button Btn = sender as Button;
                if (Btn == null) return;
                Name = Btn.Name.ToString();
            }
            else return;
            switch (Name)
            {
                case "btnReadAll":
                case "mnuReadAll":
                    // The loading overlay stays visible across the awaited full read and is hidden
                    // again once the status text has been set.
                    Loading.Visibility = Visibility.Visible;
                    sta = await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO);
                    if (!sta) { }
                    sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.读取_0_响应时间_1_ms, _cdx.LastRxStatus, _cdx.LogCOM.ResponseTime);
                    Loading.Visibility = Visibility.Hidden;
                    break;
                case "btnReadCurrent":
                case "mnuReadCurrent":
                    Loading.Visibility = Visibility.Visible;
                    await ReadCurrent();
                    Loading.Visibility = Visibility.Hidden;
                    break;
                case "mnuResetDefault":
                    // Restoring defaults is refused while the motor state reads 出力中. Otherwise the
                    // servo-init dialog opens modally with permissions applied for the logged-in
                    // user type.
                    if (_cdx.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
                    {
                        MessageBox.Show(DriveMaster.Properties.Resources.伺服使能中_不能进行恢复参数出厂值操作, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    }
                    else
                    {
                        // The shared instance in _mainWin.win is reused when it is loaded;
                        // otherwise a new dialog is built for this drive.
                        if (!_mainWin.win.wServoInit.IsLoaded)
                        {
                            WinServoInit servinit = new WinServoInit(_mainWin, false, _cdx);
                            Global.gUser.SetControlAuthority(servinit, _cdx, ((int)_mainWin.gLogin.User.UserType));
                            servinit.ShowDialog();
                        }
                        else
                        {
                            Global.gUser.SetControlAuthority(_mainWin.win.wServoInit, _cdx, ((int)_mainWin.gLogin.User.UserType));
                            _mainWin.win.wServoInit.ShowDialog();
                        }
                    }
                    break;
                case "btnExport":
                case "mnuExport":

                    string sFile = string.Empty;
                    List<string> buf_ID = new List<string>();
                    // The export runs only when the drive has an lsID list. The ID list holds the
                    // device name and device type with trailing NUL characters and spaces trimmed
                    // (for example "ABC\0\0 " becomes "ABC"), plus the firmware branch number.
                    if (_cdx != null && _cdx.Data.lsID != null)
                    {
                        buf_ID.Add(_cdx?.Data.Info.ID.DeviceName?.Value?.Trim('\0').Trim());
                        buf_ID.Add(_cdx?.Data.Info?.Connection?.DeviceType?.Trim('\0').Trim());
                        buf_ID.Add(_cdx?.Data.Info.Connection.FirmwareBranchNumber.ToString());
                        sta = global::DorveDor.Database.ServoParam_Export(ref _cdx.Data.Svr, _cdx.DevName, buf_ID, _cdx.Data.Info.DbVersion.StandardServoParameter, ref sFile, _cdx);
                    }
                    // An empty path, either because the export did not run or because it returned
                    // no path, ends the handler without any message.
                    if (sFile.Length == 0) return;

                    str = sta ? DriveMaster.Properties.Resources.导出伺服参数成功 + "\r\n" + sFile : DriveMaster.Properties.Resources.导出伺服参数失败;
                    MessageBox.Show(str, DriveMaster.Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case "btnImport":
                case "mnuImport":
                    // Opens the import window without blocking, with this window passed in; the
                    // false and 1 arguments are passed as they stand.
                    new WinServoParamImport2(_mainWin, this, _cdx, false,1).Show();
                    break;
                case "mnuSaveToEEPROM":
                    // Answering No cancels; any other answer goes on.
                    if (MessageBox.Show(DriveMaster.Properties.Resources.你确定要设定全部被修改参数的保存值吗, DriveMaster.Properties.Resources.伺服参数, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No) break;

                    // Writes every parameter flagged SetTag to the drive's current value, then
                    // reads it back with the EXT_CURRENT code. The list position i is used as the
                    // address for both the write and the read, and ValueText must hold a plain
                    // non-negative integer for Convert.ToUInt32.
                    for (int i = 0; i < _cdx.Data.Svr.Count; i++)
                    {
                        // Entries with an empty Name array are skipped before the flag check.
                        if (_cdx.Data.Svr[i].Name.Length == 0) continue;

                        if (_cdx.Data.Svr[i].SetTag)
                        {
                            //将参数值写入下位机的当前值
                            sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, i, Convert.ToUInt32(_cdx.Data.Svr[i].ValueText));
                            if (sta)
                            {
                                //写入驱动器当前值后再从下位机读取，确认下

                                ushort[] addr = new ushort[1];
                                addr[0] = (ushort)i;
                                sta = await _cdx.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addr);
                            }
                        }
                    }

                    break;
                case "mnuToTrace":
                    break;
                case "mnuSaveGroup":
                    // Builds the group text: for each top-level node that has child nodes, a line
                    // with its header caption, then one line per entry in its Tag list such as
                    // ",0x001A N". A childless node, like the "所有" fallback, is skipped even when
                    // its Tag list is full.
                    for (int i = 0; i < trvServoParm.Items.Count; i++)
                    {
                        TreeViewItem item = trvServoParm.Items[i] as TreeViewItem;
                        if (item.Tag is List<ServoParameter>)
                        {
                            if (item.HasItems == false) continue;
                            var stap = item.Header as StackPanel;
                            if (stap == null) continue;
                            // Children[1] is the caption TextBlock that AddGroup and
                            // AddGroupOffLine place after the image.
                            var txtB = stap.Children[1] as TextBlock;
                            if (txtB == null) continue;
                            sList += txtB.Text + "\r\n";
                            List<ServoParameter> lsSvr = item.Tag as List<ServoParameter>;
                            for (int j = 0; j < lsSvr.Count; j++)
                            {
                                sList += "," + string.Format("0x{0:X4} {1}", lsSvr[j].Index, lsSvr[j].Name[0]) + "\r\n";
                            }
                        }
                    }
                    string sDir = string.Empty;
                    // The last used folder comes from the registry; a Config folder under the
                    // application base directory is created if missing and used when the stored
                    // folder is empty or gone.
                    ExFunctions.ReadRegistry(@"Software\TD\DrivePro\Path", "ServoParameterGroup", ref sDir);
                    if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
                    {
                        Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
                    }

                    if (!(sDir != string.Empty && sDir != null) || !Directory.Exists(sDir))
                    {
                        sDir = AppDomain.CurrentDomain.BaseDirectory + @"Config";
                    }
                    // The suggested file name is the device name, an underscore, today's date in
                    // year-month-day form and ".grp". An empty returned path aborts the save
                    // without a message.
                    sFile = ExFunctions.CreateFile(_cdx.Data.Info.ID.DeviceName.Value + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".grp", "grp", sDir);

                    if (sFile.Length == 0) return;
                    // Both branches open the file with FileMode.Create, which creates it or
                    // truncates an existing one, and write the text as UTF-8.
                    if (System.IO.File.Exists(sFile) != true)
                    {
                        if (sFile.Length == 0) return;
                        FileStream fs = new FileStream(sFile, FileMode.Create, FileAccess.Write);
                        StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                        sw.WriteLine(sList);
                        sw.Close();
                        fs.Close();
                    }
                    else
                    {
                        FileStream fs = new FileStream(sFile, FileMode.Create, FileAccess.Write);
                        StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                        sw.WriteLine(sList);
                        sw.Close();
                        fs.Close();
                    }
                    // Stores the chosen folder so the next group save starts there.
                    ExFunctions.SaveRegistry(@"Software\TD\DrivePro\Path", "ServoParameterGroup", System.IO.Path.GetDirectoryName(sFile));
                    MessageBox.Show(DriveMaster.Properties.Resources.保存分组参数完成 + "\r\n" + sFile, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    break;
                case "btnAddGroup":
                    break;
                case "mnuAddGroup":
                    break;
                case "mnuDelateGroup":
                    break;
                case "btnRenameGroup":
                    break;
                case "mnuRenameGroup":
                    break;
                case "mnuAddItem":
                    break;
                case "btnAddItems":
                    break;
                case "mnuDelateItem":
                    break;
                case "btnUnfold":
                    // Unfold and fold change only the top-level group nodes.
                    foreach (TreeViewItem item in trvServoParm.Items)
                    {
                        if (item != null) item.IsExpanded = true;
                    }
                    break;
                case "btnFold":
                    foreach (TreeViewItem item in trvServoParm.Items)
                    {
                        if (item != null) item.IsExpanded = false;
                    }
                    break;
                case "btnAllData":
                    break;
                case "mnuAllData":
                    break;
                case "mnuGroupData":
                    break;
                case "btnGroupData":
                    break;
                case "btnChangedData":
                    break;
                case "mnuChangedData":
                    break;
                case "mnuClearFalg":
                    break;

                default:
                    break;
            }
        }
        private void TrvServoParm_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Does two things: it records where the selection sits, for Original_Value, and then
            // picks the grid data from the node's Tag. A node without a TreeViewItem selected
            // returns early.
            TreeViewItem item = trvServoParm.SelectedItem as TreeViewItem;
            if (item == null) return;
            int i = 0;
            // Stops at the selected group (child index 0) or at the group holding the selected
            // child. selectedGroupIndex is set before the children are scanned so it is already
            // right when a child matches.
            foreach (TreeViewItem citem in (sender as TreeView).Items)
            {
                if (citem.IsSelected)
                {
                    selectedGroupIndex = i;
                    selectedChildIndex = 0;
                    break;
                }
                selectedGroupIndex = i;
                int j = 0;
                bool isParent = false;
                foreach (TreeViewItem titem in citem.Items)
                {
                    if (titem.IsSelected)
                    {
                        selectedChildIndex = j;
                        isParent = true;
                        break;
                    }
                    j++;
                }
                if (isParent)
                {
                    break;
                }
                i++;
            }
            // A group node shows its whole list with no single row preselected.
            if (item.Tag is List<ServoParameter>)
            {
                SelectedItemSet = item.Tag as List<ServoParameter>;
                SelectedItem = null;
            }
            if (item.Tag is ServoParameter)
            {
                // A parameter node's Parent is its group node, whose Tag list becomes the grid
                // source, with the parameter itself kept for reselection.
                var ti = (item.Parent as TreeViewItem).Tag as List<ServoParameter>;
                if (ti != SelectedItemSet) SelectedItemSet = ti;
                SelectedItem = item.Tag as ServoParameter;
            }
            UpdatedtgSvr();
        }
        /// <summary>
        /// 过滤数据
        /// </summary>
        /// <param name="rawData">
        /// 显示所有的参数
        /// 当该数据为真时，显示引用SelectedItemSet之中的所有数据
        /// 当该数据为假时，显示引用SelectedItemSet之中权限满足条件的数据集
        /// </param>
        public void UpdatedtgSvr(bool rawData = false)
        {
            // Clearing ItemsSource first makes the grid rebuild its rows even when the same list
            // instance is assigned again.
            dtgSvr.ItemsSource = null;

            List<ServoParameter> buf_servoParameter = new List<ServoParameter>();
            // An empty set, or rawData true, binds SelectedItemSet itself. Otherwise a new list
            // keeps only entries with UserPriority at or below (PRO_PRIORITY)_cdx.Prop; for
            // example with Prop 3, a priority-5 parameter is hidden.
            if (SelectedItemSet.Count == 0 | rawData)
            {
                dtgSvr.ItemsSource = SelectedItemSet;
            }
            else
            {
                //优先筛选权限
                for (int i = 0; i < SelectedItemSet.Count; i++)
                {
                    if (!(SelectedItemSet[i].Attribute.UserPriority > (PRO_PRIORITY)_cdx.Prop)) buf_servoParameter.Add(SelectedItemSet[i]);
                }
                dtgSvr.ItemsSource = buf_servoParameter;

                // The remembered parameter is selected only if it passed the same access check, so
                // a hidden parameter is never selected.
                if (SelectedItem != null)
                {
                    //权限满足条件
                    if (!(SelectedItem.Attribute.UserPriority > (PRO_PRIORITY)_cdx.Prop)) dtgSvr.SelectedItem = SelectedItem;

                }
            }
        }

        /// <summary>
        /// 伺服参数设定双击事件
        /// </summary>
        private async void DtgSvr_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Ignores double clicks whose source is not the grid itself, that land outside a
            // column, or that come while the grid is read-only, as Window_Loaded sets it on a
            // version mismatch.
            var dtg = e.Source as DataGrid;
            if (dtg == null) return;
            if (dtg.CurrentColumn == null) return;
            if (dtg?.IsReadOnly ?? false) return;

            // When the drive is online the row is read first, so the dialog starts from the
            // drive's present value.
            if (_cdx.isDriveProOnLine)
            {
                //双击后可获取当前参数值，用以确保编辑值是最新的值
                await ReadCurrent();
            }
            var item = (ServoParameter)dtgSvr.SelectedItem;
            if (item == null) return;

            // After the edit, a parameter at Address 51 makes the monitor properties reload from
            // the newest "_Prop_Monitor" table, or a fixed table name when none is found.
            // Auto-reading is paused around the load and resumed after it.
            if (_cdx != null)
            {
                await OnLineServoSet(this, item, "ValueText", _cdx);
                if (item.Address == 51)
                {
                    string mon = global::DorveDor.Database.Database_GetMaxVerTableName(_cdx, "_Prop_Monitor");
                    if (mon == "") mon = "V1.0.0.0_Prop_Monitor";
                    _cdx.PauseAutoRead = true;
                    global::DorveDor.Database.Database_GetMonitorProp(_cdx, mon, ref _cdx.Data.Mon);
                    _cdx.PauseAutoRead = false;
                }
            }
        }
        /// <summary>
        /// Opens the settings dialog for the chosen column. Online, after OK, levels 6 and above
        /// can write the minimum, maximum, default or value, while lower levels always write the
        /// value. When that branch is not taken, a ValueText edit goes only into
        /// buf_servoParameterFile at index Address.
        /// </summary>
        private async Task OnLineServoSet(WinServoParam winServoParam, ServoParameter item, string sortMemberPath, DorveDor cdx)
        {
            bool sta = false;
            // The dialog receives this window, the item and the column name; its
            // value_ServoSetting, sValue and SetCurrent are read after it closes.
            WinServoSetting set = new WinServoSetting(null, this, item, sortMemberPath, cdx);
            set.ShowDialog();
            if (set.DialogResult == true && b_isOnline)
            {
                if (_cdx.Prop >= 6)
                {
                    switch (sortMemberPath)
                    {
                        case "MinimumValueText":
                            // The dialog value is cast to long and then to uint, which keeps the
                            // two's complement bits; for example -1 is sent as 4294967295. The
                            // address is narrowed to ushort.
                            sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.LOLIMIT, (ushort)item.Address, (uint)(long)set.value_ServoSetting);
                            if (sta) await ReadCurrent();
                            // After the read-back, success is judged by comparing the dialog value
                            // with MinimumValue reinterpreted through the parameter's data type;
                            // this comparison replaces the write result in sta.
                            sta = (set.value_ServoSetting == ValueTypeSwitch(item, item.MinimumValue));
                            sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.写入_0_1_响应时间_2_ms_3, DriveMaster.Properties.Resources.下限值, set.sValue, _cdx.LogCOM.ResponseTime, _cdx.LastRxStatus);
                            item.StateColorMinimum = sta ? Brushes.LimeGreen : Brushes.Red;
                            break;
                        case "MaximumValueText":
                            sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.HILIMIT, (ushort)item.Address, (uint)(long)set.value_ServoSetting);
                            if (sta) await ReadCurrent();
                            sta = (set.value_ServoSetting == ValueTypeSwitch(item, item.MaximumValue));
                            sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.写入_0_1_响应时间_2_ms_3, DriveMaster.Properties.Resources.上限值, set.sValue, _cdx.LogCOM.ResponseTime, _cdx.LastRxStatus);
                            item.SetStateColorMaximum = sta ? Brushes.LimeGreen : Brushes.Red;
                            break;
                        case "DefaultValueText":
                            sta = await _cdx.ServoParamaterWrite(PRM_WR_CODE.DEFAULT, (ushort)item.Address, (uint)(long)set.value_ServoSetting);
                            if (sta) await ReadCurrent();
                            sta = (set.value_ServoSetting == ValueTypeSwitch(item, item.DefaultValue));
                            sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.写入_0_1_响应时间_2_ms_3, DriveMaster.Properties.Resources.默认值, set.sValue, _cdx.LogCOM.ResponseTime, _cdx.LastRxStatus);
                            item.SetStateColorDefaultValue = sta ? Brushes.LimeGreen : Brushes.Red;
                            break;
                        default:
                            // SetCurrent picks the CURRENT write code and otherwise TEMP, and the
                            // status text names which value was written.
                            sta = await _cdx.ServoParamaterWrite(set.SetCurrent ? PRM_WR_CODE.CURRENT : PRM_WR_CODE.TEMP, (ushort)item.Address, (uint)(long)set.value_ServoSetting);
                            if (sta)
                            {
                                await ReadCurrent();
                                // The selected row is fetched from the grid again after the
                                // read-back, and that row's Value is compared.
                                item = (ServoParameter)dtgSvr.SelectedItem;
                                sta = (set.value_ServoSetting == ValueTypeSwitch(item, item.Value));
                            }

                            sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.写入_0_1_响应时间_2_ms_3, set.SetCurrent ? DriveMaster.Properties.Resources.当前值 : DriveMaster.Properties.Resources.临时值, set.sValue, _cdx.LogCOM.ResponseTime, _cdx.LastRxStatus);
                            item.SetStateColorValue = sta ? Brushes.LimeGreen : Brushes.Red;
                            break;
                    }
                }
                else
                {
                    // Below level 6 the column passed in is ignored: only the value is written,
                    // with the same read-back check and colouring as the default case.
                    sta = await _cdx.ServoParamaterWrite(set.SetCurrent ? PRM_WR_CODE.CURRENT : PRM_WR_CODE.TEMP, (ushort)item.Address, (uint)(long)set.value_ServoSetting);
                    if (sta)
                    {
                        await ReadCurrent();
                        sta = (set.value_ServoSetting == ValueTypeSwitch(item, item.Value));
                    }

                    sbiStatus.Content = string.Format(DriveMaster.Properties.Resources.写入_0_1_响应时间_2_ms_3, set.SetCurrent ? DriveMaster.Properties.Resources.当前值 : DriveMaster.Properties.Resources.临时值, set.sValue, _cdx.LogCOM.ResponseTime, _cdx.LastRxStatus);
                    item.SetStateColorValue = sta ? Brushes.LimeGreen : Brushes.Red;
                }
                // The green or red state colour is already set on the item; the message box
                // repeats the outcome.
                if (sta)
                {
                    MessageBox.Show(DriveMaster.Properties.Resources.伺服参数修改成功, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                }
                else
                {
                    MessageBox.Show(DriveMaster.Properties.Resources.伺服参数修改失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else if (sortMemberPath == "ValueText")//离线时上下限和默认值的修改不写入当前值
            {
                // A file list shorter than Address + 1, such as the empty list in online mode,
                // leaves everything unchanged.
                if (buf_servoParameterFile.Count <= item.Address) return;
                buf_servoParameterFile[item.Address].Value = (uint)(long)set.value_ServoSetting;
            }
        }
        /// <summary>
        /// 添-01 值类型转换，解决Value赋值时出现int32溢出问题
        /// </summary>
        /// <param name="item">伺服参数，其数据类型决定转换方式</param>
        /// <param name="buf_goalValue">需要转换的值</param>
        /// <returns>double类型，不会产生溢出(该函数在写伺服参数时特别需要，否则就会报错)，具体可参考WinServoSetting读取框数值的方法中有Value类型转化</returns>
        private double ValueTypeSwitch(ServoParameter item, long buf_goalValue)
        {
            // Reinterprets the low bits of a long as the parameter's data type and returns the
            // result as a double. Examples: INT16 with 65535 gives -1, UINT16 with 70000 gives
            // 4464, INT32 with 4294967295 gives -1. Any other data type returns 0.
            double buf_currentValue = 0;
            switch (item.Attribute.DataType)
            {
                case SVR_DATATYPE.UINT16:
                    buf_currentValue = (ushort)buf_goalValue;
                    break;
                case SVR_DATATYPE.UINT32:
                    buf_currentValue = (uint)buf_goalValue;
                    break;
                case SVR_DATATYPE.INT16:
                    buf_currentValue = (short)buf_goalValue;
                    break;
                case SVR_DATATYPE.INT32:
                    buf_currentValue = (int)buf_goalValue;
                    break;
                default:
                    break;
            }
            return buf_currentValue;

        }

        /// <summary>
        /// 在线伺服参数界面打开toTrace菜单
        /// </summary>
        private void MenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // The trace menu item is enabled only while the main window's CDX.wTrace is set,
            // checked each time the pointer enters the menu.
            if (_mainWin.CDX.wTrace != null)
            {
                mnuToTrace.IsEnabled = true;
            }
            else
            {
                mnuToTrace.IsEnabled = false;
            }
        }

        private void DtgSvr_RowDetailsVisibilityChanged(object sender, DataGridRowDetailsEventArgs e)
        {
            // The details panel is hidden and unbound when the current item has neither
            // Specification nor Remark. Otherwise it is bound to the item, and its first and
            // second children show only for the field that is present.
            var dp = e.DetailsElement as StackPanel; if (dp == null) return;
            var dtg = (sender as DataGrid); if (dtg == null) return;
            var buf_servoParameter = dtg.CurrentItem as ServoParameter; if (buf_servoParameter == null) return;
            if (buf_servoParameter.Specification == null && buf_servoParameter.Remark == null) { dp.DataContext = null; dp.Visibility = Visibility.Collapsed; }
            else
            {
                dp.DataContext = buf_servoParameter;
                dp.Visibility = Visibility.Visible;
                dp.Children[0].Visibility = buf_servoParameter.Specification == null ? Visibility.Collapsed : Visibility.Visible;
                dp.Children[1].Visibility = buf_servoParameter.Remark == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Only online mode does anything here. It shows both version strings, blocks editing on a
        /// mismatch, shows the XML import item for one device type, then reads every parameter.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //离线时只处理打开的参数文件，不读驱动器
            if (!b_isOnline) return;

            //一致性显示数据
            sbiServoParamVersion.Content = _cdx.Data.Info.DbVersion.StandardServoParameter;
            sbiDBServoParamVersion.Content = _cdx.Data.Info.DbVersion.DBStandardServoParameter;

            // Both versions are lowercased and trimmed of 'v' at both ends before comparing, so
            // "V1.0.3" and "v1.0.3" are equal. Two null versions also compare equal.
            string FriemireVersionNum = _cdx?.Data?.Info?.DbVersion?.StandardServoParameter?.ToLower().Trim('v');
            string LocalVersionNum = _cdx?.Data?.Info?.DbVersion?.DBStandardServoParameter?.ToLower().Trim('v');

            // On a mismatch, the operate menu, the export, import and read buttons and the grid
            // are disabled, and the grid is made read-only. That also blocks double-click and
            // right-click edits.
            if (FriemireVersionNum != LocalVersionNum)
            {
                mnuOperate.IsEnabled = false;
                btnExport.IsEnabled = false;
                btnImport.IsEnabled = false;
                btnReadAll.IsEnabled = false;
                btnReadCurrent.IsEnabled = false;
                dtgSvr.IsReadOnly = true;
                dtgSvr.IsEnabled = false;

                sbiServoParamVersion.Tag = "true";        //标灰
                sbiDBServoParamVersion.Tag = "true";      //标灰
                sbiStatus.Tag = "true";                   //标灰

            }

            // The fifth dash-separated part of DeviceType must begin with "C01" for the XML import
            // item to show; for example "A-B-C-D-C01X" gives "C01". Fewer parts, or a part shorter
            // than three characters, give an empty string and hide it.
            string[] deviceTypeParts = _cdx.Data.Info.ID.DeviceType.Value.Split('-');
            string deviceType = deviceTypeParts.Length > 4 && deviceTypeParts[4].Length >= 3 ? deviceTypeParts[4].Substring(0, 3) : string.Empty;

            if (deviceType.Equals("C01")) mnuImportXML.Visibility = Visibility.Visible;
            else mnuImportXML.Visibility = Visibility.Collapsed;

            await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO);
        }
        /// <summary>
        /// Clears the offline state, imports a file and, on success, picks a reference database
        /// from the file's header values. It then copies the access level, unit, mask type and byte
        /// description per Address into each parameter, rebuilds the offline tree and enables
        /// saving. An empty path returns silently.
        /// </summary>
        private void OpenServoParamFile()
        {
            bool sta = false;

            lbDeviceNum2.Tag = string.Empty;
            buf_servoParameterFile.Clear();
            lstDeviceNameAndProductType.Clear();
            string sFile = string.Empty;
            sta = global::DorveDor.Database.ServoParam_Import(false, null, ref buf_servoParameterFile, ref lstDeviceNameAndProductType, ref sFile);

            if (sFile.Length == 0) return;
            if (sta)
            {
                strOffLineFilePath = sFile;
                string sFileOrgin = "";
                string sMon;

                // With at least three header values, the labels show device name, product type and
                // version, and the properties table is named after the version with
                // "_Prop_SvrPrm"; a fourth non-empty value is kept in lbDeviceNum2.Tag for the
                // saves.
                if (lstDeviceNameAndProductType.Count > 2)
                {
                    lbProductType2.Content = lstDeviceNameAndProductType[1];
                    sbiServoParamVersion.Content = lstDeviceNameAndProductType[2];
                    lbDeviceNum2.Content = lstDeviceNameAndProductType[0];
                    if (lstDeviceNameAndProductType.Count > 3) lbDeviceNum2.Tag = string.IsNullOrEmpty(lstDeviceNameAndProductType[3]) ? string.Empty : lstDeviceNameAndProductType[3];
                    sMon = lstDeviceNameAndProductType[2] + "_Prop_SvrPrm";
                    // The first dash-separated part of the product type chooses the database
                    // family, and the first character of the fourth part chooses the variant
                    // letter, which defaults to "E". For example "P-Q-R-Sx" gives "S"; an empty
                    // fourth part would make Substring throw.
                    string[] product = lstDeviceNameAndProductType[1].Split('-');
                    string drive = product[0];
                    string e = "E";
                    if (product.Length > 3)
                    {
                        e = product[3].Substring(0, 1);
                    }

                    // Listed product prefixes map directly to a family file. Other device names
                    // containing "RA" or "RD" choose a file from the fourth header value, with a
                    // plain family file when it is absent or unmatched; everything else falls back
                    // to a default family with the variant letter.
                    if (drive == "CDS7X") sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDS7S_E_cn.db";
                    else if (drive == "CDS7L" || drive == "CDS7S" || drive == "CDS7F" || drive == "CCR")
                    {
                        sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\" + drive + "_"+e+"_cn.db";
                    }
                    else
                    {
                        if (lstDeviceNameAndProductType[0].Contains("RA"))
                        {
                            if (lstDeviceNameAndProductType.Count > 3)
                            {
                                if (lstDeviceNameAndProductType[3] == "3")
                                {
                                    sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn_B0300.db";
                                }
                                else if (lstDeviceNameAndProductType[3] == "2")
                                {
                                    sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn_B0200.db";
                                }
                                else sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db";
                            }
                            else sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db";
                        }
                        else if (lstDeviceNameAndProductType[0].Contains("RD"))
                        {
                            if (lstDeviceNameAndProductType.Count > 3)
                            {
                                string sDbName;
                                switch (lstDeviceNameAndProductType[3])
                                {
                                    case "1": sDbName = "CDRD_E_cn_C01.db"; break;
                                    case "4": sDbName = "CDRD_E_cn_B0100.db"; break;
                                    case "5": sDbName = "CDRD_E_cn_B0200.db"; break;
                                    case "6": sDbName = "CDRD_E_cn_B0300.db"; break;
                                    case "7": sDbName = "CDRD_E_cn_B0400.db"; break;
                                    case "8": sDbName = "CDRD_E_cn_B0500.db"; break;
                                    case "9": sDbName = "CDRD_E_cn_B0600.db"; break;
                                    case "10": sDbName = "CDRD_E_cn_B0700.db"; break;
                                    case "11": sDbName = "CDRD_E_cn_B0301.db"; break;
                                    default: sDbName = "CDRD_E_cn.db"; break;
                                }
                                sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\" + sDbName;
                            }
                            else sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn.db";
                        }
                        else sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDS7S_" + e + "_cn.db";
                    }
                }
                else
                {
                    // Fewer than three header values: a fixed database and table are used and the
                    // labels are blanked.
                    sFileOrgin = AppDomain.CurrentDomain.BaseDirectory + "db\\CDS7S_E_cn.db";
                    sMon = "V1.0.0.2_Prop_SvrPrm";
                    lbProductType2.Content = "";
                    sbiServoParamVersion.Content = "";
                    lbDeviceNum2.Content = "";
                }

                // A temporary drive object on port 0, axis 0 serves only to point the database
                // helpers at the chosen reference file.
                DorveDor buf_cd = new DorveDor(_mainWin, 0, 0); buf_cd.dbFile = sFileOrgin;

                List<ServoParameter> buf_servoParameterFileOrgin = new List<ServoParameter>();
                if (global::DorveDor.Database.Database_TableExists(buf_cd, sMon))
                {
                    global::DorveDor.Database.Database_GetSvrParamProp(buf_cd, sMon, ref buf_servoParameterFileOrgin, true);
                    // The reference list is indexed by each parameter's Address, so it must hold
                    // at least Address + 1 entries; this copy happens only when the table exists.
                    foreach (var item in buf_servoParameterFile)
                    {
                        item.Attribute.UserPriority = buf_servoParameterFileOrgin[item.Address].Attribute.UserPriority;
                        item.UnitText = buf_servoParameterFileOrgin[item.Address].UnitText;
                        item.Attribute.MaskType = buf_servoParameterFileOrgin[item.Address].Attribute.MaskType;
                        item.ByteDescription = buf_servoParameterFileOrgin[item.Address].ByteDescription;
                    }
                }

                // AddGroupOffLine selects the "所有" node while building, and the grid is then
                // rebound with access filtering.
                AddGroupOffLine(buf_servoParameterFile);
                UpdatedtgSvr(false);

                btnSave.IsEnabled = true;
                btnSaveAs.IsEnabled = true;
            }else
            {
                // Reached only when the import reported failure with a non-empty path, so the
                // failure text is what shows.
                string strTemp = sta ? DriveMaster.Properties.Resources.导入伺服参数成功 : DriveMaster.Properties.Resources.导入伺服参数失败;
                MessageBox.Show(strTemp, DriveMaster.Properties.Resources.伺服参数, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
        private void BtnImportFile_Click(object sender, RoutedEventArgs e)
        {
            // Opens a file without updating the path shown in the status bar; btnOpenFile_Click
            // does both.
            OpenServoParamFile();
        }
        
        /// <summary>
        /// 离线伺服参数另存为事件
        /// </summary>
        private void btnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            //文件-另存为伺服参数
            if (lbDeviceNum2.Content == null || lbProductType2.Content == null) return;

            // Needs both header labels set. The ID list is device name, product type and the
            // optional stored identifier; the export starts with an empty path, so the destination
            // comes from the export call.
            string sFile = String.Empty;
            List<string> buf_ID = new List<string>();
            buf_ID.Add(lbDeviceNum2.Content.ToString());
            buf_ID.Add(lbProductType2.Content.ToString());
            if (!String.IsNullOrEmpty(lbDeviceNum2.Tag.ToString())) buf_ID.Add(lbDeviceNum2.Tag.ToString());
            global::DorveDor.Database.ServoParam_Export(ref buf_servoParameterFile, lbDeviceNum2.Content.ToString(), buf_ID, sbiServoParamVersion.Content.ToString(), ref sFile, _cdx);
        }
        /// <summary>
        /// 离线伺服参数保存事件
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //文件-保存伺服参数
            if (lbDeviceNum2.Content == null || lbProductType2.Content == null) return;

            // Same ID list as Save As, but the export goes to the path of the opened file, passed
            // by reference. When no file has been opened, a failure message is shown and nothing
            // is written.
            List<string> buf_ID = new List<string>();
            buf_ID.Add(lbDeviceNum2.Content?.ToString());
            buf_ID.Add(lbProductType2.Content?.ToString());
            if (!String.IsNullOrEmpty(lbDeviceNum2.Tag.ToString())) buf_ID.Add(lbDeviceNum2.Tag.ToString());
            if (strOffLineFilePath != "")
            {
                global::DorveDor.Database.ServoParam_Export(ref buf_servoParameterFile, lbDeviceNum2.Content.ToString(), buf_ID, sbiServoParamVersion.Content, ref strOffLineFilePath, _cdx);
            }
            else
            {
                MessageBox.Show(DriveMaster.Properties.Res.Helper.保存文件失败);
                return;
            }
        }
        private void btnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // The status bar shows the path kept from the last successful open, which stays
            // unchanged when this open fails or is cancelled.
            OpenServoParamFile();
            sbiPath.Content = strOffLineFilePath;
        }
        private void DtgSvr_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-click does nothing on a read-only grid. Otherwise the row under the pointer is
            // focused and selected first, so the menu commands act on that row.
            if (dtgSvr?.IsReadOnly ?? false) return;
            Point p1 = e.GetPosition(sender as ItemsControl);
            HitTestResult result = VisualTreeHelper.HitTest(sender as ItemsControl, p1);
            if (result.VisualHit is TextBlock)
            {
                DataGridRow dr = GetParentObject<DataGridRow>((TextBlock)result.VisualHit);
                if (dr != null)
                {
                    dr.Focus();
                    dr.IsSelected = true;
                }
            }
            // The context menu comes from the window resources, is placed on the grid and opened;
            // its headers are then localized.
            ContextMenu cm = this.FindResource("dtgContextMenu") as ContextMenu;

            cm.PlacementTarget = sender as DataGrid;
            cm.IsOpen = true;
            UpdateServoMenuItem(cm);
        }
        /// <summary>
        /// Expects items 0 to 2 of the menu to be MenuItems, in the order default, minimum,
        /// maximum.
        /// </summary>
        private void UpdateServoMenuItem(ContextMenu cm)
        {
            (cm.Items[0] as MenuItem).Header = DriveMaster.Properties.Res.Helper.修改默认值;
            (cm.Items[1] as MenuItem).Header = DriveMaster.Properties.Res.Helper.修改下限值;
            (cm.Items[2] as MenuItem).Header = DriveMaster.Properties.Res.Helper.修改上限值;
        }
        /// <summary>
        /// Walks up the visual tree from the parent of obj, so obj itself is never returned, until
        /// an element of type T is found; it returns null at the root.
        /// </summary>
        public T GetParentObject<T>(DependencyObject obj) where T : FrameworkElement
        {
            DependencyObject tree = VisualTreeHelper.GetParent(obj);
            while (tree != null)
            {
                if (tree is T)
                {
                    return (T)tree;
                }
                tree = VisualTreeHelper.GetParent(tree);
            }
            return null;
        }
        private async void MenuItemRightKey_Click(object sender, RoutedEventArgs e)
        {
            // Maps each menu name to the column name that OnLineServoSet switches on; the
            // "RightKey" variants share a case with the main menu items.
            MenuItem mnuBtn = sender as MenuItem; if (mnuBtn == null) return;
            switch (mnuBtn.Name)
            {
                case "mnuModifyCurValue":
                    await OnLineServoSet(this, (ServoParameter)dtgSvr.SelectedItem, "ValueText", _cdx);
                    break;
                case "mnuModifyDefaultValue":
                case "mnuModifyDefaultValueRightKey":
                    await OnLineServoSet(this, (ServoParameter)dtgSvr.SelectedItem, "DefaultValueText", _cdx);
                    break;
                case "mnuModifyMinValue":
                case "mnuModifyMinValueRightKey":
                    await OnLineServoSet(this, (ServoParameter)dtgSvr.SelectedItem, "MinimumValueText", _cdx);
                    break;
                case "mnuModifyMaxValue":
                case "mnuModifyMaxValueRightKey":
                    await OnLineServoSet(this, (ServoParameter)dtgSvr.SelectedItem, "MaximumValueText", _cdx);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 离线伺服参数界面在状态栏中，文件路径后的按钮，点击后能打开文件所在路径
        /// </summary>
        private void SbiPath_Click(object sender, RoutedEventArgs e)
        {
            // Opens Explorer on the folder part of the shown path; for example "dir\sub\file.prm"
            // opens "dir\sub". Text with no backslash does nothing.
            string strContent = sbiPath.Content?.ToString() ?? string.Empty;
            int iPos = strContent.LastIndexOf("\\");
            if (iPos < 0) return;
            string strPath = strContent.Substring(0, iPos);
            System.Diagnostics.Process.Start("explorer.exe", strPath);
        }
        /// <summary>
        /// 菜单“导入XML”点击事件
        /// </summary>
        private void MnuImportXML_Click(object sender, RoutedEventArgs e)
        {
            // Positions the XML import window from the primary screen size and this window's Width
            // and Height, then shows it modally.
            WinServoParamImport2 winImport_XML = new WinServoParamImport2(_mainWin, this, _cdx, false, 1);
            double buf_ScreenHeigth = SystemParameters.FullPrimaryScreenHeight;
            double buf_ScreenWeigth = SystemParameters.FullPrimaryScreenWidth;
            winImport_XML.Top = (buf_ScreenHeigth - Height) / 2;
            winImport_XML.Left = (buf_ScreenWeigth - Width) / 2;
            winImport_XML.ShowDialog();
        }

        private void cmbAxis_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selected axis already has a window in dicSvr, that window is focused.
            // Otherwise the first drive in any port whose key matches the entry's ID gets a new
            // online window, which is registered, given permissions, shown and added to dicSvr.
            if (_mainWin.dicSvr.Where(x => x.Key == Convert.ToInt32(((sender as ComboBox).SelectedItem as AxisSvr).ID)).ToList().Count > 0)
            {
                _mainWin.dicSvr.Where(x => x.Key == Convert.ToInt32(((sender as ComboBox).SelectedItem as AxisSvr).ID)).FirstOrDefault().Value.Focus();
            }
            else
            {
                foreach (KeyValuePair<int, Dictionary<int, DorveDor>> portAndDrive in _mainWin.dic_CDX)
                {
                    foreach (KeyValuePair<int, DorveDor> drive in portAndDrive.Value)
                    {
                        if (((sender as ComboBox).SelectedItem as AxisSvr).ID == drive.Key.ToString())
                        {
                            _mainWin.win.wServo = new WinServoParam(_mainWin, drive.Value, true);
                            if (_mainWin.win.wServo.WindowState == WindowState.Minimized)
                            {
                                _mainWin.win.wServo.WindowState = WindowState.Normal;
                            }
                            if (Global.Main.win.wServoInit == null || !Global.Main.win.wServoInit.IsLoaded)
                            {
                                // A servo-init window is created when the shared one is missing or
                                // not loaded, so the reset command in the new window finds one.
                                _mainWin.win.wServoInit = new WinServoInit(_mainWin,false);
                            }
                            _mainWin.AddToWindowInfo(_mainWin.win.wServo, true, drive.Value.PortNumber, drive.Value.Axis);
                            Global.gUser.SetControlAuthority(_mainWin.win.wServo, drive.Value, ((int)_mainWin.gLogin.User.UserType));
                            Global.Main.win.wServo.Focus();
                            _mainWin.win.wServo.Show();
                            // dicSvr is keyed by axis, and Dictionary.Add throws on a duplicate
                            // key. The lookup above and the removal in WinServoParam_Closed keep
                            // one entry per open axis.
                            _mainWin.dicSvr.Add(drive.Value.Axis, Global.Main.win.wServo);
                            return;
                        }
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Same as cmbAxis_SelectionChanged, but the axis key comes from the button's Tag,
            // which Convert.ToInt32 must be able to parse.
            if (_mainWin.dicSvr.Where(x => x.Key == Convert.ToInt32((sender as Button).Tag)).ToList().Count > 0)
            {
                _mainWin.dicSvr.Where(x => x.Key == Convert.ToInt32((sender as Button).Tag)).FirstOrDefault().Value.Focus();
            }
            else
            {
                foreach (KeyValuePair<int, Dictionary<int, DorveDor>> portAndDrive in _mainWin.dic_CDX)
                {
                    foreach (KeyValuePair<int, DorveDor> drive in portAndDrive.Value)
                    {
                        if ((sender as Button).Tag.ToString() == drive.Key.ToString())
                        {
                            _mainWin.win.wServo = new WinServoParam(_mainWin, drive.Value, true);
                            if (_mainWin.win.wServo.WindowState == WindowState.Minimized)
                            {
                                _mainWin.win.wServo.WindowState = WindowState.Normal;
                            }
                            if (Global.Main.win.wServoInit == null || !Global.Main.win.wServoInit.IsLoaded)
                            {
                                _mainWin.win.wServoInit = new WinServoInit(_mainWin,false);
                            }
                            _mainWin.AddToWindowInfo(_mainWin.win.wServo, true, drive.Value.PortNumber, drive.Value.Axis);
                            Global.gUser.SetControlAuthority(_mainWin.win.wServo, drive.Value, ((int)_mainWin.gLogin.User.UserType));
                            Global.Main.win.wServo.Focus();
                            _mainWin.win.wServo.Show();
                            _mainWin.dicSvr.Add(drive.Value.Axis, Global.Main.win.wServo);
                            return;
                        }
                    }
                }
            }
        }
    }
}
