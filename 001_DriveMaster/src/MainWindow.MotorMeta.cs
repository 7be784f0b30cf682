/*
 * Exports the current axis's fault and alarm records to a CSV file and wires the motor database
 * window to the drive. The export handler remembers its last folder in the registry, writes
 * version lines, current and history faults, alarms and detailed fault records, then offers to
 * open the file. munMotorDB_Click creates the ShellViewModel with the init, write and read
 * callbacks, runs its initialisation and shows the window. InitMotorMeta binds a motor meta item
 * and its children to drive parameters by address, for one of five drive series. InitByteMeta
 * builds the checkbox list of a byte item from either a name-to-value dictionary or the
 * parameter's byte description.
 */
using Microsoft.Win32;
using MotorDatabaseLib;
using MotorDatabaseLib.SharedMotor;
using MotorDatabaseLib.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DriveMaster
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 故障记录导出

        /// <summary>
		/// 导出故障记录
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mnuImportErrorAlarm_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the folder saved by the previous export, and falls back to the user's
            // documents folder when it is unset or no longer exists.
            string path = string.Empty;
            var ntUser = Microsoft.Win32.Registry.CurrentUser;
            var nt1 = ntUser.OpenSubKey(@"Software\SOLNOZO\DrivePro\Path");
            if (nt1 != null)
                path = nt1.GetValue("FaultRecord") as string;

            if (path == string.Empty || path == null || !Directory.Exists(path))
            {
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            var dlg = new SaveFileDialog()
            {
                Filter = string.Format("Files (*.{0})|*.{0}", "csv"),
                FileName = Properties.Res.Helper.导出故障记录 + "_" + CDX.Data.lsID[0].DeviceDataBaseVerion + "_" + CDX.Data.lsID[3].DeviceDataBaseVerion + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv",
                Title = Properties.Res.Helper.保存,
                InitialDirectory = path
            };

            var result = dlg.ShowDialog();
            if (result == true)
            {
                // The text is encoded with Encoding.Default, which is the system ANSI code page on
                // .NET Framework and UTF-8 on .NET Core and later, so the Chinese headers depend
                // on that runtime.
                using (FileStream f = File.Create(dlg.FileName))
                {
                byte[] s;
                for (int k = 0; k < CDX.Data.lsID.Count; k++)
                {
                    byte[] z = Encoding.Default.GetBytes(CDX.Data.lsID[k].Name + "," + CDX.Data.lsID[k].DeviceDataBaseVerion + "\r\n");
                    f.Write(z, 0, z.Length);
                }
                for (int k = 0; k < CDX.Data.lsVer.Count; k++)
                {
                    byte[] z = Encoding.Default.GetBytes(CDX.Data.lsVer[k].Name + "," + CDX.Data.lsVer[k].DeviceDataBaseVerion + "\r\n");
                    f.Write(z, 0, z.Length);
                }

                s = Encoding.Default.GetBytes("\r\n");
                f.Write(s, 0, s.Length);

                s = Encoding.Default.GetBytes("当前故障,序号,组号,故障序号,故障代码,故障名称\r\n");
                f.Write(s, 0, s.Length);

                // Each fault table has 16 slots, and a zero slot is empty. Current faults look up
                // Error directly by slot value, while history faults go through dicErrorCode to
                // get the error number and name.
                if (CDX.Data.AF.curFault.NO.Where(x => x != 0).ToList().Count > 0)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        if (CDX.Data.AF.curFault.NO[i] != 0)
                        {
                            s = Encoding.Default.GetBytes(" ,"
                        + (i + 1).ToString() + ",组"
                        + CDX.Data.Error[CDX.Data.AF.curFault.NO[i]].Group + ","
                        + string.Format("{0},0x{1},{2}\r\n", CDX.Data.AF.curFault.NO[i], CDX.Data.Error[CDX.Data.AF.curFault.NO[i]].Index.ToString("X"), CDX.Data.Error[CDX.Data.AF.curFault.NO[i]].Name[0]));
                            f.Write(s, 0, s.Length);
                        }
                    }
                }

                s = Encoding.Default.GetBytes("\r\n");
                f.Write(s, 0, s.Length);
                s = Encoding.Default.GetBytes("历史故障代码,序号,组号,故障序号,故障代码,故障名称\r\n");
                f.Write(s, 0, s.Length);

                if (CDX.Data.AF.hisFault.NO.Where(x => x != 0).ToList().Count > 0)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        if (CDX.Data.AF.hisFault.NO[i] != 0)
                        {
                            s = Encoding.Default.GetBytes(" ," + (i + 1).ToString() + ",组"
                        + CDX.Data.Error[CDX.Data.dicErrorCode[CDX.Data.AF.hisFault.NO[i]].Number].Group + ","
                        + string.Format("{0},0x{1},{2}\r\n", CDX.Data.dicErrorCode[CDX.Data.AF.hisFault.NO[i]].Number, CDX.Data.AF.hisFault.NO[i].ToString("X"), CDX.Data.dicErrorCode[CDX.Data.AF.hisFault.NO[i]].Name));
                            f.Write(s, 0, s.Length);
                        }
                    }
                }

                s = Encoding.Default.GetBytes("\r\n");
                f.Write(s, 0, s.Length);
                s = Encoding.Default.GetBytes("当前告警,序号,告警代码,告警名称\r\n");
                f.Write(s, 0, s.Length);

                // Alarm rows take their codes from hisAlarm and their names from dicAlarmCode. A
                // code missing from the dictionary throws KeyNotFoundException.
                if (CDX.Data.AF.hisAlarm.NO.Where(x => x != 0).ToList().Count > 0)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        if (CDX.Data.AF.hisAlarm.NO[i] != 0)
                        {
                            s = Encoding.Default.GetBytes(" ," + (i + 1).ToString() + string.Format(",0x{0},{1}", CDX.Data.AF.hisAlarm.NO[i].ToString("X"), CDX.Data.dicAlarmCode[CDX.Data.AF.hisAlarm.NO[i]]) + "\r\n");
                            f.Write(s, 0, s.Length);
                        }
                    }
                }

                s = Encoding.Default.GetBytes("\r\n");
                f.Write(s, 0, s.Length);
                s = Encoding.Default.GetBytes("详细历史故障记录,记录序号,序号,组号,故障序号,故障代码,故障名称,"
               + "无故障本次开机时间[sec],无故障本次运行时间[sec],无故障累计开机时间[sec],无故障累计运行时间[sec]" + "\r\n");
                f.Write(s, 0, s.Length);

                // log remembers which of the 16 detail records already has a written row. Only a
                // record's first visible entry carries the record label and the four time columns,
                // and later entries leave the label blank.
                List<string> log = new List<string>();
                for (int a = 0; a < 16; a++)
                {
                    for (int b = 0; b < 16; b++)
                    {
                        // Entries hidden in the detail view are not exported.
                        if (CDX.Data.AF.Details[a].IsVisible[b] == System.Windows.Visibility.Collapsed) continue;

                        if (log.Where(x => (x == $"记录{a + 1}")).ToList().Count > 0)
                        {
                            s = Encoding.Default.GetBytes(" , ," + (b + 1).ToString() + ",组"
                    + CDX.Data.Error[CDX.Data.AF.Details[a].NO[b]].Group + ","
                    + string.Format("{0},0x{1}", CDX.Data.AF.Details[a].NO[b], CDX.Data.Error[CDX.Data.AF.Details[a].NO[b]].Index.ToString("X"))
                    + "," + CDX.Data.Error[CDX.Data.AF.Details[a].NO[b]].Name[0] + "\r\n");
                            f.Write(s, 0, s.Length);
                            continue;
                        }

                        s = Encoding.Default.GetBytes(" ,记录" + (a + 1).ToString() + " ," + (b + 1).ToString() + ",组"
                    + CDX.Data.Error[CDX.Data.AF.Details[a].NO[b]].Group + ","
            + string.Format("{0},0x{1},", CDX.Data.AF.Details[a].NO[b], CDX.Data.Error[CDX.Data.AF.Details[a].NO[b]].Index.ToString("X")) + CDX.Data.Error[CDX.Data.AF.Details[a].NO[b]].Name[0] + ","
            + CDX.Data.AF.Details[a].A1.Substring(CDX.Data.AF.Details[a].A1.IndexOf(':') + 1, CDX.Data.AF.Details[a].A1.IndexOf('[') - CDX.Data.AF.Details[a].A1.IndexOf(':') - 1) + ","
            + CDX.Data.AF.Details[a].A2.Substring(CDX.Data.AF.Details[a].A2.IndexOf(':') + 1, CDX.Data.AF.Details[a].A2.IndexOf('[') - CDX.Data.AF.Details[a].A2.IndexOf(':') - 1) + ","
            + CDX.Data.AF.Details[a].A3.Substring(CDX.Data.AF.Details[a].A3.IndexOf(':') + 1, CDX.Data.AF.Details[a].A3.IndexOf('[') - CDX.Data.AF.Details[a].A3.IndexOf(':') - 1) + ","
            + CDX.Data.AF.Details[a].A4.Substring(CDX.Data.AF.Details[a].A4.IndexOf(':') + 1, CDX.Data.AF.Details[a].A4.IndexOf('[') - CDX.Data.AF.Details[a].A4.IndexOf(':') - 1) + "\r\n");
                        f.Write(s, 0, s.Length);
                        log.Add($"记录{a + 1}");
                    }
                }

                f.Flush(); f.Close();
                }

                // The chosen folder is saved back under the same registry key. The key is created
                // if it does not exist, so the next export starts there.
                var skInfo = ntUser.OpenSubKey(@"Software\SOLNOZO\DrivePro\Path", true);
                if (skInfo == null)
                    skInfo = ntUser.CreateSubKey(@"Software\SOLNOZO\DrivePro\Path", true);

                if (skInfo != null)
                {
                    skInfo.SetValue("FaultRecord", System.IO.Path.GetDirectoryName(dlg.FileName));
                }

                if (System.Windows.MessageBox.Show(Properties.Resources.保存数据成功_需要打开请按_Y,
                    Properties.Resources.导出数据, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // UseShellExecute opens the CSV with its associated program; any failure
                        // only shows a message.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show(Properties.Resources.打开应用程序失败);
                    }
                }

                return;
            }

        }

        #endregion

        #region Compatible menu

        /// <summary>
		/// 打开电机数据库
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void munMotorDB_Click(object sender, RoutedEventArgs e)
        {
            var sp = Thread.CurrentThread.CurrentUICulture.Name;
            var svm = new MotorDatabaseLib.ViewModels.ShellViewModel()
            {
                ShellInit = WaitInit,
                // 把选中的配置值写入驱动器
                WriteServeParam = WriteMotorConfig,
                // 从驱动器读取参数到列表项
                ReadServeParam = ExecuteReadRAM,
            };
            ConfigurationViewModel = svm;

            _ = svm.ShellInit.Invoke(CDX);

            var winApp = new MotorDatabaseLib.Views.ShellView(svm);
            winApp.Owner = this;

            winApp.Show();
        }

        /// <summary>
        /// Fills ByteMeta.Items with one (value, label, check state) tuple per option, from the
        /// byte at index of the parameter's ByteSet. A null index uses byte 0.
        /// </summary>
        private Task<bool> InitByteMeta(object obj, object s, int? index = default, Dictionary<string, int?> dic = null)
        {
            var m = obj as ByteMeta;
            var svr = s as global::DorveDor.Property.ServoParameter;

            m.Index = index ?? default;
            int val = (int?)svr.ByteSet[m.Index] ?? -1;

            m.Items?.Clear();
            // For dictionary options, an entry is checked when any of its bits are set in the
            // byte. Values 6, 7 and 8 are then checked again and need all their bits. For example,
            // with a byte of 2, the entry 6 is first checked (6 & 2 = 2) and then cleared (2 ≠ 6).
            if (dic?.Count > 0)
            {
                dic?.ToList().ForEach(d =>
                {
                    var di = new Tuple<int, string, string>(d.Value ?? 0, $"{d.Value}: {d.Key}",
                        (((d.Value ?? 0) & val) != 0) ? CheckStatus.CHECKED.ToString() : CheckStatus.NONE.ToString());
                    m.Items?.Add(di);
                });
                m.Items
                    ?.Where(i => (new List<ushort>() { 6, 7, 8 }).Contains((ushort)i.Item1))
                    .ToList()
                    .ForEach(i => m.Items[m.Items.IndexOf(i)] = new Tuple<int, string, string>(i.Item1, i.Item2,
                        (((ushort)i.Item1 & val) == i.Item1) ? CheckStatus.CHECKED.ToString() : CheckStatus.NONE.ToString()));
            }
            else
            {
                // Without a dictionary, each description line must start with a bit number before
                // ':', and that bit decides the check state. For example, line "3:..." with a byte
                // of 0x0C is checked because 8 & 12 = 8. A line that does not start with an
                // integer makes int.Parse throw.
                svr.ByteDescription[m.Index].
                    Split(new char[] { '\n' }).
                    ToList().
                    ForEach(each =>
                    {
                        var di = new Tuple<int, string, string>(int.Parse(each.Split(':')[0]), each,
                            (((1 << int.Parse(each.Split(':')[0])) & val) == (1 << int.Parse(each.Split(':')[0])))
                                ? CheckStatus.CHECKED.ToString() : CheckStatus.NONE.ToString());
                        m.Items?.Add(di);
                    });
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns false for an unknown series code or when the item's address is not among the
        /// axis's parameters. Child items whose address is not found are skipped.
        /// </summary>
        private async Task<bool> InitMotorMeta(object axix, object obj, string serialcode)
        {
            var cd = axix as DorveDor;
            var m = obj as MotorMeta;

            // Each series field holds "address" or "address.byteN". For example, "1203.Byte2"
            // gives address "1203" and byte index 2. The CDRA, CDRD and CDLD series also switch
            // Itemkv to their own option dictionary.
            var arr = m.CDD5?.Split('.');
            if (serialcode == "CDD5")
            {
                arr = m.CDD5?.Split('.');
            }
            else if (serialcode == "CDMD")
            {
                arr = m.CDMD?.Split('.');
            }
            else if (serialcode == "CDRA")
            {
                arr = m.CDRA?.Split('.');

                m.Itemkv = m.ItemCDRA;
            }
            else if (serialcode == "CDRD")
            {
                arr = m.CDRD?.Split('.');

                m.Itemkv = m.ItemCDRD;
            }
            else if (serialcode == "CDLD")
            {
                arr = m.CDLD?.Split('.');

                m.Itemkv = m.ItemCDLD;
            }
            else
            {
                return false;
            }

            // Addresses are compared as text, so the address part of the series field must match
            // the parameter address exactly, with no padding.
            var svrParam = cd.Data.Svr.
                Where(p => $"{p?.Address}" == arr?[0]).
                FirstOrDefault();

            if (svrParam == null)
            {
                return false;
            }

            // Copies the parameter's name, address, unit, limits, current value and data type into
            // the item. The current value also becomes the restore-default value.
            m.VarName = svrParam.Name[0];
            m.Address = svrParam.Address;
            m.Unit = svrParam.UnitText;
            m.RawValueMin = svrParam.MinimumValue;
            m.RawValueMax = svrParam.MaximumValue;
            m.RawValue = svrParam.Value;
            m.RawValueType = m.Str2Type($"{svrParam?.Attribute.DataType}");
            m.ValueType = svrParam.Value.GetType();
            m.RawRestorDefault = svrParam.Value;

            if (arr?.Length == 2)
            {
                var tmp = arr?[1]?.ToLower().Replace("byte", "").Trim();
                if (int.TryParse(tmp, out var index))
                {
                    m.Index = index;

                    // The alias is the text after ':' on the first line of that byte's
                    // description.
                    var brief = svrParam.ByteDescription?[index].Split('\n')?[0];
                    var briefArr = brief?.Split(':');
                    if (briefArr?.Length >= 2)
                    {
                        m.AliasName = briefArr[1];
                    }
                }
            }

            // Each child JSON is deserialized once as MotorMeta to read its type name and series
            // fields. It is then deserialized again as the concrete TextMeta or ByteMeta that gets
            // added. For a series code not matched here, arr stays on the CDD5 field.
            if (m.RawChild != null)
            foreach (var c in m.RawChild.ToList())
            {
                var sm = JsonConvert.DeserializeObject<MotorMeta>($"{c}");

                if (sm?.ThisTypeName == typeof(TextMeta).Name)
                {
                    var text = JsonConvert.DeserializeObject<TextMeta>($"{c}");

                    arr = sm.CDD5?.Split('.');

                    if (serialcode == "CDD5")
                    {
                        arr = sm.CDD5?.Split('.');
                    }
                    else if (serialcode == "CDMD")
                    {
                        arr = sm.CDMD?.Split('.');
                    }
                    else if (serialcode == "CDRA")
                    {
                        arr = sm.CDRA?.Split('.');

                        sm.Itemkv = sm.ItemCDRA;
                    }
                    else if (serialcode == "CDRD")
                    {
                        arr = sm.CDRD?.Split('.');

                        sm.Itemkv = sm.ItemCDRD;
                    }
                    else if (serialcode == "CDLD")
                    {
                        arr = sm.CDLD?.Split('.');

                        sm.Itemkv = sm.ItemCDLD;
                    }

                    if (arr?.Length > 0)
                    {
                        var ps = cd.Data.Svr?.
                            Where(s => $"{s?.Address}" == arr?[0])?.
                            FirstOrDefault();

                        if (ps == null)
                        {
                            continue;
                        }

                        text.VarName = ps.Name[0];
                        text.Address = ps.Address;
                        text.RawValueMin = ps.MinimumValue;
                        text.RawValueMax = ps.MaximumValue;
                        text.RawValue = ps.Value;
                        text.RawValueType = m.Str2Type($"{ps?.Attribute.DataType}");
                        text.ValueType = ps.Value.GetType();
                        text.RawRestorDefault = ps.Value;
                        // A unit given in the child's JSON takes precedence over the parameter's
                        // own unit text.
                        text.DisplayUnit =
                            (sm?.Unit == null)
                                ? ps?.UnitText
                                : sm.Unit;

                        m.Child.Add(text);
                    }
                }
                else if (sm?.ThisTypeName == typeof(ByteMeta).Name)
                {
                    var text = JsonConvert.DeserializeObject<ByteMeta>($"{c}");

                    arr = sm?.CDD5?.Split('.');

                    if (serialcode == "CDD5")
                    {
                        arr = sm.CDD5?.Split('.');
                    }
                    else if (serialcode == "CDMD")
                    {
                        arr = sm.CDMD?.Split('.');
                    }
                    else if (serialcode == "CDRA")
                    {
                        arr = sm.CDRA?.Split('.');

                        sm.Itemkv = sm.ItemCDRA;
                    }
                    else if (serialcode == "CDRD")
                    {
                        arr = sm.CDRD?.Split('.');

                        sm.Itemkv = sm.ItemCDRD;
                    }
                    else if (serialcode == "CDLD")
                    {
                        arr = sm.CDLD?.Split('.');

                        sm.Itemkv = sm.ItemCDLD;
                    }

                    if (arr?.Length > 0)
                    {
                        var ps = cd.Data.Svr?.
                            Where(s => $"{s?.Address}" == arr?[0])?.
                            FirstOrDefault();

                        if (ps == null)
                        {
                            continue;
                        }

                        text.VarName = ps.Name[0];
                        text.Address = ps.Address;
                        text.RawValueMin = ps.MinimumValue;
                        text.RawValueMax = ps.MaximumValue;
                        text.RawValue = ps.Value;
                        text.RawValueType = m.Str2Type($"{ps?.Attribute.DataType}");
                        text.ValueType = ps.Value.GetType();
                        text.RawRestorDefault = ps.Value;
                        text.DisplayUnit =
                            (sm?.Unit == null)
                                ? ps?.UnitText
                                : sm.Unit;

                        if (arr?.Length == 2)
                        {
                            var tmp = arr?[1]?.ToLower().Replace("byte", "").Trim();
                            if (int.TryParse(tmp, out var index))
                            {
                                text.Index = index;

                                var brief = ps.ByteDescription?[index].Split('\n')?[0];
                                var briefArr = brief?.Split(':');
                                if (briefArr?.Length >= 2)
                                {
                                    text.AliasName = briefArr[1];
                                }
                            }
                        }

                        // The Init delegate captures this child's option dictionary, so a later
                        // re-initialisation rebuilds the same options. It is run once here, before
                        // RawDataUpdate.
                        text.Init = (s, svr, index) =>
                        {
                            return this.InitByteMeta(s, svr, index, sm.Itemkv);
                        };
                        _ = text?.Init(text, ps, text.Index);

                        await text.RawDataUpdate();

                        m.Child.Add(text);
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
