using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The trial-run, production-test, advanced-debug, servo-init and ID-set windows'
    /// requests, through the drive class as they call it, against the drive stand-in over a socat
    /// pseudo-terminal pair. DorveDor's reply handler names WPF types, so the test's own handler takes each
    /// reply apart with the placeholders and request casts DorveDor's handler uses.
    /// </summary>
    [Collection("COM")]
    public sealed class TrialRunDebugTests : DriveCable
    {
        /// <summary>
        /// Hides the base field so that this class keeps decoded lists instead of raw bytes. Each
        /// reply overwrites the previous entry for its command.
        /// </summary>
        private new readonly Dictionary<CMD, List<object>> _replies = new Dictionary<CMD, List<object>>();

        public TrialRunDebugTests()
        {
            // A constructor can't await, so .Result blocks on the open; a failed open fails the
            // test before it runs.
            Assert.True(_dd.OpenCOM(A).Result);
        }

        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            var rsp = new List<object>();
            object[] para = request as object[];
            switch (cmd)
            {
                case CMD.TRIAL_RUN:
                    rsp.Add(0u);
                    // A READ asks for para[2] words after the status, capped at 60. For example,
                    // READ with 48 gives 1 + 48 = 49 entries, and word i sits at index i + 1.
                    if ((TRIAL_RUN_RW)para[0] == TRIAL_RUN_RW.READ)
                    { rsp.AddRange(Enumerable.Repeat<object>(0, Math.Min((int)para[2], 60))); }
                    break;
                case CMD.TEST_RD:
                    rsp.Add(0u);
                    // para[1] is the number of words after the status, capped at 60, so
                    // TestRead(3, 2) yields three entries.
                    rsp.AddRange(Enumerable.Repeat<object>(0u, Math.Min((int)para[1], 60)));
                    break;
                case CMD.MONITOR:
                    // The monitor value is the uint at index 2, after two ushort words.
                    rsp.AddRange(new object[] { (ushort)0, (ushort)0, 0u });
                    break;
                case CMD.DEBUG_RD:
                    // Sixteen 64-bit slots, more than a request here needs; the extra slots are
                    // trimmed below.
                    rsp.AddRange(Enumerable.Repeat<object>(0UL, 16));
                    break;
                default:
                    // Every other command is read as two ushorts, and the first of them is the
                    // status.
                    rsp.AddRange(new object[] { (ushort)0, (ushort)0 });
                    break;
            }
            ListConvert.BytesToList(reply, ref rsp, 12);
            if (cmd == CMD.DEBUG_RD)
            {
                // as DorveDor's handler: one value per requested size, masked to its width
                var sizes = (ushort[])para[1];
                // Only the low nibble n of each size is used, giving a width of 8 << n bits. For
                // example, size 0x11 gives 16 bits, ulong.MaxValue >> 48 = 0xFFFF, and 0x12345 is
                // read back as 0x2345.
                rsp = rsp.Take(sizes.Length).Select((v, i) => (object)((ulong)v & (ulong.MaxValue >> (64 - (8 << (sizes[i] & 0x0F)))))).ToList();
            }
            _replies[cmd] = rsp;
            // A DEBUG_RD list holds no status entry, so it counts as success. Every other command
            // succeeds when its first entry is zero.
            pending.bResult = cmd == CMD.DEBUG_RD || Convert.ToUInt32(rsp[0]) == 0;
            pending.AutoEvent.Set();
        }

        [Fact]
        public async Task TrialRun_EnableAndJogWordsAreReadBackWithTheWholeTable()
        {
            // Writes 1 to word 31 and -1 to word 1; the read below finds them at index 1 + word.
            Assert.True((await _dd.TrialRun(TRIAL_RUN_RW.WRITE, 31, 1, 1)).bResult);
            Assert.True((await _dd.TrialRun(TRIAL_RUN_RW.WRITE, 1, 1, -1)).bResult);

            Assert.True((await _dd.TrialRun(TRIAL_RUN_RW.READ, 0, 48)).bResult);
            Assert.Equal(49, _replies[CMD.TRIAL_RUN].Count);
            Assert.Equal(-1, _replies[CMD.TRIAL_RUN][1 + 1]);
            Assert.Equal(1, _replies[CMD.TRIAL_RUN][1 + 31]);
        }

        [Fact]
        public async Task ProductionTest_MenuWordAndWrittenItemAreReadBack()
        {
            Assert.True(await _dd.TestWrite(5, 2u));                  // the production-test menu's first write
            Assert.True(await _dd.TestWrite(3, 600));

            Assert.True(await _dd.TestRead(3, 2));                    // a text row's readback reads two words
            // Status 0, then item 3 holding 600, then the next word, which is 0.
            Assert.Equal(new object[] { 0u, 600u, 0u }, _replies[CMD.TEST_RD]);
        }

        [Fact]
        public async Task Debug_VariableWrittenOnCpu2IsReadBackAtItsWidth()
        {
            // The 32-bit value 0x12345 is read back below with a 16-bit size, so the handler's
            // mask leaves 0x2345.
            Assert.True(await _dd.DebugWrite(0x8000, 0x12345, DEBUG_DATA_TYPE.BIT32, CPU.CPU2));
            Assert.True(await _dd.DebugWrite(0x8002, 0xABCD, DEBUG_DATA_TYPE.BIT16, CPU.CPU2));

            Assert.True(await _dd.DebugRead(new uint[] { 0x8000, 0x8002 }, new ushort[] { 0x10 | 1, 0x10 | 2 }));
            Assert.Equal(new object[] { 0x2345UL, 0xABCDUL }, _replies[CMD.DEBUG_RD]);
        }

        [Fact]
        public async Task ServoInit_ResetsToDefaults_AndReportsFinishedOnTheMonitorTheWindowPolls()
        {
            // Moves parameter 9 off its default, so that the reset can be seen.
            _drive.Parameters[9].Value = 5;

            Assert.True(await _dd.ServoParameterInit(CTRL_CODE.伺服参数当前值恢复默认值));
            Assert.Equal(_drive.Parameters[9].Default, _drive.Parameters[9].Value);

            Assert.True((await _dd.Monitor(MON_CODE.NONE, 1, new ushort[] { 2 })).bResult);   // the defaults' monitor
            Assert.Equal(0x0102u, _replies[CMD.MONITOR][2]);      // low byte 2: finished, high byte 1: succeeded
        }

        [Fact]
        public async Task IdSet_TextAndDateReachThePlate()
        {
            Assert.True(await _dd.IDWrite(ID_WR_CODE.DEVNAME, 1, "Axis A"));
            Assert.True(await _dd.IDWrite(ID_WR_CODE.DATE, 4, (uint)(2025 << 16 | 3 << 8 | 9)));

            // The plate holds the name as NUL-padded ASCII bytes, so the padding is trimmed before
            // the comparison.
            Assert.Equal("Axis A", Encoding.ASCII.GetString((byte[])_drive.IdPlate[1]).TrimEnd('\0'));
            Assert.Equal(0x07E90309u, _drive.IdPlate[4]);
        }
    }
}
