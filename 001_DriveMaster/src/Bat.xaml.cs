/*
 * Runs one backup or one restore of servo drive parameters as soon as the window is built, then
 * closes the window. The constructor fills six hidden per-axis rows and binds the window to a
 * shared MessageAG, whose text and progress value both operations update. Backup opens the serial
 * port and connects to each axis in turn. It picks a parameter database from the first axis's
 * device type, reads all parameters in batches and writes one CSV file with a column per axis.
 * Restore parses that CSV back into per-axis lists and writes each value to its axis; every path
 * ends in the CloseDM countdown except an exception during restore.
 */
using DorveDor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace DriveMaster
{
    /// <summary>
    /// Bat.xaml 的交互逻辑
    /// </summary>
    public partial class Bat : Window
    {
        /// <summary>
        /// Holds one display row per axis and is indexed directly by axis number; it has exactly
        /// six entries, each hidden until its axis finishes or fails.
        /// </summary>
        public List<AxisModels> axis1 = new List<AxisModels>();
        public MessageAG messageAG = new MessageAG();
        /// <summary>
        /// A type of "b" selects backup and anything else selects restore. num is the axis count,
        /// com the serial port name, and add the CSV file name without extension, resolved against
        /// the application base directory.
        /// </summary>
        public Bat(string type, string com, int num, string add = "")
        {
            InitializeComponent();
            for (int i = 0; i < 6; i++)
            {
                this.axis1.Add(new AxisModels { IsSelected = Visibility.Hidden, solidColorBrush = Brushes.Black });
            }
            this.ddc.ItemsSource = axis1;
            this.abc.DataContext = messageAG;
            if (type == "b")
            {
                this.Title = "备份";
                // These async void calls return at their first await, so the constructor finishes
                // and the window is shown while the work continues on the UI thread.
                BackupSvr(num,com,add);
            }
            else
            {
                this.Title = "恢复";
                RestoreSvr(num, com,add);
            }

        }

        private async void BackupSvr(int axis,string com,string name)
        {
            try
            {
                messageAG.DisplayName = string.Empty;
                // A single connection object serves all axes; setting Axis and calling
                // Subscription before Connect retargets it to the next axis.
                DorveDor dorveDor = new DorveDor(null, 0, 0);
                List<BackData> listData = new List<BackData>();
                bool sta = await dorveDor.OpenCOM(com);
                if (!sta)
                {
                    messageAG.DisplayName = "提示：串口" + com + "打开失败，driveMaster运行请关闭！";
                    CloseDM();
                    return;
                }
                for (int i = 0; i < axis; i++)
                {
                    dorveDor.Axis = i;
                    dorveDor.Module = 0;
                    dorveDor.Prop = 7;
                    dorveDor.Subscription();

                    sta = await dorveDor.Connect(Enums.CONNECT_ID.USB, Enums.CONNECT_REQ.CONNECT, true, "", CommunicationProtocol.CommandPriorityLevel.High);
                    if (!sta)
                    {
                        axis1[i].DisplayName = string.Format("轴{0}失败", i + 1);
                        axis1[i].IsSelected = Visibility.Visible;
                        axis1[i].solidColorBrush = Brushes.Red;
                        Console.WriteLine(String.Format("It is error: 轴{0}连接失败", i + 1));
                        Console.Error.WriteLine(String.Format("Random Error: 轴{0}连接失败", i + 1));
                        CloseDM();
                        // A failed axis ends the backup without writing the CSV, whose columns
                        // are numbered by drive axis.
                        return;
                    }
                    // Runs only when i is 0, and the database file chosen here stays in effect for
                    // every later axis.
                    if (i == 0)
                    {
                        // The first dash-separated field of the device type picks the family; for
                        // CDRD, the fifth field and then the firmware branch narrow the choice of
                        // file. A type with fewer than five fields throws at the CDRD check and
                        // ends in the catch block. For CDLD, a branch other than 0 or 1 leaves
                        // dbFile unchanged.
                        switch (dorveDor.Data.Info.Connection.DeviceType.Split('-')[0])
                        {
                            case "CDRD":
                                if (dorveDor.Data.Info.Connection.DeviceType.Split('-')[4] == "C01")
                                {
                                    dorveDor.dbFile = AppDomain.CurrentDomain.BaseDirectory + @"db\CDRD_E_cn_C01.db";
                                }
                                else if (dorveDor.Data.Info.Connection.FirmwareBranchNumber == 4)
                                {
                                    dorveDor.dbFile = AppDomain.CurrentDomain.BaseDirectory + @"db\CDRD_E_cn_B0100.db";
                                }
                                else
                                {
                                    dorveDor.dbFile = AppDomain.CurrentDomain.BaseDirectory + @"db\CDRD_E_cn.db";
                                }
                                break;
                            case "CDRA":
                                dorveDor.dbFile = AppDomain.CurrentDomain.BaseDirectory + @"db\CDRA_E_cn.db";
                                break;
                            case "CDLD":
                                if (dorveDor.Data.Info.Connection.FirmwareBranchNumber == 0)
                                {
                                    dorveDor.dbFile = AppDomain.CurrentDomain.BaseDirectory + @"db\CDLD_E_cn_E.db";
                                }
                                if (dorveDor.Data.Info.Connection.FirmwareBranchNumber == 1)
                                {
                                    dorveDor.dbFile = AppDomain.CurrentDomain.BaseDirectory + @"db\CDLD_E_cn_P.db";

                                }
                                break;
                            default:
                                break;
                        }
                        Database.Database_GetIDInformation(dorveDor, "V1.0.0.0_Prop_VerInfo", ref dorveDor.Data.lsVer);
                        //软件版本
                        sta = await dorveDor.VersionRead("", CommunicationProtocol.CommandPriorityLevel.High);
                        // The VersionRead just above supplies lsVer[1].DeviceDataBaseVerion, which
                        // prefixes the parameter table name, so this load must follow it.
                        Database.Database_GetSvrParamProp(dorveDor, dorveDor.Data.lsVer[1].DeviceDataBaseVerion + "_Prop_SvrPrm", ref dorveDor.Data.Svr, true);
                    }
                    // Fills the values in dorveDor.Data.Svr for the current axis, which the loop
                    // below copies into a BackData entry.
                    sta = await this.ReadAllServoParameter(dorveDor);
                    if (!sta)
                    {
                        // A failed read leaves the previous axis's values in Data.Svr, so the axis
                        // is marked failed and, like a failed connection, ends the backup.
                        axis1[i].DisplayName = string.Format("轴{0}失败", i + 1);
                        axis1[i].IsSelected = Visibility.Visible;
                        axis1[i].solidColorBrush = Brushes.Red;
                        Console.WriteLine(String.Format("It is error: 轴{0}读取失败", i + 1));
                        Console.Error.WriteLine(String.Format("Random Error: 轴{0}读取失败", i + 1));
                        CloseDM();
                        return;
                    }
                    this.axis1[i].DisplayName = $"轴{i + 1}完成";
                    this.axis1[i].IsSelected = Visibility.Visible;
                    this.axis1[i].solidColorBrush = Brushes.Green;
                    BackData backData = new BackData()
                    {
                        AxisSum = axis,
                        Dtime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"),
                    };
                    backData.list = new List<SvrData>();
                    backData.VerSvr = dorveDor.Data.lsVer[1].DeviceDataBaseVerion;
                    foreach (var item in dorveDor.Data.Svr)
                    {
                        // Num is the parameter address, which becomes the first CSV column.
                        backData.list.Add(new SvrData { Num = item.Address, AxisNum = dorveDor.Axis,ValueText = item.Value });
                    }
                    listData.Add(backData);
                }

                System.Text.UTF8Encoding utf8BOM = new System.Text.UTF8Encoding(true);
                string csvFilePath = AppDomain.CurrentDomain.BaseDirectory + "\\" + name + ".csv";
                using (StreamWriter writer = new StreamWriter(csvFilePath, false, utf8BOM))
                {
                    string[] arrPara = new string[0];
                    string title = string.Empty;
                    // Builds the rows column by column: arrPara starts as the addresses of the
                    // first entry, and each entry appends its values. Example: two axes with
                    // addresses 0 and 1 give the header "序号,轴1值,轴2值" and the rows "0,a0,b0" and
                    // "1,a1,b1". Every entry must have at least as many parameters as the first,
                    // or the indexing throws into the catch block.
                    for (int i = 0; i < listData.Count; i++)
                    {
                        if (i == 0)
                        {
                            writer.WriteLine(string.Format("轴数:{0}",listData[i].AxisSum));
                            writer.WriteLine("版本:" + listData[i].VerSvr);
                            writer.WriteLine("时间:" + listData[i].Dtime);
                            arrPara = new string[listData[i].list.Count];
                            arrPara = listData[i].list.Select(x => x.Num.ToString()).ToArray();
                            title = "序号";
                        }
                        for (int j = 0; j < listData[i].list.Count; j++)
                        {
                            arrPara[j] = arrPara[j] + "," + listData[i].list[j].ValueText.ToString();
                        }
                        title += string.Format(",轴{0}值", i + 1);
                    }
                    writer.WriteLine(title);
                    foreach (var item in arrPara)
                    {
                        writer.WriteLine(item);
                    }
                }

                Console.WriteLine(String.Format("It is ok"));
                CloseDM();
            }
            catch (Exception)
            {
                Console.WriteLine(String.Format("It is error: 程序发生异常错误，备份失败"));
                Console.Error.WriteLine(String.Format("Random Error: 程序发生异常错误，备份失败"));
                CloseDM();
            }
        }

        private void CloseDM()
        {
            // Each call starts its own timer, because this DispatcherTimer constructor starts it
            // immediately. Ticks one second apart show 3, 2, 1 and 0 in label7, and the fourth
            // tick stops the timer and closes the window, about four seconds after the call.
            int currentProgress = 0;
            // 使用 DispatcherTimer 在 UI 线程更新进度
            new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, (o, e) =>
            {
                currentProgress++;
                label7.Content = (4 - currentProgress).ToString();
                if (currentProgress > 3)
                {
                    DispatcherTimer timer = o as DispatcherTimer;
                    if (timer != null)
                    {
                        timer.Stop();
                        this.Close();
                    }
                }
            }, Dispatcher.CurrentDispatcher);
        }

        public async Task<bool> ReadAllServoParameter(DorveDor dorveDor)
        {
            bool sta = await dorveDor.ReadAllServoParameter(Enums.PRM_RD_CODE.STD_ALLINFO, v => messageAG.ValuePar = v);
            messageAG.ValuePar = 100;

            return sta;
        }

        private async void RestoreSvr(int axis, string com,string name)
        {
            try
            {
                // Returns before the port is opened, so a missing file never touches the drive.
                if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\" + name + ".csv"))
                {
                    messageAG.DisplayName = "提示：没有在程序下找到"+ name + ".csv文件！";
                    Console.WriteLine("It is error: 没有在程序下找到"+ name + ".csv文件");
                    Console.Error.WriteLine("Random Error: 没有在程序下找到"+ name + ".csv文件");
                    CloseDM();
                    return;
                }
                messageAG.DisplayName = string.Empty;
                DorveDor dorveDor = new DorveDor(null, 0, 0);
                bool sta = await dorveDor.OpenCOM(com);
                if (!sta)
                {
                    messageAG.DisplayName = "提示：串口" + com + "打开失败，driveMaster运行请关闭！";
                    Console.WriteLine("It is error: 串口"+ com + "打开失败，driveMaster运行请关闭！");
                    Console.Error.WriteLine("Random Error: 串口" + com + "打开失败，driveMaster运行请关闭！");
                    CloseDM();
                    return;
                }
                String lines = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "\\" + name + ".csv");

                List<BackData> list = new List<BackData>();

                // Splits on CRLF only, which StreamWriter.WriteLine writes on Windows, and drops
                // blank lines. RemoveRange then skips the axis count, version, time and header
                // lines, so a file with fewer than four lines throws.
                List<string> arr = lines.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList().Where(x => !string.IsNullOrEmpty(x)).ToList();
                arr.RemoveRange(0, 4);
                // The column count of the first data row minus the address column gives the number
                // of axes stored; for example, "0,12,34" has 3 columns and so yields two axis
                // lists.
                int arrLength = arr[0].Split(',').Length;
                for (int i = 0; i < arrLength -1; i++)
                {
                    List<SvrData> listArr = new List<SvrData>();
                    for (int j = 0; j < arr.Count; j++)
                    {
                        // Num is the address in the first column; the values are parsed as
                        // Int64, and non-numeric text throws into the catch block.
                        listArr.Add(new SvrData()
                        {
                            Num = Convert.ToInt32(arr[j].Split(',')[0]),
                            AxisNum = i,
                            ValueText = Convert.ToInt64(arr[j].Split(',')[i+1])
                        });
                    }

                    list.Add(new BackData()
                    {
                        list = listArr
                    });
                }
                for (int i = 0; i < axis; i++)
                {
                    dorveDor.Axis = i;
                    dorveDor.Module = 0;
                    dorveDor.Prop = 7;
                    dorveDor.Subscription();
                    sta = await dorveDor.Connect(Enums.CONNECT_ID.USB, Enums.CONNECT_REQ.CONNECT, true, "", CommunicationProtocol.CommandPriorityLevel.High);
                    if (!sta)
                    {
                        axis1[i].DisplayName = string.Format("轴{0}失败", i + 1);
                        axis1[i].IsSelected = Visibility.Visible;
                        axis1[i].solidColorBrush = Brushes.Red;
                        Console.WriteLine(String.Format("It is error: 轴{0}连接失败", i + 1));
                        Console.Error.WriteLine(String.Format("Random Error: 轴{0}连接失败", i + 1));
                        continue;
                    }
                    // list[i] must exist for every axis up to the requested count, so a file with
                    // fewer value columns than axes throws here.
                    sta = await this.WriteAllServoParameter(dorveDor, list[i].list);
                    this.axis1[i].DisplayName = sta ? $"轴{i + 1}完成" : $"轴{i + 1}失败";
                    this.axis1[i].IsSelected = Visibility.Visible;
                    this.axis1[i].solidColorBrush = sta ? Brushes.Green : Brushes.Red;
                }

                Console.WriteLine(String.Format("It is ok"));
                CloseDM();
            }
            catch (Exception)
            {
                // Unlike backup, this path sets the message but does not call CloseDM, so the
                // window stays open showing it.
                Console.WriteLine(String.Format("It is error: 程序发生异常错误，恢复失败！"));
                Console.Error.WriteLine(String.Format("Random Error: 程序发生异常错误，恢复失败！"));
                messageAG.DisplayName = "提示：程序发生异常错误，恢复失败！";
            }

        }

        public async Task<bool> WriteAllServoParameter(DorveDor dorveDor,List<SvrData> list)
        {
            bool sta = true;
            // With an empty list, d is Infinity, the loop is skipped and progress is set to 100.
            Double d = 100.0 / list.Count;
            int i = 0;
            foreach (var item in list)
            {
                // The Int64 value is cast to UInt32 unchecked, so -1 becomes 4294967295. Writes
                // run one at a time. The file holds every address and the drive refuses the
                // read-only and reserved ones, so sta is false only if a write failed to a
                // parameter that the database the constructor loaded marks writable (RW "Y").
                bool ok = await dorveDor.ServoParamaterWrite(Enums.PRM_WR_CODE.CURRENT, item.Num, (UInt32)item.ValueText, "", CommunicationProtocol.CommandPriorityLevel.High);
                sta &= ok || dorveDor.Data.Svr[item.Num].Attribute.RW != "Y";
                i++;
                //更新进度
                messageAG.ValuePar = Math.Round(i * d,2);
            }
            messageAG.ValuePar = 100;

            return sta;
        }
    }
    /// <summary>
    /// One axis's backup: the header metadata plus its parameter values. Restore fills only list.
    /// </summary>
    public class BackData
    {
        public int AxisSum { set; get; }
        public string VerSvr { set; get; }
        public string Dtime { set; get; }
        public List<SvrData> list { set; get; }
    }
    public class SvrData
    {
        /// <summary>
        /// Holds the parameter address (the first CSV column); AxisNum is the
        /// zero-based axis.
        /// </summary>
        public int Num { set; get; }
        public int AxisNum { set; get; }
        public Int64 ValueText { set; get; }
    }
}
