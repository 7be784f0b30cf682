/*
 * Prepares the motor database window for one drive axis and moves single parameter values between
 * that window and the drive. WaitInit fills ConfigurationViewModel with the axis list, the online
 * state, the unpacked motor configuration folder and the JSON map table. It then lists the
 * direct-drive or general parameter set whose property matches the device series taken from
 * dbName. LoadSingleMotor and LoadSingleEncoderMotor read one parameter from the current axis and
 * set the selected option of a byte item. WriteMotorConfig rebuilds a 32-bit parameter value from
 * its bytes and writes it back. All three index lsCDX through
 * ConfigurationViewModel.CurrentAxisInfo, so WaitInit must have set it first.
 */
using DorveDor;
using static DorveDor.Enums;
using MotorDatabaseLib;
using MotorDatabaseLib.SharedMotor;
using MotorDatabaseLib.ViewModels;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static CommunicationProtocol;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.CodeDom.Compiler;
using Window = System.Windows.Window;
using MessageBox = System.Windows.MessageBox;


namespace DriveMaster
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 电机数据库窗口的视图模型 (munMotorDB_Click)
        /// </summary>
        public ShellViewModel ConfigurationViewModel { get; set; }

        private ShellViewModel vm => ConfigurationViewModel;

        private string lang => Thread.CurrentThread.CurrentUICulture.Name;

        /// <summary>
        /// Used as the view model's ShellInit callback. Returns true without doing anything when
        /// obj is not a DorveDor. Returns false when the model name, the default JSON file or a
        /// matching drive type is missing.
        /// </summary>
        private async Task<bool> WaitInit(object obj)
        {
            var cd = obj as DorveDor;
            if (cd == null) return true;
            var vm = ConfigurationViewModel;
            vm.DisplayName = $"{(Thread.CurrentThread.CurrentUICulture.Name == "en-US" ? "Axis" : "轴")}{cd.Axis + 1}";
            // One AxisInfo per connected axis. The Context text embeds "[COM<n>]", which the
            // lookup below uses to find this axis again.
            lsCDX.ForEach((c) =>
            {
                ConfigurationViewModel.AxisInfos.Add(new AxisInfo
                {
                    Index = c.Axis,
                    Context = $"{c.Data.Info.ID.RemarkInfo.Value}[{c.Data.Info.Connection.DeviceType}][COM{c.PortNumber}]{(Thread.CurrentThread.CurrentUICulture.Name == "en-US" ? "Axis" : "轴")}{c.Axis + 1}"
                });
            });

            // SerialPortIndex is zero-based, so COM3 gives 2; the match below adds 1 back to build
            // "[COM3]" and also requires the same axis index.
            ConfigurationViewModel.SerialPortIndex = cd.PortNumber - 1;
            ConfigurationViewModel.CurrentAxisInfo = ConfigurationViewModel.AxisInfos.Where(x => x.Context.Contains($"[COM{ConfigurationViewModel.SerialPortIndex + 1}]") && x.Index == cd.Axis).FirstOrDefault();
            vm.IsOnLine = cd.isDriveProOnLine;
            if (ConfigurationViewModel.IsOnLine != true)
            {
                ConfigurationViewModel.IsOffLineMode = true;
            }

            ConfigurationViewModel.DirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "lanvabex", "Motor");
            var dbName = cd.dbName;
            // dbName must contain an underscore, because the part before the first underscore is
            // the device series used to pick parameters; for example "ABC_123" gives "ABC".
            if (dbName?.Contains("_") != true)
            {
                MessageBox.Show("设备型号解析失败!");
                return false;
            }
            string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\lanvabex\\" + "MotorConfig\\";
            DirectoryInfo di = new DirectoryInfo(ConfigPath);// 更新配置文件 位于系统盘的

            FileInfo CFG = new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "ConfigData\\" + "MotorConfig.dm2");
            if (CFG.Exists)
            {
                // Re-extracts the packaged MotorConfig.dm2 zip when the unpacked folder is missing
                // or is older than the package in creation or write time. Extraction goes to the
                // parent folder, so the archive is expected to hold the MotorConfig directory
                // itself.
                if ((di.Exists && (di?.CreationTime < CFG?.CreationTime || di?.LastWriteTime < CFG?.LastWriteTime)) || !di.Exists)
                {
                    if (di.Exists)
                    {
                        // The old folder is deleted recursively first, because ExtractToDirectory
                        // fails on files that already exist; the short delays give the file system
                        // time to finish.
                        di.Delete(true);
                        await Task.Delay(150);
                    }
                    ZipFile.ExtractToDirectory(AppDomain.CurrentDomain.BaseDirectory + "ConfigData\\" + "MotorConfig.dm2", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\lanvabex" + "\\");
                    await Task.Delay(50);
                    ConfigurationViewModel.AddSecurityControllToFolder(di.FullName);
                }
            }
            string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\lanvabex" + "\\" + "MotorConfig\\" + "CustomMotorConfigDefault.json";
            // The motor type is fixed to rotating here, so flag below is false and the general
            // branch takes the rotating path.
            ConfigurationViewModel.MotorType = "旋转电机";
            cd.Data.Svr.Where(_ => _.Address == 567).ToList().ForEach(x => x.Value = 10);
            var flag = ConfigurationViewModel.MotorType == "直线电机";
            var busway = cd.BusWay;

            #region 加载文件
            //  read config
            string cfgString = "没有读到文件";


            if (File.Exists(path))// 判断文件是否存在
            {
                cfgString = File.ReadAllText(path);
                // A JSON file that deserializes to null also returns false, so MapTable is only
                // replaced with a valid object.
                if (JsonConvert.DeserializeObject<MapTableMate>(cfgString) is MapTableMate myp) ConfigurationViewModel.MapTable = myp;
                else return false;
            }
            else return false;
            #endregion

            ConfigurationViewModel.MapTable.CurrentDriveType = null;
            var devicetype = dbName?.Split('_');
            var com = ConfigurationViewModel.MapTable;
            // The series name is compared with the property names of the first direct-drive entry.
            // A non-null value marks the drive as direct-drive.
            if (com?.RotatingMotorParam?.Count > 0)
                foreach (PropertyInfo item in ConfigurationViewModel.MapTable.RotatingMotorParam[0].GetType().GetProperties())
                {
                    if (item.Name == devicetype?[0])
                    {
                        var val = item.GetValue(ConfigurationViewModel.MapTable.RotatingMotorParam[0]);
                        if (val is not null)
                        {
                            ConfigurationViewModel.MapTable.CurrentDriveType = "直驱型";
                            break;
                        }
                    }
                }
            // This check runs after the direct-drive check, so a series found in both tables ends
            // up as general type.
            if (com?.RotatingMotorParamGeneral?.Count > 0)
                foreach (PropertyInfo item in ConfigurationViewModel.MapTable.RotatingMotorParamGeneral[0].GetType().GetProperties())
                {
                    if (item.Name == devicetype?[0])
                    {
                        var val = item.GetValue(ConfigurationViewModel.MapTable.RotatingMotorParamGeneral[0]);
                        if (val is not null)
                        {
                            ConfigurationViewModel.MapTable.CurrentDriveType = "通用型";
                            break;
                        }
                    }
                }
            if (ConfigurationViewModel.MapTable?.CurrentDriveType == "直驱型")
            {
                ConfigurationViewModel.ItemsDriver?.Clear();
                ConfigurationViewModel.ItemsCfg?.Clear();
                // Direct-drive items are built by AddParameterMeta from each table row together
                // with the split model name.
                ConfigurationViewModel.MapTable?.RotatingMotorParam?.ToList().ForEach(item => AddParameterMeta(item, devicetype));
            }
            else if (ConfigurationViewModel.MapTable?.CurrentDriveType == "通用型")
            {
                if (flag)
                {
                    ConfigurationViewModel.ItemsDriver?.Clear();
                    ConfigurationViewModel.ItemsCfg?.Clear();
                    ConfigurationViewModel.MapTable?.LinearMotorParam?.ToList().ForEach(item =>
                    {
                        // For each row, the property named after the series holds that drive's
                        // description, and its "驱动器参数" and "编码器参数" sub-objects supply driver and
                        // encoder items. Every property of those sub-objects becomes one meta
                        // entry.
                        if (item.GetType().GetProperties().Where(x => x.Name == devicetype?[0]).FirstOrDefault() is PropertyInfo prop && prop.GetValue(item) is not null)
                        {
                            var d = prop.GetValue(item);
                            d.GetType().GetProperties().Where(_ => _.Name == "驱动器参数")?.ToList()?.ForEach(new Action<PropertyInfo>(x =>
                            {
                                x.GetValue(d)?.GetType().GetProperties().ToList()?.ForEach(item => ConfigurationViewModel.ItemsDriver?.Add(DriveMaster.Help.UcHelper.GetPropertiesAsMeta(item)));
                            }));
                            d.GetType().GetProperties().Where(_ => _.Name == "编码器参数").ToList()?.ForEach(new Action<PropertyInfo>(x =>
                            {
                                x.GetValue(d)?.GetType().GetProperties().ToList()?.ForEach(item => ConfigurationViewModel.ItemsEncoder?.Add(DriveMaster.Help.UcHelper.GetPropertiesAsMeta(item)));
                            }));
                        }
                    });
                }
                else
                {
                    ConfigurationViewModel.ItemsDriver?.Clear();
                    ConfigurationViewModel.ItemsCfg?.Clear();
                    ConfigurationViewModel.MapTable?.RotatingMotorParamGeneral?.ToList().ForEach(item =>
                    {
                        // In the general rotating table, a driver property of type RegGroup is
                        // flattened: its non-null members, except AreaTitle and Childs, are added
                        // one by one. Other non-null properties are added directly.
                        if (item.GetType().GetProperties().Where(x => x.Name == devicetype?[0]).FirstOrDefault() is PropertyInfo prop && prop.GetValue(item) is not null)
                        {
                            var d = prop.GetValue(item);
                            d.GetType().GetProperties().Where(_ => _.Name == "驱动器参数")?.ToList()?.ForEach(new Action<PropertyInfo>(x =>
                            {
                                if (x.GetValue(d) is object p)
                                {
                                    p.GetType().GetProperties().ToList()?
                                    .ForEach(new Action<PropertyInfo>(x => {
                                        if (x.PropertyType.Name == "RegGroup")
                                        {
                                            var g = x.GetValue(p);
                                            g?.GetType().GetProperties()?.Where(_ => _.Name != "AreaTitle" && _.Name != "Childs")?.ToList().ForEach(new Action<PropertyInfo>(x => { 
                                                if(x.GetValue(g)is not null)
                                                ConfigurationViewModel.ItemsDriver?.Add(DriveMaster.Help.UcHelper.GetPropertiesAsMeta(x)); }));
                                        }
                                        else
                                        {
                                            if (x.GetValue(p) is not null)
                                                ConfigurationViewModel.ItemsDriver?.Add(DriveMaster.Help.UcHelper.GetPropertiesAsMeta(x));
                                        }
                                    }));
                                }
                            }));
                        }
                    });
                }
            }
            else
            {
                return false;
            }
            // Called only after a drive type has been found and the item lists are filled.
            ConfigurationViewModel.LoadMotorConfig(null);
            return true;
        }

        /// <summary>
        /// Refreshes one parameter from the drive. For a byte item, it selects the option whose
        /// Item1 equals the byte at cd.Index of the cached parameter. Nothing happens when the
        /// address is not in the axis's parameter list.
        /// </summary>
        private async Task LoadSingleMotor(MotorDatabaseLib.SharedMotor.Meta cd)
        {
            var svr = lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.Data.Svr.Where(x => x.Address == cd.Address).FirstOrDefault();
            if (svr is not null)
            {
               var t = await lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { (ushort)cd.Address.Value }, "", CommandPriorityLevel.High)!;

                if (cd.ThisTypeName == "ByteMeta")
                {
                    var val = svr.ByteSet[cd.Index];
                    if (cd is ByteMeta h)
                        cd.CurrentSelected = h.Items?.Where(w => w.Item1 == val)?.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Same as LoadSingleMotor for encoder items, except that any non-byte item only shows a
        /// message box.
        /// </summary>
        private async Task LoadSingleEncoderMotor(MotorDatabaseLib.SharedMotor.Meta m)
        {
            var svr = lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.Data.Svr.Where(x => x.Address == m.Address).FirstOrDefault();
            if (svr is not null)
            {
                var t = await lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { (ushort)m.Address.Value }, "", CommandPriorityLevel.High)!;
                if (m.ThisTypeName == "ByteMeta")
                {
                    var val = svr.ByteSet[m.Index];
                    if (m is ByteMeta h)
                        m.CurrentSelected = h.Items?.Where(w => w.Item1 == val)?.FirstOrDefault();
                }
                else
                {
                    MessageBox.Show("编码器参数需要扩展");
                }
            }
        }

        /// <summary>
        /// Byte items are read from the drive twice with 25 ms pauses before the cached parameter
        /// is looked up, so the byte split reflects the drive's current value.
        /// </summary>
        private async Task<bool> WriteMotorConfig(MotorDatabaseLib.SharedMotor.Meta m)
        {
            if (m.ThisTypeName == "ByteMeta")
            {
                int index = m.Index;
                int? addr = m.Address;
                var currselected = m.CurrentSelected;
                var b = await lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { (ushort)m.Address.Value }, "", CommandPriorityLevel.High)!;
                await Task.Delay(25);
                var svr = lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.Data.Svr.Where(x => x.Address == m.Address).FirstOrDefault();
                b = await lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { (ushort)m.Address.Value }, "", CommandPriorityLevel.High)!;
                await Task.Delay(25);
                svr = lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.Data.Svr.Where(x => x.Address == m.Address).FirstOrDefault();
                if (svr is not null)
                {
                    // Splits the cached value into four shifted parts. For example, bytes 01 02 03
                    // 04 give 0x01, 0x200, 0x30000 and 0x4000000.
                    var v = new uint[] { svr.ByteSet[0], (uint)(svr.ByteSet[1]) << 8, (uint)(svr.ByteSet[2]) << 16, (uint)(svr.ByteSet[3]) << 24 };

                    // Each line of this byte's description is expected to start with a hex code
                    // before '-'. When that code equals the selected option, only this byte's part
                    // is replaced. For example, selecting 0x05 at index 1 gives 0x500, and the sum
                    // becomes 0x04030501.
                    var desc = svr.ByteDescription[index].Split('\n');
                    desc.ToList().ForEach(new Action<string>(des =>
                    {
                        var split = des.Split('-');
                        string prefix = split?[0]?.ToLower()?.Trim()?.Length > 2 ? split?[0]?.ToLower()?.Trim()?.Substring(0, 2) : null;
                        if (split != null && split.Length >= 2 && prefix == "0x")
                        {
                            uint value = Convert.ToUInt32(split[0].Trim(), 16);
                            if (value == currselected.Item1) v[index] = value << 8 * index;
                        }
                    }));
                    uint sum = v[0] + v[1] + v[2] + v[3];
                    // The write happens only when the recomposed value differs from the cached
                    // one. Otherwise control falls through to return true.
                    if (svr.Value != sum)
                    {
                        b = await lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index].ServoParamaterWrite(PRM_WR_CODE.CURRENT, svr.Address, sum, "", CommandPriorityLevel.High);
                        return b;
                    }
                }
            }
            else if (m.ThisTypeName == "TextMeta")
            {
                var svr = lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index]?.Data.Svr.Where(x => x.Address == m.Address).FirstOrDefault();
                if (svr is not null)
                {
                    // Text items copy RawValue into the cached parameter first, then send it
                    // truncated to 32 bits.
                    svr.Value = (long)m.RawValue;
                    return await lsCDX[ConfigurationViewModel.CurrentAxisInfo.Index].ServoParamaterWrite(PRM_WR_CODE.CURRENT, svr.Address, (uint)svr.Value, "", CommandPriorityLevel.High);
                }
            }

            return await Task.FromResult(true);
        }
    }
}
