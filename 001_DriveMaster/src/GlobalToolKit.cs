/*
 * Program-wide state shared by the windows and the drive class: the communication and power
 * flags, the rebrand flags, the parameter database names for the UI language, the trace and
 * settings paths, and the settings (SysConfig), read once from SYSTEMCONFIG_PATH (JSON) when the
 * class is first used and written back by SaveConfig.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace DriveMaster
{
    public static class GlobalToolKit
    {
        /// <summary>
        /// true while communication with the drive is normal; false shows the drive offline.
        /// </summary>
        public static bool ErrorState = true;

        /// <summary>
        /// true while the drive answers (set by the main window).
        /// </summary>
        public static bool PowerStatus = false;

        /// <summary>
        /// Monitor and AdcalWrite send only while this is true.
        /// </summary>
        public static bool StopOperation = true;

        /// <summary>
        /// Rebrand flags: show the Lafter / Welverix device names instead of the drive's own.
        /// </summary>
        public static bool lafter = false;
        public static bool welverix = false;

        /// <summary>
        /// Set once the encoder origin page has been unlocked; it stays unlocked until the program closes.
        /// </summary>
        public static bool MechanicalOrigin = false;

        /// <summary>
        /// Parameter database (CDRA/CDS7S) for the UI language, relative to the program folder.
        /// </summary>
        public static string Language => @"db\CDRA_E_" + LanguageTag + ".db";

        /// <summary>
        /// Parameter database (CDRD) for the UI language, relative to the program folder.
        /// </summary>
        public static string LanguageCDRD => @"db\CDRD_E_" + LanguageTag + ".db";

        private static string LanguageTag => CultureInfo.CurrentUICulture.Name.ToLower().Contains("en") ? "en" : "cn";

        /// <summary>
        /// Folder of the trace configuration files, ending in a separator.
        /// </summary>
        public static readonly string TRACE_PATH;

        public static readonly string SYSTEMCONFIG_PATH;

        public static SystemConfig SysConfig;

        static GlobalToolKit()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            TRACE_PATH = Path.Combine(config, "Trace") + Path.DirectorySeparatorChar;
            SYSTEMCONFIG_PATH = Path.Combine(config, "SystemConfig.json");
            Directory.CreateDirectory(TRACE_PATH);
            SysConfig = LoadConfig();
        }

        /// <summary>
        /// The settings in SYSTEMCONFIG_PATH, or the defaults when the file is absent.
        /// </summary>
        public static SystemConfig LoadConfig()
        {
            if (!File.Exists(SYSTEMCONFIG_PATH))
                return new SystemConfig();
            return JsonConvert.DeserializeObject<SystemConfig>(File.ReadAllText(SYSTEMCONFIG_PATH));
        }

        public static void SaveConfig()
        {
            File.WriteAllText(SYSTEMCONFIG_PATH, JsonConvert.SerializeObject(SysConfig, Formatting.Indented));
        }

        [DllImport("kernel32.dll")]
        public static extern UIntPtr SetThreadAffinityMask(IntPtr hThread, UIntPtr dwThreadAffinityMask);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThread();

        public class SystemConfig
        {
            /// <summary>
            /// Serial port settings; the connect window puts these values back when the port fails to open.
            /// </summary>
            public int BaudRate { get; set; } = 460800;
            public int WriteTimeout { get; set; } = 3000;
            /// <summary>
            /// ms, 2000~10000
            /// </summary>
            public int ReadTimeOut { get; set; } = 7000;
            /// <summary>
            /// Delay between reads, ms, 0~50
            /// </summary>
            public int Delay { get; set; } = 0;
            /// <summary>
            /// Size limit of the Logs folder, MB, 64~102400
            /// </summary>
            public int VolumeUpLimitLog { get; set; } = 1024;
            public double WindowLeft { get; set; }
            public double WindowTop { get; set; }
            /// <summary>
            /// Internal system IO bits selected for the fault trace.
            /// </summary>
            public uint SelectedInternalSystemIO { get; set; }
        }
    }
}
