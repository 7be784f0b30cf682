/*
 * 提示窗口: named by the main window's open-window bookkeeping and by the operation lock ("WinPrompt");
 * nothing opens it.
 */
using System.Windows;

namespace DriveMaster
{
    public class WinPrompt : Window
    {
    }
}
