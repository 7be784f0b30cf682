/*
 * Shows a drive's object dictionary in a grid, filtered by a toolbar group, and lets the user
 * read, search, expand and export its entries. The constructor builds the toolbar from a cut image
 * strip. Each button carries an integer tag that Btn_Click casts to OBJ_GROUP and passes to
 * SelectGroup. SelectGroup refills the shared lsObj list from _cdx.Data.Obj and rebinds the grid.
 * Every listing and both exports keep only objects whose User value is no greater than _cdx.Prop.
 * Reads go through _cdx and show its last status in the status bar; exports write CSV or an Excel
 * workbook to a file the user picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using static DorveDor.Property;
using DriveMaster.Properties;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using NLog;
using Application = Microsoft.Office.Interop.Excel.Application;
using Border = System.Windows.Controls.Border;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;

namespace DriveMaster
{
    /// <summary>
    /// WinObjDic.xaml 的交互逻辑
    /// </summary>
    public partial class WinObjDic
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Source of all data shown here: the object list, connection info, access value Prop and
        /// read status all come from this instance, which is passed in by the owner window.
        /// </summary>
        private DorveDor _cdx;
        /// <summary>
        /// One list instance is reused for every group; SelectGroup clears and refills it instead
        /// of creating a new one, so the grid and btnFind index the same objects.
        /// </summary>
        private readonly List<ObjectData> lsObj = new List<ObjectData>();//驱动器对象字典数据

        /// <summary>
        /// Group currently shown; it is updated by SelectGroup before filtering.
        /// </summary>
        public OBJ_GROUP selGroup = OBJ_GROUP.ALL;
        /// <summary>
        /// Position in lsObj where the next search starts, so repeated Find clicks step through
        /// successive matches.
        /// </summary>
        private int preFind = 0;
        /// <summary>
        /// Row the expander acts on; it is set from the grid's selection on mouse down and on
        /// selection change.
        /// </summary>
        private ObjectData VarSel;
        public WinObjDic(MainWindow win, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = win;
            _cdx = mcdx;

            // Online, the title shows the device remark and a one-based axis number, so Axis 0
            // appears as 1; offline, the axis is shown as ???.
            if (_cdx.isDriveProOnLine)
                Title = Properties.Res.Helper.ObjDic + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "]" + $@" [{Properties.Res.Helper.轴号}{_cdx.Axis + 1}]";
            else
                Title = Properties.Res.Helper.ObjDic + $@" [{Properties.Res.Helper.轴号}???]";
            // Buttons are created before the first listing; the initial ALL view does not depend
            // on them, but every later group change does.
            BindingGroupToButton();
            SelectGroup(OBJ_GROUP.ALL);
        }
        /// <summary>
        /// 枚举类型，按钮分组
        /// </summary>
        public enum OBJ_GROUP
        {
            /// <summary>
            /// Member order is significant: each toolbar button's Tag is its position in the names
            /// array, cast straight to this enum, so ALL is 0, Standard 4, REC 8, BOOL 18, RW 21
            /// and VALUE 25, matching the separator positions in BindingGroupToButton.
            /// </summary>
            ALL, AllClass, Commu, Manufacture, Standard,
            ALLType, VAR, ARRAY, REC, DataType,
            INT8, UINT8, INT16, UINT16, INT32, UINT32, STRING, PDO, BOOL,
            AllDir, RO, RW, AllFmt, BITS, BYTES, VALUE,
            AllMap, NO, RXPDO, TXPDO, TxRx
        }

        //查看所有对象--读数值
        private async void dtgSvr_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row reads that object's current value from the drive; the result
            // flag is not used here.
            await this.ReadCurrent();
        }
        /// <summary>
        /// 读取 当前的对象
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ReadCurrent()
        {
            // With nothing selected the method returns false before any communication takes place.
            ObjectData lExtraInfo = (ObjectData)this.dtgObj.SelectedItem;
            if (lExtraInfo == null)
            {
                return false;
            }
            // Reads by the selected object's Index, subIndex and Num at high priority; the
            // returned flag is passed through unchanged to the caller.
            var sta = await _cdx.ObjectReadEx(lExtraInfo.Index, lExtraInfo.subIndex, 0, lExtraInfo.Num, "", CommunicationProtocol.CommandPriorityLevel.High);
            // The status bar shows _cdx's last receive status and the response time of this
            // exchange, whether or not the read succeeded.
            this.sbiStatus.Content = string.Format(Properties.Resources.读取_0_响应时间_1_ms, this._cdx.LastRxStatus, this._cdx.LogCOM.ResponseTime);
            return sta;
        }

        //查看所有对象--读数值
        private async void btnReadAll_Click(object sender, RoutedEventArgs e)
        {
            // The view switches to the full list before reading, so every object the read
            // refreshes is visible.
            SelectGroup(OBJ_GROUP.ALL);

            var sta = await _cdx.ReadAllObjDicData();

            // Only _cdx.LastRxStatus is logged; the returned flag sta is not examined.
            Logger.Info("Read All ObjDic Parameter, " + _cdx.LastRxStatus);
        }

        /// <summary>
        /// 生成 点击 索引类别 按钮，按钮上显示图片
        /// </summary>
        private void BindingGroupToButton()
        {
            // Entry k names the button whose Tag is k, and that Tag is also the OBJ_GROUP value it
            // selects, so this order must follow the enum.
            string[] names = { "btnAll", "btnAllClass", "btnCom", "btnMan", "btnSta",
                               "btnALLType","btnVar","btnArray","btnRec", "btnDataType","btnInt8","btnUint8", "btnInt16", "btnUint16",
                               "btnInt32","btnUint32", "btnStr", "btnPDO",  "btnBOOL", "btnAllDir", "btnRO", "btnRW",
                               "btnAllFmt","btnBit","btnByte", "btnVal", "btnAllMap","btnNo","btnRx", "btnTx", "btnTxRx"};

            List<BitmapSource> bitmaps = ExFunctions.BitmapCut("Src/Img/ObjDic.png", 0, 0, 0, 0);
            // If the image strip cannot be loaded, no toolbar buttons are created, and the only
            // way to change the group is through SelectGroup calls in code.
            if (bitmaps == null) return;

            // Images before index 6 are skipped; image i becomes button i-6, so image 6 is btnAll
            // with Tag 0 (OBJ_GROUP.ALL) and image 7 is btnAllClass with Tag 1.
            for (int i = 6; i < bitmaps.Count; i++)
            {
                StackPanel stack = new StackPanel()
                {
                    Orientation = Orientation.Horizontal
                };

                stack.Children.Add(new Image()
                {
                    Width = 30,
                    Height = 30,
                    Source = bitmaps[i],
                    HorizontalAlignment = HorizontalAlignment.Center
                });
                Button button = new Button()
                {
                    Width = 36,
                    Height = 36,
                    Content = stack,
                    Name = names[i - 6],
                    Tag = i - 6//button_tag
                };
                button.Click += new RoutedEventHandler(Btn_Click);

                tbTools.Items.Add(button);
                // A separator follows buttons 4, 8, 18, 21 and 25, the last members of each enum
                // row (Standard, REC, BOOL, RW, VALUE), so the toolbar is split into the same
                // groups as the enum lines.
                if (i - 6 == 4 || i - 6 == 8 || i - 6 == 18 || i - 6 == 21 || i - 6 == 25)//插入分割线
                {
                    Border border = new Border()
                    {
                        Height = 24,
                        BorderThickness = new Thickness(2),
                        Margin = new Thickness(5),
                        BorderBrush = Brushes.LightGray,
                        Width = 1,
                        Background = Brushes.White
                    };

                    tbTools.Items.Add(border);
                }
            }
        }

        //点击按钮 切换 索引类别
        /// <summary>
        /// 按钮点击切换 按钮所在组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            var temp = sender as Button;
            if (temp == null) return;
            string name = temp.Name.ToString();
            // The integer Tag set in BindingGroupToButton is cast to the group; for example, tag
            // 14 gives INT32.
            var ss = (OBJ_GROUP)temp.Tag;
            SelectGroup(ss);
        }

        /// <summary>
        /// 选择列表
        /// </summary>
        /// <param name="group"></param>
        public void SelectGroup(OBJ_GROUP group)
        {
            // The list is cleared and ItemsSource is set to null before refilling. A plain List
            // raises no change notifications, so reassigning the same instance afterwards is what
            // makes the grid rebuild its rows.
            lsObj.Clear();
            dtgObj.ItemsSource = null;

            selGroup = group;
            switch (group)
            {
                // The "all" entries of every row, plus DataType, apply no category filter and show
                // every object that passes the access check.
                case OBJ_GROUP.ALL:
                case OBJ_GROUP.AllClass:
                case OBJ_GROUP.ALLType:
                case OBJ_GROUP.DataType:
                case OBJ_GROUP.AllDir:
                case OBJ_GROUP.AllFmt:
                case OBJ_GROUP.AllMap:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        // Access check used by every case: an object is listed only when _cdx.Prop
                        // is at least its User value as an int.
                        if ((_cdx.Prop >= (int)_cdx.Data.Obj[i].User))
                        {
                            lsObj.Add(_cdx.Data.Obj[i]);
                        }
                    }
                    break;
                case OBJ_GROUP.Commu:
                case OBJ_GROUP.Manufacture:
                case OBJ_GROUP.Standard:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        // The match is against the enum name text exactly, so CiAType must read
                        // "Commu", "Manufacture" or "Standard" with that casing.
                        if (_cdx.Data.Obj[i].CiAType == group.ToString())
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
                case OBJ_GROUP.VAR:
                case OBJ_GROUP.ARRAY:
                case OBJ_GROUP.REC:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        if (_cdx.Data.Obj[i].ObjType == group.ToString())
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
                case OBJ_GROUP.INT8:
                case OBJ_GROUP.UINT8:
                case OBJ_GROUP.INT16:
                case OBJ_GROUP.UINT16:
                case OBJ_GROUP.INT32:
                case OBJ_GROUP.UINT32:
                case OBJ_GROUP.STRING:
                case OBJ_GROUP.BOOL:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        if (_cdx.Data.Obj[i].DataType == group.ToString())
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
                // PDO has no matching DataType text of its own and is matched against the literal
                // "PDO Mapping" instead.
                case OBJ_GROUP.PDO:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        if (_cdx.Data.Obj[i].DataType == "PDO Mapping")
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
                case OBJ_GROUP.RO:
                case OBJ_GROUP.RW:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        // The group name is lowercased first, so objects must store "ro" or "rw"
                        // in lowercase to match.
                        if (_cdx.Data.Obj[i].DirWR == group.ToString().ToLower())
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
                case OBJ_GROUP.BITS:
                case OBJ_GROUP.BYTES:
                case OBJ_GROUP.VALUE:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        // MaskType is converted to text and compared with BITS, BYTES or VALUE, so
                        // its names must spell the same as these enum members.
                        if (_cdx.Data.Obj[i].MaskType.ToString() == group.ToString())
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
                case OBJ_GROUP.NO:
                case OBJ_GROUP.RXPDO:
                case OBJ_GROUP.TXPDO:
                case OBJ_GROUP.TxRx:
                    for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                    {
                        // Matches PDOMap exactly against NO, RXPDO, TXPDO or TxRx, mixed case
                        // included.
                        if (_cdx.Data.Obj[i].PDOMap == group.ToString())
                        {
                            if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                            {
                                lsObj.Add(_cdx.Data.Obj[i]);
                            }
                        }
                    }
                    break;
            }
            lsObj.ForEach(o => o.IsUpdate = true);//显示的对象刷新读取值和展开状态
            // Assigning the refilled list, after the earlier null, forces the grid to show the new
            // contents.
            dtgObj.ItemsSource = lsObj;
        }

        // 搜索标签
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            int num = 0;
            int hexadecimalNum = 0;
            bool isNum = false;
            bool isHexadecimal = false; ;
            string textName = cboName.Text;
            if (string.IsNullOrEmpty(textName))
                return;

            // The result of this decimal parse is not used by the search below.
            isNum = int.TryParse(textName, out num);
            try
            {
                // The same text is also tried as hex, so "6040" matches Index 0x6040 and "10"
                // matches 0x10; text such as "speed" throws, is swallowed, and leaves only the
                // name match.
                hexadecimalNum = Convert.ToInt32(textName, 16);
                isHexadecimal = true;
            }
            catch
            {
            }
            // The scan starts at preFind, not 0, so each click finds the next match after the
            // previous one; matching is case-sensitive on the first Name entry.
            for (int i = preFind; i < lsObj.Count; i++)
            {
                if (lsObj[i].Name[0].Contains(textName) || (isHexadecimal && lsObj[i].Index == hexadecimalNum))
                {
                    dtgObj.SelectedIndex = i;
                    dtgObj.ScrollIntoView(lsObj[i]);
                    // The next click continues from the row after this match.
                    preFind = i + 1;
                    dtgObj.Focus();
                    return;
                }
            }
            // When no match remains from preFind to the end, the start resets to 0, so the
            // following click searches from the top again.
            preFind = 0;
        }

        //导出
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            SaveObjectData();
        }

        /// <summary>
        /// 保存对象字典数据
        /// </summary>
        /// <returns></returns>
        public bool SaveObjectData()
        {
            // The CSV export covers every object in _cdx.Data.Obj that passes the access check,
            // not just the group shown in the grid.
            string filePath = string.Empty;
            string savePath = string.Empty;
            RegistryKey rootRegKey = Registry.CurrentUser;
            // The folder used by the previous export, if one was stored, becomes the dialog's
            // starting folder.
            RegistryKey myRegKey = rootRegKey.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (myRegKey != null)
            {
                filePath = myRegKey.GetValue("OBJSave") as string;
            }
            // The Data folder under the application directory is created every time, so it can
            // serve as the fallback when the stored folder is missing or no longer exists.
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Data"))
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Data");
            }
            if (string.IsNullOrEmpty(filePath) || !Directory.Exists(filePath))
                filePath = AppDomain.CurrentDomain.BaseDirectory + "Data";
            //强制使用CSV文档，方便统一文档格式
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = string.Format("Files (*.{0})|*.{0}", "csv"),
                FileName =
                ((string.IsNullOrEmpty(_cdx.Data.Info.Connection.DeviceType))
                    ? "CDS7"
                    : _cdx.Data.Info.Connection.DeviceType.Split('-')[0]) +
                "_ObjDic_" + _cdx.Data.lsVer[2].DeviceDataBaseVerion + "_" +
                DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv",
                Title = Properties.Resources.保存,
                InitialDirectory = filePath
            };
            System.Windows.Forms.DialogResult result = sfd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //是否允许保存，如果允许，将返回文件的路径和名字
                savePath = sfd.FileName;
            }
            else
            {
                savePath = "";
            }
            // A cancelled dialog leaves savePath empty and returns false without creating a file.
            if (savePath.Length == 0)
            {
                return false;
            }
            try
            {
                // File.Create overwrites an existing file of the same name.
                using (FileStream fs = File.Create(savePath))
                {
                string[] datas = savePath.Split('\\');
                string fileName = string.Empty;

                String strCsv = Properties.Resources.索引号 + "," +
                    Properties.Resources.子索引 + "," +
                    Properties.Resources.对象类型 + "," +
                    Properties.Resources.名称 + "," +
                    Properties.Resources.描述 + "," +
                    Properties.Resources.数据类型 + "," +
                    Properties.Resources.主站读写 + "," +
                    Properties.Resources.映射 + "," +
                    Properties.Resources.最小值 + "," +
                    Properties.Resources.最大值 + "," +
                    Properties.Resources.单位 + "\r\n";
                // The header and every row are encoded with Encoding.Default, so the file's byte
                // encoding follows that setting rather than being fixed.
                byte[] data = System.Text.Encoding.Default.GetBytes(strCsv);
                fs.Write(data, 0, data.Length);

                for (int i = 0; i < _cdx.Data.Obj.Count; i++)
                {
                    if (_cdx.Prop >= (int)_cdx.Data.Obj[i].User)
                    {
                        // Index is written as four hex digits and subIndex as two, so Index 0x6040
                        // with subIndex 1 becomes "0x6040,0x01".
                        string strData = string.Format("0x{0:X4}", _cdx.Data.Obj[i].Index);
                        strData += "," + string.Format("0x{0:X2}", _cdx.Data.Obj[i].subIndex);
                        strData += "," + _cdx.Data.Obj[i].ObjType;

                        // Name and Desc are quoted and their inner quotes doubled, so commas or
                        // quotes in them stay inside one CSV field; the other fields are written
                        // unquoted.
                        strData += string.Format(",\"{0}\"", (_cdx.Data.Obj[i].Name[0] + "").Replace("\"", "\"\""));
                        strData += string.Format(",\"{0}\"", (_cdx.Data.Obj[i].Desc + "").Replace("\"", "\"\""));
                        strData += "," + _cdx.Data.Obj[i].DataType;
                        strData += "," + _cdx.Data.Obj[i].DirWR;
                        strData += "," + _cdx.Data.Obj[i].PDOMap;
                        strData += "," + _cdx.Data.Obj[i].sVmin;
                        strData += "," + _cdx.Data.Obj[i].sVmax;
                        strData += "," + _cdx.Data.Obj[i].sUnit;
                        strData += "\r\n";
                        byte[] dataInfo = System.Text.Encoding.Default.GetBytes(strData);
                        fs.Write(dataInfo, 0, dataInfo.Length);
                    }
                }

                //切记要关闭流
                fs.Close();
                }

                // Only when the user answers Yes is the folder stored in the registry and the file
                // opened with its associated program.
                if (MessageBox.Show(Properties.Resources.保存数据成功_需要打开请按_Y,
                        Properties.Resources.导出数据, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) ==
                    MessageBoxResult.Yes)
                {
                    RegistryKey writeRootKey = Registry.CurrentUser;
                    RegistryKey writeMyKey = rootRegKey.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
                    if (writeMyKey == null)
                    {
                        // If the key does not exist yet, it is created so the folder can be saved
                        // on the first export.
                        writeMyKey = writeRootKey.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
                    }
                    if (writeMyKey != null) writeMyKey.SetValue("OBJSave", Path.GetDirectoryName(savePath));
                    // UseShellExecute makes the operating system open the CSV with its associated
                    // program.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(savePath) { UseShellExecute = true });
                }

                // Any exception above, including one from the registry write or from opening the
                // file, is caught below and returns false after showing the message.
                return true;
            }
            catch (Exception exx)
            {
                System.Diagnostics.Debug.WriteLine("SaveObjectData: " + exx?.StackTrace);
                MessageBox.Show(exx.Message, Properties.Resources.导出数据, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// 保存对象字典数据到Excel
        /// </summary>
        public void SaveToExcel()
        {

            // An Excel instance is started and filled before the user is asked for a path, so
            // cancelling still has to close the workbook and quit.
            Application excelApplication = new Application();

            Workbook excelWorkbook = excelApplication.Workbooks.Add(Type.Missing);
            Worksheet excelWorksheet = (Worksheet)excelWorkbook.Worksheets[1];

            excelWorksheet.Cells[1, 1] = Properties.Res.Helper.索引号;
            excelWorksheet.Cells[1, 2] = Properties.Res.Helper.子索引;
            excelWorksheet.Cells[1, 3] = Properties.Res.Helper.对象类型;
            excelWorksheet.Cells[1, 4] = Properties.Res.Helper.名称;
            excelWorksheet.Cells[1, 5] = Properties.Res.Helper.描述;
            excelWorksheet.Cells[1, 6] = Properties.Res.Helper.数据类型;
            excelWorksheet.Cells[1, 7] = Properties.Res.Helper.主站读写;
            excelWorksheet.Cells[1, 8] = Properties.Res.Helper.映射;
            excelWorksheet.Cells[1, 9] = Properties.Res.Helper.最小值;
            excelWorksheet.Cells[1, 10] = Properties.Res.Helper.最大值;
            excelWorksheet.Cells[1, 11] = Properties.Res.Helper.单位;


            // Row 1 holds the headers; row is advanced only for objects that pass the access
            // check, so data rows start at 2 with no gaps.
            int row = 1;
            for (int i = 0; i < _cdx.Data.Obj.Count; i++)
            {
                if (_cdx.Prop < (int)_cdx.Data.Obj[i].User) continue;
                row++;
                excelWorksheet.Cells[row, 1] = string.Format("0x{0:X4}", _cdx.Data.Obj[i].Index);
                excelWorksheet.Cells[row, 2] = string.Format("0x{0:X2}", _cdx.Data.Obj[i].subIndex);
                excelWorksheet.Cells[row, 3] = _cdx.Data.Obj[i].ObjType;

                excelWorksheet.Cells[row, 4] = _cdx.Data.Obj[i].Name[0];
                excelWorksheet.Cells[row, 5] = _cdx.Data.Obj[i].Desc;
                excelWorksheet.Cells[row, 6] = _cdx.Data.Obj[i].DataType;
                excelWorksheet.Cells[row, 7] = _cdx.Data.Obj[i].DirWR;
                excelWorksheet.Cells[row, 8] = _cdx.Data.Obj[i].PDOMap;
                excelWorksheet.Cells[row, 9] = _cdx.Data.Obj[i].sVmin;
                excelWorksheet.Cells[row, 10] = _cdx.Data.Obj[i].sVmax;
                excelWorksheet.Cells[row, 11] = _cdx.Data.Obj[i].sUnit;
            }

            string filePath = string.Empty;
            string savePath = string.Empty;
            RegistryKey rootRegKey = Registry.CurrentUser;
            RegistryKey myRegKey = rootRegKey.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path");
            if (myRegKey != null)
            {
                filePath = myRegKey.GetValue("OBJSave") as string;
            }
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Data"))
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Data");
            }
            if (string.IsNullOrEmpty(filePath) || !Directory.Exists(filePath))
                filePath = AppDomain.CurrentDomain.BaseDirectory + "Data";
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog
            {
                Filter = string.Format("Files (*.{0})|*.{0}", "xlsx"),
                FileName = "CDS7_ObjDic_V1.0.0.0_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx",
                Title = Properties.Resources.保存,
                InitialDirectory = filePath
            };
            System.Windows.Forms.DialogResult result = sfd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                //是否允许保存，如果允许，将返回文件的路径和名字
                savePath = sfd.FileName;
            }
            else
            {
                savePath = "";
            }
            if (savePath.Length == 0)
            {
                excelWorkbook.Close(false, Type.Missing, Type.Missing);
                excelApplication.Quit();
                return;
            }
            try
            {
                // XlSaveAsAccessMode.xlNoChange keeps the workbook's current access mode while
                // saving.
                excelWorkbook.SaveAs(savePath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            finally
            {
                // Closing without saving and quitting run whether or not SaveAs throws; an
                // exception from SaveAs still propagates to the caller after this cleanup.
                excelWorkbook.Close(false, Type.Missing, Type.Missing);
                excelApplication.Quit();
            }

            if (MessageBox.Show(Properties.Resources.保存数据成功_需要打开请按_Y,
                    Properties.Resources.导出数据, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) ==
                MessageBoxResult.Yes)
            {
                RegistryKey writeRootKey = Registry.CurrentUser;
                RegistryKey writeMyKey = rootRegKey.OpenSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
                if (writeMyKey == null)
                {
                    writeMyKey = writeRootKey.CreateSubKey("Software\\SOLNOZO\\DrivePro\\Path", true);
                }
                if (writeMyKey != null) writeMyKey.SetValue("OBJSave", Path.GetDirectoryName(savePath));
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(savePath) { UseShellExecute = true });
            }

        }

        /// <summary>
        /// Quits and releases the given instance, then scans every process named EXCEL, including
        /// ones not started here. Returns true when excelApp is null and false only if an exception
        /// is thrown.
        /// </summary>
        public bool KillAllExcel(Application excelApp)
        {
            try
            {
                if (excelApp != null)
                {
                    excelApp.Quit();
                    Marshal.ReleaseComObject(excelApp);

                    System.Diagnostics.Process[] procs = System.Diagnostics.Process.GetProcessesByName("EXCEL");
                    foreach (System.Diagnostics.Process pro in procs)
                    {
                        //没有可见窗口
                        if (pro.CloseMainWindow() == false)
                        {
                            pro.Kill();
                        }
                    }
                    // This only clears the local parameter; the caller's reference is unchanged.
                    excelApp = null;
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        #region 访问级别

        private void dtgObj_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The selection is captured on mouse down so the expander handler has a row to work
            // with.
            VarSel = (ObjectData)dtgObj.SelectedItem;
        }

        private void dtgObj_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VarSel = (ObjectData)dtgObj.SelectedItem;
            if (VarSel == null) return;
        }

        private void ExpanderButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler depends on VarSel having been set by the mouse-down or selection
            // handler; with no row selected, it does nothing.
            if (VarSel == null) return;

            // The whole dictionary is searched, not just lsObj, so child rows of the selected
            // index change visibility even when they are outside the current group.
            foreach (var item in _cdx.Data.Obj)
            {
                // Only entries with the selected Index, subIndex above 0 and an sSubIndex at least
                // four characters long are affected; the subIndex 0 row itself stays visible.
                if (item.Index == VarSel.Index && item.sSubIndex.Length >= 4 && item.subIndex > 0)
                {
                    // The visibility follows the selected row's IsExpand, so expanding shows every
                    // matching entry and collapsing hides them all.
                    item.IsVisible = VarSel.IsExpand ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
        #endregion

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing the window brings the owner window back to the front.
            Owner.Activate();
        }
    }
}
