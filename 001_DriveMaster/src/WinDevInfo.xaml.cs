/*
 * Shows product ID and version tables for one drive axis or, when isDispAll is set, for every axis
 * on the same port. The constructor copies the axis numbers and DorveDor objects for _cdx's port
 * out of MainWindow.dic_CDX into two parallel lists. RefreshData runs on load and rebuilds the
 * rows from _cdx's lsID and lsVer. It hands those lists to each DeviceInfoAll row and reveals one
 * grid column per axis. Entries whose Right exceeds _cdx.Prop are left out.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using DorveDor;
using res = DriveMaster.Properties.Resources;
using DriveMaster.Properties.Res;
using static DorveDor.Property;

namespace DriveMaster
{
    

    /// <summary>
    /// WinDevInfo.xaml 的交互逻辑
    /// </summary>
    public partial class WinDevInfo
    {
        private readonly DorveDor _cdx;
        MainWindow _main;

        /// <summary>
        /// Row sources for dtgID and dtgVer, emptied and refilled on every RefreshData.
        /// </summary>
        List<DeviceInfoAll> lst_IDdia = new List<DeviceInfoAll>();
        List<DeviceInfoAll> lst_Verdia = new List<DeviceInfoAll>();

        /// <summary>
        /// 存储所有轴的驱动器DorveDor对象
        /// </summary>
        private List<DorveDor> lstBufDorveDor = new List<DorveDor>();
        /// <summary>
        /// 存储所有轴号
        /// </summary>
        private List<int> lstBufAxisNum = new List<int>();

        /// <summary>
        /// When true, RefreshData reveals a column for every buffered axis; otherwise only _cdx's
        /// own axis column.
        /// </summary>
        private bool m_isDispAll; 

        public WinDevInfo(MainWindow mainWin, DorveDor mcdx, bool isDispAll)
        {
            this.InitializeComponent();
            this.Owner = mainWin; 
            _main = mainWin;
            _cdx = mcdx;
            m_isDispAll = isDispAll;

            // Axis is zero-based, so Axis 0 appears in the title as Helper.轴号 followed by "1".
            if (_cdx.isDriveProOnLine && !isDispAll)
            {
                Title = res.产品信息 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Helper.轴号 + (_cdx.Axis + 1) + "]";
            }
            else
            {
                Title = res.产品信息;
            }

            
            // 获取所有轴的缓存CooDrive对象
            this.AxisAndDorveDorInit();
        }

        /// <summary>
        /// 获取所有轴的DorveDor
        /// </summary>
        private void AxisAndDorveDorInit()
        {
            lstBufAxisNum.Clear();

            // Only the entry whose key equals _cdx's port contributes. Its inner pairs are added
            // in enumeration order, keeping the lists index-aligned: lstBufAxisNum[k] is the axis
            // of lstBufDorveDor[k].
            foreach (var keyValuePair in _main.dic_CDX)
            {
                if (keyValuePair.Key == _cdx.PortNumber)
                {
                    foreach (var valuePair in keyValuePair.Value)
                    {
                        this.lstBufAxisNum.Add(valuePair.Key);
                        this.lstBufDorveDor.Add(valuePair.Value);
                    }
                }
            }

            // 为空的时候本身本身赋值
            if (_main.dic_CDX.Count == 0)
            {
                // With an empty dictionary, the window falls back to _cdx alone. A non-empty
                // dictionary without this port leaves both lists empty.
                this.lstBufAxisNum.Add(_cdx.Axis);
                this.lstBufDorveDor.Add(_cdx);
            }
        }

        public void RefreshData()
        {
            if (_cdx != null)
            {
                // List<T> raises no change notifications, so detaching and later reassigning
                // ItemsSource is what makes the grids show the rebuilt rows.
                this.dtgID.ItemsSource = null;
                this.dtgVer.ItemsSource = null;
                //再次刷新时先清除上次的行
                lst_IDdia.Clear();
                lst_Verdia.Clear();

                if (m_isDispAll)
                {
                    // Columns are only ever made visible here, never hidden again, so a column
                    // stays shown across refreshes.
                    for (int i = 0; i < lstBufAxisNum.Count; i++)
                    {
                        SetDataGridHeader_MonValueDisp(true, lstBufAxisNum[i]);
                    }
                }
                else
                {
                    SetDataGridHeader_MonValueDisp(false, _cdx.Axis);
                }

                for (int i = 0; i < _cdx.Data.lsID.Count; i++)
                {
                    // A skipped entry still consumes its index, so i passed to DeviceInfoAll is
                    // the position in lsID, not the row count.
                    if (_cdx.Data.lsID[i].Right > _cdx.Prop) continue;
                    // Runs only when GlobalToolKit.lafter is set and entry 0 passes the Right
                    // check. It writes _cdx's connection device type and name into lsID[0] and
                    // lsID[1] of every buffered DorveDor before the first row is built. These
                    // values are null when Connection is null, and each lsID needs at least two
                    // entries.
                    if (GlobalToolKit.lafter && i == 0)
                    {
                        for (int j = 0; j < lstBufDorveDor.Count; j++)
                        {
                            lstBufDorveDor[j].Data.lsID[0].DeviceDataBaseVerion = _cdx.Data.Info.Connection?.LafterDeviceType;
                            lstBufDorveDor[j].Data.lsID[1].DeviceDataBaseVerion = _cdx.Data.Info.Connection?.LafterDeviceName;
                        }
                    }
                    // The final true marks an ID row; version rows below pass false.
                    DeviceInfoAll id = new DeviceInfoAll(lstBufAxisNum, lstBufDorveDor, i, _cdx.Data.lsID[i], true);
                    lst_IDdia.Add(id);
                }
                this.dtgID.ItemsSource = lst_IDdia;

                for (int i = 0; i < _cdx.Data.lsVer.Count; i++)
                {
                    if (_cdx.Data.lsVer[i].Right > _cdx.Prop) continue;
                    DeviceInfoAll ver = new DeviceInfoAll(lstBufAxisNum, lstBufDorveDor, i, _cdx.Data.lsVer[i], false);
                    lst_Verdia.Add(ver);
                }

                this.dtgVer.ItemsSource = lst_Verdia;

                // The header is set after binding so it replaces the XAML text.
                dtgVer.Columns[0].Header = Helper.版本名称;

                VersionValueLocal.Header = Helper.本地数据库信息;

                // The local-database column appears as soon as any version entry's
                // LocalDataBaseVerion differs from the empty string; it is not hidden here
                // otherwise.
                foreach (var id in _cdx.Data.lsVer)
                {
                    if (id.LocalDataBaseVerion != "")
                    {
                        VersionValueLocal.Visibility = System.Windows.Visibility.Visible;
                        break;
                    }
                }
                
            }



        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            RefreshData();

            // Copied after RefreshData so both grids line up at the same width.
            dtgVer.Width = dtgID.Width;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Returns focus to the window that opened this one.
            Owner.Activate();
        }

        #region 扩展函数
        /// <summary>
        /// Maps zero-based AxisNum 0–7 to the Axis1–Axis8 columns of both grids. For example,
        /// AxisNum 2 reveals IDValueAxis3 and VersionValueAxis3 with header Helper.轴号 + "3". Any
        /// other value changes nothing.
        /// </summary>
        private void SetDataGridHeader_MonValueDisp(bool isNeedRed, int AxisNum)
        {
            switch (AxisNum)
            {
                case 0:
                    this.IDValueAxis1.Header = Helper.轴号 + "1";
                    this.IDValueAxis1.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis1.Header = Helper.轴号 + "1";
                    this.VersionValueAxis1.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 1:
                    this.IDValueAxis2.Header = Helper.轴号 + "2";
                    this.IDValueAxis2.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis2.Header = Helper.轴号 + "2";
                    this.VersionValueAxis2.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 2:
                    this.IDValueAxis3.Header = Helper.轴号 + "3";
                    this.IDValueAxis3.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis3.Header = Helper.轴号 + "3";
                    this.VersionValueAxis3.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 3:
                    this.IDValueAxis4.Header = Helper.轴号 + "4";
                    this.IDValueAxis4.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis4.Header = Helper.轴号 + "4";
                    this.VersionValueAxis4.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 4:
                    this.IDValueAxis5.Header = Helper.轴号 + "5";
                    this.IDValueAxis5.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis5.Header = Helper.轴号 + "5";
                    this.VersionValueAxis5.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 5:
                    this.IDValueAxis6.Header = Helper.轴号 + "6";
                    this.IDValueAxis6.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis6.Header = Helper.轴号 + "6";
                    this.VersionValueAxis6.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 6:
                    this.IDValueAxis7.Header = Helper.轴号 + "7";
                    this.IDValueAxis7.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis7.Header = Helper.轴号 + "7";
                    this.VersionValueAxis7.Visibility = System.Windows.Visibility.Visible;
                    break;

                case 7:
                    this.IDValueAxis8.Header = Helper.轴号 + "8";
                    this.IDValueAxis8.Visibility = System.Windows.Visibility.Visible;
                    this.VersionValueAxis8.Header = Helper.轴号 + "8";
                    this.VersionValueAxis8.Visibility = System.Windows.Visibility.Visible;
                    break;

                default:
                    break;
            }
        }



        #endregion
   
    }
}
