/*
 * The main window's open child windows, one field each (null while closed). A struct, so that
 * MainWindow.win exists before the constructor runs; CloseAllWindow walks the fields.
 */
namespace DriveMaster
{
    /// <summary>
    /// Because this is a struct, assigning it copies all the references, and setting a field on
    /// such a copy leaves the original's field unchanged.
    /// </summary>
    public struct WindowList
    {
        /// <summary>
        /// This field is typed MainWindow, so the list can also reference the main window itself.
        /// </summary>
        public MainWindow wMain;
        public WinConnect wConn;
        public WinLogin wLogin;
        public WinSetup wSetup;
        public WinLog wLog;
        public HelpInfoWin wHelpInf;
        public MainWizardsWin wMainWizards;
        public WinMonitor wMon;
        public WinMonIO wMonIO;
        public WinProdTest wTest;
        public WinAlmHis wAlarmHis;
        public WinAlarmCode wAlarmCode;
        public WinErrCode wErrCode;
        public WinServoParam wServo;
        public WinServoInit wServoInit;
        public WinServoControl wSeroCtrl;
        public WinCtrlSource wCtrlSource;
        public WinSysParamIdent wSysParamIdent;
        public WinRotorAngle wRotor;
        public WinMotorMode wMotorMode;
        public WinMotorModeMultiCDRA wMotorModeMultiCDRA;
        public TrialRunOverWin wTrialRunOver;
        public WinAdcParam wAdc;
        public WinDevInfo wInfo;
        public WinCmdTest wCmdTest;
        public WinCmdInfo wCmdInfo;
        public WinDebug wDebug;
        public WinEncoder wEncoder;
        public WinEEPROM wEeprom;
        public WinIDSet wIDSet;
        public WinObjDic wObjDic;
        /// <summary>
        /// Windows from the Src sub-namespaces are declared with their namespace-qualified type
        /// names.
        /// </summary>
        public Src.MechanicalAnalysis.WinMechanicalAnalysis wMechanicalAnalysis;
        public Src.FailureTrace.WinFaultTrace wFailureTrace;
        public Src.ErrorCompensat.WinErrorCompensat wErrorCompensat;
        public Src.EtherCATMonitor.WinEtherCATMonitor wEtherCATMonitor;
        /// <summary>
        /// wEtherCATMonitor and wEtherCATMonitor2 have distinct types and separate fields, so both
        /// can hold a window at the same time.
        /// </summary>
        public Src.EtherCATMonitor.WinEtherCATMonitor2 wEtherCATMonitor2;
        public Src.CANopenMonitor.CANopenMonitorView _CANopenMonitorView;
    }
}
