/*
 * Stand-in for the curve viewer (not to be had) that DriveMaster starts as viewer\Viewer.exe, puts into
 * a panel of its trace windows and drives with WM_COPYDATA messages (dwData = message id, lpData = ANSI
 * text): 1 load the CSV at the file name, 2 "channel,#RRGGBB,shown 0/1,group", 3 close, 4 culture name,
 * 5 clear. 11-14 (Bode and smoothing) are never sent by DriveMaster and are ignored.
 */
using System;
using System.Windows.Forms;

namespace Viewer
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ViewerForm());
        }
    }
}
