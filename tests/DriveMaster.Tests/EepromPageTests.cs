using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The EEPROM window's page read and its word write on Enter: EepromReadOrWrite through the engine against
    /// the drive stand-in, the reply taken apart with the placeholders DorveDor's handler gives it (status, 0, 32 words).
    /// The handler itself names WPF types, so the test's own handler does the same parse.
    /// </summary>
    [Collection("COM")]
    public sealed class EepromPageTests : DriveCable
    {
        private List<object> _page;

        public EepromPageTests() : base(new CommunicationProtocol())
        { }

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
        public async Task ReadPage_GivesTheThirtyTwoWordsAtTheAddress_AndPastTheEndIsRefused()
        {
            for (int i = 0; i < 64; i++)
            { _drive.Eeprom[i] = (ushort)(0x1000 + i); }
            _drive.Start(B);
            Assert.True(await _com.Open(A));

            Assert.True(_com.EepromReadOrWrite(EVM_CODE.READ_PAGE, 32, 0, 0, 0, 1, 0, "", CommunicationProtocol.CommandPriorityLevel.High));
            Assert.Equal(Enumerable.Range(0x1020, 32).Select(v => (ushort)v), _page.Skip(2).Cast<ushort>());

            Assert.False(_com.EepromReadOrWrite(EVM_CODE.READ_PAGE, (ushort)_drive.Eeprom.Length, 0, 0, 0, 1, 0, "", CommunicationProtocol.CommandPriorityLevel.High));
        }

        [Fact]
        public async Task WriteWord_AtACellsAddress_IsInThePageReadAgain()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));

            // page 1, column 10 (bytes 20..21): word address 32 + 10, as the window's Enter sends it
            Assert.True(_com.EepromReadOrWrite(EVM_CODE.WRITE_WORD, 32 + 10, 0xBEEF, 0, 0, 1, 0, "", CommunicationProtocol.CommandPriorityLevel.High));
            Assert.True(_com.EepromReadOrWrite(EVM_CODE.READ_PAGE, 32, 0, 0, 0, 1, 0, "", CommunicationProtocol.CommandPriorityLevel.High));

            Assert.Equal((ushort)0xBEEF, _page[2 + 10]);
            Assert.Equal(31, _page.Skip(2).Count(v => (ushort)v == 0));
        }
    }
}
