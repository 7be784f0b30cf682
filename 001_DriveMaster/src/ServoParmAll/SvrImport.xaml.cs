/*
 * Builds a table of servo parameter rows from the main window's per-axis device data, then writes
 * it to an SQLite file or hands it to another window. The constructor walks the nested dictionary
 * taken from MainWindow. The key-0 device creates one SvrParameter row per parameter, and devices
 * keyed 1 to 5 fill value columns 2 to 6 of the row at the same position. btnExport_Click asks for
 * a target file and rebuilds one table named after the current device, with one Axis column per
 * entry in main.lsCDX. It writes every row in one transaction, adds a DeviceInfoAll table and
 * stores the chosen folder in the registry. btnNormal_Click passes the same row list to
 * SvrImportAll.
 */
using DorveDor;
using static DorveDor.Enums;
using DriveMaster.Properties.Res;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using NLog;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;

# pragma warning disable CS8618 // 在退出构造函数时，不可为 null 的字段 必须包含非 null 值。请考虑声明为可以为 null。

namespace DriveMaster.Src.ServoParmAll
{
    /// <summary>
    /// SvrImportExport.xaml 的交互逻辑
    /// </summary>
    public partial class SvrImportExport : Window {
        /// <summary>
        /// Replaced in the constructor by the MainWindow's own dictionary object, so both windows
        /// refer to the same dictionary.
        /// </summary>
        Dictionary<int, Dictionary<int, DorveDor>> dic_CDXs = new Dictionary<int, Dictionary<int, DorveDor>>();
        /// <summary>
        /// One row per parameter of the key-0 device, with value columns 2 to 6 filled from the
        /// other axis keys; this same collection is handed to SvrImportAll.
        /// </summary>
        ObservableCollection<SvrParameter> listSvr = new ObservableCollection<SvrParameter>();
        /// <summary>
        /// Set in the constructor; the export reads CDX, lsCDX and the connection info from it, so
        /// it must be set before btnExport_Click runs.
        /// </summary>
        MainWindow main = null;
        public SvrImportExport(MainWindow win) {
            InitializeComponent();

            dic_CDXs = win.dic_CDX;
            main = win;

            foreach (KeyValuePair<int, Dictionary<int, DorveDor>> dic in win.dic_CDX)
            {
                foreach (KeyValuePair<int, DorveDor> dd in dic.Value)
                {
                    // index == 0
                    if (dd.Key <= 0)
                    {
                        for (int i = 0; i < dd.Value.Data.Svr.Count; i++)
                        {
                            // ValueText1 holds this device's value, and ValueVis1 makes its column
                            // visible; the other value columns stay Collapsed until a later key
                            // fills them.
                            listSvr.Add(new SvrParameter()
                            {
                                Icon = dd.Value.Data.Svr[i].Icon,
                                Address = dd.Value.Data.Svr[i].Address,
                                Index = dd.Value.Data.Svr[i].Index,
                                SubIndex = dd.Value.Data.Svr[i].SubIndex,
                                ValueText1 = dd.Value.Data.Svr[i].ValueText,
                                ValueVis1 = Visibility.Visible,

                                Name = dd.Value.Data.Svr[i].Name,
                                UnitText = dd.Value.Data.Svr[i].UnitText,
                                DefaultVersion = dd.Value.Data.Svr[i].DefaultVersion,
                                DataType = dd.Value.Data.Svr[i].Attribute.DataType,
                                MaskType = dd.Value.Data.Svr[i].Attribute.MaskType,
                                RW = dd.Value.Data.Svr[i].Attribute.RW,
                                Group = dd.Value.Data.Svr[i].Group,
                            });
                        }
                    }
                    // index > 0
                    else
                    {
                        for (int j = 0; j < dd.Value.Data.Svr.Count; j++)
                        {
                            // Row j of listSvr is taken to be the same parameter as Svr[j] of this
                            // axis. For example, key 2 writes Svr[0].ValueText into
                            // listSvr[0].ValueText3. If this axis has more parameters than listSvr
                            // has rows, the indexer throws.
                            switch (dd.Key)
                            {
                                case 1:
                                    listSvr[j].ValueText2 = dd.Value.Data.Svr[j].ValueText;
                                    listSvr[j].ValueVis2 = Visibility.Visible;
                                    break;
                                case 2:
                                    listSvr[j].ValueText3 = dd.Value.Data.Svr[j].ValueText;
                                    listSvr[j].ValueVis3 = Visibility.Visible;
                                    break;
                                case 3:
                                    listSvr[j].ValueText4 = dd.Value.Data.Svr[j].ValueText;
                                    listSvr[j].ValueVis4 = Visibility.Visible;
                                    break;
                                case 4:
                                    listSvr[j].ValueText5 = dd.Value.Data.Svr[j].ValueText;
                                    listSvr[j].ValueVis5 = Visibility.Visible;
                                    break;
                                case 5:
                                    listSvr[j].ValueText6 = dd.Value.Data.Svr[j].ValueText;
                                    listSvr[j].ValueVis6 = Visibility.Visible;
                                    break;
                                // Keys above 5 have no column and are skipped, so at most six axes
                                // appear in a row.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string savePath = string.Empty;
            RegistryKey regCU = Registry.CurrentUser;
            RegistryKey PathReg = regCU.OpenSubKey(@"Software\TD\DrivePro\Path");
            if (PathReg != null)
            {
                // The as string ?? "" turns a missing or non-string registry value into the empty
                // string tested below.
                savePath = PathReg.GetValue("ServoParameter") as string??"";
                PathReg.Close();
            }

            // Falls back to the user's Personal folder when no path was stored, or when the stored
            // folder no longer exists.
            if (savePath == string.Empty || !Directory.Exists(savePath))
            {
                savePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            System.Windows.Forms.SaveFileDialog file = new System.Windows.Forms.SaveFileDialog
            {
                Title = "导入伺服参数(所有)",
                Filter = "Files (*.svr*)|*.svr*",
                DefaultExt = "svr",
                FileName = string.Format(main?.CDX?.Data?.Info?.Connection?.FirstDeviceType + "_SvrALL_{0}", DateTime.Now.ToString("yyyyMMdd_HHmmss")),
                InitialDirectory = savePath
            };
            if (file.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DorveDor tmpCdx = new DorveDor(null, 0, 0);
                System.Data.SQLite.SQLiteCommand comm = null;
                // Created before try so that comm is non-null in the catch, which prints
                // comm.CommandText; it is created again once the file has been opened.
                comm = tmpCdx.sqlite.CreateCommand();
                try
                {
                    if (!Database.OpenDatabase(tmpCdx, file.FileName, true))
                    {
                        // A false return ends the handler without any message, and the finally
                        // block still closes the connection.
                        return;
                    }
                    comm = tmpCdx.sqlite.CreateCommand();
                    // The current device's table is dropped first, so a reused file keeps only
                    // this export's rows.
                    comm.CommandText = "drop table if exists[" + main.CDX.DevName + "]";
                    comm.ExecuteNonQuery();
                    string axisLs = string.Empty;
                    // Builds one Axis column per entry in lsCDX. With 3 axes this gives "Axis1
                    // TEXT,Axis2  TEXT,Axis3  TEXT,", and the trailing comma joins the [Group]
                    // column that follows.
                    for (int i = 0; i < main.lsCDX.Count; i++)
                    {
                        axisLs += "Axis" + (i + 1).ToString() + "  TEXT,";
                    }
                    // This column order must match the positional VALUES list of the REPLACE
                    // below, because that statement names no columns.
                    comm.CommandText = "CREATE TABLE IF NOT EXISTS [" + main.CDX.DevName + "] (Addr INTEGER Primary Key, Name TEXT, [Index] TEXT, SubIndex INTEGER, [Type] TEXT, Mask TEXT, RW TEXT,  " + axisLs + "[Group] TEXT, DefVer INTEGER)";
                    comm.ExecuteNonQuery();
                    // An explicit transaction, so all row inserts are committed together by the
                    // COMMIT at the end; if anything throws, COMMIT is never reached.
                    comm.CommandText = "BEGIN;";
                    comm.ExecuteNonQuery();

                    foreach (SvrParameter item in listSvr)
                    {
                        string str_Value = string.Empty;
                        // Chooses as many value placeholders as there are Axis columns; for a
                        // count of 0 or above 6 the list stays empty.
                        switch (main.lsCDX.Count)
                        {
                            case 6:
                                str_Value = "@v1,@v2,@v3,@v4,@v5,@v6";
                                break;
                            case 5:
                                str_Value = "@v1,@v2,@v3,@v4,@v5";
                                break;
                            case 4:
                                str_Value = "@v1,@v2,@v3,@v4";
                                break;
                            case 3:
                                str_Value = "@v1,@v2,@v3";
                                break;
                            case 2:
                                str_Value = "@v1,@v2";
                                break;
                            case 1:
                                str_Value = "@v1";
                                break;
                            default:
                                break;
                        }

                        // Drops the previous row's parameters before this row's are bound.
                        comm.Parameters.Clear();
                        string[] values = { item.ValueText1, item.ValueText2, item.ValueText3, item.ValueText4, item.ValueText5, item.ValueText6 };
                        // Binds @v1 to @vN from ValueText1 to ValueText6, with N capped at 6; null
                        // texts are stored as empty strings.
                        for (int k = 0; k < Math.Min(main.lsCDX.Count, values.Length); k++)
                        {
                            comm.Parameters.AddWithValue("@v" + (k + 1), values[k] ?? string.Empty);
                        }

                        // Addr is the primary key, so REPLACE keeps only the last row written when
                        // two rows share an Address.
                        comm.CommandText = "REPLACE INTO [" + main.CDX.DevName + "] VALUES(@addr,@name,@index,@subIndex,@type,@mask,@rw," +
                                                        str_Value + ",@group,@defVer)";
                        comm.Parameters.AddWithValue("@addr", item.Address);
                        // Only the first entry of the Name array is stored.
                        comm.Parameters.AddWithValue("@name", item.Name[0] ?? string.Empty);
                        // Index is saved as four uppercase hex digits: 8193 becomes "2001" and 10
                        // becomes "000A".
                        comm.Parameters.AddWithValue("@index", item.Index.ToString("X4"));
                        comm.Parameters.AddWithValue("@subIndex", item.SubIndex);
                        // The two enum values are stored by their names.
                        comm.Parameters.AddWithValue("@type", item.DataType.ToString());
                        comm.Parameters.AddWithValue("@mask", item.MaskType.ToString());
                        comm.Parameters.AddWithValue("@rw", item.RW ?? string.Empty);
                        comm.Parameters.AddWithValue("@group", item.Group ?? string.Empty);
                        comm.Parameters.AddWithValue("@defVer", item.DefaultVersion);
                        comm.ExecuteNonQuery();
                    }
                    // Clears the last row's parameters so they are not carried into the
                    // DeviceInfoAll statements.
                    comm.Parameters.Clear();

                    // DeviceInfoAll is rebuilt on every export and receives at most one row here.
                    comm.CommandText = "drop table if exists[DeviceInfoAll]";
                    comm.ExecuteNonQuery();
                    comm.CommandText = "CREATE TABLE IF NOT EXISTS [DeviceInfoAll] (DeviceName STRING, ProductType STRING, ServoParameterVersion STRING)";
                    comm.ExecuteNonQuery();

                    // The info row is written only when the current device has entries in both
                    // lsID and lsVer; otherwise the table is left empty.
                    if (main != null && main.CDX?.Data.lsID.Count > 0 && main.CDX?.Data?.lsVer.Count >0)
                    {
                        comm.CommandText = "REPLACE INTO DeviceInfoAll(DeviceName,ProductType,ServoParameterVersion) VALUES(@deviceName,@productType,@version)";
                        // Prefixing string.Empty turns a null result of the chain into an empty
                        // string instead of a null parameter.
                        comm.Parameters.AddWithValue("@deviceName", string.Empty + main?.CDX?.Data?.Info?.Connection?.DeviceName);
                        comm.Parameters.AddWithValue("@productType", string.Empty + main?.CDX?.Data?.Info?.Connection?.DeviceType);
                        // The version is taken from lsVer[1], the second entry of the list.
                        comm.Parameters.AddWithValue("@version", string.Empty + main?.CDX?.Data?.lsVer?[1].DeviceDataBaseVerion);
                        comm.ExecuteNonQuery();
                        comm.Parameters.Clear();
                    }
                    comm.CommandText = "COMMIT;";
                    comm.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // The connection is closed here and again in finally. The message shows the
                    // stack trace and the SQL text being run, and the return skips the registry
                    // update and the success message.
                    tmpCdx.sqlite.Close();
                    MessageBox.Show(ex?.StackTrace + "\r\n" + comm.CommandText, "ServoParamALL_Export");
                    return;
                }
                finally { tmpCdx.sqlite.Close(); }

                // Reached only after a successful export. The folder of the saved file is stored
                // under the key read at the start, so the next export opens there; the key is
                // created if it is missing.
                RegistryKey regLM2 = regCU.OpenSubKey(@"Software\TD\DrivePro\Path", true);
                if (regLM2 == null)
                {
                    regLM2 = regCU.CreateSubKey(@"Software\TD\DrivePro\Path", true);
                }
                if (regLM2 != null)
                {
                    regLM2.SetValue("ServoParameter", Path.GetDirectoryName(file.FileName));
                    regLM2.Close();
                }
                MessageBox.Show(Helper.导出伺服参数所有成功, Helper.配置导出提示, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Reached when the save dialog is not confirmed, so no file was written.
                MessageBox.Show(Helper.导出伺服参数所有失败, Helper.配置导出提示, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Hands the listSvr reference built in the constructor, plus the main window, to
        /// SvrImportAll, then closes this window before showing the new one.
        /// </summary>
        private void btnNormal_Click(object sender, RoutedEventArgs e) {
            SvrImportAll SvrImportAll = new SvrImportAll(main, this.listSvr);
            Close();
            SvrImportAll.Show();
        }
    }

    /// <summary>
    /// A bindable row for one servo parameter. It holds eight value text slots, six visibility
    /// flags, a background brush, six foreground brushes and the parameter's attributes.
    /// </summary>
    public class SvrParameter : ViewModelBase
    {
        public BitmapSource Icon { get; set; }
        public int Address { get; set; }
        public int Index { get; set; }
        public int SubIndex { get; set; }

        /// <summary>
        /// Each ValueText setter raises PropertyChanged only when the new string differs, so
        /// assigning an equal value does not refresh bindings.
        /// </summary>
        public string ValueText1
        {
            get
            {
                return this._valueText1;
            }
            set
            {
                if (this._valueText1 != value)
                {
                    this._valueText1 = value;
                    this.OnPropertyChanged("ValueText1");
                }
            }
        }
        public string ValueText2
        {
            get
            {
                return this._valueText2;
            }
            set
            {
                if (this._valueText2 != value)
                {
                    this._valueText2 = value;
                    this.OnPropertyChanged("ValueText2");
                }
            }
        }
        public string ValueText3
        {
            get
            {
                return this._valueText3;
            }
            set
            {
                if (this._valueText3 != value)
                {
                    this._valueText3 = value;
                    this.OnPropertyChanged("ValueText3");
                }
            }
        }
        public string ValueText4
        {
            get
            {
                return this._valueText4;
            }
            set
            {
                if (this._valueText4 != value)
                {
                    this._valueText4 = value;
                    this.OnPropertyChanged("ValueText4");
                }
            }
        }
        public string ValueText5
        {
            get
            {
                return this._valueText5;
            }
            set
            {
                if (this._valueText5 != value)
                {
                    this._valueText5 = value;
                    this.OnPropertyChanged("ValueText5");
                }
            }
        }
        public string ValueText6
        {
            get
            {
                return this._valueText6;
            }
            set
            {
                if (this._valueText6 != value)
                {
                    this._valueText6 = value;
                    this.OnPropertyChanged("ValueText6");
                }
            }
        }
        public string ValueText7
        {
            get
            {
                return this._valueText7;
            }
            set
            {
                if (this._valueText7 != value)
                {
                    this._valueText7 = value;
                    this.OnPropertyChanged("ValueText7");
                }
            }
        }
        public string ValueText8
        {
            get
            {
                return this._valueText8;
            }
            set
            {
                if (this._valueText8 != value)
                {
                    this._valueText8 = value;
                    this.OnPropertyChanged("ValueText8");
                }
            }
        }
        /// <summary>
        /// Slots start as "0", so a slot that no axis fills displays and exports "0" rather than
        /// null.
        /// </summary>
        private string _valueText1 = "0";
        private string _valueText2 = "0";
        private string _valueText3 = "0";
        private string _valueText4 = "0";
        private string _valueText5 = "0";
        private string _valueText6 = "0";
        private string _valueText7 = "0";
        private string _valueText8 = "0";
        /// <summary>
        /// These are auto-properties with no change notification. The constructor of
        /// SvrImportExport sets them before the rows are shown, but setting them later would not
        /// update bound controls.
        /// </summary>
        public Visibility ValueVis1 { get; set; } = Visibility.Collapsed;
        public Visibility ValueVis2 { get; set; } = Visibility.Collapsed;
        public Visibility ValueVis3 { get; set; } = Visibility.Collapsed;
        public Visibility ValueVis4 { get; set; } = Visibility.Collapsed;
        public Visibility ValueVis5 { get; set; } = Visibility.Collapsed;
        public Visibility ValueVis6 { get; set; } = Visibility.Collapsed;

        public Brush ValueBackground
        {
            get
            {
                return this._valueBackground;
            }
            set
            {
                // The Brush setters compare by reference and skip notification when the same brush
                // instance is assigned again.
                if (this._valueBackground == value)
                    return;
                this._valueBackground = value;
                this.OnPropertyChanged("ValueBackground");
            }
        }
        public Brush ValueForground1
        {
            get
            {
                return this._valueForground1;
            }
            set
            {
                if (this._valueForground1 == value)
                    return;
                this._valueForground1 = value;
                this.OnPropertyChanged("ValueForground1");
            }
        }
        public Brush ValueForground2
        {
            get
            {
                return this._valueForground2;
            }
            set
            {
                if (this._valueForground2 == value)
                    return;
                this._valueForground2 = value;
                this.OnPropertyChanged("ValueForground2");
            }
        }
        public Brush ValueForground3
        {
            get
            {
                return this._valueForground3;
            }
            set
            {
                if (this._valueForground3 == value)
                    return;
                this._valueForground3 = value;
                this.OnPropertyChanged("ValueForground3");
            }
        }
        public Brush ValueForground4
        {
            get
            {
                return this._valueForground4;
            }
            set
            {
                if (this._valueForground4 == value)
                    return;
                this._valueForground4 = value;
                this.OnPropertyChanged("ValueForground4");
            }
        }
        public Brush ValueForground5
        {
            get
            {
                return this._valueForground5;
            }
            set
            {
                if (this._valueForground5 == value)
                    return;
                this._valueForground5 = value;
                this.OnPropertyChanged("ValueForground5");
            }
        }
        public Brush ValueForground6
        {
            get
            {
                return this._valueForground6;
            }
            set
            {
                if (this._valueForground6 == value)
                    return;
                this._valueForground6 = value;
                this.OnPropertyChanged("ValueForground6");
            }
        }
        /// <summary>
        /// By default each row has a white background and black text in every value slot.
        /// </summary>
        private Brush _valueBackground = Brushes.White;
        private Brush _valueForground1 = Brushes.Black;
        private Brush _valueForground2 = Brushes.Black;
        private Brush _valueForground3 = Brushes.Black;
        private Brush _valueForground4 = Brushes.Black;
        private Brush _valueForground5 = Brushes.Black;
        private Brush _valueForground6 = Brushes.Black;

        /// <summary>
        /// These are plain flags and raise no change notification when set.
        /// </summary>
        public bool ValueDifferent { get; set; } = false;
        public Brush VerForground
        {
            get
            {
                return this._verForground;
            }
            set
            {
                if (this._verForground == value)
                    return;
                this._verForground = value;
                this.OnPropertyChanged("VerForground");
            }
        }
        public bool VerDifferent { get; set; } = false;
        public bool Nodefect { get; set; } = false;

        private Brush _verForground = Brushes.Black;
        /// <summary>
        /// An array of names. The export writes only Name[0], so a row with a null or empty array
        /// makes the export throw.
        /// </summary>
        public string[] Name { get; set; }
        public string UnitText { get; set; }
        public int DefaultVersion { get; set; }
        public SVR_DATATYPE DataType { get; set; }
        public SVR_MASKTYPE MaskType { get; set; }
        public string RW { get; set; }
        public string Group { get; set; }
    }
}
