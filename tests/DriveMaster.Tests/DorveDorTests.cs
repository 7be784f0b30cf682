using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster.Tests
{
    /// <summary>
    /// DorveDor's constructor opens the parameter databases and its base class takes the WPF
    /// dispatcher, so these tests build the drive object bare and give it only the data a job reads.
    /// </summary>
    public static class BareDrive
    {
        public static DorveDor Create()
        {
            var dd = (DorveDor)RuntimeHelpers.GetUninitializedObject(typeof(DorveDor));
            dd.Data = (DorveDorData)RuntimeHelpers.GetUninitializedObject(typeof(DorveDorData));
            dd.Data.Mon = new List<MonitorData>();
            dd.Data.Svr = new List<ServoParameter>();
            dd.Data.FailureTrace = new TraceFault(16);
            dd.failtTraceConfig = new FaultTraceConfig();
            return dd;
        }
    }

    public class DorveDorTests
    {
        [Fact]
        public void FaultTraceBlock_IsSplitIntoTheChannelsTheSaverReads()
        {
            var dd = BareDrive.Create();
            var mon = new MonitorData { DataType = "INT16" };
            mon.ValueFactor.Add(0.1);
            dd.Data.Mon.Add(mon);                                   // channels 2..15 show monitor 0
            dd.failtTraceConfig.ChannelDataLen = 4;
            dd.failtTraceConfig.Channels[3].IsPDO = true;
            dd.failtTraceConfig.Channels[3].PdoDataType = "INT32";
            for (int ch = 0; ch < 16; ch++)
            {
                for (int j = 0; j < 4; j++)
                { dd.Data.FailureTrace.OriginalValue.Add(ch == 0 ? 0x00020001 + j : ch == 1 ? int.MinValue + j : -1 - j); }
            }
            dd.Data.FailureTrace.OriginalValue.AddRange(Enumerable.Range(100, 13));

            Assert.True(dd.ConvFailtTraceData());

            var cv = dd.Data.FailureTrace.ChannelValue;
            Assert.Equal(new double[] { 1, 2, 3, 4 }, cv[0]);            // control word: low half
            Assert.Equal(new double[] { 2, 2, 2, 2 }, cv[1]);            // status word: high half
            Assert.Equal(2147483649.0, cv[2][1]);                        // internal IO, unsigned
            Assert.Equal(-0.2, cv[3][1], 9);                             // monitor INT16 times its unit factor
            Assert.Equal(-2.0, cv[4][1]);                                // PDO INT32
            Assert.Equal(Enumerable.Range(100, 13).Select(v => (double)v), cv[17]);
        }

        [Fact]
        public void FaultTraceBlock_WithoutItsNonRealTimeWords_IsRefused()
        {
            var dd = BareDrive.Create();
            dd.Data.FailureTrace.OriginalValue.AddRange(new int[16 * 1024]);

            Assert.False(dd.ConvFailtTraceData());
            Assert.All(dd.Data.FailureTrace.ChannelValue, c => Assert.Empty(c));
        }

        [Theory]
        [InlineData((int)DEBUG_TYPE.INT16, -2.0, 0xFFFEul)]              // xunit drops the rows of a DriveMaster enum parameter
        [InlineData((int)DEBUG_TYPE.INT32, -5.0, 0xFFFFFFFBul)]
        [InlineData((int)DEBUG_TYPE.IQ15, -1.0, 0xFFFF8000ul)]
        [InlineData((int)DEBUG_TYPE.FLOAT32, 1.5, 0x3FC00000ul)]
        public void DebugData_IsReadAsSignedFloatAndIqValues(int type, double value, ulong raw)
        {
            string format = "";
            Assert.Equal(value, DorveDor.DebugDataToValue((DEBUG_TYPE)type, 4, raw, ref format));
            Assert.Equal((DEBUG_TYPE)type >= DEBUG_TYPE.FLOAT32, format.Contains('.'));
        }

        /// <summary>
        /// Database.ServoParam_Export and ServoParam_Import name MessageBox and cannot run here, nor can the
        /// SQLite file between them; beneath the import's check (IsCheck, from the import window) runs the
        /// comparison of the file's product type with the drive's.
        /// </summary>
        [Fact]
        public void ServoParamFileImport_ComparesTheModelUpToTheCustomCodesThreeCharacters()
        {
            MethodInfo model = typeof(global::DorveDor.Database).GetMethod("ProductModel", BindingFlags.NonPublic | BindingFlags.Static);
            string Model(string type) => (string)model.Invoke(null, new object[] { type });

            Assert.Equal(Model("CDRD-1A05-220-A11-C00"), Model("CDRD-1A05-220-A11-C0012\0"));
            Assert.NotEqual(Model("CDRD-1A05-220-A11-C00"), Model("CDRD-1A10-220-A11-C00"));
        }
    }

    /// <summary>
    /// The whole-table read against the drive stand-in over a socat pseudo-terminal pair. The
    /// reply handler is the test's own: DorveDor's handler names WPF types.
    /// </summary>
    [Collection("COM")]
    public sealed class DorveDorCableTests : DriveCable
    {
        private readonly List<ushort[]> _batches = new List<ushort[]>();
        private bool _secondBatchFails;

        public DorveDorCableTests()
        {
            _dd.Data.Svr.AddRange(new ServoParameter[40]);
        }

        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            if (cmd != CMD.SVPRM_RD)
            { return; }
            var para = (object[])request;
            var addrs = ((ushort[])para[2]).Take((int)para[1]).ToArray();
            lock (_batches)
            { _batches.Add(addrs); }
            pending.bResult = !(_secondBatchFails && addrs[0] == 16);
            pending.AutoEvent.Set();
        }

        [Fact]
        public async Task ReadAllServoParameter_ReadsEveryAddressInBatchesOf16()
        {
            Assert.True(await _dd.OpenCOM(A));

            Assert.True(await _dd.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO));

            Assert.Equal(new[] { 16, 16, 8 }, _batches.Select(b => b.Length));
            Assert.Equal(Enumerable.Range(0, 40).Select(i => (ushort)i), _batches.SelectMany(b => b));
        }

        [Fact]
        public async Task ReadAllServoParameter_TriesAFailingBatchThreeTimes_AndReportsIt()
        {
            _secondBatchFails = true;
            Assert.True(await _dd.OpenCOM(A));

            Assert.False(await _dd.ReadAllServoParameter(PRM_RD_CODE.STD_ALLINFO));

            Assert.Equal(new ushort[] { 0, 16, 16, 16, 32 }, _batches.Select(b => b[0]));
        }
    }
}
