/*
 * Holds state shared by the UI and the per-port monitoring workers, and the routines that bring a
 * connected DorveDor drive object online and keep it polled. Initialization reads version and ID
 * first. When the drive is new or a reload is forced, DorveDor_ReLoadDB picks a database file by
 * model and firmware branch through SetDBFile, then fills the drive's lookup tables from versioned
 * tables, falling back to the highest or a default version. StartThreadPro queues one pool worker
 * per serial port, and each ThreadProc walks that port's axes: it re-initializes flagged drives,
 * refreshes real-time monitor data and re-reads alarm history when the fault counter changes.
 * ExitThreadPro stops the workers and the main window's SoftReset pauses them; Main must be set
 * before any of this touches dic_CDX.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using DorveDor;
using static DorveDor.Database;
using static DorveDor.Enums;
using static DorveDor.Property;
using NLog;

namespace DriveMaster
{
    public static class Global
    {
        /// <summary>
        /// 主窗口
        /// </summary>
        public static MainWindow Main;

        #region 全局变量

        /// <summary>
        /// 用户权限
        /// </summary>
        public static int FunUser = 0;

        /// <summary>
        /// 产品版本
        /// </summary>
        public const string defVer = "V1.0.0.0";

        /// <summary>
        /// Starts true and is only ever set to false, by DorveDor_ReLoadDB when a drive uses bus
        /// letter "U". The private setter means nothing outside this class can turn it back on, so
        /// a single such drive clears it for the rest of the process.
        /// </summary>
        public static bool ObjectDictionaryValid { get; private set; } = true;

        /// <summary>
        /// make read ok object dictionary first 
        /// </summary>
        public static Semaphore readRealTime = new Semaphore(1, 1);

        /// <summary>
        /// Registry of ports that already have a monitoring worker, keyed by port number.
        /// StartThreadPro always stores false as the value, so only the presence of a key matters
        /// there.
        /// </summary>
        public static ConcurrentDictionary<int, bool> pairs = new ConcurrentDictionary<int, bool>();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Binary semaphore that serializes StartThreadPro, so two concurrent calls cannot both see
        /// a port as missing and each queue a worker for it.
        /// </summary>
        private static volatile Semaphore lockerPairs = new Semaphore(1, 1);

        public static UserAuthority gUser = new UserAuthority();

        public static OperationLock gOperLock = new OperationLock();

        /// <summary>
        /// thread has started
        /// </summary>
        public static bool isThreadHasStart;

        #region threadpro control

        /// <summary>
        /// 多端口数据访问，所以添加此锁，在退出线程时得到确认，否则会出异常
        /// 供程序普通监视用,让监视线程正常退出
        /// </summary>
        private static bool _ExitThreadPro = false;

        //对标识的操作放在一个对象从属的线程同步块中
        private static object _ExitLocker = new object();

        /// <summary>
        /// Every read and write goes through _ExitLocker, so a worker sees the value the UI thread
        /// set. Setting it true ends each ThreadProc at its next check, which happens before every
        /// axis, after the current axis's 150 ms pause.
        /// </summary>
        public static bool ExitThreadPro
        {
            get { lock (_ExitLocker) { return _ExitThreadPro; } }
            set { lock (_ExitLocker) { _ExitThreadPro = value; } }
        }

        #endregion

        #endregion

        /// <summary>
        /// Forwards the text to NLog at Info level through this class's logger.
        /// </summary>
        public static void Log(string desc)
        {
            Logger.Info(desc);
        }

        public static void ShowMsgbox(DorveDor _cdx)
        {
        }

        /// <summary>
        /// 产品初始化对象
        /// </summary>
        /// <param name="_cdx">需要初始化的对象</param>
        /// <param name="nCode">1为强制重新加载数据库并读取数据</param>
        /// <returns>成功或失败</returns>
        public static async Task<bool> DorveDor_InitAsync(DorveDor _cdx, int nCode)
        {
            // Holds the latest step's result and is what the method returns. In the reload path
            // the last assignment is the monitor-data read, so that read's success decides the
            // return value. Otherwise it is the version read's true.
            bool sta = false;
            if (_cdx == null)
            {
                // A null drive object is reported to the user and answered with false before any
                // communication is attempted.
                MessageBox.Show("创建线程失败");
                return sta;
            }
            // Version is read first at high priority. A failed read ends initialization with
            // false, and no later step, including reboot-flag handling, runs.
            sta = await _cdx.VersionRead("", CommunicationProtocol.CommandPriorityLevel.High);

            if (sta)
            {
                sta = true;
            }
            else
                return false;
            // A full reload runs when forced with nCode 1, or when the serial number in the
            // drive's ID data differs from the stored SN. For example, stored SN "A" and ID serial
            // "B" trigger the reload even with nCode 0.
            if (nCode == 1 || _cdx.Data.Info.ID.SerialNumber.Value != _cdx.SN)
            {
                // The database tables are rebuilt before the reads below. TrialRun uses
                // TryRun.Count, and the parameter and monitor lists come from the reloaded tables.
                // Version and ID are then read again against the new database.
                sta = await DorveDor_ReLoadDB(_cdx);
                sta = await _cdx.VersionRead("", CommunicationProtocol.CommandPriorityLevel.High);
                if (!sta)
                {
                }

                sta = await _cdx.IDRead();
                if (!sta)
                {
                }

                // Applies the saved monitor unit choices from the XML config. It needs Mon filled
                // by the reload and the device name filled by IDRead.
                LoadMonitorUnitSel(_cdx);

                /// 读伺服物理参数数据 
                sta = await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO);
                if (!sta)
                {
                }
                /// 读监视数据
                sta = await _cdx.ReadAllMonitorData(MON_CODE.NONE);
                await _cdx.ReadAllMonitorData(MON_CODE.NONE);
                if (!sta)
                {
                }

                /// 读试运行参数
                CommandSerialPort cmdSta = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, _cdx.Data.TryRun.Count, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                if (cmdSta?.bResult != true)
                {
                }
                // InitState is checked only when the specific-monitor address table lists it. The
                // original value of the monitor with that number is shifted right by 16, keeping
                // only its upper half-word. A result of 2562 or more triggers a second read of all
                // servo parameters.
                if (_cdx.Data.dicSpecificMonitorAddr.ContainsKey("InitState"))
                {
                    uint InitValue = _cdx.Data.Mon.Find(m => m.Number == _cdx.Data.dicSpecificMonitorAddr["InitState"]).OriginalValue >> 16;

                    if (InitValue >= 2562)
                    {
                        if (!await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO))
                        {
                        }
                    }

                }

                //读完数据后，将mechFeatureAnalysisSwitch关闭
                MechAnalysisParam mechFeatureAnalysisSwitch = _cdx.Data.MAParam.Find(_Par => _Par.Num == 0);
                // Analysis parameter number 0 is set to 0 locally and written to the drive. When
                // MAParam holds no such entry, nothing is sent.
                if (mechFeatureAnalysisSwitch != null)
                {
                    mechFeatureAnalysisSwitch.LocalValue = 0;
                    await _cdx.WriteAnalyzeParam(mechFeatureAnalysisSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
                }
            }

            ///如果需要清零重启标志位，放在最后一起实现
            if (_cdx.Data.MonSta.SysInter.Reboot == Monitor_SysInterSta.REBOOT.系统上电或软复位)
            {
                // After a forced reload (nCode 1) this method leaves the reboot flag alone.
                // Otherwise it clears the flag only when every axis on the same port reports the
                // power-up/soft-reset state. For example, a port with three axes where two report
                // it gives cntHasReboot 2 of 3, so nothing is cleared and isNeedShow is not set.
                if (nCode != 1)
                {
                    int cntHasReboot = 0;

                    foreach (var item in Main.dic_CDX[_cdx.PortNumber])
                    {
                        // Each axis's reboot state is logged while counting, and again after its
                        // flag is cleared, so the log shows both states per axis.
                        Logger.Info($"DorveDor_InitAsync:COM:{item.Value.PortNumber},Axis:{item.Value.Axis},Reboot:{item.Value.Data.MonSta.SysInter.Reboot}");
                        if (item.Value.Data.MonSta.SysInter.Reboot == Monitor_SysInterSta.REBOOT.系统上电或软复位)
                        {
                            cntHasReboot++;
                        }
                    }
                    if (cntHasReboot == Main.dic_CDX[_cdx.PortNumber].Count)
                    {
                        foreach (var item in Main.dic_CDX[_cdx.PortNumber])
                        {
                            await ClearRepowerOrSoftResetFlag(item.Value);
                            Logger.Info($"DorveDor_InitAsync:COM:{item.Value.PortNumber},Axis:{item.Value.Axis},Reboot:{item.Value.Data.MonSta.SysInter.Reboot}");
                        }
                        // Raised only after every axis on the port has had its flag cleared.
                        Main.isNeedShow = true;
                    }
                }
            }

            return sta;
        }

        public static void StartThreadPro()
        {
            // The whole scan of dic_CDX runs under lockerPairs, so the check-then-add on pairs is
            // atomic with respect to other StartThreadPro calls.
            lockerPairs.WaitOne();
            foreach (var dic in Main.dic_CDX)
            {
                // Ports already in pairs are skipped, so calling this again after new ports appear
                // starts workers only for the new ones. Each worker gets its port number, boxed,
                // as the state object.
                if (!pairs.ContainsKey(dic.Key))
                {
                    bool haveAdded = false;
                    do
                    {
                        haveAdded = pairs.TryAdd(dic.Key, false);
                    } while (!haveAdded);

                    //线程池开始监视
                    ThreadPool.QueueUserWorkItem(ThreadProc, dic.Key);
                }
            }
            lockerPairs.Release();
        }
        /// <summary>
        /// 线程池一个端口分配一个线程
        /// 监视线程需要一直跑，直到窗口关闭
        /// </summary>
        /// <param name="PortNumber">端口</param>
        private static async void ThreadProc(object PortNumber)
        {

            // sta is reused for each command's success. UpdateOneTimeOK keeps the last
            // active-refresh result.
            bool sta = false;
            bool UpdateOneTimeOK = false;
            int tick = Environment.TickCount;
            try
            {
                // Loops until ExitThreadPro is set. The flag is also rechecked before each axis,
                // so shutdown does not wait for a full pass over the port.
                while (!ExitThreadPro)
                {
                    // While the main window reports a soft reset, the worker idles in 5 ms steps
                    // and sends nothing to the drives.
                    if (SoftResetOK)
                    {
                        await Task.Delay(5);
                    }
                    else
                    {
                        // The boxed state object is turned back into the port number through its
                        // string form.
                        int portNum = int.Parse(PortNumber.ToString());
                        if (Main?.dic_CDX?.Count < 1)
                            continue;
                        // The axis keys are copied to an array, so axes added during the pass are
                        // not visited until the next pass. Removed axes are skipped by the check
                        // below.
                        int[] keyArr = Main.dic_CDX[portNum].Keys.ToArray();
                        for (int i = 0; i < keyArr.Length; i++)
                        {
                            // Skips an axis whose key has left this port's map since the snapshot.
                            // The exit check that follows lets shutdown happen between axes.
                            if (Main.dic_CDX.Count > 0 && Main.dic_CDX.ContainsKey(portNum) && !Main.dic_CDX[portNum].ContainsKey(keyArr[i]))
                            {
                                continue;
                            }
                            if (ExitThreadPro)
                                break;
                            DorveDor _cdx = (Main.dic_CDX[portNum])[keyArr[i]];
                            try
                            {
                                // Closed drives get no traffic, but still pass through the finally
                                // block, which logs them and waits 150 ms.
                                if (_cdx.IsOpen)
                                {
                                    #region 由软复位中断的，需要重新读取部分数据（通信参数、监视数据）

                                    // IsDeviceInit marks a drive that must be brought back after a
                                    // soft reset. It is reconnected over USB, its ID is re-read
                                    // and a forced full initialization runs. The flag is cleared
                                    // only when that succeeds, so a failure at any step is retried
                                    // on the next pass.
                                    if (_cdx.IsDeviceInit)
                                    {
                                        sta = await _cdx.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                        if (!sta)
                                        {
                                            // A continue inside the try still runs the finally
                                            // block, so a failed connect costs the same 150 ms as
                                            // a normal poll.
                                            continue;
                                        }
                                        sta = await _cdx.IDRead();
                                        if (!sta)
                                        {
                                            continue;
                                        }

                                        if (await DorveDor_InitAsync(_cdx, 1))
                                        {
                                            _cdx.IsDeviceInit = false;
                                        }
                                    }
                                    #endregion

                                    #region 监视相关
                                    else
                                    {
                                        // While automatic reading is paused, the real-time refresh
                                        // is stopped again on every pass, and nothing else is read
                                        // for this axis.
                                        if (_cdx.PauseAutoRead)
                                        {
                                            await _cdx.StopRealTimeRefreshMonitorData();
                                            continue;
                                        }
                                        //实时刷新的监视项（状态栏、伺服状态、故障次数）循环读取
                                        await _cdx.ReadRealTimeRefreshMonitorData(MON_CODE.NONE);
                                        // Only when the port carries more than one axis is the
                                        // initialization status watched. The shadow copy catches a
                                        // change to 0 from any other value and triggers one active
                                        // refresh read. For example, shadow 3 and current 0 reads
                                        // once and stores 0; on the next pass, shadow 0 and
                                        // current 0 read nothing.
                                        if (Main.dic_CDX[_cdx.PortNumber].Count > 1)
                                        {
                                            if (_cdx.Data.MonSta.SysInit.Value == 0 && _cdx.MonStaSysInitShadow != _cdx.Data.MonSta.SysInit.Value)
                                            {
                                                UpdateOneTimeOK = await _cdx.ReadActiveRefreshMonitorData(MON_CODE.NONE);
                                                _cdx.MonStaSysInitShadow = _cdx.Data.MonSta.SysInit.Value;
                                            }
                                            else
                                            {
                                                _cdx.MonStaSysInitShadow = _cdx.Data.MonSta.SysInit.Value;
                                            }
                                        }

                                        #region 报警故障信息
                                        /// <summary>
                                        /// 处理故障信息 
                                        /// </summary>
                                        if (_cdx.Data.Mon.Count > 0 && (_cdx.FaultCount != (ushort)_cdx.Data.Mon[9].Value || _cdx.ResetFlag))
                                        {
                                            //报警设置信息
                                            sta = await _cdx.AlarmConfig(ALARM_CFG_RW.READ, 1, ALARM_CFG_RESETSTA.不可复位故障, 0, (ushort)(_cdx.Data.Error.Count - 1), false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                            //报警发生详细历史
                                            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_DET_HIS_FAULT, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                            //报警历史
                                            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_HIS_ALARM, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                            //故障历史
                                            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_HIS_FAULT, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                            //当前故障
                                            sta = await _cdx.AlarmHistoryRead(HIS_CODE.READ_CUR_FAULT, false, "", CommunicationProtocol.CommandPriorityLevel.High);
                                            // The alarm block above runs when the monitor entry at
                                            // index 9 differs from the cached FaultCount, or when
                                            // ResetFlag is set. After it reads alarm
                                            // configuration, detailed history, alarm and fault
                                            // histories and current faults, the counter is cached
                                            // and ResetFlag cleared, so the reads happen once per
                                            // change. For example, cached 4 and monitor 5 cause
                                            // one round of reads, after which both are 5.
                                            _cdx.FaultCount = (ushort)_cdx.Data.Mon[9].Value;
                                            _cdx.ResetFlag = false;
                                            // IsFault is set after every such round, including one
                                            // started only by ResetFlag.
                                            _cdx.IsFault = true;
                                        }
                                        #endregion

                                    }
                                    #endregion
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error on one axis is logged with its stack trace, and the
                                // loop moves on to the next axis.
                                Logger.Info($"ThreadProc:COM:{PortNumber},{ex.StackTrace}");
                            }
                            finally
                            {
                                // Runs for every axis, including skipped and failed ones, and logs
                                // any closed drive on each pass. It then blocks the worker thread
                                // for 150 ms, so a port with four axes takes at least 600 ms per
                                // sweep plus command time.
                                if (_cdx.IsOpen.Equals(false))
                                {
                                    Logger.Info($"CheckReceiveData:COM:{_cdx.PortNumber},Axis:{_cdx.Axis},CommOK:false");
                                }
                                //1毫秒10台驱动器需要6毫秒
                                Task.Delay(150).Wait();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-axis handler ends this port's worker after a
                // message box. Nothing in this class removes the port from pairs, so
                // StartThreadPro does not queue a replacement for it.
                MessageBox.Show("ThreadProc:" + ex.StackTrace, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 软复位等待期间（MainWindow.SoftReset）监视线程暂停
        /// </summary>
        public static bool SoftResetOK => Main?.SoftReset == true;

        /// <summary>
        /// 产品初始化相关,初始化读取参数只是为了值的传承，无实际意义
        /// </summary>
        /// <param name="_cdx"></param>
        public static async void DorveDor_InitEx(DorveDor _cdx)
        {
            // Null or closed drives return at once. The method is async void, so callers cannot
            // await it or catch its exceptions, and its reads keep running after the caller moves
            // on.
            if (_cdx == null) return;

            if (!_cdx.IsOpen) { return; }
            int tick = Environment.TickCount;

            /// 读伺服物理参数数据 
            bool sta = await _cdx.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO);
            if (!sta) { }
            Logger.Info("Read All Servo Parameter, " + _cdx.LastRxStatus);
            /// 读监视数据
            sta = await _cdx.ReadAllMonitorData(MON_CODE.NONE);
            Logger.Info("Read All Monitor Data, " + _cdx.LastRxStatus);
            /// 读试运行参数
            CommandSerialPort cmdSta = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, _cdx.Data.TryRun.Count, 0, false, "", CommunicationProtocol.CommandPriorityLevel.High);
            Logger.Info("Read All Trial Run Parameter, " + _cdx.LastRxStatus);
            /// 读厂内测试参数
            sta = await _cdx.TestRead(0, _cdx.Data.Test.Count);
            Logger.Info("Read All Prod Test Parameter, " + _cdx.LastRxStatus);
            /// ADC校正可读写参数
            sta = await _cdx.AdcalRead(_cdx.dbName);
            Logger.Info("Read ADC Parameter, " + _cdx.LastRxStatus);

            //读完数据后，将mechFeatureAnalysisSwitch关闭
            MechAnalysisParam mechFeatureAnalysisSwitch = _cdx.Data.MAParam.Find(_Par => _Par.Num == 0);
            // Switch parameter 0 is zeroed and written back, the same final step as in a full
            // initialization.
            if (mechFeatureAnalysisSwitch != null)
            {
                mechFeatureAnalysisSwitch.LocalValue = 0;
                await _cdx.WriteAnalyzeParam(mechFeatureAnalysisSwitch, "", CommunicationProtocol.CommandPriorityLevel.High);
            }

        }

        /// <summary>
        /// 重进该程序，防止重新插拔导致的监视对象软复位
        /// </summary>
        /// <param name="_cdx"></param>
        public static async Task<bool> DorveDor_ReConnect(DorveDor _cdx)
        {
            // Null gives false without any communication.
            if (_cdx == null)
            {
                return false;
            }
            bool sta = false;
            /// 连接驱动器
            sta = await _cdx.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, false, "", CommunicationProtocol.CommandPriorityLevel.High);
            Logger.Info("Connect, " + _cdx.LastRxStatus);
            if (!sta) { return false; }
            // Drives whose database name contains "7L" wait 2 seconds before the ID read.
            // Thread.Sleep blocks the calling thread, not just this task.
            if (_cdx.dbName.Contains("7L"))
            {
                Thread.Sleep(2000);
            }
            /// 读取驱动器ID，判断是否为同一台驱动器
            sta = await _cdx.IDRead();
            Logger.Info("Read ID Info, " + _cdx.LastRxStatus);

            if (!sta) { return false; }

            // The serial number decides the path. The same unit only has its version and monitor
            // data refreshed, with its reboot flag cleared if set. A different unit goes through
            // DorveDor_InitEx, which is not awaited, so true is returned before those reads
            // finish.
            if (_cdx.Data.Info.ID.SerialNumber.Value == _cdx.SN)
            {
                // The version read's result is overwritten by the monitor read, so only the
                // monitor read can make this branch return false.
                sta = await _cdx.VersionRead("", CommunicationProtocol.CommandPriorityLevel.High);
                Logger.Info("Read Ver Info, " + _cdx.LastRxStatus);
                sta = await _cdx.ReadAllMonitorData(MON_CODE.NONE);
                Logger.Info("Read All Monitor Data, " + _cdx.LastRxStatus);
                if (!sta) { return false; }
                if (_cdx.Data.MonSta.SysInter.Reboot == Monitor_SysInterSta.REBOOT.系统上电或软复位)
                {
                    await ClearRepowerOrSoftResetFlag(_cdx);
                }
            }
            else
            {
                DorveDor_InitEx(_cdx);
            }
            // Reaching here means connect and ID read succeeded. The reads started for a different
            // unit are not reflected in the result.
            return true;
        }

        /// <summary>
        /// Sets dbFile from a numeric model index. It then reloads only the object dictionary,
        /// servo parameter and monitor property lists, each from the highest-version table of its
        /// suffix. These paths are relative, unlike SetDBFile, which prefixes the application base
        /// directory. An index outside 0–9 keeps the current dbFile.
        /// </summary>
        public static void DistinguishSetDBFile(int type, DorveDor _cdx)
        {
            string tName;
            switch (type)
            {
                /// CDS7S
                case 0:
                    _cdx.dbFile = GlobalToolKit.Language;
                    break;
                /// CDX7A
                case 1:
                    _cdx.dbFile = @"db\CDRA_E_cn_B0200.db";
                    break;
                //CDX7A B03
                case 2:
                    _cdx.dbFile = @"db\CDRA_E_cn_B0300.db";
                    break;
                /// CDR7D
                case 3:
                    _cdx.dbFile = GlobalToolKit.LanguageCDRD;
                    break;
                /// CDRD定制编号C01
                case 4:
                    _cdx.dbFile = @"db\CDRD_E_cn_C01.db";
                    break;
                //CDR7D B01
                case 5:
                    _cdx.dbFile = @"db\CDRD_E_cn_B0100.db";
                    break;
                case 6:
                    _cdx.dbFile = @"db\CDRD_E_cn_B0200.db";
                    break;
                case 7:
                    // The language comes from the UI culture. A lowercase name containing "en",
                    // such as "en-us", gives "db\CDRD_E_en_B0300.db"; anything else, such as
                    // "zh-cn", gives the cn file.
                    string cul = System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower();
                    _cdx.dbFile = "db\\CDRD_E_" + (cul.Contains("en") ? "en" : "cn") + "_B0300.db";
                    break;
                case 8:
                    _cdx.dbFile = @"db\CDLD_E_cn_E.db";
                    break;
                case 9:
                    _cdx.dbFile = @"db\CDLD_E_cn_P.db";
                    break;
                default:
                    {
                        break;
                    }
            }
            // The lists are filled through ref, so the drive's own Obj, Svr and Mon fields receive
            // the loaded data.
            tName = Database_GetMaxVerTableName(_cdx, "_Prop_ObjDic");
            Database_GetObjectProp(_cdx, tName, ref _cdx.Data.Obj, true);
            /// 标准伺服参数数据
            tName = Database_GetMaxVerTableName(_cdx, "_Prop_SvrPrm");
            Database_GetSvrParamProp(_cdx, tName, ref _cdx.Data.Svr, true);
            /// 标准监视数据
            tName = Database_GetMaxVerTableName(_cdx, "_Prop_Monitor");
            Database_GetMonitorProp(_cdx, tName, ref _cdx.Data.Mon);
        }

        /// <summary>
        /// Chooses the database file for a drive from its reported device type, device name and
        /// firmware branch, and also sets BusWay. It returns false with msg filled when the model
        /// is not accepted. For example, device type "CDRD-x-y-C1" gives model "CDRD" and BusWay
        /// "C", and branch 5 then selects CDRD_E_cn_B0200.db under the base directory.
        /// </summary>
        public static bool SetDBFile(DorveDor _cdx, ref string msg)
        {
            string[] strArr = null;
            string tmpModel = "";
            bool isOK = false;
            if (_cdx.Data.Info.Connection.DeviceType != null)
            {
                // Trailing NUL characters and whitespace are trimmed before splitting on '-'. The
                // first part is the model, and the first letter of a fourth part, when there is
                // one, becomes BusWay. A null device type leaves tmpModel empty and BusWay at its
                // previous value.
                strArr = _cdx.Data.Info.Connection.DeviceType?.Trim('\0').Trim().Split('-');
                tmpModel = strArr[0];
                if (strArr.Length >= 4)
                {
                    _cdx.BusWay = strArr[3].Substring(0, 1);
                }
            }


            // Any bus letter other than E, U, C or P, including null or empty, falls back to "E".
            if (_cdx.BusWay != "E" && _cdx.BusWay != "U" && _cdx.BusWay != "C" && _cdx.BusWay != "P")
            {
                _cdx.BusWay = "E";
            }

            // These first checks compare the model exactly. The CDRA, CDLD and CDRD checks below
            // use Contains on the model or the device name, so their order matters: a device name
            // containing both "RA" and "RD" is treated as CDRA.
            if (tmpModel == "CDS7X")
            {
                _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDS7S_E_cn.db";
            }
            else if (tmpModel == "CDS7L" || tmpModel == "CDS7S" || tmpModel == "CDS7F" || tmpModel == "CCR")
            {
                // Builds the file name from model and bus letter; for example, model "CDS7L" with
                // BusWay "U" gives "db\CDS7L_U_cn.db".
                _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\" + tmpModel + "_" + _cdx.BusWay + "_cn.db";
            }
            /// 驱动器型号包含，CDRA
            else if (tmpModel.Contains("CDRA") || (_cdx.Data.Info.Connection.DeviceName != null && _cdx.Data.Info.Connection.DeviceName.Contains("RA")))
            {
                _cdx.isCurDeviceCDRA = true;
                // Branches 3 and 2 each pick their own file. Any other branch uses the file named
                // by GlobalToolKit.Language under the base directory.
                if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 3)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn_B0300.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 2)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRA_E_cn_B0200.db";
                }
                else
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + GlobalToolKit.Language;
                isOK = true;
            }
            else if (tmpModel.Contains("CDLD") || (_cdx.Data.Info.Connection.DeviceName != null && _cdx.Data.Info.Connection.DeviceName.Contains("LD")))
            {
                // Only branches 0 and 1 assign a file. Any other branch keeps the previous dbFile
                // but still counts as supported.
                switch (_cdx.Data.Info.Connection.FirmwareBranchNumber)
                {
                    case 0:
                        _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDLD_E_cn_E.db";
                        break;
                    case 1:
                        _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDLD_E_cn_P.db";
                        break;
                }
                isOK = true;
            }
            /// 驱动器型号包含，CDRD
            else if (tmpModel.Contains("CDRD") || (_cdx.Data.Info.Connection.DeviceName != null && _cdx.Data.Info.Connection.DeviceName.Contains("RD")))
            {
                // Branches 4 to 11 map to fixed files, and branches 6 and 10 switch to the en file
                // when GlobalToolKit.LanguageCDRD contains "en". The custom number "C01" is
                // considered only when the branch is none of these, and builds the file from the
                // model. Anything else uses LanguageCDRD.
                if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 4)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0100.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 5)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0200.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 6)
                {
                    if (GlobalToolKit.LanguageCDRD.Contains("en"))
                        _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_en_B0300.db";
                    else
                        _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0300.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 7)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0400.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 8)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0500.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 9)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0600.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 10)
                {
                    if (GlobalToolKit.LanguageCDRD.Contains("en"))
                        _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_en_B0700.db";
                    else
                        _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0700.db";
                }
                else if (_cdx.Data.Info.Connection.FirmwareBranchNumber == 11)
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDRD_E_cn_B0301.db";
                }
                else if (_cdx.Data.Info.Connection.CustomNumber == "C01")
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\" + tmpModel + "_E_cn_C01.db";
                }
                else
                {
                    _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + GlobalToolKit.LanguageCDRD;
                }
                isOK = true;
            }
            else
            {
                /// 其他型号驱动器，目前把他当做CDS7S型使用
                _cdx.dbFile = AppDomain.CurrentDomain.BaseDirectory + "db\\CDS7S_" + _cdx.BusWay;
                // Unknown models are handled as CDS7S. The base name takes the bus letter plus a
                // suffix chosen from the UI culture, so "en-US" with BusWay "E" gives
                // "db\CDS7S_E_en.db". tmpModel is renamed so msg reports CDS7S.
                tmpModel = "CDS7S";
                string cur_cul = Thread.CurrentThread.CurrentUICulture.Name;
                switch (cur_cul.ToLower())
                {
                    case "en-us":
                        _cdx.dbFile = _cdx.dbFile + "_en.db";
                        break;
                    case "zh-cn":
                        _cdx.dbFile = _cdx.dbFile + "_cn.db";
                        break;
                    case "zh-tw":
                        _cdx.dbFile = _cdx.dbFile + "_tw.db";
                        break;
                    default:
                        break;
                }

            }
            // Only the CDRA, CDLD and CDRD branches set isOK. For every other model dbFile is
            // still assigned, but false is returned with msg naming tmpModel.
            if (!isOK)
            {
                msg = "此版本软件不支持" + tmpModel + "型驱动器！！";
            }
            return isOK;
        }

        public static async Task<bool> DorveDor_ReLoadDB(DorveDor _cdx)
        {
            /// 标准物理参数内容
            string msg = "";
            if (!SetDBFile(_cdx, ref msg))
            {
                MessageBox.Show(msg);
                return false;
            }

            DeviceInfo.DatabaseVersionInfo ver = _cdx.Data.Info.DbVersion;
            // Every LocalDataBaseVerion is cleared first, so after the reload a non-empty entry
            // marks a tracked table that fell back to another version. lsVer needs at least 14
            // entries, because indices up to 13 are written below.
            for (int i = 0; i < _cdx.Data.lsVer.Count; i++)
            {
                _cdx.Data.lsVer[i].LocalDataBaseVerion = "";
            }
            /// 版本号
            string tableName = string.Empty;

            /// 加载智能操作面板提示信息
            string strPromptInformation = "";

            /// 标识字典号内容
            tableName = ver.IDDatabaseVersion + "_IDDataBase";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_IDDataBase");

                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Prop_IdInfo";
                }
            }
            if (tableName == "V1.0.0.1_IDDataBase")
            {
                tableName = "V1.0.0.0_IDDataBase";
            }
            Database_GetIDInformation(_cdx, tableName, ref _cdx.Data.lsID);

            // The ID-to-database map is optional and is read only when its table exists.
            tableName = "V1.0.0.0_Prop_IdDataBaseMap";
            /// 存在该标识映射表才执行读取
            if (Database_TableExists(_cdx, tableName))
            {
                Database_IdDataBaseMap(_cdx, tableName, _cdx.Data.lstIDDatabaseMap);
            }

            /// 故障信号码
            tableName = ver.SystemErrorCode + "_Enum_Error";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Enum_Error");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Enum_Error";
                }
                _cdx.Data.lsVer[9].LocalDataBaseVerion = tableName.Substring(0, 8);
                // strPromptInformation collects the labels of tables that fell back. It starts
                // with "Error," here, and later fallbacks append to it.
                strPromptInformation = "Error,";
                strPromptInformation = "Error,";
            }
            Database_GetErrorCode(_cdx, tableName, ref _cdx.Data.Error);

            /// 警告信号码
            tableName = ver.SystemErrorCode + "_Enum_Alarm";
            // Alarm codes are keyed by the same SystemErrorCode version as the error codes.
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Enum_Alarm");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Enum_Alarm";
                }
                strPromptInformation += "Alarm,";
            }
            Database_GetAlarmCode(_cdx, tableName, ref _cdx.Data.Alarm);

            /// 初始化状态码
            tableName = ver.SystemInitStatus + "_Enum_SysInit";
            // System init codes, and all enum tables after them up to the not-ready list, are
            // keyed by the SystemInitStatus version.
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Enum_SysInit");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Enum_SysInit";
                }
                _cdx.Data.lsVer[8].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "SysInit,";
                strPromptInformation += "SysInit,";
            }
            Database_GetSysInitSta(_cdx, tableName, ref _cdx.Data.lsInitCode);

            /// 使能CPU2
            tableName = ver.SystemInitStatus + "_Enum_EnCPU2";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = "V1.0.0.0_Enum_EnCPU2";
                strPromptInformation += "EnCPU2,";
            }
            Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsEnCPU2Code);
            // Homing error codes load only for database names containing "CDR" or "CCR", and only
            // while the list is empty, so once loaded they persist across reloads and model
            // changes.
            if (_cdx.Data.lsHomingErrorCode.Count == 0)
            {
                if (_cdx.dbName.Contains("CDR") || _cdx.dbName.Contains("CCR"))
                {
                    /// 回零错误码
                    tableName = ver.SystemInitStatus + "_Enum_HomingErrorCode";
                    if (!Database_TableExists(_cdx, tableName))
                    {
                        tableName = "V1.0.0.0_Enum_HomingErrorCode";
                        strPromptInformation += "EnHomingErrorCode,";
                    }
                    Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsHomingErrorCode);
                }
            }
            if (_cdx.Data.lsCiA402CmdCode.Count == 0)
            {
                tableName = ver.SystemInitStatus + "_Enum_CiA402Cmd";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Enum_CiA402Cmd";
                    strPromptInformation += "CiA402Cmd,";
                }
                Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsCiA402CmdCode);
            }


            if (_cdx.Data.lsCiA402StaCode.Count == 0)
            {
                tableName = ver.SystemInitStatus + "_Enum_CiA402Sta";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Enum_CiA402Sta";
                    strPromptInformation += "CiA402Sta,";
                }
                Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsCiA402StaCode);
            }

            if (_cdx.Data.lsRunMode.Count == 0)
            {
                tableName = ver.SystemInitStatus + "_Enum_RunMode";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Enum_RunMode";
                    strPromptInformation += "RunMode,";
                }
                Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsRunMode);
            }

            if (_cdx.Data.lsSyncMode.Count == 0)
            {
                tableName = ver.SystemInitStatus + "_Enum_SynMode";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Enum_SynMode";
                    strPromptInformation += "SynMode,";
                }

                // Sync mode and AL status also require the default table to exist and otherwise
                // load nothing. The CiA402 and not-ready lists load the default without that
                // check.
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsSyncMode);
                }
            }
            if (_cdx.Data.lsALStaCodeReg.Count == 0)
            {
                tableName = ver.SystemInitStatus + "_Enum_ALStaCodeReg";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Enum_ALStaCodeReg";
                    strPromptInformation += "ALStaCodeReg,";
                }

                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsALStaCodeReg);
                }
            }

            if (_cdx.Data.lsNotReady.Count == 0)
            {
                tableName = ver.SystemInitStatus + "_Enum_NotReady";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Enum_NotReady";
                    strPromptInformation += "NotReady,";
                }

                Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsNotReady);
            }
            // MPPAEC and ECFOSF have only a default table, loaded when it exists and the list is
            // still empty.
            if (_cdx.Data.lsMPPAEC.Count == 0)
            {
                tableName = "V1.0.0.0_Enum_MPPAEC";
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsMPPAEC);
                }
            }
            if (_cdx.Data.lsECFOSF.Count == 0)
            {
                tableName = "V1.0.0.0_Enum_ECFOSF";
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetSysEnumSta(_cdx, tableName, ref _cdx.Data.lsECFOSF);
                }
            }
            // Encoder inner faults go into a static list on Database rather than the drive's data,
            // so the first drive that loads them fills it for every drive.
            if (Database.lsencInnerFaults.Count == 0)
            {
                tableName = "V1.0.0.0_Enum_Enc_Inner_Fault";
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetEncEnumSta(_cdx, tableName, Database.lsencInnerFaults);
                }
            }
            // Specific monitor addresses, including InitState and SystemInternalState used by the
            // initialization and flag-clearing code, load once from the MonitorDatabase version.
            if (_cdx.Data.dicSpecificMonitorAddr.Count == 0)
            {
                /// p009_22 区分驱动器初始化状态字 很多地方会用到
                tableName = ver.MonitorDatabase + "_Specific_Monitor_Addr";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = "V1.0.0.0_Specific_Monitor_Addr";
                    strPromptInformation += "Monitor_Addr,";
                }
                Database_GetSpecificMonitorAddr(_cdx, tableName, ref _cdx.Data.dicSpecificMonitorAddr);
            }

            /// 标准伺服参数数据
            tableName = ver.StandardServoParameter + "_Prop_SvrPrm";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Prop_SvrPrm");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Prop_SvrPrm";
                }
                _cdx.Data.lsVer[1].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "Prop_SvrPrm,";
            }
            ver.DBStandardServoParameter = tableName.Substring(1, tableName.IndexOf("_Prop_SvrPrm") - 1);
            Database_GetSvrParamProp(_cdx, tableName, ref _cdx.Data.Svr, true);

            /// 标准监视数据
            tableName = ver.MonitorDatabase + "_Prop_Monitor";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Prop_Monitor");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Prop_Monitor";
                }
                _cdx.Data.lsVer[5].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "Prop_Monitor,";
            }
            Database_GetMonitorProp(_cdx, tableName, ref _cdx.Data.Mon);

            // On a non-CDRA drive with more than 195 monitors, the first description of monitor
            // index 195 is stored in a static field shared by all drives.
            if (_cdx.Data.Mon.Count > 195 && !_cdx.isCurDeviceCDRA)
            {
                Database.lsFaultCodeOfPoleLocationError = _cdx.Data.Mon[195].Description[0];
            }

            // The one-time and always-refresh monitor lists are cleared and rebuilt from the newly
            // loaded monitor table, so they match the new Mon.
            _cdx.Data.MonRefreshOneTime.Clear();
            _cdx.Data.lstMonRefreshAlwaysNormalAddress.Clear();
            Database_GetMonRefreshAlwaysAndOneTime(_cdx, ref _cdx.Data.MonRefreshOneTime, ref _cdx.Data.lstMonRefreshAlwaysNormalAddress);

            // The bit loaders below write into fields of tmpMonSta, which is taken from
            // Data.MonSta.
            MonitorSta tmpMonSta = _cdx.Data.MonSta;
            /// 标准DI信息
            tableName = ver.IoDatabase + "_Bit_StandDataIO";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Bit_StandDataIO");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Bit_StandDataIO";
                }
                _cdx.Data.lsVer[6].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "Bit_StandDataIO,";
                strPromptInformation += "Bit_StandDataIO,";
            }
            // DI and DO come from the same table and are told apart by the "DI" or "DO" argument.
            // The inner and freely defined IO tables follow the same pattern.
            Database_GetBitProp(_cdx, tableName, "DI", ref tmpMonSta.StandDataDI);
            /// 标准DO信息
            Database_GetBitProp(_cdx, tableName, "DO", ref tmpMonSta.StandDataDO);
            /// 内部DI信息
            tableName = ver.MonitorDatabase + "_Bit_InterDataIO";
            // Inner DIO tables are versioned by MonitorDatabase, not IoDatabase.
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Bit_InterDataIO");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Bit_InterDataIO";
                }
                strPromptInformation += "Bit_InterDataIO,";
                strPromptInformation += "Bit_InterDataIO,";
            }
            Database_GetBitProp(_cdx, tableName, "DI", ref tmpMonSta.InterDataDI);
            /// 内部DO信息
            Database_GetBitProp(_cdx, tableName, "DO", ref tmpMonSta.InterDataDO);
            /// 可供自由定义内部DIO信息
            tableName = ver.MonitorDatabase + "_Bit_NormalDataIO";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = "V1.0.0.0_Bit_NormalDataIO";
                strPromptInformation += "Bit_NormalDataIO,";
            }
            Database_GetBitProp(_cdx, tableName, "DI", ref tmpMonSta.NormalDataDI);
            Database_GetBitProp(_cdx, tableName, "DO", ref tmpMonSta.NormalDataDO);
            /// 内部输入输出数位映射
            tableName = ver.InnerIoDatabase + "_Bit_InterIO";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Bit_InterIO");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Bit_InterIO";
                }
                _cdx.Data.lsVer[7].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "Bit_InterIO,";
                strPromptInformation += "Bit_InterIO,";
            }
            Database_GetBitProp(_cdx, tableName, "IO", ref tmpMonSta.InterIO);
            tableName = ver.StandardServoParameter + "_Prop_SvrPrm_Unit";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = "V1.0.0.0_Prop_SvrPrm_Unit";
                strPromptInformation += "Prop_SvrPrm_Unit,";
            }
            // The unit loader alone is also handed the database file path.
            Database_GetSvrParamUnit(_cdx, _cdx.dbFile, tableName, ref _cdx.Data.SvrUnit);

            /// 试运行相关内容
            tableName = ver.TrialRunDatabase + "_Prop_TrialRun";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Prop_TrialRun");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Prop_TrialRun";
                }
                _cdx.Data.lsVer[11].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "Prop_TrialRun,";
                strPromptInformation += "Prop_TrialRun,";
            }
            // The trial-run bag is emptied and refilled from a fresh bag only when the table
            // exists; otherwise the previous entries stay. ConcurrentBag does not keep insertion
            // order, so entry order after the copy can differ from the table.
            if (Database_TableExists(_cdx, tableName))
            {
                ConcurrentBag<TrialRunData> tr = new ConcurrentBag<TrialRunData>();
                Database_GetTrialRun(_cdx, tableName, ref tr);
                while (!_cdx.Data.TryRun.IsEmpty)
                {
                    TrialRunData _T;
                    _cdx.Data.TryRun.TryTake(out _T);
                }

                for (int i = 0; i < tr.Count; i++)
                {
                    _cdx.Data.TryRun.Add(tr.ElementAt(i));
                }
            }

            /// 厂内测试相关内容
            tableName = ver.ProductTestDatabase + "_Prop_ProdTest";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_Prop_ProdTest");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_Prop_ProdTest";
                }
                _cdx.Data.lsVer[4].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "Prop_ProdTest,";
                strPromptInformation += "Prop_ProdTest,";
            }
            Database_GetProdTest(_cdx, tableName, ref _cdx.Data.Test);

            /// adc信息
            tableName = ver.ProductTestDatabase + "_Prop_Adc";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = "V1.0.0.0_Prop_Adc";
                strPromptInformation += "Prop_Adc,";
            }
            Database_GetAdcParameter(_cdx, tableName, ref _cdx.Data.Adc);

            #region 产品导出
            /// 联机型集成商快速配置的appexe
            tableName = "V1.0.0.0_Prop_DevInfoExport";
            // When the export table is absent, only the prompt string records it, and DIE keeps
            // its previous contents.
            if (Database_TableExists(_cdx, tableName))
                Database_GetDevInfoExport(_cdx, tableName, ref _cdx.Data.DIE);
            else
                strPromptInformation += "Prop_DevInfoExport,";
            #endregion

            #region 运行状态
            /// 运行状态
            if (_cdx.Data.NMTstatus.Count == 0)
            {
                // NMT states load once, from the default table only.
                tableName = "V1.0.0.0_Enum_NMT";
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetNMTstatus(_cdx, tableName, ref _cdx.Data.NMTstatus);
                }
            }
            #endregion

            /// 设备类型p007_9对应内容
            if (_cdx.dbName.Contains("CDRA"))
            {
                // The device-type table follows the database name. CDLD reuses the CDRD table and
                // list, and names matching none of the listed models use the generic table.
                Database_GetDevTypeCDRAParameter(_cdx, "V1.0.0.0_Prop_DevTypeCDRA", ref _cdx.Data.DTypeCDRA);
            }
            else if (_cdx.dbName.Contains("CDRD"))
            {
                Database_GetDevTypeCDRDParameter(_cdx, "V1.0.0.0_Prop_DevTypeCDRD", ref _cdx.Data.DTypeCDRD);
            }
            else if (_cdx.dbName.Contains("CDLD"))
            {
                Database_GetDevTypeCDRDParameter(_cdx, "V1.0.0.0_Prop_DevTypeCDRD", ref _cdx.Data.DTypeCDRD);
            }
            else if (_cdx.dbName.Contains("CCR"))
            {
                Database_GetDevTypeCCRParameter(_cdx, "V1.0.0.0_Prop_DevTypeCCR", ref _cdx.Data.DTypeCCR);
            }
            else
                Database_GetDevTypeParameter(_cdx, "V1.0.0.0_Prop_DevType", ref _cdx.Data.DType);

            /// 参数辨识参数
            tableName = ver.SystemIdentifyDatabase + "_PrmIdent_System";
            // Identification tables are loaded only if the resolved name exists, because the
            // default may also be missing.
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_PrmIdent_System");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_PrmIdent_System";
                }
                _cdx.Data.lsVer[12].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "PrmIdent_System,";
                strPromptInformation += "PrmIdent_System,";
            }
            if (Database_TableExists(_cdx, tableName))
            {
                Database_GetPrmIdentSystem(_cdx, tableName, ref _cdx.Data.PrmIdent, true);
            }

            tableName = ver.MotorIdentifyDatabase + "_PrmIdent_Motor";
            if (!Database_TableExists(_cdx, tableName))
            {
                tableName = Database_GetMaxVerTableName(_cdx, "_PrmIdent_Motor");
                if (tableName == "")
                {
                    tableName = "V1.0.0.0_PrmIdent_Motor";
                }
                _cdx.Data.lsVer[13].LocalDataBaseVerion = tableName.Substring(0, 8);
                strPromptInformation += "PrmIdent_Motor,";
                strPromptInformation += "PrmIdent_Motor,";
            }
            if (Database_TableExists(_cdx, tableName))
            {
                Database_GetPrmIdentMotor(_cdx, tableName, ref _cdx.Data.PIMotor, true);
            }

            /// 编码器控制参数
            if (Database_TableExists(_cdx, "V1.0.0.0_Prop_EncoderCtrl"))
            {
                // Encoder control parameters come from a fixed table and are optional.
                Database_GetEncoderCtlParameter(_cdx, "V1.0.0.0_Prop_EncoderCtrl", ref _cdx.Data.EnoderCtl);
            }

            /// 对象字典
            if (_cdx.BusWay != "U")
            {
                // The object dictionary loads for every bus letter except "U".
                tableName = ver.ObjectDictionary + "_Prop_ObjDic";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = Database_GetMaxVerTableName(_cdx, "_Prop_ObjDic");
                    if (tableName == "")
                    {
                        tableName = "V1.0.0.0_Prop_ObjDic";
                    }
                    _cdx.Data.lsVer[2].LocalDataBaseVerion = tableName.Substring(0, 8);
                    strPromptInformation += "Prop_ObjDic,";
                    strPromptInformation += "Prop_ObjDic,";
                }
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_GetObjectProp(_cdx, tableName, ref _cdx.Data.Obj, true);
                }
            }
            else
            {
                ObjectDictionaryValid = false;
            }
            Version ver73 = new Version("3.0.1.4");
            if (_cdx.isDriveProOnLine && new Version(_cdx.Data.Info.DbVersion.DriveProProtocol.Substring(1)) >= ver73)
            {
                tableName = ver.MechAnalysisDatabase + "_Mech_Analysis";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = Database_GetMaxVerTableName(_cdx, "_Mech_Analysis");
                    if (tableName == "")
                    {
                        tableName = "V1.0.0.0_Mech_Analysis";
                    }
                }
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_MechAnalysis(_cdx, tableName, _cdx.Data.MAParam);
                }

                tableName = ver.MechAnalysisDatabase + "_Mech_Fault";
                if (!Database_TableExists(_cdx, tableName))
                {
                    tableName = Database_GetMaxVerTableName(_cdx, "_Mech_Fault");
                    if (tableName == "")
                    {
                        tableName = "V1.0.0.0_Mech_Fault";
                    }
                }
                if (Database_TableExists(_cdx, tableName))
                {
                    Database_MechFault(_cdx, tableName, _cdx.Data.MAFault);
                }

                // The parameter map loads once, and only when its table exists.
                if (_cdx.Data.MAParamMap.Count == 0)
                {
                    tableName = ver.MechAnalysisDatabase + "_Mech_Param_Map";
                    if (!Database_TableExists(_cdx, tableName))
                    {
                        tableName = "V1.0.0.0_Mech_Param_Map";
                    }
                    if (Database_TableExists(_cdx, tableName))
                    {
                        Database_MAParamMap(_cdx, tableName, _cdx.Data.MAParamMap);
                    }
                }
            }

            /// 根据新的通讯变量刷新objectdictoryary中对应的变量
            /// 根据新的通讯变量刷新svrparam中对应的变量
            RefreshSVRToObj(ref _cdx.Data.Obj, ref _cdx.Data.Svr);
            // These refresh calls run last because they need both Obj and Svr already loaded.
            RefreshPropToObj(ref _cdx.Data.Obj);

            return true;
        }

        public static void LoadMonitorUnitSel(DorveDor _cdx)
        {
            // The configuration file is at a fixed absolute path. A missing file leaves every unit
            // selection as it was.
            string filePath = @"C:\Users\Public\Documents\DriveMaster\MainConfig.xml";
            try
            {
                XDocument doc;
                if (System.IO.File.Exists(filePath))
                {
                    doc = XDocument.Load(filePath);
                }
                else
                {
                    return;
                }
                // Expected layout: a root "config" with MonitorUnitSel elements carrying PortNum,
                // each holding DeviceInfo elements with DeviceName, monNum and unitSel attributes.
                var p = doc.Element("config");

                var ele = p.Elements("MonitorUnitSel");
                foreach (var item in ele)
                {
                    // The PortNum text must equal the port number's string form, such as "3" for
                    // port 3. The device name must match the one read from the drive exactly.
                    if (item.Attribute("PortNum").Value == _cdx.PortNumber.ToString())
                    {
                        var ele11 = item.Elements("DeviceInfo");
                        foreach (var item11 in ele11)
                        {
                            if (item11 == null)
                            {
                                continue;
                            }
                            if (item11.Attribute("DeviceName").Value == _cdx.Data.Info.ID.DeviceName.Value)
                            {
                                // A non-numeric monNum or unitSel parses as 0. The selection is
                                // applied only if the monitor exists and unitSel indexes into its
                                // ValueFactor list; for example, unitSel 2 needs at least three
                                // factors.
                                int.TryParse(item11.Attribute("monNum").Value, out int monNum);
                                int.TryParse(item11.Attribute("unitSel").Value, out int unitSel);
                                MonitorData md = _cdx.Data.Mon.Find(x => x.Number == monNum);
                                if (md != null)
                                {
                                    if (md.ValueFactor.Count > unitSel)
                                        md.UnitSelect = unitSel;
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any error, such as a missing attribute, is shown in a message box and stops
                // processing of the remaining entries.
                MessageBox.Show("LoadMonitorUnitSel:" + ex.ToString());
            }
        }

        /// <summary>
        /// Clears the drive's power-up/soft-reset flag by sending RESET_PWR_FLAG for the single
        /// monitor at the SystemInternalState address. Returns false when that address is unknown.
        /// Otherwise it returns the command's bResult, or null when no command result came back.
        /// </summary>
        public static async Task<bool?> ClearRepowerOrSoftResetFlag(DorveDor _cdx)
        {
            if (!_cdx.Data.dicSpecificMonitorAddr.ContainsKey("SystemInternalState"))
            {
                return false;
            }
            ushort[] Nums = new ushort[] { (ushort)_cdx.Data.dicSpecificMonitorAddr["SystemInternalState"] };
            CommandSerialPort cmdSta = await _cdx.Monitor(MON_CODE.RESET_PWR_FLAG, 1, Nums);
            // A failed or missing result triggers exactly one retry, and the retry's outcome is
            // returned.
            if (cmdSta?.bResult != true)
            {
                cmdSta = await _cdx.Monitor(MON_CODE.RESET_PWR_FLAG, 1, Nums);
            }
            return cmdSta?.bResult;
        }
    }
}
