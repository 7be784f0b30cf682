namespace DorveDor.Res
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    public class Helper
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Helper()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("DriveMaster.Src.DorveDor.Res.Helper", typeof(Helper).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   查找类似 Code 的本地化字符串。
        /// </summary>
        public static string Code
        {
            get
            {
                return ResourceManager.GetString("Code", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Command 的本地化字符串。
        /// </summary>
        public static string Command
        {
            get
            {
                return ResourceManager.GetString("Command", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Test 的本地化字符串。
        /// </summary>
        public static string CommandTest
        {
            get
            {
                return ResourceManager.GetString("CommandTest", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Config 的本地化字符串。
        /// </summary>
        public static string Config
        {
            get
            {
                return ResourceManager.GetString("Config", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Control 的本地化字符串。
        /// </summary>
        public static string Control
        {
            get
            {
                return ResourceManager.GetString("Control", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 ErrCount 的本地化字符串。
        /// </summary>
        public static string ErrCount
        {
            get
            {
                return ResourceManager.GetString("ErrCount", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 ErrorInfo 的本地化字符串。
        /// </summary>
        public static string ErrInfo
        {
            get
            {
                return ResourceManager.GetString("ErrInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Paused 的本地化字符串。
        /// </summary>
        public static string Pause
        {
            get
            {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Read 的本地化字符串。
        /// </summary>
        public static string Read
        {
            get
            {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Response Time 的本地化字符串。
        /// </summary>
        public static string ResponseTime
        {
            get
            {
                return ResourceManager.GetString("ResponseTime", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 MAX Response Time 的本地化字符串。
        /// </summary>
        public static string ResponseTimeMax
        {
            get
            {
                return ResourceManager.GetString("ResponseTimeMax", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 RxBytes 的本地化字符串。
        /// </summary>
        public static string RxBytes
        {
            get
            {
                return ResourceManager.GetString("RxBytes", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 RxCount 的本地化字符串。
        /// </summary>
        public static string RxCount
        {
            get
            {
                return ResourceManager.GetString("RxCount", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Rx Hex Show 的本地化字符串。
        /// </summary>
        public static string RxHex
        {
            get
            {
                return ResourceManager.GetString("RxHex", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Save 的本地化字符串。
        /// </summary>
        public static string Save
        {
            get
            {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Start 的本地化字符串。
        /// </summary>
        public static string Start
        {
            get
            {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Status 的本地化字符串。
        /// </summary>
        public static string Status
        {
            get
            {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Stop 的本地化字符串。
        /// </summary>
        public static string Stop
        {
            get
            {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Info 的本地化字符串。
        /// </summary>
        public static string Title_ComInfo
        {
            get
            {
                return ResourceManager.GetString("Title_ComInfo", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Total recv bytes 的本地化字符串。
        /// </summary>
        public static string TotalRxBytes
        {
            get
            {
                return ResourceManager.GetString("TotalRxBytes", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Total Time 的本地化字符串。
        /// </summary>
        public static string TotalTime
        {
            get
            {
                return ResourceManager.GetString("TotalTime", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Total send bytes 的本地化字符串。
        /// </summary>
        public static string TotalTxBytes
        {
            get
            {
                return ResourceManager.GetString("TotalTxBytes", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 TxBytes 的本地化字符串。
        /// </summary>
        public static string TxBytes
        {
            get
            {
                return ResourceManager.GetString("TxBytes", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 TxCount 的本地化字符串。
        /// </summary>
        public static string TxCount
        {
            get
            {
                return ResourceManager.GetString("TxCount", resourceCulture);
            }
        }

        /// <summary>
        ///   查找类似 Tx Hex Send 的本地化字符串。
        /// </summary>
        public static string TxHex
        {
            get
            {
                return ResourceManager.GetString("TxHex", resourceCulture);
            }
        }
    }
}
