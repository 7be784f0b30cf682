using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The EEPROM window's word write on Enter and its page read: EepromReadOrWrite through the drive class against
    /// the drive stand-in, the reply taken apart with the placeholders DorveDor's handler gives it (status, 0, 32 words).
    /// The handler itself names WPF types, so the test's own handler does the same parse.
    /// </summary>
    [Collection("COM")]
    public sealed class EepromPageTests : DriveCable
    {
        private List<object> _page;

        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            var rspPara = new List<object> { (ushort)0, (ushort)0 };
            rspPara.AddRange(Enumerable.Repeat<object>((ushort)0, 32));
            ListConvert.BytesToList(reply, ref rspPara, 12);
            _page = rspPara;
            pending.bResult = (ushort)rspPara[0] == 0;
            pending.AutoEvent.Set();
        }

        [Fact]
        public async Task WriteWord_AtACellsAddress_IsInThePageReadAgain()
        {
            Assert.True(await _dd.OpenCOM(A));

            // page 1, column 10 (bytes 20..21): word address 32 + 10, then the page at 32, as the window's Enter sends them
            Assert.True(await _dd.EepromReadOrWrite(EVM_CODE.WRITE_WORD, 32 + 10, 0xBEEF));
            Assert.True(await _dd.EepromReadOrWrite(EVM_CODE.READ_PAGE, 32));

            Assert.Equal((ushort)0xBEEF, _page[2 + 10]);
            Assert.Equal(31, _page.Skip(2).Count(v => (ushort)v == 0));
        }
    }
}
