/*
 * Shows a debug view of the variables in a native variable database and reads or writes their
 * values on the connected drive. Opening a file through OpenDebugFile queries the variable table
 * into VarRoot.Child, which is the grid's source. It then restores the favorites and history kept
 * in the registry and runs btnGetInfo_Click. Expanding a row inserts its children directly after
 * it in that same flat list, so GetVarChilds recovers a subtree from the Level values alone and
 * ReadDebugInfo reads it in one request. VarSel is the shared selection used by expanding,
 * writing, favorites and the trace-channel menu, and db3File must be set by a successful open
 * before the other native commands act on it.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.IO;
using DorveDor;
using DriveMaster.Src.DataTrace;
using static DorveDor.Property;
using static DorveDor.Enums;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Windows.Input;
using Microsoft.Win32;
using Forms = System.Windows.Forms;

namespace DriveMaster
{
    /// <summary>
    /// WinDebug.xaml 的交互逻辑
    /// </summary>
    public partial class WinDebug : Window
    {
        /// <summary>
        /// Native entry point driven by a command word plus a data string. The callers here treat a
        /// status of zero (or not above zero) as failure and read text output from result, which
        /// they cast to string.
        /// </summary>
        [DllImport("CoffList3.dll", CharSet = CharSet.Ansi)]
        public static extern int CoffCommand(string file, string cmd, string dat, ref object result);

        /// <summary>
        /// Root node whose Child collection is the whole flat list shown in dtgVars. Expanded
        /// children are inserted into this list rather than into their parent's Child.
        /// </summary>
        CoffVariableProp VarRoot; //数据显示源
        /// <summary>
        /// Set by grid selection or a mouse press. It stays null until a row is picked, and every
        /// handler that uses it returns early on null.
        /// </summary>
        CoffVariableProp VarSel; //当前选择的目标
        /// <summary>
        /// Post-incremented inside the status text, so the first write reports 0. ReadCount below
        /// works the same way for reads.
        /// </summary>
        private int WriteCount = 0;
        private int ReadCount = 0;
        /// <summary>
        /// The five recent-file menu items. Their count sets how many slots hisFiles holds and how
        /// many registry values HistoryFiles reads and writes.
        /// </summary>
        MenuItem[] menus;
        private MainWindow Main;
        private DorveDor _cdx;
        /// <summary>
        /// Set from the file's CPU answer. It adds a flag to read lengths for CPU2, is passed to
        /// writes and trace channels, and prefixes the registry value names of favorites and
        /// history.
        /// </summary>
        private CPU CpuCore = CPU.CPU1;//默认使用CPU1;
        public string db3File = string.Empty;
        /// <summary>
        /// Recent files with the newest at index 0. Empty strings are used as placeholders for
        /// unused slots.
        /// </summary>
        List<string> hisFiles = new List<string>();
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="win"></param>
        /// <param name="mdcx"></param>
        public WinDebug(MainWindow win, DorveDor mdcx)
        {
            InitializeComponent();
            Main = win;
            Owner = win;
            _cdx = mdcx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            // The title only includes the drive's remark text and axis number when the drive is
            // online, because it reads from _cdx.Data.
            if (_cdx.isDriveProOnLine)
            {
                this.Title = DriveMaster.Properties.Res.Helper.调试 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                this.Title = DriveMaster.Properties.Res.Helper.调试 + " [" + DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }
            // The root record's name field is "root", which is the name GetVarPathName and
            // AddToHistory stop at when walking up parents.
            VarRoot = new CoffVariableProp("0,S,&H00000000,ROOT,root,,&H00000000,0", null);
            // Must be filled before HistoryFiles runs, because HistoryFiles and UpdateMenuFiles
            // index this array.
            menus = new MenuItem[] { mnuFile0, mnuFile1, mnuFile2, mnuFile3, mnuFile4 };
            HistoryFiles(false);
        }

        #region "工具栏"
        /// <summary>
        /// Lets the user pick a firmware .out file, remembers its folder, then runs the native
        /// "Export" command on a separate thread so the window stays responsive. The status and
        /// result of that call are not used.
        /// </summary>
        private void MnuConvert_Click(object sender, RoutedEventArgs e)
        {
            string lastFile = "";
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey regedit = HKCU.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (regedit != null) { lastFile = regedit.GetValue("DebugOutFile") as string; }
            // Guarantees a Config folder under the program directory, so the dialog always has a
            // start folder to fall back to.
            if (!(Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))) Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
            // The fallback applies when the registry value is missing, empty, or names a folder
            // that no longer exists.
            if (lastFile == string.Empty || lastFile == null || Directory.Exists(lastFile) == false) lastFile = AppDomain.CurrentDomain.BaseDirectory + @"Config";
            string sFile = "*.out";
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
            ofd.DefaultExt = "*.out";
            ofd.Filter = "DSP Firmware file|*.out";
            ofd.FileName = sFile;
            ofd.InitialDirectory = lastFile;
            if (ofd.ShowDialog() != Forms.DialogResult.OK) return;
            sFile = ofd.FileName;
            //更新路径
            RegistryKey HKCU1 = Registry.CurrentUser;
            RegistryKey registry = HKCU1.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
            if (registry == null) registry = HKCU1.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
            // Only the folder is stored, not the file, so the next dialog opens in that directory.
            if (registry != null) registry.SetValue("DebugOutFile", Path.GetDirectoryName(sFile));
            
            //打开*.out文件
            Thread hThread = new Thread(new ThreadStart(() =>
            {
                object result = string.Empty;
                int sta = CoffCommand(sFile, "Export", sFile, ref result);
            }
            ));
            hThread.Start();
        }

        /// <summary>
        /// Works the same way as MnuConvert_Click, but for .db3 debug databases under the
        /// "DebugDataBase" value. It then awaits OpenDebugFile to load the chosen file.
        /// </summary>
        private async void mnuOpen_Click(object sender, RoutedEventArgs e)
        {
            string lastFile = "";
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey regedit = HKCU.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (regedit != null) { lastFile = regedit.GetValue("DebugDataBase") as string; }
            if (!(Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))) Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
            if (lastFile == string.Empty || lastFile == null || Directory.Exists(lastFile) == false) lastFile = AppDomain.CurrentDomain.BaseDirectory + @"Config";

            string sFile = "*.db3";
            Forms.OpenFileDialog ofd = new Forms.OpenFileDialog();
            ofd.DefaultExt = "*.db3";
            ofd.Filter = "DSP Debug file|*.db3";
            ofd.FileName = sFile;
            ofd.InitialDirectory = lastFile;
            if (ofd.ShowDialog() != Forms.DialogResult.OK) return;
            sFile = ofd.FileName;
            //更新路径
            RegistryKey HKCU1 = Registry.CurrentUser;
            RegistryKey registry = HKCU1.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path",true);
            if (registry == null) registry = HKCU1.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Path",true);
            if (registry != null) registry.SetValue("DebugDataBase", Path.GetDirectoryName(sFile));
            await OpenDebugFile(sFile);
        }

        /// <summary>
        /// Empties the grid list and both side lists, resets the CPU label, and sends "Close" for
        /// the current db3File.
        /// </summary>
        private void mnuClose_Click(object sender, RoutedEventArgs e)
        {
            VarRoot.Child.Clear();
            this.lbCPU.Content = "cpu";
            object result = string.Empty;
            int sta = CoffCommand(db3File, "Close", "", ref result);
            this.lsbFavorites.Items.Clear();
            this.lsbHistory.Items.Clear();
        }

        private void mnuTest_Click(object sender, RoutedEventArgs e)
        {
            object result = string.Empty;
            // Sends "ENUM" with "*" as the file argument. The status and result are discarded.
            int sta = CoffCommand("*", "ENUM", "", ref result);
        }

        private void mnuNewWindow_Click(object sender, RoutedEventArgs e)
        {
            // The new window shares the same main window and drive object, so both windows talk to
            // the same drive.
            new WinDebug(Main, _cdx).Show();
        }
        #endregion

        #region "上部工具栏"
        private void lbCPU_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the CPU label opens the database dialog. The null event args are never read
            // by mnuOpen_Click.
            mnuOpen_Click(sender, null);
        }

        /// <summary>
        /// Autocomplete for the find box. Enter runs the search, Up and Down open the drop-down,
        /// and any other key asks the database for matching names.
        /// </summary>
        private void cboFind_KeyUp(object sender, KeyEventArgs e)
        {
            string word = cboFind.Text;
            object result = string.Empty;
            if (word == null || word.Length == 0) return;
            ComboBox BoxSource = (ComboBox)sender;
            // The editable ComboBox keeps its text box in its template under this part name. It is
            // needed to read and restore the caret, and the handler gives up when the template has
            // no such box.
            TextBox BoxText = BoxSource.Template.FindName("PART_EditableTextBox", BoxSource) as TextBox;
            if (BoxText == null)
            {
                return;
            }

            int caretIndex = BoxText.CaretIndex;

            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // With exactly one suggestion, Enter accepts it before searching. For example,
                // typing "spd" with the single suggestion "speedRef" searches for "speedRef".
                if (cboFind.Items.Count == 1)
                {
                    cboFind.Text = cboFind.Items[0].ToString();
                }
                BoxText.CaretIndex = cboFind.Text.Length;
                cboFind.IsDropDownOpen = false;

                FindVariable(cboFind.Text);
                return;
            }
            if (e.Key == Key.Up)
            {
                cboFind.IsDropDownOpen = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                cboFind.IsDropDownOpen = true;
                // Pressing Down while the first item is selected moves the selection straight to
                // the second item.
                if (cboFind.SelectedIndex == 0) cboFind.SelectedIndex = 1;
                e.Handled = true;
            }
            else
            {
                // Asks "ListVar" for names matching the typed word, passing the table, column,
                // word and 20 as one comma-separated string. A nonzero status means result holds
                // one suggestion per CRLF line.
                int sta = CoffCommand(db3File, "ListVar", "TabVariable,sName," + word + ",20", ref result);
                if (sta != 0)
                {
                    var ls = ((string)result).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();//以回车键拆分成字符串
                    cboFind.ItemsSource = ls;
                    // Text and caret are set again after the source swap, so the typed word and
                    // the cursor position stay as the user left them.
                    cboFind.Text = word;
                }
                cboFind.IsDropDownOpen = true;
                BoxText.CaretIndex = word.Length;
            }
        }

        private void cboFind_DropDownClosed(object sender, EventArgs e)
        {
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            FindVariable(cboFind.Text);
        }
        #endregion

        #region DataGrid功能
        //右键菜单操作----------------------------------------------------
        private void dtgVars_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Refreshes the channel items before the context menu shows, so they reflect the trace
            // window's current channels.
            UpdateTraceMenuItem();
        }
        /// <summary>
        /// 收藏变量
        /// </summary>
        private void TraceMenuItemFavorites_Click(object sender, RoutedEventArgs e)
        {
            // Stores the selected variable's top-level name, as returned by GetVarPathName with
            // onlyParentName, so that FindVariable can later match it against the grid list.
            if (VarSel == null) return;
            string FullName = GetVarPathName(VarSel, true);
            //避免重复添加
            if (lsbFavorites.Items.Count == 0)
            {
                lsbFavorites.Items.Add(FullName.TrimEnd('.'));
                SaveVariables();
            }
            else
            {
                // Adds the name only after the last entry has been compared without a match. Each
                // addition is persisted right away by SaveVariables.
                for (int i = 0; i < lsbFavorites.Items.Count; i++)
                {
                    if (FullName == lsbFavorites.Items[i].ToString())
                    {
                        //已经存在了
                        return;
                    }
                    else
                    {
                        if (i + 1 == lsbFavorites.Items.Count)
                        {
                            //最后还是不存在，则新增
                            lsbFavorites.Items.Add(FullName.TrimEnd('.'));
                            SaveVariables();
                        }
                    }
                }
            }
        }

        private void TraceMenuItemCollapsed_Click(object sender, RoutedEventArgs e)
        {
            /*-折叠全部下级菜单对象-*/
            for (int i = 1; i < VarRoot.Child.Count; i++)
            {
                if (VarRoot.Child[i].Level > 1)
                {
                    VarRoot.Child[i].IsVisible = Visibility.Collapsed;
                    VarRoot.Child[i].IsExpand = false;
                }
                VarRoot.Child[i].IsExpand = false;
            }
        }
        #endregion

        #region ListBox
        private void lsbFavorites_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //执行收藏项目
            FindVariable(lsbFavorites.SelectedValue as string);
        }

        private void lsbHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //执行历史项目
            FindVariable(lsbHistory.SelectedValue as string);
        }

        private void FavoritesMenu_Delete(object sender, RoutedEventArgs e)
        {
            // Every change to either list is written straight back to the registry. SaveVariables
            // always rewrites both lists under the current CpuCore.
            if (lsbFavorites.SelectedItem != null) lsbFavorites.Items.Remove(lsbFavorites.SelectedItem);
            SaveVariables();
        }

        private void FavoritesMenu_Clear(object sender, RoutedEventArgs e)
        {
            lsbFavorites.Items.Clear();
            SaveVariables();
        }

        private void HistoryMenu_Delete(object sender, RoutedEventArgs e)
        {
            if (lsbHistory.SelectedItem != null) lsbHistory.Items.Remove(lsbHistory.SelectedItem);
            SaveVariables();
        }

        private void HistoryMenu_Clear(object sender, RoutedEventArgs e)
        {
            lsbHistory.Items.Clear();
            SaveVariables();
        }

        #endregion

        #region --变量操作--
        /// <summary>
        /// 选择变量菜单
        /// </summary>
        private void dtgVars_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The grid items are CoffVariableProp objects, so this cast only fails if the
                // source changes. Any failure is reported in a message box.
                VarSel = (CoffVariableProp)dtgVars.SelectedItem;
                if (VarSel == null) return;
                // Shows the full dotted path. For a variable v under member m under top-level t,
                // GetVarPathName builds "m.", then "t.m.", and then "t.m.v".
                labVarPath.Content = GetVarPathName(VarSel);
            }
            catch (Exception ex)
            {
                MessageBox.Show("dtgVars_SelectionChanged:" + ex.Message);
                return;
            }
        }

        private void dtgVars_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Also captures the row under a mouse press, so VarSel is current even when the
                // selection itself did not change.
                VarSel = (CoffVariableProp)dtgVars.SelectedItem;
            }
            catch (Exception ex)
            {
                MessageBox.Show("dtgVars_MouseDown:" + ex.Message);
                return;
            }
        }

        private void ExpanderButton_Click(object sender, RoutedEventArgs e)
        {
            if (VarSel == null) return;
            // When the list holds only the item itself and the item reports children, the children
            // have not been loaded yet. In that case the double-click path loads and reads them;
            // otherwise only the visibility of descendants already loaded is toggled.
            var ls = GetVarChilds(VarSel);
            if (ls.Count == 1 && VarSel.HasChildren == true)
            {
                DtgVars_MouseDoubleClick(this.dtgVars, null);
            }
            else
            {
                for (int i = 1; i < ls.Count; i++)
                {
                    // Index 0 is the item itself and is skipped. The descendants follow the
                    // current IsExpand value of VarSel.
                    ls[i].IsVisible = VarSel.IsExpand ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void dtgVars_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion 
        private void mnuFile_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Rebuilt on every opening, so the black or gray colouring reflects whether each file
            // exists at that moment.
            UpdateMenuFiles();
        }
        private async void mnuLastFile_Click(object sender, RoutedEventArgs e)
        {
            var src = sender as MenuItem;
            if (src == null) return;
            // The Tag holds the slot index as text. The index is checked against hisFiles before
            // that file is opened.
            int t = Convert.ToInt32(src.Tag as string);
            if (t < hisFiles.Count) await OpenDebugFile(hisFiles[t]);
        }

        #region ---- 刷新相关 ----
        /// <summary>
        /// 读变量数据
        /// </summary>
        /// 
        private async void DtgVars_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // e is null when ExpanderButton_Click calls this handler. Real double-clicks are
                // ignored on shape rectangles and text boxes, so editing a value cell does not
                // trigger an expand or read.
                if (e != null)
                {
                    if (e.OriginalSource is System.Windows.Shapes.Rectangle) return;
                    if (e.Source is TextBox) return;
                    if (e.ButtonState != MouseButtonState.Pressed) return;
                }
                if (ExpandVarItem(VarSel) == true)
                {
                    //!!!如果展开后，需要再读一下值
                    VarSel = await ReadDebugInfo(VarSel);
                    AddToHistory(VarSel);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DtgVars_MouseDoubleClick:" + ex.Message);
            }
        }

        /// <summary>
        /// 写变量数据
        /// </summary>
        private async void sValue_OnValue_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter writes the typed decimal text. Marking the key handled keeps Enter from
            // reaching the grid.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                TextBox txt = sender as TextBox;
                await Task.Run(() => 
                { 
                    // The write is dispatched back onto the UI thread because WriteDebugInfo reads
                    // VarSel and updates controls.
                    this.Dispatcher.Invoke(new Action(()=> WriteDebugInfo(txt.Text, false))); 
                });
            }
        }

        private async void sValueHex_OnValue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
                TextBox txt = sender as TextBox;
                await Task.Run(() =>
                {
                    // Prefixes "0x" to the hex cell text, and passes true so WriteDebugInfo writes
                    // the value as UINT32 whatever the declared type is.
                    this.Dispatcher.Invoke(new Action(() => WriteDebugInfo("0x" + txt.Text, true)));
                });
            }
        }
        #endregion

        #region ---data.db 操作----
        /// <summary>
        /// 加载数据库
        /// </summary>
        private async Task<bool> OpenDebugFile(string sFile)
        {
            // Loads a database: updates the recent-file list, opens the file, sets the CPU and
            // variable list, restores the saved lists and reads the first info variable. It
            // returns false if the path is empty, the file is missing or the open fails.
            this.lbFile.Content = sFile;
            if (sFile.Length == 0) return false;
            if (File.Exists(sFile))
            {
                //更新History
                if (hisFiles.Contains(sFile)) { hisFiles.Remove(sFile); hisFiles.Insert(0, sFile); }
                else { hisFiles.RemoveAt(hisFiles.Count - 1); hisFiles.Insert(0, sFile); }
                HistoryFiles(true);
            }
            else
            {
                // A missing file is removed from the list, an empty slot is appended, the list is
                // saved and an error is shown.
                hisFiles.Remove(sFile);
                hisFiles.Add("");
                HistoryFiles(true);
                MessageBox.Show(Properties.Resources.文件不存在 + sFile, Properties.Resources.提示, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            object result = string.Empty;
            int sta = 0;
            sta = CoffCommand(sFile, "Open", sFile, ref result);
            // On a zero status the window keeps its previous database, list and db3File.
            if (sta == 0) return false;
            // The grid is detached before the lists change, then re-attached to the rebuilt
            // VarRoot.Child.
            dtgVars.ItemsSource = null;
            this.lsbFavorites.Items.Clear();
            this.lsbHistory.Items.Clear();
            db3File = sFile; //连接DB3数据库
            sta = CoffCommand(db3File, "CPU", "", ref result);
            CpuCore = CPU.CPU1;
            // Any answer other than "CPU1" or "CPU2" leaves CPU1 as the default.
            if (result.Equals("CPU1")) CpuCore = CPU.CPU1;
            if (result.Equals("CPU2")) CpuCore = CPU.CPU2;
            this.lbCPU.Content = CpuCore.ToString();
            sta = CoffCommand(db3File, "Query", "TabVariable", ref result);
            // Only a positive status replaces the variable list. Each CRLF line of the result
            // becomes one top-level entry.
            if (sta > 0)
            {
                VarRoot.Child.Clear();
                AddString2VarProp(VarRoot, (string)result);
            }
            lbStatus.Content = VarRoot.Child.Count.ToString();            
            dtgVars.ItemsSource = VarRoot.Child;
            lbVarCount.Content = VarRoot.Child.Count.ToString();
            // Runs after CpuCore is set and after both side lists were cleared. This is because
            // the registry value names carry the CPU prefix, and the lists would otherwise show
            // duplicates.
            ReadVariables();
            //主动启动读取双项数据
            await Task.Run(() =>  this.Dispatcher.Invoke(new Action(() => btnGetInfo_Click(btnGetInfo, null))));

            return true;
        }

        /// <summary>
        /// Matches names case-insensitively on the part before the first '['. For example, "Arr[3]"
        /// and "arr" both become "arr". Selects and scrolls to the first match, or writes a
        /// not-found message to the status bar.
        /// </summary>
        private bool FindVariable(string var)
        {
            if (var == null || var.Length == 0) return false;
            string name = string.Empty;
            foreach (CoffVariableProp item in VarRoot.Child)
            {
                name = item.Name.ToLower().Split('[')[0];
                if (name == var.ToLower().Split('[')[0])
                {
                    // Before selecting the match, it selects and scrolls to the last row and
                    // focuses the grid. It then selects and scrolls to the match itself.
                    dtgVars.SelectedItem = dtgVars.Items[dtgVars.Items.Count-1];
                    dtgVars.CurrentColumn = dtgVars.Columns[0];
                    dtgVars.ScrollIntoView(dtgVars.SelectedItem, dtgVars.CurrentColumn);
                    dtgVars.Focus();

                    dtgVars.SelectedItem = item;
                    dtgVars.CurrentColumn = dtgVars.Columns[0];
                    dtgVars.ScrollIntoView(dtgVars.SelectedItem, dtgVars.CurrentColumn);
                    return true;
                }
            }

            lbStatus.Content = Properties.Resources.未找到相关变量 + var + "]";
            return false;
        }
        #endregion

        //右键菜单操作
        private async void TraceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            //变更示波器的变量配置
            int chNo = Convert.ToInt32(((MenuItem)sender).Tag.ToString());
            // The menu Tag holds a channel index from 0 to 7. The selected variable's name,
            // address, type and CPU go to that channel of the open trace window.
            if (chNo < 0 || chNo > 7) return;
            if (VarSel == null) return;
            if (_cdx.wTrace != null)
            {
                await _cdx.wTrace.SelectVariable(chNo, VarSel.Name, VarSel.Address, VarSel.DataType, CpuCore);
            }
        }

        /// <summary>
        /// 更新示波器配置菜单
        /// </summary>
        private void UpdateTraceMenuItem()
        {
            // Without a trace window, the send-to-trace menu is disabled.
            if (_cdx.wTrace != null) //已经打开示波器了
            {
                mnuSendTrace.IsEnabled = _cdx.wTrace.IsLoaded;
                MenuItem[] mnus = new MenuItem[] { this.mnuCH1, this.mnuCH2, this.mnuCH3, this.mnuCH4, this.mnuCH5, this.mnuCH6, this.mnuCH7, this.mnuCH8 };
                var ls = _cdx.wTrace.GetChannelParam();
                for (int i = 0; i < ls.Count; i++)
                {
                    if (i <= _cdx.wTrace.VM.CurrentSelectedConfig.ChannelQty-1) //通道数数量以内
                    {
                        // A channel text that does not start with "CH" is treated as an assigned
                        // variable name. It is shown checked with that name, while unassigned
                        // channels read "To Trace CH" plus the 1-based number.
                        if (ls[i].Substring(0, 2) != "CH")
                        {
                            mnus[i].IsChecked = true;
                            mnus[i].Header = ls[i];
                        }
                        else
                        {
                            mnus[i].IsChecked = false;
                            if (ls[i].Substring(0, 2) != "CH") mnus[i].Header = ls[i];
                            else mnus[i].Header = "To Trace CH" + (i + 1).ToString();
                        }
                    }
                    else 
                    { 
                        mnus[i].IsChecked = false;
                        if (ls[i].Substring(0, 2) != "CH") mnus[i].Header = ls[i];
                        else mnus[i].Header = "To Trace CH" + (i + 1).ToString();
                    }
                    mnus[i].IsEnabled = _cdx.wTrace.VM.CurrentSelectedConfig.ChannelQty >= i ? true : false;
                }
            }
            else this.mnuSendTrace.IsEnabled = false;
        }


        /// <summary>
        /// 将文本行转换成子变量
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="data"></param>
        public void AddString2VarProp(CoffVariableProp parent, string data)
        {
            // Turns each CRLF line into a child of parent. Empty data returns before the Clear, so
            // the existing children stay.
            var ls = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (ls.Count == 0) return;
            parent.Child.Clear();
            //一行
            foreach (string item in ls)
            {
                var var = new CoffVariableProp(item, parent);
                // Children of pointers get absolute addresses. Under a data pointer the child uses
                // parent.Address + Offset, otherwise the pointer's Value + Offset. For example,
                // Value 0x8000 with Offset 4 gives 0x8004.
                if (parent.IsPointer || parent.IsDataPointer)
                {
                    if (parent.IsDataPointer) var.Address = (uint)(parent.Address + var.Offset);
                    else var.Address = (uint)((int)parent.Value + var.Offset);
                    // Marking the child as a data pointer makes its own children use its Address
                    // plus their Offset.
                    var.IsDataPointer = true;
                }
                parent.Child.Add(var);
            }//end foreach
        }

        /// <summary>
        /// 插入字符串内容到VarProp
        /// </summary>
        /// <param name="parent">插入VarPro的位置</param>
        /// <param name="data">内容字符串</param>
        /// <param name="IsVisible">子节点是否可见</param>
        public void InsertString2VarProp(CoffVariableProp parent, string data, bool IsVisible = true)
        {
            // Unlike AddString2VarProp, the children go into the flat VarRoot.Child list directly
            // after parent, in line order, which is what GetVarChilds and the grid rely on.
            var ls = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (ls.Count == 0) return;
            int idx = VarRoot.Child.IndexOf(parent) + 1;
            //一行
            foreach (string item in ls)
            {
                var var = new CoffVariableProp(item, parent);
                if (parent.IsPointer || parent.IsDataPointer)
                {
                    // A parent that is both a pointer and a data pointer takes the Value path, so
                    // children are placed relative to the address the pointer holds.
                    if (parent.IsPointer && parent.IsDataPointer) { var.Address = (uint)((int)parent.Value + var.Offset); }
                    else
                    {
                        if (parent.IsDataPointer) var.Address = parent.Address + (uint)var.Offset;
                        else var.Address = (uint)((int)parent.Value + var.Offset);
                    }
                    var.IsDataPointer = true;
                }
                var.IsVisible = IsVisible ? Visibility.Visible : Visibility.Collapsed;
                // idx++ keeps the inserted lines in their original order. If parent is not in the
                // list, IndexOf returns -1 and insertion starts at the top.
                VarRoot.Child.Insert(idx++, var);
            }//end foreach
        }

        /// <summary>
        /// 获取Coff变量下级对象关联关系
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public List<CoffVariableProp> GetVarChilds(CoffVariableProp item)
        {
            // Returns item followed by the consecutive entries after it whose Level is greater
            // than item's. For example, Levels 1 (item), 2, 3, 2, 1 return the item plus the three
            // deeper entries.
            List<CoffVariableProp> ls = new List<CoffVariableProp>();
            int b = 0; int e = 0;
            e = VarRoot.Child.IndexOf(item) + 1;
            ls.Add(item);
            b = e;
            for (int i = b; i < VarRoot.Child.Count; i++)
            {
                if (VarRoot.Child[i].Level <= item.Level) break;
                ls.Add(VarRoot.Child[i]);
            }
            return ls;
        }

        private string GetVarPathName(CoffVariableProp var, bool onlyParentName = false)
        {
            var fullName = string.Empty;
            // With onlyParentName the result is the topmost ancestor below root, or the variable's
            // own name when it sits at the top. Otherwise it is the dotted path from that ancestor
            // down to the variable.
            CoffVariableProp par = var.Parent;
            while (par != null && par.Name != "root")
            {
                if (onlyParentName)
                {
                    //仅获取上级名称
                    if (par.Parent != null)
                    {
                        fullName = par.Name;
                        par = par.Parent;
                    }
                }
                else 
                { 
                    //获取路径名称
                    if (par.Parent != null)
                    {
                        fullName = par.Name + "." + fullName;
                        par = par.Parent; 
                    }
                }
            }
            // Only appends the variable's own name when a full path was asked for or no ancestor
            // was found.
            if (!(onlyParentName && fullName.Length != 0)) fullName += var.Name;
            return fullName.TrimEnd('.');
        }

        /// <summary>
        /// 展开Var变量，如果成功返回true
        /// </summary>
        /// <param name="var"></param>
        /// <returns></returns>
        private bool ExpandVarItem(CoffVariableProp var)
        {
            try
            {
                // A variable without children, or one whose HasChildren throws, counts as
                // expanded, so the caller still reads it.
                if (var?.HasChildren != true) return true; //无子变量可以展开
            }
            catch 
            { 
                return true; 
            }//未展开前无法调用
            // Without the original attribute there is nothing to send to "Find", so expansion
            // fails.
            if (var.OriginalAttribute == null || var.OriginalAttribute.Length == 0) return false;
            //展开过的变量
            bool IsVisible = true;
            //此处动态加载数据
            if (var.ChildCount == 0)
            {
                // Arrays with 256 or more items ask for confirmation first. For example, 300 items
                // prompt the user and 255 do not, and declining returns false.
                if (var.ArraySize >= 256) if (MessageBox.Show(Properties.Resources.当前结构有 + var.ArraySize.ToString() + Properties.Resources._项_展开和读取时间较长_是否继续, Properties.Resources.提示, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
                //判断是否是指针对象，如果是指针就展开指针对象的值 未解决ARRAY为指针的情况
                if (var.IsPointer && var.VarType != "S" && var.VarType != "U" && var.ArraySize == 0)
                {
                    string t = var.DataType.TrimEnd('*');
                    string result = "-1,V,&H" + var.Value.ToString("X8") + "," + t + ",*(" + var.Name + "),,&H" + var.Address.ToString("X8") + ",0";
                    InsertString2VarProp(var, result, true);
                }
                else
                {
                    object result = string.Empty;
                    // For structures and arrays, the database returns the member lines for this
                    // attribute.
                    int sta = CoffCommand(db3File, "Find", var.OriginalAttribute, ref result);
                    // Members of a char array (tested on VarSel) are inserted hidden, and the row
                    // is marked not expanded.
                    IsVisible = VarSel.DataType.ToUpper().Contains("CHAR") && VarSel.ArraySize > 0 ? false : true;
                    if (sta > 0) InsertString2VarProp(var, (string)result, IsVisible);
                }
                var.IsExpand = IsVisible;
                // Selecting and scrolling to the variable keeps it in view after rows were
                // inserted below it.
                dtgVars.SelectedItem = var;
                dtgVars.ScrollIntoView(var);
                this.lbVarCount.Content = VarRoot.Child.Count.ToString();
            }
            return true;
        }

        #region ---IO操作-读写单变量---
        /// <summary>
        /// Parses the text, converts it to the raw form for the variable's debug type and writes it
        /// to VarSel.Address. The row then flashes green-yellow on success or red on failure,
        /// fading to white over one second.
        /// </summary>
        private async void WriteDebugInfo(string value, bool IsHex)
        {
            if (VarSel == null) return;
            ulong v = 0;
            double d = 0;
            try
            {
                // Any text GetStringValue rejects stops the write with a message, so nothing is
                // sent.
                d = ExFunctions.GetStringValue(value, 10);
            }
            catch (Exception)
            {
                d = 0;
                MessageBox.Show("WriteDebugInfo" + value + DriveMaster.Properties.Res.Helper.数据非法);
                return;
            }
            DEBUG_TYPE etp = WinDataTracking.GetDebugTypeFromVar(VarSel.DataType);
            if (IsHex) etp = DEBUG_TYPE.UINT32;
            v = WinDataTracking.ValueToDebugData(etp, d);
            // For bit fields the new bits are merged into the last read Value at BitOffset and
            // BitLen, so the other bits of the word keep that value.
            if (VarSel.BitLen > 0) v = DorveDor.SetBits(VarSel.Value, v, VarSel.BitOffset, VarSel.BitLen);
            bool sta = await _cdx.DebugWrite(VarSel.Address, v, VarSel.DataLen, CpuCore, "", CommunicationProtocol.CommandPriorityLevel.High);
            //变色
            var ani = new System.Windows.Media.Animation.ColorAnimation(sta ?System.Windows.Media.Colors.GreenYellow : System.Windows.Media.Colors.Red, System.Windows.Media.Colors.White, new Duration(TimeSpan.FromMilliseconds(1000.0)));
            var bkg = new System.Windows.Media.SolidColorBrush();
            // The animation runs on a new brush that is then assigned to the row, so each write
            // restarts the flash.
            bkg.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, ani);
            VarSel.Background = bkg;
            this.lbStatus.Content = string.Format(Properties.Resources.写入调试信息_0_次数_1_响应时间_2_ms, _cdx.LastRxStatus, WriteCount++, _cdx.LogCOM.ResponseTime);//!!!写入状态：OK，次数：1, 响应时间44mS
        }

        /// <summary>
        /// Reads varsel and every loaded descendant in one DebugRead, then converts the raw values
        /// to display text. On failure the values stay untouched and the row shows a brush that is
        /// never animated.
        /// </summary>
        private async Task<CoffVariableProp> ReadDebugInfo(CoffVariableProp varsel)
        {
            if (varsel == null)
            {
                return varsel;
            }
            string format = "0";
            double v = 0;
            int qty = 0;
            var lsVar = GetVarChilds(varsel);
            qty = lsVar.Count;
            uint[] addrs = new uint[qty]; ushort[] datlen = new ushort[qty]; 
            for (int i = 0; i < qty; i++)
            {
                addrs[i] = lsVar[i].Address; datlen[i] = (ushort)(int)lsVar[i].DataLen;
                // For CPU2, bit 0x10 is set on each length. For example, a DataLen of 2 is sent as
                // 0x12.
                if (CpuCore == CPU.CPU2) datlen[i] |= 0x10; //判断CPU
            }
            bool sta = await _cdx.DebugRead(addrs, datlen);
            this.lbStatus.Content = string.Format(Properties.Resources.读取_0_次数_1_数量_2_响应时间_3_ms, _cdx.LastRxStatus, ReadCount++, qty, _cdx.LogCOM.ResponseTime);//!!!读取状态：OK，次数：1, 响应时间44mS

            //变色
            var ani = new System.Windows.Media.Animation.ColorAnimation(sta ? System.Windows.Media.Colors.GreenYellow : System.Windows.Media.Colors.Red, System.Windows.Media.Colors.White, new Duration(TimeSpan.FromMilliseconds(1500.0)));
            var bkg = new System.Windows.Media.SolidColorBrush();
            varsel.Background = bkg;
            if (sta == false) return varsel;
            string sdat = null; //字符串附加变量
            // Values are matched to entries by position, up to the shorter of the two lists.
            for (int i = 0; i < Math.Min(lsVar.Count, _cdx.lsDebugReadValue.Count); i++)
            {
                lsVar[i].Value = _cdx.lsDebugReadValue[i];
                //附加
                if (lsVar[i].DataType.ToUpper().Contains("CHAR") && i > 0 && i < lsVar.Count - 1) sdat += ((char)(lsVar[i].Value & 0xFF)).ToString();
                //字符串,结构体
                if (lsVar[i].DataType.ToUpper().Contains("CHAR"))
                {
                    byte[] numbers = new byte[] { (byte)(lsVar[i].Value & 0xFF) };
                    // Char entries show their low byte as a single ASCII character instead of a
                    // number.
                    lsVar[i].ValueText = System.Text.Encoding.ASCII.GetString(numbers);
                }
                //数据需要转义 支持16进制显示
                else
                {
                    DEBUG_TYPE tp = WinDataTracking.GetDebugTypeFromVar(lsVar[i].DataType);
                    v = DorveDor.DebugDataToValue(tp, lsVar[i].Bytes, lsVar[i].Value, ref format);
                    // Decimal formats switch to exponent notation for very small nonzero or very
                    // large values. For example, 0.00005 becomes "5.000000e-005", and 2e9 is shown
                    // as an exponent too.
                    if (format.Contains('.'))
                    {
                        if (Math.Abs(v)<0.0001 && v !=0) format = "e";
                        if (Math.Abs(v) > 1000000000) format = "e";//e10开始变成E+10的模式了，暂时限制e9;
                    }
                    lsVar[i].ValueText = v.ToString(format);
                }
            }
            varsel.ToolTip = sdat;
            // The flash starts only after all values are updated, fading to white over 1.5
            // seconds.
            bkg.BeginAnimation(System.Windows.Media.SolidColorBrush.ColorProperty, ani);
            return varsel;
        }
        #endregion

        #region---- 历史记录操作-----
        /// <summary>
        /// 增加到历史列表中，去掉重复项
        /// </summary>
        private void AddToHistory(CoffVariableProp var)
        {
            if (var == null) return;
            string fullName = var.Name;
            var varPar = var.Parent;
            while (varPar.Name != "root" && varPar != null)
            {
                if (varPar.Parent != null)
                {
                    fullName = varPar.Name;
                    varPar = varPar.Parent;
                }
            }
            fullName = fullName.TrimEnd('.');
            //避免重复添加
            if (lsbHistory.Items.Count == 0)
            {
                lsbHistory.Items.Add(var.Name);
                SaveVariables();
            }
            else
            {
                for (int i = 0; i < lsbHistory.Items.Count; i++)
                {
                    // As with favorites, a new name is added only after the last entry is compared
                    // without a match.
                    if (fullName == lsbHistory.Items[i].ToString())
                    {
                        //已经存在了
                        return;
                    }
                    else
                    {
                        //最后还是不存在，则新增
                        if (i + 1 == lsbHistory.Items.Count)
                        {
                            lsbHistory.Items.Add(fullName.TrimEnd('.'));
                            SaveVariables();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes both lists as comma-joined strings under value names prefixed with the CPU, so
        /// each CPU keeps its own lists. For example, favorites "a" and "b" on CPU1 are stored as
        /// "a,b" under "CPU1 Favorites".
        /// </summary>
        private void SaveVariables()
        {

            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey regedit = HKCU.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Debug", true);
            if (regedit == null) regedit = HKCU.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Debug", true);
            if (regedit != null) 
            { 
                string s = string.Empty;
                //保存收藏Favorites
                foreach (string item in lsbFavorites.Items)
                {
                    s += item + ",";
                }
                regedit.SetValue(CpuCore.ToString() + " Favorites", s.TrimEnd(','));
                //保存历史记录History
                s = string.Empty; 
                foreach (string item in lsbHistory.Items)
                {
                    s += item + ",";
                }
                regedit.SetValue(CpuCore.ToString() + " History", s.TrimEnd(','));
            }
        }

        /// <summary>
        /// Restores both lists from the same CPU-prefixed values by splitting on commas. A missing
        /// key or value leaves the corresponding list unchanged.
        /// </summary>
        private void ReadVariables()
        {
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey regedit = HKCU.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Debug");
            if (regedit != null)
            {
                string favo = regedit.GetValue(CpuCore.ToString() + " Favorites") as string;
                if (favo != null)
                {
                    foreach (var item in favo.Split(','))
                    {
                        lsbFavorites.Items.Add(item);
                    }
                }

                string hist = regedit.GetValue(CpuCore.ToString() + " History") as string;
                if (hist != null)
                {
                    foreach (var item in hist.Split(','))
                    {
                        lsbHistory.Items.Add(item);
                    }
                }
            }
        }
        /// <summary>
        /// 保存和读取最后的打开文件
        /// </summary>
        /// <param name="write">True:写数据 False:读数据</param>
        private void HistoryFiles(bool write)
        {
            RegistryKey HKCU = Registry.CurrentUser;
            RegistryKey regedit = HKCU.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Debug", true);
            if (regedit == null) regedit = HKCU.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Debug", true);
            if (regedit == null) return;
            // On the first read, hisFiles is padded with one empty slot per menu, so the indexing
            // below stays in range.
            if (!write && hisFiles.Count == 0) { for (int i = 0; i < menus.Length; i++) hisFiles.Add(""); }
            for (int i = 0; i < menus.Length; i++)
            {
                if (write) regedit.SetValue("Last File " + i.ToString(), hisFiles[i]);//写入
                else {
                    object val = regedit.GetValue("Last File " + i.ToString());//读取
                    // Values that are absent or not strings leave their slot as it was.
                    if (val is string) { hisFiles[i] = val as string; }
                }
            }
            UpdateMenuFiles();
        }

        /// <summary>
        /// 更新历史菜单
        /// </summary>
        private void UpdateMenuFiles()
        {
            // Each slot shows its path, black if the file exists and gray if not. Empty slots are
            // collapsed so they do not appear in the menu.
            for (int i = 0; i < menus.Length; i++)
            {
                menus[i].Header = hisFiles[i];
                if (File.Exists(hisFiles[i])) menus[i].Foreground = System.Windows.Media.Brushes.Black;
                else menus[i].Foreground = System.Windows.Media.Brushes.Gray;
                if (hisFiles[i].Length == 0) menus[i].Visibility = Visibility.Collapsed;
                else menus[i].Visibility = Visibility.Visible;
            }
        }
        #endregion

        private void txbValue_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txbValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Finds the first top-level entry whose name contains "cTD_", loads its members once,
        /// reads them, and colours the file label from that read. It stops after that entry, and
        /// also stops early on the checks that ExpandVarItem handles with a return value.
        /// </summary>
        private async void btnGetInfo_Click(object sender, RoutedEventArgs e)
        {
            //读变量数据信息
            try
            {
                if (VarRoot == null) return;
                for (int i = 0; i < VarRoot.Child.Count; i++)
                {
                    string tar = "cTD_";
                    if (VarRoot.Child[i].Name?.Contains(tar) != true) continue;
                    // tar keeps the name part before the first '[' and is compared with the read
                    // result below.
                    tar = VarRoot.Child[i].Name.Split('[')[0];
                    var varsel = VarRoot.Child[i];
                    try
                    {
                        if (varsel.HasChildren == false) return; //无子变量可以展开
                    }
                    catch 
                    { 
                        return;
                    }//未展开前无法调用
                    if (varsel.OriginalAttribute == null || varsel.OriginalAttribute.Length == 0) return;

                    //自动展开变量
                    bool IsVisible = true;
                    if (varsel.ChildCount == 0)
                    {
                        // Uses the same 256-item confirmation as ExpandVarItem. Declining ends the
                        // whole handler.
                        if (varsel.ArraySize >= 256) if (MessageBox.Show(Properties.Resources.当前结构有 + (varsel.ArraySize).ToString() + Properties.Resources._项_展开和读取时间较长_是否继续, Properties.Resources.提示, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return ;
                        //判断是否是指针对象，如果是指针就展开指针对象的值 未解决ARRAY为指针的情况
                        if (varsel.IsPointer && varsel.VarType != "S" && varsel.ArraySize == 0)
                        {
                            string t = varsel.DataType.TrimEnd('*');
                            string result = "-1,V,&H" + varsel.Value.ToString("X8") + "," + t + ",*(" + varsel.Name + "),,&H" + varsel.Address.ToString("X8") + ",0";
                            InsertString2VarProp(varsel, result, true);
                        }
                        else
                        {
                            object result = string.Empty;
                            int sta = CoffCommand(db3File, "Find", varsel.OriginalAttribute, ref result);
                            if (sta > 0) InsertString2VarProp(varsel, (string)result, IsVisible);
                        }
                    }
                    //更新版本号的颜色
                    varsel = await ReadDebugInfo(varsel);
                    if (tar == varsel.ToolTip) this.lbFile.Foreground = System.Windows.Media.Brushes.Black;
                    else this.lbFile.Foreground = System.Windows.Media.Brushes.Red;
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("btnGetInfo_Click:" + ex.Message);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Hands focus back to the main window when this debug window closes.
            Main.Activate();
        }
    }
}
