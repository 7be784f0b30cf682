/*
 * Window that shows a drive's I/O monitor state. The constructor stores the drive object and sets
 * the title, and RefreshData binds seven list boxes to the drive's monitored I/O collections.
 * Window_Loaded performs the first binding, and callers can call RefreshData again to rebind,
 * optionally passing a different drive object.
 */
using static DorveDor.Property;
using DriveMaster.Properties;
using Res = DriveMaster.Properties.Res;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DriveMaster
{
    /// <summary>
    /// WinMonIO.xaml 的交互逻辑
    /// </summary>
    public partial class WinMonIO : Window
    {
        #region Private Field
        private DorveDor _cdx;
        #endregion

        #region Public Field
        /// <summary>
        /// Axis and port numbers are captured once in the constructor, so they keep the first
        /// drive's values even after RefreshData swaps in another drive.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// IO监控构造函数
        /// </summary>
        /// <param name="ownerWin"></param>
        /// <param name="mcdx"></param>
        public WinMonIO(Window ownerWin, DorveDor mcdx)
        {
            InitializeComponent();
            Owner = ownerWin;
            _cdx = mcdx;
            _axisNum = _cdx.Axis;
            _PortNum = _cdx.PortNumber;
            // An offline drive gets question marks instead of an ID and axis. The axis is shown
            // one-based, so Axis 0 appears as 1.
            if (_cdx.isDriveProOnLine)
                Title = Properties.Resources.IO监控 + " [" + _cdx.Data.Info.ID.RemarkInfo.Value + "] [" + Res.Helper.轴号 + (_cdx.Axis + 1).ToString() + "]";
            else
                Title = Properties.Resources.IO监控 + " [" + Res.Helper.轴号 + "???]";
        }
        #endregion

        #region Public Method
		/// <summary>
		/// 刷新
		/// </summary>
		/// <param name="mcdx"></param>
		public void RefreshData(DorveDor mcdx)
		{
			if (_cdx != mcdx)
			{
				_cdx = mcdx;
			}
			if (_cdx != null)
			{
				// Clearing ItemsSource first makes the list rebind even when the same collection
				// instance is assigned again.
				lsbStandDataDI.ItemsSource = null;
				lsbStandDataDI.ItemsSource = _cdx.Data.MonSta.StandDataDI.IO;
				lsbStandDataDO.ItemsSource = null;
				lsbStandDataDO.ItemsSource = _cdx.Data.MonSta.StandDataDO.IO;

				lsbInterDataDI.ItemsSource = null;
				lsbInterDataDI.ItemsSource = _cdx.Data.MonSta.InterDataDI.IO;
				lsbInterDataDO.ItemsSource = null;
				lsbInterDataDO.ItemsSource = _cdx.Data.MonSta.InterDataDO.IO;

				lsbNormalDataDI.ItemsSource = null;
				lsbNormalDataDI.ItemsSource = _cdx.Data.MonSta.NormalDataDI.IO;
				lsbNormalDataDO.ItemsSource = null;
				lsbNormalDataDO.ItemsSource = _cdx.Data.MonSta.NormalDataDO.IO;

				lsbInterIO.ItemsSource = null;
				lsbInterIO.ItemsSource = _cdx.Data.MonSta.InterIO.IO;
			}
		}
        #endregion

        #region Event Handler
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshData(_cdx);
        }
        #endregion
    }
}
