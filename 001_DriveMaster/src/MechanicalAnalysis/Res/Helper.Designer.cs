namespace DriveMaster.Src.MechanicalAnalysis.Res
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 与 Helper.resx 一一对应：每个键一个属性，增删键时两处一起改。
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    public class Helper
    {
        private static System.Resources.ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Helper()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager => resourceMan ??= new System.Resources.ResourceManager("DriveMaster.Src.MechanicalAnalysis.Res.Helper", typeof(Helper).Assembly);

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture { get => resourceCulture; set => resourceCulture = value; }

        private static string Get([CallerMemberName] string name = null) => ResourceManager.GetString(name, resourceCulture);

        public static string AllowableRotation => Get();
        public static string AnalysisSwitchFailed => Get();
        public static string ExcitationAmplitude => Get();
        public static string Information => Get();
        public static string ParamEmpty => Get();
        public static string RunUnusual => Get();
        public static string SampleCount => Get();
        public static string StartSwitchFailed => Get();
        public static string StopSwitchFailed => Get();
        public static string ValueVerification => Get();
        public static string WizardStep8 => Get();
    }
}
