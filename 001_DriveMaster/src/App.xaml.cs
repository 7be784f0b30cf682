/*
 * Starts the program by choosing the UI culture, sending log output to three size-archived files
 * and to the main window's log list, and then opening one window. With three or more command-line
 * arguments it opens the batch window; otherwise it opens the main window.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace DriveMaster
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 界面语言：中文系统用中文界面和 cn 数据库，其他系统用英文界面和 en 数据库
            var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? CultureInfo.CurrentUICulture : new CultureInfo("en-US");
            // Both the default for new threads and the current thread are set, so windows and any
            // threads created later use the same culture.
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture     = culture;

            // 日志：程序目录下 Logs\debug.txt、info.txt、Error.txt，满 10MB 在同一目录归档（主窗口定时器按文件数清理）
            var logConfig = new LoggingConfiguration();
            AddLogFile(logConfig, "debug", LogLevel.Debug);
            AddLogFile(logConfig, "info", LogLevel.Info);
            AddLogFile(logConfig, "Error", LogLevel.Error);
            // 同时进入主窗口的日志列表（日志窗口显示、导出）
            logConfig.AddRule(LogLevel.Debug, LogLevel.Fatal, new MethodCallTarget("window", (logEvent, parms) => Global.Main?.Log(logEvent.FormattedMessage)));
            LogManager.Configuration = logConfig;

            // 带参数启动：DriveMaster.exe b|r COM口 轴数 [文件名]，批量备份(b)或恢复参数，不打开主窗口
            if (e.Args.Length >= 3)
            {
                // int.Parse throws on a non-numeric axis count. For example, "b COM3 4" gives a
                // file name of "".
                new Bat(e.Args[0], e.Args[1], int.Parse(e.Args[2]), e.Args.Length > 3 ? e.Args[3] : "").Show();
            }
            else
            {
                new MainWindow().Show();
            }
        }

        private static void AddLogFile(LoggingConfiguration config, string name, LogLevel minLevel)
        {
            var target = new FileTarget(name)
            {
                FileName         = "${basedir}/Logs/" + name + ".txt",
                ArchiveAboveSize = 10 * 1024 * 1024
            };
            // Each file takes every level from minLevel up to Fatal, so debug.txt also holds the
            // info and error lines.
            config.AddRule(minLevel, LogLevel.Fatal, target);
        }
    }
}
