/*
 * Jobs of the partial DorveDor drive class that its windows call: whole-table reads (servo
 * parameters, monitor items, object dictionary, fault configuration) built on the single-command
 * wrappers, the conversion of trace and fault-trace block data into channel values, and the
 * debug-variable type helpers shared by the debug and trace windows.
 *
 * Block data (BLOCK_DATA_READ) arrives as 32-bit words, one word per channel and sample, channel
 * after channel: the samples of channel 0, then those of channel 1, and so on. A fault-trace
 * block holds its 16 channels of ChannelDataLen samples and then the 13 non-real-time words.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster
{
    public partial class DorveDor : ViewModelBase, IDisposable
    {
        #region 批量读取

        /// <summary>
        /// 读取所有伺服参数：地址即参数在Data.Svr中的位置，每次最多读16个，失败的一批再重试两次
        /// </summary>
        /// <param name="progress">每读完一批报告进度（0..100）</param>
        public async Task<bool> ReadAllServoParameter(PRM_RD_CODE code, Action<double> progress = null)
        {
            // Each batch result is ANDed into sta, so a failed batch makes the call return false
            // without stopping later batches. With 40 parameters the batches start at 0, 16 and 32
            // with 16, 16 and 8 addresses, and progress reads 40, 80 and 100; an empty table sends
            // nothing and returns true.
            bool sta = true;
            int cun = Data.Svr.Count;
            for (int start = 0; start < cun; start += 16)
            {
                ushort[] addrs = Enumerable.Range(start, Math.Min(16, cun - start)).Select(i => (ushort)i).ToArray();
                bool ret = false;
                // Up to three tries per batch, stopping at the first success.
                for (int k = 0; k < 3 && !ret; k++)
                {
                    ret = await ServoParamaterRead(code, addrs.Length, addrs);
                }
                sta &= ret;
                progress?.Invoke(Math.Round((start + addrs.Length) * 100.0 / cun, 2));
            }
            return sta;
        }

        /// <summary>
        /// 主动刷新：读取一次事件刷新的监视项（Data.MonRefreshOneTime）
        /// </summary>
        public async Task<bool> ReadActiveRefreshMonitorData(MON_CODE code = MON_CODE.NONE)
        {
            return await ReadMonitorNumbers(code, Data.MonRefreshOneTime.Select(m => m.Number), false, null);
        }

        /// <summary>
        /// 循环读取EtherCAT/CANopen通讯组的监视项；循环命令存入LoopCANOpenOrEtherCATCmdList，
        /// 由RemoveLoopCommand停止。之前的循环命令先停止。
        /// </summary>
        public async Task<bool> ReadRealTimeRefreshEtherCATMonitorData(MON_CODE code = MON_CODE.NONE)
        {
            CommandSerialPort cmd;
            // Loop commands of an earlier call are dequeued and stopped before new ones start.
            while (LoopCANOpenOrEtherCATCmdList.TryDequeue(out cmd))
            {
                await RemoveLoopCommand(cmd);
            }
            var nums = Data.Mon.Where(m => m.Group == Properties.Res.Helper.EtherCAT通讯 || m.Group == Properties.Res.Helper.CANopen通讯).Select(m => m.Number);
            // The new loop commands go into the same queue, where the next call finds and stops
            // them.
            return await ReadMonitorNumbers(code, nums, true, LoopCANOpenOrEtherCATCmdList);
        }

        /// <summary>
        /// 按每次60个读取监视项（同ReadAllMonitorData）；循环命令存入loopCmds
        /// </summary>
        private async Task<bool> ReadMonitorNumbers(MON_CODE code, IEnumerable<int> nums, bool isCycle, ConcurrentQueue<CommandSerialPort> loopCmds)
        {
            bool sta = true;
            // Groups of at most 60 in the given order: 130 numbers give requests of 60, 60 and 10.
            foreach (ushort[] addrs in nums.Select(n => (ushort)n).Chunk(60))
            {
                CommandSerialPort cmd = await Monitor(code, addrs.Length, addrs, isCycle);
                // A null command or a bResult other than true counts as failure; only non-null
                // cyclic commands are queued.
                sta &= cmd?.bResult == true;
                if (isCycle && cmd != null)
                {
                    loopCmds.Enqueue(cmd);
                }
            }
            return sta;
        }

        /// <summary>
        /// 读取对象字典中所有可读对象（应答处理只更新RW为Y且有子索引的对象）
        /// </summary>
        public async Task<bool> ReadAllObjDicData()
        {
            bool sta = true;
            // Only objects with RW exactly "Y" and an sSubIndex of at least four characters are
            // read; a null sSubIndex fails the test. ToList takes a snapshot, so changes to
            // Data.Obj during the awaited reads do not disturb the loop.
            foreach (ObjectData obj in Data.Obj.Where(o => o.RW == "Y" && o.sSubIndex?.Length >= 4).ToList())
            {
                sta &= await ObjectReadEx(obj.Index, obj.subIndex, 0, obj.Num);
            }
            return sta;
        }

        /// <summary>
        /// 读取所有故障的复位/分组设置（故障1..Count-1，一条命令）
        /// </summary>
        public async Task<bool> ReadAllAlarmConfig()
        {
            // Entry 0 is left out, so at least two entries are needed; with 10 entries one command
            // reads 9 of them starting at index 1.
            if (Data.Error.Count < 2)
            {
                return false;
            }
            return await AlarmConfig(ALARM_CFG_RW.READ, 1, ALARM_CFG_RESETSTA.不可复位故障, 0, (ushort)(Data.Error.Count - 1), false);
        }

        #endregion

        #region 数据追踪

        /// <summary>
        /// 清除本地保存的追踪波形
        /// </summary>
        public Task TraceClear()
        {
            // Synchronous: raw words and every channel list are emptied and a completed task is
            // returned.
            Data.Trace.OriginalValue.Clear();
            foreach (List<double> ch in Data.Trace.ChannelValue)
            {
                ch.Clear();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// 追踪块数据转换为各通道的值，按TraceConfigureEx保存的配置（CurrTraceCfg）：
        /// 监视项按其类型和当前单位换算，PDO按其数据类型，地址变量按其调试类型
        /// </summary>
        public bool ConvTraceData()
        {
            DataTraceConfig cfg = CurrTraceCfg;
            // Configured channels beyond the ChannelValue lists are ignored; every list is cleared
            // first, so a failed conversion leaves them all empty.
            int qty = Math.Min(cfg.ChannelQty, Data.Trace.ChannelValue.Length);
            int len = cfg.ChannelDataLen;
            foreach (List<double> ch in Data.Trace.ChannelValue)
            {
                ch.Clear();
            }
            // 4 channels of 1000 samples need 4000 words; extra words are ignored.
            if (qty <= 0 || len <= 0 || Data.Trace.OriginalValue.Count < qty * len)
            {
                return false;
            }
            for (int i = 0; i < qty; i++)
            {
                DataTraceConfig.ChannelParameter ch = cfg.Channels[i];
                for (int j = 0; j < len; j++)
                {
                    // Channel-major: with len 1000, channel 2 sample 5 is word 2005. The cast
                    // keeps all 32 bits, so a negative int becomes a large unsigned word.
                    uint raw = (uint)Data.Trace.OriginalValue[i * len + j];
                    double value;
                    // Mode 0 is a monitor item, 1 a PDO, and any other value a debug variable.
                    if (ch.ChSelectMode == 0)
                    {
                        value = MonRawToValue(ch.MonNumber, raw);
                    }
                    else if (ch.ChSelectMode == 1)
                    {
                        value = MonitorData.IntToMonValue(ch.PdoDataType?.ToUpper(), raw);
                    }
                    else
                    {
                        string fmt = "";
                        // Size 4 makes the 16-bit types use their 16-bit casts; the format string
                        // is dropped.
                        value = DebugDataToValue(ch.DebugDataType, 4, raw, ref fmt);
                    }
                    Data.Trace.ChannelValue[i].Add(value);
                }
            }
            return true;
        }

        /// <summary>
        /// 故障追踪块数据转换，按failtTraceConfig：通道0的字分为ChannelValue[0]（低16位）和[1]（高16位），
        /// 通道1（内部IO状态）为[2]，通道2..15为[3..16]，最后13个非实时数据为[17]
        /// </summary>
        public bool ConvFailtTraceData()
        {
            FaultTraceConfig cfg = failtTraceConfig;
            List<double>[] cv = Data.FailureTrace.ChannelValue;
            // Channel 0 fills two lists and the last list takes the non-real-time words: with 18
            // lists qty is at most 16, channels 2..15 go to lists 3..16 and list 17 gets the 13
            // words.
            int qty = Math.Min(cfg.Channels.Count, cv.Length - 2);
            int len = cfg.ChannelDataLen;
            List<int> org = Data.FailureTrace.OriginalValue;
            foreach (List<double> ch in cv)
            {
                ch.Clear();
            }
            // Channels 0 and 1 are always unpacked; 16 channels of 500 samples need 16 * 500 + 13
            // = 8013 words.
            if (qty < 2 || len <= 0 || org.Count < qty * len + 13)
            {
                return false;
            }
            for (int j = 0; j < len; j++)
            {
                uint raw = (uint)org[j];
                // Split unscaled: 0x00120034 gives 52 (0x34) in list 0 and 18 (0x12) in list 1;
                // channel 1 is stored as its raw word.
                cv[0].Add(raw & 0xFFFF);
                cv[1].Add(raw >> 16);
                cv[2].Add((uint)org[len + j]);
            }
            for (int i = 2; i < qty; i++)
            {
                FaultTraceConfig.ChannelParameter ch = cfg.Channels[i];
                for (int j = 0; j < len; j++)
                {
                    uint raw = (uint)org[i * len + j];
                    cv[i + 1].Add(ch.IsPDO ? MonitorData.IntToMonValue(ch.PdoDataType?.ToUpper(), raw) : MonRawToValue(ch.MonNumber, raw));
                }
            }
            for (int k = 0; k < 13; k++)
            {
                // The 13 words start right after the last channel, at word qty * len, and are
                // stored raw.
                cv[cv.Length - 1].Add((uint)org[qty * len + k]);
            }
            return true;
        }

        /// <summary>
        /// 监视项原始值按其数据类型和当前单位的倍数换算（同MonitorData.Update）
        /// </summary>
        private double MonRawToValue(int monNumber, uint raw)
        {
            // An unknown monitor number gives the raw word unscaled.
            if (monNumber < 0 || monNumber >= Data.Mon.Count)
            {
                return raw;
            }
            MonitorData mon = Data.Mon[monNumber];
            double factor = 1;
            if (mon.ValueFactor.Count > 0)
            {
                // Factor of the selected unit, or of the first unit if UnitSelect is past the end:
                // with factors [1, 0.001] and UnitSelect 1, a converted 1500 becomes 1.5. No
                // factors means a factor of 1.
                factor = mon.ValueFactor[mon.UnitSelect < mon.ValueFactor.Count ? mon.UnitSelect : 0];
            }
            return MonitorData.IntToMonValue(mon.DataType, raw) * factor;
        }

        #endregion

        #region 调试变量类型

        /// <summary>
        /// 调试数据转换为数值（ValueToDebugData的逆运算）；format返回显示格式，小数类型含'.'
        /// </summary>
        /// <param name="bytes">变量字节数，1表示8位</param>
        public static double DebugDataToValue(DEBUG_TYPE type, int bytes, ulong data, ref string format)
        {
            format = "0";
            switch (type)
            {
                // Size 1 narrows to 8 bits: 0xFF as INT16 is -1 with size 1 and 255 with size 2.
                case DEBUG_TYPE.INT16: return bytes == 1 ? (sbyte)data : (short)data;
                case DEBUG_TYPE.UINT16: return bytes == 1 ? (byte)data : (ushort)data;
                case DEBUG_TYPE.INT32: return (int)data;
                case DEBUG_TYPE.UINT32: return (uint)data;
                case DEBUG_TYPE.INT64: return (long)data;
                case DEBUG_TYPE.UINT64: return data;
                case DEBUG_TYPE.FLOAT32:
                    format = "0.0#####";
                    // The low 32 bits are reinterpreted as float bits, not converted as a number.
                    return BitConverter.UInt32BitsToSingle((uint)data);
                case DEBUG_TYPE.DOUBLE64:
                case DEBUG_TYPE.FLOAT64:
                    format = "0.0##########";
                    return BitConverter.UInt64BitsToDouble(data);
                default:
                    format = "0.0######";
                    // Other types are fixed-point: the low 32 bits as a signed int divided by 2 to
                    // the power of the type's distance from IQ0, so a type 15 steps after IQ0
                    // turns 32768 into 1.0.
                    return (int)data / Math.Pow(2, type - DEBUG_TYPE.IQ0);
            }
        }

        #endregion

        /// <summary>
        /// 输入是否为十进制数（可带负号和小数）
        /// </summary>
        public bool IsDecimal(string str)
        {
            // Digits with an optional leading minus and an optional '.' plus digits: "-12" and
            // "12." match; ".5", "+1" and "" do not.
            return Regex.IsMatch(str, @"^-?[0-9]+([.][0-9]*)?$");
        }
    }

    public static class DorveDorExtensions
    {
        /// <summary>
        /// 读取某一位的值（0或1）
        /// </summary>
        public static uint GetBit(this uint value, int index)
        {
            // Lets a uint call value.GetBit(n); the work is done by the drive class's static
            // GetBit.
            return (uint)DorveDor.GetBit(value, index);
        }
    }
}
