using System.Drawing;
using System.Windows.Forms;

namespace DriveMaster
{
    /// <summary>
    /// The text of the progress window that the connection window shows while it searches or connects;
    /// "CLOSEWINDOW" closes that window.
    /// </summary>
    public class DisplayProgressSingle
    {
        private static readonly DisplayProgressSingle _instance = new DisplayProgressSingle();

        public static DisplayProgressSingle GetInstance()
        {
            return _instance;
        }

        public volatile string Text = "";
    }

    /// <summary>
    /// Progress window run with ShowDialog on a background thread: it shows DisplayProgressSingle's text
    /// and closes itself when that text is "CLOSEWINDOW". A WinForms form, since that thread is no STA
    /// thread.
    /// </summary>
    public class LoadingFrm : Form
    {
        private readonly Label _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        private readonly Timer _timer = new Timer { Interval = 100 };

        public LoadingFrm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 80);
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            Controls.Add(_label);
            Controls.Add(new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee });
            _timer.Tick += (s, e) =>
            {
                string text = DisplayProgressSingle.GetInstance().Text;
                if (text == "CLOSEWINDOW")
                {
                    _timer.Stop();
                    Close();
                }
                else
                {
                    _label.Text = text;
                }
            };
            _timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
