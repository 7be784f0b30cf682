/*
 * Lets a user back up, restore and directly set the encoder origin offset held on the drive,
 * through the DorveDor connection passed to the constructor. Reading asks the device for the value
 * and shows it in txtUINT32. Every other path uses that text box as the shared working value.
 * Exporting saves the value as a JSON string of hex digits with a CRC16td checksum. Importing
 * verifies the checksum, fills the box and writes the value back to the device. The editing
 * controls stay behind a login panel until the password check passes or
 * GlobalToolKit.MechanicalOrigin is already set.
 */
using static DorveDor.Enums;
using static CommunicationProtocol;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace DriveMaster.Src.Encoder {
    /// <summary>
    /// EncoderOriginOffset.xaml 的交互逻辑
    /// </summary>
    public partial class EncoderOriginOffset:Window {
        /// <summary>
        /// Connection used for every EEPROM read and write; the constructor sets it once.
        /// </summary>
        DorveDor _cdx;
        public EncoderOriginOffset(DorveDor CDX) {
            this.InitializeComponent();
            this._cdx = CDX;
            // The flag is static and outlives this window, so once any instance passes the login,
            // later windows open with the editing panel already shown.
            if (GlobalToolKit.MechanicalOrigin) {
                loginGd.Visibility = Visibility.Collapsed;
                ac.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 读取配置文件的值并赋值给编码器原点偏移量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnRead_Click(object sender,RoutedEventArgs e) {
            // The export always refreshes txtUINT32 from the device first; if that read fails, no
            // file dialog is shown.
            if (!await Read()) {
                agc.Text = DriveMaster.Properties.Res.Helper.提示导出失败;
                agc.Foreground = Brushes.Red;
                return;
            }
            string saveDefDir = string.Empty;
            RegistryKey CurrKey = Registry.CurrentUser;    //获取HKEY_CURRENT_USER主键（根目录）
            // The per-user key holds the folder last used for export or import, shared by both
            // handlers.
            RegistryKey cfgKey = CurrKey.OpenSubKey("Software\\SOLNOZO\\DriveMaster\\Encoder");//打开主键下的子目录
            if (cfgKey != null) {//判断是否存在
                saveDefDir = cfgKey.GetValue("EncoderOriginOffset") as string;          //取得键值
                cfgKey.Close();
            }

            // Falls back to the user's documents folder when no folder was remembered or the
            // remembered one has since been removed.
            if (string.IsNullOrEmpty(saveDefDir) || !Directory.Exists(saveDefDir)) {
                saveDefDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Title = DriveMaster.Properties.Res.Helper.保存机械原点配置文件;
            dialog.Filter = "Files (*.dat*)|*.dat*";
            dialog.DefaultExt = "dat";
            dialog.FileName = DriveMaster.Properties.Res.Helper.机械原点配置文件+ DateTime.Now.ToString("yyyyMMdd_HHmmss");
            dialog.InitialDirectory = saveDefDir;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                int data;
                // The text must parse as a signed 32-bit integer; anything else is reported as a
                // failed export even though a file name was chosen.
                if (!int.TryParse(txtUINT32.Text, out data)) {
                    agc.Text = DriveMaster.Properties.Res.Helper.提示导出失败;
                    agc.Foreground = Brushes.Red;
                    return;
                }
                // Big-endian split: 1000 (0x000003E8) gives 00 00 03 E8, so the first eight hex
                // digits in the file read as the number itself.
                byte[] value = new byte[] { (byte)(data >> 24),(byte)(data >> 16),(byte)(data >> 8),(byte)data };

                ushort Crc = CRC16td(value,0,4);
                byte[] bytes = new byte[6];
                Array.ConstrainedCopy(value,0,bytes,0,4);
                // The CRC is stored low byte first, so the 12-character text is the four value
                // bytes followed by the CRC low and high bytes, the layout btnWrite_Click checks.
                bytes[4] = (byte)(Crc & 0x00ff);
                bytes[5] = (byte)((Crc & 0xff00) >> 8);
                string text = BitConverter.ToString(bytes,0).Replace("-",string.Empty).ToUpper();
                // The file holds a single JSON string literal, not an object; btnWrite_Click reads
                // it back with Deserialize<string>.
                string jsonText = JsonConvert.SerializeObject(text,Newtonsoft.Json.Formatting.Indented);
                //把Json格式的字符串写到文件里 

                File.WriteAllText(dialog.FileName,jsonText);
                // Records the chosen folder so both dialogs open there next time, creating the key
                // on first use.
                RegistryKey userKey = CurrKey.OpenSubKey("Software\\SOLNOZO\\DriveMaster\\Encoder",true);  //打开主键下的子目录可写模式
                if (userKey == null) {
                    userKey = CurrKey.CreateSubKey("Software\\SOLNOZO\\DriveMaster\\Encoder",true);
                }
                if (userKey != null) {
                    userKey.SetValue("EncoderOriginOffset", System.IO.Path.GetDirectoryName(dialog.FileName));    //向目录写入键值
                    userKey.Close();
                }
                agc.Text = DriveMaster.Properties.Res.Helper.提示导出成功;
                agc.Foreground = new SolidColorBrush(Color.FromArgb(255,79,242,10));
            } else {
                agc.Text = DriveMaster.Properties.Res.Helper.提示导出失败;
                agc.Foreground = Brushes.Red;
            }
        }
        /// <summary>
        /// 把文件的值读出来并赋值给编码器原点偏移量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnWrite_Click(object sender,RoutedEventArgs e) {

            string saveDefDir = string.Empty;
            RegistryKey CurrKey = Registry.CurrentUser;    //获取HKEY_CURRENT_USER主键（根目录）
            RegistryKey cfgKey = CurrKey.OpenSubKey("Software\\SOLNOZO\\DriveMaster\\Encoder");//打开主键下的子目录
            if (cfgKey != null) {//判断是否存在
                saveDefDir = cfgKey.GetValue("EncoderOriginOffset") as string;          //取得键值
                cfgKey.Close();
            }

            // Unlike the export, this uses the remembered folder without checking that it still
            // exists.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "Files (*.dat*)|*.dat*",
                Title = DriveMaster.Properties.Res.Helper.机械原点配置文件,
                InitialDirectory = string.IsNullOrEmpty(saveDefDir) ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) : saveDefDir
            };
            System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK) {
                using (StreamReader file = File.OpenText(openFileDialog.FileName)) {
                    using (JsonReader reader = new JsonTextReader(file)) {
                        JsonSerializer serializer = new JsonSerializer();
                        try {
                            string text = serializer.Deserialize<string>(reader);  //把Json的文本形式变成Object
                            // Convert.ToInt32 with base 16 accepts the 0x prefix; text that is too
                            // short or not hex throws and lands in the catch below.
                            txtUINT32.Text = Convert.ToInt32("0x" + text.Substring(0,8),16).ToString();
                            byte[] value = new byte[] { Convert.ToByte("0x" + text.Substring(0,2),16),Convert.ToByte("0x" + text.Substring(2,2),16),
                                Convert.ToByte("0x" + text.Substring(4,2),16),Convert.ToByte("0x" + text.Substring(6,2),16) };
                            // Recomputes the checksum over the four value bytes and compares it
                            // with characters 8–11, low byte first, matching what btnRead_Click
                            // writes.
                            ushort Crc = CRC16td(value,0,4);
                            if ((Crc & 0x00ff) != Convert.ToInt32("0x" + text.Substring(8,2),16) || ((Crc & 0xff00) >> 8) != Convert.ToInt32("0x" + text.Substring(10,2),16)) {
                                agc.Text = DriveMaster.Properties.Res.Helper.提示文件读取失败;
                                agc.Foreground = Brushes.Red;
                                return;
                            }
                        } catch (Exception) {
                            agc.Text = DriveMaster.Properties.Res.Helper.提示文件读取失败;
                            agc.Foreground = Brushes.Red;
                            return;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(txtUINT32.Text)) {
                    int value = Convert.ToInt32(txtUINT32.Text);
                    // upper takes bytes 0–1 and lower takes bytes 2–3 of GetBytes; on a
                    // little-endian machine 0x00012345 gives upper 0x2345 and lower 0x0001.
                    byte[] bytes = BitConverter.GetBytes(value);
                    UInt16 upper = BitConverter.ToUInt16(bytes,0);
                    UInt16 lower = BitConverter.ToUInt16(bytes,2);
                    // This is the same device write that btnEnableWrite_Click sends.
                    bool sta = await _cdx.EepromReadOrWrite(EVM_CODE.Write_encoder_origin_offset,0,upper,lower,"",CommandPriorityLevel.High);
                    if (sta) {
                        agc.Text = DriveMaster.Properties.Res.Helper.提示导入成功;
                        agc.Foreground = new SolidColorBrush(Color.FromArgb(255,79,242,10));
                    } else {
                        agc.Text = DriveMaster.Properties.Res.Helper.提示导入失败;
                        agc.Foreground = Brushes.Red;
                    }
                } else {
                    agc.Text = DriveMaster.Properties.Res.Helper.提示文件读取失败;
                    agc.Foreground = Brushes.Red;
                }
            } else {
                // Cancelling the dialog clears the status instead of reporting a failure.
                agc.Text = "";
            }
        }
        /// <summary>
        /// Fills the box from the device when the window opens; the result is ignored, so a failed
        /// read leaves the box unchanged.
        /// </summary>
        private async void Window_Loaded(object sender,RoutedEventArgs e) {
            await Read();
        }
        /// <summary>
        /// Returns the device call's result. The text box is updated from the fixed-path file only
        /// when that call succeeds, and a missing file or bad content there throws to the caller.
        /// </summary>
        private async Task<bool> Read() {
            bool sta = await _cdx.EepromReadOrWrite(EVM_CODE.Read_encoder_origin_offset,0,0,0,"",CommandPriorityLevel.High);
            if (sta) {
                using (StreamReader file = File.OpenText(@"C:\ProgramData\Encoder\Encoder.dat")) {
                    using (JsonReader reader = new JsonTextReader(file)) {
                        JsonSerializer serializer = new JsonSerializer();
                        string text = serializer.Deserialize<string>(reader);  //把Json的文本形式变成Object
                        txtUINT32.Text = Convert.ToInt32("0x" + text,16).ToString();
                    }
                }
            }
            return sta;
        }
        /// <summary>
        /// 计算16位CRC  td原则
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private UInt16 CRC16td(byte[] buff,int offset,int length) {
            // Treats the buffer as 16-bit words read by BitConverter and feeds each into the low
            // half of a 32-bit register, which Residual32 then reduces; the checksum is the
            // register's upper 16 bits.
            uint Crc32 = 0x00000000;
            ushort temp = BitConverter.ToUInt16(buff,offset);
            Crc32 |= temp & 0xffff0000;
            Crc32 = Residual32(Crc32);
            // Steps two bytes at a time, so length is expected to be even; both callers pass 4,
            // which reads words at offsets 0 and 2.
            for (int i = 0;i < length;i += 2) {
                temp = BitConverter.ToUInt16(buff,offset + i);
                Crc32 |= temp & 0x0000ffffu;
                Crc32 = Residual32(Crc32);//与数据的每个16位的数异或一次
            }
            //最后与0x0000再异或一次如果多项式达不到16位则补0
            Crc32 = Residual32(Crc32);
            Crc32 &= 0xffff0000;
            return (ushort)(Crc32 >> 16);
        }
        /// <summary>
        /// Shifts left until the top bit is set, counting shifts, and XORs with the constant
        /// whenever it is. The XOR clears the top bit, so the next pass shifts again, and the loop
        /// stops after exactly 16 shifts.
        /// </summary>
        private uint Residual32(uint data) {
            uint Crc32 = data;
            int i = 0;
            while (i < 16) {
                while ((Crc32 & 0x80000000) == 0 && i < 16) {
                    i = i + 1;
                    Crc32 <<= 1;
                }
                if (i < 16)
                    Crc32 ^= 0xC0028000;
            }
            return Crc32;
        }
        private void button_Click(object sender,RoutedEventArgs e) {
            // The trimmed, lowercased entry must equal a fixed word followed by the current hour
            // as two digits, so the expected text changes every hour.
            if (textBox.Text.Trim().ToLower() == "robot" + DateTime.Now.Hour.ToString().PadLeft(2,'0')) {
                GlobalToolKit.MechanicalOrigin = true;
                loginGd.Visibility = Visibility.Collapsed;
                ac.Visibility = Visibility.Visible;

            } else {
                MessageBox.Show(DriveMaster.Properties.Res.Helper.密码输入错误,DriveMaster.Properties.Res.Helper.操作提示,MessageBoxButton.OK,MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Writes the typed value straight to the device, split into two 16-bit halves the same way
        /// as the import.
        /// </summary>
        private async void btnEnableWrite_Click(object sender,RoutedEventArgs e) {
            if (!string.IsNullOrEmpty(txtUINT32.Text)) {
                int value;
                // Non-numeric or out-of-range input is reported as a write failure before anything
                // is sent.
                if (!int.TryParse(txtUINT32.Text, out value)) {
                    agc.Text = DriveMaster.Properties.Res.Helper.提示写入失败;
                    agc.Foreground = Brushes.Red;
                    return;
                }
                byte[] bytes = BitConverter.GetBytes(value);
                UInt16 upper = BitConverter.ToUInt16(bytes,0);
                UInt16 lower = BitConverter.ToUInt16(bytes,2);
                
                bool sta = await _cdx.EepromReadOrWrite(EVM_CODE.Write_encoder_origin_offset,0,upper,lower,"",CommandPriorityLevel.High);
                if (sta) {
                    agc.Text = DriveMaster.Properties.Res.Helper.提示写入成功;
                    agc.Foreground = new SolidColorBrush(Color.FromArgb(255,79,242,10)); ;
                } else {
                    agc.Text = DriveMaster.Properties.Res.Helper.提示写入失败;
                    agc.Foreground = Brushes.Red;
                }
            } else {
                agc.Text = DriveMaster.Properties.Res.Helper.提示不能输入空值;
                agc.Foreground = Brushes.Red;
            }
        }

        private void textBox_KeyDown(object sender,KeyEventArgs e) {
            if (e.Key == Key.Return) {
                try {
                    // Enter in the password box runs the same check as the button; the handler
                    // never reads its null arguments.
                    button_Click(null,null);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message + "Error");
                }
            }
        }

        private void txtUINT32_KeyDown(object sender,KeyEventArgs e) {
            if (e.Key == Key.Return) {
                try {
                    // Enter in the value box triggers the direct device write.
                    btnEnableWrite_Click(null,null);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message + "Error");
                }
            }
        }
    }

}
