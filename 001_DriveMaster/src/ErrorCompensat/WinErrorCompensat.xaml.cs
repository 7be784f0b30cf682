/*
 * Edits a position error compensation table held in the shared drive object's Data.ecc, and keeps
 * the parameter fields, the point list and the chart in step with it. File menu handlers create a
 * new table or move it to and from XML with XmlSerializer, and the apply button checks the
 * parameter fields and writes them back into the model. Device transfers run on worker tasks and
 * move point values in batches of ten IDs and floats, with the parameter writes placed between two
 * write-protect selector writes. Each point's ValueUpdate event redraws the chart on the UI
 * thread, and UpdataUI must run after Data.ecc is replaced so the controls follow the new object.
 */
using DorveDor;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace DriveMaster.Src.ErrorCompensat
{
    public partial class WinErrorCompensat : Window
    {
        private const byte ERR_TABLE_DATA_SIZE = 10;

        /// <summary>
        /// Drive connection shared with the owner window; its Data.ecc holds the table being edited
        /// and is replaced outright by New, Open and Read, so handlers fetch it again each time
        /// instead of caching it.
        /// </summary>
        private readonly DriveMaster.DorveDor _cdx;
        /// <summary>
        /// Lock object for the apply handler, so only one pass through it changes the model at a
        /// time.
        /// </summary>
        private readonly object locker = new object();

        private Random rnd = new Random();
        /// <summary>
        /// Series collection given to the chart; it always holds a single series that is rebuilt
        /// from the points on each redraw.
        /// </summary>
        private ObservableCollection<LineSeries> mydata = new ObservableCollection<LineSeries>();

        /// <summary>
        /// Takes the owning window and the shared drive object; every visible caption is filled
        /// here from the resource tables, so the XAML holds no text of its own.
        /// </summary>
        public WinErrorCompensat(Window mainWin, DriveMaster.DorveDor mcdx)
        {
            // Owner is set before InitializeComponent so that the CenterOwner startup location has
            // a window to center on.
            Owner = mainWin;
            _cdx = mcdx;
            this.InitializeComponent();
            // Menu captions; the same resource entries are reused for the quick-operation buttons
            // below, so both paths show the same labels.
            mnuFile.Header = Properties.Res.Helper.补偿文件_F;
            mnuNewFile.Header = Properties.Res.Helper.新建_N;
            mnuOpenFile.Header = Properties.Res.Helper.打开_O;
            mnuSaveFile.Header = Properties.Res.Helper.保存_S;
            mnuSaveAsFile.Header = Properties.Res.Helper.另存为_A;
            mnuDriver.Header = Properties.Res.Helper.数据同步_F;
            mnuReadFromDevice.Header = Properties.Res.Helper.从驱动器读取;
            mnuSendToDevice.Header = Properties.Res.Helper.保存到驱动;
            mnuInitializeInfo.Header = Properties.Res.Helper.初始化补偿表参数和数据;
            lbCurFile.Content = Properties.Res.Helper.当前文件;

            gbPara.Header = Properties.Res.Helper.参数;
            lbStartPos.Content = Properties.Res.Helper.起点位置;
            lbSampleDot.Content = Properties.Resources.采样点数;
            lbSampleInterval.Content = Properties.Res.Helper.采样间隔;
            lbUnit.Content = Properties.Res.Helper.单位;
            cobTransmissionRatioDefine.Content = Properties.Res.Helper.按机械传动比定义;
            lbGearRatioNumerator.Content = Properties.Res.Helper.传动比分子;
            lbGearRatioDenominator.Content = Properties.Res.Helper.传动比分母;
            chkErrorCompensationEnable.Content = Properties.Res.Helper.误差补偿使能;
            btnOK.Content = Properties.Res.Helper.应用;

            gbFastOperate.Header = Properties.Res.Helper.快捷操作;
            btnReadFromDevice.Content = Properties.Res.Helper.从驱动器读取;
            btnSendToDevice.Content = Properties.Res.Helper.保存到驱动;

            gbComponent.Header = Properties.Res.Helper.补偿点信息;
            gvcolNum.Header = Properties.Resources.编号;
            gvcolPosition.Header = Properties.Res.Helper.位置;
            gvcolComponentValue.Header = Properties.Res.Helper.补偿值;
            bcPointCurve.ChartTitle = Properties.Res.Helper.补偿点曲线图;
            bcPointCurve.XLabel = Properties.Res.Helper.位置号;
        }

        /// <summary>
        /// Filters typed text for the start position box: any character other than a digit cancels
        /// that input, so a minus sign can't be typed and only non-negative integers reach
        /// int.TryParse in the apply handler.
        /// </summary>
        private void Numeric_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Writes the whole table object as XML to the path stored in its FullFileName, which New,
        /// Save As or the read from the drive set.
        /// </summary>
        private void MnuSaveFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                XmlSerializer formatter = new XmlSerializer(typeof(ErrorCompensatCharacteristic));
                // File.Create overwrites an existing file at that path, so the previous file
                // contents are replaced by the new XML.
                using (FileStream stream = File.Create(_cdx.Data.ecc.FullFileName))
                {
                    formatter.Serialize(stream, _cdx.Data.ecc);
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("文件保存错误：{0}", ex?.StackTrace);
                System.Windows.Forms.MessageBox.Show(msg, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Lets the user pick a file, deserializes it into a new table object and makes that the
        /// current one; parse errors are caught and shown as a message box, and the previous table
        /// stays in place.
        /// </summary>
        private void MnuOpenFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    XmlSerializer formatter = new XmlSerializer(typeof(ErrorCompensatCharacteristic));
                    using (StreamReader reader = new StreamReader(ofd.FileName))
                    {
                        // The deserialized object replaces Data.ecc, so any handlers attached to the
                        // old points no longer reach this window's chart through the new ones.
                        _cdx.Data.ecc = (ErrorCompensatCharacteristic)formatter.Deserialize(reader);
                    }
                    UpdataUI();
                    // Points created by the serializer have no subscribers, so ValueUpdate is
                    // hooked here to make edits in the list redraw the chart.
                    foreach (var item in _cdx.Data.ecc.ErrorCompensatSet)
                    {
                        item.ValueUpdate += ErrorCompensatValueUpdate;
                    }
                }
                catch (Exception ex)
                {
                    string msg = string.Format("文件解析错误：{0}", ex?.StackTrace);
                    System.Windows.Forms.MessageBox.Show(msg, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Asks for a new path, stores it in FullFileName and serializes to it; later plain saves
        /// use this path. The file name box shows it only after the next UpdataUI call.
        /// </summary>
        private void MnuSaveAsFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    _cdx.Data.ecc.FullFileName = sfd.FileName;
                    XmlSerializer formatter = new XmlSerializer(typeof(ErrorCompensatCharacteristic));
                    using (FileStream stream = File.Create(_cdx.Data.ecc.FullFileName))
                    {
                        formatter.Serialize(stream, _cdx.Data.ecc);
                    }
                }
                catch (Exception ex)
                {
                    string msg = string.Format("文件保存错误：{0}", ex?.Message);
                    System.Windows.Forms.MessageBox.Show(msg, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }

        private void MnuReadFromDevice_Click(object sender, RoutedEventArgs e) => ReadFromDevice();

        private void MnuSendToDevice_Click(object sender, RoutedEventArgs e) => SendToDevice();

        private void MnuTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _cdx.WriteErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.WRITE_PROTECTED, 1);
                Thread.Sleep(10);
                _cdx.WriteErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.SAMPLING_COUNT, 100);
                Thread.Sleep(10);
                _cdx.WriteErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.WRITE_PROTECTED, 0);
                Thread.Sleep(10);
                _cdx.ReadErrTablePara(
                   global::DorveDor.Enums.ERRTABLE_WR_SEL.SAMPLING_COUNT, out object value);
                System.Windows.Forms.MessageBox.Show(string.Format("{0}", value), "提示", System.Windows.Forms.MessageBoxButtons.OK,
                  System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex?.StackTrace, "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads every parameter box into the model in order: start position, sample count,
        /// interval, unit, gear numerator, gear denominator and enable flag. It then rebuilds the
        /// chart and refreshes the form. A box whose text doesn't parse as an int is skipped and
        /// keeps the model's current value.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The lock covers the whole apply sequence, including the GenerateData calls and the
            // chart rebuild.
            lock (locker)
            {
                try
                {
                    var ecc = _cdx.Data.ecc;
                    if (ecc == null)
                    {
                        throw new Exception("您没有新建或打开补偿文件！");
                    }
                    // Fields are assigned as they pass; a later validation exception does not roll
                    // back earlier ones. For example, start 50 with sample count 1500 stores start
                    // 50, then throws at the range check, leaving the other fields unchanged.
                    string text = txtStartPos.Text.Trim();
                    if (int.TryParse(text, out int startPoint))
                    {
                        ecc.StartPoint = startPoint;
                    }
                    text = txtSamplingPoints.Text.Trim();
                    if (int.TryParse(text, out int samplingPoints))
                    {
                        // Accepted sample counts are 2 to 1000 inclusive; 1000 matches the number
                        // of slots that the clear-table routine zeroes on the drive.
                        if (samplingPoints < 2 || samplingPoints > 1000)
                        {
                            throw new Exception("您输入的数据非法，必须在2~1000之内");
                        }
                        // The point set is regenerated only when the count really changes, so
                        // pressing apply again with the same number keeps the values already
                        // edited.
                        if (ecc.SamplingPoints != samplingPoints)
                        {
                            ecc.SamplingPoints = samplingPoints;
                            ecc.GenerateData();
                        }
                    }
                    // A zero interval is rejected; any other parsed value, negative included, is
                    // stored, and a change regenerates the point set as with the count.
                    text = txtSampleInterval.Text.Trim();
                    if (int.TryParse(text, out int intervals))
                    {
                        if (intervals == 0)
                        {
                            throw new Exception("采样间隔值不能为0！");
                        }
                        if (ecc.Intervals != intervals)
                        {
                            ecc.Intervals = intervals;
                            ecc.GenerateData();
                        }
                    }
                    // Unit index follows the combo item order: pulse, millimetre, degree, then
                    // gear-ratio defined. It drives both the chart number format and the limits
                    // checked when a value cell loses focus.
                    ecc.UnitIndex = cobUnitIndex.SelectedIndex;
                    text = txtDriveRatioMolecule.Text.Trim();
                    if (int.TryParse(text, out int driveRatioMolecule))
                    {
                        if (driveRatioMolecule == 0)
                        {
                            throw new Exception("传动比分子值不能为0！");
                        }
                        if (ecc.DriveRatioMolecule != driveRatioMolecule)
                        {
                            ecc.DriveRatioMolecule = driveRatioMolecule;
                            switch (ecc.UnitIndex)
                            {
                                case 0:
                                    bcPointCurve.DoubleToString = "N0";
                                    break;
                                case 1:
                                    bcPointCurve.DoubleToString = "N3";
                                    break;
                                case 2:
                                    bcPointCurve.DoubleToString = "N1";
                                    break;
                                case 3:
                                    bcPointCurve.DoubleToString = "N3";
                                    break;
                                default:
                                    bcPointCurve.DoubleToString = "N1";
                                    break;
                            }
                        }
                    }
                    // A zero denominator is rejected; other parsed values are stored without
                    // regenerating the points.
                    text = txtDriveRatioDenominator.Text.Trim();
                    if (int.TryParse(text, out int driveRatioDenominator))
                    {
                        if (driveRatioDenominator == 0)
                        {
                            throw new Exception("传动比分母值不能为0！");
                        }
                        ecc.DriveRatioDenominator = driveRatioDenominator;
                    }
                    // Only an explicit true maps to 1; false or an indeterminate checkbox state
                    // stores 0.
                    ecc.ErrorCompensationEnable = chkErrorCompensationEnable.IsChecked == true ? (ushort)1 : (ushort)0;

                    // Series built from the updated points with position on the x axis and value
                    // on the y axis, while each point's ValueUpdate is hooked again.
                    LineSeries lineSeries = new LineSeries();
                    foreach (var item in ecc.ErrorCompensatSet)
                    {
                        lineSeries.MyData.Add(new DataPoint()
                        {
                            Frequency = item.Position,
                            Value = item.Value
                        });

                        item.ValueUpdate += ErrorCompensatValueUpdate;
                    }
                    // UpdataUI writes the model back into the boxes, so text that failed to parse
                    // is replaced by the value actually kept.
                    UpdataUI();
                    mydata.Clear();
                    mydata.Add(lineSeries);
                    bcPointCurve.ItemsSource = mydata;
                    System.Windows.Forms.MessageBox.Show("参数信息应用成功", "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex?.Message, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Starts a new table in memory with a fixed default file name in the user's documents
        /// folder; nothing is written to disk until Save or Save As runs.
        /// </summary>
        private void MnuNewFile_Click(object sender, RoutedEventArgs e)
        {
            string fullFileName = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                 "ErrorCompensatFile.xml");
            _cdx.Data.ecc = new ErrorCompensatCharacteristic();
            _cdx.Data.ecc.FullFileName = fullFileName;
            // GenerateData fills ErrorCompensatSet from the new object's parameters before the
            // points are hooked and the list is bound.
            _cdx.Data.ecc.GenerateData();
            foreach (var item in _cdx.Data.ecc.ErrorCompensatSet)
            {
                item.ValueUpdate += ErrorCompensatValueUpdate;
            }
            UpdataUI();
        }

        /// <summary>
        /// ValueUpdate handler: it may be raised off the UI thread, so the redraw is queued through
        /// Task.Run and run by Dispatcher.Invoke; the raising code returns without waiting for the
        /// chart.
        /// </summary>
        public void ErrorCompensatValueUpdate(object sender) => Task.Run(() => Dispatcher.Invoke(() => UpdataLineChart()));

        /// <summary>
        /// Copies every model field into its control, rebinds the point list to the current set,
        /// picks the chart number format from the unit and redraws; if there is no table yet,
        /// nothing is touched.
        /// </summary>
        private void UpdataUI()
        {
            var ecc = _cdx.Data.ecc;
            if (ecc != null)
            {
                txtCurrentFileName.Text = ecc.FullFileName;
                txtStartPos.Text = ecc.StartPoint.ToString();
                txtSamplingPoints.Text = ecc.SamplingPoints.ToString();
                txtSampleInterval.Text = ecc.Intervals.ToString();
                cobUnitIndex.SelectedIndex = ecc.UnitIndex;
                txtDriveRatioMolecule.Text = ecc.DriveRatioMolecule.ToString();
                txtDriveRatioDenominator.Text = ecc.DriveRatioDenominator.ToString();
                // Binding the list straight to the model's set means value edits in the cell text
                // boxes go into the point objects with no copy step.
                lvPointData.ItemsSource = ecc.ErrorCompensatSet;
                chkErrorCompensationEnable.IsChecked = ecc.ErrorCompensationEnable == 1;
                // Chart value format per unit index: 0 pulse shows whole numbers (N0), 1
                // millimetre and 3 gear-ratio show three decimals (N3), 2 degree and any other
                // index show one decimal (N1).
                switch (ecc.UnitIndex)
                {
                    case 0:
                        bcPointCurve.DoubleToString = "N0";
                        break;
                    case 1:
                        bcPointCurve.DoubleToString = "N3";
                        break;
                    case 2:
                        bcPointCurve.DoubleToString = "N1";
                        break;
                    case 3:
                        bcPointCurve.DoubleToString = "N3";
                        break;
                    default:
                        bcPointCurve.DoubleToString = "N1";
                        break;
                }
                UpdataLineChart();
            }
        }

        /// <summary>
        /// Rebuilds the single chart series from the current points; it must run on the UI thread
        /// because it changes the chart's bound collection.
        /// </summary>
        private void UpdataLineChart()
        {
            var ecc = _cdx.Data.ecc;
            if (ecc != null)
            {
                LineSeries lineSeries = new LineSeries();
                foreach (var item in ecc.ErrorCompensatSet)
                {
                    lineSeries.MyData.Add(new DataPoint()
                    {
                        Frequency = item.Position,
                        Value = item.Value
                    });
                }
                // The shared collection is cleared and refilled, and ItemsSource is assigned again
                // so the chart always shows exactly one up-to-date curve.
                mydata.Clear();
                mydata.Add(lineSeries);
                bcPointCurve.ItemsSource = mydata;
            }
        }

        /// <summary>
        /// Writes the whole table to the drive on a worker task: the point values go first in
        /// batches of ten, then a CRC over those values, then all parameters between two
        /// write-protect writes. Success and failure messages are marshalled back to the UI thread.
        /// </summary>
        private void SendToDevice()
        {
            // Runs off the UI thread so the serial exchange doesn't freeze the window; model
            // fields are read directly from the worker while the form stays usable.
            Task.Run(() =>
            {
                try
                {
                    var ecc = _cdx.Data.ecc;
                    if (ecc == null)
                    {
                        throw new Exception("您没有新建或打开补偿文件！");
                    }
                    // Batch count is points divided by ten, plus one. For 25 points that gives 3
                    // passes of 10, 10 and 5; for 20 points it also gives 3, and the third pass
                    // finds nothing left and leaves the loop early.
                    int readCount = ecc.ErrorCompensatSet.Count / 10 + 1;
                    int currentCount = 0;
                    bool isReadOk = false;
                    ushort[] IDs = new ushort[10];
                    float[] values = new float[10];
                    int curID = 0;

                    // Every value sent is also appended here as a 4-byte float in send order, so
                    // the CRC is computed over exactly the bytes of the transmitted values,
                    // without IDs or padding.
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);
                    do
                    {
                        // Every pass but the last sends a full batch of ten consecutive points,
                        // advancing curID across passes.
                        if (currentCount != readCount - 1)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                ErrorCompensatValue ecv = ecc.ErrorCompensatSet[curID++];
                                IDs[i] = ecv.ID;
                                values[i] = ecv.Value;
                                bw.Write(values[i]);
                            }
                        }
                        else
                        {
                            // Points left for the last pass; zero happens when the count is a
                            // multiple of ten, since earlier passes already sent everything.
                            int endCount = ecc.ErrorCompensatSet.Count - curID;
                            if (endCount == 0)
                            {
                                break;
                            }

                            for (int i = 0; i < endCount; i++)
                            {
                                ErrorCompensatValue ecv = ecc.ErrorCompensatSet[curID++];
                                IDs[i] = ecv.ID;
                                values[i] = ecv.Value;
                                bw.Write(values[i]);
                            }
                            // Unused slots in a short last batch get ID 65535 and value 0; padding
                            // values are not added to the CRC stream.
                            for (int i = endCount; i < 10; i++)
                            {
                                IDs[i] = 65535;
                                values[i] = 0;
                            }
                        }

                        // Each call sends one ten-entry batch of IDs with their matching float
                        // values.
                        _cdx.WriteErrTableData(IDs, values);

                        currentCount++;
                        if (currentCount >= readCount)
                        {
                            isReadOk = true;
                        }
                    } while (!isReadOk);

                    // CRC of the value bytes is stored in the model before the parameter writes,
                    // so DATA_VALIDATION below sends this fresh value.
                    ecc.CrcCheck = _cdx.CRC16TableData(ms.ToArray(), 0, (int)ms.Length);

                    // Parameter writes start by setting the write-protect selector to 1 and finish
                    // by setting it to 0; the writes between them keep this order.
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.WRITE_PROTECTED, 1);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.START_POSITION, ecc.StartPoint);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.SAMPLING_COUNT, ecc.SamplingPoints);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.POINT_INTERVAL, ecc.Intervals);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.COMPENSATION_UNIT, ecc.UnitIndex);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.DRIVE_RATIO_MOLECULE, ecc.DriveRatioMolecule);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.DRIVE_RATIO_DENOMINATOR, ecc.DriveRatioDenominator);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.DATA_VALIDATION, ecc.CrcCheck);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.FUNCTION_SWITCH, ecc.ErrorCompensationEnable);
                    _cdx.WriteErrTablePara(
                                       global::DorveDor.Enums.ERRTABLE_WR_SEL.WRITE_PROTECTED, 0);

                    // MessageBox must be shown from the UI thread, so both the success and error
                    // messages go through Dispatcher.Invoke.
                    Dispatcher.Invoke(() => System.Windows.Forms.MessageBox.Show("写入误差补偿参数和表数据内容成功.", "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                         System.Windows.Forms.MessageBoxIcon.Information));
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => System.Windows.Forms.MessageBox.Show(ex?.StackTrace, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                         System.Windows.Forms.MessageBoxIcon.Information));
                }
            });
        }

        /// <summary>
        /// Loads the drive's table into a new model on a worker task. Each parameter is read and
        /// applied only when its read reports success, the point set is generated from those
        /// parameters, then values are fetched in ten-point batches using the generated IDs.
        /// </summary>
        private void ReadFromDevice()
        {
            Task.Run(() =>
            {
                try
                {
                    string fullFileName = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                         "ErrorCompensatFile.xml");
                    // The table is filled in a local object and becomes Data.ecc on the UI thread
                    // after all reads, so UI handlers never act on a partly filled table.
                    ErrorCompensatCharacteristic ecc = new ErrorCompensatCharacteristic();
                    ecc.FullFileName = fullFileName;
                    // A failed read leaves that field at the new object's default; the object
                    // comes back through out and is converted with dynamic to the field's type.
                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.START_POSITION, out object value))
                    {
                        ecc.StartPoint = (dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.SAMPLING_COUNT, out value))
                    {
                        ecc.SamplingPoints = (int)(dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.POINT_INTERVAL, out value))
                    {
                        ecc.Intervals = (dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.COMPENSATION_UNIT, out value))
                    {
                        ecc.UnitIndex = (int)(dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.DRIVE_RATIO_MOLECULE, out value))
                    {
                        ecc.DriveRatioMolecule = (int)(dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.DRIVE_RATIO_DENOMINATOR, out value))
                    {
                        ecc.DriveRatioDenominator = (int)(dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.DATA_VALIDATION, out value))
                    {
                        ecc.CrcCheck = (ushort)(dynamic)value;
                    }

                    if (_cdx.ReadErrTablePara(global::DorveDor.Enums.ERRTABLE_WR_SEL.FUNCTION_SWITCH, out value))
                    {
                        ecc.ErrorCompensationEnable = (ushort)(dynamic)value;
                    }

                    // The IDs to request come from this generated set, so its size follows the
                    // sample count just read from the drive.
                    ecc.GenerateData();

                    // Same batching rule as the send path: for 25 points the passes request 10, 10
                    // and 5 entries, with padding IDs 65535 in the last five slots.
                    int readCount = ecc.ErrorCompensatSet.Count / 10 + 1;
                    int currentCount = 0;
                    bool isReadOk = false;
                    ushort[] IDs = new ushort[10];
                    float[] values = new float[10];
                    int curID = 0;
                    // Separate index for writing results back, advanced only while it is below the
                    // point count, so values returned for padding slots are dropped.
                    int curCompenID = 0;
                    do
                    {
                        if (currentCount != readCount - 1)
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                ErrorCompensatValue ecv = ecc.ErrorCompensatSet[curID++];
                                IDs[i] = ecv.ID;
                                values[i] = ecv.Value;
                            }
                        }
                        else
                        {
                            int endCount = ecc.ErrorCompensatSet.Count - curID;
                            if (endCount == 0)
                            {
                                break;
                            }

                            for (int i = 0; i < endCount; i++)
                            {
                                ErrorCompensatValue ecv = ecc.ErrorCompensatSet[curID++];
                                IDs[i] = ecv.ID;
                                values[i] = ecv.Value;
                            }
                            for (int i = endCount; i < 10; i++)
                            {
                                IDs[i] = 65535;
                                values[i] = 0;
                            }
                        }

                        // Requests one batch; the returned values are read back from the values
                        // array that was passed in.
                        _cdx.ReadErrTableData(IDs, values);

                        // Copies the ten returned values into consecutive points in set order,
                        // relying on the drive answering in the order of the IDs sent.
                        for (int i = 0; i < 10; i++)
                        {
                            if (curCompenID < ecc.ErrorCompensatSet.Count)
                            {
                                ecc.ErrorCompensatSet[curCompenID++].Value = values[i];
                            }
                        }

                        currentCount++;
                        if (currentCount >= readCount)
                        {
                            isReadOk = true;
                        }
                    } while (!isReadOk);

                    // Points are hooked before the UI refresh so later edits in the list redraw
                    // the chart.
                    foreach (var item in ecc.ErrorCompensatSet)
                    {
                        item.ValueUpdate += ErrorCompensatValueUpdate;
                    }

                    // UpdataUI touches controls, so it runs with the success message on the UI
                    // thread after all batches are read.
                    Dispatcher.Invoke(() =>
                    {
                        _cdx.Data.ecc = ecc;
                        UpdataUI();
                        System.Windows.Forms.MessageBox.Show("读误差补偿参数和表数据内容成功.", "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                         System.Windows.Forms.MessageBoxIcon.Information);
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => System.Windows.Forms.MessageBox.Show(ex?.StackTrace, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                     System.Windows.Forms.MessageBoxIcon.Information));
                }
            });
        }

        private void BtnReadFromDevice_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnSendToDevice_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Enter in a value cell moves focus to the list. Focus leaving the cell fires LostFocus,
        /// which runs the range colouring, and WPF's default LostFocus update pushes the text into
        /// the bound point.
        /// </summary>
        private void TextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.lvPointData.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// When a row becomes selected, focuses that row's value text box and selects all its text
        /// so typing replaces the value.
        /// </summary>
        private void LvPointData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //通过ListView控件的index值，使用ItemContainerGenerator.ContainerFromIndex获取该行的ListViewItem
            ListViewItem item = lvPointData.ItemContainerGenerator.ContainerFromIndex(lvPointData.SelectedIndex) as ListViewItem;
            TextBox valueTextbox = FindVisualChild<TextBox>(item);
            if (valueTextbox == null)
            {
                return;
            }

            // Skipped when the box already has focus, which is the case when the selection came
            // from TextBox_GotFocus; this stops the two handlers from driving each other.
            if (!valueTextbox.IsFocused)
            {
                // Focus is queued through Task.Run and Dispatcher.Invoke so it is applied after
                // the list finishes its own selection and focus handling.
                Task.Run(() => Dispatcher.Invoke(() =>
                {
                    valueTextbox.Focus();
                    valueTextbox.Select(0, valueTextbox.Text.Length);
                }));
            }
        }

        /// <summary>
        /// 寻找指定控件的第一个子控件
        /// </summary>
        /// <typeparam name="childItem">子控件</typeparam>
        /// <param name="obj">父控件</param>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            // A null start returns null; this covers SelectedIndex -1 and rows whose container has
            // not been generated, so the caller just returns.
            if (obj == null)
            {
                return null;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                // Checks each child before descending into it, so the search is depth-first and
                // returns the first match in visual-tree order; for a row this is the value cell's
                // text box.
                if (child != null && child is childItem)
                {
                    return (childItem)child;
                }
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clicking or tabbing into a value cell selects its row, so the selection follows keyboard
        /// focus.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // ContainerFromElement walks up from the text box to the ListViewItem holding it; null
            // means the box is not inside a row.
            DependencyObject obj = lvPointData.ContainerFromElement((DependencyObject)sender);
            if (obj != null)
            {
                lvPointData.SelectedItem = lvPointData.ItemContainerGenerator.ItemFromContainer(obj);
            }
        }

        /// <summary>
        /// Colours a value cell by the current unit's limit on the absolute value: red when out of
        /// range, lime otherwise. The value is not changed or rejected, and text that doesn't parse
        /// leaves the colour as it was.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            try
            {
                var ecc = _cdx.Data.ecc;
                if (textBox != null)
                {
                    if (float.TryParse(textBox.Text, out float result))
                    {
                        float value = Math.Abs(result);
                        // Limits by unit index: 0 up to 10000, 2 up to 1000, 1 and 3 up to 1, any
                        // other index has no limit. For example, with unit 1 a value of -1.5 gives
                        // 1.5, which is over 1, so the cell turns red.
                        if ((ecc.UnitIndex == 0 && value > 10000)
                            || (ecc.UnitIndex == 2 && value > 1000)
                            || ((ecc.UnitIndex == 1 || ecc.UnitIndex == 3) && value > 1))
                        {
                            textBox.Background = Brushes.Red;
                        }
                        else
                        {
                            textBox.Background = Brushes.Lime;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex?.StackTrace, "提示信息", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Clears the drive's whole table on a worker task by writing zero to IDs 0 through 999 in
        /// batches of ten, then zeroes the in-memory point values on the UI thread.
        /// </summary>
        private void MnuInitializeInfo_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                try
                {
                // 101 passes: passes 0 to 99 send IDs 0 to 999; on the last pass 1000 - 1000
                // leaves nothing to send, so the loop stops there and exactly 100 batches are
                // written.
                int writeCount = 101;
                int currentCount = 0;
                bool isReadOk = false;
                ushort[] IDs = new ushort[10];
                float[] values = new float[10];
                ushort curID = 0;
                do
                {
                    if (currentCount != writeCount - 1)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            IDs[i] = curID++;
                            values[i] = 0;
                        }
                    }
                    else
                    {
                        // Remaining IDs out of the fixed 1000 slots; the padding branch below
                        // would apply only if the total were not a multiple of ten.
                        int endCount = 1000 - curID;
                        if (endCount == 0)
                        {
                            break;
                        }

                        for (int i = 0; i < endCount; i++)
                        {
                            IDs[i] = curID++;
                            values[i] = 0;
                        }
                        for (int i = endCount; i < 10; i++)
                        {
                            IDs[i] = 65535;
                            values[i] = 0;
                        }
                    }

                    // Each batch goes out regardless of the current table's sample count, so slots
                    // beyond the table are cleared as well.
                    if (!_cdx.WriteErrTableData(IDs, values))
                    {
                        throw new Exception("补偿数据表数据清零失败！");
                    }

                    currentCount++;
                    if (currentCount >= writeCount)
                    {
                        isReadOk = true;
                    }
                } while (!isReadOk);
                // Setting each point's Value here can raise ValueUpdate, which redraws the chart.
                Dispatcher.Invoke(() =>
                {
                    var ecc = _cdx.Data.ecc;
                    if (ecc != null)
                    {
                        foreach (var item in ecc.ErrorCompensatSet)
                        {
                            item.Value = 0;
                        }
                    }
                    System.Windows.Forms.MessageBox.Show("补偿数据表数据清零成功！", "提示信息", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => System.Windows.Forms.MessageBox.Show(ex?.Message, "提示信息", System.Windows.Forms.MessageBoxButtons.OK,
                         System.Windows.Forms.MessageBoxIcon.Information));
                }
            });
        }

        /// <summary>
        /// Applies the enable flag to the model on each click without waiting for the apply button;
        /// with no table loaded the click only changes the checkbox.
        /// </summary>
        private void ChkErrorCompensationEnable_Click(object sender, RoutedEventArgs e)
        {
            var ecc = _cdx.Data.ecc;
            if (ecc == null)
            {
                return;
            }
            // The new flag reaches the drive only through the next send, which writes it with
            // FUNCTION_SWITCH.
            ecc.ErrorCompensationEnable = (bool)(sender as CheckBox).IsChecked ? (ushort)1 : (ushort)0;
        }
    }
}
