/*
 * Fills the drive's identity fields from a response list, turns monitor unit formulas into display
 * scale factors and number formats, and passes test, init, output, compensation-table and analysis
 * requests to COM with this instance's Module, Axis and Prop cast to bytes. Fault trace data in
 * Data.FailureTrace is written to a text file as a header, up to thirteen non-real-time values,
 * channel property rows and 1024 sample rows. Monitor addresses are read through Monitor in
 * batches of up to 60, and the total time is stored on LogCOM. Unit factors read Data.Mon entries
 * 173 to 185, so they reflect those entries' values when ConvMonValue runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using DorveDor;
using static DorveDor.Enums;
using System.Threading;
using System.Windows.Forms;
using static DorveDor.Property;
using System.Windows;
using System.Reflection;
using System.Linq.Expressions;
using System.Diagnostics;
using DriveMaster.Properties.Res;
using Microsoft.Win32;
using System.IO;
using System.IO.Ports;


namespace DriveMaster
{
    public partial class DorveDor : ViewModelBase,IDisposable
    {
        #region 逻辑方法

        /// <summary>
        /// Reads rspDat strictly by position with a running index, so the response must hold 19
        /// items in this order, with a UInt32 or string at each slot as cast below; a wrong type
        /// throws InvalidCastException. After the Info.ID fields are set, the same values are
        /// copied into Data.lsID slots 0 to 18, whose order must match the display list.
        /// </summary>
        private void SetID_CDRA(List<object> rspDat)
        {
            //逻辑成功之后才会执行这个函数，所以不需要其他的判断
            int i = 0;
            
            // Only the first item is read null-safely; every later item is cast directly. Embedded
            // NUL characters are trimmed from both ends here.
            Data.Info.ID.DeviceType.Value = rspDat[i++]?.ToString()?.Trim('\0').Trim();
            string deviceName = ((string)rspDat[i++]).TrimEnd();
            // NULs inside the name are removed, not only the trailing padding that TrimEnd strips.
            Data.Info.ID.DeviceName.Value = deviceName.Replace("\0", "");

            Data.Info.ID.ProductCode.Value = ((UInt32)rspDat[i++]).ToString();

            Data.Info.ID.SerialNumber.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.ProductionDate.Value = ValueToDate((UInt32)rspDat[i++]);
            // Formatted as at least four hex digits, so a station value of 18 becomes "0x0012".
            Data.Info.ID.StationAddress.Value = "0x" + ((UInt32)rspDat[i++]).ToString("X4");
            Data.Info.ID.HardwareVersion.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.SoftwareVersionFirst.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.SoftwareVersionSecond.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.FirmwareInfoFirst.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.FirmwareInfoSecond.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.CoCpuProtocolVersion.Value = VerToString((UInt32)rspDat[i++]);
            Data.Info.ID.CoCpuFirmwareVersion.Value = VerToString((UInt32)rspDat[i++]);
            Data.Info.ID.DeviceDescriptionFileVersion.Value = VerToString((UInt32)rspDat[i++]);
            Data.Info.ID.PcbVersion.Value = VerToString((UInt32)rspDat[i++]);
            // The remark string goes through DecodingSMS before the customisation check below, so
            // the CDRD and CDRA replacements act on the decoded text.
            Data.Info.ID.RemarkInfo.Value = DecodingSMS(((string)rspDat[i++]).TrimEnd());

            #region 定制
            // Runs only when the GlobalToolKit.welverix flag is set; it rewrites the stored remark
            // text, and that rewritten text is what lsID slot 15 later shows.
            if (GlobalToolKit.welverix &&Data.Info.ID.RemarkInfo.Value.Contains("CDR"))
            {
                if (Data.Info.ID.RemarkInfo.Value.Contains("CDRD"))
                    Data.Info.ID.RemarkInfo.Value = Data.Info.ID.RemarkInfo.Value.Replace("CDRD", "XSFD");
                if (Data.Info.ID.RemarkInfo.Value.Contains("CDRA"))
                    Data.Info.ID.RemarkInfo.Value = Data.Info.ID.RemarkInfo.Value.Replace("CDRA", "XSFA");
            }
            #endregion
            // These three fields come after the remark in the response, so their rspDat indexes
            // are 16 to 18.
            Data.Info.ID.FirstEncoderModel.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.SecondEncoderModel.Value = ((string)rspDat[i++]).TrimEnd();
            Data.Info.ID.MotorModel.Value = ((string)rspDat[i++]).TrimEnd();

            //固件加密状态
            string status1 = (int)Data.MonSta.SysInter.CPU1 == 0 ? DriveMaster.Properties.Resources._未加密 : DriveMaster.Properties.Resources._加密;
            // A CPU2 value of 0 selects the not-encrypted resource text; any other value selects
            // the encrypted text.
            string status2 = (int)Data.MonSta.SysInter.CPU2 == 0 ? DriveMaster.Properties.Resources._未加密 : DriveMaster.Properties.Resources._加密;
            //设备状态数据关联
            i = 0;
            // Slot 0 takes the device type from the connection info rather than from rspDat[0].
            // Its null-conditional chain leaves the slot null when Info, Connection or DeviceType
            // is missing.
            Data.lsID[i].DeviceDataBaseVerion = Data.Info?.Connection?.DeviceType?.Trim('\0').Trim();//GCDR_XXX
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.DeviceName.Value;  //驱动器名称
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.ProductCode.Value; //驱动器产品代码
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.SerialNumber.Value;   //驱动器序列号
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.ProductionDate.Value; //生 产 日 期
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.StationAddress.Value; //F出站地址
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.HardwareVersion.Value; //硬 件 版 本
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionFirst.Value; //软 件 版 本 1
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionSecond.Value; //软 件 版 本 2
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoFirst.Value; //固 件 编 号 1
            // The firmware icon follows the same rule as the status text: lsFirmwareSta[0] when
            // CPU1 is 0, lsFirmwareSta[1] otherwise.
            Data.lsID[i].Icon = (int)Data.MonSta.SysInter.CPU1 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoSecond.Value; //固 件 编 号 2
            // Same icon rule for the second firmware slot, driven by CPU2.
            Data.lsID[i].Icon = (int)Data.MonSta.SysInter.CPU2 == 0 ? Database.lsFirmwareSta[0] : Database.lsFirmwareSta[1];
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.CoCpuProtocolVersion.Value; //CoCPU 协 议 版 本
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.CoCpuFirmwareVersion.Value; //CoCPU 固件版本
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.DeviceDescriptionFileVersion.Value; //设 备 描 述 文 件 版 本
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.PcbVersion.Value; //电 路 板 版 本
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.RemarkInfo.Value; //备 注 SMS
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.FirstEncoderModel.Value; //位 置 反 馈 设 备 1 信 息
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.SecondEncoderModel.Value; //位 置 反 馈 设 备 2 信 息
            i++;
            Data.lsID[i].DeviceDataBaseVerion = Data.Info.ID.MotorModel.Value;//电 机 信 息
            // The two properties get the serial number and device name after every lsID slot has
            // been filled.
            SN = Data.Info.ID.SerialNumber.Value;
            DevName = Data.Info.ID.DeviceName.Value;
        }

        /// <summary>
        /// 将拆分MAC数据的数据编码后存放
        /// </summary>
        /// <param name="data">12个字符</param>
        private string[] EncodingMAC(string data)
        {
            // Packs six dash-separated byte groups into three "0x" words, so "AA-BB-CC-DD-EE-FF"
            // gives { "0xAABB", "0xCCDD", "0xEEFF" }. Fewer than six groups throw
            // IndexOutOfRangeException.
            string[] an = new string[3];
            string[] anArray = data.Split('-');
            an[0] = "0x" + anArray[0] + anArray[1];
            an[1] = "0x" + anArray[2] + anArray[3];
            an[2] = "0x" + anArray[4] + anArray[5];
            return an;
        }

        /// <summary>
        /// Recomputes the scale factor of each unit of monitor entry i and stores it at the
        /// matching ValueFactor index. The format string from GetMonitorGain is discarded here. An
        /// index outside Data.Mon returns at once, and a null UnitSet makes the loop condition
        /// false.
        /// </summary>
        private void ConvMonValue(int i)
        {
            if (!(i >= 0 && i < Data.Mon.Count) || Data.Mon.Count < 0) return;
            for (int y = 0; y < Data.Mon[i]?.UnitSet?.Count; y++)
            {
                //获得当前数据的换算公式和小数位数
                string f = Data.Mon[i].UnitSet[y];
                // ValueFactor must have at least as many slots as UnitSet, since y indexes both.
                Data.Mon[i].ValueFactor[y] = GetMonitorGain(f, out string fmt);
            }
        }

        /// <summary>
        /// 设置输入的变量的倍数和格式化信息
        /// </summary>
        /// <param name="formula">单位的转换公式</param>
        /// <param name="fmt">数值的格式化信息</param>
        private double GetMonitorGain(string formula, out string fmt)
        {
            // Any formula not matched below, and any dependent case whose Data.Mon entries are
            // missing, returns these defaults: factor 1 and up to four decimals.
            double factor = 1.0;
            fmt = "0.####";
            int _type = 0;
            // Drive databases whose name contains CDS7L or CDS7F get different decimal counts for
            // the two clock-tick conversions.
            if(dbName.Contains("CDS7L")||dbName.Contains("CDS7F"))
            {
                _type = 1;
            }
            // Each case matches the unit string exactly, so a formula differing by a character or
            // a space falls to default. The factor multiplies the raw value, e.g. "[min]=[sec]/60"
            // turns 150 seconds into 2.5 shown as "2.5".
            switch (formula)
            {
                #region 时间相关
                case "[0.001]":
                    fmt = "0";
                    break;
                case "[sec]":
                    fmt = "0";
                    break;
                case "[min]=[sec]/60":
                    // With format "0.0" one decimal is kept; 90 seconds shows as 1.5.
                    factor = (1.0 / 60.0);
                    fmt = "0.0";
                    break;
                case "[hour]=[sec]/3600":
                    factor = (1.0 / 3600.0);
                    fmt = "0.0";
                    break;
                case "[day]=[sec]/3600/24":
                    factor = 1.0 / 3600.0 / 24.0;
                    fmt = "0.0";
                    break;
                case "[ms]":
                    fmt = "0";
                    break;
                case "[us]":
                    fmt = "0";
                    break;
                case "[clk]":
                    fmt = "0";
                    break;
                case "[us]=[clk]*5.0e-3":
                    // A raw value of 2000 clock ticks becomes 10 microseconds, shown as "10.0" for
                    // the _type 1 databases and "10.000" otherwise.
                    factor = 5.0E-3;
                    if (_type == 1)
                    {
                        fmt = "0.0";
                    }
                    else
                    {
                        fmt = "0.000";
                    }
                    break;
                case "[ms]=[clk]*5.0e-6":
                    factor = 5.0E-6;
                    if (_type == 1)
                    {
                        fmt = "0.0000";
                    }
                    else
                    {
                        fmt = "0.000";
                    }
                    break;
                #endregion

                #region 角度相关
                case "[Rev]":                                   //圈
                    fmt = "0";
                    break;
                case "[deg]=[rad]*180/3.14159":
                    // Converts radians to degrees with a five-digit pi, so 1 rad gives about
                    // 57.296.
                    factor = 180D / 3.14159D;
                    fmt = "0.000";
                    break;
                case "[pu]=[rad]*0.15915":
                    factor = 0.15915D;
                    fmt = "0.000";
                    break;
                case "[rad]":
                    fmt = "0.####";
                    break;
                #endregion

                #region 频率
                case "[0.1/s]":
                    fmt = "0";
                    break;
                case "[0.1Hz]":
                    fmt = "0";
                    break;
                case "[Hz]":
                    fmt = "0";
                    break;
                #endregion

                case "[pu/ms]":                   //同比
                    fmt = "0.####";
                    break;
                case "[Bit]":                         //二进制数值
                    fmt = "0";
                    break;
                case "[EncInc]":
                    fmt = "0";
                    break;
                case "[EncInc]=[Inc]*[MON174]/[MON173]":
                    if (Data.Mon.Count > 174)
                    {
                        // The factor is a snapshot of the current Mon values, so changing entries
                        // 173 or 174 later has no effect until ConvMonValue runs again. The guard
                        // checks only for index 174, which also covers 173.
                        factor = Data.Mon[174].Value / Data.Mon[173].Value;
                        fmt = "0";
                    }
                    break;
                case "[EncInc]=[pu]*[MON174]":
                    if (Data.Mon.Count > 174)
                    {
                        factor = Data.Mon[174].Value;
                        fmt = "0";
                    }
                    break;
                case "[Inc]=[pu]*[MON173]":
                    if (Data.Mon.Count > 173)
                    {
                        factor = Data.Mon[173].Value;
                        fmt = "0";
                    }
                    break;
                case "[EncInc/Rev]":                            //绝对编码器值
                    fmt = "0";
                    break;
                // The formula string itself writes MON[179] with the bracket moved; the case text
                // must stay exactly as the unit tables supply it.
                case "[EncInc/s]=[pu]*[MON180]/MON[179]*[MON174]":
                    if (Data.Mon.Count > 180)
                    {
                        // Divides by Data.Mon[179].Value, so the result depends on that entry
                        // holding a non-zero value.
                        factor = Data.Mon[180].Value / Data.Mon[179].Value * Data.Mon[174].Value;
                        fmt = "0";
                    }
                    break;
                case "[Inc/s]=[pu]*[MON180]/MON[179]*[MON173]":
                    if (Data.Mon.Count > 180)
                    {
                        factor = Data.Mon[180].Value / Data.Mon[179].Value * Data.Mon[173].Value;
                        fmt = "0";
                    }
                    break;
                case "[VelUnit]":
                    fmt = "0";
                    break;
                case "[mm/s]":
                    fmt = "0";
                    break;
                case "[mm/s]=[pu]*[MON180]":
                    if (Data.Mon.Count > 180)
                    {
                        factor = Data.Mon[180].Value;
                        fmt = "0";
                    }
                    break;
                case "[pu]*[MON180]":
                    if (Data.Mon.Count > 180)
                    {
                        factor = Data.Mon[180].Value;
                        fmt = "0";
                    }
                    break;
                case "[Inc]":                                     //电机一圈的增量脉冲数
                    fmt = "0";
                    break;
                case "[r/min]":
                    fmt = "0";
                    break;
                case "[r/min]=[pu]*[MON180]":
                    if (Data.Mon.Count > 180)
                    {
                        factor = Data.Mon[180].Value;
                        fmt = "0.00";
                    }
                    break;
                case "[r/min]=[pu]*[MON176]":
                    if (Data.Mon.Count > 176)
                    {
                        factor = Data.Mon[176].Value;
                        fmt = "0.00";
                    }
                    break;
                case "[Inc/s]=[pu]*[MON173]*[MON176]/60":
                    if (Data.Mon.Count > 176)
                    {
                        factor = Data.Mon[173].Value * Data.Mon[176].Value / 60;
                        fmt = "0";
                    }
                    break;
                case "[Inc/s]=[pu]*(2^[MON173])*[MON176]/60":
                    if (Data.Mon.Count > 176)
                    {
                        // 2 is raised to the value of entry 173; with 17 there and 3000 in entry
                        // 176 the factor is 131072 × 3000 / 60 = 6553600.
                        factor = Math.Pow(2, Data.Mon[173].Value) * Data.Mon[176].Value / 60.0;
                        fmt = "0";
                    }
                    break;
                case "[Inc/s]=[pu]*(2^[MON173])*[MON180]/60":
                    if (Data.Mon.Count > 180)
                    {
                        factor = Math.Pow(2, Data.Mon[173].Value) * Data.Mon[180].Value / 60.0;
                        fmt = "0";
                    }
                    break;
                case "[Inc]=[pu]*2^[MON173]":
                    if (Data.Mon.Count > 173)
                    {
                        // Entry 173 is used as a power of two here, e.g. 20 gives a factor of
                        // 1048576.
                        factor = Math.Pow(2, Data.Mon[173].Value);
                        fmt = "0";
                    }
                    break;
                case "[RegInc]":
                    fmt = "0";
                    break;
                case "[‰]":
                    fmt = "0.####";
                    break;
                case "[‰]=[pu]*1000":
                    // A per-unit value of 0.25 becomes 250 per mille, shown without decimals.
                    factor = 1000;
                    fmt = "0";
                    break;
                case "[pu]":
                    fmt = "0.####";
                    break;
                case "[pu]=[‰]/1000":
                    factor = 0.001;
                    fmt = "0.000";
                    break;
                case "[%]":
                    fmt = "0.####";
                    break;
                case "[%]=[pu]*100":
                    factor = 100;
                    fmt = "0";
                    break;

                #region U1
                case "[N]":
                    fmt = "0.####";
                    break;
                case "[N]=[pu]*[MON181]":
                    if (Data.Mon.Count > 181)
                    {
                        factor = Data.Mon[181].Value;
                        fmt = "0.000";
                    }
                    break;

                case "[N]=[‰]*[MON181]/1000":
                    if (Data.Mon.Count > 181)
                    {
                        // The per-mille input is scaled down by 1000 before the Mon factor is
                        // applied, so 500 per mille with entry 181 at 40 gives 20.000.
                        factor = Data.Mon[181].Value / 1000;
                        fmt = "0.000";
                    }
                    break;
                case "[Nm]":
                    fmt = "0.####";
                    break;
                case "[Nm]=[pu]*[MON177]":
                    if (Data.Mon.Count > 177)
                    {
                        factor = Data.Mon[177].Value;
                        fmt = "0.000";
                    }
                    break;
                case "[Nm]=[pu]*[MON181]":
                    if (Data.Mon.Count > 181)
                    {
                        factor = Data.Mon[181].Value;
                        fmt = "0.000";
                    }
                    break;
                case "[Nm]=[‰]/1000*[MON177]":
                    if (Data.Mon.Count > 177)
                    {
                        factor = Data.Mon[177].Value / 1000;
                        fmt = "0.000";
                    }
                    break;
                case "[Nm]=[‰]*[MON181]/1000":
                    if (Data.Mon.Count > 181)
                    {
                        factor = Data.Mon[181].Value / 1000;
                        fmt = "0.000";
                    }
                    break;
                case "[Arms]=[pu]*1.732*[MON182]":
                    if (Data.Mon.Count > 182)
                    {
                        // Multiplied by 1.732 as written in the formula, so a per-unit 0.5 with
                        // entry 182 at 10 gives 8.660.
                        factor = Data.Mon[182].Value * 1.732;
                        fmt = "0.000";
                    }
                    break;
                case "[mArms]=[pu]*1732*[MON182]":
                    if (Data.Mon.Count > 182)
                    {
                        factor = Data.Mon[182].Value * 1732;
                        fmt = "0.000";
                    }
                    break;
                case "[VAC]":
                    fmt = "0.####";
                    break;
                case "[VAC]=[pu]*[MON185]":
                    if (Data.Mon.Count > 185)
                    {
                        factor = Data.Mon[185].Value;
                        fmt = "0.000";
                    }
                    break;
                case "[VDC]":
                    fmt = "0.####";
                    break;
                case "[A]":
                    fmt = "0.####";
                    break;
                case "[A]=[pu]*1.732*[MON182]":
                    if (Data.Mon.Count > 182)
                    {
                        factor = Data.Mon[182].Value * 1.732;
                        fmt = "0.000";
                    }
                    break;
                case "[mA]=[pu]*1732*[MON182]":
                    if (Data.Mon.Count > 182)
                    {
                        factor = Data.Mon[182].Value * 1732;
                        fmt = "0.000";
                    }
                    break;
                case "[pu]=[mv]*0.001/[MON183]":
                    if (Data.Mon.Count > 183)
                    {
                        // This case divides by entry 183 rather than multiplying, turning
                        // millivolts into a per-unit value.
                        factor = 0.001 / Data.Mon[183].Value;
                        fmt = "0.000";
                    }
                    break;
                case "[V]=[mv]*0.001":
                    factor = 0.001;
                    fmt = "0.000";
                    break;
                case "[V]=[pu]*[MON183]":
                    if (Data.Mon.Count > 183)
                    {
                        factor = Data.Mon[183].Value;
                        fmt = "0.000";
                    }
                    break;
                case "[mV]":
                    fmt = "0.####";
                    break;
                case "[mV]=[pu]*[MON183]*1000":
                    if (Data.Mon.Count > 183)
                    {
                        factor = Data.Mon[183].Value * 1000;
                        fmt = "0.000";
                    }
                    break;
                case "[ms]=[us]*0.001":
                    factor = 0.001;
                    fmt = "0.000";
                    break;
                #endregion

                case "[kW]":
                    fmt = "0.####";
                    break;
                case "[kW]=[pu]*[MON184]":
                    if (Data.Mon.Count > 184)
                    {
                        factor = Data.Mon[184].Value;
                        fmt = "0.000";
                    }
                    break;

                case "[-]":
                    fmt = "0";
                    break;

                case "[PosUnit]":
                    fmt = "0";
                    break;
                case "[ExInc]":
                    fmt = "0";
                    break;



                #region CDR
                case "[mm]":
                    fmt = "0.####";
                    break;
                case "[um]":
                    fmt = "0.####";
                    break;

                case "[Pitch]":
                    fmt = "0";
                    break;
                #endregion

                case "[℃]":
                    fmt = "0.####";
                    break;
                //CDR-D 电阻单位不一致
                case "[Ω]":
                    fmt = "0.0";
                    break;
                default:
                    break;
            }

            return factor;
        }

        #endregion
        #region 通信接口接口

        /// <summary>
        /// 测试读取地址是否有效，数据可读，（EasyUse用到）
        /// </summary>
        /// <param name="test_addr">统一读 0x5000</param>
        /// <param name="test_Len">读取长度 100</param>
        public async Task<bool> TestRead(int test_addr, int test_Len)
        {
            // Task.Run moves the blocking COM call onto a thread-pool thread, so awaiting it does
            // not block the caller's thread. This request uses Low priority; the other wrappers
            // below use High.
            return await Task.Run(() =>
            {
                return COM.TestRead(test_addr, test_Len, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.Low);
            });
        }

        /// <summary>
        /// 向某一地址写数据（EasyUse用到）
        /// </summary>
        public async Task<bool> TestWrite(int test_addr, uint test_data_wr)
        {
            return await Task.Run(() =>
            {
                // The written value, address, module, axis and property bytes are passed through
                // unchanged except for the byte casts.
                return COM.TestWrite(test_addr, (uint)test_data_wr,
                                     (byte)Module, (byte)Axis, (byte)Prop,
                                     "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        /// <summary>
        /// 产品初始化  2021-07-20 优化
        /// </summary>
        public async Task<bool> ServoParameterInit(CTRL_CODE ctrl_code)
        {
            return await Task.Run(() =>
            {
                // Same pattern as TestWrite: the init command code is handed to COM on a
                // thread-pool thread and its bool result is returned.
                return COM.ServoParameterInit(ctrl_code, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
            });
        }

        /// <summary>
        /// 开关量控制     2021-07-20 确认
        /// </summary>
        public bool DigitalOutputControl(DO_SEL_MOTOR_BRAKE motor_break, DO_SEL_DYNAMIC_BRAKE dynamic_break, DO_SEL_CTL do1, DO_SEL_CTL do2, DO_SEL_CTL do3)
        {
            // Runs synchronously on the caller's thread, unlike the Task-based wrappers above.
            return COM.DigitalOutputControl(motor_break, dynamic_break, do1, do2, do3,
                                     (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
        }

        public void VersionCompara()
        {
        }

        /// <summary>
        /// Writes Data.FailureTrace to sFile using the channel and bit layout in _cfg, returning
        /// false at once when _cfg is null or the path is empty. Any exception while writing shows
        /// a message box and returns false; true is returned only after all 1024 rows are written
        /// and the file is closed.
        /// </summary>
        public bool SaveFailtTraceData(FaultTraceConfig _cfg, string sFile = "")
        {
            if (_cfg == null || sFile.Length == 0)
            {
                return false;
            }



            try
            {
                // File.Create overwrites an existing file at the same path.
                FileStream file = File.Create(sFile);

                //先写入标题信息
                string[] temp = sFile.Split('\\');     //分割获取文件名称
                // The header is built as text lines wrapped in braces; the file name shown is the
                // last backslash-separated part of sFile.
                string saveStr = string.Empty;
                //标题
                saveStr = "{\\cff0066" + DriveMaster.Properties.Res.Helper.故障追踪数据 + "}\r\n";
                //版本信息
                saveStr += "{\\cff6600}\r\n" + "{\\cff6600}\r\n";
                //文件名字和时间
                saveStr += "{\\c999999" + DriveMaster.Properties.Res.Helper.文件 + ":" + temp[temp.Length - 1] + DriveMaster.Properties.Res.Helper.时间 + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "}\r\n";
                //空行
                saveStr += "\r\n";
                // Encoding.Default converts the text with the system's default encoding, so the
                // resource labels are stored in that encoding.
                byte[] bs = Encoding.Default.GetBytes(saveStr);
                file.Write(bs, 0, bs.Length);

                //插入非实时通道数据
                saveStr = "";

                #region 插入非实时通道数据

                // ChannelValue[17] holds the thirteen non-real-time values; each Count check below
                // writes a value only if the list is long enough, so a null or short list just
                // writes fewer lines.
                List<double> list = Data.FailureTrace.ChannelValue[17];
                saveStr = DriveMaster.Properties.Resources.非实时通道数据_13个;
                if (list?.Count > 0)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.控制模式0, (UInt32)list[0]) + "\r\n";
                if (list?.Count > 1)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_0_组故障标志, (UInt32)list[1]) + "\r\n";
                if (list?.Count > 2)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_1_组故障标志, (UInt32)list[2]) + "\r\n";
                if (list?.Count > 3)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_2_组故障标志, (UInt32)list[3]) + "\r\n";
                if (list?.Count > 4)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_3_组故障标志, (UInt32)list[4]) + "\r\n";
                if (list?.Count > 5)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_4_组故障标志, (UInt32)list[5]) + "\r\n";
                if (list?.Count > 6)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_5_组故障标志, (UInt32)list[6]) + "\r\n";
                if (list?.Count > 7)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_6_组故障标志, (UInt32)list[7]) + "\r\n";
                if (list?.Count > 8)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.第_7_组故障标志, (UInt32)list[8]) + "\r\n";
                if (list?.Count > 9)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.累计开机时间, (UInt32)list[9]) + "\r\n";
                if (list?.Count > 10)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.累计运行时间, (UInt32)list[10]) + "\r\n";
                if (list?.Count > 11)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.故障发生时刻, (UInt32)list[11]) + "\r\n";
                if (list?.Count > 12)
                    saveStr += string.Format("{0}:0x{1:X8}", DriveMaster.Properties.Resources.故障发生日期, (UInt32)list[12]) + "\r\n";
                saveStr += "\r\n";

                bs = Encoding.Default.GetBytes(saveStr);
                file.Write(bs, 0, bs.Length);
                #endregion

                //插入各个通道的属性
                string chNo = "CH:";
                string chColor = "Color:";
                string chShow = "IsShow:";
                string chGroup = "Grouping:";
                string chTime = "Time(ms)";
                byte iCh = 0;
                // Builds five comma-separated header rows in parallel so that the column at each
                // position describes the same data column in the sample rows below.
                foreach (FaultTraceConfig.ChannelParameter cg in _cfg.Channels)
                {
                    if (iCh == 0)
                    {
                        // The first configured channel takes IDs 0 and 1, and its colour, show
                        // flag and group are written twice, because the sample rows write two
                        // 16-bit columns (j = 0 and 1) for it.
                        cg.channelID = iCh++;
                        chNo = chNo + "," + cg.channelID.ToString() + "," + (iCh++).ToString();
                        chColor = chColor + "," + cg.ChColor + "," + cg.ChColor;
                        chShow = chShow + "," + (cg.ChShow ? "1" : "0") + "," + (cg.ChShow ? "1" : "0");
                        chGroup = chGroup + "," + cg.ChGroup.ToString() + "," + cg.ChGroup.ToString();
                        chTime = chTime + "," + cg.CHTitle;
                    }
                    else
                    {
                        cg.channelID = iCh++;
                        chNo = chNo + "," + cg.channelID.ToString();
                        chColor = chColor + "," + cg.ChColor;
                        chShow = chShow + "," + (cg.ChShow ? "1" : "0");
                        chGroup = chGroup + "," + cg.ChGroup.ToString();
                        chTime = chTime + "," + cg.CHTitle;

                        // Once IDs 0 to 2 are used, the bit entries are inserted right after
                        // channel 2, matching the sample rows where the selected-bit columns
                        // follow the 32-bit channel 2 value.
                        if (iCh == 3 && _cfg.SelectBit != 0)
                        {
                            foreach (FaultTraceConfig.BitParameter bit in _cfg.Bits)
                            {
                                bit.channelID = iCh++;
                                chNo = chNo + "," + bit.channelID.ToString();
                                chColor = chColor + "," + bit.BitColor;
                                chShow = chShow + "," + (bit.BitShow ? "1" : "0");
                                chGroup = chGroup + "," + bit.BitGroup.ToString();
                                chTime = chTime + "," + bit.BitName;
                            }
                        }


                    }

                }

                chNo += "\r\n";
                chColor += "\r\n";
                chShow += "\r\n";
                chGroup += "\r\n";
                chTime += "\r\n";

                saveStr = chNo + chColor + chShow + chGroup + chTime;

                bs = Encoding.Default.GetBytes(saveStr);
                file.Write(bs, 0, bs.Length);

                //写入其他通道
                saveStr = "";
                // One more data column than configured channels, since the first channel covers
                // two columns.
                int channelSum = _cfg.Channels.Count() + 1;

                // Every non-empty channel list is indexed up to 1023, so each must hold at least
                // 1024 samples or the write fails into the catch block.
                for (int i = 0; i < 1024; i++)     //1024行
                {
                    //写入时间 毫秒表示 时间的起点为0
                    saveStr = (i * this.Data.FailureTrace.SimpleT).ToString();
                    for (int j = 0; j < channelSum; j++)
                    {
                        //判断无数据值跳过
                        if (Data.FailureTrace.ChannelValue[j].Count ==0)
                        {
                            // An empty channel writes no column at all, which shifts the remaining
                            // values left against the header rows.
                            continue;
                        }
                        else if (j == 0 || j == 1)
                        {
                            // Columns 0 and 1 are cast to UInt16 and written as four hex digits.
                            saveStr += "," + string.Format("0x{0:X4}", (UInt16)this.Data.FailureTrace.ChannelValue[j][i]);
                        }
                        else if (j == 2)
                        {
                            UInt32 covertData = (UInt32)this.Data.FailureTrace.ChannelValue[j][i];
                            saveStr += "," + string.Format("0x{0:X8}", covertData);
                            if (_cfg.SelectBit != 0)
                            {
                                for (int k = 0; k < 32; k++)
                                {
                                    if (GetBit(_cfg.SelectBit, k) == 1)
                                    {
                                        int selectV = GetBit(covertData, k);
                                        // Each selected bit k becomes k × 10 plus 3 when set, e.g.
                                        // bit 4 gives 43 when set and 40 when clear, so the bit
                                        // traces plot at separate levels.
                                        saveStr += string.Format(",{0}", k * 10 + selectV * 3);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Other channels are written with the default double-to-string
                            // conversion.
                            saveStr += "," + this.Data.FailureTrace.ChannelValue[j][i];
                        }
                    }
                    saveStr += "\r\n";

                    bs = Encoding.Default.GetBytes(saveStr);
                    file.Write(bs, 0, bs.Length);
                }

                // Close flushes and releases the file only on this success path.
                file.Close();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("SaveFailtTraceData:" + e.Message);
                return false;
            }
            return true;

        }
        #region  故障追踪  2021-07-20 优化

        /// <summary>
        /// 读补偿表数据 用英文log
        /// </summary>
        public bool ReadErrTablePara(ERRTABLE_WR_SEL wR_SEL, out object value)
        {
            // Pass-through to COM with High priority; the read value comes back through the out
            // parameter.
            return COM.ReadErrTablePara(wR_SEL, out value, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
        }

        /// <summary>
        /// RAM补偿表
        /// 写补偿表数据
        /// </summary>
        public bool WriteErrTablePara(ERRTABLE_WR_SEL wR_SEL, dynamic value)
        {
            // Passes the dynamic value to COM without priority or comment arguments, so whatever
            // defaults COM's method declares apply.
            return COM.WriteErrTablePara(wR_SEL, value, (byte)Module, (byte)Axis, (byte)Prop);
        }

        /// <summary>
        /// ROM补偿表数据读取 log
        /// </summary>
        public bool ReadErrTableData(ushort[] addrs,float[] data)
        {
            // The data array is handed to COM together with the address list; COM fills or uses it
            // for the addresses in addrs.
            return COM.ReadErrTableData(addrs, data, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
        }

        /// <summary>
        /// ROM补偿表数据写入
        /// </summary>
        public bool WriteErrTableData(ushort[] addrs, float[] datas)
        {
            // Writes the float values for the given addresses through COM at High priority.
            return COM.WriteErrTableData(addrs, datas, (byte)Module, (byte)Axis, (byte)Prop, "", CommunicationProtocol.CommandPriorityLevel.High);
        }

        #endregion

        #region 分析功能（EasyUse用到）  2021-07-20
        /// <summary>
        /// 输入函数，基础波形生成，频率分析数据读取
        /// 输出函数 CDR端计算完成后返回的数据
        /// </summary>
        /// <param name="data">传参定义 float _3 = _data[ 0 ]</param>
        public async Task<float[]> ReadAnalyzeData(ushort type, ushort blockNo, float[] data, string _Comment = "", CommunicationProtocol.CommandPriorityLevel Level = CommunicationProtocol.CommandPriorityLevel.High)
        {
            // The command object is captured in the closure so its Tag can be read after the
            // await. The result is Tag cast to float[]; it is null when the command object is null
            // or the Tag holds another type, whatever bResult says.
            CommandSerialPort obj = null;
            var ret = await Task.Run(() =>
            {
                obj = COM.ReadAnalyzeData(type, blockNo, data, (byte)Module, (byte)Axis, (byte)Prop, _Comment, Level);
                return obj?.bResult;
            });

            return obj?.Tag as float[];
        }
        #endregion

        public ushort CRC16TableData(byte[] buff, int offset, int length)
        {
            // A zero length returns 0 without calling CRC16td.
            if (length == 0)
            {
                return 0;
            }
            else
                return CRC16td(buff, offset, length);
        }

        #endregion
        #region 监测相关

        /// <summary>
        /// 一次性读取所有的监测数据,如果时间过长，说明可变参数模式的通信链路存在问题
        /// </summary>
        public async Task<bool> ReadAllMonitorData(MON_CODE code = MON_CODE.NONE, bool IsCycle = false)
        {
            // Addresses are sent in batches of up to 60, so 130 monitor entries give three Monitor
            // calls with 60, 60 and 10 addresses. Each batch is awaited before the next starts.
            var addrs = new ushort[60];
            int i = 0;
            int k = 0;
            Stopwatch sw = new Stopwatch();
            sw.Start();

            for (i = 0; i < Data.Mon.Count; i++)
            {
                addrs[k++] = (ushort)Data.Mon[i].Number;
                // The batch is also sent at the last entry, so a partial final batch is not
                // dropped. An empty Data.Mon makes no calls.
                if (k == addrs.Length || i == Data.Mon.Count - 1)
                {

                    CommandSerialPort binRet = await Monitor(code, k, addrs, IsCycle);
                    k = 0;
                    // The buffer is zeroed after each batch; k passes the real count, so Monitor
                    // gets the valid length along with the full 60-slot array.
                    Array.Clear(addrs, 0, addrs.Length);
                }
            }

            sw.Stop();
            // The elapsed time covers all batches together. The method returns true whatever the
            // individual Monitor calls returned.
            LogCOM.ResponseTime = (int)sw.ElapsedMilliseconds;
            return true;

        }
        #endregion
    }
}
