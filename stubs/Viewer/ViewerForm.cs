/*
 * Stand-in for the curve viewer (not to be had): draws the channels of a trace CSV as lines. The CSV
 * is the one DriveMaster writes: header lines "{\cRRGGBB text}", then the lines "CH:", "Color:",
 * "IsShow:", "Grouping:" and "Time(ms),name,..." (one column per channel), then one row per sample
 * "time,value,..." (decimal or 0x hex). Channels of one group share a vertical scale.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Viewer
{
    public class ViewerForm : Form
    {
        private const int WM_COPYDATA = 0x004A;

        private class Channel
        {
            public int Id;
            public string Name;
            public Color Color;
            public bool Show;
            public string Group;
            public List<double> Values = new List<double>();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        private readonly List<string> _header = new List<string>();
        private readonly List<double> _time = new List<double>();
        private readonly List<Channel> _channels = new List<Channel>();

        public ViewerForm()
        {
            Text = "Viewer";
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
            ClientSize = new Size(800, 450);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                var cds = Marshal.PtrToStructure<COPYDATASTRUCT>(m.LParam);
                var text = cds.lpData == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(cds.lpData);
                OnMessage((int)cds.dwData, text);
                m.Result = (IntPtr)1;
                return;
            }
            base.WndProc(ref m);
        }

        private void OnMessage(int id, string text)
        {
            switch (id)
            {
                case 1:
                    LoadFile(text);
                    break;
                case 2:
                    ChangeChannel(text);
                    break;
                case 3:
                    Close();
                    return;
                case 4:
                    try { Thread.CurrentThread.CurrentUICulture = new CultureInfo(text); } catch (CultureNotFoundException) { }
                    return;
                case 5:
                    _header.Clear();
                    _time.Clear();
                    _channels.Clear();
                    break;
                default:
                    return;
            }
            Invalidate();
        }

        private void LoadFile(string file)
        {
            _header.Clear();
            _time.Clear();
            _channels.Clear();
            string[] lines;
            try { lines = File.ReadAllLines(file); } catch (IOException) { return; } catch (UnauthorizedAccessException) { return; }

            int ch = Array.FindIndex(lines, l => l.StartsWith("CH:"));
            if (ch < 0 || ch + 4 >= lines.Length) return;
            _header.AddRange(lines.Take(ch).Where(l => l.Length > 0));

            string[] Fields(int i) => lines[i].Split(',').Skip(1).ToArray();
            var ids = Fields(ch);
            var colors = Fields(ch + 1);
            var shows = Fields(ch + 2);
            var groups = Fields(ch + 3);
            var names = Fields(ch + 4);
            for (int i = 0; i < ids.Length; i++)
            {
                _channels.Add(new Channel
                {
                    Id = int.TryParse(ids[i], out var n) ? n : i,
                    Name = i < names.Length ? names[i] : "CH_" + i,
                    Color = i < colors.Length ? ToColor(colors[i]) : Color.Black,
                    Show = i >= shows.Length || shows[i] != "0",
                    Group = i < groups.Length ? groups[i] : "",
                });
            }

            foreach (var line in lines.Skip(ch + 5))
            {
                var f = line.Split(',');
                if (f.Length < 2 || !double.TryParse(f[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var t)) continue;
                _time.Add(t);
                for (int i = 0; i < _channels.Count; i++)
                {
                    _channels[i].Values.Add(i + 1 < f.Length ? ToNumber(f[i + 1]) : double.NaN);
                }
            }
        }

        private void ChangeChannel(string text)
        {
            var f = text.Split(',');
            if (f.Length < 4 || !int.TryParse(f[0], out var id)) return;
            foreach (var c in _channels.Where(c => c.Id == id))
            {
                c.Color = ToColor(f[1]);
                c.Show = f[2] != "0";
                c.Group = f[3];
            }
        }

        private static Color ToColor(string s)
        {
            try { return ColorTranslator.FromHtml(s.Trim()); } catch (Exception) { return Color.Black; }
        }

        private static double ToNumber(string s)
        {
            s = s.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return ulong.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h) ? h : double.NaN;
            }
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            float y = 2;
            foreach (var h in _header)
            {
                // "{\cRRGGBB text}": the text in its colour
                var color = Color.Gray;
                var text = h;
                if (h.StartsWith("{\\c") && h.Length >= 10 && h.EndsWith("}"))
                {
                    color = ToColor("#" + h.Substring(3, 6));
                    text = h.Substring(9, h.Length - 10);
                }
                using (var b = new SolidBrush(color)) g.DrawString(text, Font, b, 4, y);
                y += Font.Height;
            }

            var plot = new Rectangle(50, (int)y + 4, ClientSize.Width - 160, ClientSize.Height - (int)y - 28);
            if (plot.Width < 10 || plot.Height < 10) return;
            g.DrawRectangle(Pens.Gray, plot);
            if (_time.Count < 2) return;

            double t0 = _time[0], t1 = _time[_time.Count - 1];
            if (t1 <= t0) t1 = t0 + 1;
            g.DrawString(t0.ToString("0.###") + " ms", Font, Brushes.Gray, plot.Left, plot.Bottom + 2);
            var end = t1.ToString("0.###") + " ms";
            g.DrawString(end, Font, Brushes.Gray, plot.Right - g.MeasureString(end, Font).Width, plot.Bottom + 2);

            float legend = plot.Top;
            foreach (var grp in _channels.Where(c => c.Show).GroupBy(c => c.Group))
            {
                var all = grp.SelectMany(c => c.Values).Where(v => !double.IsNaN(v)).ToList();
                if (all.Count == 0) continue;
                double v0 = all.Min(), v1 = all.Max();
                if (v1 <= v0) { v0 -= 1; v1 += 1; }
                foreach (var c in grp)
                {
                    var pts = new List<PointF>();
                    for (int i = 0; i < _time.Count && i < c.Values.Count; i++)
                    {
                        if (double.IsNaN(c.Values[i])) continue;
                        pts.Add(new PointF((float)(plot.Left + (_time[i] - t0) / (t1 - t0) * plot.Width),
                                           (float)(plot.Bottom - (c.Values[i] - v0) / (v1 - v0) * plot.Height)));
                    }
                    using (var pen = new Pen(c.Color))
                    using (var b = new SolidBrush(c.Color))
                    {
                        if (pts.Count > 1) g.DrawLines(pen, pts.ToArray());
                        g.DrawString(c.Name, Font, b, plot.Right + 6, legend);
                    }
                    legend += Font.Height;
                }
            }
        }
    }
}
