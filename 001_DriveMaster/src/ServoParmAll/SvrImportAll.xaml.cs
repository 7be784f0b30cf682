/*
 * Compares the servo parameters of every axis in the main window with a set loaded from a
 * parameter file, and writes chosen differences back to the connected drives. The constructor
 * takes the current rows. btnImport_Click reads a SQLite file into a second list, paired with the
 * first by position, after checking that the file's product type matches the device. Contrast then
 * flags and colours each row pair that differs in default version or per-axis value. chkAll_Click
 * builds the two bound lists from those flags, and btnApplyRight2Left_Click walks them in step,
 * writing each differing value and reading it back. Scrolling and selection are mirrored between
 * the grids because row i of one list is meant to match row i of the other.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using static CommunicationProtocol;
using DriveMaster.Properties.Res;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriveMaster.Src.ServoParmAll
{
    /// <summary>
    /// SvrImportAll.xaml 的交互逻辑
    /// </summary>
    public partial class SvrImportAll : System.Windows.Window
    {
        /// <summary>
        /// ScrollViewer inside gridCurrent, found in Window_Loaded. It is null until the window has
        /// loaded, and the scroll handlers dereference it without a check.
        /// </summary>
        private ScrollViewer? currentView;
        /// <summary>
        /// ScrollViewer inside gridCurrents, paired with currentView so that each one follows the
        /// other's vertical scrolling.
        /// </summary>
        private ScrollViewer? importView;
        /// <summary>
        /// Main window that opened this dialog. It supplies the connected device's type for the
        /// import check and the device map that btnApplyRight2Left_Click writes to.
        /// </summary>
        private MainWindow? win;

        /// <summary>
        /// Full list of current parameter rows, taken by reference from the caller, so flags,
        /// colours and texts set here change the caller's row objects.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<SvrParameter> listSvr = [];
        /// <summary>
        /// Full list of rows read from the imported file. Row i is compared with row i of listSvr
        /// by position, not looked up by address.
        /// </summary>
        private ObservableCollection<SvrParameter> listSvrRight = [];
        /// <summary>
        /// What gridCurrent shows: either listSvr itself or a filtered collection built by
        /// chkAll_Click that holds the same row objects.
        /// </summary>
        private ObservableCollection<SvrParameter> listSvrBind = [];
        /// <summary>
        /// Counterpart of listSvrBind for gridCurrents. btnApplyRight2Left_Click indexes both lists
        /// with the same i, so both must be filtered by the same rule.
        /// </summary>
        private ObservableCollection<SvrParameter> listSvrRightBind = [];

        /// <summary>
        /// Needs a non-empty list, because column visibility for the current grid is read from the
        /// first row only.
        /// </summary>
        public SvrImportAll(MainWindow main, ObservableCollection<SvrParameter> list)
        {
            InitializeComponent();
            win = main;
            listSvr = list;
            // Binds the current grid at once. The import grid stays empty until btnImport_Click
            // has read a file.
            gridCurrent!.ItemsSource = listSvr;

            // Each axis column agc1 to agc6 copies the visibility of the matching value on
            // listSvr[0]. For example, if ValueVis3 is Collapsed on that row, the third axis
            // column stays hidden for every row.
            if (listSvr[0].ValueVis1 == Visibility.Visible) { agc1!.Visibility = Visibility.Visible; }
            else { agc1!.Visibility = Visibility.Collapsed; }
            if (listSvr[0].ValueVis2 == Visibility.Visible) { agc2!.Visibility = Visibility.Visible; }
            else { agc2!.Visibility = Visibility.Collapsed; }
            if (listSvr[0].ValueVis3 == Visibility.Visible) { agc3!.Visibility = Visibility.Visible; }
            else { agc3!.Visibility = Visibility.Collapsed; }
            if (listSvr[0].ValueVis4 == Visibility.Visible) { agc4!.Visibility = Visibility.Visible; }
            else { agc4!.Visibility = Visibility.Collapsed; }
            if (listSvr[0].ValueVis5 == Visibility.Visible) { agc5!.Visibility = Visibility.Visible; }
            else { agc5!.Visibility = Visibility.Collapsed; }
            if (listSvr[0].ValueVis6 == Visibility.Visible) { agc6!.Visibility = Visibility.Visible; }
            else { agc6!.Visibility = Visibility.Collapsed; }
        }

        /// <summary>
        /// Runs once the visual tree exists; the grids' inner scroll viewers cannot be reached from
        /// the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Takes the first child of the first child of each DataGrid, which is its ScrollViewer
            // in the default template. With any other template the cast yields null and the !
            // access below throws.
            currentView = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(gridCurrent!, 0), 0) as ScrollViewer;
            importView = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(gridCurrents!, 0), 0) as ScrollViewer;
            // The handlers are attached only here, so scroll following starts after loading and
            // lasts for the life of the window.
            currentView!.ScrollChanged += new ScrollChangedEventHandler(sv1_ScrollChanged);
            importView!.ScrollChanged += new ScrollChangedEventHandler(sv2_ScrollChanged);
        }

        #region 滚动条
        /// <summary>
        /// Moves the current grid to the import grid's vertical offset. The ScrollChanged this
        /// raises on the current grid calls the twin handler, which writes back the same offset.
        /// </summary>
        private void sv2_ScrollChanged(object sender, ScrollChangedEventArgs e) => currentView!.ScrollToVerticalOffset(importView!.VerticalOffset);

        /// <summary>
        /// Mirror of sv2_ScrollChanged. Only the vertical offset is shared; horizontal scrolling
        /// stays independent in each grid.
        /// </summary>
        private void sv1_ScrollChanged(object sender, ScrollChangedEventArgs e) => importView!.ScrollToVerticalOffset(currentView!.VerticalOffset);
        #endregion

        ///<Summary>
        /// 备份路径点击打开事件
        ///</Summary>
        private void sbiPath2_Click(object sender, RoutedEventArgs e)
        {
            // Content holds the full path of the imported file, set at the end of btnImport_Click.
            // Cutting at the last backslash leaves its folder, so dir\sub\axes.svr gives dir\sub.
            // Content with no backslash makes LastIndexOf return -1 and Substring throw.
            var path = sbiPath2!.Content.ToString()!.Substring(0, sbiPath2.Content.ToString()!.LastIndexOf(@"\"));
            // Opens Explorer on that folder.
            Process.Start(@"explorer.exe", path);
        }

        /// <summary>
        /// 导入所有轴伺服参数
        /// </summary>
        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Emptied first so that a new import never mixes with rows from an earlier file,
            // including when this import later stops or fails.
            listSvrRight.Clear();
            var deviceinfo = new List<string>();
            var tables = new List<string>();
            string directorypah = "";
            // When a per-user registry value exists, it gives the folder the file dialog opens in.
            // The key is closed once the value has been read.
            RegistryKey? key = Registry.CurrentUser;
            RegistryKey? currentuser = key.OpenSubKey(@"Software\TD\DrivePro\Path");
            if (currentuser != null)
            {
                var d = currentuser.GetValue("ServoParameter");
                // A value that is not a string becomes null here, and the dialog then falls back
                // to the documents folder.
                directorypah = d as string;
                currentuser.Close();
            }
            // The pattern *.svr* accepts any extension that begins with svr. With no stored
            // folder, the dialog starts in the user's documents folder.
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Files (*.svr*)|*.svr*",
                Title = "选择伺服参数文件",
                InitialDirectory = string.IsNullOrEmpty(directorypah) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : directorypah
            };

            // If the dialog is cancelled, nothing runs after the Clear above.
            System.Windows.Forms.DialogResult r = dialog.ShowDialog();
            if (r == System.Windows.Forms.DialogResult.OK)
            {
                SQLiteCommand? cmd = null;
                // A DorveDor built with null and zeros is used only for its SQLite connection to
                // the chosen file. The connection is closed in the catch and after the try.
                var cdx = new DorveDor(null, 0, 0);
                cmd = cdx.sqlite.CreateCommand();

                try
                {
                    // Opens the chosen file as a database on cdx's connection. A false result
                    // stops the import with a message.
                    if (Database.OpenDatabase(cdx, dialog.FileName, false) == false)
                    {
                        System.Windows.MessageBox.Show("打开数据库失败");
                        return;
                    }
                    cmd = cdx.sqlite.CreateCommand();
                    // Reads every table name from the SQLite catalogue in alphabetical order; the
                    // list is used below to pick the parameter table.
                    cmd.CommandText = "select name from sqlite_master where type='table' order by name";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string? name = reader["name"] as string;
                            tables.Add(name!);
                        }
                    }

                    // Every row of DeviceInfoAll appends its DeviceName, ProductType and
                    // ServoParameterVersion, each only when stored as text, so positions depend on
                    // which values are present. With one complete row, index 1 is ProductType. A
                    // missing table throws into the catch.
                    deviceinfo.Clear();
                    cmd.CommandText = @"SELECT * FROM [DeviceInfoAll]";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["DeviceName"] is string) { deviceinfo.Add((string)reader["DeviceName"]); }
                            if (reader["ProductType"] is string) { deviceinfo.Add((string)reader["ProductType"]); }
                            if (reader["ServoParameterVersion"] is string) { deviceinfo.Add((string)reader["ServoParameterVersion"]); }
                        }
                    }

                    // Fewer than two collected strings makes deviceinfo[1] throw, and the catch
                    // reports that as a wrong file.
                    var a = deviceinfo[1]?.Split(new char[] { '-' });
                    var b = win?.CDX?.Data.Info.ID.DeviceType.Value.Split(new char[] { '-' });
                    // The last dash-separated part of the device type is cut to its first three
                    // characters. A device type X-Y-123Z therefore matches a file product type
                    // X-Y-123. A last part shorter than three characters makes Substring throw
                    // into the catch.
                    b![b.Length - 1] = b[b.Length - 1].Substring(0, 3);
                    if (a == null || b == null)
                        return;
                    // The parts are joined back with dashes and compared as whole strings,
                    // case-sensitively. Any difference refuses the file before a single parameter
                    // row is read.
                    if (string.Join("-", a) != string.Join("-", b))
                    {
                        System.Windows.MessageBox.Show(Helper.该文件的产品型号与设备产品型号不一致禁止导入, Properties.Resources.操作提示, MessageBoxButton.OK);
                        return;
                    }

                    // 加载数据库
                    string tablename = "";
                    // The parameter table is the first name, in alphabetical order, that is not
                    // DeviceInfoAll. Any other tables are ignored.
                    foreach (string s in tables)
                    {
                        if (s != "DeviceInfoAll")
                        {
                            tablename = s;
                            break;
                        }
                    }
                    if (tablename != "")
                    {
                        // Doubling any embedded double quote keeps the name a single quoted
                        // identifier. ORDER BY Addr fixes the row order that is later paired with
                        // listSvr by position.
                        cmd.CommandText = "SELECT * FROM \"" + tablename.Replace("\"", "\"\"") + "\" ORDER BY Addr";
                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Column names are collected so that absent AxisN columns can be
                            // detected before reading them, because asking the reader for an
                            // unknown column throws. The fixed columns below are read without this
                            // check, so a file missing one of them ends in the catch.
                            List<string> columnName = [];
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                columnName.Add(reader.GetName(i));
                            }
                            var model = new SvrParameter();
                            // Each field is copied only when its stored type matches. SQLite
                            // integers arrive as long, so an Addr stored as text leaves Address
                            // unset.
                            if (reader["Addr"] is long) { model.Address = Convert.ToInt32(reader["Addr"]); }
                            // Name gets two slots and only the first is filled from the file. The
                            // pairing step after reading compares that first slot.
                            if (reader["Name"] is string) { model.Name = new string[2]; model.Name[0] = (string)reader["Name"]; }
                            // Index is stored as hex text without a prefix. Adding 0x and parsing
                            // in base 16 turns 60FF into 24831. Text that is not hex, or a value
                            // above FFFF, throws into the catch.
                            if (reader["Index"] is string) { model.Index = Convert.ToUInt16("0x" + reader["Index"]?.ToString(), 16); }
                            if (reader["SubIndex"] is long) { model.SubIndex = Convert.ToInt32(reader["SubIndex"]); }
                            // Unrecognised type text falls back to INT32. If the column is not
                            // text, DataType keeps the initial value of a new SvrParameter.
                            if (reader["Type"] is string)
                            {
                                switch ((string)reader["Type"])
                                {
                                    case "INT32":
                                        model.DataType = SVR_DATATYPE.INT32;
                                        break;
                                    case "UINT32":
                                        model.DataType = SVR_DATATYPE.UINT32;
                                        break;
                                    case "INT16":
                                        model.DataType = SVR_DATATYPE.INT16;
                                        break;
                                    case "UINT16":
                                        model.DataType = SVR_DATATYPE.UINT16;
                                        break;
                                    default:
                                        model.DataType = SVR_DATATYPE.INT32;
                                        break;
                                }
                            }
                            // Recognised mask text maps to its enum value; any other text maps to
                            // OTHERS.
                            if (reader["Mask"] is string)
                            {
                                switch ((string)reader["Mask"])
                                {
                                    case "VALUE":
                                        model.MaskType = SVR_MASKTYPE.VALUE;
                                        break;
                                    case "BYTES":
                                        model.MaskType = SVR_MASKTYPE.BYTES;
                                        break;
                                    case "BITS":
                                        model.MaskType = SVR_MASKTYPE.BITS;
                                        break;
                                    default:
                                        model.MaskType = SVR_MASKTYPE.OTHERS;
                                        break;
                                }
                            }
                            if (reader["RW"] is string) { model.RW = (string)reader["RW"]; }
                            // Each of the six axis columns is read only when it exists and holds
                            // text. The import grid's column for that axis (imp1 to imp6) is shown
                            // or hidden on every row, so the last row read decides its final
                            // visibility.
                            if (columnName.Contains("Axis1") && reader["Axis1"] is string)
                            {
                                model.ValueText1 = (string)reader["Axis1"];
                                model.ValueVis1 = System.Windows.Visibility.Visible;
                                imp1!.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                model.ValueVis1 = System.Windows.Visibility.Visible;
                                imp1!.Visibility = Visibility.Collapsed;
                            }
                            if (columnName.Contains("Axis2") && reader["Axis2"] is string)
                            {
                                model.ValueText2 = (string)reader["Axis2"];
                                model.ValueVis2 = System.Windows.Visibility.Visible;
                                imp2!.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                model.ValueVis2 = System.Windows.Visibility.Collapsed;
                                imp2!.Visibility = Visibility.Collapsed;
                            }
                            if (columnName.Contains("Axis3") && reader["Axis3"] is string)
                            {
                                model.ValueText3 = (string)reader["Axis3"];
                                model.ValueVis3 = System.Windows.Visibility.Visible;
                                imp3!.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                model.ValueVis3 = System.Windows.Visibility.Collapsed;
                                imp3!.Visibility = Visibility.Collapsed;
                            }
                            if (columnName.Contains("Axis4") && reader["Axis4"] is string)
                            {
                                model.ValueText4 = (string)reader["Axis4"];
                                model.ValueVis4 = System.Windows.Visibility.Visible;
                                imp4!.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                model.ValueVis4 = System.Windows.Visibility.Collapsed;
                                imp4!.Visibility = Visibility.Collapsed;
                            }
                            if (columnName.Contains("Axis5") && reader["Axis5"] is string)
                            {
                                model.ValueText5 = (string)reader["Axis5"];
                                model.ValueVis5 = System.Windows.Visibility.Visible;
                                imp5!.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                model.ValueVis5 = System.Windows.Visibility.Collapsed;
                                imp5!.Visibility = Visibility.Collapsed;
                            }
                            if (columnName.Contains("Axis6") && reader["Axis6"] is string)
                            {
                                model.ValueText6 = (string)reader["Axis6"];
                                model.ValueVis6 = System.Windows.Visibility.Visible;
                                imp6!.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                model.ValueVis6 = System.Windows.Visibility.Collapsed;
                                imp6!.Visibility = Visibility.Collapsed;
                            }
                            // DefVer, read as an integer, becomes DefaultVersion, which Contrast
                            // compares to flag version differences.
                            if (reader["DefVer"] is long) { model.DefaultVersion = Convert.ToInt32(reader["DefVer"]); }
                            if (reader["Group"] is string) { model.Group = (string)reader["Group"]; }
                            // Rows are added in Addr order, one SvrParameter per table row.
                            listSvrRight.Add(model);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Helper.当前数据库格式不正确数据加载失败);
                        return;
                    }
                }
                catch (Exception)
                {
                    // Any exception from opening the file, the checks or row parsing ends here.
                    // listSvrRight may keep rows read before the failure, but no comparison runs
                    // on them.
                    System.Windows.MessageBox.Show(Helper.导入文件错误_检查文件是否是_所有轴伺服参数);
                    cdx.sqlite.Close();
                    return;
                }
                // Closes the file's connection once every row is in memory; later steps work only
                // on the lists.
                cdx.sqlite.Close();

                // Rows are paired by position up to the shorter list. For example, 120 current
                // rows and 118 imported rows pair indices 0 to 117.
                for (int i = 0; i < listSvr!.Count && i < listSvrRight.Count; i++)
                {
                    // When address and first name agree, the imported row takes the current row's
                    // icon and unit text, which the file does not provide.
                    if (listSvr[i].Address == listSvrRight[i].Address && listSvr[i].Name![0] == listSvrRight[i].Name![0])
                    {
                        listSvrRight[i].Icon = listSvr[i].Icon;
                        listSvrRight[i].UnitText = listSvr[i].UnitText;
                    }

                    // ValueDifferent is cleared on each paired current row because Contrast only
                    // ever sets it to true. Without this step, flags from an earlier import would
                    // remain.
                    listSvr[i].ValueDifferent = false;
                }

                // Records the file path, which sbiPath2_Click later cuts down to its folder.
                sbiPath2!.Content = dialog.FileName;
                gridCurrents!.ItemsSource = listSvrRight;
                // Contrast colours the pairs and then, through chkAll_Click, rebinds both grids.
                // That replaces the ItemsSource set just above whenever a filter is active.
                Contrast();
            }
        }

        /// <summary>
        /// Colours the first axis value of the sixteenth current row red. The indexer throws if
        /// listSvr holds fewer than 16 rows.
        /// </summary>
        private void btnImport_Click_1(object sender, RoutedEventArgs e)
        {
            listSvr[15].ValueForground1 = Brushes.Red;
        }

        /// <summary>
        /// 当前设置单元格选定 如果设备参数有减少 则对应限制索引 防止滚动条产生
        /// </summary>
        private void gridCurrent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = sender as DataGrid;
            // Copies the selected row number to the import grid so that both grids highlight the
            // same pair. An index beyond the other grid's rows is skipped. With nothing selected,
            // SelectedIndex is -1, which always passes this check and clears the other grid's
            // selection.
            if (gridCurrents!.Items.Count > item!.SelectedIndex)
                gridCurrents.SelectedIndex = item.SelectedIndex;
        }

        /// <summary>
        /// 导入设置单元格选定 如果导入参数有减少 则对应限制索引 防止滚动条产生
        /// </summary>
        private void gridCurrents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = sender as DataGrid;
            // The same mirroring in the opposite direction; together the two handlers keep row i
            // selected in both grids.
            if (gridCurrent!.Items.Count > item!.SelectedIndex)
                gridCurrent.SelectedIndex = item.SelectedIndex;
        }

        /// <summary>
        /// 进行轴号对比获取数据信息颜色改变
        /// </summary>
        private void Contrast()
        {
            for (int j = 0; j < listSvr!.Count; j++)
            {
                // Only rows present in both lists are compared. Extra rows in the longer list keep
                // their earlier flags and colours.
                if (j >= listSvrRight.Count)
                    break;
                // Different default versions mark both rows VerDifferent, with a pink value
                // background and red version text. Equal versions reset both rows to white and
                // black. For example, DefaultVersion 3 against 4 turns the pair pink.
                if (listSvr[j].DefaultVersion != listSvrRight[j].DefaultVersion)
                {
                    listSvr[j].VerDifferent = true;
                    listSvrRight[j].VerDifferent = true;
                    listSvr[j].ValueBackground = Brushes.LightPink;
                    listSvrRight[j].ValueBackground = Brushes.LightPink;
                    listSvr[j].VerForground = Brushes.Red;
                    listSvrRight[j].VerForground = Brushes.Red;
                }
                else
                {
                    listSvr[j].VerDifferent = false;
                    listSvrRight[j].VerDifferent = false;
                    listSvr[j].ValueBackground = Brushes.White;
                    listSvrRight[j].ValueBackground = Brushes.White;
                    listSvr[j].VerForground = Brushes.Black;
                    listSvrRight[j].VerForground = Brushes.Black;
                }


                // An axis is compared only where the current row shows it, using exact string
                // equality, so 10 and 010 count as different. A mismatch sets ValueDifferent on
                // both rows and paints that axis red. A match paints it black but leaves
                // ValueDifferent unchanged, so one differing axis keeps the whole row flagged.
                if (listSvr[j].ValueVis1 == Visibility.Visible)
                {
                    if (listSvr[j].ValueText1 != listSvrRight[j].ValueText1)
                    {
                        listSvr[j].ValueDifferent = true;
                        listSvrRight[j].ValueDifferent = true;
                        listSvr[j].ValueForground1 = Brushes.Red;
                        listSvrRight[j].ValueForground1 = Brushes.Red;
                    }
                    else
                    {
                        listSvr[j].ValueForground1 = Brushes.Black;
                        listSvrRight[j].ValueForground1 = Brushes.Black;
                    }
                }

                if (listSvr[j].ValueVis2 == Visibility.Visible)
                {
                    if (listSvr[j].ValueText2 != listSvrRight[j].ValueText2)
                    {
                        listSvr[j].ValueDifferent = true;
                        listSvrRight[j].ValueDifferent = true;
                        listSvr[j].ValueForground2 = Brushes.Red;
                        listSvrRight[j].ValueForground2 = Brushes.Red;
                    }
                    else
                    {
                        listSvr[j].ValueForground2 = Brushes.Black;
                        listSvrRight[j].ValueForground2 = Brushes.Black;
                    }
                }

                if (listSvr[j].ValueVis3 == Visibility.Visible)
                {
                    if (listSvr[j].ValueText3 != listSvrRight[j].ValueText3)
                    {
                        listSvr[j].ValueDifferent = true;
                        listSvrRight[j].ValueDifferent = true;
                        listSvr[j].ValueForground3 = Brushes.Red;
                        listSvrRight[j].ValueForground3 = Brushes.Red;
                    }
                    else
                    {
                        listSvr[j].ValueForground3 = Brushes.Black;
                        listSvrRight[j].ValueForground3 = Brushes.Black;
                    }
                }

                if (listSvr[j].ValueVis4 == Visibility.Visible)
                {
                    if (listSvr[j].ValueText4 != listSvrRight[j].ValueText4)
                    {
                        listSvr[j].ValueDifferent = true;
                        listSvrRight[j].ValueDifferent = true;
                        listSvr[j].ValueForground4 = Brushes.Red;
                        listSvrRight[j].ValueForground4 = Brushes.Red;
                    }
                    else
                    {
                        listSvr[j].ValueForground4 = Brushes.Black;
                        listSvrRight[j].ValueForground4 = Brushes.Black;
                    }
                }

                if (listSvr[j].ValueVis5 == Visibility.Visible)
                {
                    if (listSvr[j].ValueText5 != listSvrRight[j].ValueText5)
                    {
                        listSvr[j].ValueDifferent = true;
                        listSvrRight[j].ValueDifferent = true;
                        listSvr[j].ValueForground5 = Brushes.Red;
                        listSvrRight[j].ValueForground5 = Brushes.Red;
                    }
                    else
                    {
                        listSvr[j].ValueForground5 = Brushes.Black;
                        listSvrRight[j].ValueForground5 = Brushes.Black;
                    }
                }

                if (listSvr[j].ValueVis6 == Visibility.Visible)
                {
                    if (listSvr[j].ValueText6 != listSvrRight[j].ValueText6)
                    {
                        listSvr[j].ValueDifferent = true;
                        listSvrRight[j].ValueDifferent = true;
                        listSvr[j].ValueForground6 = Brushes.Red;
                        listSvrRight[j].ValueForground6 = Brushes.Red;
                    }
                    else
                    {
                        listSvr[j].ValueForground6 = Brushes.Black;
                        listSvrRight[j].ValueForground6 = Brushes.Black;
                    }
                }
            }
            // Rebuilds the bound lists from the flags just set, following the current checkbox
            // choice. Passing nulls works because chkAll_Click never reads its arguments.
            chkAll_Click(null, null);
        }

        /// <summary>
        /// 导入参数右2左 应用设备在线设备参数设置
        /// </summary>
        private async void btnApplyRight2Left_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written unless the user confirms.
            var s = MessageBox.Show(Helper.当前操作会直接修改在线设备是否继续, Helper.询问, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (s == MessageBoxResult.Yes)
            {
                // Visits every DorveDor in the main window's two-level map. The inner key chooses
                // which axis column of the row supplies the value: 0 for axis 1 up to 5 for axis
                // 6. Any other key does nothing.
                foreach (KeyValuePair<int, Dictionary<int, DorveDor>> item in win!.dic_CDX)
                {
                    foreach (KeyValuePair<int, DorveDor> subitem in item.Value)
                    {
                        // Walks the rows as they are currently shown, so a checkbox filter limits
                        // what is written. listSvrBind[i] is taken to be the current-side partner
                        // of listSvrRightBind[i].
                        for (int i = 0; i < listSvrRightBind.Count; i++)
                        {
                            // Rows with different default versions are never written, and rows
                            // without any value difference are skipped.
                            if (!listSvrRightBind[i].VerDifferent)
                            {
                                if (listSvrRightBind[i].ValueDifferent)
                                {
                                    switch (subitem.Key)
                                    {
                                        case 0:
                                            // An axis is sent only when its imported text differs
                                            // from the current text. An equal axis is just painted
                                            // green as already matching.
                                            if (listSvrRightBind[i].ValueText1 != listSvrBind[i].ValueText1)
                                            {
                                                // The text is parsed in base 10 and packed into 32
                                                // bits by data type. INT32 and UINT32 keep all bits.
                                                // INT16 passes through short, so -1 becomes
                                                // 0xFFFFFFFF. UINT16 passes through ushort, so 65535
                                                // becomes 0x0000FFFF. Any other data type sends 0.
                                                uint Nvalue = 0;
                                                if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT32)
                                                {
                                                    Nvalue = (uint)(int)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText1!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT32)
                                                {
                                                    Nvalue = (uint)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText1!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT16)
                                                {
                                                    Nvalue = (uint)(short)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText1!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT16)
                                                {
                                                    Nvalue = (ushort)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText1!, 10);
                                                }
                                                // Writes the value to the row's address with high
                                                // priority and awaits the result, so writes go out
                                                // one at a time in device, row and axis order.
                                                var b = await subitem.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, listSvrRightBind[i].Address, Nvalue, "", CommandPriorityLevel.High);
                                                if (b)
                                                {
                                                    // After a successful write the same address is read
                                                    // back. Only when that read also succeeds are both
                                                    // cells painted green and the current text replaced
                                                    // with the device's stored value, so the left grid
                                                    // shows what the drive actually holds. A failed
                                                    // write or read keeps the colours set by Contrast.
                                                    ushort[] addrs = [(ushort)listSvrRightBind[i].Address];
                                                    b = await subitem.Value.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommandPriorityLevel.High);
                                                    if (b)
                                                    {
                                                        listSvrRightBind[i].ValueForground1 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueForground1 = Brushes.LimeGreen;
                                                        // Takes the first entry in the device's parameter
                                                        // data with this address. If no entry has the
                                                        // address, the ! access throws.
                                                        listSvrBind[i].ValueText1 = subitem.Value.Data.Svr.Where(x => x.Address == listSvrBind[i].Address).FirstOrDefault()!.ValueText;
                                                    }
                                                }
                                            }
                                            else { listSvrRightBind[i].ValueForground1 = Brushes.LimeGreen; listSvrBind[i].ValueForground1 = Brushes.LimeGreen; }
                                            break;
                                        // Axes 2 to 6 repeat the same steps, each with its own
                                        // text and colour properties.
                                        case 1:
                                            if (listSvrRightBind[i].ValueText2 != listSvrBind[i].ValueText2)
                                            {
                                                uint Nvalue = 0;
                                                if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT32)
                                                {
                                                    Nvalue = (uint)(int)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText2!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT32)
                                                {
                                                    Nvalue = (uint)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText2!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT16)
                                                {
                                                    Nvalue = (uint)(short)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText2!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT16)
                                                {
                                                    Nvalue = (ushort)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText2!, 10);
                                                }
                                                var b = await subitem.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, listSvrRightBind[i].Address, Nvalue, "", CommandPriorityLevel.High);
                                                if (b)
                                                {
                                                    ushort[] addrs = [(ushort)listSvrRightBind[i].Address];
                                                    b = await subitem.Value.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommandPriorityLevel.High);
                                                    if (b)
                                                    {
                                                        listSvrRightBind[i].ValueForground2 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueForground2 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueText2 = subitem.Value.Data.Svr.Where(x => x.Address == listSvrBind[i].Address).FirstOrDefault()!.ValueText;
                                                    }
                                                }
                                            }
                                            else { listSvrRightBind[i].ValueForground2 = Brushes.LimeGreen; listSvrBind[i].ValueForground2 = Brushes.LimeGreen; }
                                            break;
                                        case 2:
                                            if (listSvrRightBind[i].ValueText3 != listSvrBind[i].ValueText3)
                                            {
                                                uint Nvalue = 0;
                                                if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT32)
                                                {
                                                    Nvalue = (uint)(int)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText3!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT32)
                                                {
                                                    Nvalue = (uint)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText3!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT16)
                                                {
                                                    Nvalue = (uint)(short)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText3!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT16)
                                                {
                                                    Nvalue = (ushort)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText3!, 10);
                                                }
                                                var b = await subitem.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, listSvrRightBind[i].Address, Nvalue, "", CommandPriorityLevel.High);
                                                if (b)
                                                {
                                                    ushort[] addrs = [(ushort)listSvrRightBind[i].Address];
                                                    b = await subitem.Value.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommandPriorityLevel.High);
                                                    if (b)
                                                    {
                                                        listSvrRightBind[i].ValueForground3 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueForground3 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueText3 = subitem.Value.Data.Svr.Where(x => x.Address == listSvrBind[i].Address).FirstOrDefault()!.ValueText;
                                                    }
                                                }
                                            }
                                            else { listSvrRightBind[i].ValueForground3 = Brushes.LimeGreen; listSvrBind[i].ValueForground3 = Brushes.LimeGreen; }
                                            break;
                                        case 3:
                                            if (listSvrRightBind[i].ValueText4 != listSvrBind[i].ValueText4)
                                            {
                                                uint Nvalue = 0;
                                                if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT32)
                                                {
                                                    Nvalue = (uint)(int)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText4!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT32)
                                                {
                                                    Nvalue = (uint)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText4!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT16)
                                                {
                                                    Nvalue = (uint)(short)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText4!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT16)
                                                {
                                                    Nvalue = (ushort)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText4!, 10);
                                                }
                                                var b = await subitem.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, listSvrRightBind[i].Address, Nvalue, "", CommandPriorityLevel.High);
                                                if (b)
                                                {
                                                    ushort[] addrs = [(ushort)listSvrRightBind[i].Address];
                                                    b = await subitem.Value.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommandPriorityLevel.High);
                                                    if (b)
                                                    {
                                                        listSvrRightBind[i].ValueForground4 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueForground4 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueText4 = subitem.Value.Data.Svr.Where(x => x.Address == listSvrBind[i].Address).FirstOrDefault()!.ValueText;
                                                    }
                                                }
                                            }
                                            else { listSvrRightBind[i].ValueForground4 = Brushes.LimeGreen; listSvrBind[i].ValueForground4 = Brushes.LimeGreen; }
                                            break;
                                        case 4:
                                            if (listSvrRightBind[i].ValueText5 != listSvrBind[i].ValueText5)
                                            {
                                                uint Nvalue = 0;
                                                if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT32)
                                                {
                                                    Nvalue = (uint)(int)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText5!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT32)
                                                {
                                                    Nvalue = (uint)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText5!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT16)
                                                {
                                                    Nvalue = (uint)(short)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText5!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT16)
                                                {
                                                    Nvalue = (ushort)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText5!, 10);
                                                }
                                                var b = await subitem.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, listSvrRightBind[i].Address, Nvalue, "", CommandPriorityLevel.High);
                                                if (b)
                                                {
                                                    ushort[] addrs = [(ushort)listSvrRightBind[i].Address];
                                                    b = await subitem.Value.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommandPriorityLevel.High);
                                                    if (b)
                                                    {
                                                        listSvrRightBind[i].ValueForground5 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueForground5 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueText5 = subitem.Value.Data.Svr.Where(x => x.Address == listSvrBind[i].Address).FirstOrDefault()!.ValueText;
                                                    }
                                                }
                                            }
                                            else { listSvrRightBind[i].ValueForground5 = Brushes.LimeGreen; listSvrBind[i].ValueForground5 = Brushes.LimeGreen; }
                                            break;
                                        case 5:
                                            if (listSvrRightBind[i].ValueText6 != listSvrBind[i].ValueText6)
                                            {
                                                uint Nvalue = 0;
                                                if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT32)
                                                {
                                                    Nvalue = (uint)(int)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText6!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT32)
                                                {
                                                    Nvalue = (uint)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText6!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.INT16)
                                                {
                                                    Nvalue = (uint)(short)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText6!, 10);
                                                }
                                                else if (listSvrRightBind[i].DataType == SVR_DATATYPE.UINT16)
                                                {
                                                    Nvalue = (ushort)ExFunctions.GetStringValue(listSvrRightBind[i].ValueText6!, 10);
                                                }
                                                var b = await subitem.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, listSvrRightBind[i].Address, Nvalue, "", CommandPriorityLevel.High);
                                                if (b)
                                                {
                                                    ushort[] addrs = [(ushort)listSvrRightBind[i].Address];
                                                    b = await subitem.Value.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommandPriorityLevel.High);
                                                    if (b)
                                                    {
                                                        listSvrRightBind[i].ValueForground6 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueForground6 = Brushes.LimeGreen;
                                                        listSvrBind[i].ValueText6 = subitem.Value.Data.Svr.Where(x => x.Address == listSvrBind[i].Address).FirstOrDefault()!.ValueText;
                                                    }
                                                }
                                            }
                                            else { listSvrRightBind[i].ValueForground6 = Brushes.LimeGreen; listSvrBind[i].ValueForground6 = Brushes.LimeGreen; }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Shown once after every device has been visited, whatever the individual writes
                // and reads returned.
                MessageBox.Show(Helper.伺服参数全部导入完成, Properties.Resources.参数导入, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// 按勾选项筛选显示的参数
        /// </summary>
        private void chkAll_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the full lists every time, so filters never stack. With chkAll checked,
            // the bound lists are the full lists themselves.
            listSvrBind = listSvr;
            listSvrRightBind = listSvrRight;
            // With chkAll cleared: both boxes keep rows that differ in value or version, a single
            // box keeps only that kind, and neither box leaves the full lists. The same predicate
            // is applied to both sides, and Contrast set each flag on both rows of a pair, so row
            // i stays paired.
            if (chkAll!.IsChecked == false)
            {
                if (chkValue!.IsChecked == true && chkVer!.IsChecked == true)
                {
                    // The filtered collections are new containers over the same row objects.
                    // Colours and texts changed on them later therefore also appear in listSvr and
                    // listSvrRight.
                    listSvrBind = new ObservableCollection<SvrParameter>(listSvrBind.Where(x => x.ValueDifferent || x.VerDifferent).ToList());
                    listSvrRightBind = new ObservableCollection<SvrParameter>(listSvrRightBind.Where((x) => x.ValueDifferent || x.VerDifferent).ToList());
                }
                else if (chkValue.IsChecked == true)
                {
                    listSvrBind = new ObservableCollection<SvrParameter>(listSvrBind.Where(x => x.ValueDifferent).ToList());
                    listSvrRightBind = new ObservableCollection<SvrParameter>(listSvrRightBind.Where((x) => x.ValueDifferent).ToList());
                }
                else if (chkVer!.IsChecked == true)
                {
                    listSvrBind = new ObservableCollection<SvrParameter>(listSvrBind.Where(x => x.VerDifferent).ToList());
                    listSvrRightBind = new ObservableCollection<SvrParameter>(listSvrRightBind.Where((x) => x.VerDifferent).ToList());
                }
            }
            // Rebinds both grids to whatever the bound fields now hold.
            gridCurrent!.ItemsSource = listSvrBind;
            gridCurrents!.ItemsSource = listSvrRightBind;
            // Enables the apply button, which works on the bound lists prepared here.
            btnApplyRight2Left!.IsEnabled = true;
        }
    }
}
