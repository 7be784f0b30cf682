using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The data-trace job as the trace window drives it (configure, start, poll the system status
    /// for "trace stored", read the block) and the CANopen PDO lists, against the drive stand-in.
    /// DataTraceConfig and DorveDor's reply handler name WPF types, so the test configures through
    /// the plain overload, answers the replies itself and splits the block with DorveDor's own
    /// private splitter. ConvTraceData cannot run here: its channels (DataTraceConfig.ChannelParameter)
    /// hold a System.Windows.Visibility field. Beneath it, the block's layout is checked here, and the
    /// scaling it shares with the fault trace (MonRawToValue, IntToMonValue) and DebugDataToValue in
    /// DorveDorTests.
    /// </summary>
    [Collection("COM")]
    public sealed class TraceAndPdoTests : DriveCable
    {
        [Fact]
        public async Task StartedTrace_IsReportedStored_AndItsBlockComesChannelAfterChannel()
        {
            Assert.True(await _dd.OpenCOM(A));
            Assert.True(await _dd.TraceConfigure(1, 3, 1024, OUT_MODE.有效, TRIG_BITMODE.DISABLE, 0, 0, TRIG_MODE.自动模式, 0, 0, 0,
                new ushort[3], new uint[3]));
            Assert.True(await _dd.TraceStart(START_CODE.START));

            await _dd.Monitor(MON_CODE.NONE, 1, new ushort[] { 16 });
            var sysInter = new Monitor_SysInterSta { Value = BitConverter.ToUInt32(_replies[CMD.MONITOR], 16) };
            Assert.Equal(Monitor_SysInterSta.TRACESAVE.数据跟踪存储完成, sysInter.TraceSave);

            Assert.True(await _dd.BlockDataRead(BLOCK_CODE.TRACE, BLOCK_SUBCODE.NONE));
            uint[] words = SplitBlock(_replies[CMD.BLOCK_DATA_READ]);
            Assert.Equal(3 * 1024, words.Length);
            Assert.Equal(2000u + 5, words[2 * 1024 + 5]);               // ConvTraceData reads channel i, sample j at i * len + j
            // a reply cut off after a frame's CRC, or ending in a bare header, keeps the whole frames before it
            uint[] cut = SplitBlock(_replies[CMD.BLOCK_DATA_READ][..^2]);
            Assert.True(cut.Length < words.Length);
            Assert.Equal(words.Take(cut.Length), cut);
            Assert.Equal(words, SplitBlock([.. _replies[CMD.BLOCK_DATA_READ], 0xAB, 0xAB, 0x01]));

            // a trigger level beyond int's range (a UINT32 channel's), read at the drive's end (word 8 of the data, byte
            // 24 of the frame) and answered with the stand-in's earlier reply
            _drive.Dispose();
            using (var port = new SerialPort(B, 460800) { ReadTimeout = 2000 })
            {
                port.Open();
                var request = new byte[64];
                var drive = Task.Run(() =>
                {
                    for (int n = 0; n < 28; n += port.Read(request, n, 64 - n))
                    { }
                    port.Write(_replies[CMD.TRACE_CONFIGURE], 0, _replies[CMD.TRACE_CONFIGURE].Length);
                });
                Assert.True(await _dd.TraceConfigure(1, 3, 1024, OUT_MODE.有效, TRIG_BITMODE.DISABLE, 0, 0, TRIG_MODE.自动模式, 3000000000, 0, 0,
                    new ushort[3], new uint[3]));
                await drive;
                Assert.Equal(3000000000u, BitConverter.ToUInt32(request, 24));
            }
        }

        [Fact]
        public async Task CanopenPdoLists_ReadTheRxAndTxMappings_ThenTheMappedValues()
        {
            Assert.True(await _dd.OpenCOM(A));
            var words = new List<uint>();
            foreach (OBJ_TYPE type in new[] { OBJ_TYPE.READ_PDO_INDEX, OBJ_TYPE.READ_MON_VAL })
            {
                foreach (OBJ_READ kind in new[] { OBJ_READ.RXPDO, OBJ_READ.TXPDO })
                {
                    Assert.True(await _dd.PDO_ObjectRead(15, kind, type, new uint[18]));
                    words.Add(BitConverter.ToUInt32(_replies[CMD.PDO_OBJ_RD], 12));   // first mapping entry
                }
            }

            // ReadPdoInfo: index in the high half, subindex and size below; RxPDO 0x6040 control word, TxPDO 0x6041 status word
            Assert.Equal(new uint[] { 0x60400010, 0x60410010, 0, 0x0250 }, words);
        }
    }
}
