/*
 * Builds the serial request frames of the drive class, checks and unpacks its replies, and fills
 * its data tables from the database and from identity replies. GenCommandFrame lays a request out
 * as two 0xAA bytes, axis, module, a little-endian 16-bit word count, command, property address,
 * payload, a CRC16td from the count on, and two 0x55 bytes. Replies use the same layout with
 * 0xABAB at the start. CheckReceiveData matches one reply to its request as RXSTATUS flag bits,
 * SpliteBlockData cuts a buffer of several replies into CommandFrames, and ConvertRespsonData
 * unpacks a reply and records it in listCmds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using MotorDatabaseLib;

namespace DriveMaster
{
    public partial class DorveDor : ViewModelBase, IDisposable
    {
        #region 初始化数据库
        /// <summary>
        /// 加载数据库数据
        /// </summary>
        public void LoadDatabase()
        {
            // When Database_GetMaxVerTableName gives an empty name for the identity table, a name
            // built from dbVersion is used instead, while for the monitor and servo-parameter
            // tables nothing is loaded in that case.
            Database.LoadIcon();
            string TableName = Database.Database_GetMaxVerTableName(this, "_IDDataBase");
            if (TableName != "")
            {
                Database.Database_GetIDInformation(this, TableName, ref Data.lsID);
            }
            else
            {
                Database.Database_GetIDInformation(this, dbVersion + "_Prop_IdInfo", ref Data.lsID);
            }
            Database.Database_GetIDInformation(this, dbVersion + "_Prop_VerInfo", ref Data.lsVer);

            //数据库的对象、监视、参数初始化
            Database.RefreshSVRToObj(ref Data.Obj, ref Data.Svr);
            Database.RefreshPropToObj(ref Data.Obj);
            string TableName2 = Database.Database_GetMaxVerTableName(this, "_Prop_Monitor");
            if (TableName2 != "")
            {
                Database.Database_GetMonitorProp(this, TableName2, ref Data.Mon);
            }

            // Both refresh lists are emptied, so after the call they hold no entries from before
            // it.
            Data.MonRefreshOneTime.Clear();
            Data.lstMonRefreshAlwaysNormalAddress.Clear();

            Database.Database_GetMonRefreshAlwaysAndOneTime(this, ref Data.MonRefreshOneTime, ref Data.lstMonRefreshAlwaysNormalAddress);

            string TableName3 = Database.Database_GetMaxVerTableName(this, "_Prop_SvrPrm");
            if (TableName3 != "")
            {
                Database.Database_GetSvrParamProp(this, TableName3, ref Data.Svr, true);
            }
        }
        #endregion

        #region CRC16-TD 1021

        /// <summary>
        /// CRC16计算过程
        /// </summary>
        /// <param name="buff">需要做CRC的数据</param>
        /// <param name="offset">起始位置</param>
        /// <param name="length">数据长度</param>
        /// <returns>CRC校验值</returns>
        private static UInt16 CRC16td(byte[] buff, int offset, int length)
        {
            UInt32 data = 0x0;
            UInt16 fram_dat_t = BitConverter.ToUInt16(buff, offset + 0);
            data |= (UInt32)(fram_dat_t & 0xffff0000);
            data = Residual32(data);
            // Data is consumed as 16-bit words in machine byte order (little-endian on x86): each
            // word is ORed into the low half of the 32-bit register, which Residual32 has just
            // left at zero, and then reduced. Length 10 means 5 words at offsets 0, 2, 4, 6 and 8.
            for (int i = 0; i < length; i += 2)
            {
                fram_dat_t = BitConverter.ToUInt16(buff, offset + i);
                data |= (UInt32)(fram_dat_t << 0);
                data = Residual32(data);
            }
            // A last reduction shifts 16 zero bits through, and the CRC is the upper half of the
            // register.
            data = Residual32(data);
            data &= 0xffff0000;
            return (ushort)(data >> 16);
        }
        /// <summary>
        /// 计算剩余有效数据
        /// </summary>
        /// <param name="data"></param>
        private static uint Residual32(uint data)
        {
            // Shifts the register left 16 times in all; whenever bit 31 is set and fewer than 16
            // shifts are done, it first XORs in 0xC0028000, which clears bit 31. Afterwards the
            // low 16 bits are zero, ready for the next word, and a bit 31 set by the 16th shift is
            // left for the next call.
            uint result = data;
            //主程序的末尾程序，用于处理最后一次数据校验时主程序内剩余数据的处理。
            int bits_cnt = 0;
            while (bits_cnt < 16)//移位次数判定。由于CRC16校验只要移位16次，已经移位次数超过16时 可以退出
            {//左移时，当出现最高位为1时，经过bit16和bit15异或后，会变为0；最高位为0时，会直接左移
                while (((result & 0x80000000) == 0) && bits_cnt < 16)
                {
                    bits_cnt++;
                    result <<= 1;
                }
                if (bits_cnt < 16)
                    result ^= 0xc0028000;
            }
            return result;
        }

        #endregion

        #region 图霸下发指令
        /// <summary>
        /// 组合指令数据包
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="cmdDat"></param>
        /// <returns></returns>
        private byte[] GenCommandFrame(CMD cmd, byte[] cmdDat)
        {
            List<byte> res = new List<byte>();
            // Counted in 16-bit words, starting at 2 for the count field, command and address
            // bytes, so it equals the bytes the CRC covers divided by 2. A 6-byte payload gives 2
            // + 3 = 5 words and an 18-byte frame: 8 header bytes, 6 payload, 2 CRC and 2 tail.
            int datLen = 2;//首地址=2,命令和命令数据长度共4byte
            if (cmdDat != null)//order.Dat赋值为null的命令主要为SET型命令
                datLen += cmdDat.Length / 2;
            res.Add(0xAA);//帧头
            res.Add(0xAA);//帧头
            res.Add((byte)Axis);//轴号:从1开始，0为广播
            res.Add((byte)Module);//模块号
            // The count goes out low byte first, as the CRC does below.
            res.Add((byte)(datLen & 0xFF));//双字个数
            res.Add((byte)(((uint)datLen & 0xFF00)>>8));//双字个数
            res.Add((byte)(cmd));//命令
            res.Add((byte)Prop);//首地址
            if (cmdDat != null)//order.Dat赋值为null的命令主要为SET型命令
                res.AddRange(cmdDat);
            byte[] dat = res.ToArray();
            // The CRC is taken before CRC and tail are appended and covers byte 4 to the end of
            // the payload, leaving out the 0xAA bytes, axis and module.
            ushort crc = CRC16td(dat, 4, dat.Length - 4);
            res.Add((byte)((ushort)(crc & 0xFF)));
            res.Add((byte)((ushort)((crc & 0xFF00) >> 8)));
            res.Add(0x55);//包尾
            res.Add(0x55);//包尾
            return res.ToArray();
        }
        #endregion

        #region 图霸响应帧解析
        /// <summary>
        /// 响应数据解析
        /// </summary>
        /// <param name="txd"></param>
        /// <param name="rxd"></param>
        /// <returns></returns>
        private int CheckReceiveData(byte[] txd, byte[] rxd)
        {
            // Returns 0 for a valid reply, otherwise the OR of every RXSTATUS flag that applies,
            // so several errors show at once; axis, module and command are compared with bytes 2,
            // 3 and 6 of the request.
            int res = 0;
            ushort crc = 0;
            ushort crcc = 0;
            byte axis, module, cmdHigh;
            if (rxd == null)
            {
                res = (int)RXSTATUS.无数据返回;
                return res;
            }

            int dataLength = 0;
            int rxdLength = 0;
            {//1.校验帧头
                axis = txd[2];
                module = txd[3];
                cmdHigh = txd[6];
                rxdLength = rxd.Length;
                // An empty buffer counts as no data and one under 12 bytes as a length error; 12
                // is the smallest frame: 4 header bytes, 4 counted bytes (count, command,
                // address), 2 CRC and 2 tail bytes.
                if (rxdLength == 0)
                {//未接收到数据
                    res = (int)RXSTATUS.无数据返回;
                }
                else if (rxdLength < 12)
                {//最小帧长判定
                    res = (int)RXSTATUS.帧长度错误;
                }
                else
                {
                    // Both start bytes are 0xAB, so the byte order of the read does not matter.
                    if (BitConverter.ToUInt16(rxd, 0) != 0xABAB)
                        res |= (int)RXSTATUS.起始符错误;
                    //2.判断轴号和模块号，广播响应(0xFF,0xFF)不判断
                    if (!(rxd[2] == 0xFF && rxd[3] == 0xFF))
                    {
                        if (rxd[2] != axis)
                        {
                            res |= (int)RXSTATUS.轴地址错误;
                        }
                        if (rxd[3] != module)
                        {
                            res |= (int)RXSTATUS.模块地址错误;
                        }
                    }
                    //3.长度判断
                    dataLength = BitConverter.ToUInt16(rxd, 4); //包括1-byte CMD+1byte的地址+4-byte状态值+数据区的总字长
                    // The frame length implied by the count is count * 2 + 8, so a count of 5
                    // means 18 bytes. A mismatch is flagged, but the checks go on with the implied
                    // length.
                    if (dataLength * 2 + 8 != rxdLength)
                    {
                        res |= (int)RXSTATUS.数据长度错误;
                    }
                    rxdLength = dataLength * 2 + 8;
                    // Command, tail and CRC are checked only if the buffer holds the whole implied
                    // frame, so nothing past its end is read and a short buffer shows only the
                    // length flag; bytes after the implied frame are ignored.
                    if (rxdLength <= rxd.Length)
                    {
                        if (rxd[6] != cmdHigh)
                        {
                            res |= (int)RXSTATUS.命令不匹配;
                        }
                        if (rxd[rxdLength - 2] != 0x55 || rxd[rxdLength - 1] != 0x55)
                        {
                            res |= (int)RXSTATUS.结束符错误;
                        }
                        // The received CRC sits just before the two tail bytes and is compared
                        // with the CRC over bytes 4 to rxdLength - 5, the range GenCommandFrame
                        // covers.
                        crcc = BitConverter.ToUInt16(rxd, rxdLength - 4);
                        crc = CRC16td(rxd, 4, rxdLength - 8);
                        if (crcc != crc)
                        {
                            res |= (int)RXSTATUS.CRC错误;
                        }
                    }
                }
            }
            GetRxStatusDesc(res);
            // Only a fully valid reply sets CommOK, stamps CommTime with Environment.TickCount and
            // resets cnt_errRev; a failed check leaves all three unchanged.
            if (res == 0)
            {//成功
                CommOK = true;
                CommTime = Environment.TickCount;
                cnt_errRev = 0;
            }//以下都是失败
            return res;
        }
        /// <summary>
        /// 分割解析包
        /// </summary>
        /// <param name="rxd"></param>
        /// <returns></returns>
        private List<CommandFrame> SpliteBlockData(byte[] rxd)
        {
            // Returns null for null input, otherwise the list of valid frames found, which may be
            // empty.
            List<CommandFrame> res = new List<CommandFrame>();
            if (rxd == null)
            {
                return null;
            }
            ushort frameHeader;
            ushort frameEnder;
            ushort crc;
            int frameLength;
            //通讯超时导致数据不完整 20190103
            int index = 0;
            int dataLength = 0;

            {//1.校验帧头
                // Scans byte by byte, so junk before a frame is skipped: a position is taken only
                // if it starts with 0xABAB, has an acceptable count, its CRC matches and a 0x5555
                // tail follows.
                for (int i = 0; i < rxd.Length; i++)
                {
                    // Fewer than 6 remaining bytes cannot hold start word and count, so every
                    // later position is skipped too.
                    if ((rxd.Length - i) < 6)
                    {
                        continue;
                    }
                    frameHeader = BitConverter.ToUInt16(rxd, i);
                    if (frameHeader != 0xABAB)
                        continue;
                    dataLength = BitConverter.ToUInt16(rxd, i + 4);
                    // A count above 518 is rejected; 518 gives a frame of 518 * 2 + 8 = 1044
                    // bytes.
                    if (dataLength < 0 || dataLength > 518)
                    {
                        continue;
                    }
                    frameLength = dataLength * 2 + 4;
                    // If the frame would run past the buffer the scan stops, so a frame cut off at
                    // the end is dropped with everything after its start.
                    if ((i + frameLength + 4) > rxd.Length)
                    {
                        break;
                    }
                    crc = BitConverter.ToUInt16(rxd, i + frameLength);
                    var crc_ = CRC16td(rxd, i + 4, frameLength - 4);
                    // A false 0xABAB inside data fails the CRC and the scan moves on one byte, so
                    // a real frame starting inside it is still found.
                    if (crc != crc_)
                    {
                        continue;
                    }
                    frameLength += 2;
                    frameEnder = BitConverter.ToUInt16(rxd, i + frameLength);
                    if (frameEnder != 0x5555)
                    {
                        continue;
                    }
                    frameLength += 2;
                    var frame = new byte[frameLength];
                    Array.Copy(rxd, i, frame, 0, frameLength);
                    res.Add(new CommandFrame(frame));
                    // i is set to the frame's last byte, so the loop's i++ lands on the next
                    // frame: two 12-byte frames at 0 and 12 are both found, the second at i = 12.
                    index = i + frameLength - 1;
                    i = index;
                }
            }
            return res;
        }
        #endregion

        #region 指令帧接收解析
        /// <summary>
        /// 已知响应状态，获得详细状态描述
        /// </summary>
        /// <param name="sta"></param>
        /// <returns></returns>
        public string GetRxStatusDesc(int sta)
        {
            // 0 gives "OK"; otherwise the names of every RXSTATUS value sharing a bit with sta, in
            // the order Enum.GetValues returns them, joined by ", " with the trailing separator
            // trimmed.
            string res = string.Empty;
            Array values = Enum.GetValues(typeof(RXSTATUS));
            if (sta == 0)
            {
                res = "OK";
            }
            else
            {
                foreach (RXSTATUS rxs in values)
                {
                    if ((sta & (int)rxs) != 0)
                    {
                        res += rxs.ToString() + ", ";
                        continue;
                    }
                }
                res = res.TrimEnd(' ');
                res = res.TrimEnd(',');
            }
            return res;
        }
        /// <summary>
        /// 响应帧数据转换及响应句柄分发
        /// </summary>
        /// <param name="rxd"></param>
        /// <param name="rspDat"></param>
        /// <param name="staPos"></param>
        private bool ConvertRespsonData(byte[] rxd, ref List<object> rspDat, int staPos = -1)
        {
            // Fills rspDat from byte 12 on, updates control mode and CiA402 state, and records the
            // reply in the listCmds entry of its command; it returns false only when staPos points
            // at a nonzero status.
            CMD cmd;
            //将除去状态字之外的数据转存到List中
            ListConvert.BytesToList(rxd, ref rspDat, 12);
            //更新控制模式字
            Data.CtrlMode.Update(rxd[7]);
            // Byte 7 of the reply feeds both the control mode and the CiA402 state, and bytes 8..9
            // give the 16-bit status word.
            Data.CiA402Sta.Update(
                BitConverter.ToUInt16(rxd, 8),
                rxd[7]);
            cmd = (CMD)rxd[6];
            int currentCmdData = (int)cmd;//索引重定位
            //收到BLOCK_DATA_READ时，currentCmdData设置为它在listCmds中的位置【listCmds按CMD枚举的顺序排列】
            if (cmd == CMD.BLOCK_DATA_READ)
            { currentCmdData = Array.IndexOf(Enum.GetValues(typeof(CMD)), cmd); }

            if (staPos >= 0
                && rspDat.Count > staPos)
            {
                uint sta;
                // The status may be boxed as uint or as ushort; only its low 16 bits are used, and
                // any other boxed type makes the unboxing throw.
                if (rspDat[staPos] is uint)
                {
                    sta = (ushort)(uint)rspDat[staPos];
                }
                else
                {
                    sta = (ushort)rspDat[staPos];
                }
                // A status beyond the description list leaves LastRxStatus at its previous text.
                if(sta < listCmds[currentCmdData].SetStatusDescription.Count)
                    LastRxStatus = listCmds[currentCmdData].SetStatusDescription[(int)sta];
                // A nonzero status is recorded with error count and set status before returning
                // false; status 0 takes the normal path below.
                if (sta > 0)
                {
                    listCmds[currentCmdData].UpdateRxd(rxd, LogCOM.ResponseTime, LastRxStatus);
                    listCmds[currentCmdData].UpdateErrorCount();
                    listCmds[currentCmdData].UpdateSetStatus((int)sta);
                    return sta == 0;
                }
            }
            // This path always returns true, also when staPos is -1 or past the end of rspDat.
            listCmds[currentCmdData].UpdateRxd(rxd, LogCOM.ResponseTime, LastRxStatus);
            return 0 == 0;
        }
        #endregion

        #region 数据格式转换
        /// <summary>
        /// 日期数据格式换转
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ValueToDate(uint value)
        {
            // Upper 16 bits, then the next byte, then the lowest, in decimal without padding:
            // 0x00010203 gives "1-2-3".
            return String.Format("{0}-{1}-{2}", (value & 0xFFFF0000) >> 16, (value & 0x0000FF00) >> 8, (value & 0x000000FF));
        }
        /// <summary>
        /// Mac地址格式转换
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="value3"></param>
        /// <returns></returns>
        public string ValueToMacAdress(ushort value1, ushort value2, ushort value3)
        {
            // Each value is printed as four uppercase hex digits and split high byte first, so
            // 0x1A2B, 0x3C4D, 0x5E6F give "1A-2B-3C-4D-5E-6F".
            return String.Format("{0}-{1}-{2}-{3}-{4}-{5}",(value1).ToString("X4").Substring(0,2), (value1).ToString("X4").Substring(2, 2), value2.ToString("X4").Substring(0, 2), (value2).ToString("X4").Substring(2, 2),
                (value3).ToString("X4").Substring(0, 2), (value3).ToString("X4").Substring(2,2));
        }
        /// <summary>
        /// 版本号格式转换
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string VerToString(uint value)
        {
            return String.Format("V{0}.{1}.{2}.{3}", ((value & 0xFF000000) >> 24), (value & 0x00FF0000) >> 16, (value & 0x0000FF00) >> 8, (value & 0x000000FF));
        }
        /// <summary>
        /// 版本号格式转换
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public uint StringToVer(string ver)
        {
            uint res = 0;
            ver = ver.Replace('V', ' ');
            string[] vers = ver.Split('.');
            if (vers.Length >= 4)
                res = (Convert.ToUInt32(vers[0]) << 24) | (Convert.ToUInt32(vers[1]) << 16) | (Convert.ToUInt32(vers[2]) << 8) | Convert.ToUInt32(vers[3]);
            return res;
        }
        #endregion
        #region 日志
        /// <summary>
        /// Once the list holds more than 1000 entries the oldest is dropped before adding, so it
        /// settles at 1001; each entry starts with the time of day to the millisecond.
        /// </summary>
        private void Log(string desc)
        {
            if (lsLog.Count > 1000)
            {
                lsLog.RemoveAt(0);
            }
            lsLog.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " " + desc);
        }
        #endregion
        #region 短信参数转换

        /// <summary>
        /// Turns text into GB2312 bytes written as two lowercase hex digits each, "A" giving "41";
        /// if the encoding step throws, the message goes to debug output and an empty string is
        /// returned.
        /// </summary>
        private string EncodingSMS(string s)
        {
            string res = string.Empty;
            try
            {
                byte[] data = Encoding.GetEncoding("GB2312").GetBytes(s);
                for (int i = 0; i < data.Length; i++)
                {
                    res += data[i].ToString("x2");
                }
                return res;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return res;
            }
        }
        /// <summary>
        /// Reverses the hex form: text is cut at the first NUL, empty text gives "", and each pair
        /// of hex digits becomes one byte decoded with Encoding.Default, so "4142" gives "AB". An
        /// odd length or a non-hex pair throws inside the try and yields an empty string.
        /// </summary>
        private string DecodingSMS(string s)
        {
            string res = string.Empty;
            if (s.IndexOf('\0') != -1)
                s = s.Substring(0, s.IndexOf('\0'));
            if (s.Length == 0)
            {
                return "";
            }
            if (s.Substring(0, 1) == System.Convert.ToString( '\0'))
            {
                return res;
            }
            byte[] data = new byte[s.Length / 2];
            int index = 0;
            try
            {
                for (int i = 0; i < s.Length; i += 2)
                {
                    data[index++] = Convert.ToByte(s.Substring(i, 2), 16);
                }
                res = Encoding.Default.GetString(data);
                return res;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                return res;
            }
        }
        #endregion
        /// <summary>
        /// ClearQueue and ClearList pass straight through to CleanQueue and ClearList of COM.
        /// </summary>
        public void ClearQueue()
        {
            COM.CleanQueue();
        }
        public void ClearList()
        {
            COM.ClearList();
        }

        /// <summary>
        /// Reads the identity reply in a fixed order of 19 entries, each cast to the type it must
        /// be boxed as, so a shorter list or a wrong type throws part-way with earlier fields
        /// already set. The values are then copied into rows 0..18 of Data.lsID, which must have
        /// that many rows, and SN and DevName are set last.
        /// </summary>
        public void SetID_Default(List<object> rspDat)
        {
            int index = 0;
            // Only the device type goes through ToString with null checks and has NULs and white
            // space trimmed; the other strings are only trimmed at the end, and the name also
            // loses its NULs.
            Data.Info.ID.DeviceType.Value = rspDat[index++]?.ToString()?.Trim('\0').Trim();//produce model
            var cc = ((string)rspDat[index++]).TrimEnd();
            Data.Info.ID.DeviceName.Value = cc.Replace("\0","");//专有变量
            Data.Info.ID.ProductCode.Value = ((uint)rspDat[index++]).ToString();//专有变量
            Data.Info.ID.SerialNumber.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.ProductionDate.Value = ValueToDate((uint)rspDat[index++]);//专有变量
            // Printed as at least four hex digits: 1 gives "0x0001".
            Data.Info.ID.StationAddress.Value = "0x" + ((uint)rspDat[index++]).ToString("X4");//专有变量
            Data.Info.ID.HardwareVersion.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.SoftwareVersionFirst.Value = ((string)rspDat[index++]).TrimEnd();// ;专有变量
            Data.Info.ID.SoftwareVersionSecond.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.FirmwareInfoFirst.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.FirmwareInfoSecond.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.CoCpuProtocolVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.CoCpuFirmwareVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.DeviceDescriptionFileVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.PcbVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            // The remark is decoded from hex text by DecodingSMS.
            Data.Info.ID.RemarkInfo.Value = DecodingSMS(((string)rspDat[index++]).TrimEnd());//专有变量
            Data.Info.ID.FirstEncoderModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.SecondEncoderModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.MotorModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            index = 0;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceType.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceName.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProductCode.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SerialNumber.Value; //产品序列号
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProductionDate.Value; //生产日期
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.StationAddress.Value; //节点地址
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.HardwareVersion.Value; //硬件版本
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionFirst.Value; // SoftWareVersion0
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionSecond.Value; // SoftwareVersion1
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoFirst.Value;//FirmwareSym0
            // The two firmware rows also get an icon: the first entry of lsFirmwareSta when the
            // matching CPU state is 0, the second otherwise.
            Data.lsID[index].Icon = (int)Data.MonSta.SysInter.CPU1 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoSecond.Value;//FirmwareSym1
            Data.lsID[index].Icon = (int)Data.MonSta.SysInter.CPU2 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.CoCpuProtocolVersion.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.CoCpuFirmwareVersion.Value; //协处理器固件编号
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceDescriptionFileVersion.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.PcbVersion.Value; //PCB版本
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.RemarkInfo.Value; //备注信息
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirstEncoderModel.Value; //外编码器类型1
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SecondEncoderModel.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.MotorModel.Value; //电机类型
            SN = Data.Info.ID.SerialNumber.Value;
            DevName = Data.Info.ID.DeviceName.Value;
        }

        /// <summary>
        /// Same 19-entry layout and rows as SetID_Default, except that serial number and software
        /// versions also lose their NULs, the remark may be rewritten, and row 0 takes the device
        /// type from the connection info instead of the reply.
        /// </summary>
        private void SetID_CDRD_E(List<object> rspDat)
        {
            int index = 0;
            Data.Info.ID.DeviceType.Value = rspDat[index++]?.ToString()?.Trim('\0').Trim();//produce model
            var cc = ((string)rspDat[index++]).TrimEnd();
            Data.Info.ID.DeviceName.Value = cc.Replace("\0","");//专有变量
            Data.Info.ID.ProductCode.Value = ((uint)rspDat[index++]).ToString();//专有变量
            Data.Info.ID.SerialNumber.Value = ((string)rspDat[index++]).TrimEnd().Replace("\0","");//专有变量
            Data.Info.ID.ProductionDate.Value = ValueToDate((uint)rspDat[index++]);//专有变量
            Data.Info.ID.StationAddress.Value = "0x" + ((uint)rspDat[index++]).ToString("X4");//专有变量
            Data.Info.ID.HardwareVersion.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.SoftwareVersionFirst.Value = ((string)rspDat[index++]).TrimEnd().Replace("\0","");// ;专有变量
            Data.Info.ID.SoftwareVersionSecond.Value = ((string)rspDat[index++]).TrimEnd().Replace("\0",""); //专有变量
            Data.Info.ID.FirmwareInfoFirst.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.FirmwareInfoSecond.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.CoCpuProtocolVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.CoCpuFirmwareVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.DeviceDescriptionFileVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.PcbVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.RemarkInfo.Value = DecodingSMS(((string)rspDat[index++]).TrimEnd());//专有变量
           // When GlobalToolKit.lafter is set and the remark contains "CDR", the listed substrings
           // are replaced before the remark is copied into its row.
           if (GlobalToolKit.lafter && Data.Info.ID.RemarkInfo.Value.Contains("CDR"))
           {
               if (Data.Info.ID.RemarkInfo.Value.Contains("CDRD"))
                    Data.Info.ID.RemarkInfo.Value = Data.Info.ID.RemarkInfo.Value.Replace("CDRD", "XSFD");
               if(Data.Info.ID.RemarkInfo.Value.Contains("CDRA"))
                    Data.Info.ID.RemarkInfo.Value = Data.Info.ID.RemarkInfo.Value.Replace("CDRA", "XSFA");
           }
            
            Data.Info.ID.FirstEncoderModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.SecondEncoderModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.MotorModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            index = 0;
            // Null-safe: a missing connection or device type leaves row 0 as null.
            Data.lsID[index].DeviceDataBaseVerion = Data.Info?.Connection?.DeviceType?.Trim('\0').Trim();
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceName.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProductCode.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SerialNumber.Value; //产品序列号
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProductionDate.Value; //生产日期
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.StationAddress.Value; //节点地址
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.HardwareVersion.Value; //硬件版本
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionFirst.Value; // SoftWareVersion0
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionSecond.Value; // SoftwareVersion1
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoFirst.Value;//FirmwareSym0
            Data.lsID[index].Icon = (int)Data.MonSta.SysInter.CPU1 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoSecond.Value;//FirmwareSym1
            Data.lsID[index].Icon = (int)Data.MonSta.SysInter.CPU2 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.CoCpuProtocolVersion.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.CoCpuFirmwareVersion.Value; //协处理器固件编号
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceDescriptionFileVersion.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.PcbVersion.Value; //PCB版本
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.RemarkInfo.Value; //备注信息
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirstEncoderModel.Value; //外编码器类型1
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SecondEncoderModel.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.MotorModel.Value; //电机类型
            SN = Data.Info.ID.SerialNumber.Value;
            DevName = Data.Info.ID.DeviceName.Value;
        }

        /// <summary>
        /// A longer layout of 29 entries: entries 6 and 27 are skipped, the station address must be
        /// a boxed ushort, and after the motor model come the Profinet name, IP, mask, gateway,
        /// three MAC words and CPU version.
        /// </summary>
        private void SetID_CDS7S_P(List<object> rspDat)
        {
            int index = 0;
            Data.Info.ID.DeviceType.Value = rspDat[index++]?.ToString()?.Trim('\0').Trim();//produce model
            var cc = ((string)rspDat[index++]).TrimEnd();
            Data.Info.ID.DeviceName.Value = cc.Replace("\0","");//专有变量
            Data.Info.ID.ProductCode.Value = ((uint)rspDat[index++]).ToString();//专有变量
            Data.Info.ID.SerialNumber.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.ProductionDate.Value = ValueToDate((uint)rspDat[index++]);//专有变量
            Data.Info.ID.StationAddress.Value = "0x" + ((ushort)rspDat[index++]).ToString("X4");//专有变量
            index++;
            Data.Info.ID.HardwareVersion.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.SoftwareVersionFirst.Value = ((string)rspDat[index++]).TrimEnd();// ;专有变量
            Data.Info.ID.SoftwareVersionSecond.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.FirmwareInfoFirst.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.FirmwareInfoSecond.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.CoCpuProtocolVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.CoCpuFirmwareVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.DeviceDescriptionFileVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.PcbVersion.Value = VerToString((uint)rspDat[index++]);//专有变量
            Data.Info.ID.RemarkInfo.Value = DecodingSMS(((string)rspDat[index++]).TrimEnd());//专有变量
            Data.Info.ID.FirstEncoderModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.SecondEncoderModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.MotorModel.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            Data.Info.ID.ProfinetDeviceName.Value = ((string)rspDat[index++]).TrimEnd();//专有变量
            // IP address, mask and gateway are kept as the decimal form of the whole 32-bit value,
            // not in dotted notation.
            Data.Info.ID.ProfinetIPAdress.Value = ((uint)rspDat[index++]).ToString();//专有变量
            Data.Info.ID.ProfinetIPSubnetMask.Value = ((uint)rspDat[index++]).ToString();//专有变量
            Data.Info.ID.ProfinetGatewayAdress.Value = ((uint)rspDat[index++]).ToString();//专有变量
            // C# evaluates arguments left to right, so the three entries are used in order as
            // first, second and third MAC word.
            Data.Info.ID.ProfinetMacAdress.Value = ValueToMacAdress((ushort)rspDat[index++], (ushort)rspDat[index++], (ushort)rspDat[index++]);//专有变量
            index++;
            Data.Info.ID.ProfinetCPUVer.Value = VerToString((uint)rspDat[index++]);
            // Rows run 0..5, skip 6, then hardware version to motor model in rows 7..19, so the
            // firmware icons fall on rows 10 and 11; rows 20..22 take the Profinet values, 23 is
            // skipped and 24 takes the CPU version, so lsID needs 25 rows.
            index = 0;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info?.Connection?.DeviceType?.Trim('\0').Trim();
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceName.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProductCode.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SerialNumber.Value; //产品序列号
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProductionDate.Value; //生产日期
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.StationAddress.Value; //节点地址
            index++;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.HardwareVersion.Value; //硬件版本
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionFirst.Value; // SoftWareVersion0
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionSecond.Value; // SoftwareVersion1
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoFirst.Value;//FirmwareSym0
            Data.lsID[index].Icon = (int)Data.MonSta.SysInter.CPU1 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoSecond.Value;//FirmwareSym1
            Data.lsID[index].Icon = (int)Data.MonSta.SysInter.CPU2 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.CoCpuProtocolVersion.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.CoCpuFirmwareVersion.Value; //协处理器固件编号
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.DeviceDescriptionFileVersion.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.PcbVersion.Value; //PCB版本
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.RemarkInfo.Value; //备注信息
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.FirstEncoderModel.Value; //外编码器类型1
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.SecondEncoderModel.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.MotorModel.Value; //电机类型
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProfinetDeviceName.Value;
            index++;
            // IP, mask and gateway strings are joined with no separator into one row.
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProfinetIPAdress.Value + Data.Info.ID.ProfinetIPSubnetMask.Value + Data.Info.ID.ProfinetGatewayAdress.Value;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProfinetMacAdress.Value;
            index++;
            index++;
            Data.lsID[index].DeviceDataBaseVerion = Data.Info.ID.ProfinetCPUVer.Value;
            SN = Data.Info.ID.SerialNumber.Value;
            DevName = Data.Info.ID.DeviceName.Value;
        }

    }
}
