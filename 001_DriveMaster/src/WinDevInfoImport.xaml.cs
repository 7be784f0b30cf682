/*
 * Loads a device-information backup file and writes its entries back into the drive held by the
 * DorveDor object passed in. Browsing fills _lsDIE from the rows flagged Import in _cdx.Data.DIE
 * and shows them in dtgDev. LoadCurrentValue then reads the drive so each row's current value can
 * be compared with the backup and coloured. The import button checks the device name and type,
 * then calls ImportDeviceData, which writes the identity fields, two test values and the matching
 * ADC entries in a fixed order and counts the successes. When GlobalToolKit.welverix is set,
 * device labels are renamed for display and renamed back before writing. Offline, the file is only
 * displayed and importing is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using DorveDor;
using static DorveDor.Property;
using static DorveDor.Enums;
using System.Windows.Controls;

namespace DriveMaster
{
#pragma warning disable IDE1006
    public partial class WinDevInfoImport : Window
    {
        /// <summary>
        /// Shared drive object; the window reads and writes its Data.DIE, Data.Adc and Info, so
        /// results stay visible to the rest of the program after the window closes.
        /// </summary>
        private readonly DorveDor _cdx;
        /// <summary>
        /// Rows chosen for import, rebuilt on each successful browse; when empty, the import button
        /// refuses to run, and its count is the target ImportDeviceData must reach to report
        /// success.
        /// </summary>
        private List<DevInfoExport> _lsDIE;

        /// <summary>
        /// Set only after a successful import; from then on the import button acts as a close
        /// button.
        /// </summary>
        private bool _import = false;
        /// <summary>
        /// Number of successful writes in the last ImportDeviceData run, reset at its start and
        /// shown in lblResults.
        /// </summary>
        private int importCount = 0;

        public WinDevInfoImport(Window ownerWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = ownerWin;

            _cdx = mcdx;
            // Axis is zero-based internally, so Axis 0 is shown as axis 1; offline there is no
            // axis to show, so a placeholder is used.
            if (_cdx.isDriveProOnLine)
            {
                // 设置主窗口标题，包含轴号、驱动器标识及在线状态
                Title = DriveMaster.Properties.Resources.设备信息导入窗口 + " [" +
                        _cdx.Data.Info.ID.RemarkInfo.Value + "] [" +
                        DriveMaster.Properties.Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            }
            else
            {
                // 设置主窗口标题，包含轴号、驱动器标识及离线状态
                Title = DriveMaster.Properties.Resources.设备信息导入窗口 + " [" +
                        DriveMaster.Properties.Res.Helper.轴号 + "???]";
            }

            _lsDIE = new List<DevInfoExport>();

            // Offline there is no drive to write to, so only browsing and viewing remain
            // available.
            if (!_cdx.isDriveProOnLine)
            {
                btnImport.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Offline, the file is only parsed and shown and _lsDIE stays untouched. Online,
        /// Database.File_DevInfo loads the file into the drive's data; a false result clears the
        /// grid, and a true result copies the Import-flagged rows into _lsDIE.
        /// </summary>
        private void BtnBrowseFile_Click(object sender, RoutedEventArgs e)
        {
            string strFileName = string.Empty;

            //离线时导入设备信息
            if(!_cdx.isDriveProOnLine)
            {
                List<DevInfoExport> lsDIE = Database.File_ImportDevInfo(_cdx, ref strFileName);
                lblChoose.Content = strFileName;
                // Setting ItemsSource to null first makes the grid rebind even when the new list
                // has the same reference or content.
                dtgDev.ItemsSource = null;
                dtgDev.ItemsSource = lsDIE;
            }
            else if (Database.File_DevInfo(false, _cdx, ref strFileName) == false)
            {
                _lsDIE.Clear();
                dtgDev.ItemsSource = null;
            }
            else
            {
                lblChoose.Content = strFileName;

                _lsDIE.Clear();
                // ToList gives _lsDIE its own list, although the row objects it holds are still
                // the ones found in _cdx.Data.DIE.
                _lsDIE.AddRange(_cdx.Data.DIE.Where(x => x.Import == true).ToList());
            
                //转换备份的CDRD,CDRA设备名称
                if (GlobalToolKit.welverix)
                {
                    // Only positions 0, 2 and 4 are renamed; they follow the write order in
                    // ImportDeviceData, which treats 0 as device name, 2 as product model and 4 as
                    // remark. ImportDeviceData reverses the first two renamings before writing.
                    for (int i = 0; i < _lsDIE.Count; i++)
                    {
                        if (i == 0)
                        {
                            if (_lsDIE[0].sValue == "DorveDor S7") _lsDIE[0].sValue = "XSFB";
                            else if (_lsDIE[0].sValue == "DorveDor RD") _lsDIE[0].sValue = "XSFD";
                            else if (_lsDIE[0].sValue == "DorveDor RA") _lsDIE[0].sValue = "XSFA";
                        }
                        else if (i == 2)
                        {
                            // Only the first hyphen-separated segment of the model is swapped; the
                            // rest is rejoined unchanged.
                            string[] strTemp = _lsDIE[2].sValue.Split('-');
                            if (strTemp[0] == "CDS7S") { strTemp[0] = "XSFB"; }
                            else if (strTemp[0] == "CDRD") { strTemp[0] = "XSFD"; }
                            else if (strTemp[0] == "CDRA") { strTemp[0] = "XSFA"; }
                            _lsDIE[2].sValue = string.Join("-", strTemp);
                        }
                        else if (i == 4)
                        {
                            if (_lsDIE[4].sValue.Contains("CDRD")) { _lsDIE[4].sValue = _lsDIE[4].sValue.Replace("CDRD", "XSFD"); }
                            else if (_lsDIE[4].sValue.Contains("CDRA")) { _lsDIE[4].sValue = _lsDIE[4].sValue.Replace("CDRA", "XSFA"); }
                        }
                    }
                }

                dtgDev.ItemsSource = null;
                dtgDev.ItemsSource = _lsDIE.Where(x => x.Prop != "TEST"&&x.Prop!="TEST").ToList();

                // LoadCurrentValue is async void and is not awaited, so this handler returns first
                // and the current-value column fills once the drive reads complete.
                LoadCurrentValue();
            }
        }

        /// <summary>
        /// Two-state handler: before a successful import it validates and writes; afterwards its
        /// caption becomes 完成 and a click just closes the window.
        /// </summary>
        private async void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            Button self = sender as Button;
            //判断是否已经导入 如果已经导入则返回并关闭窗口
            if (!_import)
            {
                string prompt = string.Empty;

                if (_lsDIE.Count == 0)
                {
                    prompt = DriveMaster.Properties.Resources.请先选择要导入的设备信息备份文件;

                    MessageBox.Show(prompt, DriveMaster.Properties.Resources.操作提示,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    return;
                }

                // The name and the type are each compared with the connected drive; a mismatch
                // only asks for confirmation, and answering anything but Yes aborts before
                // anything is written.
                string importDeviceName = _lsDIE.Find(x => x.Name == DriveMaster.Properties.Resources.设备名称).sValue;
                string currectDeviceName = GlobalToolKit.welverix ? _cdx.Data.Info.Connection?.LafterDeviceName : _cdx.Data.Info.ID.DeviceName.Value;
                if (importDeviceName != currectDeviceName)
                {
                    prompt = DriveMaster.Properties.Resources.设备名称不匹配_是否继续导入备份数据;

                    if (MessageBox.Show(prompt, DriveMaster.Properties.Resources.操作提示,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    { return; }
                }

                string importDeviceType = _lsDIE.Find(x => x.Name == DriveMaster.Properties.Resources.产品型号).sValue;
                // Without welverix, the drive's type string is cleaned of NUL padding and spaces
                // so it matches the text in the file.
                string currectDeviceType = GlobalToolKit.welverix ? _cdx.Data.Info.Connection?.LafterDeviceType : _cdx.Data.Info.Connection?.DeviceType?.Trim('\0').Trim();
                if (importDeviceType != currectDeviceType)
                {
                    prompt = DriveMaster.Properties.Resources.设备类型不匹配_是否继续导入备份数据;

                    if (MessageBox.Show(prompt, DriveMaster.Properties.Resources.操作提示,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // 发送导入数据
                bool ret = await ImportDeviceData();//发送数据

                // Runs whether or not the import succeeded: the last hyphen segment of the product
                // model row is cut to at most three characters, so "A-B-CDEF" becomes "A-B-CDE"
                // and "A-B-CD" stays unchanged.
                string[] mt;
                _lsDIE.ForEach(x => {
                    if (x.Name == DriveMaster.Properties.Resources.产品型号)
                    {
                        mt = x.sValue.Split('-');
                        if (mt[mt.Length - 1].Length > 3)
                            mt[mt.Length - 1] = mt[mt.Length - 1].Substring(0, 3);
                        x.sValue = string.Join("-", mt);
                    }
                });

                // On success the before and after panels swap and the count is shown; the message
                // asks for a power cycle of the drive module and a restart of the software.
                if (ret)
                {
                    beforeImport.Visibility = Visibility.Hidden;
                    afterImport.Visibility = Visibility.Visible;

                    prompt = string.Format(DriveMaster.Properties.Resources.共导入_0_项数据, importCount);
                    lblResults.Content = prompt;

                    prompt = DriveMaster.Properties.Res.Helper.导入信息成功请将驱动器模块重新上电并重起软件;

                    MessageBox.Show(prompt, DriveMaster.Properties.Resources.操作提示,
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    _import = true;

                    self.Content = DriveMaster.Properties.Resources.完成;
                }
                else
                {
                    prompt = DriveMaster.Properties.Resources.导入信息失败_请软复位驱动器模块;

                    MessageBox.Show(prompt, DriveMaster.Properties.Resources.操作提示,
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitUI();
        }

        /// <summary>
        /// Fills the header labels from the drive identity currently held in _cdx, using the same
        /// welverix choice of name and type source as the comparison in LoadCurrentValue.
        /// </summary>
        private void InitUI()
        {
            lblDeviceName.Content = GlobalToolKit.welverix ? _cdx.Data.Info.Connection?.LafterDeviceName : _cdx.DevName;
            lblSerialNumber.Content = _cdx.Data.Info.ID.SerialNumber.Value;
            lblProductNumber.Content = GlobalToolKit.welverix ? _cdx.Data.Info.Connection?.LafterDeviceType : _cdx.Data.Info.Connection?.DeviceType?.Trim('\0').Trim();
            lblRemarks.Content = _cdx.Data.Info.ID.RemarkInfo.Value;
        }

        /// <summary>  
        /// 发送数据到驱动器，发送完 设备名，设备序列号，设备型号，电机型号，备注  
        /// ADC数据和Test数据 此函数顺序不能修改  
        /// </summary>  
        /// <returns></returns>  
        private async Task<bool> ImportDeviceData()
        {
            // Index i walks _cdx.Data.DIE from 0 to 6 by position, so the fixed write order below
            // depends on the first seven rows being device name, serial number, product model,
            // motor model, remark and two test values.
            bool ret = false;
            int i = 0;

            string[] strArr;
            string textStr = null;

            importCount = 0;

            //将备份的XSF系列驱动设备信息转换为DorveDor设备。
            if (GlobalToolKit.welverix)
            {
                if (_lsDIE[0].sValue == "XSFB") _lsDIE[0].sValue = "DorveDor S7";
                else if (_lsDIE[0].sValue == "XSFD") _lsDIE[0].sValue = "DorveDor RD";
                else if (_lsDIE[0].sValue == "XSFA") _lsDIE[0].sValue = "DorveDor RA";
            }


            // Each IDWrite pairs a write code with the private number of a fixed lstIDDatabaseMap
            // entry (1, 3, 0, 18 and 15 in turn); a success counts once and colours the row green,
            // a failure colours it red.
            ret = await _cdx.IDWrite(ID_WR_CODE.DEVNAME,
                _cdx.Data.lstIDDatabaseMap[1].Num_Private,
                _cdx.Data.DIE[i].sValue);
            ret = ret == true ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }
            i++;

            ret = await _cdx.IDWrite(ID_WR_CODE.SN,
                _cdx.Data.lstIDDatabaseMap[3].Num_Private,
                _cdx.Data.DIE[i].sValue);
            ret = ret == true ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }
            i++;

            //将备份的XSF系列设备型号转换为DorveDor设备型号
            if (GlobalToolKit.welverix)
            { 
                // Reverses the renaming done at browse time so the drive receives its own model
                // prefix; the rest of the model string is kept.
                string [] importTemp = _lsDIE[2].sValue.Split('-');//拆分导入的设置信息字符串
                
                if (importTemp[0] == "XSFB")
                {
                    importTemp[0] = "CDS7S"; 
                }
                else if (importTemp[0] == "XSFD")
                {
                    importTemp[0] = "CDRD"; 
                }
                else if (importTemp[0] == "XSFA")
                {
                    importTemp[0] = "CDRA"; 
                }
                _cdx.Data.DIE[i].sValue = string.Join("-", importTemp);
                importTemp = null;
            }

            //获取CDRA,CDRD的附加信息
            strArr = _cdx?.Data?.DIE[i]?.sValue?.Split('-');
            if(strArr?.Length > 2)
            {
                textStr = null;
                if (strArr[0].ToUpper().Equals("CDRA"))
                {
                    if (_cdx?.Data?.DTypeCDRA[0]?.AddInfoCollection.ContainsKey(strArr[1] ?? "") == true)
                    { 
                        textStr = _cdx?.Data?.DTypeCDRA[0]?.AddInfoCollection[strArr[1] ?? ""]; 
                    }
                    _cdx.Data.DIE[i].sValue += textStr;
                }
                else if (strArr[0].ToUpper().Equals("CDRD"))
                {
                    if (_cdx?.Data?.DTypeCDRD[0]?.AddInfoCollection.ContainsKey(strArr[1] ?? "") == true)
                    {
                        textStr = _cdx?.Data?.DTypeCDRD[0]?.AddInfoCollection[strArr[1] ?? ""];
                    }
                    _cdx.Data.DIE[i].sValue += textStr;
                }
                textStr = null;
            }
            
            ret = await _cdx.IDWrite(ID_WR_CODE.DEV_TYPE,  _cdx.Data.lstIDDatabaseMap[0].Num_Private, _cdx.Data.DIE[i].sValue);
            
            ret = ret == true ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }
            i++;

            ret = await _cdx.IDWrite(ID_WR_CODE.MOTOR_TYPE, _cdx.Data.lstIDDatabaseMap[18].Num_Private, _cdx.Data.DIE[i].sValue);
            ret = ret == true ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }
            i++;

            ret = await _cdx.IDWrite(ID_WR_CODE.REMARK, _cdx.Data.lstIDDatabaseMap[15].Num_Private, _cdx.Data.DIE[i].sValue);
            ret = ret ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }
            i++;

            // The two test rows are written by their stored address, with the text parsed by
            // Convert.ToUInt32, so it must hold a decimal unsigned number.
            ret = await _cdx.TestWrite(_cdx.Data.DIE[i].Addr, System.Convert.ToUInt32(_cdx.Data.DIE[i].sValue));
            ret = ret ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }
            i++;

            ret = await _cdx.TestWrite(_cdx.Data.DIE[i].Addr, System.Convert.ToUInt32(_cdx.Data.DIE[i].sValue));
            ret = ret ? true : false;
            _cdx.Data.DIE[i].Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
            if (ret) { importCount++; }

            // Every ADC parameter of the drive is matched by Name against the backup; unmatched
            // ones are skipped, and only successful writes are counted and coloured.
            foreach (AdcParameter item in _cdx.Data.Adc)
            {
                DevInfoExport data =
                    _lsDIE.Find(x => x.Name == item.Name);

                if (data != null)
                {
                    ret = await _cdx.AdcalWrite((ADCAL_WR_SEL)data.Addr, data.Value);

                    if (ret)
                    {
                        importCount++;

                        DevInfoExport ro =
                            _cdx.Data.DIE.Find(x => x.Name == data.Name);

                        ro.Foreground = ret ? new SolidColorBrush(Color.FromRgb(0x8F, 0xC3, 0x1F)) : Brushes.Red;
                    }
                }
            }

            // Success needs every selected row written: with seven fixed rows and three matched
            // ADC rows in a list of ten, a single failed write leaves nine and returns false.
            ret = (importCount == _lsDIE.Count) ? true : false;

            return ret;
        }

        /// <summary>
        /// Reads ADC calibration, the test values and the ID block from the drive in that order,
        /// then fills each backup row's sCurrValue and marks it red when it differs from the file
        /// or black when it matches.
        /// </summary>
        private async void LoadCurrentValue()
        {
            await _cdx.AdcalRead(_cdx.dbName,"");
            await _cdx.TestRead(0,2);
            await _cdx.IDRead();

            DevInfoExport deviceName = _lsDIE.Find(x => x.Name == DriveMaster.Properties.Resources.设备名称);
            if (deviceName != null)
            {
                deviceName.sCurrValue = GlobalToolKit.welverix ? _cdx.Data.Info.Connection?.LafterDeviceName : _cdx.DevName;
                deviceName.NotSynchronized = deviceName.sCurrValue == deviceName.sValue ? false : true;
                SetNotSynchronizedColor(deviceName);
            }

            // The match here is reversed: it finds a row whose Name is contained in the 序列号
            // resource text.
            DevInfoExport serialNumber = _lsDIE.Find(x => DriveMaster.Properties.Resources.序列号.Contains(x.Name));
            if (serialNumber != null)
            {
                serialNumber.sCurrValue = _cdx.Data.Info.ID.SerialNumber.Value;
                // NUL characters are removed from the drive's serial number before comparing,
                // since the backup value holds none.
                serialNumber.NotSynchronized = serialNumber.sCurrValue.Replace("\0", string.Empty) == serialNumber.sValue ? false : true;
                SetNotSynchronizedColor(serialNumber);
            }

            DevInfoExport productNumber = _lsDIE.Find(x => x.Name == DriveMaster.Properties.Resources.产品型号);
            if (productNumber != null)
            {
                productNumber.sCurrValue = GlobalToolKit.welverix ? _cdx.Data.Info.Connection?.LafterDeviceType : _cdx.Data.Info.Connection?.DeviceType?.Trim('\0');
                productNumber.NotSynchronized = productNumber.sCurrValue == productNumber.sValue ? false : true;
                SetNotSynchronizedColor(productNumber);
            }

            DevInfoExport motorModel = _lsDIE.Find(x => x.Name == DriveMaster.Properties.Resources.电机型号);
            if (motorModel != null)
            {
                motorModel.sCurrValue = _cdx.Data.Info.ID.MotorModel.Value;
                motorModel.NotSynchronized = motorModel.sCurrValue == motorModel.sValue ? false : true;
                SetNotSynchronizedColor(motorModel);
            }

            DevInfoExport remarkInfo = _lsDIE.Find(x => x.Name == DriveMaster.Properties.Resources.备注信息);
            if (remarkInfo != null)
            {
                remarkInfo.sCurrValue = _cdx.Data.Info.ID.RemarkInfo.Value;
                remarkInfo.NotSynchronized = remarkInfo.sCurrValue == remarkInfo.sValue ? false : true;
                SetNotSynchronizedColor(remarkInfo);
            }

            foreach (AdcParameter item in _cdx.Data.Adc)
            {
                DevInfoExport data = _lsDIE.Find(x => x.Name == item.Name);
                if (data != null)
                {
                    data.sCurrValue = item.sValue;
                    data.NotSynchronized = data.sCurrValue == data.sValue ? false : true;
                    SetNotSynchronizedColor(data);
                }
            }
        }

        /// <summary>
        /// Red marks a row whose drive value differs from the backup; black marks a match.
        /// </summary>
        private void SetNotSynchronizedColor(DevInfoExport dev)
        {
            if(dev.NotSynchronized)
            {
                dev.Foreground = Brushes.Red;
            }
            else
                dev.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Gives focus back to the owner window that opened this one.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Owner.Activate();
        }
    }
}

#pragma warning restore IDE1006
