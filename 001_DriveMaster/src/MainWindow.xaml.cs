/*
 * Holds the main window's bindable state. The loading-dialog flag and a counter raise
 * PropertyChanged through OnPropertyChanged so WPF bindings refresh, while control rights and the
 * drive-online flag are plain stored values.
 */
using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using DriveMaster.Src.EtherCATMonitor;
using System.Windows.Forms;

namespace DriveMaster {
    ///<summary>
    /// Interaction logic for MainWindow.xaml
    ///</summary>

    public partial class MainWindow : Window, INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A caller that omits name gets its own member name from the compiler; the setters below
        /// pass the name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string name = "") {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool? IsDisplayLoadingDialog {
            get {
                return _IsDisplayLoadingDialog;
            }
            set {
                // The event is raised on every set, even when the value is unchanged.
                this._IsDisplayLoadingDialog = value;
                this.OnPropertyChanged("IsDisplayLoadingDialog");
            }
        }
        public int? Numberff {
            get {
                return _numberff;
            }
            set {
                this._numberff = value;
                this.OnPropertyChanged("Numberff");
            }
        }

        public WindowList win;
        /// <summary>
        /// Static, so every MainWindow instance shares one list; it stays null until assigned.
        /// </summary>
        private static List<BitmapSource> lsToolBar = null;
        public int ControlRight {
            get { return m_controlRight;}
            set { m_controlRight = value;}
        }
        public bool IsDriveProOnLine {
            get { return m_isDriveProOnLine;}
            set { m_isDriveProOnLine = value;}
        }
        private readonly IReadPdoAll readPdoAll;


        #region USB更换相关
        /// <summary>
        /// Win32 device-change message and event codes, compared against incoming window messages
        /// when a USB device is plugged in or removed.
        /// </summary>
        public const int WM_DEVICECHANGE     = 0x0219;  //设备改变   
        public const int DBT_DEVICEARRIVAL   = 0x8000;  //设备刚被插入 
        public const int DBT_DEVICEREMOVECOMPLETE  = 0x8004;  //设备已经被退出
        public const uint DBT_DEVTYP_PORT  = 0x00000003;//端口   
        #endregion
    }
}
