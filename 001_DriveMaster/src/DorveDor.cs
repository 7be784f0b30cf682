/*
 * Wraps one drive connection in an object that a window can bind to and call asynchronously. Each
 * drive request method runs the matching COM call on a thread-pool task and addresses it with the
 * Module, Axis and Prop fields, each narrowed to a byte. The constructor picks a culture-specific
 * parameter database, loads command descriptions and forwards COM's USB insert and remove events.
 * Call Subscription to attach the error, data and raw-data handlers, and UnSubscription or Dispose
 * to detach them. The handlers drop any event whose axis byte does not match Axis, except errors
 * sent to axis 0xff.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using System.Collections.ObjectModel;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster
{
    public partial class DorveDor :ViewModelBase, IDisposable
    {
        public CONNECT_ID conType = CONNECT_ID.USB ;
        public volatile bool CommOK = false;
        public int CommTime = 0;
        /// <summary>
        /// Every request sends (byte)Axis, which keeps only the low 8 bits, so the default 0xFFFF
        /// goes out as 0xFF. The event handlers compare the full int, so an Axis above 255 never
        /// equals an incoming axis byte.
        /// </summary>
        public volatile int Axis = 0XFFFF;                           //device axis
        public volatile int Module = 0;                         //device module
        public int Prop = 0;
        public string BusWay = "E";
        public string SN = string.Empty;
        public string DevName = string.Empty;                   //device name
        public int FaultCount = -1;                             //error cnt
        public bool ResetFlag = true;                           //reset finished or not
        public bool IsFault = false;                            // is fault or not
        public bool IsSoftReset = false;
        public bool IsSoftResetFinish = false;
        public bool PauseAutoRead = false;                      //auto read flag

        public bool IsDevChanged = false;
        public bool IsDeviceInit = false;

        public CMD_FLAG CmdFlag = CMD_FLAG.NULL;
        public ObservableCollection<string> lsLog = new ObservableCollection<string>();
        /// <summary>
        /// volatile covers only the reference held in the field; the queue itself handles
        /// concurrent enqueue and dequeue.
        /// </summary>
        public volatile ConcurrentQueue<CommandSerialPort> LoopMonitorCmdList = new ConcurrentQueue< CommandSerialPort>();
        public volatile ConcurrentQueue<CommandSerialPort> LoopCANOpenOrEtherCATCmdList = new ConcurrentQueue<CommandSerialPort>();
        public List<object> LogParm = new List<object>();
        public List<object> LogData = new List<object>();
        public string LastRxStatus = string.Empty;                  // last rx bus status
        private object _IsBusyLock = new object();
        private bool _IsBusy;                                       //is busy flag

        /// <summary>
        /// Reads and writes go through _IsBusyLock, so a thread-pool task and the UI thread both
        /// see the latest flag.
        /// </summary>
        public bool IsBusy { get { lock (_IsBusyLock) { return _IsBusy; } } set { lock (_IsBusyLock) { _IsBusy = value; } } }

        public bool IsTest = false;

        private int cnt_ReSend = 2;
        private int cnt_errRev = 0;

        public SQLiteConnection sqlite;
        public Class_XCOMM.COMMLOG LogCOM;

        public string priorityInfo = "";

        //----------------Common in CDRA-E,CD-F,CD-G, CD-CTRL,CD-CANOPEN,CD-ECATCoe,CD-RS

        public volatile string dbName = "CDRA_E_cn";
        /// <summary>
        /// Default path ending in a two-letter language tag plus ".db". InitDBFilePath swaps that
        /// 5-character tail, so the name must keep this shape.
        /// </summary>
        private volatile string _dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn.db";

        /// <summary>
        /// Setting the path also refreshes dbName. When the setter's check fails, dbName keeps its
        /// previous value.
        /// </summary>
        public string dbFile
        {
            get { return _dbFile; }
            set
            {
                _dbFile = value;
                // dbName is updated only when the path has a backslash after index 0 and a
                // non-empty file name. For example, "...\\db\\CDRA_E_en.db" gives dbName
                // "CDRA_E_EN".
                if (_dbFile?.LastIndexOf('\\') > 0 && (Path.GetFileNameWithoutExtension(_dbFile)?.Length > 0))
                {
                    dbName  = Path.GetFileNameWithoutExtension(_dbFile)?.ToUpper();
                }
            }
        }

        public string dbVersion = "V1.0.0.0";
        public bool isCurDeviceCDRA = false;
        public List<CommandInfo> listCmds = new List<CommandInfo>();

        public volatile DorveDorData Data = new DorveDorData();
        public DataTraceConfig CurrTraceCfg = new DataTraceConfig(true);
        public FaultTraceConfig failtTraceConfig = new FaultTraceConfig();
        public List<ulong> lsDebugReadValue = new List<ulong>();

        /// <summary>
        /// Static, so every DorveDor instance shares one connecting flag even though Connecting is
        /// an instance property.
        /// </summary>
        private static bool _Connecting = false;
        public bool isNeedUpdateData = true;
        public bool isDriveProOnLine = false;
        #region close flag
        /// <summary>
        /// Static and guarded by its own lock object, so one exit flag is shared by all instances
        /// and all threads.
        /// </summary>
        public static bool LockerExit { get { lock (_lockerExitLocker) { return _lockerExit; } } set { lock (_lockerExitLocker) { _lockerExit = value; } } }
        #endregion

        /// <summary>
        /// Uses a reader-writer lock, so many readers may check the shared flag at once while a
        /// write is exclusive.
        /// </summary>
        public bool Connecting
        {
            get { _ConnectingRWLock.EnterReadLock(); bool t = _Connecting; _ConnectingRWLock.ExitReadLock(); return t; }
            set
            {
                _ConnectingRWLock.EnterWriteLock();
                _Connecting = value;
                _ConnectingRWLock.ExitWriteLock();
            }
        }

        public bool isWinDataTrackingLoaded = false;
        public Src.DataTrace.WinDataTracking wTrace;
        public WinTryRun wTryRun;
        public WinMachineTest wMachineTest;
        public MainWindow m_main;
        public Src.MotorHoldingBrake.WinBandbrake wBandbrake;
        public uint MonStaSysInitShadow = 0xFF;

        public Guid GUID;

        private List<object> traceSetup;//trace configure cmd
        /// <summary>
        /// The axis argument is not used here, so Axis keeps its field default.
        /// </summary>
        public DorveDor(MainWindow mw = null, int module = 0, int axis = 0)
        {
            GUID = Guid.NewGuid();

            m_main = mw;
            Module = module;

            string dbpath = AppDomain.CurrentDomain.BaseDirectory + "db\\cmds.db";

            // The list is always empty at this point because its field initializer has just run,
            // so the status descriptions from cmds.db are always loaded.
            if (listCmds.Count == 0)
            {
                global::DorveDor.Database.Database_GetSetStatusDesc(this, dbpath, ref listCmds);
            }

            // The database path is resolved first, so the version read and LoadDatabase, which are
            // given this instance, see the culture-specific dbFile.
            InitDBFilePath();

            global::DorveDor.Database.Database_GetDbVersion(this);

            LoadDatabase();

            // The lambdas re-raise COM's USB events as this object's own events. The
            // null-conditional invoke makes a raise with no subscribers do nothing.
            COM.USBInsertEvent += (names, items) => { USBInsertEvent?.Invoke(names, items); };
            COM.USBRemoveEvent += (names, items) => { USBRemoveEvent?.Invoke(names, items); };
        }

        /// <summary>
        /// The finalizer is empty. Dispose still calls GC.SuppressFinalize so the object skips the
        /// finalization queue.
        /// </summary>
        ~DorveDor()
        {
        }

        /// <summary>
        /// 自动选择数据库file
        /// </summary>
        private void InitDBFilePath()
        {
            // The culture name is lowercased before the switch, so "EN-US" and "en-US" both match.
            string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            // The length is taken once from the default path and reused for every Substring below.
            // This works because "en.db" and "cn.db" are both 5 characters long.
            int len = dbFile.Length;
            switch (culture.ToLower())
            {
                case "en-us":
                    // For "...\\db\\CDRA_E_cn.db", Substring(0, len - 5) gives "...\\db\\CDRA_E_",
                    // and adding "en.db" gives "...\\db\\CDRA_E_en.db". Each assignment goes
                    // through the setter and updates dbName.
                    dbFile = dbFile.Substring(0, len - 5) + "en.db";
                    break;
                case "zh-cn":
                    dbFile = dbFile.Substring(0, len - 5) + "cn.db";
                    break;
                // Traditional Chinese shares the "cn" database with Simplified Chinese. Any other
                // culture keeps the default path.
                case "zh-tw":
                    dbFile = dbFile.Substring(0, len - 5) + "cn.db";
                    break;
                default:
                    break;
            }
            // If the chosen language file is not on disk, the path falls back to the "cn"
            // database. That fallback is not checked again for existence.
            if (!File.Exists(dbFile))
            {
                dbFile = dbFile.Substring(0, len - 5) + "cn.db";
            }
        }


        /// <summary>
        /// Every wrapper below uses the same shape: the blocking COM call runs on a thread-pool
        /// task, and awaiting it keeps the calling UI thread free. The bool result is passed back
        /// unchanged.
        /// </summary>
        public async Task<bool> RemoveLoopCommand(CommandSerialPort obj)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.RemoveLoopCommand(obj);
            });
        }

        /// <summary>
        /// 循环读取实时刷新的常用监视项（Data.lstMonRefreshAlwaysNormalAddress），循环命令存入LoopMonitorCmdList；
        /// 已在循环时不再启动，循环被清除后（重新打开串口、ClearList）重新启动
        /// </summary>
        public async Task<bool> ReadRealTimeRefreshMonitorData(MON_CODE code = MON_CODE.NONE)
        {
            if (LoopMonitorCmdList.TryPeek(out CommandSerialPort cmd) && COM.IsLoopCommand(cmd))
            {
                return true;
            }
            await StopRealTimeRefreshMonitorData();
            return await ReadMonitorNumbers(code, Data.lstMonRefreshAlwaysNormalAddress.ToList(), true, LoopMonitorCmdList);
        }

        /// <summary>
        /// 停止实时刷新监视项的循环读取
        /// </summary>
        public async Task StopRealTimeRefreshMonitorData()
        {
            CommandSerialPort cmd;
            while (LoopMonitorCmdList.TryDequeue(out cmd))
            {
                await RemoveLoopCommand(cmd);
            }
        }


        #region Drive communication
        public async Task<bool> VersionRead(string Comment = "", CommunicationProtocol.CommandPriorityLevel level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.VersionRead((byte)Module, (byte)Axis, (byte)Prop, Comment, level);
            });
        }

        public async Task<bool> IDRead()
        {          
            return await Task.Run<bool>(() =>
            {
                return  COM.IDRead((byte)Module, (byte)Axis, (byte)Prop);
            });
        }

        public async Task<bool> SoftwareReset(SWR_CTRL swr_ctrl, SWR_CPU swr_cpu, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.SoftwareReset(swr_ctrl, swr_cpu, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// The ID database version is read through null-conditional links, so a null Data, Info or
        /// DbVersion sends null for it instead of throwing.
        /// </summary>
        public async Task<bool> IDWrite(ID_WR_CODE id_wr_code, int ID_NO, object data, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.IDWrite(id_wr_code, ID_NO, data, Data?.Info?.DbVersion?.IDDatabaseVersion, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// Only the motor brake selection varies. The dynamic brake is always sent as RELEASE and
        /// the three remaining outputs as INVALID.
        /// </summary>
        public async Task<bool> DO_CTRL(DO_SEL_MOTOR_BRAKE dO_SEL_MOTOR_BRAKE, CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.DigitalOutputControl(dO_SEL_MOTOR_BRAKE, DO_SEL_DYNAMIC_BRAKE.RELEASE, DO_SEL_CTL.INVALID, DO_SEL_CTL.INVALID, DO_SEL_CTL.INVALID, (byte)Module, (byte)Axis, (byte)Prop, "", Level);
            });
        }

        public async Task<bool> Connect(CONNECT_ID connect_id, CONNECT_REQ connect_req, bool isRecycle = false, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.Connect(connect_id, connect_req, isRecycle, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// Monitor requests always go out at Low priority with no comment.
        /// </summary>
        public async Task<CommandSerialPort> Monitor(MON_CODE mon_code, int mon_len, UInt16[] Nums, bool isCycleCMD = false)
        {
            // The request is sent only while GlobalToolKit.StopOperation is true. Otherwise a new,
            // empty CommandSerialPort is returned and nothing is sent.
            if (GlobalToolKit.StopOperation)
                return await Task.Run<CommandSerialPort>(() =>
                {
                    return COM.Monitor(mon_code, mon_len, Nums, isCycleCMD, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.Low);
                });
            return new CommandSerialPort();
        }

        public async Task<bool> EncoderOperation(ENCODER_CODE encoder_code, ENCODER_ID encoder_id, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.EncoderOperation(encoder_code, encoder_id, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> ServoCommand(SERVO_CODE servo_code, SERVO_SUBCODE servo_subCode, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.ServoCommand(servo_code, servo_subCode, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> AlarmHistoryRead(HIS_CODE his_code, bool isCycleCMD = false, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.AlarmHistoryRead(his_code, isCycleCMD, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// The comment and level arguments are not forwarded; only the three clear codes and the
        /// address bytes reach COM.
        /// </summary>
        public async Task<bool> AlarmHistoryClear(ALM_CLR_CODE hisErr, ALM_CLR_CODE detHisErr, ALM_CLR_CODE errNum, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.AlarmHistoryClear(hisErr, detHisErr, errNum, (byte)Module, (byte)Axis, (byte)Prop);
            });
        }

        public async Task<bool> ServoParamaterRead(PRM_RD_CODE prm_rd_code, int prm_rd_len, UInt16[] prm_rd_addrs, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.ServoParamaterRead(prm_rd_code, prm_rd_len, prm_rd_addrs, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// The priority level is forwarded, unlike in DebugRead and ObjectWrite.
        /// </summary>
        public async Task<bool> ServoParamaterWrite(PRM_WR_CODE prm_wr_code, int prm_addr, UInt32 prm_data, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.ServoParamaterWrite(prm_wr_code, prm_addr, prm_data, (byte)Module, (byte)Axis, 7, _Comment, Level);
            });
        }

        /// <summary>
        /// The returned list comes from the command's Tag, not from its bResult.
        /// </summary>
        public async Task<List<MechAnalysisParam>> ReadAnalyzeParam(List<MechAnalysisParam> analysisParams, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            CommandSerialPort cmdTmp = null;
            // cmdTmp is assigned inside the task and read after the await. The await ensures the
            // assignment has finished before the Tag check runs.
            var ret = await Task.Run(() =>
            {
                cmdTmp = COM.ReadAnalyzeParam(analysisParams, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
                return cmdTmp?.bResult;
            });
            // Returns null when COM returned no command or when the Tag is not a
            // List<MechAnalysisParam>.
            if (cmdTmp?.Tag is List<MechAnalysisParam> analysesParam)
                return analysesParam;
            return null;
        }

        public async Task<CommandSerialPort> TrialRun(TRIAL_RUN_RW rw, int num, int count, int value = 0, bool isRecycleCMD = false, string Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<CommandSerialPort>(() =>
            {
                return COM.TrialRun(rw, num, count, value, isRecycleCMD, (byte)Module, (byte)Axis, (byte)Prop, Comment, Level);
            });
        }

        /// <summary>
        /// Same request as TrialRun, but it runs on the caller's thread and blocks it until COM
        /// returns.
        /// </summary>
        public CommandSerialPort TrialRunSync(TRIAL_RUN_RW rw, int num, int count, int value, bool isRecycleCMD, string Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return COM.TrialRun(rw, num, count, value, isRecycleCMD, (byte)Module, (byte)Axis, (byte)Prop, Comment, Level);

        }

        public async Task<bool> WriteAnalyzeParam(MechAnalysisParam analysisParam, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.WriteAnalyzeParam(analysisParam, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> AlarmConfig(ALARM_CFG_RW rw, int ErrIndex, ALARM_CFG_RESETSTA ResetSta, UInt16 GroupNo, UInt16 IndexLen, bool isCycleCMD = false, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.AlarmConfig(rw, ErrIndex, ResetSta, GroupNo, IndexLen, isCycleCMD, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> AdcalRead(string NetType, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {

            return await Task.Run<bool>(() =>
            {
                return COM.AdcalRead(NetType, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// Like Monitor, the write is sent only while GlobalToolKit.StopOperation is true.
        /// Otherwise false is returned without contacting the drive.
        /// </summary>
        public async Task<bool> AdcalWrite(ADCAL_WR_SEL adcal_wr_sel, float adcal_data, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            if (GlobalToolKit.StopOperation)
                return await Task.Run<bool>(() =>
                {
                    return COM.AdcalWrite(adcal_wr_sel, adcal_data, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
                });
            return false;
        }

        public async Task<CommandSerialPort> MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW rw, int index, UInt16 len, UInt32 value, bool isCycleCMD = false, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run(() =>
            {
                return COM.MotorParameterEstimate(rw, index, len, value, isCycleCMD, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// The comment and level arguments are ignored: every debug read goes out with an empty
        /// comment at High priority. DebugWrite, ObjectRead, ObjectWrite and TraceConfigure behave
        /// the same way.
        /// </summary>
        public async Task<bool> DebugRead(uint[] addrs, UInt16[] datLen, bool clear = true, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.DebugRead(addrs, datLen, clear, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        public async Task<bool> DebugWrite(UInt32 data_addr, UInt64 data_wr, DEBUG_DATA_TYPE data_type, CPU cpu, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.DebugWrite(data_addr, data_wr, data_type, cpu, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        /// <summary>
        /// Every trace setting is passed through unchanged. Unlike TraceConfigureEx, this overload
        /// does not update CurrTraceCfg.
        /// </summary>
        public async Task<bool> TraceConfigure(int sampleTime, int chanQty, int chanLen, OUT_MODE outMode, TRIG_BITMODE trigBitMode, int trigChan,
            int trigBit, TRIG_MODE trigMode, double trigLevel, int trigPos, int cpuBit, UInt16[] datSel, uint[] addrs, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.TraceConfigure(sampleTime, chanQty, chanLen, outMode, trigBitMode, trigChan,
                    trigBit, trigMode, trigLevel, trigPos, cpuBit, datSel, addrs, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        public async Task<bool> TraceConfigureEx(DataTraceConfig _cfg, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            // CurrTraceCfg is replaced before the request is sent. It therefore holds the new
            // configuration even if the drive rejects it.
            CurrTraceCfg = _cfg;
            return await Task.Run(() =>
            {
                return COM.TraceConfigureEx(_cfg, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> TraceStart(START_CODE trace_start, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.TraceStart(trace_start, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> BlockDataRead(BLOCK_CODE block_code, BLOCK_SUBCODE block_subCode, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.BlockDataRead(block_code, block_subCode, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> ObjectRead(int index, int subIndex, int len, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.ObjectRead(index, subIndex, len, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        /// <summary>
        /// Unlike ObjectRead, this forwards the caller's comment and priority level.
        /// </summary>
        public async Task<bool> ObjectReadEx(int index, int subIndex, int len, int Num, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.ObjectReadEx(index, subIndex, len, Num, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> ObjectWrite(int obj_Index, int obj_subIndex, int obj_len, uint obj_data, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.ObjectWrite(obj_Index, obj_subIndex, obj_len, obj_data, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        /// <summary>
        /// The default priority is Low here and in Fault_StatisticsRead, where most other wrappers
        /// default to High.
        /// </summary>
        public async Task<bool> PDO_ObjectRead(UInt16 num, OBJ_READ isTxPDO, OBJ_TYPE isPDO, uint[] obj_data, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.Low)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.PDO_ObjectRead(num, isTxPDO, isPDO, obj_data, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> Fault_StatisticsRead(UInt16 START_ALM_NO, UInt16 ALM_LEN, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.Low)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.FaultStatisticsRead(START_ALM_NO, ALM_LEN, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<bool> EepromReadOrWrite(EVM_CODE evm_code, UInt16 evm_addr = 0, UInt16 evm_data_wr0 = 0, UInt16 wvm_data_wr1 = 0, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<bool>(() =>
            {
                return COM.EepromReadOrWrite(evm_code, evm_addr, evm_data_wr0, wvm_data_wr1, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        public async Task<CommandSerialPort> ParamIdentify(SYSTEM_PRM_IDENTIFY_RW rw, int index, int indexLen, UInt32 writeData = 0, bool isCycleCMD = false, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run(() =>
            {
                return COM.ParamIdentify(rw, index, indexLen, writeData, isCycleCMD, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
            });
        }

        /// <summary>
        /// Only the programming code and the address bytes are sent. The comment and level
        /// arguments are not forwarded, and Search below behaves the same way.
        /// </summary>
        public async Task<bool> FirmwareBurn(FW_PRG_CODE fw_prg_code, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run(() =>
            {
                return COM.FirmwareBurn(fw_prg_code, (byte)Module, (byte)Axis, (byte)Prop);
            });
        }

        public async Task<bool> Search(SEARCH_CODE code, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run(() =>
            {
                return COM.Search(code, (byte)Module, (byte)Axis, (byte)Prop);
            });
        }

        /// <summary>
        /// Returns COM's object array as is, with no check of its length or contents.
        /// </summary>
        public async Task<object[]> FaultTraceConfiguer(CFG_RW cfg_rw, UInt16 sampletime, UInt16[] chansels, UInt32[] ChanAddr, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            return await Task.Run<object[]>(() =>
            {
                var d = COM.FaultTraceConfiguer(cfg_rw, sampletime, chansels, ChanAddr, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
                return d;
            });
        }

        #endregion


        /// <summary>
        /// Detaches the error, data and raw-data handlers that Subscription attached.
        /// </summary>
        public void Dispose()
        {
            COM.ErrorEvent -= ErrorHandleFunc;
            COM.EventData -= EventHandleDataFunc;
            COM.SendRawDataEvent -= SendRawDataEventHandleFunc;
            COM.RecvRawDataEvent -= RecvRawDataEventHandleFunc;

            // Needed because the class declares a finalizer. This keeps the disposed object off
            // the finalization queue.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// These properties pass COM's connection state and queue counts straight through, with no
        /// locking or caching of their own.
        /// </summary>
        public bool IsOpen
        {
            get => COM.IsConnected;
        }

        public bool IsTimeouted
        {
            get => COM.IsTimeOut;
        }
        
        public int Remaining
        {
            get => COM.RemainingTotalAmount;
        }

        public int RemainingHigh
        {
            get => COM.RemainingHighAmount;
        }
        public int RemainingNormal
        {
            get => COM.RemainingNormalAmount;
        }


        public async Task<bool> OpenCOM(string name)
        {
            SetReadTimeOut(GlobalToolKit.SysConfig.ReadTimeOut);
            return await COM.Open(name);
        }
        /// <summary>
        /// A successful close sets CommOK to false. A failed close leaves CommOK true.
        /// </summary>
        public async Task<bool> CloseCOM(bool isDeviceRemove = false)
        {
            bool ret = await COM.Close(isDeviceRemove);
            CommOK = !ret;
            return ret;
        }
        public string PortName
        {
            // Null-conditional access returns null when COM or its port object is null. PortNumber
            // below has no such guard.
            get => COM?._COM?.PortName;
        }
        public int PortNumber
        {
            get => COM.PortNumber;
        }

        public void SetReadTimeOut(int v)
        {
            COM.SetReadTimeout(v);
        }

        public event USBInsertEventHandle USBInsertEvent;
        public event USBRemoveEventHandle USBRemoveEvent;
        public event TryRunEventHandle TryRunEvent;
        public event MechanicalAnalysisHandle MechanicalAnalysisEvent;

        /// <summary>
        /// C# multicast events keep each += separately, so calling this twice makes every event run
        /// its handler twice. Each UnSubscription removes only one of those attachments.
        /// </summary>
        public void Subscription()
        {
            COM.ErrorEvent += ErrorHandleFunc;  
            COM.EventData += EventHandleDataFunc;
            COM.SendRawDataEvent += SendRawDataEventHandleFunc;
            COM.RecvRawDataEvent += RecvRawDataEventHandleFunc;
        }

        public void UnSubscription()
        {
            COM.ErrorEvent -= ErrorHandleFunc;
            COM.EventData -= EventHandleDataFunc;
            COM.SendRawDataEvent -= SendRawDataEventHandleFunc;
            COM.RecvRawDataEvent -= RecvRawDataEventHandleFunc;
        }

        /// <summary>
        /// As an async void handler, an exception inside the task cannot reach the code that raised
        /// the event. The task only filters by axis and stores the hex text on LogCOM.Tx and the data
        /// words in LogParm.
        /// </summary>
        private async void SendRawDataEventHandleFunc(byte AxisNo , string data)
        {
            await Task.Run(()=> 
            {
                // Raw frames for other axes are ignored. Axis must be in the byte range 0–255 for
                // any frame to be stored.
                if (Axis != AxisNo)
                    return;
                LogCOM.Tx.HexData = data;
                LogParm = HexToWords(data, 8);
            });
        }


        private async void ErrorHandleFunc(byte AxisNo, string data)
        {
            await Task.Run(() =>
            {
                // Errors addressed to 0xff pass for every instance. For example, with Axis 3,
                // errors for axis 3 or 0xff are logged and errors for axis 4 are dropped.
                if (Axis != AxisNo && AxisNo != 0xff)
                    return;
                Logger.Error(string.Format("Error Axis({0}):{1}", AxisNo, data));
                // The engine's error text begins with the command's name.
                listCmds.Find(c => data.StartsWith(c.Command + " "))?.UpdateRxd(null, LogCOM.ResponseTime, data);
            });                 
        }


        /// <summary>
        /// Mirrors SendRawDataEventHandleFunc for received frames and writes the hex text to
        /// LogCOM.Rx and the payload words to LogData.
        /// </summary>
        private async void RecvRawDataEventHandleFunc(byte AxisNo, string data)
        {
            await Task.Run(() =>
            {
                if (Axis != AxisNo)
                    return;
                LogCOM.Rx.HexData = data;
                LogData = HexToWords(data, 12);
            });
        }

        /// <summary>
        /// 帧的十六进制文本中从offset起到CRC之前的16位字
        /// </summary>
        private static List<object> HexToWords(string hex, int offset)
        {
            byte[] frame = hex.Split(' ').Select(h => Convert.ToByte(h, 16)).ToArray();
            List<object> words = new List<object>();
            for (int i = offset; i + 1 < frame.Length - 4; i += 2)
            {
                words.Add(BitConverter.ToUInt16(frame, i));
            }
            return words;
        }
    }
}
