using System;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The error-compensation table, called as its window calls it, against the drive stand-in over
    /// a socat pseudo-terminal pair. The reply handler is the test's own (DorveDor's names WPF
    /// types); it hands over what DorveDor's hands over.
    /// </summary>
    [Collection("COM")]
    public sealed class ErrorCompensationTests : DriveCable
    {
        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            bool ok = BitConverter.ToUInt16(reply, 12) == 0;
            switch (cmd)
            {
                case CMD.ERRTABLE_PARA_RD:
                    pending.Tag = BitConverter.ToUInt32(reply, 16);
                    break;
                case CMD.ERRTABLE_DATA_RD:
                    var table = (float[])((object[])request)[1];
                    for (int i = 0; i < table.Length; i++)
                    { table[i] = BitConverter.ToSingle(reply, 16 + i * 4); }
                    break;
            }
            pending.bResult = ok;
            pending.AutoEvent.Set();
        }

        /// <summary>
        /// DorveDor.WriteErrTablePara passes its dynamic value on to this; the runtime binder it
        /// needs loads DorveDor's WPF-typed members, so the test calls the engine directly.
        /// </summary>
        private static bool Para(ERRTABLE_WR_SEL sel, object value)
        {
            return DorveDor.COM.WriteErrTablePara(sel, value, 0, 0, 0);
        }

        [Fact]
        public async Task ErrTable_WrittenInTheWindowsOrder_IsReadBack()
        {
            Assert.True(await _dd.OpenCOM(A));

            Assert.True(_dd.WriteErrTableData(new ushort[] { 0, 1, 65535 }, new[] { 1.5f, -2f, 0f }));
            Assert.True(Para(ERRTABLE_WR_SEL.WRITE_PROTECTED, 1));
            Assert.True(Para(ERRTABLE_WR_SEL.POINT_INTERVAL, 2.5f));
            Assert.True(Para(ERRTABLE_WR_SEL.SAMPLING_COUNT, 2));
            Assert.True(Para(ERRTABLE_WR_SEL.WRITE_PROTECTED, 0));

            var values = new float[2];
            Assert.True(_dd.ReadErrTableData(new ushort[] { 0, 1 }, values));
            Assert.Equal(new[] { 1.5f, -2f }, values);
            Assert.True(_dd.ReadErrTablePara(ERRTABLE_WR_SEL.POINT_INTERVAL, out object interval));
            Assert.Equal(BitConverter.SingleToUInt32Bits(2.5f), interval);
        }
    }
}
