/*
 * Reads and changes the motor run mode (actual or virtual) and the encoder run mode for every
 * drive on the current port. On opening, ReadMode fetches servo parameter 103 and parameters 17/18
 * from the main window's current drive and checks the matching radio buttons. EncoderTypeAddr,
 * using ConverToArray and CheckByteDesc, decides which of 17 or 18 holds the encoder mode. OK
 * closes the window and shows the main window's loading dialog. For each drive it writes the top
 * byte of 103 and byte 3 of the encoder parameter and reads each back, then soft-resets selected
 * axes and reports completion.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics.CodeAnalysis;
using static DorveDor.Enums;
using static DorveDor.Property;
using static CommunicationProtocol;
using DriveMaster.Properties;
using DriveMaster.Properties.Res;
using NLog;

namespace DriveMaster
{
    /// <summary>
    /// WinMotorModeMultiCDRA.xaml 的交互逻辑
    /// </summary>
    public partial class WinMotorModeMultiCDRA : Window
    {
        private MainWindow m_mainWin = null;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Axis and port of the main window's current drive, captured once at construction.
        /// </summary>
        public readonly int _axisNum = 0;
        public readonly int _PortNum = 0;
        public WinMotorModeMultiCDRA(MainWindow mainWin)
        {
            InitializeComponent();
            this.Owner = mainWin;
            this.Title = DriveMaster.Properties.Resources.电机运行模式;
            m_mainWin = mainWin;
            _axisNum = m_mainWin.CDX.Axis;
            _PortNum = m_mainWin.CDX.PortNumber;
            // ReadMode is async void, so the constructor returns before the reads finish and the
            // radio buttons stay unchecked until the replies arrive.
            ReadMode(mainWin.CDX);

            // Any language string containing "en" gets English labels; every other language gets
            // Chinese.
            if (GlobalToolKit.Language.Contains("en"))
            {
                Rad1.Content = "Actual motor";
                Rad2.Content = "Virtual motor";
                nnm.Header = "Encoder operation mode";
                radEncoderActual.Content = "Actual encoder";
                radEncoderVirtual.Content = "Virtual encoder";
            }
            else
            {
                Rad1.Content = "实际电机";
                Rad2.Content = "虚拟电机";
                nnm.Header = "编码器运行模式";
                radEncoderActual.Content = "实际编码器";
                radEncoderVirtual.Content = "虚拟编码器";
            }
        }

        /// <summary>
        /// 读取完成后再显示电机和编码器运行模式；编码器模式取自写入时所用的参数（Svr[17]或Svr[18]）
        /// </summary>
        private async void ReadMode(DorveDor cdx)
        {
            await cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, new UInt16[] { 103 }, "", CommunicationProtocol.CommandPriorityLevel.High);
            // The motor mode is the top byte of parameter 103: shifting right 24 and masking with
            // 0xff turns 0x01000000 into 1 (virtual). Values other than 0 or 1 leave both motor
            // buttons unchecked.
            uint _motor = (((uint)cdx.Data.Svr[103].Value) >> 24) & 0xff;
            if (_motor == 0)
            {
                Rad1.IsChecked = true;
            }
            else if (_motor == 1)
            {
                Rad2.IsChecked = true;
            }
            // Both 17 and 18 are read because EncoderTypeAddr compares the byte-1 descriptions of
            // both before choosing one.
            await cdx.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 2, new UInt16[] { 17, 18 }, "", CommunicationProtocol.CommandPriorityLevel.High);
            // Byte 3 of the chosen parameter holds the encoder mode; any non-zero value is shown
            // as virtual, matching the 0 or 1 that BtnOK_Click writes there.
            if (cdx.Data.Svr[EncoderTypeAddr(cdx)].ByteSet[3] == 0)
            {
                radEncoderActual.IsChecked = true;
            }
            else
            {
                radEncoderVirtual.IsChecked = true;
            }
        }

        private async void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            bool ret = false;
            // If neither motor button is checked, 0 (actual motor) is written; for the encoder,
            // anything not marked actual is written as 1.
            uint modeVal = 0;//初始值为实际电机
            uint encoderTypeVal = 0;

            if (Rad1.IsChecked == true)
            {
                modeVal = 0;
            }
            else if (Rad2.IsChecked == true)
            {
                modeVal = 1;
            }
            if (radEncoderActual.IsChecked == true)
            {
                encoderTypeVal = 0;
            }
            else
            {
                encoderTypeVal = 1;
            }

            // Iterates every drive registered under the current drive's port, so the choice
            // applies to all axes on that port, not only the one the window was opened for.
            foreach (var item in m_mainWin.dic_CDX[m_mainWin.CDX.PortNumber])
            {
                // The first pass closes this window; each pass points the main window's loading
                // dialog at the axis being processed, numbered from 1.
                this.Dispatcher.Invoke(() =>
                {
                    Close();
                    m_mainWin.IsDisplayLoadingDialog = true;
                    m_mainWin.Loading.Text.Visibility = Visibility.Hidden;
                    m_mainWin.Loading._T.Visibility = Visibility.Visible;
                    m_mainWin.Loading._T.Text = string.Format("Software Reset Axis {0}", item.Value.Axis + 1);
                });
                    // 103 is re-read before writing so only the top byte changes; SetBits is
                    // called with offset 24 and width 8, the same byte ReadMode decodes.
                    await item.Value.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, new UInt16[] { 103 }, "", CommunicationProtocol.CommandPriorityLevel.High);
                    uint motor = ((uint)item.Value.Data.Svr[103].Value);
                    motor = DorveDor.SetBits(motor, modeVal, 24, 8);

                    ret = await item.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 103, motor, "", CommunicationProtocol.CommandPriorityLevel.High);

                    // On success 103 is read back so the cached value matches the device; on
                    // failure the user is told which axis failed, but the loop still goes on to
                    // the encoder write and reset.
                    if (ret)
                    {
                        ret = await item.Value.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, new UInt16[] { 103 }, "", CommunicationProtocol.CommandPriorityLevel.High);
                        Logger.Info(((item.Value.Axis) + 1).ToString() + "-" + ret.ToString() + "- 写入成功后读取");
                    }
                    else
                    {
                        MessageBox.Show(Helper.轴 + (item.Value.Axis + 1).ToString() + DriveMaster.Properties.Resources.电机运行模式已切换失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                    }

                    //伺服编码器

                    int buf_addrEncodeType = EncoderTypeAddr(item.Value);

                    uint[] valEncodeType = new uint[4];
                    uint valueEncodeType = 0x00;
                    uint[] valEncodeResolution = new uint[4];

                    // Bytes 0 to 2 come from the drive's cached copy of the encoder parameter and
                    // only byte 3 is replaced: cached bytes 0x12, 0x34 and 0x56 with virtual
                    // selected pack to 0x01563412.
                    valEncodeType[0] = item.Value.Data.Svr[buf_addrEncodeType].ByteSet[0];
                    valEncodeType[1] = item.Value.Data.Svr[buf_addrEncodeType].ByteSet[1];
                    valEncodeType[2] = item.Value.Data.Svr[buf_addrEncodeType].ByteSet[2];
                    valEncodeType[3] = encoderTypeVal; //Actual／Virtual编码器

                    valueEncodeType = valEncodeType[0]
                                | (valEncodeType[1] << 8)
                                | (valEncodeType[2] << 16)
                                | (valEncodeType[3] << 24);
                    bool sta = false;
                    // Only a successful write is read back to refresh the cache; a failed encoder
                    // write shows no message.
                    sta = await item.Value.ServoParamaterWrite(PRM_WR_CODE.CURRENT, buf_addrEncodeType, valueEncodeType, "", CommunicationProtocol.CommandPriorityLevel.High);
                    if (sta == true)
                    {
                        await item.Value.ServoParamaterRead(PRM_RD_CODE.STD_ALLINFO, 1, new UInt16[] { (UInt16)buf_addrEncodeType }, "", CommunicationProtocol.CommandPriorityLevel.High);
                    }
                    // When the current drive's database name contains "RA", every axis is
                    // soft-reset; otherwise only one or two axes per port are, chosen by how many
                    // drives share the port.
                    if (m_mainWin.CDX.dbName.Contains("RA"))
                    {
                        ret = await item.Value.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                        if (ret == true)
                        {
                            item.Value.CmdFlag = CMD_FLAG.SOFT_RESET;
                        }
                    }
                    else
                    {
                        // With more than four drives on the port, only zero-based axes 2 and 5
                        // (shown as axes 3 and 6) are reset; with four or fewer, axes 1 and 3
                        // (shown as 2 and 4).
                        if (m_mainWin.dic_CDX[m_mainWin.CDX.PortNumber].Count > 4)
                        {
                            if (item.Value.Axis == 2 || item.Value.Axis == 5)
                            {
                                ret = await item.Value.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                                if (ret == true)
                                {
                                    item.Value.CmdFlag = CMD_FLAG.SOFT_RESET;
                                    if (item.Value.Axis == 2)
                                    {
                                        // After axis 2 resets, the 1.5 s wait runs on a worker
                                        // thread so the UI thread stays responsive, then Close is
                                        // called again.
                                        await System.Threading.Tasks.Task.Run(() => { System.Threading.Thread.Sleep(1500); });
                                        Close();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Helper.轴 + ((item.Value.Axis) + 1).ToString() + DriveMaster.Properties.Resources.软复位失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                }
                            }
                        }
                        else
                        {
                            if (item.Value.Axis == 1 || item.Value.Axis == 3)
                            {
                                ret = await item.Value.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2, "", CommunicationProtocol.CommandPriorityLevel.High);
                                if (ret == true)
                                {
                                    item.Value.CmdFlag = CMD_FLAG.SOFT_RESET;
                                    if (item.Value.Axis == 1)
                                    {
                                        await System.Threading.Tasks.Task.Run(() => { System.Threading.Thread.Sleep(1500); });
                                        Close();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(Helper.轴 + ((item.Value.Axis) + 1).ToString() + DriveMaster.Properties.Resources.软复位失败, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
                                }
                            }
                        }
                    }
                }
            // After all drives are processed the loading dialog text is restored and the dialog
            // hidden; one completion message follows, even if some axes failed.
            this.Dispatcher.Invoke(() =>
            {
                m_mainWin.Loading._T.Text = "Loading";
                m_mainWin.IsDisplayLoadingDialog = false;
            });
            MessageBox.Show(Helper.所有轴操作完成, DriveMaster.Properties.Resources.操作提示, MessageBoxButton.OK);
        }

        /// <summary>
        /// 编码器运行模式所在的伺服参数地址（17或18），由编码器控制表决定
        /// </summary>
        private int EncoderTypeAddr(DorveDor cdx)
        {
            int buf_addrEncodeType = 17;
            string[] sub = new string[8];
            // sub has eight slots because the fallback branch of ConverToArray fills indices 0 to
            // 7; slots a branch does not set stay null.
            ConverToArray(cdx.Data.Info.Connection.DeviceType, ref sub);
            // encoder1 and encoder2 are the hex code texts of the current byte-1 values of 17 and
            // 18, as written in their byte descriptions, or empty when the value is not listed.
            string encoder1 = CheckByteDesc(cdx.Data.Svr[17].ByteDescription[1], cdx.Data.Svr[17].Attribute.MaskType, cdx.Data.Svr[17].ByteSet[1]);
            string encoder2 = CheckByteDesc(cdx.Data.Svr[18].ByteDescription[1], cdx.Data.Svr[18].Attribute.MaskType, cdx.Data.Svr[18].ByteSet[1]);
            // An entry is skipped unless its Series occurs in the device's series slot and its
            // encoder codes match the device type. CDR and CCR series compare only DevEncoder1
            // with slot 4; others compare DevEncoder1 with slot 3 and DevEncoder2 with slot 4.
            foreach (EncoderControl encoder in cdx.Data.EnoderCtl)
            {
                if (!sub[0].Contains(encoder.Series))
                {
                    continue;
                }
                if (encoder.Series.Contains("CDR") || encoder.Series.Contains("CCR"))
                {
                    if (encoder.DevEncoder1 != sub[4])
                    {
                        continue;
                    }
                }
                else
                {
                    if (encoder.DevEncoder1 != sub[3])
                    {
                        continue;
                    }
                    if (encoder.DevEncoder2 != sub[4])
                    {
                        continue;
                    }
                }
                // The first matching entry decides: "0xFF" marks the unused index, so an entry
                // using only encoder 1 selects parameter 17 and one using only encoder 2 selects
                // 18. If no entry matches, the default 17 is returned.
                if (encoder.IndexEncoder1 == encoder1 && encoder.IndexEncoder2 == "0xFF")
                {
                    buf_addrEncodeType = 17;
                    break;
                }
                if (encoder.IndexEncoder1 == "0xFF" && encoder.IndexEncoder2 == encoder2)
                {
                    buf_addrEncodeType = 18;
                    break;
                }
            }
            return buf_addrEncodeType;
        }

        /// <summary>
        /// Splits a device type on '-' and spreads its segments over fixed slots of subType, with a
        /// layout chosen by the first segment: CDRA, CDRD, CCR or anything else. The CDRA and
        /// fallback branches use a segment only when it has the expected length, so a segment of
        /// another length leaves its slots untouched.
        /// </summary>
        private void ConverToArray(string sdevType, ref string[] subType)
        {
            string[] sub = sdevType.Split(new char[] { '-' });
            if (sub[0].Contains("CDRA"))
            {
                for (int i = 0; i < sub.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (sub[i].Length == 4)
                            {
                                subType[0] = sub[0];
                            }
                            break;
                        case 1:
                            if (sub[i].Length == 4)
                            {
                                subType[1] = sub[i];
                            }
                            break;
                        case 2:
                            // A third segment "A12" gives subType[2] = "A" and subType[3] = "12";
                            // a fourth segment "34B" gives subType[4] = "34" and subType[5] = "B".
                            if (sub[i].Length == 3)
                            {
                                subType[2] = sub[i].Substring(0, 1);
                                subType[3] = sub[i].Substring(1, 2);
                            }
                            break;
                        case 3:
                            if (sub[i].Length == 3)
                            {
                                subType[4] = sub[i].Substring(0, 2);
                                subType[5] = sub[i].Substring(2, 1);
                            }
                            break;
                        case 4:
                            if (sub[i].Length == 3)
                            {
                                subType[6] = sub[i];
                            }
                            break;
                    }
                }
            }
            else if (sub[0].Contains("CDRD"))
            {
                for (int i = 0; i < sub.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            subType[0] = sub[0].Substring(0, 4);
                            break;
                        case 1:
                            subType[1] = sub[1];
                            break;
                        case 2:
                            subType[2] = sub[i];
                            break;
                        case 3:
                            // The fourth segment needs at least three characters for these
                            // Substring calls; slot 5 then takes the fifth segment whole.
                            subType[3] = sub[i].Substring(0, 2);
                            subType[4] = sub[i].Substring(2, 1);
                            break;
                        case 4:
                            subType[5] = sub[4];
                            break;
                    }
                }
            }
            else if (sub[0].Contains("CCR"))
            {
                for (int i = 0; i < sub.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            subType[0] = sub[0].Substring(0, 3);
                            break;
                        case 1:
                            subType[1] = sub[1];
                            break;
                        case 2:
                            subType[2] = sub[i];
                            break;
                        case 3:
                            subType[3] = sub[i];
                            break;
                        case 4:
                            subType[4] = sub[4];
                            break;
                    }
                }
            }
            else
            {
                // Fallback layout: a five-character series goes in slot 0, a four-character
                // segment is split 3+1 into slots 1 and 2, and a three-character segment is split
                // 2+1 into slots 3 and 4. The next three-character segment is split into single
                // characters in slots 5 to 7; segments after the fourth are ignored.
                for (int i = 0; i < sub.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if (sub[i].Length == 5)
                            {
                                subType[0] = sub[0];
                            }
                            break;
                        case 1:
                            if (sub[i].Length == 4)
                            {
                                subType[1] = sub[i].Substring(0, 3);
                                subType[2] = sub[i].Substring(3, 1);
                            }
                            break;
                        case 2:
                            if (sub[i].Length == 3)
                            {
                                subType[3] = sub[i].Substring(0, 2);
                                subType[4] = sub[i].Substring(2, 1);
                            }
                            break;
                        case 3:
                            if (sub[i].Length == 3)
                            {
                                subType[5] = sub[i].Substring(0, 1);
                                subType[6] = sub[i].Substring(1, 1);
                                subType[7] = sub[i].Substring(2, 1);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the line of a newline-separated byte description whose hex code equals Value and
        /// returns that code text as written, so a line "1A - ..." checked against 26 returns "1A".
        /// For BYTES mask types the first line is skipped. Lines that do not split into exactly two
        /// parts on '-' are ignored, and the first part of a two-part line must parse as a hex
        /// byte. Returns an empty string when nothing matches.
        /// </summary>
        private string CheckByteDesc(string data, SVR_MASKTYPE type, int Value)
        {
            int sPos = 0;
            string[] strs = data.Split(new char[] { '\n' });
            string val = string.Empty;
            if (strs != null && strs.Length > 0)
            {
                if (type == SVR_MASKTYPE.BYTES)
                {
                    sPos = 1;
                }
                for (int i = sPos; i < strs.Length; i++)
                {
                    if (strs[i].Trim().Length > 0)
                    {
                        string[] buf = strs[i].Trim().Split(new char[] { '-' });
                        if (buf.Length == 2)
                        {
                            if (Convert.ToByte(buf[0].Trim(), 16) == Value)
                            {
                                return buf[0].Trim();
                            }
                        }
                    }
                }
            }
            return val;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns focus to the owner whenever this window closes, including the early Close from
        /// BtnOK_Click.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.Owner.Activate();
        }
    }
}
