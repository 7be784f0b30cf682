/*
 * Small types the windows share: the open-window record, the main window's online states, the
 * Win32 device-change headers, the batch window's row and message models, the command and
 * view-model bases of the trial-run views, the window extension that hides the minimize and
 * maximize buttons, the software configuration record, the fault-trace delayed-data row and the
 * viewer's clear message.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DriveMaster
{
    /// <summary>
    /// A window opened for one axis of one port.
    /// </summary>
    public class WinInfoHasOpen
    {
        public string winName;
        public int winAxisNum;
        public int winPortNum;
    }

    public enum TimeErrorStatus
    {
        Normal,
        OffLine,
    }

    public enum TimeOutStatus
    {
        Normal,
        OffLine,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_HDR
    {
        public int dbch_size;
        public uint dbch_devicetype;
        public int dbch_reserved;
    }

    /// <summary>
    /// Fixed part of DEV_BROADCAST_PORT; the port name follows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_PORT_Fixed
    {
        public int dbcp_size;
        public int dbcp_devicetype;
        public int dbcp_reserved;
    }

    /// <summary>
    /// One axis row of the batch window.
    /// </summary>
    public class AxisModels : ViewModelBase
    {
        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged("DisplayName"); }
        }

        private Visibility _isSelected;
        public Visibility IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }

        private Brush _solidColorBrush;
        public Brush solidColorBrush
        {
            get { return _solidColorBrush; }
            set { _solidColorBrush = value; OnPropertyChanged("solidColorBrush"); }
        }
    }

    /// <summary>
    /// Message text and progress (0~100) of the batch window.
    /// </summary>
    public class MessageAG : ViewModelBase
    {
        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; OnPropertyChanged("DisplayName"); }
        }

        private double _valuePar;
        public double ValuePar
        {
            get { return _valuePar; }
            set { _valuePar = value; OnPropertyChanged("ValuePar"); }
        }
    }

    /// <summary>
    /// Command that runs the given action with its parameter; it can always execute.
    /// </summary>
    public class AnotherCommandImplementation : ICommand
    {
        private readonly Action<object> _execute;

        public AnotherCommandImplementation(Action<object> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute?.Invoke(parameter);
    }

    public class ViewModelBases : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property when it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    public static class WindowExtensions
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Removes the minimize and maximize buttons from the title bar (needs the window handle).
        /// </summary>
        public static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX));
        }
    }
}

namespace DriveMaster.Src.SoftwareConfig.JsonClass
{
    /// <summary>
    /// Window placement, device list width and serial port of the main window.
    /// </summary>
    public class ClassSoftwareConfig
    {
        public Point WindowPos { get; set; }
        public Size WindowSize { get; set; }
        public int WindowState { get; set; }
        public int GUI_DevListWidth { get; set; }
        public int Serial_Port { get; set; }
        public int Serial_PortOpen { get; set; }
        public bool ToolsbarText { get; set; }

        /// <summary>
        /// A user level and its caption.
        /// </summary>
        public class LoginInfo
        {
            public string User { get; set; }
            public int Value { get; set; }
        }
    }
}

namespace DriveMaster.Src.FailureTrace
{
    /// <summary>
    /// One row of the fault trace's non-realtime data.
    /// </summary>
    public class DelayedData
    {
        public int Number { get; set; }
        public string Describe { get; set; }
        public int CurrValue { get; set; }
    }
}

namespace DorveDor.Drawing
{
    public static class Define
    {
        /// <summary>
        /// Viewer message: clear the curves.
        /// </summary>
        public const byte SET_CLEAR = 5;
    }
}
