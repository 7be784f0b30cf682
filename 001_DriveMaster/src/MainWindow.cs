/*
 * Backs the main window: it closes child windows, reacts to serial ports being plugged in or
 * removed, and runs a periodic status and reconnection routine, together with tree selection,
 * authority refresh and the loading dialog. Port events and the timer both look up device objects
 * in dic_CDX by the numeric part of a "COMn" name. They then open, close or reconnect those
 * entries. The timer follows two separate online/offline state pairs, timeErrorStatus against
 * GlobalToolKit.ErrorState and timeOutStatus against CDX.IsTimeouted. On each offline-to-online
 * edge it reconnects and reinitialises every device on the current port. Tree selection decides
 * which device CDX points to, and most timer and authority logic reads that shared field.
 */
using DorveDor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Reflection;
using DriveMaster.Src.DataTrace;
using System.Threading;
using System.Windows.Markup;

namespace DriveMaster
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
	{
        #region 函数
        #region 关闭所有显示窗口
        /// <summary>
        /// 关闭所有窗口
        /// </summary>
        private void CloseAllWindow()
		{
			// Reflects over the public fields of win. Each non-null field value whose declared
			// type's base type has a public Close method gets that Close invoked.
			FieldInfo[] propertys = win.GetType().GetFields();
			foreach (var item in propertys)
			{
				if (item != null)
				{
					object obj;
                    obj = item.GetValue(win);
                    // Close is looked up on the base type of the field's declared type, not on the
                    // declared type itself. For example, a field typed WinMonitor resolves Close
                    // from WinMonitor's base class.
                    MethodInfo meth = item.FieldType.BaseType.GetMethod("Close");
					if (meth != null && obj != null)
					{
						meth.Invoke(obj, null);
					}
                }
			}
		}
		#endregion
		#region 设备折断显示
		/// <summary>
		/// The signature matches the WPF HwndSourceHook delegate. It always returns IntPtr.Zero and
		/// never sets handled, so every message continues to normal processing after this look.
		/// </summary>
		private IntPtr DeveiceChanged(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
            // The port list is snapshotted once per message, for every message type, and captured
            // by the lambdas below. Arrival acts only if the port is in this snapshot, and removal
            // only if it is absent.
            string[] PortNames = SerialPort.GetPortNames();
            if (msg == WM_DEVICECHANGE)
			{
				switch (wParam.ToInt32())
				{
					case DBT_DEVICEARRIVAL:
						DEV_BROADCAST_HDR InofoDevice;
						// Only the broadcast header is read first, because the device-type field
						// decides whether the rest of the buffer has the port layout.
						InofoDevice = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
						if (InofoDevice.dbch_devicetype == DBT_DEVTYP_PORT)
						{
							// The UTF-16 port name sits directly after the fixed part of the port
							// broadcast structure, so it is read at that offset, giving something
							// like "COM7".
							var portName = Marshal.PtrToStringUni(lParam + Marshal.SizeOf(typeof(DEV_BROADCAST_PORT_Fixed)));
							// The work is posted to the UI dispatcher, so status-bar controls are
							// touched on their own thread and the message hook returns without
							// waiting.
							Dispatcher?.InvokeAsync(async () =>
							{
                                try
                                {
                                    // The loading dialog stays up during the reopen attempt. The
                                    // finally block hides it on both success and failure.
                                    IsDisplayLoadingDialog = true;
                                    if (PortNames.Contains(portName))
									{
										int port = 0;
										// Skips the first three characters: "COM12" gives 12. If
										// parsing fails, port stays 0 and key 0 is looked up.
										int.TryParse(portName.Substring(3), out port);
										if (dic_CDX.Keys.Contains(port))
										{
											// Tries the entries registered for this port in order
											// and stops at the first one that opens. After that it
											// reruns the connection search, flags CDX for a data
											// update and reselects the monitor group. The log line
											// is reached only after an entry fails to open.
											foreach (var dd in dic_CDX[port])
											{
												// Opens using the entry's own PortNumber rather than
												// the name from the message. The two normally match
												// because the dictionary is keyed by that number.
												if (await dd.Value.OpenCOM($"COM{dd.Value.PortNumber}"))
												{
													sbiSerialPort.Content = DriveMaster.Properties.Resources.重新连接串口 + dd.Value.PortName;
                                                    await win.wConn.SearchAppointPortDorveDor(null, DorveDor.COM, 0);
                                                    CDX.isNeedUpdateData = true;
                                                    win.wMon.SelectGroup(CurrentSelectMonGroup);
													break;
                                                }
                                                Logger.Info(sbiSerialPort.Content as string);
                                            }
										}
									}
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("DeveiceChanged Error:" + ex?.Message + ex?.StackTrace);
                                    IsDisplayLoadingDialog = false;
                                }
                                finally
                                {
                                    IsDisplayLoadingDialog = false;
                                }
							});
						}
						break;
					case DBT_DEVICEREMOVECOMPLETE:
						DEV_BROADCAST_HDR InofoDeviceRe;
						InofoDeviceRe = (DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_HDR));
						if (InofoDeviceRe.dbch_devicetype == DBT_DEVTYP_PORT)
						{
							var portName = Marshal.PtrToStringUni(lParam + Marshal.SizeOf(typeof(DEV_BROADCAST_PORT_Fixed)));
							Dispatcher?.InvokeAsync(async () =>
							{
								// Acts only when the snapshot no longer lists the port, so a name
								// that is still enumerated is treated as still present.
								if (!PortNames.Contains(portName))
								{
									int port = 0;
									int.TryParse(portName.Substring(3), out port);
									if (dic_CDX.Keys.Contains(port))
									{
										// Only the first entry registered for the port is closed
										// and unsubscribed, because of the break. The status bar
										// reports the disconnect even when the port has no
										// entries.
										foreach (var dd in dic_CDX[port])
										{
											await dd.Value.CloseCOM(true);
											dd.Value.UnSubscription();
											break;
										}
									}
									sbiSerialPort.Content = DriveMaster.Properties.Resources.串口 + portName + DriveMaster.Properties.Resources.断开0;
                                    Logger.Info(sbiSerialPort.Content as string);
								}
							});
						}
						break;
				}
			}
			return IntPtr.Zero;
		}
		#endregion
		#region 定时器消息
		/// <summary>
		/// Runs every tick. Any exception in the body ends that tick and is logged with its stack
		/// trace. All device-related work is skipped while CDX is null.
		/// </summary>
		private async void MainWindow_TimerRefresh(object sender, EventArgs e)
        {
			try
			{
                sbiAuthTime.Content = gLogin.AuthInfo;
                sbiUser.Content = gLogin.User.InternalName;

                if (CDX != null)
                {
                    ucDevSta.Refresh(this, CDX);
                    ucServoSta.Refresh((int)CDX.Data.MonSta.CIA402.Sta);
                    // Hardware detail views depend on the bus type: "C" updates the CANopen view
                    // and "E" updates the EtherCAT AL state view.
                    if (CDX?.BusWay == "C") // CANopen伺服硬件信息展示
                    {
                        // Requires a CCR_C database and more than 162 monitor entries, so index
                        // 162 exists. For example, a Count of 163 passes and a Count of 162 is
                        // skipped.
                        if (CDX?.dbName.Contains("CCR_C") == true && CDX?.Data?.Mon?.Count > 162)
                        {
                            _CANopenView.Refresh(
                                (int)CDX?.Data.Mon[162].Value);
                            Debug.WriteLine($"{CDX?.Data.Mon[162].Value}");
                        }
                    }
                    else if (CDX?.BusWay == "E") // EtherCAT伺服硬件信息展示
                    {
                        ucEtherCATSta.Refresh(CDX.Data.MonSta.ALStaReg.StaMac);
                    }
                    sbiCommSta.Content = CDX.LogCOM.ResponseTime.ToString() + "ms";
                    if (CDX?.IsOpen == true)
                    {
                        // The indicator turns red when the link has timed out or ErrorState is
                        // false, otherwise green. The status text near the end of the tick follows
                        // this colour.
                        if (CDX.IsTimeouted || !GlobalToolKit.ErrorState) ellComSta.Fill = Brushes.Red;
                            else ellComSta.Fill = Brushes.GreenYellow;

                        // 判断驱动器是否断电

                        if (GlobalToolKit.ErrorState == false && timeErrorStatus == TimeErrorStatus.Normal)
                        {
                            timeErrorStatus = TimeErrorStatus.OffLine;
                            //模块离线
                            sbiModule.Content = Properties.Res.Helper.通讯异常设备已断开连接;
                            sbiModule.Foreground = Brushes.Red;
                            sbiModule.Background = Brushes.Yellow;
                            Global.gUser.UpdateUserOFF((int)gLogin.User.UserType, CDX);
                            CDX.isDriveProOnLine = false;
                        }

                        // Recovery for the first pair. The device's list and queue are cleared
                        // before reconnecting, so no stale entries are sent on the new link.
                        if (GlobalToolKit.ErrorState == true && timeErrorStatus == TimeErrorStatus.OffLine)
                        {
                            timeErrorStatus = TimeErrorStatus.Normal;
                            CDX.isDriveProOnLine = true;
                            ellComSta.Fill = Brushes.GreenYellow;
                            CDX.ClearList();
                            CDX.ClearQueue();
                            // Runs on a pool thread and is awaited, so the tree reselection and
                            // dialog below happen only after every device on the port has been
                            // processed.
                            await Task.Run(async () =>
                            {
                                int port = 0;
                                // The port key comes from the current CDX name, for example "COM3"
                                // gives 3. Every entry under that key is then reconnected.
                                int.TryParse(CDX.PortName.Substring(3), out port);
                                foreach (var dd in dic_CDX[port])
                                {
                                    //CDX 连接
                                    bool isOk = true;
                                    // Each device goes through connect, then ID read, then init. A
                                    // failed connect or ID read stops the whole loop, so later
                                    // devices on the port are not reconnected.
                                    isOk = await dd.Value.Connect(Enums.CONNECT_ID.USB, Enums.CONNECT_REQ.CONNECT);
                                    if (!isOk)
                                    {
                                        break;
                                    }

                                    //CDX 版本号获取
                                    isOk = await dd.Value.IDRead();
                                    if (!isOk)
                                    {
                                        break;
                                    }
                                    //CDX 初始化
                                    if (dd.Value.IsSoftReset)
                                    {
                                        await Global.DorveDor_InitAsync(dd.Value, (byte)Enums.INIT_MODE.USB_REBOOT);
                                    }
                                    else if (!dd.Value.IsDeviceInit)
                                    {
                                        await Global.DorveDor_InitAsync(dd.Value, (byte)Enums.INIT_MODE.USB_INIT);
                                    }
                                    else
                                    {
                                        var inited = await Global.DorveDor_InitAsync(dd.Value, (byte)Enums.INIT_MODE.USB_REBOOT);//for在线离线模式，之前需要先作初始化，检查没意义
                                        if (inited)
                                        {
                                            dd.Value.IsDeviceInit = false;//Reset flag
                                        }
                                    }
                                }
                            });
                            // Selects the first device node and its first child synchronously on
                            // the UI thread. This requires the tree to hold at least one node with
                            // one child.
                            this.Dispatcher.Invoke(() =>
                            {
                                {
                                    ((TreeViewItem)trvDevs.Items[0]).IsSelected = true;
                                    ((TreeViewItem)((TreeViewItem)trvDevs.Items[0]).Items[0]).IsSelected = true;
                                }
                            });
                            //模块在线
                            sbiModule.Content = DriveMaster.Properties.Resources.通讯正常_设备已连接;//"通讯正常,设备已连接";
                            sbiModule.Foreground = Brushes.White;
                            sbiModule.Background = Brushes.Green;
                            Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                            // ShowDialog blocks the rest of this tick until the user closes the
                            // reconnection notice.
                            new WinRelink(Global.Main, Global.Main.CDX, Properties.Res.Helper.检测到设备重新连接).ShowDialog(); //提示已经自动重新连接，恢复通讯
                        }

                        // Second state pair, driven by IsTimeouted. It is suppressed while
                        // SoftReset is true, so a deliberate reset is not reported as a
                        // disconnect. PowerStatus becomes false here.
                        if (CDX.IsTimeouted && timeOutStatus == TimeOutStatus.Normal && SoftReset == false)
                        {
                            GlobalToolKit.PowerStatus = !CDX.IsTimeouted;
                            CDX.isDriveProOnLine = false;
                            Global.gUser.UpdateUserOFF((int)gLogin.User.UserType, CDX);
                            timeOutStatus = TimeOutStatus.OffLine;
                            //模块离线
                            sbiModule.Content = Properties.Res.Helper.通讯异常设备已断开连接;
                            sbiModule.Foreground = Brushes.Red;
                            sbiModule.Background = Brushes.Yellow;
                        }

                        // Recovery for the second pair. It repeats the same clear-and-reconnect
                        // sequence as the first pair, then reads one monitor value to choose the
                        // notice text.
                        if (!CDX.IsTimeouted && timeOutStatus == TimeOutStatus.OffLine && SoftReset == false)
                        {
                            CDX.isDriveProOnLine = true;
                            timeOutStatus = TimeOutStatus.Normal;
                            GlobalToolKit.PowerStatus = !CDX.IsTimeouted;
                            Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                            ellComSta.Fill = Brushes.GreenYellow;
                            CDX.ClearList();
                            CDX.ClearQueue();
                            await Task.Run(async () =>
                            {
                                int port = 0;
                                int.TryParse(CDX.PortName.Substring(3), out port);
                                foreach (var dd in dic_CDX[port])
                                {
                                    //CDX 连接
                                    bool isOk = true;
                                    isOk = await dd.Value.Connect(Enums.CONNECT_ID.USB, Enums.CONNECT_REQ.CONNECT);
                                    if (!isOk)
                                    {
                                        break;
                                    }

                                    //CDX 版本号获取
                                    isOk = await dd.Value.IDRead();
                                    if (!isOk)
                                    {
                                        break;
                                    }
                                    //CDX 初始化
                                    if (dd.Value.IsSoftReset)
                                    {
                                        await Global.DorveDor_InitAsync(dd.Value, (byte)Enums.INIT_MODE.USB_REBOOT);
                                    }
                                    else if (!dd.Value.IsDeviceInit)
                                    {
                                        await Global.DorveDor_InitAsync(dd.Value, (byte)Enums.INIT_MODE.USB_INIT);
                                    }
                                    else
                                    {
                                        var inited = await Global.DorveDor_InitAsync(dd.Value, (byte)Enums.INIT_MODE.USB_REBOOT);//for在线离线模式，之前需要先作初始化，检查没意义
                                        if (inited)
                                        {
                                            dd.Value.IsDeviceInit = false;//Reset flag
                                        }
                                    }
                                }
                            });
                            this.Dispatcher.Invoke(() =>
                            {
                                {
                                    ((TreeViewItem)trvDevs.Items[0]).IsSelected = true;
                                    ((TreeViewItem)((TreeViewItem)trvDevs.Items[0]).Items[0]).IsSelected = true;
                                }
                            });
                            //模块在线
                            sbiModule.Content = DriveMaster.Properties.Resources.通讯正常_设备已连接;//"通讯正常,设备已连接";
                            sbiModule.Foreground = Brushes.White;
                            sbiModule.Background = Brushes.Green;
                            // A one-element address list, so Monitor reads only the system
                            // internal state register.
                            ushort[] Nums = { (ushort)CDX.Data.dicSpecificMonitorAddr["SystemInternalState"] };
                            CommandSerialPort cmd = await CDX.Monitor(Enums.MON_CODE.NONE, 1, Nums);
                            // When the reboot flag shows power-on or soft reset, the notice says
                            // so instead of the generic reconnection text.
                            var messageRe = CDX.Data.MonSta.SysInter.Reboot == Property.Monitor_SysInterSta.REBOOT.系统上电或软复位 ? true : false;
                            var txtmessage = Properties.Res.Helper.检测到设备重新连接;
                            if (messageRe) txtmessage = Properties.Res.Helper.系统上电或软复位;
                            new WinRelink(Global.Main, Global.Main.CDX, txtmessage).ShowDialog(); //提示已经自动重新连接，恢复通讯
                        }
                    }
                    else
                    {
                        // A closed port always shows red, and the text block below then reports
                        // disconnected.
                        ellComSta.Fill = Brushes.Red;
                    }
                    // The fault flag is consumed on every tick that sees it. An alarm-history
                    // group is added only if tab 1 is selected at that moment; otherwise that
                    // fault adds nothing to the history view.
                    if (CDX.IsFault)
                    {
                        CDX.IsFault = false;
                        if (win.wAlarmHis != null && tabMain.SelectedIndex == 1)
                        {
                            win.wAlarmHis.AddGroup();
                        }
                    }
                    // The status text is rewritten every tick from the indicator colour. It
                    // therefore overrides any text set by the transition blocks above within the
                    // same tick.
                    if (ellComSta.Fill != Brushes.GreenYellow)
                    {
                        sbiModule.Content = Properties.Res.Helper.通讯异常设备已断开连接;
                        sbiModule.Foreground = Brushes.Red;
                        sbiModule.Background = Brushes.Yellow;
                    }
                    else
                    {
                        sbiModule.Content = DriveMaster.Properties.Resources.通讯正常_设备已连接;
                        sbiModule.Foreground = Brushes.White;
                        sbiModule.Background = Brushes.Green;
                    }

                    // Authority is re-evaluated every tick. See MainTimerUpdateAuthority for the
                    // deferral and edge logic.
                    MainTimerUpdateAuthority();
                    // Log housekeeping runs at most once per minute, measured from _LastTime.
                    TimeSpan ts = DateTime.Now - _LastTime;
                    if (ts.TotalMinutes > 1)
					{
						_LastTime = DateTime.Now;
						var dirinfo = new DirectoryInfo("Logs/");
						if (dirinfo == null) return;

						// Size is estimated at 10 per file, not measured: 12 files give 120,
						// compared against VolumeUpLimitLog.
						var vol = dirinfo.GetFiles().Length * 10;//10MB
                        if (vol > GlobalToolKit.SysConfig.VolumeUpLimitLog)
						{
							List<System.IO.FileInfo> files = dirinfo.GetFiles().ToList();
							// Sorted oldest creation first. The first file that is not one of the
							// three fixed logs and can be deleted is removed, then the loop stops,
							// so at most one file goes per minute. A failed delete moves on to the
							// next file.
							files.Sort((FileInfo a, FileInfo b) => { return a.CreationTime.CompareTo(b.CreationTime); });
							foreach (var thisfile in files)
							{
								if (thisfile.Name == "debug.txt" || thisfile.Name == "info.txt" || thisfile.Name == "Error.txt")
                                {
                                    continue;
                                }
								if (thisfile.Exists == false)
                                {
									continue;
								}
								try
								{
									thisfile.Delete();
									break;
								}
								catch (Exception ex)
								{

								}
							}

						}
					}

                    // The ID-setting menu is shown only for user types ordered above R_D in the
                    // enum.
                    if (gLogin.User.UserType > DriveProUserAuthority.USERTYPE.R_D)
                        mnutrIDSet.Visibility = Visibility.Visible;
                    else
                        mnutrIDSet.Visibility = Visibility.Collapsed;
				}
			}
			catch(Exception ex)
			{
                Logger.Error("MainWindow_TimerRefresh Error:" + ex?.StackTrace);
			}
		}
		#endregion

		#region 线程详细信息
		/// <summary>
		/// Writes a diagnostic report to the console for each thread of the current process: id,
		/// priorities, start address, start time, user CPU time and state. The wait reason is added
		/// only for waiting threads.
		/// </summary>
		private void PrintThreadInfomation()
        {
            Process proThis = Process.GetCurrentProcess();
            Console.WriteLine("线程详细信息如下：");
            var threads = proThis.Threads;
            // The count is read once and the collection is indexed from 0 to Count-1.
            int nThreadCount = proThis.Threads.Count;
            for (int i = 0; i < nThreadCount; i++)
            {
                ProcessThread pt = threads[i];
                Console.WriteLine("标识符：" + pt.Id.ToString());
                Console.WriteLine("基本优先级：" + pt.BasePriority.ToString());
                Console.WriteLine("当前优先级：" + pt.CurrentPriority.ToString());
                Console.WriteLine("内存地址：" + pt.StartAddress.ToString());
                Console.WriteLine("启动时间：" + pt.StartTime.ToString());
                Console.WriteLine("使用时间：" + pt.UserProcessorTime.ToString());

                Console.Write("当前状态：");
                switch (pt.ThreadState)
                {
                    case System.Diagnostics.ThreadState.Initialized:
                        Console.WriteLine("线程已经初始化但尚未启动");
                        break;
                    case System.Diagnostics.ThreadState.Ready:
                        Console.WriteLine("线程准备在下一个可用的处理器上运行");
                        break;
                    case System.Diagnostics.ThreadState.Running:
                        Console.WriteLine("当前正在使用处理器");
                        break;
                    case System.Diagnostics.ThreadState.Standby:
                        Console.WriteLine("线程将要使用处理器");
                        break;
                    case System.Diagnostics.ThreadState.Terminated:
                        Console.WriteLine("线程已完成执行并退出");
                        break;
                    case System.Diagnostics.ThreadState.Transition:
                        Console.WriteLine("线程在可以执行钱等待处理器之外的资源");
                        break;
                    case System.Diagnostics.ThreadState.Unknown:
                        Console.WriteLine("状态未知");
                        break;
                    case System.Diagnostics.ThreadState.Wait:
                        Console.WriteLine("正在等待外围操作完成或者资源释放");
                        break;
                    default:
                        break;
                }
                if (pt.ThreadState == System.Diagnostics.ThreadState.Wait)
                {
                    Console.Write("等待原因：");
                    switch (pt.WaitReason)
                    {
                        case System.Diagnostics.ThreadWaitReason.EventPairHigh:
                            Console.WriteLine("线程正在等待事件对高");
                            break;
                        case System.Diagnostics.ThreadWaitReason.EventPairLow:
                            Console.WriteLine("线程正在等待事件对低");
                            break;
                        case System.Diagnostics.ThreadWaitReason.ExecutionDelay:
                            Console.WriteLine("线程执行延迟");
                            break;
                        case System.Diagnostics.ThreadWaitReason.Executive:
                            Console.WriteLine("线程正在等待计划程序");
                            break;
                        case System.Diagnostics.ThreadWaitReason.FreePage:
                            Console.WriteLine("线程正在等待可用的虚拟内存页");
                            break;
                        case System.Diagnostics.ThreadWaitReason.LpcReceive:
                            Console.WriteLine("线程正在等待本地过程调用到达");
                            break;
                        case System.Diagnostics.ThreadWaitReason.LpcReply:
                            Console.WriteLine("线程正在等待对本地过程调用的回复到达");
                            break;
                        case System.Diagnostics.ThreadWaitReason.PageIn:
                            Console.WriteLine("线程正在等待虚拟内存页到达内存");
                            break;
                        case System.Diagnostics.ThreadWaitReason.PageOut:
                            Console.WriteLine("线程正在等待虚拟内存页写入磁盘");
                            break;
                        case System.Diagnostics.ThreadWaitReason.Suspended:
                            Console.WriteLine("线程执行暂停");
                            break;
                        case System.Diagnostics.ThreadWaitReason.SystemAllocation:
                            Console.WriteLine("线程正在等待系统分配");
                            break;
                        case System.Diagnostics.ThreadWaitReason.Unknown:
                            Console.WriteLine("线程因位置原因而等待");
                            break;
                        case System.Diagnostics.ThreadWaitReason.UserRequest:
                            Console.WriteLine("线程正在等待用户请求");
                            break;
                        case System.Diagnostics.ThreadWaitReason.VirtualMemory:
                            Console.WriteLine("线程正在等待系统分配虚拟内存");
                            break;
                        default:
                            break;
                    }
                }
                Console.WriteLine();
            }
        }
		#endregion

		#region 查询是否有权限
		/// <summary>
		/// Called from the timer tick. Three triggers refresh user authority: a deferred request, a
		/// change in motor output state and a change in init state. The two state triggers fire
		/// only on the tick where the state changes.
		/// </summary>
		private void MainTimerUpdateAuthority()
		{
            if (isNeedUpdateAuthority)
            {
                // Deferral trace: with cntWait at 0, five calls raise it to 5. The sixth call
                // updates, clears the request and returns, skipping the motor and init checks for
                // that tick.
                if (cntWait >= 5)
                {
                    Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                    isNeedUpdateAuthority = false;
                    cntWait = 0;
                    return;
                }
                else
                {
                    cntWait++;
                }
            }

            // bSevroEnabling remembers the last output state, so rights refresh once when output
            // starts and once when it stops.
            if (CDX.Data.CiA402Sta.Motor == Property.DevCiA402Sta.MOTOR.出力中)
            {
                if (bSevroEnabling == false)
                {
                    bSevroEnabling = true;
                    Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                }
            }
            else
            {
                if (bSevroEnabling == true)
                {
                    bSevroEnabling = false;
                    Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                }
            }

            // The init state is examined only while online. The Count check makes sure the
            // InitState address is a valid index before reading it. A non-zero value counts as
            // initialising.
            if (CDX.isDriveProOnLine)
            {
                if (CDX.Data.Mon.Count > CDX.Data.dicSpecificMonitorAddr["InitState"] && CDX.Data.Mon[CDX.Data.dicSpecificMonitorAddr["InitState"]].Value != 0)
                {
                    if (bIniting == false)
                    {
                        bIniting = true;
                        Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                    }
                }
                else
                {
                    if (bIniting == true)
                    {
                        bIniting = false;
                        Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
                    }
                }
            }
        }
		#endregion

		#region 加载实例化显示窗口
		/// <summary>
		/// Sets CDX.Prop from the login's device authority before building the views. Then it
		/// creates the monitor, production test, alarm history and IO views, and hosts each view's
		/// Content in its tab.
		/// </summary>
		private void AddWindowToTable()
		{
			CDX.Prop = Global.Main.gLogin.User.DevAuthority;
			win.wMon = new WinMonitor(this, CDX);
			gridMonitor.Content = win.wMon.Content;
			win.wTest = new WinProdTest(this, CDX);
			gridTest.Content = win.wTest.Content;
			win.wAlarmHis = new WinAlmHis(CDX);
			gridAlmFault.Content = win.wAlarmHis.Content;
			win.wMonIO = new WinMonIO(this, CDX);
			gridIO.Content = win.wMonIO.Content;
        }
		#endregion




		/// <summary>
		/// Both selection change and mouse-up call the same routine, so clicking an already
		/// selected node re-applies it.
		/// </summary>
		private void TvDrives_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
            SelectCurrentModule();
        }

        private void TvDrives_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectCurrentModule();
        }

		/// <summary>
		/// 选择当前的设备模块 到底层逻辑类和 界面显示
		/// </summary>
		private void SelectCurrentModule()
		{
			// The selected node's Tag holds its DorveDor. A null Tag leaves CDX unchanged and
			// skips the authority refresh.
			TreeViewItem item = (TreeViewItem)trvDevs.SelectedValue;
			if (item == null)
			{
				return;
			}
			{
				DorveDor cdx = (DorveDor)item.Tag;
				if (cdx != null)
				{
					CDX = cdx;
					// ControlRight is 5 for an EtherCAT-master controller with a CCR_C database.
					// Otherwise it is the numeric value of the Controler enum.
					if (Global.Main?.CDX?.Data?.MonSta?.SysInter?.Controler
						== Property.Monitor_SysInterSta.CONTROLER.EtherCAT_Master
						&& Global.Main?.CDX?.dbName?.Contains("CCR_C") == true)
					{
						ControlRight = 5;
					}
					else
					{
						ControlRight = (int)Global.Main.CDX.Data.MonSta.SysInter.Controler;
					}
					// Module and axis are stored zero-based and shown one-based: Module 0 and Axis
					// 1 display as module 1, axis 2.
					sbiModule.Content = string.Format(DriveMaster.Properties.Resources.模块_0_轴_1, CDX.Module + 1, CDX.Axis + 1);
					Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
				}
			}
		}

		/// <summary>
		/// Sets the connected status text only when a tree node is selected; with nothing selected
		/// it does nothing.
		/// </summary>
		private void SelectCurrentModuleMain()
		{
			TreeViewItem item = (TreeViewItem)trvDevs.SelectedValue;
			if (item == null)
			{
				return;
			}
			else
			{
				sbiModule.Content = DriveMaster.Properties.Resources.通讯正常_设备已连接;//"通讯正常,设备已连接";
				sbiModule.Foreground = Brushes.White;
				sbiModule.Background = Brushes.Green;
			}
		}

		/// <summary>
		/// Copies the master checkbox state to the agc box of every tracking window in listTrac.
		/// </summary>
		private void Agc_Click(object sender, RoutedEventArgs e)
		{
			bool bagc = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
			foreach (WinDataTracking wt in listTrac)
			{
				if (bagc)
				{
					wt.agc.IsChecked = true;
				}
				else
				{
					wt.agc.IsChecked = false;
				}
			}
		}

		/// <summary>
		/// A Tag of "false" disables the button. Otherwise only checked trace windows whose start
		/// button shows the same caption as this button are triggered, so all affected windows are
		/// in the same state.
		/// </summary>
		private void StartCheckedTraces_Click(object sender, RoutedEventArgs e)
		{
			string strA = (sender as Button).Content.ToString();

			var ttag = (sender as Button).Tag;
			if (ttag?.ToString() == "false") return;

			foreach (WinDataTracking d in listTrac)
			{
				if (d.agc.IsChecked == true && d.btnStart.Content.ToString() == strA)
					d.BtnStartAll_Click();
			}
		}
		/// <summary>
		/// Connect, ID read, then init with mode value 1. It returns false at the first failing
		/// step and true only if all three succeed.
		/// </summary>
		public async Task<bool> DeviceInit(DorveDor cdx)
		{
			//CDX 连接
			bool isOk = await cdx.Connect(Enums.CONNECT_ID.USB, Enums.CONNECT_REQ.CONNECT);
			if (isOk == false)
			{
				return isOk;
			}

			//CDX 版本号获取
			isOk = await cdx.IDRead();
            if (isOk == false)
            {
                return isOk;
            }
			//CDX 初始化
			isOk = await Global.DorveDor_InitAsync(cdx, 1);
			if (isOk == false)
			{
				return isOk;
			}
			return isOk;
		}
		/// <summary>
		/// Reload sequence with a progress text per step: version read at high priority, ID,
		/// database, monitor units, all servo parameters, all monitor data. The first failure among
		/// these checked steps returns false. The remaining steps' results are not checked, and a
		/// true result comes from the monitor read.
		/// </summary>
		public async Task<bool> InitSoftReset(DorveDor cdx)
		{
			Loading._T.Text = DriveMaster.Properties.Resources.正在读取版本;
            var sta = await cdx.VersionRead("", CommunicationProtocol.CommandPriorityLevel.High);
			if (!sta)
            {
                return sta;
            }
			Loading._T.Text = DriveMaster.Properties.Resources.正在读取ID;
			sta = await cdx.IDRead();
			if (!sta)
            {
                return sta;
            }
			Loading._T.Text = DriveMaster.Properties.Resources.正在加载数据库;
			sta =  await Global.DorveDor_ReLoadDB(cdx);
			if (!sta)
            {
                return sta;
            }
			Global.LoadMonitorUnitSel(cdx);

			Loading._T.Text = DriveMaster.Properties.Resources.正在读取伺服参数;
			sta = await cdx.ReadAllServoParameter(Enums.PRM_RD_CODE.STD_ALLINFO);
			if (!sta)
            {
                return sta;
            }
			Loading._T.Text = DriveMaster.Properties.Resources.正在读取监控信息;
			sta = await cdx.ReadAllMonitorData(Enums.MON_CODE.NONE);
			if (!sta)
            {
                return sta;
            }
			// The trial-run table is read only when ControlRight is 1.
			if (ControlRight == 1) await cdx.TrialRun(Enums.TRIAL_RUN_RW.READ, 0, cdx.Data.TryRun.Count);

            if (cdx.Data.dicSpecificMonitorAddr.ContainsKey("InitState"))
            {
                // Compares the upper 16 bits of the InitState monitor's raw value. When they are
                // at least 2562, all servo parameters are read a second time.
                var InitValue = cdx.Data.Mon.Find(x => x.Number == cdx.Data.dicSpecificMonitorAddr["InitState"]).OriginalValue >> 16;
                if (InitValue >= 2562)
                {
                    await cdx.ReadAllServoParameter(Enums.PRM_RD_CODE.STD_ALLINFO);
                }
            }

            #region 特性分析关闭
			//特性分析关闭，重新写入特征分析开关寄存器为0，关闭特征分析
			var mechFeatureAnalysisSwitch = cdx.Data.MAParam.Find(x => x.Num == 0);
			if (mechFeatureAnalysisSwitch != null)
			{
				mechFeatureAnalysisSwitch.LocalValue = 0;
				await cdx.WriteAnalyzeParam(mechFeatureAnalysisSwitch);
			}
            #endregion

            // The repower/soft-reset flag is cleared last, after every read and write above has
            // run.
            await Global.ClearRepowerOrSoftResetFlag(cdx);

			return sta;
        }

		#region 监控LoadingDialog状态
		/// <summary>
		/// Raises the loading counter and shows the dialog. Any exception here is swallowed.
		/// </summary>
		public void IsOpenLoading()
		{
			try
			{
				Loading.Count++;
                IsDisplayLoadingDialog = true;
			}
			catch (Exception)
			{
			}
			finally
			{

			}
		}
		/// <summary>
		/// Resets the counter to zero and hides the dialog, whatever number of opens are
		/// outstanding.
		/// </summary>
		public void IsCloseLoading()
		{
			try
			{
				Loading.Count = 0;
                IsDisplayLoadingDialog = false;
			}
			catch (Exception)
			{
			}
			finally
			{

			}
		}
		/// <summary>
		/// The increment here and the decrement in finally cancel out. With Count 2 it goes 3 then
		/// 2, and the message stays visible. With Count 0 it goes 1 then 0, so the dialog hides and
		/// the text resets to "Loading" straight away.
		/// </summary>
		public void UpdateLoadingMessage(string msg)
		{
			try
			{
                Loading.Count++;
                IsDisplayLoadingDialog = true;
                Loading.Text.Visibility = Visibility.Collapsed;
                Loading._T.Visibility = Visibility.Visible;
                Loading._T.Text = msg ?? "";
            }
            finally
            {
                Loading.Count--;
                if (Loading.Count <= 0)
                {
                    Loading._T.Text = "Loading";
                    IsDisplayLoadingDialog = false;
                }
            }
		}
		#endregion
		#endregion
	}
}
