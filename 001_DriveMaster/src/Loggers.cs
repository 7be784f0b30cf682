/*
 * The NLog loggers of the classes whose pieces write to Logger but declare none.
 */
using System.Windows;
using NLog;

namespace DriveMaster
{
    public partial class MainWindow : Window
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }

    public partial class WinTryRun : Window
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
