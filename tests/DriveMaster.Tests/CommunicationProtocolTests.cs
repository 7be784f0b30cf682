using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The engine, called as DorveDor calls it, against the drive stand-in over a socat
    /// pseudo-terminal pair: the engine opens end A, the stand-in (or the test itself) serves end B.
    /// The reply handler is the test's own: DorveDor's handler names WPF types.
    /// </summary>
    public sealed class CommunicationProtocolTests : DriveCable
    {
        /// <summary>
        /// Addressing arguments passed to every engine call; the CONNECT reply echoes Axis and then
        /// Module in its bytes 2 and 3, which the connect test checks.
        /// </summary>
        private const byte Module = 0;
        private const byte Axis = 1;
        private const byte Prop = 0;
        private const CommunicationProtocol.CommandPriorityLevel High = CommunicationProtocol.CommandPriorityLevel.High;
        private const CommunicationProtocol.CommandPriorityLevel Low = CommunicationProtocol.CommandPriorityLevel.Low;

        /// <summary>
        /// Each handed-over command with its raw reply, in arrival order; tests index it directly,
        /// e.g. `_data[0]` is the first command's reply.
        /// </summary>
        private readonly List<(CMD Cmd, byte[] Reply)> _data = new List<(CMD, byte[])>();
        private readonly List<string> _errors = new List<string>();
        /// <summary>
        /// Null except in the priority test. Once set and still closed, it blocks OnData on each
        /// hand-over, so the engine stays on its current command while later calls queue up.
        /// </summary>
        private ManualResetEventSlim _gate;

        public CommunicationProtocolTests() : base(new CommunicationProtocol())
        {
            // Subscribed in the constructor so an error from a test's very first command is
            // caught; only the message is kept and the axis is dropped.
            _com.ErrorEvent += (axis, message) => { lock (_errors) { _errors.Add(message); } };
        }

        /// <summary>
        /// Recording comes before the gate wait, so Commands() already shows the held command while
        /// the engine is still blocked here.
        /// </summary>
        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            lock (_data)
            { _data.Add((cmd, reply)); }
            _gate?.Wait();
            // bResult is set before AutoEvent is signalled, so the caller waiting on the event
            // reads a successful result.
            pending.bResult = true;
            pending.AutoEvent.Set();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while OnData keeps
        /// appending.
        /// </summary>
        private List<CMD> Commands()
        {
            lock (_data)
            { return _data.Select(d => d.Cmd).ToList(); }
        }

        /// <summary>
        /// Polls every 10 ms, up to 200 times (about 2 s), then asserts, so a condition that is
        /// never met fails the test instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            { Thread.Sleep(10); }
            Assert.True(condition());
        }

        /// <summary>
        /// As WinConnect connects (CONNECT, VER_RD, ID_RD). DorveDor's handler and Global name WPF types, so the
        /// replies are read with the program's own ListConvert into the placeholder lists the handler builds, and the
        /// ID plate by the table rows LoadDatabase reads from the file Global.SetDBFile picks for the identity.
        /// </summary>
        [Fact]
        public async Task Connect_RaisesEventDataWithTheReplyFrames_OfTheCDRDIdentityWhoseDatabaseLaysOutTheIdPlate()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));

            Assert.True(_com.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, false, Module, Axis, Prop, "", High));
            Assert.True(_com.VersionRead(Module, Axis, Prop, "", High));
            Assert.True(_com.IDRead(Module, Axis, Prop));

            Assert.Equal(new[] { CMD.CONNECT, CMD.VER_RD, CMD.ID_RD }, Commands());
            byte[] connect = _data[0].Reply;
            // Two 0xAB bytes start the frame, followed by Axis and Module; the command code sits
            // at byte 6.
            Assert.Equal(new byte[] { 0xAB, 0xAB, Axis, Module }, connect.Take(4));
            Assert.Equal((byte)CMD.CONNECT, connect[6]);
            // CONNECT: the handler reads the firmware branch only from a reply longer than 72 bytes
            Assert.True(connect.Length > 72);
            // The types and string widths of these placeholders decide how ListConvert slices the
            // reply from offset 12 onward.
            var con = new List<object> { (ushort)0, (ushort)0, new string(' ', 32), new string(' ', 16), 0u, 0u };
            ListConvert.BytesToList(connect, ref con, 12);
            Assert.Equal("CDRD-1A05-220-A11-C00", ((string)con[2]).Trim('\0').Trim());
            Assert.Equal(6u, con[5]);   // SetDBFile: model CDRD, branch 6 -> db\CDRD_E_cn_B0300.db
            // VER_RD: protocol 3.0.2.0 and ID database V1.0.0.0, so ID_RD is read by the table layout
            var ver = Enumerable.Repeat((object)0u, 16).ToList();
            ListConvert.BytesToList(_data[1].Reply, ref ver, 12);
            Assert.Equal(0x03000200u, ver[0]);
            Assert.Equal(0x01000000u, ver[15]);

            var id = new List<object>();
            using (var c = new SQLiteConnection("Data Source = " + Path.Combine(AppContext.BaseDirectory, "db", "CDRD_E_cn_B0300.db") + "; Version = 3;"))
            {
                c.Open();
                using (var cmd = new SQLiteCommand("SELECT Type, Length FROM \"V1.0.0.0_IDDataBase\" ORDER BY Num", c))
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    { id.Add((string)r[0] == "UINT32" ? 0u : new string('\0', (int)(long)r[1] * 2)); }
                }
            }
            ListConvert.BytesToList(_data[2].Reply, ref id, 12);
            Assert.Equal(19, id.Count);   // SetID_CDRD_E reads 19 fields
            Assert.Equal("RD2024000001", ((string)id[3]).TrimEnd('\0'));
            Assert.Equal("M60-0400", ((string)id[18]).TrimEnd('\0'));
        }

        [Fact]
        public async Task ServoParameterWritten_IsReadBack()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));

            // Writes 1234 to address 147, then reads address 147 back. The reply must hold zero in
            // the word at offset 12 and 1234 at offset 16.
            Assert.True(_com.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 147, 1234, Module, Axis, 7, "", High));
            Assert.True(_com.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, new ushort[] { 147 }, Module, Axis, Prop, "", High));

            byte[] reply = _data.Last().Reply;
            Assert.Equal(0, BitConverter.ToUInt16(reply, 12));
            Assert.Equal(1234u, BitConverter.ToUInt32(reply, 16));
        }

        [Fact]
        public async Task HighCommand_QueuedBehindLowOnes_GoesFirst()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));
            // The gate is closed before the first command, so its hand-over blocks in OnData.
            _gate = new ManualResetEventSlim(false);
            var first = Task.Run(() => _com.VersionRead(Module, Axis, Prop, "", Low));
            // One recorded command means VER_RD is now held inside OnData, so everything after it
            // has to queue.
            WaitFor(() => Commands().Count == 1);

            var lows = Enumerable.Range(0, 3).Select(_ => Task.Run(() => _com.Monitor(MON_CODE.NONE, 1, new ushort[] { 16 }, false, Module, Axis, Prop, "", Low))).ToArray();
            // Waiting for a count of 3 ensures all three low commands are queued before the high
            // one arrives.
            WaitFor(() => _com.RemainingTotalAmount == 3);
            var high = Task.Run(() => _com.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, new ushort[] { 0 }, Module, Axis, Prop, "", High));
            WaitFor(() => _com.RemainingTotalAmount == 4);
            // On release, VER_RD is already done. The high SVPRM_RD must then overtake the three
            // MONITOR calls that were queued earlier.
            _gate.Set();
            await Task.WhenAll(lows);
            await high;
            await first;

            Assert.Equal(new[] { CMD.VER_RD, CMD.SVPRM_RD, CMD.MONITOR, CMD.MONITOR, CMD.MONITOR }, Commands());
        }

        [Fact]
        public async Task LoopingMonitor_RepeatsUntilRemoved()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));

            // A looping monitor returns its CommandSerialPort handle, which is the key
            // RemoveLoopCommand needs later.
            CommandSerialPort loop = _com.Monitor(MON_CODE.NONE, 1, new ushort[] { 16 }, true, Module, Axis, Prop, "", Low);
            WaitFor(() => Commands().Count >= 3);
            Assert.True(_com.RemoveLoopCommand(loop));
            // The first pause lets any repetition already in flight finish before the count is
            // taken; no growth over the next 200 ms shows the loop has stopped.
            Thread.Sleep(100);
            int count = Commands().Count;
            Thread.Sleep(200);

            Assert.Equal(count, Commands().Count);
            Assert.All(Commands(), c => Assert.Equal(CMD.MONITOR, c));
            Assert.Equal(0x400u, BitConverter.ToUInt32(_data[0].Reply, 16));
        }

        [Fact]
        public async Task BlockDataRead_HandsOverAllFramesOfTheBlockAtOnce()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));
            Assert.True(_com.TraceConfigure(1, 2, 300, OUT_MODE.有效, TRIG_BITMODE.DISABLE, 0, 0, TRIG_MODE.自动模式, 0, 0, 0,
                new ushort[2], new uint[2], Module, Axis, Prop, "", High));
            Assert.True(_com.TraceStart(START_CODE.START, Module, Axis, Prop, "", High));

            Assert.True(_com.BlockDataRead(BLOCK_CODE.TRACE, BLOCK_SUBCODE.NONE, Module, Axis, Prop, "", High));

            byte[] reply = _data.Last().Reply;
            var counts = new List<int>();
            // Walks the concatenated frames. Each step is the word count at offset 4 times 2, plus
            // 8 bytes; a count of 10 steps 28 bytes. The word at offset 12 of each frame is
            // collected, and the expected counts sum to 600.
            for (int i = 0; i < reply.Length; i += BitConverter.ToUInt16(reply, i + 4) * 2 + 8)
            { counts.Add(BitConverter.ToUInt16(reply, i + 12)); }
            Assert.Equal(new[] { 256, 256, 88 }, counts);
        }

        [Fact]
        public async Task SilentDrive_SetsIsTimeOut_AndRaisesErrorEvent()
        {
            // `_drive` is not started, so nothing answers on end B.
            Assert.True(await _com.Open(A));
            // A 100 ms timeout makes the unanswered read fail quickly.
            _com.SetReadTimeout(100);

            Assert.False(_com.VersionRead(Module, Axis, Prop, "", High));

            Assert.True(_com.IsTimeOut);
            Assert.Contains(RXSTATUS.无数据返回.ToString(), Assert.Single(_errors));
            // A timed-out command never reaches OnData.
            Assert.Empty(_data);
        }

        [Fact]
        public async Task ReplyWithACorruptedCrc_IsRefused()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));
            Assert.True(_com.VersionRead(Module, Axis, Prop, "", High));
            byte[] bad = (byte[])_data[0].Reply.Clone();
            // Flips every bit of one byte near the end of a good reply so that its CRC check
            // fails.
            bad[bad.Length - 4] ^= 0xFF;
            _drive.Dispose();
            using (var port = new SerialPort(B, 460800) { ReadTimeout = 2000 })
            {
                port.Open();
                var drive = Task.Run(() =>
                {
                    // Consumes the request before answering; the bad reply is sent whatever the
                    // request held.
                    port.Read(new byte[64], 0, 64);
                    port.Write(bad, 0, bad.Length);
                });

                Assert.False(_com.VersionRead(Module, Axis, Prop, "", High));
                await drive;
            }

            // Only the earlier good reply was handed over; the refused frame is not passed to
            // OnData.
            Assert.Single(_data);
            Assert.Contains(RXSTATUS.CRC错误.ToString(), Assert.Single(_errors));
            // A CRC failure is reported as an error, not as a timeout.
            Assert.False(_com.IsTimeOut);
        }
    }
}
