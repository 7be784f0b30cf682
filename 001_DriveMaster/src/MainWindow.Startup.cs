/*
 * Builds the main window, connects to the drives, and keeps the connection state and toolbar in
 * step with the hardware. The constructor registers USB insert and removal handlers on CDX,
 * restores window settings and runs the modal connection dialog. SortCDX then orders the drives by
 * axis and picks the bus-specific views. Drives are held in lsCDX, indexed by the selected axis,
 * and in dic_CDX, keyed by COM port number and then by axis, so a port event reaches every drive
 * on that port. Window_Loaded builds the toolbar buttons, and Window_Closed saves settings, closes
 * the ports and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Src.DataTrace;
using DriveMaster.Src.EtherCATMonitor;
using DriveMaster.Src.SoftwareConfig;
using DriveMaster.Src.SoftwareConfig.JsonClass;
using Microsoft.Win32;
using NLog;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using File = System.IO.File;
using FontFamily = System.Windows.Media.FontFamily;
using FontStretch = System.Windows.FontStretch;
using Form = System.Windows.Forms.Form;
using Image = System.Windows.Controls.Image;
using Orientation = System.Windows.Controls.Orientation;
using ToolTip = System.Windows.Controls.ToolTip;

namespace DriveMaster
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Cleared when a USB device is removed. Insert handling runs only while it is false and
		/// sets it to true before its first await, so a second insert event is ignored.
		/// </summary>
		public bool Communication = true;

		public int m_AxisNumSendToLower;

		/// <summary>
		/// The current drive: created in the constructor, replaced by the lowest-axis entry of
		/// lsCDX in SortCDX, and used as the fallback when no axis is selected.
		/// </summary>
		public DorveDor CDX            = null;
		public global::DorveDor.Enums.MON_GROUP CurrentSelectMonGroup = global::DorveDor.Enums.MON_GROUP.常用;
		public ClassSoftwareConfig Config       = new ClassSoftwareConfig();
		/// <summary>
		/// Log lines shown in the UI; Log keeps the list near 10000 entries.
		/// </summary>
		public ObservableCollection<string> lsLog           = new ObservableCollection<string>();
		public ObservableCollection<MonitorDataAll> ocmda = new ObservableCollection<MonitorDataAll>();

		private TimeErrorStatus timeErrorStatus { get; set; } = TimeErrorStatus.Normal;
		private TimeOutStatus   timeOutStatus { get; set; }   = TimeOutStatus.Normal;

		public List<int> ResetErrorAxis { get; set; } = new List<int>();

		public bool isTryRunNeedServoOff = false;

		public bool faultFlag         = true;
		public bool isSetAll          = false;
		public bool PauseAutoReadSingleSwitchModule = false;

		public bool isNeedShow           = false;
		public bool isDispAllMon         = false;
		public bool isNeedUpdateAuthority = false;

		private int cntWait;

		public Dictionary<int, WinServoParam> dicSvr = new Dictionary<int, WinServoParam>();

		/// <summary>
		/// Maps a COM port number to a map of axis number to drive. The insert and removal handlers
		/// walk the entry for CDX's port, and SortCDX orders each inner map by axis.
		/// </summary>
		public Dictionary<int, Dictionary<int, DorveDor>> dic_CDX = new Dictionary<int, Dictionary<int, DorveDor>>();

		/// <summary>
		/// Holds the drives in axis order after SortCDX; other code indexes it by
		/// vm.CurrentAxisInfo.Index.
		/// </summary>
		public List<DorveDor> lsCDX = new List<DorveDor>();

		public List<WinInfoHasOpen> lsWinInfo = new List<WinInfoHasOpen>();

		public List<ClassSoftwareConfig.LoginInfo> loginList = new List<ClassSoftwareConfig.LoginInfo>();

		public Dictionary<string, List<MonitorData>> dic_lstMon_AllGroupAllocation =
			new Dictionary<string, List<MonitorData>>();

		private bool? _IsDisplayLoadingDialog = false;

		private int? _numberff=0;

		private bool bSevroEnabling = false;

		private bool bIniting       = false;

		public DriveProUserAuthority.Login gLogin      = new DriveProUserAuthority.Login();

		private int m_controlRight                     = 1;

		private bool m_isDriveProOnLine                = false;

		public string curDBFile                        = "";

		private DateTime _LastTime                     = DateTime.Now;

		private int numco                              = 0;

		private List<WinDataTracking> listTrac                     = new List<WinDataTracking>();

		public bool SoftReset                          = false;

		#region 构造方法

		public MainWindow()
		{
			InitializeComponent();

			// The window title carries the executing assembly's version.
			var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			this.Title  = "DriveMaster(RA/RD) Ver" + version;

			// Global.Main is set before the drive is built, so code reached from here onward can
			// use it.
			Global.Main = this;

			CDX = new DorveDor(this, 0, 0);
			// Reconnect path, which acts only after a removal set Communication to false. The
			// queues are cleared and the port list is checked on the dispatcher. Each drive
			// registered under CDX's port is then subscribed, connected over USB, identified and
			// initialized, one after another.
			CDX.USBInsertEvent += async (names, items) =>
			{
				try
				{
					if (Communication == false)
					{
						CDX.ClearList();
						CDX.ClearQueue();
						Communication = true;
						await Task.Delay(150);

						bool openCom = true;
						bool linked = false;
						Application.Current.Dispatcher.Invoke(() =>
						{
							if (SerialPort.GetPortNames().Contains(CDX?.PortName))
							{
								int port;
								// Port names are taken to start with three letters, so "COM5"
								// gives 5; an unparsable suffix leaves port at 0.
								int.TryParse(CDX.PortName.Substring(3), out port);
								if (dic_CDX.Keys.Contains(port))
								{
									foreach (KeyValuePair<int, DorveDor> item in dic_CDX[port])
									{
										// Each drive's work runs on the thread pool and is waited
										// for before the next drive starts, so drives on one port
										// are handled strictly in order.
										Task.Run(async () =>
										{
											item.Value.Subscription();
											// The port is opened only until one open succeeds.
											// With drives A and B on COM5, if A opens the port, B
											// skips OpenCOM; if A's open fails, B tries again.
											if (openCom)
											{
												if (await item.Value.OpenCOM(item.Value.PortName))
												{
													openCom = false;
												}
												else
												{
													openCom = true;
												}
											}


											bool ret = await item.Value.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT
												, false, "", CommunicationProtocol.CommandPriorityLevel.High);
											if (!ret)
											{
												// This return ends only the current drive's task;
												// the loop moves on to the next drive on the port.
												return;
											}


											ret = await item.Value.IDRead();
											if (!ret)
											{
												return;
											}

											linked = true;

											// A soft-reset drive and an already initialized drive
											// both get DorveDor_InitAsync mode 1, and an
											// uninitialized drive gets mode 2. In the last branch,
											// a successful mode 1 run clears IsDeviceInit.
											if (item.Value.IsSoftReset)
											{
												await Global.DorveDor_InitAsync(item.Value, 1);
											}
											else if (!item.Value.IsDeviceInit)
											{
												await Global.DorveDor_InitAsync(item.Value, 2);
											}
											else
											{
												if (await Global.DorveDor_InitAsync(item.Value, 1))
												{
													item.Value.IsDeviceInit = false;
												}
											}
										}).Wait();

										if (item.Value.Axis == CDX.Axis)
										{
											Logger.Debug(string.Format("Insert USB {0} Status:{1}", CDX?.PortName
												, CDX?.CommOK));
										}

										Logger.Info(sbiSerialPort.Content as string);
									}

									Dispatcher.Invoke(() =>
									{
										(trvDevs.Items[0] as TreeViewItem).IsSelected = true;
										((trvDevs.Items[0] as TreeViewItem).Items[0] as TreeViewItem).IsSelected
											= true;
									});

									// The relink dialog is modal and is shown once per port, after
									// all its drives have been processed.
									new WinRelink(Global.Main, Global.Main.CDX, DriveMaster.Properties.Res.Helper.检测到设备重新连接).ShowDialog();
								}
							}
						});
						// The status bar turns to connected only if at least one drive passed both
						// Connect and IDRead.
						if (linked)
						Dispatcher.Invoke(() =>
						{
							sbiModule.Content           = Properties.Resources.通讯正常_设备已连接;
							
							sbiModule.Foreground        = Brushes.White;
							sbiModule.Background        = Brushes.Green;
							GlobalToolKit.PowerStatus   = true;
							
							CDX.isDriveProOnLine        = true;
							
							Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
							
						});


					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex.ToString());
					Log(ex.Message);
				}
			};

			// Removal path: if CDX's port is no longer listed, every drive on that port is closed,
			// unsubscribed and marked as not communicating.
			CDX.USBRemoveEvent += (names, items) =>
			{
				try
				{
					Communication = false;

					Application.Current.Dispatcher.Invoke(() =>
					{
						if (!names.Contains(CDX?.PortName) && CDX?.PortName != null)
						{
							int port;
							int.TryParse(CDX.PortName.Substring(3), out port);
							if (dic_CDX.Keys.Contains(port))
							{
								foreach (KeyValuePair<int, DorveDor> item in dic_CDX[port])
								{
									Task.Run(async () =>
									{
										await item.Value.CloseCOM(true);
									}).Wait();
									item.Value.UnSubscription();
									// Marking the drive with CommOK false leaves the status of
									// each drive on the port showing it as disconnected.
									item.Value.CommOK = false;
								}
							}

							Debug.WriteLine(CDX.CommOK);

							sbiSerialPort.Content = Properties.Resources.串口 + CDX.PortName + Properties.Resources.断开0;
							Logger.Info(sbiSerialPort.Content as string);
						}
					});

					// This runs for every removal event, even when CDX's own port is still
					// present.
					this.Dispatcher.Invoke(() =>
					{
						sbiModule.Content         = Properties.Res.Helper.通讯异常设备已断开连接;
						sbiModule.Foreground      = Brushes.Red;
						sbiModule.Background      = Brushes.Yellow;
						GlobalToolKit.PowerStatus = false;
						CDX.isDriveProOnLine      = false;
						Global.gUser.UpdateUserOFF((int) gLogin.User.UserType, CDX);
					});
				}
				catch (Exception ex)
				{
					Logger.Error(ex.StackTrace);
				}
			};

			if (lsToolBar == null)
			{
				lsToolBar = ExFunctions.BitmapCut(@"Src/Img/Toolsbar/Toolsbar.png", 1, 20, 0, 0);
			}

			this.DataContext = this;

			// A non-negative Right value under the per-user registry key overrides Global.FunUser;
			// without the key, priority stays -1 and nothing changes.
			var priority = -1;
			var hklm     = Registry.CurrentUser;
			var software = hklm.OpenSubKey(@"Software\TD\DrivePro\Priority");
			if (software != null)
			{
				priority = (int)software.GetValue(@"Right");
				software.Close();
			}

			if (priority >= 0)
			{
				Global.FunUser = priority;
			}

			gLogin.AuthorityChanged += GLogin_AuthorityChanged;
			gLogin.AutoEnter();

			AppConfigure(false);

			string    foldname = AppDomain.CurrentDomain.BaseDirectory + "Data";
			string[] allFile = Directory.GetFileSystemEntries(foldname);
			// Files in the Data folder beside the executable whose names contain ABC are deleted
			// at startup; subdirectories are left alone.
			foreach (string f in allFile)
			{
				if (File.Exists(f))
				{
					var filename = Path.GetFileNameWithoutExtension(f);

					if (filename.Contains("ABC"))
					{
						File.Delete(f);
					}
				}
			}

			// 连接请选择
			win.wConn = new WinConnect(this, false);
			// The connection dialog is modal, so the rest of the constructor, including SortCDX,
			// waits until it closes.
			win.wConn.ShowDialog();

			// 将主页面放到最前到
			this.BringIntoView();
			this.Topmost = true;

			// 排序
			SortCDX();

			mnuDSPFirmwareUpgrade.Header = Properties.Res.Helper.DSP固件升级;
			sbiAuthTime.DataContext      = gLogin;
			sbiUser.DataContext          = gLogin.User;

			// The refresh timer ticks every 500 ms at ApplicationIdle priority, so ticks run only
			// when the dispatcher has no higher-priority work.
			var timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
			timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
			timer.Tick += MainWindow_TimerRefresh;
			timer.Start();

			mnuSvrParam.Header = Properties.Resources.伺服参数;
			mnuSvrParamOffLine.Header = Properties.Res.Helper.离线伺服参数;
			mnuSvrParamCompara.Header = Properties.Res.Helper.伺服参数对比;
			mnuDeviceAliases.Header   = Properties.Res.Helper.备注信息;
			mnuReset.Header = Properties.Res.Helper.软复位;
			mnuClrFault.Header = Properties.Resources.故障清除;
			mnuQstop.Header = Properties.Resources.急停;

			// With no drive, a default one is registered in lsCDX and under port key 0 in dic_CDX,
			// and its database is reloaded. Otherwise the background thread starts, and the
			// encoder-offset menu shows only for databases whose name contains CDRD.
			if (CDX == null)
			{
				CDX = new DorveDor(this, 0, 0);
				lsCDX.Add(CDX);
				var dic = new Dictionary<int, DorveDor>();
				dic.Add(CDX.Axis, CDX);
				dic_CDX.Add(0, dic);

				Global.DorveDor_ReLoadDB(CDX);
			}
			else
			{
				//初始化成功
				Global.StartThreadPro();

				if (CDX.dbName.Contains("CDRD"))
				{
					mnuEncoderOriginOffset.Visibility = Visibility.Visible;
				}
				else
				{
					mnuEncoderOriginOffset.Visibility = Visibility.Collapsed;
				}
			}

			readPdoAll = new ReadPdoAll();
		}

		/// <summary>
		/// Runs the same reconnect sequence as the constructor's insert handler, but directly on
		/// the caller's thread. Here a drive that fails Connect or IDRead returns from the whole
		/// method, which skips the later drives and the status update.
		/// </summary>
		private async void CDX_USBInsertEvent(string[] names, string[] InsertItems)
		{
			if (Communication)
				return;

			try
			{
				CDX.ClearList();
				CDX.ClearQueue();
				Communication = true;
				await Task.Delay(150);

				bool openCom = true;
				bool linked = false;
                if (SerialPort.GetPortNames().Contains(CDX?.PortName))
                {
                    int port;
                    int.TryParse(CDX.PortName.Substring(3), out port);
                    if (dic_CDX.Keys.Contains(port))
                    {
                        foreach (KeyValuePair<int, DorveDor> item in dic_CDX[port])
                        {

                            item.Value.Subscription();
                            if (openCom)
                            {
                                if (await item.Value.OpenCOM(item.Value.PortName))
                                {
                                    openCom = false;
                                }
                                else
                                {
                                    openCom = true;
                                }
                            }
                            
                            bool ret = await item.Value.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT
                                , false, "", CommunicationProtocol.CommandPriorityLevel.High);
                            if (!ret)
                            {
                                return;
                            }

                            ret = await item.Value.IDRead();
                            if (!ret)
                            {
                                return;
                            }

                            linked = true;

                            if (item.Value.IsSoftReset)
                            {
                                await Global.DorveDor_InitAsync(item.Value, 1);
                            }
                            else if (!item.Value.IsDeviceInit)
                            {
                                await Global.DorveDor_InitAsync(item.Value, 2);
                            }
                            else
                            {
                                if (await Global.DorveDor_InitAsync(item.Value, 1))
                                {
                                    item.Value.IsDeviceInit = false;
                                }
                            }

                            if (item.Value.Axis == CDX.Axis)
                            {
                                Logger.Debug($"Insert USB {CDX?.PortName} Status:{CDX?.CommOK}");
                            }
                        }

                        Dispatcher.Invoke(() =>
                        {
                            (trvDevs.Items[0] as TreeViewItem).IsSelected = true;
                            ((trvDevs.Items[0] as TreeViewItem).Items[0] as TreeViewItem).IsSelected = true;
                        });

                        new WinRelink(Global.Main, Global.Main.CDX, DriveMaster.Properties.Res.Helper.检测到设备重新连接).ShowDialog();
                    }
                }
				if (!linked)
					return;
				sbiModule.Content       = DriveMaster.Properties.Resources.通讯正常_设备已连接;
				sbiModule.Background    = System.Windows.Media.Brushes.Green;
				sbiModule.Foreground    = Brushes.White;
				GlobalToolKit.PowerStatus = true;
				CDX.isDriveProOnLine = true;
				Global.gUser.UpdateUserAuthority((int)gLogin.User.UserType, CDX);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.ToString());
				Log(ex.Message);
			}
		}

		/// <summary>
		/// 将连接的模块排序
		/// </summary>
		private void SortCDX()
		{
			// dic_CDX is copied first so the loop can write sorted inner maps back into dic_CDX
			// while it enumerates only the copy.
			var tempDic             = new Dictionary<int,Dictionary<int,DorveDor>>();
			var dicSorted           = new Dictionary<int, DorveDor>();

			foreach (var keyValuePair in dic_CDX)
			{
				tempDic.Add(keyValuePair.Key, keyValuePair.Value);
			}

			foreach (var keyValuePair in tempDic)
			{
				dicSorted = keyValuePair.Value.OrderBy(o => o.Key)
					.ToDictionary(p => p.Key, p => p.Value);
				dic_CDX[keyValuePair.Key] = dicSorted;
			}

			if (lsCDX.Count > 0)
			{
				lsCDX.Sort((x, y) => x.Axis.CompareTo(y.Axis));

				// After sorting, the lowest-axis drive becomes CDX; with an empty lsCDX, CDX is
				// kept.
				CDX = lsCDX[0];
			}

			// The bus letter picks the status views: C shows the CANopen view and menu, E and P
			// show the EtherCAT status and menu, and U hides both. Any other value changes
			// nothing.
			if (CDX?.BusWay == "C")
			{
				ucEtherCATSta.Visibility     = Visibility.Collapsed;

				_CANopenView.Visibility      = Visibility.Visible;
				mnuEtherCATMonitor.Visibility = Visibility.Collapsed;
				mnuCANopenMonitor.Visibility = Visibility.Visible;
			}
			else if (CDX?.BusWay == "E")
			{
				ucEtherCATSta.Visibility     = Visibility.Visible;

				_CANopenView.Visibility      = Visibility.Collapsed;
				mnuEtherCATMonitor.Header    = Properties.Resources.EtherCAT监控;
				mnuEtherCATMonitor.Visibility = Visibility.Visible;
				mnuCANopenMonitor.Visibility = Visibility.Collapsed;
			}
			else if (CDX?.BusWay == "U")
			{
				ucEtherCATSta.Visibility     = Visibility.Collapsed;

				_CANopenView.Visibility      = Visibility.Collapsed;
				mnuEtherCATMonitor.Visibility = Visibility.Collapsed;
				mnuCANopenMonitor.Visibility = Visibility.Collapsed;
			}
			else if (CDX?.BusWay == "P")
			{
				mnuEtherCATMonitor.Visibility = Visibility.Visible;
				mnuCANopenMonitor.Visibility = Visibility.Collapsed;

				mnuEtherCATMonitor.Header      = Properties.Resources.EtherCAT监控;

				ucEtherCATSta.Visibility     = Visibility.Visible;
				_CANopenView.Visibility      = Visibility.Collapsed;
			}
		}

		private void GLogin_AuthorityChanged(object sender, DriveProUserAuthority.AUTH_EVENT e)
		{
			// On a login change, function authority is taken from the user's DevAuthority before
			// user and control authority are applied again.
			Global.FunUser = Global.Main.gLogin.User.DevAuthority;

			Global.gUser.UpdateUserAuthorityAll((int)gLogin.User.UserType);

			Global.gUser.SetControlAuthority(Global.Main, CDX, (int) gLogin.User.UserType);
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Pins the UI thread to processor 0 through an affinity mask of 1.
			GlobalToolKit.SetThreadAffinityMask(GlobalToolKit.GetCurrentThread(), new UIntPtr(1));
			AddWindowToTable();

			// The login list pairs role labels with the values 0 to 7 in this order.
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.User0, Value = 0 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.User1, Value = 1 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.Engineer0, Value = 2 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.Engineer1, Value = 3 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.Tester0, Value = 4 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.Tester1, Value = 5 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.Developer0, Value = 6 });
			loginList.Add(new ClassSoftwareConfig.LoginInfo() { User = Src.SoftwareConfig.Res.Helper.Developer1, Value = 7 });

			// btnNames and tooltips are parallel arrays indexed the same way, and each holds 19
			// entries.
			var btnNames = new[]
			{
				"btnScan", "btnConnect", "btnLogin", "btnWizards", "btnServoParam", "btnObjDict", "btnCtlRight"
				, "btnEncoder"
				, "btnMotorMode", "btnRotorAngle", "btnTryRun"
				, "btnPrmIdentify", "btnMechanicalAnalysis", "btnTrace", "btnEtherCATMonitor", "btnCANopenMonitor"
				, "btnReset"
				, "btnClrFault", "btnQstop"
			};

			var tooltips = new[]
			{
				Properties.Resources.搜索0, Properties.Res.Helper.连接当前模块, Properties.Resources.登陆, Properties.Res.Helper.电机配置向导, Properties.Resources.伺服参数,
				Properties.Resources.对象字典, Properties.Resources.控制权, Properties.Resources.编码器控制, Properties.Resources.电机运行模式, Properties.Resources.磁极相位角,
				Properties.Resources.试运行, Properties.Resources.系统参数辨识, Properties.Res.Helper.机械特性分析, Properties.Resources.数据追踪, Properties.Resources.EtherCAT_监控, 
				Properties.Res.Helper.CANopen监控, Properties.Resources.软复位, Properties.Resources.故障清除, Properties.Resources.急停
			};

			//加载图片
			lsToolBar.Clear();
			lsToolBar = ExFunctions.BitmapCut(@"Src/Img/Toolsbar/Toolsbar.png", 1, 20, 0, 0);
			// For CCR_C databases, the all-values monitor menu is relabelled for CANopen, and
			// toolbar image 14 is replaced by the CANopen icon when more than 15 images were cut.
			if (CDX?.dbName.Contains("CCR_C") == true)
			{
				mnutrEtherCATMonitorValueAll.Header   = Properties.Res.Helper.CANopen监控_所有;
				mnutrEtherCATMonitorValueAll.Visibility = Visibility.Visible;

				if (lsToolBar?.Count > 15)
				{
					Image img = new Image()
					{
						Source = new BitmapImage(new Uri(
							@"pack://application:,,,/Src/CANopenMonitor/img/64.ico")),
						Width  = 16,
						Height = 16
					};

					lsToolBar[14] = (BitmapSource)img.Source;
				}
			}

			// Indexes 0 (btnScan) and 3 (btnWizards) get no button. Buttons above index 14 take
			// image i - 1, so btnEtherCATMonitor (14) and btnCANopenMonitor (15) both use image
			// 14, and btnReset (16) uses image 15.
			for (int i = 1; i < btnNames.Length; ++i)
			{
				if (i == 3) continue;
				var sp = new StackPanel {Orientation = Orientation.Horizontal};

				if (i > 14)
				{
					sp.Children.Add(new Image
					{
						Width = 30, Height = 30, Stretch = Stretch.Uniform, Source = lsToolBar[i - 1]
						, HorizontalAlignment = HorizontalAlignment.Left
					});
				}
				else
				{
					sp.Children.Add(new Image
					{
						Width = 30, Height = 30, Stretch = Stretch.Uniform, Source = lsToolBar[i]
						, HorizontalAlignment = HorizontalAlignment.Left
					});
				}

				var btn = new Button()
				{
					Margin = new Thickness(3), ToolTip = tooltips[i], Content = sp
					, Name = btnNames[i]
				};

				// Only one of the two monitor buttons stays visible: CANopen for CCR_C databases,
				// EtherCAT for others. When CDX is null, both stay visible.
				if (CDX?.dbName.Contains("CCR_C") == true && btn.Name == "btnEtherCATMonitor")
				{
					btn.Visibility = Visibility.Collapsed;
				}

				if (CDX?.dbName.Contains("CCR_C") == false && btn.Name == "btnCANopenMonitor")
				{
					btn.Visibility = Visibility.Collapsed;
				}

				// Index 15, the CANopen monitor button, is also hidden for CDS7S databases.
				if (CDX?.dbName?.Contains("CDS7S") == true && i == 15)
				{
					btn.Visibility = Visibility.Collapsed;
				}
				
				btn.Click += MenuClick;
				tbTools.Items.Add(btn);
				// A thin separator follows the buttons at indexes 2, 5, 10 and 15.
				if (i == 2 || i == 5 || i == 10 || i == 15)
				{
					var border = new Border()
					{
						BorderThickness = new Thickness(1), Margin = new Thickness(10)
						, BorderBrush   = Brushes.LightGray, Width = 1
						, Background    = Brushes.White
					};
					tbTools.Items.Add(border);
				}
			}

			var buf_userPriority = SwitchUser2Disp(Global.FunUser);
			Global.Main.sbiUser.Content = buf_userPriority;
			Global.Main.sbiUser.Content = Global.FunUser;

			SetTreeViewSelectItem();
			Global.gUser.UpdateUserAuthority((int) gLogin.User.UserType, CDX);
			
			// Drives are processed one at a time, each awaited before the next.
			foreach (var cdx in lsCDX)
			{
				await Global.ClearRepowerOrSoftResetFlag(cdx);
			}
			

			// win.wMain is assigned only after loading has finished.
			win.wMain = this;
		}

		private void SetItemHeader(TreeView treeView)
		{
			for (int i = 0; i < treeView.Items.Count; i++)
			{
				TreeViewItem item = (TreeViewItem)treeView.Items[i];
				for (int j = 0; j < item.Items.Count; j++)
				{
					TreeViewItem subItem = (TreeViewItem)item.Items[j];
					DorveDor cdx        = subItem.Tag as DorveDor;
					
					// Appends the same fixed bracketed tag to every second-level tree item header.
					subItem.Header = subItem.Header + " [" + "5A" + "]";
				}
			}
		}

		/// <summary>
		/// 将用户名转换为对应的字符串
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public string SwitchUser2Disp(object obj)
		{
			var  str = "";

			// Maps a stored role name to its localized resource. Unknown names give an empty
			// string, and a null obj throws on ToString.
			switch (obj.ToString())
			{
				case "初级用户":
					str = Properties.Resources.初级用户;
					break;
				case "高级用户":
					str = Properties.Resources.高级用户;
					break;
				case "保留":
					str = Properties.Res.Helper.保留;
					break;
				case "工程师":
					str = Properties.Resources.工程师;
					break;
				case "高级工程师":
					str = Properties.Res.Helper.高级工程师;
					break;
				case "工程师管理员":
					str = Properties.Res.Helper.工程师管理员;
					break;
				case "测试专员":
					str = Properties.Res.Helper.测试专员;
					break;
				case "高级测试专员":
					str = Properties.Res.Helper.高级测试专员;
					break;
				case "测试管理员":
					str = Properties.Res.Helper.测试管理员;
					break;
				case "开发者":
					str = Properties.Res.Helper.开发者;
					break;
				case "高级开发者":
					str = Properties.Res.Helper.高级开发者;
					break;
				default:
					break;
			}

			return str;
		}

		//窗口关闭事件
		private async void Window_Closed(object sender, EventArgs e)
		{
			// The window position goes into the global settings, which are saved before
			// AppConfigure(true) records it in Config.
			GlobalToolKit.SysConfig.WindowLeft = this.Left;
			GlobalToolKit.SysConfig.WindowTop  = this.Top;
			GlobalToolKit.SaveConfig();
			AppConfigure(true);
			// Only the first drive in each port's map is closed and unsubscribed before the inner
			// loop breaks.
			foreach (var item in dic_CDX)
			{
				foreach (var subitem in item.Value)
				{
					await subitem.Value.CloseCOM(false);
					subitem.Value.UnSubscription();
					break;
				}
			}

			Process.GetCurrentProcess().Kill();
			Global.ExitThreadPro = true;
			Application.Current.Shutdown();
		}

		public void Log(string desc)
		{            
			// BeginInvoke lets any thread log without blocking. Once more than 10000 lines are
			// held, the oldest is dropped before each add.
			this.Dispatcher.BeginInvoke(() =>
			{
				if (lsLog.Count > 10000) lsLog.RemoveAt(0);
				lsLog.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + desc);
			});
		}

		private void Init()
		{
			sbiAuthTime.DataContext = gLogin;
			sbiUser.DataContext     = gLogin.User;
		}

		/// <summary>
		/// 读取参数状态
		/// </summary>
		/// <param name="isSave"></param>
		public void AppConfigure(bool isSave)
		{
			if (isSave)
			{
				// The save path stores geometry and device-list width first; serial port settings
				// are stored only when CDX exists.
				Config.WindowPos       = new Point((int) Left, (int) Top);
				Config.WindowSize      = new Size((int) Width, (int) Height);
				Config.WindowState     = (int) WindowState;
				Config.GUI_DevListWidth = (int)colDevs.ActualWidth;
				Logger.Info("AppConfigure:Save:"+Config.GUI_DevListWidth.ToString());
				//保存串口
				if (CDX == null) return;
				Config.Serial_Port     = CDX.PortNumber;
				Config.Serial_PortOpen = CDX.IsOpen ? 1 : 0;
			}
			else
			{ //计算窗口大小
				// The load path places the window at the top-left at 1000 by 600, restores only
				// WindowState from Config, and clamps the device-list width to at least 280.
				Left   = 0;
				Top    = 0;
				Width  = Math.Max(800, 1000);
				Height = Math.Max(600, 600);
				WindowState = (WindowState)Config.WindowState;
				//计算设备列表宽度
				if (Config.GUI_DevListWidth < 280) Config.GUI_DevListWidth = 280;
				colDevs.Width = new GridLength(Config.GUI_DevListWidth);
				Logger.Info("AppConfigure:Open:"+Config.GUI_DevListWidth.ToString());

				// The window resource ShowToolsbarText is set from Config.ToolsbarText.
				Resources["ShowToolsbarText"] = Config.ToolsbarText ? Visibility.Visible : Visibility.Collapsed;

			}
		}
		#endregion
	}
}
