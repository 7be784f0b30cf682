using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The engine's queue and read timeout, met through the drive class's own calls as the windows make
    /// them, against the drive stand-in over a socat pseudo-terminal pair. The reply handler is the test's
    /// own (DorveDor's names WPF types); like DorveDor's, it drops replies for other axes than Axis.
    /// </summary>
    [Collection("COM")]
    public sealed class EngineQueueTests : DriveCable
    {
        private const CommunicationProtocol.CommandPriorityLevel High = CommunicationProtocol.CommandPriorityLevel.High;

        private readonly DorveDor _cdx = BareDrive.Create();
        /// <summary>
        /// Counted before the axis filter, so replies for any axis are included.
        /// </summary>
        private int _connects;
        private int _monitors;

        public EngineQueueTests() : base(DorveDor.COM)
        { }

        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            if (cmd == CMD.CONNECT)
            { Interlocked.Increment(ref _connects); }
            if (cmd == CMD.MONITOR)
            { Interlocked.Increment(ref _monitors); }
            // An other axis's reply returns without setting pending, so it never releases the call
            // waiting on this one.
            if (reply[2] != _cdx.Axis)
            { return; }
            base.OnData(cmd, request, reply, ref pending);
        }

        [Fact]
        public async Task WithTheTrialRunsHighReadLoopGoing_AMonitorCallIsServed()
        {
            _drive.Start(B);
            Assert.True(await _cdx.OpenCOM(A));
            // The high-priority read loop stays queued until it is removed at the end of the test.
            CommandSerialPort loop = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, 48, 0, true, "", High);   // as WinTryRun opens

            Task<CommandSerialPort> monitor = _cdx.Monitor(MON_CODE.NONE, 1, new ushort[] { 16 });

            // The two-second delay bounds the wait, so a monitor call starved by the loop fails
            // instead of hanging.
            Assert.Same(monitor, await Task.WhenAny(monitor, Task.Delay(2000)));
            Assert.True((await monitor).bResult);
            Assert.True(await _cdx.RemoveLoopCommand(loop));
        }

        [Fact]
        public async Task ACommandWithNoReplyHandler_Fails()
        {
            // With no handler, nothing sets bResult or signals the waiting call, so IDRead fails
            // even though the drive answers.
            _com.EventData -= OnData;
            _drive.Start(B);
            Assert.True(await _cdx.OpenCOM(A));

            Assert.False(await _cdx.IDRead());
            Assert.False(_com.IsTimeOut);   // the drive did answer
        }

        [Fact]
        public async Task BatchConnectOfThreeAxes_IsQuick_AndLeavesNoConnectRunning()
        {
            _drive.Start(B);
            Assert.True(await _cdx.OpenCOM(A));
            var sw = Stopwatch.StartNew();

            for (int i = 0; i < 3; i++)
            {
                // as Bat.xaml.cs's backup and restore connect each axis
                _cdx.Axis = i;
                _cdx.Prop = 7;
                Assert.True(await _cdx.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, true, "", High));
            }

            // All three connects must finish within one second; the 200 ms sleep then lets any
            // late reply arrive before the count, which must be exactly three.
            Assert.True(sw.ElapsedMilliseconds < 1000);
            Thread.Sleep(200);
            Assert.Equal(3, _connects);
        }

        [Fact]
        public async Task TheAlwaysRefreshedMonitors_LoopOnce_AndStartAgainAfterThePortReopens()
        {
            // A fresh queue, so the single-entry checks see only this test's loop.
            _cdx.LoopMonitorCmdList = new ConcurrentQueue<CommandSerialPort>();
            _cdx.Data.lstMonRefreshAlwaysNormalAddress = new List<int> { 9, 16, 19 };
            _drive.Start(B);
            Assert.True(await _cdx.OpenCOM(A));

            await _cdx.ReadRealTimeRefreshMonitorData();       // as Global.ThreadProc on each pass
            CommandSerialPort loop = Assert.Single(_cdx.LoopMonitorCmdList);
            for (int pass = 1; pass < 3; pass++)
            {
                await _cdx.ReadRealTimeRefreshMonitorData();
            }
            // Further passes reuse the one queued loop instead of adding another.
            Assert.Same(loop, Assert.Single(_cdx.LoopMonitorCmdList));
            await _com.Close(false);
            Assert.True(await _cdx.OpenCOM(A));
            await _cdx.ReadRealTimeRefreshMonitorData();
            int before = _monitors;
            Thread.Sleep(100);

            // More than three monitor replies in 100 ms shows the loop runs again after the port
            // reopens.
            Assert.True(_monitors > before + 3);
            Assert.Single(_cdx.LoopMonitorCmdList);
            await _cdx.StopRealTimeRefreshMonitorData();
            // Lets replies already in flight arrive before the count is taken, which must then
            // stay unchanged.
            Thread.Sleep(50);
            before = _monitors;
            Thread.Sleep(100);
            Assert.Equal(before, _monitors);
        }

        [Fact]
        public async Task OpeningThePort_AppliesTheReadTimeoutOfTheSettings()
        {
            int saved = GlobalToolKit.SysConfig.ReadTimeOut;
            // OpenCOM reads this setting, so it is restored right after the port opens; the read
            // below must still take about 2000 ms.
            GlobalToolKit.SysConfig.ReadTimeOut = 2000;
            try
            {
                Assert.True(await _cdx.OpenCOM(A));   // no drive on the cable
            }
            finally
            {
                GlobalToolKit.SysConfig.ReadTimeOut = saved;
            }
            var sw = Stopwatch.StartNew();

            Assert.False(await _cdx.VersionRead());

            Assert.InRange(sw.ElapsedMilliseconds, 1900, 3000);
            Assert.True(_com.IsTimeOut);
        }
    }
}
