/*
 * Stand-in for the drive's side of DriveMaster's commands. It mirrors the request table at the top of
 * 001_DriveMaster/src/CommunicationProtocol.cs and the replies DorveDor's reply handler reads. It
 * answers as a plain CDRD drive whose identity, versions and parameter addresses agree with the
 * shipped parameter database (001_DriveMaster/db/drive.sql). It holds everything in memory:
 * parameters, monitor values (MONITOR itself is answered in SimulatedDrive.Upgrade.cs), ID plate,
 * trial-run words, alarm history, trace buffers, object dictionary, EEPROM and debug memory. Reads
 * return what it holds, writes change it, and a bad address or code gets status 1. Where a window
 * writes a command and then polls a word (soft reset, rotor angle, identification, mechanical
 * analysis, EEPROM initialisation, servo and encoder commands), the drive moves that word from its
 * own state as the window reads it; RaiseFault stores a fault trace of the configured channels.
 * Reply payloads (the part after the frame's status area; "st" is the status word, "u32" a 32-bit value):
 *   CONNECT 19     st, protocol type 0, DeviceType 32 bytes, DeviceName 16 bytes, protocol version u32, firmware branch u32
 *   VER_RD 1D      16 u32 versions                  ID_RD 00          the ID plate fields (text padded, u32)
 *   SVPRM_RD 12    st, 0, per address: value u32 (current codes) or value, default, min, max, attribute u32, index, subindex, unit, 0
 *   TRIAL_RUN 1E, TEST_RD 14, MOTOR_PRM_ESTIMATE 1B, SYSTEM_PRM_IDENTIFY 20   st u32, then the words read (u32)
 *   ALM_HIS_RD 01  16 codes, or (code 0) 16 records of 16 fault numbers and 6 u32 times
 *   OBJECT_RD 0B   st, 2, value u32                  PDO_OBJ_RD 0C     16 u32
 *   ADCAL_RD 17    valid mask u32, 12 floats        DEBUG_RD 07       16 u64
 *   FAULT_TRACE_CONFIGURE 03  st, sample, 14 channel selections        SEARCH 04  DeviceType, DeviceName, protocol version
 *   BLOCK_DATA_READ 30        frames of at most 256 u32, channel after channel (fault trace: 16 x 1024 and 13 more)
 *   every other command       st, 0 (and read values after them)
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DriveSimulator
{
    public partial class SimulatedDrive
    {
        /// <summary>
        /// One servo parameter as the drive holds it.
        /// </summary>
        public sealed class Parameter
        {
            public uint Value;
            public uint Default;
            public uint Min;
            public uint Max;
            public uint Attribute;
            public ushort Unit;

            public bool Writable => (Attribute & (1u << 20)) != 0;
        }

        public string DeviceType = "CDRD-1A05-220-A11-C00";
        public string DeviceName = "DorveDor RD";
        public uint ProtocolVersion = 0x03000200;
        public uint FirmwareBranch = 6;
        /// <summary>
        /// DriveProProtocol, then the fifteen database versions (all V1.0.0.0).
        /// </summary>
        public readonly uint[] Versions = new uint[] { 0x03000200 }.Concat(Enumerable.Repeat(0x01000000u, 15)).ToArray();
        /// <summary>
        /// ID plate fields 0..18: text as fixed-length bytes, numbers as uint. The remark (15) is
        /// kept hex-coded, as DriveMaster reads and writes it.
        /// </summary>
        public readonly object[] IdPlate =
        {
            Text("CDRD-1A05-220-A11-C00", 32), Text("DorveDor RD", 16), 1001u, Text("RD2024000001", 32), 0x20240601u, 1u,
            Text("H1.0", 16), Text("S1.0.0", 16), Text("S1.0.0", 16), Text("DSP-RD", 32), Text("FPGA-RD", 32),
            0x01000000u, 0x01000000u, 0x01000000u, 0x01000000u, Text("43445244", 96), Text("ENC17", 16), Text("", 16), Text("M60-0400", 32),
        };
        public readonly Parameter[] Parameters = MakeParameters();
        public readonly int[] TrialRun = new int[48];
        /// <summary>
        /// Test words: the production-test rows 0..3 and word 5, which the production-test menu sets to 2 first.
        /// </summary>
        public readonly uint[] Test = new uint[6];
        /// <summary>
        /// Rotor-angle words as WinRotorAngle uses them: 0 mode, 1 method (0 common, 1 static), 2 and 7 the
        /// methods' currents, 3 status (low byte 1 running, 2 done; high byte 1 succeeded, 2 failed), 4 failure
        /// code, 5 the angle found, 6 start (1) or stop (0).
        /// </summary>
        public readonly uint[] MotorEstimate = new uint[11];
        /// <summary>
        /// Electrical angle (degrees) of the rotor's pole at the encoder's zero: what the rotor-angle detection finds.
        /// </summary>
        public uint PoleOffset = 30;
        /// <summary>
        /// Identification words as SysParamIdentWin uses them, from the database defaults: 0 enable (1 on, 2 off),
        /// 1 trial run, 2 identification start, 3..11 settings, 12 status, 13 progress (%), 14 alarm, 15 fault,
        /// 16.. results.
        /// </summary>
        public readonly uint[] SystemIdentify = new uint[] { 0, 0, 0, 1, 100, 500, 100, 100, 100, 100, 100, 12 }.Concat(new uint[16]).ToArray();
        /// <summary>
        /// Load-to-motor inertia ratio (%) of the machine the drive moves: what the identification finds.
        /// </summary>
        public uint LoadInertiaRatio = 250;
        /// <summary>
        /// Mechanical-analysis parameters; 14 is the analysis state the dialog polls, stepped as it reads it.
        /// </summary>
        public readonly uint[] MechParams = new uint[27];
        public readonly float[] Adc = { 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0 };
        /// <summary>
        /// Fault codes by fault number, as drive.sql's Enum_Error.
        /// </summary>
        public static readonly ushort[] FaultCodes = { 0, 0x0101, 0x0201, 0x0202, 0x0301, 0x0401 };
        /// <summary>
        /// Fault configuration per fault number: group in bits 0..3, resettable in bit 4; from the factory
        /// values (drive.sql's Enum_Error), to which EEPROM code 6 resets it.
        /// </summary>
        public readonly ushort[] FaultConfig = (ushort[])FaultConfigDefault.Clone();
        public readonly ushort[] FaultCount = { 0, 2, 0, 0, 1, 0 };
        public readonly ushort[] HistoryFault = Sixteen(0x0101, 0x0401);
        public readonly ushort[] HistoryAlarm = Sixteen(0x0A01);
        public readonly ushort[] CurrentFault = new ushort[16];
        /// <summary>
        /// 16 detailed records of 22 values: 16 fault numbers, then 4 durations, time and date.
        /// </summary>
        public readonly uint[][] HistoryDetail = Enumerable.Range(0, 16).Select(_ => new uint[22]).ToArray();
        /// <summary>
        /// Object dictionary by (index &lt;&lt; 8) | subindex.
        /// </summary>
        public readonly Dictionary<uint, uint> Objects = new Dictionary<uint, uint>
        {
            [0x100000] = 0x00020192, [0x101800] = 4, [0x101801] = 1, [0x101802] = 1001, [0x101803] = 0x00010000, [0x101804] = 1,
            [0x604000] = 0, [0x604100] = 0x0250, [0x606000] = 8, [0x606100] = 8,
            [0x160000] = 2, [0x160001] = 0x60400010, [0x160002] = 0x60600008,
            [0x1A0000] = 2, [0x1A0001] = 0x60410010, [0x1A0002] = 0x60610008,
        };
        public readonly ushort[] Eeprom = new ushort[2048];
        public readonly Dictionary<uint, ulong> DebugMemory = new Dictionary<uint, ulong>();
        public uint EncoderOriginOffset;
        public readonly ushort[] DigitalOutputs = new ushort[5];
        public readonly uint[] ErrTablePara = new uint[9];
        public readonly Dictionary<ushort, float> ErrTable = new Dictionary<ushort, float>();
        public ushort FaultTraceSample = 2;
        public readonly ushort[] FaultTraceChannels = new ushort[14];
        /// <summary>
        /// Trace buffer, filled by TRACE_START from the last TRACE_CONFIGURE (channel i, sample j = i * 1000 + j).
        /// </summary>
        public uint[] TraceBuffer = new uint[0];
        /// <summary>
        /// Fault trace stored by the last RaiseFault: 16 channels of 1024 samples (control and status word,
        /// internal IO, the 14 configured channels), then 13 words (control mode, group 0..7 flags, times).
        /// </summary>
        public uint[] FaultTrace = new uint[0];

        private int _traceQty;
        private int _traceLen;
        private int _estimateReads;
        private int _identifyReads;
        private static readonly ushort[] FaultConfigDefault = { 0, 0x01, 0x12, 0x12, 0x13, 0x03 };

        /// <summary>
        /// Monitor values of a drive at rest (the power-on flag of id 16 is set already).
        /// </summary>
        private static readonly Dictionary<ushort, uint> RestMonitor = new Dictionary<ushort, uint>
        {
            [4] = 310, [5] = 35, [133] = 40000, [134] = 3, [173] = 17, [174] = 131072, [176] = 3000, [177] = 1, [179] = 1, [180] = 6000,
            [181] = 1, [182] = 3, [183] = 1, [184] = 1, [185] = 1, [215] = 63,
        };

        /// <summary>
        /// Addresses 0..330: the named ones of drive.sql, every other one a read-only UINT16 reserve.
        /// Columns: address, data type (0 INT32, 1 INT16, 2 UINT32, 3 UINT16), mask (0 value, 1 bytes,
        /// 2 bits), writable, immediate, default, min, max, unit.
        /// </summary>
        private static Parameter[] MakeParameters()
        {
            long[][] named =
            {
                new long[] { 0, 2, 1, 1, 0, 0x100, 0, 0xFFFFFFFF, 0 },
                new long[] { 9, 3, 0, 1, 1, 1, 1, 16, 0 },
                new long[] { 10, 0, 0, 1, 1, 10000, -1000000, 1000000, 4 },
                new long[] { 11, 3, 0, 1, 1, 500, 1, 6000, 1 },
                new long[] { 12, 3, 0, 1, 1, 100, 1, 10000, 2 },
                new long[] { 17, 2, 1, 1, 0, 0x100, 0, 0xFFFFFFFF, 0 },
                new long[] { 18, 2, 1, 1, 0, 0, 0, 0xFFFFFFFF, 0 },
                new long[] { 20, 2, 0, 1, 0, 10000, 1, 1000000, 4 },
                new long[] { 25, 3, 2, 1, 1, 0, 0, 65535, 0 },
                new long[] { 26, 3, 2, 1, 0, 0, 0, 65535, 0 },
                new long[] { 37, 3, 0, 1, 1, 2000, 0, 10000, 3 },
                new long[] { 47, 2, 0, 1, 0, 3000, 0, 100000, 3 },
                new long[] { 48, 3, 0, 1, 0, 3000, 0, 5000, 5 },
                new long[] { 59, 3, 0, 1, 1, 0, 0, 65535, 0 },
                new long[] { 101, 3, 0, 1, 1, 0, 0, 10000, 7 },
                new long[] { 103, 2, 1, 1, 1, 0x01000000, 0, 0xFFFFFFFF, 0 },
                new long[] { 138, 3, 0, 1, 1, 0, 0, 65535, 0 },
                new long[] { 139, 3, 0, 1, 1, 0, 0, 65535, 0 },
                new long[] { 140, 3, 0, 1, 1, 0, 0, 65535, 0 },
                new long[] { 141, 3, 0, 1, 1, 0, 0, 65535, 0 },
                new long[] { 147, 3, 0, 1, 1, 300, 0, 6000, 1 },
                new long[] { 162, 2, 0, 0, 0, 5000, 0, 100000, 3 },
                new long[] { 179, 3, 0, 1, 1, 0, 0, 10000, 9 },
                new long[] { 247, 3, 0, 1, 1, 12, 1, 31, 0 },
                new long[] { 248, 3, 0, 1, 1, 0, 0, 10000, 6 },
                new long[] { 250, 3, 0, 1, 1, 0, 0, 10000, 8 },
                new long[] { 310, 3, 0, 1, 0, 3000, 0, 6000, 1 },
                new long[] { 324, 3, 0, 1, 1, 100, 1, 10000, 2 },
            };
            var list = new Parameter[331];
            for (int a = 0; a < list.Length; a++)
            {
                long[] p = named.FirstOrDefault(n => n[0] == a) ?? new long[] { a, 3, 0, 0, 0, 0, 0, 65535, 0 };
                list[a] = new Parameter
                {
                    Value = (uint)p[5], Default = (uint)p[5], Min = (uint)p[6], Max = (uint)p[7], Unit = (ushort)p[8],
                    Attribute = 1u | ((uint)p[2] << 3) | ((uint)a << 5) | ((uint)p[1] << 16) | ((uint)p[3] << 20) | ((uint)p[4] << 22),
                };
            }
            return list;
        }

        [Command(0x19)]
        private byte[] Connect(Request request)
        {
            foreach (var m in RestMonitor)
            {
                Monitor.TryAdd(m.Key, m.Value);
            }
            return Bytes((ushort)0, (ushort)0, Text(DeviceType, 32), Text(DeviceName, 16), ProtocolVersion, FirmwareBranch);
        }

        [Command(0x1D)]
        private byte[] VersionRead(Request request)
        {
            return Bytes(Versions);
        }

        [Command(0x04)]
        private byte[] Search(Request request)
        {
            return Bytes(Text(DeviceType, 32), Text(DeviceName, 16), ProtocolVersion);
        }

        [Command(0x00)]
        private byte[] IdRead(Request request)
        {
            return Bytes(IdPlate);
        }

        [Command(0x06)]
        private byte[] IdWrite(Request request)
        {
            int no = request.Word(1);
            if (no >= IdPlate.Length)
            {
                return Status(1);
            }
            if (IdPlate[no] is byte[] text)
            {
                Array.Clear(text);
                Array.Copy(request.Data, 4, text, 0, Math.Min(text.Length, request.Data.Length - 4));
            }
            else
            {
                IdPlate[no] = U32(request, 2);
            }
            return Status(0);
        }

        [Command(0x12)]
        private byte[] ParameterRead(Request request)
        {
            ushort code = request.Word(0);
            int count = request.Word(1);
            var reply = new List<object> { (ushort)0, (ushort)0 };
            for (int i = 0; i < count; i++)
            {
                int a = request.Word(2 + i);
                if (a >= Parameters.Length)
                {
                    return Status(3);
                }
                Parameter p = Parameters[a];
                if (code == 0 || code == 0x100)
                {
                    reply.Add(p.Value);
                }
                else
                {
                    reply.AddRange(new object[] { p.Value, p.Default, p.Min, p.Max, p.Attribute, (ushort)a, (ushort)0, p.Unit, (ushort)0 });
                }
            }
            return Bytes(reply.ToArray());
        }

        /// <summary>
        /// Codes 0 (current) and 8 (temporary) set the value, 1..3 the default and limits; read-only
        /// parameters refuse.
        /// </summary>
        [Command(0x13)]
        private byte[] ParameterWrite(Request request)
        {
            int a = request.Word(1);
            uint v = U32(request, 2);
            if (a >= Parameters.Length || !Parameters[a].Writable)
            {
                return Status(1);
            }
            switch (request.Word(0))
            {
                case 0:
                case 8: Parameters[a].Value = v; break;
                case 1: Parameters[a].Default = v; break;
                case 2: Parameters[a].Max = v; break;
                case 3: Parameters[a].Min = v; break;
                default: return Status(1);
            }
            return Status(0);
        }

        /// <summary>
        /// Done at once: the window polls monitor 2 (code 0, defaults) or 208 (code 1, full init) for
        /// 0x0102, low byte 2 = finished, high byte 1 = succeeded.
        /// </summary>
        [Command(0x16)]
        private byte[] ParameterInit(Request request)
        {
            foreach (Parameter p in Parameters)
            {
                p.Value = p.Default;
            }
            Monitor[request.Word(0) == 0 ? (ushort)2 : (ushort)208] = 0x0102;
            return Status(0);
        }

        [Command(0x1E)]
        private byte[] TrialRunWords(Request request)
        {
            return ReadOrWrite(request, TrialRun.Select(v => (uint)v).ToArray(), (i, v) => TrialRun[i] = (int)v);
        }

        [Command(0x14)]
        private byte[] TestRead(Request request)
        {
            int addr = request.Word(0);
            int len = request.Word(1);
            if (addr + len > Test.Length)
            {
                return Bytes(1u);
            }
            return Bytes(0u, Test.Skip(addr).Take(len).ToArray());
        }

        [Command(0x15)]
        private byte[] TestWrite(Request request)
        {
            int addr = request.Word(0);
            if (addr >= Test.Length)
            {
                return Status(1);
            }
            Test[addr] = U32(request, 1);
            return Status(0);
        }

        /// <summary>
        /// 6# = 1 in rotor-angle mode (0# = 1) starts the detection; it finishes on the third read of the
        /// status 3#, failing with code 2 (current too small) when the chosen method's current is 0. 6# = 0
        /// stops a running one.
        /// </summary>
        [Command(0x1B)]
        private byte[] MotorParameterEstimate(Request request)
        {
            uint[] w = MotorEstimate;
            if (Reads(request, 3) && (w[3] & 0xFF) == 1 && ++_estimateReads == 3)
            {
                uint current = w[1] == 0 ? w[2] : w[7];
                w[3] = current == 0 ? 0x0202u : 0x0102u;
                w[4] = current == 0 ? 2u : 0u;
                w[5] = current == 0 ? 0u : PoleOffset;
            }
            byte[] reply = ReadOrWrite(request, w, (i, v) => w[i] = v);
            if (request.Word(0) == 1 && request.Word(1) == 6 && (w[6] == 0 ? (w[3] & 0xFF) == 1 : w[0] == 1))
            {
                w[3] = w[6];
                _estimateReads = 0;
            }
            return reply;
        }

        /// <summary>
        /// 0# = 1 enables (status 12 = 0, waiting for the trial run), 0# = 2 disables (7); 1# = 1 runs the
        /// trial run (1, done at 2 on the third read of the status); 2# = 1 then identifies (3), 25% a read
        /// of the progress 13, and at 100% gives the results (6): inertia ratio 17 and the gains 18, 19, 22
        /// of the stiffness 11.
        /// </summary>
        [Command(0x20)]
        private byte[] ParamIdentify(Request request)
        {
            uint[] w = SystemIdentify;
            if ((Reads(request, 12) || Reads(request, 13)) && w[12] == 1 && ++_identifyReads == 3)
            {
                w[12] = 2;
            }
            if (Reads(request, 13) && w[12] == 3 && (w[13] += 25) == 100)
            {
                uint stiffness = Math.Max(w[11], 1);
                w[12] = 6;
                w[17] = LoadInertiaRatio;
                w[18] = 10 * stiffness;
                w[19] = 4 * stiffness;
                w[22] = 10000 / stiffness;
            }
            byte[] reply = ReadOrWrite(request, w, (i, v) => w[i] = v);
            if (request.Word(0) == 1 && request.Word(3) != 0)
            {
                switch (request.Word(1))
                {
                    case 0:
                        w[12] = w[0] == 1 ? 0u : 7u;
                        break;
                    case 1 when w[12] == 0:
                        w[12] = 1;
                        _identifyReads = 0;
                        break;
                    case 2 when w[12] == 2:
                        w[12] = 3;
                        w[13] = 0;
                        break;
                }
            }
            return reply;
        }

        /// <summary>
        /// Whether the request is a read (rw 0) of the words from index, len, that takes in word i.
        /// </summary>
        private static bool Reads(Request request, int i)
        {
            return request.Word(0) == 0 && request.Word(1) <= i && i < request.Word(1) + request.Word(2);
        }

        /// <summary>
        /// rw, index, len, value32: read (0) gives status u32 and len words; write (1) sets len words
        /// (at least one) to value.
        /// </summary>
        private static byte[] ReadOrWrite(Request request, uint[] words, Action<int, uint> write)
        {
            int index = request.Word(1);
            int len = request.Word(2);
            if (index + Math.Max(len, 1) > words.Length)
            {
                return Bytes(1u);
            }
            if (request.Word(0) == 0)
            {
                return Bytes(0u, words.Skip(index).Take(len).ToArray());
            }
            for (int i = 0; i < Math.Max(len, 1); i++)
            {
                write(index + i, U32(request, 3));
            }
            return Bytes(0u);
        }

        [Command(0x01)]
        private byte[] AlarmHistoryRead(Request request)
        {
            switch (request.Word(0))
            {
                case 0: return Bytes(HistoryDetail.SelectMany(r => r.Take(16).Select(n => (object)(ushort)n).Concat(r.Skip(16).Select(t => (object)t))).ToArray());
                case 1: return Bytes(HistoryFault);
                case 2: return Bytes(HistoryAlarm);
                case 3: return Bytes(CurrentFault);
                default: return Status(1);
            }
        }

        [Command(0x02)]
        private byte[] AlarmHistoryClear(Request request)
        {
            if (request.Word(0) == 1)
            {
                Array.Clear(HistoryFault);
                Array.Clear(HistoryAlarm);
            }
            if (request.Word(1) == 1)
            {
                foreach (uint[] r in HistoryDetail)
                {
                    Array.Clear(r);
                }
            }
            if (request.Word(2) == 1)
            {
                Array.Clear(FaultCount);
            }
            return Status(0);
        }

        [Command(0x1F)]
        private byte[] AlarmConfig(Request request)
        {
            int index = request.Word(1);
            int len = Math.Max((int)request.Word(4), 1);
            if (index + len > FaultConfig.Length)
            {
                return Status(1);
            }
            if (request.Word(0) == 0)
            {
                return Bytes((ushort)0, FaultConfig.Skip(index).Take(len).ToArray());
            }
            for (int i = 0; i < len; i++)
            {
                FaultConfig[index + i] = (ushort)((request.Word(3) & 0x0F) | (request.Word(2) << 4));
            }
            return Status(0);
        }

        [Command(0x22)]
        private byte[] FaultStatisticsRead(Request request)
        {
            int start = request.Word(0);
            int len = request.Word(1);
            if (start + len > FaultCount.Length)
            {
                return Status(1);
            }
            return Bytes((ushort)0, (ushort)0, FaultCount.Skip(start).Take(len).ToArray());
        }

        /// <summary>
        /// The manufacturer objects 0x2000 + address (subindex 0) are the servo parameters.
        /// </summary>
        [Command(0x0B)]
        private byte[] ObjectRead(Request request)
        {
            Parameter p = ObjectParameter(ObjectKey(request));
            if (p != null)
            {
                return Bytes((ushort)0, (ushort)2, p.Value);
            }
            return Objects.TryGetValue(ObjectKey(request), out uint v) ? Bytes((ushort)0, (ushort)2, v) : Status(1);
        }

        [Command(0x1A)]
        private byte[] ObjectWrite(Request request)
        {
            uint key = ObjectKey(request);
            Parameter p = ObjectParameter(key);
            if (p != null && p.Writable)
            {
                p.Value = U32(request, 3);
                return Status(0);
            }
            if (p != null || !Objects.ContainsKey(key))
            {
                return Status(1);
            }
            Objects[key] = U32(request, 3);
            return Status(0);
        }

        private Parameter ObjectParameter(uint key)
        {
            uint a = (key >> 8) - 0x2000;
            return (key & 0xFF) == 0 && a < Parameters.Length ? Parameters[a] : null;
        }

        /// <summary>
        /// num (15 from every caller: entries 0..15), rx(0)/tx(1), type: the 16 mapping entries of PDO
        /// 0x1600/0x1A00 (type 1), or the values of the mapped objects (type 0).
        /// </summary>
        [Command(0x0C)]
        private byte[] PdoObjectRead(Request request)
        {
            uint pdo = request.Word(1) == 0 ? 0x1600u : 0x1A00u;
            var values = new uint[16];
            for (int i = 0; i < 16; i++)
            {
                Objects.TryGetValue((pdo << 8) | (uint)(i + 1), out uint entry);
                values[i] = entry;
                if (request.Word(2) == 0)
                {
                    Objects.TryGetValue(entry >> 8, out values[i]);
                }
            }
            return Bytes(values);
        }

        [Command(0x17)]
        private byte[] AdcalRead(Request request)
        {
            return Bytes(0xFFFu, Adc);
        }

        [Command(0x18)]
        private byte[] AdcalWrite(Request request)
        {
            int sel = request.Word(0);
            if (sel >= Adc.Length)
            {
                return Status(1);
            }
            Adc[sel] = BitConverter.ToSingle(request.Data, 2);
            return Status(0);
        }

        [Command(0x07)]
        private byte[] DebugRead(Request request)
        {
            int n = request.Word(0);
            var values = new ulong[16];
            for (int i = 0; i < Math.Min(n, 16); i++)
            {
                DebugMemory.TryGetValue(U32(request, 1 + i * 2), out values[i]);
            }
            return Bytes(values);
        }

        [Command(0x08)]
        private byte[] DebugWrite(Request request)
        {
            int bits = 8 << request.Word(6);
            ulong mask = bits >= 64 ? ulong.MaxValue : (1UL << bits) - 1;
            DebugMemory[U32(request, 0)] = BitConverter.ToUInt64(request.Data, 4) & mask;
            return Status(0);
        }

        /// <summary>
        /// Code 0 initialises the EEPROM: parameters back to their defaults and monitor 209 (low byte 2 =
        /// finished, high byte 1 = succeeded) set at once, as the main window reads it right after; code 6
        /// resets the fault configuration to its factory values.
        /// </summary>
        [Command(0x0D)]
        private byte[] EepromReadWrite(Request request)
        {
            int addr = request.Word(1);
            switch (request.Word(0))
            {
                case 0:
                    Array.Clear(Eeprom);
                    foreach (Parameter p in Parameters)
                    {
                        p.Value = p.Default;
                    }
                    Monitor[209] = 0x0102;
                    return Status(0);
                case 1: return addr + 32 <= Eeprom.Length ? Bytes((ushort)0, (ushort)0, Eeprom.Skip(addr).Take(32).ToArray()) : Status(1);
                case 2:
                case 3:
                    if (addr + (request.Word(0) == 3 ? 2 : 1) > Eeprom.Length)
                    {
                        return Status(1);
                    }
                    Eeprom[addr] = request.Word(2);
                    if (request.Word(0) == 3)
                    {
                        Eeprom[addr + 1] = request.Word(3);
                    }
                    return Status(0);
                case 4:
                case 5: return Status(0);
                case 6:
                    FaultConfigDefault.CopyTo(FaultConfig, 0);
                    return Status(0);
                case 0x0C: return Bytes((ushort)0, (ushort)0, EncoderOriginOffset);
                case 0x0D:
                    EncoderOriginOffset = U32(request, 2);
                    return Bytes((ushort)0, (ushort)0, EncoderOriginOffset);
                default: return Status(1);
            }
        }

        [Command(0x0E)]
        private byte[] FirmwareBurn(Request request)
        {
            return Status(0);
        }

        /// <summary>
        /// ENABLE_OPERATION (5) turns the servo on, every other code off; FAULT_RESET (6) also clears the
        /// fault code (monitor 11). Monitor 19 holds the state as one bit, as DriveMaster reads it: 0x10
        /// operation enabled, 0x02 switch-on disabled.
        /// </summary>
        [Command(0x0F)]
        private byte[] ServoCommand(Request request)
        {
            ServoOn = request.Word(0) == 5;
            CiA402 = (ushort)(ServoOn ? 0x0337 : 0x0250);
            Monitor[19] = ServoOn ? 0x10u : 0x02u;
            if (request.Word(0) == 6)
            {
                Monitor[11] = 0;
            }
            return Status(0);
        }

        /// <summary>
        /// code, encoder (0 or 1, present when byte 1 of parameter 17 or 18 names a model): status 1 while the
        /// servo is on, 2 for an encoder the drive lacks, 3 for an unknown code. On the encoder's monitors
        /// (single-turn 133/140, multi-turn 134/141, internal fault 150/151): multi-turn clear, configuration
        /// init (clears fault bit 0x40), fault clear, fault read (the fault after the status), single-turn clear.
        /// </summary>
        [Command(0x10)]
        private byte[] EncoderCommand(Request request)
        {
            int id = request.Word(1);
            ushort status = (ushort)(ServoOn ? 1 : id > 1 || (Parameters[17 + id].Value & 0xFF00) == 0 ? 2 : request.Word(0) > 4 ? 3 : 0);
            if (status != 0)
            {
                return Bytes(status, (ushort)0, 0u);
            }
            ushort single = (ushort)(id == 0 ? 133 : 140);
            ushort fault = (ushort)(150 + id);
            Monitor.TryGetValue(fault, out uint err);
            switch (request.Word(0))
            {
                case 0: Monitor[(ushort)(single + 1)] = 0; break;
                case 1: Monitor[fault] = err & ~0x40u; break;
                case 2: Monitor[fault] = 0; break;
                case 4: Monitor[single] = 0; break;
            }
            return Bytes((ushort)0, (ushort)0, err);
        }

        [Command(0x1C)]
        private byte[] DigitalOutput(Request request)
        {
            for (int i = 0; i < DigitalOutputs.Length; i++)
            {
                DigitalOutputs[i] = request.Word(i);
            }
            return Status(0);
        }

        /// <summary>
        /// Sets the power-on flag (bit 10 of monitor 16) again, and takes the control source (bits 12..15)
        /// from the low byte of parameter 103, as at power-up (1 = DriveMaster).
        /// </summary>
        [Command(0x05)]
        private byte[] SoftwareReset(Request request)
        {
            Monitor.TryGetValue(16, out uint sys);
            Monitor[16] = (sys & ~0xF000u) | 0x400 | ((Parameters[103].Value & 0x0F) << 12);
            return Status(0);
        }

        [Command(0x09)]
        private byte[] TraceConfigure(Request request)
        {
            _traceQty = request.Word(1);
            _traceLen = request.Word(2);
            return Status(0);
        }

        [Command(0x0A)]
        private byte[] TraceStart(Request request)
        {
            if (request.Word(0) == 1)
            {
                TraceBuffer = Enumerable.Range(0, _traceQty * _traceLen).Select(k => (uint)(k / _traceLen * 1000 + k % _traceLen)).ToArray();
                Monitor.TryGetValue(16, out uint sys);
                Monitor[16] = sys | 0x4;    // bit 2 of the system status: trace stored, as the trace window polls for
            }
            return Status(0);
        }

        [Command(0x03)]
        private byte[] FaultTraceConfigure(Request request)
        {
            if (request.Word(0) == 1)
            {
                FaultTraceSample = request.Word(1);
                for (int i = 0; i < Math.Min((int)request.Word(2), FaultTraceChannels.Length); i++)
                {
                    FaultTraceChannels[i] = request.Word(3 + i);
                }
            }
            return Bytes((ushort)0, FaultTraceSample, FaultTraceChannels);
        }

        /// <summary>
        /// Sends all frames but the last itself; Serve sends the last. Code 0 reads the trace
        /// buffer, 1 the fault trace (16 channels of 1024 samples, then 13 words).
        /// </summary>
        [Command(0x30)]
        private byte[] BlockDataRead(Request request)
        {
            uint[] data = request.Word(0) == 0 ? TraceBuffer : FaultTrace;
            int qty = Math.Max(1, (data.Length + 255) / 256);
            for (int f = 0; f < qty; f++)
            {
                uint[] part = data.Skip(f * 256).Take(256).ToArray();
                byte[] payload = Bytes((ushort)part.Length, (ushort)((f << 8) | (qty - 1)), part);
                if (f == qty - 1)
                {
                    return payload;
                }
                byte[] frame = BuildReply(request, payload);
                _port?.Write(frame, 0, frame.Length);
            }
            return null;
        }

        /// <summary>
        /// Raises fault number (1..5, drive.sql's Enum_Error): stores the fault trace from the drive's state
        /// (each sample as it stands: control word 17 and CiA402 word, internal IO 18, then per configured
        /// channel a monitor, or with bit 14 the object a PDO entry maps, bit 13 choosing TxPDO; then the
        /// control mode, the fault's flag in its group's word, run time 8 twice, time and date), sets bit 6 of
        /// monitor 16 (fault stored), the fault code (11), the fault count (9), monitor 19 to fault (0x80) and
        /// turns the servo off.
        /// </summary>
        public void RaiseFault(int number)
        {
            lock (_handlers)
            {
                var record = new List<uint>();
                Monitor.TryGetValue(17, out uint control);
                Monitor.TryGetValue(18, out uint io);
                foreach (uint v in new[] { control | ((uint)CiA402 << 16), io }.Concat(FaultTraceChannels.Select(FaultTraceValue)))
                {
                    record.AddRange(Enumerable.Repeat(v, 1024));
                }
                Monitor.TryGetValue(8, out uint runTime);
                var flags = new uint[8];
                flags[FaultConfig[number] & 0x07] = 1u << number;
                DateTime now = DateTime.Now;
                record.Add(ControlMode);
                record.AddRange(flags);
                record.AddRange(new[] { runTime, runTime, (uint)(now.Hour << 16 | now.Minute << 8 | now.Second), (uint)(now.Year << 16 | now.Month << 8 | now.Day) });
                FaultTrace = record.ToArray();

                Monitor.TryGetValue(16, out uint sys);
                Monitor.TryGetValue(9, out uint count);
                Monitor[16] = sys | 0x40;
                Monitor[11] = FaultCodes[number];
                Monitor[9] = count + 1;
                Monitor[19] = 0x80;
                FaultCount[number]++;
                ServoOn = false;
                CiA402 = 0x0208;
            }
        }

        private uint FaultTraceValue(ushort sel)
        {
            uint v;
            if ((sel & 0xC000) == 0x4000)
            {
                Objects.TryGetValue(((sel & 0x2000) == 0 ? 0x1600u : 0x1A00u) << 8 | (uint)(sel & 0xFF) + 1, out uint entry);
                Objects.TryGetValue(entry >> 8, out v);
            }
            else
            {
                Monitor.TryGetValue((ushort)(sel & 0x1FFF), out v);
            }
            return v;
        }

        [Command(0x25)]
        private byte[] ErrTableParaRead(Request request)
        {
            int sel = request.Word(0);
            return sel < ErrTablePara.Length ? Bytes((ushort)0, (ushort)0, ErrTablePara[sel]) : Status(1);
        }

        /// <summary>
        /// The other parameters are written only while selector 0 (write protection) is 1, as
        /// DriveMaster sets it around them; the table only while it is 0.
        /// </summary>
        [Command(0x26)]
        private byte[] ErrTableParaWrite(Request request)
        {
            int sel = request.Word(0);
            if (sel >= ErrTablePara.Length || (sel != 0 && ErrTablePara[0] == 0))
            {
                return Status(1);
            }
            ErrTablePara[sel] = U32(request, 1);
            return Status(0);
        }

        [Command(0x27)]
        private byte[] ErrTableDataRead(Request request)
        {
            int n = request.Word(0);
            return Bytes((ushort)0, (ushort)0, Enumerable.Range(0, n).Select(i => ErrTable.GetValueOrDefault(request.Word(1 + i))).ToArray());
        }

        [Command(0x28)]
        private byte[] ErrTableDataWrite(Request request)
        {
            int n = request.Word(0);
            if (ErrTablePara[0] != 0)
            {
                return Status(1);
            }
            for (int i = 0; i < n; i++)
            {
                ErrTable[request.Word(1 + i)] = BitConverter.ToSingle(request.Data, (1 + n + i * 2) * 2);
            }
            return Status(0);
        }

        /// <summary>
        /// The analysis switch (0) turns the analysis state (14) to 1 (idle) or 0 (off); the start switch (1)
        /// starts it from 1 (2) or stops it (1); the direction (2) goes on from 6, the ready sign (17) cleared
        /// ends a run whose data is read (11, back to 1 with the start switch off).
        /// </summary>
        [Command(0x29)]
        private byte[] MechParamWrite(Request request)
        {
            int num = request.Word(0);
            if (num >= MechParams.Length)
            {
                return Status(1);
            }
            uint[] p = MechParams;
            p[num] = U32(request, 1);
            switch (num)
            {
                case 0:
                    p[14] = p[0] == 0 ? 0u : Math.Max(p[14], 1);
                    break;
                case 1 when p[14] != 0:
                    p[14] = p[1] == 0 ? 1u : p[14] == 1 ? 2u : p[14];
                    break;
                case 2 when p[14] == 6:
                    p[14] = 7;
                    break;
                case 17 when p[14] == 11 && p[17] == 0:
                    p[14] = 1;
                    p[1] = 0;
                    break;
            }
            return Status(0);
        }

        [Command(0x2A)]
        private byte[] MechParamRead(Request request)
        {
            int n = request.Word(0);
            var nums = Enumerable.Range(0, n).Select(i => (int)request.Word(1 + i)).ToArray();
            if (nums.Any(num => num >= MechParams.Length))
            {
                return Status(1);
            }
            byte[] reply = Bytes((ushort)0, (ushort)0, nums.Select(num => MechParams[num]).ToArray());
            if (nums.Contains(14))
            {
                StepAnalysis();
            }
            return reply;
        }

        /// <summary>
        /// Steps the analysis state (14) once the dialog has read it: zeroing and torque offset (2..5) and the
        /// measurement (7..10) go on by one; preparing (6) moves forward (15 = 1) and counts the samples (16)
        /// up to the sample count (10) until the direction is written; 11 holds the data ready (17 = 1), sampled
        /// at 8 kHz halved per scan range (6).
        /// </summary>
        private void StepAnalysis()
        {
            uint[] p = MechParams;
            switch (p[14])
            {
                case 2:
                case 3:
                case 4:
                case 7:
                case 8:
                case 9:
                    p[14]++;
                    break;
                case 5:
                    p[14] = 6;
                    p[15] = 1;
                    p[16] = 0;
                    break;
                case 6:
                    p[16] = Math.Min(p[16] + 1, Math.Max(p[10], 1));
                    break;
                case 10:
                    p[14] = 11;
                    p[17] = 1;
                    p[12] = 8000u >> (int)Math.Min(p[6], 3);
                    break;
            }
        }

        /// <summary>
        /// type (0 excitation, 1 response), block, len: len floats, type * 1000 + block * len + i.
        /// </summary>
        [Command(0x2B)]
        private byte[] MechDataRead(Request request)
        {
            int type = request.Word(0);
            int block = request.Word(1);
            int len = request.Word(2);
            if (type > 1)
            {
                return Status(1);
            }
            return Bytes((ushort)0, (ushort)0, Enumerable.Range(0, len).Select(i => (float)(type * 1000 + block * len + i)).ToArray());
        }

        private static ushort[] Sixteen(params ushort[] first)
        {
            return first.Concat(new ushort[16 - first.Length]).ToArray();
        }

        private static uint ObjectKey(Request request)
        {
            return ((uint)request.Word(0) << 8) | (byte)request.Word(1);
        }

        private static uint U32(Request request, int word)
        {
            return BitConverter.ToUInt32(request.Data, word * 2);
        }

        private static byte[] Status(ushort status)
        {
            return Words(status, 0);
        }

        private static byte[] Text(string s, int length)
        {
            var b = new byte[length];
            Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, length), b, 0);
            return b;
        }

        /// <summary>
        /// Little-endian bytes of ushort, uint, int, float and ulong values, byte arrays as they are,
        /// and the elements of other arrays.
        /// </summary>
        private static byte[] Bytes(params object[] items)
        {
            var b = new List<byte>();
            foreach (object item in items)
            {
                switch (item)
                {
                    case byte[] raw: b.AddRange(raw); break;
                    case Array arr: b.AddRange(Bytes(arr.Cast<object>().ToArray())); break;
                    case ushort w: b.AddRange(BitConverter.GetBytes(w)); break;
                    case uint u: b.AddRange(BitConverter.GetBytes(u)); break;
                    case int i: b.AddRange(BitConverter.GetBytes(i)); break;
                    case float f: b.AddRange(BitConverter.GetBytes(f)); break;
                    case ulong l: b.AddRange(BitConverter.GetBytes(l)); break;
                }
            }
            return b.ToArray();
        }
    }
}
