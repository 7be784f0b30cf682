using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The holding-brake, fault-trace and mechanical-analysis windows' requests, sent through the drive
    /// class as the windows send them, to the drive stand-in over a socat pseudo-terminal pair. The reply
    /// handler is the test's own (DorveDor's names WPF types); it takes the request and the reply apart
    /// as DorveDor.Replies.cs does for these commands, and keeps the others raw.
    /// </summary>
    [Collection("COM")]
    public sealed class WindowJobsCableTests : DriveCable
    {
        /// <summary>
        /// A shorthand for the priority passed to FaultTraceConfiguer.
        /// </summary>
        private const CommunicationProtocol.CommandPriorityLevel High = CommunicationProtocol.CommandPriorityLevel.High;


        public WindowJobsCableTests()
        {
            Assert.True(_dd.OpenCOM(A).Result);
        }

        /// <summary>
        /// The shape arguments are the placeholders and set the type and order of the values read
        /// after the 12-byte header. For example, Parse(reply, (ushort)0, (ushort)0) returns the
        /// status word and the word after it.
        /// </summary>
        private static List<object> Parse(byte[] reply, params object[] shape)
        {
            var list = shape.ToList();
            ListConvert.BytesToList(reply, ref list, 12);
            return list;
        }

        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            switch (cmd)
            {
                case CMD.TRIAL_RUN:
                    var trial = (object[])request;
                    Assert.IsType<TRIAL_RUN_RW>(trial[0]);
                    // The test passes a TRIAL_RUN_WORD, so this check ensures that _dd hands it on
                    // as a plain int.
                    Assert.IsType<int>(trial[1]);
                    // A TRIAL_RUN reply starts with a uint status, and zero means success.
                    pending.bResult = (uint)Parse(reply, (uint)0)[0] == 0;
                    break;
                case CMD.DO_CTRL:
                    pending.bResult = (ushort)Parse(reply, (ushort)0, (ushort)0)[0] == 0;
                    break;
                case CMD.FAULT_TRACE_CONFIGURE:
                    var cfg = (object[])request;
                    var rw = (CFG_RW)cfg[0];
                    Assert.IsType<ushort>(cfg[1]);
                    // Sixteen ushort words are always parsed. A READ hands them back as the
                    // configuration; a WRITE hands back the channel array it sent, cfg[2]. bResult
                    // is true in both cases.
                    var words = Parse(reply, Enumerable.Repeat((object)(ushort)0, 16).ToArray());
                    pending.Tag = rw == CFG_RW.READ ? words.Select(w => (ushort)w).ToArray() : (ushort[])cfg[2];
                    pending.bResult = true;
                    break;
                case CMD.MECH_ANALYSIS_PARA_WR:
                    pending.bResult = (ushort)Parse(reply, (ushort)0, (ushort)0)[0] == 0;
                    break;
                case CMD.MECH_ANALYSIS_PARA_RD:
                    var ps = (List<MechAnalysisParam>)request;
                    // Two ushort words, then one uint per requested parameter. If the status in
                    // values[0] is nonzero, the loop does not run and EquipmentValue is left
                    // unchanged.
                    var values = Parse(reply, new object[] { (ushort)0, (ushort)0 }.Concat(ps.Select(p => (object)(uint)0)).ToArray());
                    pending.bResult = (ushort)values[0] == 0;
                    for (int i = 0; pending.bResult && i < ps.Count; i++)
                    { ps[i].EquipmentValue = (uint)values[2 + i]; }
                    pending.Tag = ps;
                    break;
                case CMD.MECH_ANALYSIS_DATA_RD:
                    var data = (float[])request;
                    // The caller's own array is filled in place and returned as Tag, which is why
                    // the test can use Assert.Same.
                    var floats = Parse(reply, new object[] { (ushort)0, (ushort)0 }.Concat(data.Select(f => (object)0f)).ToArray());
                    pending.bResult = (ushort)floats[0] == 0;
                    for (int i = 0; pending.bResult && i < data.Length; i++)
                    { data[i] = (float)floats[2 + i]; }
                    pending.Tag = data;
                    break;
                default:
                    // return skips the Set below, so the base handler is left to complete these
                    // commands.
                    base.OnData(cmd, request, reply, ref pending);
                    return;
            }
            pending.AutoEvent.Set();
        }

        [Fact]
        public async Task HoldingBrake_OpenServoOnAndManualRelease_ReachTheDrive()
        {
            // WinBandbrake: on open mode 6, then servo ON (execution 1), then the manual release button
            Assert.True((await _dd.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_MODE, 1, 6)).bResult);
            Assert.True((await _dd.TrialRun(TRIAL_RUN_RW.WRITE, TRIAL_RUN_WORD.TRIAL_RUN_EXECUTION, 1, 1)).bResult);
            Assert.True(await _dd.DO_CTRL(DO_SEL_MOTOR_BRAKE.RELEASE));

            Assert.Equal(6, _drive.TrialRun[TRIAL_RUN_WORD.TRIAL_RUN_MODE]);
            Assert.Equal(1, _drive.TrialRun[TRIAL_RUN_WORD.TRIAL_RUN_EXECUTION]);
            // The first digital output holds the enum's ushort value.
            Assert.Equal((ushort)DO_SEL_MOTOR_BRAKE.RELEASE, _drive.DigitalOutputs[0]);

            Assert.True(await _dd.DO_CTRL(DO_SEL_MOTOR_BRAKE.BRAKE));
            Assert.Equal((ushort)DO_SEL_MOTOR_BRAKE.BRAKE, _drive.DigitalOutputs[0]);
        }

        [Fact]
        public async Task FaultTrace_ConfigurationIsReadBackInTheWindowsLayout_AndARaisedFaultsBlockHoldsTheConfiguredMonitor()
        {
            // There are 14 channels: index 0 is monitor 4, index 3 is 0x6005, and every other
            // index i is 10 + i.
            ushort[] chans = Enumerable.Range(0, 14).Select(i => (ushort)(i == 0 ? 4 : i == 3 ? 0x6005 : 10 + i)).ToArray();   // channel 2: bus voltage
            // 5 is the sample time, which comes back as word 1 of the read.
            object[] written = await _dd.FaultTraceConfiguer(CFG_RW.WRITE, 5, chans, new uint[14], "", High);
            Assert.True((bool)written[0]);

            // WinFaultTrace.ReadConfig: [0] status, [1] sample time, [2..15] channels 2..15
            object[] read = await _dd.FaultTraceConfiguer(CFG_RW.READ, 2, new ushort[16], new uint[14], "", High);
            Assert.True((bool)read[0]);
            var cfg = (ushort[])read[1];
            // The read layout is 16 words: status 0, sample time 5, then the 14 channels.
            Assert.Equal(new ushort[] { 0, 5 }.Concat(chans), cfg);

            // Monitor 4 is the first configured channel, written into the window's channel 2. So
            // its samples start at word 2 * 1024, and sample 100 must hold 312.
            _drive.Monitor[4] = 312;
            _drive.RaiseFault(4);                                          // as typed at the stand-in's console

            // WinFaultTrace waits for "stored" on monitor 16, then reads the block
            await _dd.Monitor(MON_CODE.NONE, 1, new ushort[] { 16 });
            Assert.Equal(Monitor_SysInterSta.FAULTSAVE.故障数据记录存储完毕, new Monitor_SysInterSta { Value = BitConverter.ToUInt32(_replies[CMD.MONITOR], 16) }.FaultSave);
            Assert.True(await _dd.BlockDataRead(BLOCK_CODE.FAULT, BLOCK_SUBCODE.NONE));
            uint[] block = SplitBlock(_replies[CMD.BLOCK_DATA_READ]);
            // 16 channels of 1024 samples each, followed by 13 more words.
            Assert.Equal(16 * 1024 + 13, block.Length);
            Assert.Equal(312u, block[2 * 1024 + 100]);
            // The words after the samples start at 16 * 1024. Group g's fault word is at 16 * 1024
            // + 1 + g, and fault 4 is bit 4 of group 3.
            Assert.Equal(1u << 4, block[16 * 1024 + 1 + 3]);             // fault 4 (overload) flagged in its group 3
        }

        [Fact]
        public async Task MechanicalAnalysis_ParameterAndDataBlock_ComeBackAsTheDialogReadsThem()
        {
            // Writes 300 to parameter 7 as UINT32; the read below uses a new object, so its value
            // can only come from the drive.
            var amplitude = new MechAnalysisParam { Num = 7, DataType = "UINT32", LocalValue = 300 };
            Assert.True(await _dd.WriteAnalyzeParam(amplitude));

            var read = await _dd.ReadAnalyzeParam(new List<MechAnalysisParam> { new MechAnalysisParam { Num = 7, DataType = "UINT32" } });
            Assert.Equal(300u, read.Single().EquipmentValue);

            // the dialog reads blocks of 256 excitation (type 0) and response (type 1) floats into its buffer
            var block = new float[256];
            Assert.Same(block, await _dd.ReadAnalyzeData(1, 2, block));
            Assert.Equal(Enumerable.Range(0, 256).Select(i => 1000f + 2 * 256 + i), block);   // the stand-in's type * 1000 + block * 256 + i
        }
    }
}
