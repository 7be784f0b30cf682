/*
 * Compares two sets of servo parameters side by side and writes chosen values to a connected
 * drive. The left list comes from the current drive's Data.Svr or, with no drive, from a parameter
 * file imported as "Left". The right list comes from an imported file or from a second drive
 * picked in the right combo box. Commands that change either source end by calling Contrast, which
 * rebuilds OnlineSvr and ImportSvr from those sources, pairs rows by position and matching
 * address, and sets the difference, check, enable and visibility flags the grids bind to.
 * OnbtnApplyRight2Left then writes the checked right-hand values to _cdx, retries failures once
 * and reports the outcome in a WinServoMessage dialog.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties.Res;
using DriveMaster.Src.ServoParm;
using MotorDatabaseLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DriveMaster
{
    public class WinServoParamImport2VewModel : ViewModelBase
    {
        /// <summary>
        /// 在线参数
        /// </summary>
        private ObservableCollection<ServoParameter> _onlineSvr = new ObservableCollection<ServoParameter>();
        /// <summary>
        /// Left-hand grid source; Contrast replaces the whole collection on each run, so rows are
        /// never added or removed in place and bindings only see the property change.
        /// </summary>
        public ObservableCollection<ServoParameter> OnlineSvr
        {
            get { return _onlineSvr; }
            set
            {
                this._onlineSvr = value;
                OnPropertyChanged("OnlineSvr");
            }
        }

        /// <summary>
        /// 导入参数
        /// </summary>
        private ObservableCollection<ServoParameter> _importSvr = new ObservableCollection<ServoParameter>();
        /// <summary>
        /// Right-hand grid source, rebuilt by Contrast from buf_servoParameterSet; the collection
        /// is new each time but the ServoParameter objects inside are the same instances, so flags
        /// set here also change the buffered objects.
        /// </summary>
        public ObservableCollection<ServoParameter> ImportSvr
        {
            get { return _importSvr; }
            set
            {
                this._importSvr = value;
                OnPropertyChanged("ImportSvr");
            }
        }

        /// <summary>
        /// 轴号
        /// </summary>
        private Dictionary<int, string> _axisList = new Dictionary<int, string>();
        /// <summary>
        /// Maps each connected drive's Axis to its combo-box label, filled once in the constructor.
        /// </summary>
        public Dictionary<int, string> AxisList
        {
            get { return _axisList; }
            set
            {
                this._axisList = value;
                OnPropertyChanged("AxisList");
            }
        }
        private int _currentAxis;
        /// <summary>
        /// Set to -1 by the constructor when the drive passed in is not in the main window's
        /// connected list.
        /// </summary>
        public int CurrentAxis
        {
            get { return _currentAxis; }
            set
            {
                this._currentAxis = value;
                OnPropertyChanged("CurrentAxis");
            }
        }
        /// <summary>
        /// 在线在线对比时右边的轴号
        /// </summary>
        private int _currentAxisRight = -1;
        public int CurrentAxisRight
        {
            get { return _currentAxisRight; }
            set
            {
                this._currentAxisRight = value;
                OnPropertyChanged("CurrentAxisRight");
            }
        }
        /// <summary>
        /// 导入文件路径
        /// </summary>
        private string _svrFileName;
        /// <summary>
        /// Set only after a successful right-hand import; OpenLink opens the folder that holds it.
        /// </summary>
        public string SvrFileName
        {
            get { return _svrFileName; }
            set
            {
                this._svrFileName = value;
                OnPropertyChanged("SvrFileName");
            }
        }

        /// <summary>
        /// 离线离线对比时左边的文件路径
        /// </summary>
        private string _svrFileNameLeft;
        public string SvrFileNameLeft
        {
            get { return _svrFileNameLeft; }
            set
            {
                this._svrFileNameLeft = value;
                OnPropertyChanged("SvrFileNameLeft");
            }
        }

        /// <summary>
        /// 导入产品型号
        /// </summary>
        private string _importProductModel;
        /// <summary>
        /// Taken from the second string the import returns, and cleared to empty when fewer than
        /// two strings come back, even if the import failed.
        /// </summary>
        public string ImportProductModel
        {
            get
            {
                return _importProductModel;
            }
            set
            {
                _importProductModel = value;
                this.OnPropertyChanged("ImportProductModel");
            }
        }

        /// <summary>
        /// 是否筛选全部
        /// </summary>
        private bool _svrScreeningAll;
        /// <summary>
        /// Together with SvrSame, turns off the final filter in Contrast: if either is true every
        /// compared row stays in the grids, otherwise only differing, writable rows remain.
        /// </summary>
        public bool SvrScreeningAll
        {
            get { return _svrScreeningAll; }
            set
            {
                this._svrScreeningAll = value;
                OnPropertyChanged("SvrScreeningAll");
            }
        }

        /// <summary>
        /// 数值是否筛选
        /// </summary>
        private bool _svrCurrentVal = true;
        /// <summary>
        /// When true, Contrast marks pairs whose normalized values differ as VALUE.
        /// </summary>
        public bool SvrCurrentVal
        {
            get { return _svrCurrentVal; }
            set
            {
                this._svrCurrentVal = value;
                OnPropertyChanged("SvrCurrentVal");
            }
        }

        /// <summary>
        /// 版本是否筛选
        /// </summary>
        private bool _svrScreeningVer = true;
        /// <summary>
        /// When true, Contrast marks pairs with unequal DefaultVersion as VER, or as VALUE_VER if
        /// both were already marked VALUE.
        /// </summary>
        public bool SvrScreeningVer
        {
            get { return _svrScreeningVer; }
            set
            {
                this._svrScreeningVer = value;
                OnPropertyChanged("SvrScreeningVer");
            }
        }

        /// <summary>
        /// 缺少参数是否筛选
        /// </summary>
        private bool _svrMissing = true;
        /// <summary>
        /// When true, position-aligned rows whose addresses differ are marked LOST and locked; when
        /// false they keep no difference and are locked by the NULL check instead.
        /// </summary>
        public bool SvrMissing
        {
            get { return _svrMissing; }
            set
            {
                this._svrMissing = value;
                OnPropertyChanged("SvrMissing");
            }
        }
        /// <summary>
        /// 相同是否筛选
        /// </summary>
        private bool _svrSame;
        public bool SvrSame
        {
            get { return _svrSame; }
            set
            {
                this._svrSame = value;
                OnPropertyChanged("SvrSame");
            }
        }

        public ICommand cbmSelectionChangedCommand { get; set; }//切换轴号
        public ICommand cbmRightSelectionChangedCommand { get; set; }//切换右边轴号
        public ICommand btnImportSvrCommand { get; set; }//导入参数
        public ICommand SbiPath2_ClickCommand { get; set; }//打开地址
        public ICommand CheckBoxCommand { get; set; }//绑定筛选
        public ICommand LeftCheckBoxCommand { get; set; }//绑定左边勾选
        public ICommand RightCheckBoxCommand { get; set; }//绑定右边勾选
        public ICommand btnWriteSvrCommand { get; set; }//写入
        public ICommand DoubleClickCommand { get; set; }//双击
        private MainWindow m_MainWin;
        private DorveDor _cdx;
        /// <summary>
        /// Right-hand source read by Contrast: filled by a right-hand file import or copied from
        /// the drive chosen in the right combo box.
        /// </summary>
        private List<ServoParameter> buf_servoParameterSet = new List<ServoParameter>();
        /// <summary>
        /// Left-hand source used by Contrast only when _cdx is null; empty until a file is imported
        /// with the "Left" argument.
        /// </summary>
        private List<ServoParameter> buf_servoParameterLeft = new List<ServoParameter>();//没有驱动器时左边为导入的文件
        /// <summary>
        /// Set once by the constructor; when true, double-click editing is refused so the window
        /// only compares.
        /// </summary>
        private bool _isOnlyCompare;

        /// <summary>
        /// mcdx may be null when no drive is connected, in which case the left side depends on a
        /// left-hand file import.
        /// </summary>
        public WinServoParamImport2VewModel(MainWindow mainWin, DorveDor mcdx, bool isOnlyCompare = false)
        {
            _isOnlyCompare = isOnlyCompare;
            // With no drive, the left side starts from buf_servoParameterLeft, which is still
            // empty at this point.
            OnlineSvr = new ObservableCollection<ServoParameter>(mcdx?.Data.Svr ?? buf_servoParameterLeft);
            foreach (var svr in OnlineSvr)
            {
                svr.Different = PRM_DIFF_CODE.NULL;
                svr.IsCheckedDataGridItem = false;
                svr.IsEnableCheck = true;
            }

            CurrentAxis = mainWin.lsCDX.Contains(mcdx) ? mcdx.Axis : -1;//只选中已连接的轴
            m_MainWin = mainWin;
            _cdx = mcdx;

            //获取全部轴
            for (int i = 0; i < mainWin.lsCDX.Count; i++)
            {
                // Label example: Axis 0 on port 3 shows the remark, the device type, [COM3], the
                // axis text from Helper and 1, since the axis is shown one-based. The type comes
                // from LafterDeviceType when GlobalToolKit.lafter is set. Dictionary.Add throws if
                // two connected drives share an Axis value.
                AxisList.Add(mainWin.lsCDX[i].Axis, string.Format("{0}[{1}][COM{2}]{3}{4}", mainWin.lsCDX[i].Data.Info.ID.RemarkInfo.Value, (GlobalToolKit.lafter ? mainWin.lsCDX[i].Data.Info.Connection.LafterDeviceType : mainWin.lsCDX[i].Data.Info.Connection.DeviceType), mainWin.lsCDX[i].PortNumber, Helper.轴, (mainWin.lsCDX[i].Axis + 1)));
            }

            cbmSelectionChangedCommand = new RelayCommand(OnComboBoxSelectionChanged);
            cbmRightSelectionChangedCommand = new RelayCommand(OnRightComboBoxSelectionChanged);
            btnImportSvrCommand = new RelayCommand(OnImportSvr);
            SbiPath2_ClickCommand = new RelayCommand(OpenLink);
            CheckBoxCommand = new RelayCommand(OnCheckBox);
            LeftCheckBoxCommand = new RelayCommand(OnLeftCheckBox);
            RightCheckBoxCommand = new RelayCommand(OnRightCheckBox);
            btnWriteSvrCommand = new RelayCommand(OnbtnApplyRight2Left);
            DoubleClickCommand = new RelayCommand(OnDoubleClick);
            // Runs last because Contrast reads m_MainWin.gLogin and _cdx, which are only assigned
            // above.
            Contrast();
        }
        /// <summary>
        /// 双击值修改
        /// </summary>
        /// <param name="obj"></param>
        private async void OnDoubleClick(object obj)
        {
            ServoParameter svr = obj as ServoParameter;
            if (svr == null || _isOnlyCompare)//仅对比时不修改
                return;
            // The clicked parameter's full info is read from the drive before the editor opens, so
            // the dialog starts from the drive's current state.
            ushort[] addrs = new ushort[] { (ushort)svr.Address };
            var ret = await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, addrs, "", CommunicationProtocol.CommandPriorityLevel.High);
            WinServoSetting wnd = new WinServoSetting(null, null, svr, nameof(svr.ValueText),_cdx);
            wnd.ShowDialog();
            if (wnd.DialogResult == true)
            {
                // The write uses CURRENT or TEMP according to wnd.SetCurrent, and the address is
                // then read back so svr reflects what the drive holds.
                ret = await _cdx.ServoParamaterWrite((wnd.SetCurrent ? PRM_WR_CODE.CURRENT : PRM_WR_CODE.TEMP), svr.Address, (uint)(long)wnd.value_ServoSetting, "", CommunicationProtocol.CommandPriorityLevel.High);
                addrs = new ushort[] { (ushort)svr.Address };
                ret = await _cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, addrs, "", CommunicationProtocol.CommandPriorityLevel.High);
                // Compares the value asked for in the dialog with svr.Value after the read-back:
                // writing 100 and reading 100 colors the row LimeGreen, reading anything else
                // colors it Red.
                if ((uint)(long)wnd.value_ServoSetting == svr.Value)
                {
                    svr.SetStateColorValue = Brushes.LimeGreen;
                }
                else
                {
                    svr.SetStateColorValue=Brushes.Red;
                }
                Contrast();
            }
        }

        /// <summary>
        /// The selection value is used as an index into m_MainWin.lsCDX; any conversion or index
        /// error is swallowed, leaving the previous drive and lists unchanged.
        /// </summary>
        private void OnComboBoxSelectionChanged(object obj)
        {
            try
            {
                // Contrast rebuilds OnlineSvr from _cdx anyway, so switching _cdx on the next line
                // is what actually takes effect.
                OnlineSvr = new ObservableCollection<ServoParameter>(m_MainWin.lsCDX[Convert.ToInt32(obj)].Data.Svr);
                _cdx = m_MainWin.lsCDX[Convert.ToInt32(obj)];
                Contrast();//筛选
            }
            catch (Exception) { }
        }

        private void OnRightComboBoxSelectionChanged(object obj)
        {
            try
            {
                // Copies the chosen drive's parameter list into buf_servoParameterSet, so the
                // right side becomes a second online drive instead of a file.
                buf_servoParameterSet = new List<ServoParameter>(m_MainWin.lsCDX[Convert.ToInt32(obj)].Data.Svr);
                Contrast();//筛选
            }
            catch (Exception) { }
        }
        /// <summary>
        /// 导入按钮，参数为"Left"时导入左边的文件
        /// </summary>
        /// <param name="obj"></param>
        private void OnImportSvr(object obj)
        {
            // The import returns a list of strings: stringlist[0] selects the library family by
            // containing LD, RD or RA, stringlist[1] is the model text, stringlist[2] prefixes the
            // library table name, and an optional stringlist[3] selects among the RD and RA
            // library files.
            bool isLeft = "Left".Equals(obj);
            List<ServoParameter> buf_servoParameter = isLeft ? buf_servoParameterLeft : buf_servoParameterSet;
            // The chosen buffer is cleared before the import, so a failed import still leaves that
            // side empty.
            buf_servoParameter.Clear();
            List<string> stringlist = new List<string>();
            string buff = string.Empty;
            // The device type is passed with trailing NUL characters and spaces trimmed; the first
            // argument tells the import whether a drive is connected.
            bool ret = Database.ServoParam_Import(_cdx != null, _cdx?.Data?.Info?.Connection?.DeviceType?.Trim(new char[] { '\0' }).Trim(), ref buf_servoParameter, ref stringlist, ref buff);
            if (!isLeft) ImportProductModel = stringlist.Count > 1 ? stringlist[1] : string.Empty;
            if (!ret) return;
            if (isLeft) SvrFileNameLeft = buff;
            else SvrFileName = buff;
            //读取库文件
            string dbs = "";
            // Selection example: stringlist[0] "RD" with stringlist[3] "5" picks the B0200 RD
            // file; with three strings or fewer, the RD file is chosen by whether stringlist[1]
            // contains C01. If no family matches, dbs stays empty.
            if (stringlist[0].Contains("LD"))
            {
                // Needs a '-' in stringlist[1]; the part after the first '-' decides between the
                // _E and _P LD files.
                if (stringlist[1].Split('-')[1].Contains("E"))
                    dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDLD_E_cn_E.db";
                else
                    dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDLD_E_cn_P.db";
            }
            else if (stringlist[0].Contains("RD"))
            {
                if(stringlist.Count > 3)
                {
                    if (!string.IsNullOrEmpty(stringlist[3]))
                    {
                        switch (stringlist[3])
                        {
                            case "4":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0100.db"; break;
                            case "5":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0200.db"; break;
                            case "6":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0300.db"; break;
                            case "7":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0400.db"; break;
                            case "8":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0500.db"; break;
                            case "9":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0600.db"; break;
                            case "10":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0700.db"; break;
                            case "11":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0301.db"; break;
                            case "0":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn.db"; break;
                            case "1":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_C01.db"; break;
                            default:
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn.db"; break;
                        }
                    }
                    else
                        dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn.db";
                }
                else
                {
                    if (stringlist[1].Contains("C01"))
                        dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_C01.db";
                    else
                        dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn.db";
                }
                   
            }
            else if (stringlist[0].Contains("RA"))
            {
                if (stringlist.Count > 3)
                {
                    if (!string.IsNullOrEmpty(stringlist[3]))
                    {
                        switch (stringlist[3])
                        {
                            case "3":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn_B0300.db"; break;
                            case "2":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn_B0200.db"; break;
                            case "1":
                            case "0":
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db"; break;
                            default:
                                dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db"; break;
                        }
                    }
                    else
                        dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db";
                }
                else
                {
                    dbs = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db";
               }
                   
            }


            // A temporary DorveDor created only to carry dbFile into the Database queries below.
            DorveDor driveTemp = new DorveDor(m_MainWin, 0, 0);
            driveTemp.dbFile = dbs;

            // Needs at least three strings from the import; the table name is stringlist[2] plus
            // _Prop_SvrPrm.
            var devTableName = stringlist[2] + "_Prop_SvrPrm";
            if (Database.Database_TableExists(driveTemp, devTableName))
            {
                List<ServoParameter> lsserTemp = new List<ServoParameter>();
                Database.Database_GetSvrParamProp(driveTemp, devTableName, ref lsserTemp, true);
                foreach (var item in buf_servoParameter)
                {
                    // List position in lsserTemp is treated as the parameter address; rows whose
                    // address is at or past its Count keep their imported priority and unit.
                    if (item.Address >= lsserTemp.Count)
                        continue;
                    item.Attribute.UserPriority = lsserTemp[item.Address].Attribute.UserPriority;
                    item.UnitText = lsserTemp[item.Address].UnitText;
                }
            }

            // Contrast rebuilds both sides again right after this assignment.
            ImportSvr = new ObservableCollection<ServoParameter>(buf_servoParameterSet);
            Contrast();
            // With SvrSame and SvrScreeningAll both off, Contrast has already dropped rows without
            // differences, so two empty lists mean no difference was found; with either flag on
            // the lists keep their rows and no message appears.
            if (OnlineSvr.Count <= 0 && !(ImportSvr.Count > 0)) // 筛选后两边均无差异参数
            {
                MessageBox.Show(Properties.Resources.导入参数相同, Properties.Resources.参数导入, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// 打开导入文件夹地址
        /// </summary>
        /// <param name="obj"></param>
        private void OpenLink(object obj)
        {
            if (string.IsNullOrEmpty(SvrFileName)) return;
            string path = System.IO.Path.GetDirectoryName(SvrFileName);
            // The path is stripped of quotes and re-wrapped in quotes so a folder with spaces
            // reaches explorer.exe as one argument.
            Process.Start("explorer.exe", "\"" + path.Replace("\"", string.Empty) + "\"");
        }
        /// <summary>
        /// 筛选按钮
        /// </summary>
        /// <param name="obj"></param>
        private void OnCheckBox(object obj)
        {
            // Each filter checkbox only reruns Contrast, which reads the filter flags from the
            // bound properties.
            Contrast();
        }
        /// <summary>
        /// 筛选方法
        /// </summary>
        private void Contrast()
        {
            //先完全重置两边数据
            OnlineSvr = new ObservableCollection<ServoParameter>(_cdx?.Data.Svr ?? buf_servoParameterLeft);
            ImportSvr = new ObservableCollection<ServoParameter>(buf_servoParameterSet);
            // Every row's Different, check and enable flags are reset before comparing so results
            // never carry over from an earlier run; IsVisibility and the RW attribute are not
            // reset here.
            foreach (var item in OnlineSvr)
            {
                item.Different = PRM_DIFF_CODE.NULL;
                item.IsCheckedDataGridItem = false;
                item.IsEnableCheck = true;
            }
            foreach (var item in ImportSvr)
            {
                item.Different = PRM_DIFF_CODE.NULL;
                item.IsCheckedDataGridItem = false;
                item.IsEnableCheck = true;
            }
            //开始进行筛选
            if (!(ImportSvr.Count > 0)) //如果未导入则说明当前场景为在线参数
            {
                // With nothing on the right, only the permission rule applies: rows whose
                // UserPriority exceeds the login's DevAuthority are hidden and the remaining flags
                // stay as reset.
                for (int i = 0; i < OnlineSvr.Count; i++)//首先筛选排除当前用户未开放权限的参数
                {
                    if ((int)OnlineSvr[i].Attribute.UserPriority > m_MainWin.gLogin.User.DevAuthority)
                    {
                        OnlineSvr[i].IsVisibility = false;
                    }
                }
            }
            else
            {
                // Rows are paired by position, not looked up by address: row i is compared only if
                // both lists have an i-th row and the addresses match. Online rows past the end of
                // ImportSvr keep only the reset flags, and extra right-hand rows are never
                // visited.
                for (int i = 0; i < OnlineSvr.Count; i++)
                {
                    if (i >= ImportSvr.Count)
                        continue;
                    if (OnlineSvr[i].Address == ImportSvr[i].Address)
                    {
                        //更改为16进制之后 需要修改数值判定
                        string OnlineSvrValue = (OnlineSvr[i].ValueText.Contains("0x") ? Convert.ToInt32(OnlineSvr[i].ValueText, 16).ToString() : OnlineSvr[i].ValueText);
                        string ImportSvrValue = (ImportSvr[i].ValueText.Contains("0x") ? Convert.ToInt32(ImportSvr[i].ValueText, 16).ToString() : ImportSvr[i].ValueText);

                        if (SvrCurrentVal)
                        {
                            if (OnlineSvrValue != ImportSvrValue)
                            {
                                OnlineSvr[i].Different = PRM_DIFF_CODE.VALUE;
                                ImportSvr[i].Different = PRM_DIFF_CODE.VALUE;
                            }
                        }
                        if (SvrScreeningVer)
                        {
                            if (OnlineSvr[i].Attribute.DefaultVersion != ImportSvr[i].Attribute.DefaultVersion)
                            {
                                if (OnlineSvr[i].Different == PRM_DIFF_CODE.VALUE && ImportSvr[i].Different == PRM_DIFF_CODE.VALUE)
                                {
                                    OnlineSvr[i].Different = PRM_DIFF_CODE.VALUE_VER;
                                    ImportSvr[i].Different = PRM_DIFF_CODE.VALUE_VER;
                                }
                                else
                                {
                                    OnlineSvr[i].Different = PRM_DIFF_CODE.VER;
                                    ImportSvr[i].Different = PRM_DIFF_CODE.VER;
                                }
                            }
                        }
                        // && binds tighter than ||, so a pair is locked when its versions differ
                        // and either the first name characters differ or the normalized values are
                        // equal; e.g. equal values with different DefaultVersion give VER with
                        // both rows unchecked and disabled.
                        if (OnlineSvr[i].Attribute.DefaultVersion != ImportSvr[i].Attribute.DefaultVersion && OnlineSvr[i].Name[0] != ImportSvr[i].Name[0] || ((OnlineSvr[i].Attribute.DefaultVersion != ImportSvr[i].Attribute.DefaultVersion) && (OnlineSvrValue == ImportSvrValue)))
                        {
                            OnlineSvr[i].IsCheckedDataGridItem = false;
                            ImportSvr[i].IsCheckedDataGridItem = false;
                            ImportSvr[i].IsEnableCheck = false;
                            OnlineSvr[i].IsEnableCheck = false;
                        }
                        else if ((OnlineSvr[i].Attribute.DefaultVersion != ImportSvr[i].Attribute.DefaultVersion) && (OnlineSvrValue != ImportSvrValue) && (OnlineSvr[i].Name[0] == ImportSvr[i].Name[0]))
                        {
                            // Versions differ but the values differ and the first name characters
                            // match: both rows can be chosen but are not pre-checked.
                            OnlineSvr[i].IsCheckedDataGridItem = false;
                            ImportSvr[i].IsCheckedDataGridItem = false;
                            ImportSvr[i].IsEnableCheck = true;
                            OnlineSvr[i].IsEnableCheck = true;
                        }
                        else
                        {
                            // Same version: the pair is pre-checked and enabled, so a plain VALUE
                            // difference is selected for writing by default; the NULL check below
                            // undoes this for pairs with no difference.
                            OnlineSvr[i].IsCheckedDataGridItem = true;
                            ImportSvr[i].IsCheckedDataGridItem = true;
                            ImportSvr[i].IsEnableCheck = true;
                            OnlineSvr[i].IsEnableCheck = true;
                        }
                    }
                    else//缺失
                    {
                        if (SvrMissing)
                        {
                            OnlineSvr[i].Different = PRM_DIFF_CODE.LOST;
                            OnlineSvr[i].IsCheckedDataGridItem = false;
                            OnlineSvr[i].IsEnableCheck = false;
                            ImportSvr[i].Different = PRM_DIFF_CODE.LOST;
                            ImportSvr[i].IsCheckedDataGridItem = false;
                            ImportSvr[i].IsEnableCheck = false;
                        }
                    }
                    // Runs after every branch, so any pair left with no difference, including
                    // those the filter flags chose not to mark, ends unchecked and disabled.
                    if (OnlineSvr[i].Different == PRM_DIFF_CODE.NULL)
                    {
                        OnlineSvr[i].IsCheckedDataGridItem = false;
                        ImportSvr[i].IsCheckedDataGridItem = false;
                        ImportSvr[i].IsEnableCheck = false;
                        OnlineSvr[i].IsEnableCheck = false;
                    }
                    // A row is hidden only when both sides' UserPriority exceed the user's
                    // DevAuthority.
                    if ((int)OnlineSvr[i].Attribute.UserPriority > m_MainWin.gLogin.User.DevAuthority && (int)ImportSvr[i].Attribute.UserPriority > m_MainWin.gLogin.User.DevAuthority)
                    {
                        ImportSvr[i].IsVisibility = false;
                        OnlineSvr[i].IsVisibility = false;
                    }
                    if (OnlineSvr[i].Attribute.RW == "RO")
                    {
                        // Marks the right-hand object itself, so the read-only state also stays in
                        // buf_servoParameterSet across later runs and keeps the row out of the
                        // filtered view below.
                        ImportSvr[i].Attribute.RW = "RO";
                    }
                }
                if (!SvrSame && !SvrScreeningAll)
                {
                    // Rows whose Different is the enum's zero value or whose RW is RO are dropped
                    // from each side separately, so after filtering the two lists need no longer
                    // line up by index.
                    OnlineSvr = new ObservableCollection<ServoParameter>(OnlineSvr.Where(x => x.Different != 0 && x.Attribute.RW != "RO").ToList());
                    ImportSvr = new ObservableCollection<ServoParameter>(ImportSvr.Where(x => x.Different != 0 && x.Attribute.RW != "RO").ToList());
                }
            }
        }
        /// <summary>
        /// 左边单选
        /// </summary>
        /// <param name="obj"></param>
        private void OnLeftCheckBox(object obj)
        {
            var svr = obj as CheckBox;
            // The checkbox Tag holds the parameter address; the first ImportSvr row with that
            // address takes the box's state, and no match is ignored.
            var item = ImportSvr.FirstOrDefault((ServoParameter x) => x.Address == Convert.ToInt32(svr.Tag));
            if (item != null)
            {
                item.IsCheckedDataGridItem = svr.IsChecked.Value;
            }
        }
        /// <summary>
        /// 右边单选
        /// </summary>
        /// <param name="obj"></param>
        private void OnRightCheckBox(object obj)
        {
            var svr = obj as CheckBox;
            // Same as the left handler, but the address is looked up in OnlineSvr.
            var item = OnlineSvr.FirstOrDefault((ServoParameter x) => x.Address == Convert.ToInt32(svr.Tag));
            if (item != null)
            {
                item.IsCheckedDataGridItem = svr.IsChecked.Value;
            }
        }
        /// <summary>
        /// 将选中的导入参数写入在线设备
        /// 写入失败的参数会再尝试写入一次
        /// 完成后显示写入成功、写入失败及版本不一致的参数
        /// </summary>
        /// <param name="obj"></param>
        private async void OnbtnApplyRight2Left(object obj)
        {
            if (MessageBox.Show(DriveMaster.Properties.Res.Helper.当前操作会直接修改在线设备是否继续, DriveMaster.Properties.Res.Helper.询问, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // After confirmation, every checked ImportSvr value is written to _cdx as the
                // current value. Each success reads the address back, clears Different on both
                // sides and marks both modified; each failure is remembered by address and retried
                // once in a second pass.
                int countOK = 0;//写入成功统计
                // Addresses that failed in the first pass; the second loop retries only these.
                List<int> listAdd = new List<int>();//新增数据
                listAdd.Clear();
                List<ServoParameter> listSuccess = new List<ServoParameter>();//写入成功数据
                listSuccess.Clear();
                List<ServoParameter> listErrr = new List<ServoParameter>();//写入失败数据
                listErrr.Clear();
                foreach (var v in ImportSvr)
                {
                    if (!v.IsCheckedDataGridItem)
                        continue;
                    // The value is cast to UInt32 before sending.
                    var ret = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, v.Address, (UInt32)v.Value, "", CommunicationProtocol.CommandPriorityLevel.High);
                    if (ret)
                    {
                        countOK++;
                        ushort[] addrs = new ushort[] { (ushort)v.Address };
                        ret = await _cdx.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommunicationProtocol.CommandPriorityLevel.High);//更新
                        OnlineSvr.FirstOrDefault((ServoParameter x) => x.Address == v.Address).Different = PRM_DIFF_CODE.NULL;
                        OnlineSvr.FirstOrDefault((ServoParameter x) => x.Address == v.Address).HasModified = true;
                        v.Different = PRM_DIFF_CODE.NULL;
                        v.HasModified = true;
                        listSuccess.Add(v);
                    }
                    else
                    {
                        listAdd.Add(v.Address);
                        listErrr.Add(v);
                    }
                }
                // The retry pass walks ImportSvr again and rewrites only rows whose address is in
                // listAdd; a row that succeeds moves from listErrr to listSuccess, one that fails
                // again stays in listErrr.
                foreach (var v in ImportSvr)
                {
                    if (listAdd.Where(x => x == v.Address).ToList().Count > 0)
                    {
                        var ret = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, v.Address, (UInt32)v.Value, "", CommunicationProtocol.CommandPriorityLevel.High);
                        if (ret)
                        {
                            countOK++;
                            ushort[] addrs = new ushort[] { (ushort)v.Address };
                            ret = await _cdx.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, addrs, "", CommunicationProtocol.CommandPriorityLevel.High);//更新
                            OnlineSvr.FirstOrDefault((ServoParameter x) => x.Address == v.Address).Different = PRM_DIFF_CODE.NULL;
                            OnlineSvr.FirstOrDefault((ServoParameter x) => x.Address == v.Address).HasModified = true;
                            v.Different = PRM_DIFF_CODE.NULL;
                            v.HasModified = true;
                            listSuccess.Add(v);
                            listErrr.Remove(v);
                        }
                    }
                }
                // Successful writes cleared Different, so this keeps only version-differing rows
                // that were not written, whether unchecked, locked or failed twice.
                var ImprotVal_Ver = ImportSvr.Where(x => x.Different == PRM_DIFF_CODE.VER || x.Different == PRM_DIFF_CODE.VALUE_VER).ToList();
                // The dialog gets one entry keyed by the drive's axis holding three lists in
                // order: written rows, failed rows limited to RW ones, and version-mismatched
                // rows.
                Dictionary<Int32, List<List<ServoParameter>>>
 listm = new Dictionary<int, List<List<ServoParameter>>>() {
                    { _cdx.Axis,new List<List<ServoParameter>>(){ listSuccess, listErrr.Where(x=>x.Attribute.RW == "RW").ToList(),ImprotVal_Ver } }
                };
                new WinServoMessage(listm).ShowDialog();
            }
        }

    }
}
