/*
 * Hosts an external viewer program inside a Windows Forms panel and talks to it through window
 * messages. InitViewer starts the viewer from a viewer subfolder of the application base
 * directory, polls until its main window handle appears, strips the caption style bits, reparents
 * the window into the panel and sizes it to fill it. After that, SendMsgToViewer delivers a
 * numeric message ID plus a string by WM_COPYDATA, and Resize keeps the embedded window matched to
 * the panel. Both do nothing until InitViewer has found the handle, so InitViewer must run first.
 */
using DriveMaster.Properties;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace DorveDor.Drawing
{
    public class DrawingProg
    {
        [DllImport("comctl32.dll", CharSet = CharSet.Auto)]
        private static extern void InitCommonControls();

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32")]
        private static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);

        [System.Runtime.InteropServices.DllImport("user32")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern bool MoveWindow(IntPtr hwnd, int x, int y, int cx, int cy, bool repaint);

        private const int WM_COPYDATA = 0x004A;
        private const int GWL_STYLE = -16;
        private const int WS_BORDER = 0x800000; //窗体边框
        private const int WS_CAPTION = 0xC00000; //窗口标题栏包括边框
        private const int WS_CAPTION_2 = 0xC0000;
        private const int WS_THICKFRAME = 0x40000; //可调边框的窗口，可以手动调整大小
        private const int SWP_NOMOVE = 0x2;
        private const int SWP_NOSIZE = 1;
        private const int SWP_FRAMECHANGED = 0x0020;

        public const byte CM_UPDATEDATA = 1;//更新绘图数据
        public const byte CM_CHANGEPARAM = 2;//改变绘图条件
        public const byte CM_CLOSESLAVE = 3;//关闭子项目
        public const byte CM_LANGUAGE = 4; //语言切换

        public const byte CM_BODEDRAW = 11; //传递Bode样本点个数
        public const byte CM_BODESAVE = 12; //保存Bode图数据
        public const byte CM_BODEOPEN = 13; //打开Bode图数据
        public const byte CM_SMOOTHINGFACTOR = 14;  // 修改平滑系数
        public string FileName { get; set; } = "";

        private string ProcessPathName = AppDomain.CurrentDomain.BaseDirectory + "viewer\\Viewer.exe";
        private Process _process = new Process();
        private IntPtr _hWndSlave = IntPtr.Zero;

        public void InitViewer(Panel WinHost, string Arguments = "")
        {
            try
            {
                _process.StartInfo.FileName = ProcessPathName;
                _process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                _process.StartInfo.Arguments = Arguments;
                _process.Start();
                int ret = 0;
                // WaitForInputIdle with no timeout blocks until the viewer's message loop is idle
                // and then returns true, so the body runs as a polling loop; it throws if the
                // process has no graphical interface, and the catch below reports that.
                while (_process.WaitForInputIdle())
                {
                    if (_hWndSlave != IntPtr.Zero)
                    {
                        // Clearing both caption masks from the current style removes the title bar
                        // and frame before the window is reparented, so it sits inside the panel
                        // like a child control.
                        SetWindowLong(_hWndSlave, GWL_STYLE, GetWindowLong(_hWndSlave, GWL_STYLE)
                            & ~WS_CAPTION & ~WS_CAPTION_2);
                        SetParent(_hWndSlave, WinHost.Handle);
                        MoveWindow(_hWndSlave, 0, 0, WinHost.Width, WinHost.Height, true);
                        break;
                    }
                    else
                    {
                        // The handle is read again after each 1 ms sleep; after more than 15000
                        // tries, at least about 15 seconds, loading is abandoned, the viewer is
                        // killed if still running and the Process object is released.
                        if (ret > 15000)
                        {
                            MessageBox.Show(Resources.程序加载失败);
                            if (!_process.HasExited)
                                _process.Kill();
                            _process.Close();
                            break;
                        }
                        Thread.Sleep(1);
                        ret++;
                        _hWndSlave = _process.MainWindowHandle;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("InitViewer:" + ex?.StackTrace);
            }
        }

        public void SendMsgToViewer(byte msgID, string msg)//发送消息
        {
            if (_hWndSlave != IntPtr.Zero)
            {
                byte[] strArray = Encoding.Default.GetBytes(msg);
                int len = strArray.Length;
                COPYDATASTRUCT cpd;
                cpd.dwData = (IntPtr)Convert.ToInt16(msgID);
                // The byte count includes one extra byte for the terminating null that LPStr
                // marshaling appends, so "abc" gives cbData 4, while dwData carries the message
                // ID; SendMessage blocks until the viewer has handled the message.
                cpd.cbData = len + 1;
                cpd.lpData = msg;
                Console.WriteLine(msg);

                SendMessage(_hWndSlave, WM_COPYDATA, 0, ref cpd);
            }
        }

        public void SendMsgToViewer(byte msgID)//发送消息
        {
            SendMsgToViewer(msgID, FileName);
        }

        public void Resize(int width, int height)
        {
            if (_hWndSlave != IntPtr.Zero)
            {
                MoveWindow(_hWndSlave, 0, 0, width, height, true);
            }
        }

        /// <summary>
        /// Field order must match the Win32 COPYDATASTRUCT, because the struct is passed by
        /// reference to SendMessage; lpData is marshaled as a pointer to an ANSI string.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }
    }
}
