/*
 * Static helpers of the partial DorveDor drive class. One maps a debug variable type name to a
 * size value. Others are 64- and 32-bit routines that read, set, clear or toggle single bits and
 * copy bit fields. A parser splits a raw reply buffer into frame fields. GetBits and the ulong
 * SetBits build their result one bit at a time through GetBit, SetBit and ResetBit, while the uint
 * SetBits builds its masks inline. The class also holds static fields shared by every instance, a
 * function enum numbered in declaration order, and delegate types for handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Threading;
using NLog;

namespace DriveMaster
{
    public partial class DorveDor : ViewModelBase, IDisposable
    {
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so every DorveDor instance and every caller of DorveDor.COM use this one
        /// protocol object, created when the type is first used.
        /// </summary>
        public static CommunicationProtocol COM = new CommunicationProtocol();

        public static string exApp = string.Empty;

        /// <summary>
        /// This and the fields below are static, so they are shared across all instances; volatile
        /// keeps reads of the reference from being cached per thread.
        /// </summary>
        private static volatile Mutex locker = new Mutex();

        public static volatile bool _lockerExit = false;

        public static volatile object _lockerExitLocker = new object();

        private static ReaderWriterLockSlim _ConnectingRWLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Pointer types win over the switch: any name containing '*' returns 4 before the name is
        /// lowered, so "uint64*" gives 4, not 8. A null type throws on Contains.
        /// </summary>
        public static int GetDebugTypeSize(String type)
        {
            // Never returned as is, because every switch branch, including default, assigns size.
            int size = 2; // default size is 2

            // handle arrays
            if (type.Contains("*"))
            {
                return 4;
            }

            // Matching is case-insensitive through ToLower, so "UInt32" and "_IQ15" both hit their
            // cases. A name with no case, such as a struct name, falls to default and gets 4.
            switch (type.ToLower())
            {
                case "uint64":
                    size = 8;
                    break;
                case "int64":
                    size = 8;
                    break;
                case "double64":
                    size = 8;
                    break;

                case "uint16":
                    size = 2;
                    break;
                case "uint32":
                    size = 4;
                    break;
                case "int8":
                    size = 2;
                    break;
                case "uint8":
                    size = 2;
                    break;
                case "int16":
                    size = 2;
                    break;
                case "int32":
                    size = 4;
                    break;
                case "float32":
                    size = 4;
                    break;
                case "float64":
                    size = 8;
                    break;

                case "_iq":
                    size = 4;
                    break;
                case "_iq1":
                    size = 4;
                    break;
                case "_iq2":
                    size = 4;
                    break;
                case "_iq3":
                    size = 4;
                    break;
                case "_iq4":
                    size = 4;
                    break;
                case "_iq5":
                    size = 4;
                    break;
                case "_iq6":
                    size = 4;
                    break;
                case "_iq7":
                    size = 4;
                    break;
                case "_iq8":
                    size = 4;
                    break;
                case "_iq9":
                    size = 4;
                    break;
                case "_iq10":
                    size = 4;
                    break;
                case "_iq11":
                    size = 4;
                    break;
                case "_iq12":
                    size = 4;
                    break;
                case "_iq13":
                    size = 4;
                    break;
                case "_iq14":
                    size = 4;
                    break;
                case "_iq15":
                    size = 4;
                    break;
                case "_iq16":
                    size = 4;
                    break;
                case "_iq17":
                    size = 4;
                    break;
                case "_iq18":
                    size = 4;
                    break;
                case "_iq19":
                    size = 4;
                    break;
                case "_iq20":
                    size = 4;
                    break;
                case "_iq21":
                    size = 4;
                    break;
                case "_iq22":
                    size = 4;
                    break;
                case "_iq23":
                    size = 4;
                    break;
                case "_iq24":
                    size = 4;
                    break;
                case "_iq25":
                    size = 4;
                    break;
                case "_iq26":
                    size = 4;
                    break;
                case "_iq27":
                    size = 4;
                    break;
                case "_iq28":
                    size = 4;
                    break;
                case "_iq29":
                    size = 4;
                    break;
                case "_iq30":
                    size = 4;
                    break;
                case "_iq31":
                    size = 4;
                    break;
                case "uchar":
                    size = 2;
                    break;
                case "void":
                    size = 2;
                    break;
                case "bool":
                    size = 2;
                    break;
                case "char":
                    size = 2;
                    break;
                case "signed char":
                    size = 2;
                    break;
                case "unsigned char":
                    size = 2;
                    break;
                case "wchar_t":
                    size = 2;
                    break;
                case "short":
                    size = 2;
                    break;
                case "signed short":
                    size = 2;
                    break;
                case "unsigned short":
                    size = 2;
                    break;
                // Plain int and its signed and unsigned forms map to 2 here, the same as short,
                // while long maps to 4.
                case "int":
                    size = 2;
                    break;
                case "signed int":
                    size = 2;
                    break;
                case "unsigned int":
                    size = 2;
                    break;
                case "long":
                    size = 4;
                    break;
                case "signed long":
                    size = 4;
                    break;
                case "unsigned long":
                    size = 4;
                    break;
                case "float":
                    size = 4;
                    break;
                case "double":
                    size = 8;
                    break;
                case "long long":
                    size = 8;
                    break;
                case "pint":
                    size = 2;
                    break;
                case "pint8":
                    size = 2;
                    break;
                case "puint8":
                    size = 2;
                    break;
                case "pint16":
                    size = 2;
                    break;
                case "puint16":
                    size = 2;
                    break;
                case "pint32":
                    size = 4;
                    break;
                case "puint32":
                    size = 4;
                    break;
                // Unknown names get 4, not the 2 set at the top.
                default:
                    size = 4;
                    break;
            }
            return size;
        }
        /// <summary>
        /// 获取某一位值。【掩码采用2进制，获取的值为bit为1的值，其余置0；例如：[0]*2^bitn+0]记录的rit1的值】
        /// </summary>
        /// <param name="input">数</param>
        /// <param name="start">位的起始位置</param>
        /// <param name="length">位的长度</param>
        /// <returns></returns>
        public static ulong GetBits(ulong input, int start, int length)
        {
            // Starts at zero, so a length of 0 returns 0 after the range check passes.
            ulong output = 0;
            int size = 64;//unsigned long64位 0xffffffffffffffff
            // check range:
            if (start + length > size || start < 0 || length < 0)
            {
                // Covers a field that would run past bit 63, for example start 60 with length 5,
                // as well as negative start or length.
                throw new ArgumentOutOfRangeException();
            }

            // and extract:
            for (int i = start; i < start + length; i++)
            {
                // get the tested bit (the bits are counted from right)
                ulong getbit = input << (size - 1 - i);
                // The left shift puts bit i in the top position and this shift brings it down
                // alone, so getbit is always 0 or 1. Example: input 0xB4, start 2, length 3 reads
                // bits 2, 3, 4 as 1, 0, 1 and returns 0b101 = 5.
                getbit >>= (size - 1);

                // fill the result:
                if (getbit != 0)
                {
                    // Bit i of the input becomes bit i - start of the output, so the field is
                    // returned right-aligned.
                    output = SetBit(output, i - start);
                }
                else
                {
                    output = ResetBit(output, i - start);
                }
            }
            return output;
        }

        /// <summary>
        /// 设置某一位值。【掩码采用2进制，设置的值为bit为1的值，其余置0；例如：[0]*2^bitn+0]记录的bit1的值】
        /// </summary>
        /// <param name="input0">数</param>
        /// <param name="input1">用于设置input0的数，同input0一样，每一位与input0的每一位一一对应</param>
        /// <param name="start">input0的起始设置位</param>
        /// <param name="length">input0设置位的长度</param>
        /// <returns>返回struct tag1_bit的值</returns>
        public static ulong SetBits(ulong input0, ulong input1, int start, int length)
        {
            // Every bit of input0 outside start..start+length-1 passes through unchanged.
            ulong output = input0;
            // check range:
            if (start + length > 64 || start < 0 || length < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // and extract:
            for (int i = 0; i < length; i++)
            {
                // get the tested bit (the bits are counted from right)   
                if (GetBit(input1, i) > 0)
                {
                    // Bit i of input1 goes to bit start + i of the output, and input1 bits at or
                    // above length are ignored. Example: input0 0xFF, input1 0b010, start 4,
                    // length 3 gives bits 4, 5, 6 = 0, 1, 0, so the result is 0xAF.
                    output = SetBit(output, start + i);
                }
                else
                {
                    output = ResetBit(output, start + i);
                }
            }
            return output;
        }
        /// <summary>
        /// 设置某一位值。【掩码采用2进制，设置的值为bit为1的值，其余置0；例如：[0]*2^bitn+0]记录的bit1的值】
        /// </summary>
        /// <param name="input0">数</param>
        /// <param name="input1">用于设置input0的数，同input0一样，每一位与input0的每一位一一对应</param>
        /// <param name="start">input0的起始设置位</param>
        /// <param name="length">input0设置位的长度</param>
        /// <returns>返回struct tag1_bit的值</returns>
        public static uint SetBits(uint input0, uint input1, int start, int length)
        {
            uint ReturnValue = input0;
            // check range:
            if (start + length > 32 || start < 0 || length < 0)
            {
                // Same rule as the 64-bit overload but capped at 32 bits, so start 30 with length
                // 3 throws.
                throw new ArgumentOutOfRangeException();
            }

            // and extract:
            for (int i = 0; i < length; i++)
            {
                // get the tested bit (the bits are counted from right)   
                if ((input1 >> i & 0x01) > 0)
                {
                    // The shift is on an int, so start + i of 31 yields int.MinValue, and the uint
                    // cast turns it into 0x80000000.
                    ReturnValue |= (uint)(1 << (start + i));
                }
                else
                {
                    ReturnValue &= (uint)(UInt32.MaxValue - (1 << (start + i)));
                }
            }
            return ReturnValue;
        }
        /// <summary>
        /// 读取某一位的值（】
        /// </summary>
        /// <param name="b">数</param>
        /// <param name="index">位置</param>
        /// <returns>0表示该位为0，非0表示该位为1</returns>
        public static int GetBit(ulong b, int index)
        {
            int x;
            // Returns exactly 0 or 1, which lets the ulong SetBits test it with > 0. C# masks a
            // ulong shift count to its low six bits, so index 64 tests bit 0.
            if ((b & (1UL << index)) == 0)
                x = 0;
            else
                x = 1;
            return x;
        }

        /// <summary>
        /// 设置某一位
        /// </summary>
        /// <param name="b">数</param>
        /// <param name="index">位置</param>
        /// <returns>返回此位值为1的数</returns>
        public static ulong SetBit(ulong b, int index)
        {
            // OR leaves every other bit as it was, and setting a bit that is already 1 changes
            // nothing.
            return (b | (1UL << index));
        }

        /// <summary>
        /// 清除某一位
        /// </summary>
        /// <param name="b">数</param>
        /// <param name="index">位置</param>
        /// <returns>返回此位值为0的数，即清除</returns>
        public static ulong ResetBit(ulong b, int index)
        {
            // Subtracting a single-bit mask from all ones never borrows, so this equals the
            // complement of the mask. Example: index 3 ANDs with ...FFF7 and clears only bit 3.
            return (b & (UInt64.MaxValue - (1UL << index)));
        }

        /// <summary>
        /// 取反（这个不常用就是设置某位为1和为0）
        /// </summary>
        /// <param name="b">数</param>
        /// <param name="index">位置</param>
        /// <returns>返回此位值取反的数</returns>
        public static ulong ReverseBit(ulong b, int index)
        {
            // XOR flips only the chosen bit, so calling it twice with the same index gives back b.
            return (b ^ (1UL << index));
        }
        /// <summary>
        /// 通信帧解析类
        /// </summary>
        public class CommandFrame
        {
            /// <summary>
            /// Holds the buffer passed to the constructor; assigning an array copies the reference,
            /// so later changes to the caller's array show through here.
            /// </summary>
            public byte[] rxd;
            /// <summary>
            /// 帧起始符
            /// </summary>
            public UInt16 StartFlag;
            /// <summary>
            /// 轴
            /// </summary>
            public Byte Axis;
            /// <summary>
            /// 处理层
            /// </summary>
            public Byte Module;
            /// <summary>
            /// 数据包长度
            /// </summary>
            public ushort Length;
            /// <summary>
            /// 功能码
            /// </summary>
            public byte Cmd;
            /// <summary>
            /// 读取块长度
            /// </summary>
            public ushort BlockLen;
            /// <summary>
            /// 读取块序号
            /// </summary>
            public byte BlockNum;
            /// <summary>
            /// 读取块数量
            /// </summary>
            public byte BlockQty;
            /// <summary>
            /// 块数据值
            /// </summary>
            public UInt32[] BlockValue;


            /// <summary>
            /// Left at 0 when the buffer is too short to hold the CRC and end flag at the offset
            /// that Length gives.
            /// </summary>
            public ushort CRC;

            public ushort EndFlag;
            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="buff"></param>
            public CommandFrame(byte[] buff)
            {
                // All fields keep their defaults, and BlockValue stays null, when the buffer has
                // 12 bytes or fewer.
                int nIndex = 0;
                rxd = buff;
                if (rxd.Length > 12)
                {
                    // BitConverter reads in host byte order, which is little-endian on x86
                    // Windows, so the low byte comes first in the buffer.
                    StartFlag = BitConverter.ToUInt16(rxd, 0);

                    Axis = rxd[2];

                    Module = rxd[3];

                    Length = (ushort)BitConverter.ToUInt16(rxd, 4);

                    Cmd = rxd[6];

                    // Length counts two-byte units after the four header bytes. Example: Length 6
                    // puts the CRC at offset 16 and the end flag at 18, so the buffer needs at
                    // least 20 bytes.
                    nIndex = Length * 2 + 4;

                    if (nIndex + 4 <= rxd.Length)
                    {
                        CRC = (ushort)BitConverter.ToUInt16(rxd, nIndex);
                        nIndex += 2;
                        EndFlag = (ushort)BitConverter.ToUInt16(rxd, nIndex);
                        nIndex += 2;
                    }

                    if (Cmd == 0x30 && rxd.Length >= 16)//静态测试 块数据多包读取命令
                    {
                        BlockLen = (ushort)BitConverter.ToUInt16(rxd, 12);
                        // The 16-bit word at offset 14 packs BlockNum in its high byte and
                        // BlockQty minus one in its low byte. Example: 0x0203 gives BlockNum 2 and
                        // BlockQty 4, and a low byte of 0xFF wraps BlockQty to 0.
                        BlockNum = (byte)((BitConverter.ToUInt16(rxd, 14) & 0xff00) >> 8);
                        BlockQty = (byte)((BitConverter.ToUInt16(rxd, 14) & 0x00ff) + 1);
                        // Only as many four-byte values as fit after offset 16 are accepted.
                        // Example: a 32-byte buffer allows BlockLen up to 4, and a larger BlockLen
                        // leaves BlockValue null.
                        if (BlockLen <= (rxd.Length - 16) / 4)
                        {
                            BlockValue = new UInt32[BlockLen];
                            for (int i = 0; i < BlockLen; i++)
                            {
                                BlockValue[i] = (UInt32)BitConverter.ToUInt32(rxd, i * 4 + 16);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 功能
        /// </summary>
        public enum FUN
        {
            /// <summary>
            /// Members take values 0, 1, 2 and so on in declaration order, so inserting or moving
            /// one shifts the value of every member after it.
            /// </summary>
            读取ID信息,
            读取历史故障记录,
            清除历史故障记录,
            故障数据记录配置,
            搜索,
            软复位,
            ID写入,
            调试读取,
            调试写入,
            追踪配置,
            追踪启停命令,
            对象字典读取,
            对象字典写入,

            读取过程数据对象,
            EEPROM读写,
            固件烧录,
            伺服操作命令,
            编码器操作命令,

            数据监控,
            伺服参数读取,
            伺服参数写入,
            测试读取,
            测试写入,
            伺服参数初始化,
            读取AD校正系数,
            写入AD校正系数,
            连接请求,
            电机参数辨识,
            数字输出控制,
            读取数据库版本信息,
            试运行,
            故障配置,
            系统参数辨识,
            块数据读取命令,
            读取所有监控数据,
            读取所有伺服参数,
            读取所有故障配置,
            调试多地址读取,
            保存TRACE数据
        }

        /// <summary>
        /// 机械特性分析线程用
        /// </summary>
        public delegate void MechanicalAnalysisHandle(object[] data);
        public delegate void TryRunEventHandle(int num, int count, global::DorveDor.Enums.TRIAL_RUN_RW rw, List<object> rspDat);

        /// <summary>
        /// Insert and remove handlers share one signature, so a single method can be attached to
        /// both.
        /// </summary>
        public delegate void USBInsertEventHandle(string[] names, string[] InsertItems);
        public delegate void USBRemoveEventHandle(string[] names, string[] InsertItems);
    }
}
