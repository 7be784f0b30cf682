/*
 * Stand-in for the DSP firmware upgrade tool (not to be had) that DriveMaster starts as
 * viewer\BurningPro.exe with "-L language -P model -A axes -H hardware version". It shows what it
 * was asked to do; the upgrade itself is done by the real tool.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BurningPro
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string Arg(string key)
            {
                int i = Array.IndexOf(args, key);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : "-";
            }

            Application.EnableVisualStyles();
            var form = new Form { Text = "BurningPro", ClientSize = new Size(420, 160) };
            form.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = "DSP firmware upgrade\r\n\r\n" +
                       "Language: " + Arg("-L") + "\r\n" +
                       "Model: " + Arg("-P") + "\r\n" +
                       "Axes: " + Arg("-A") + "\r\n" +
                       "Hardware: " + Arg("-H") + "\r\n\r\n" +
                       "The DSP upgrade is done by the real tool; this stand-in writes no firmware.",
            });
            Application.Run(form);
        }
    }
}
