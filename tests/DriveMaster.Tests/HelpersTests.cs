/*
 * Checks three shared helpers: GetStringValue's parsing of hex and decimal text,
 * ListConvert.BytesToList's filling of typed placeholders from a reply, and GlobalToolKit's config
 * save-and-load round trip, including the defaults it returns once the file is gone. The config
 * test writes the shared GlobalToolKit.SysConfig and its file, so it ends by putting the loaded
 * defaults back into SysConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DriveMaster;
using Xunit;

namespace DriveMaster.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// In the first row the text carries a "0x" prefix with radix 10 and must still give 26, so
        /// the prefix alone has to select hex there.
        /// </summary>
        [Theory]
        [InlineData("0x1A", 10, 26)]          // the debug window passes "0x" + text with radix 10
        [InlineData("1A", 16, 26)]
        [InlineData("-12.5", 10, -12.5)]
        public void GetStringValue_ReadsHexAndDecimal(string text, int radix, double expected)
        {
            Assert.Equal(expected, text.GetStringValue(radix));
        }

        /// <summary>
        /// Each row is text the parser must reject; ThrowsAny passes for any exception type, not
        /// one particular type.
        /// </summary>
        [Theory]
        [InlineData("12ab", 10)]
        [InlineData("0xZZ", 10)]
        [InlineData("12", 2)]
        public void GetStringValue_BadTextThrows(string text, int radix)
        {
            Assert.ThrowsAny<Exception>(() => ExFunctions.GetStringValue(text, radix));
        }

        [Fact]
        public void BytesToList_FillsEachPlaceholderKeepingItsType()
        {
            // BytesToList is given offset 12, so these 12 zero bytes are skipped and the first
            // placeholder reads from byte 12.
            var data = new List<byte>(new byte[12]);                          // reply header
            data.AddRange(BitConverter.GetBytes((ushort)0x1234));
            data.AddRange(BitConverter.GetBytes(0xA1B2C3D4u));
            data.AddRange(BitConverter.GetBytes(-5));
            data.AddRange(BitConverter.GetBytes(1.5f));
            data.AddRange(BitConverter.GetBytes(0x0102030405060708ul));
            data.AddRange(new byte[] { (byte)'C', (byte)'D', 0, 0 });
            data.AddRange(new byte[] { 0x11, 0x22, 0x55, 0x55 });              // CRC and tail
            // Each placeholder's runtime type decides how many bytes it takes and how they are
            // decoded: ushort 2, uint 4, int 4, float 4, ulong 8, and the four-character string 4.
            // The last uint lines up with the CRC and tail bytes.
            var list = new List<object> { (ushort)0, (uint)0, 0, 0f, 0ul, new string(' ', 4), (uint)0 };

            ListConvert.BytesToList(data.ToArray(), ref list, 12);

            // Only six entries are expected: the seventh placeholder, which falls on the CRC and
            // tail, must be dropped, and the string keeps its two NUL bytes.
            Assert.Equal(new object[] { (ushort)0x1234, 0xA1B2C3D4u, -5, 1.5f, 0x0102030405060708ul, "CD\0\0" }, list.ToArray());
        }

        [Fact]
        public void SysConfig_IsSavedAndLoadedAgain_AndDefaultsWhenTheFileIsDeleted()
        {
            // Three fields of different kinds are set, so the reload checks an integer, a
            // fractional and a hex-valued field.
            GlobalToolKit.SysConfig.VolumeUpLimitLog = 2048;
            GlobalToolKit.SysConfig.WindowLeft = 12.5;
            GlobalToolKit.SysConfig.SelectedInternalSystemIO = 0x30;
            GlobalToolKit.SaveConfig();

            var loaded = GlobalToolKit.LoadConfig();
            Assert.Equal(2048, loaded.VolumeUpLimitLog);
            Assert.Equal(12.5, loaded.WindowLeft);
            Assert.Equal(0x30u, loaded.SelectedInternalSystemIO);

            // The connect window deletes the file when the port fails to open.
            File.Delete(GlobalToolKit.SYSTEMCONFIG_PATH);
            loaded = GlobalToolKit.LoadConfig();
            // With no file, LoadConfig must return the defaults: baud 460800, write timeout 3000
            // and read timeout 7000.
            Assert.Equal(new[] { 460800, 3000, 7000 }, new[] { loaded.BaudRate, loaded.WriteTimeout, loaded.ReadTimeOut });
            // Restores the shared SysConfig to the defaults, so later tests don't start from this
            // test's values.
            GlobalToolKit.SysConfig = loaded;
        }
    }
}
