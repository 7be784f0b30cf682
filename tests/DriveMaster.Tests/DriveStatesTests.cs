using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;
using static DorveDor.Property;

namespace DriveMaster.Tests
{
    /// <summary>
    /// The shipped authority and drive tables, and what the windows send and read back through the drive class,
    /// against the drive stand-in over a socat pseudo-terminal pair. DorveDor's reply handler names WPF types,
    /// so the replies are kept raw (status word at byte 12) and read here as the handler lays them out.
    /// </summary>
    [Collection("COM")]
    public sealed class DriveStatesTests : DriveCable
    {
        public DriveStatesTests()
        {
            Assert.True(_dd.OpenCOM(A).Result);
        }

        /// <summary>The i-th 32-bit value after the reply's status word (at byte 12 + 4 + 4i).</summary>
        private uint U32(CMD cmd, int i)
        {
            return BitConverter.ToUInt32(_replies[cmd], 16 + 4 * i);
        }

        private ushort Status(CMD cmd)
        {
            return BitConverter.ToUInt16(_replies[cmd], 12);
        }

        private async Task<uint> Mon(ushort num)
        {
            await _dd.Monitor(MON_CODE.NONE, 1, new[] { num });
            return U32(CMD.MONITOR, 0);
        }

        [Fact]
        public void Authority_TheOrdinaryUserReachesEveryJob_IdSetStaysAboveRD_AndFirmwareUpgradesRunOffline()
        {
            // UserAuthority reads Online_<user type> and Offline_<user type>; the sign-in stand-in signs in type 0
            var rows = Rows("cmds", "SELECT Name, Online_0, Online_9, Online_10, Offline_0 FROM WinMain UNION ALL " +
                                    "SELECT Name, Online_0, Online_9, Online_10, Offline_0 FROM WinServoParam");
            Assert.All(rows.Where(r => (string)r[0] != "mnuIDset"), r => Assert.Equal("允许", r[1]));
            Assert.Equal(new object[] { "mnuIDset", "隐藏", "隐藏", "允许" }, rows.Single(r => (string)r[0] == "mnuIDset").Take(4));
            Assert.All(rows.Where(r => ((string)r[0]).EndsWith("FirmwareUpgrade")), r => Assert.Equal("允许", r[4]));
        }

        [Fact]
        public void ShippedData_FaultGroupsAreTheConfigWindowsFour_AndTheDefaultMonitorGroupHasRows()
        {
            // WinErrCfg offers groups 0..3; MainWindow opens the monitor tab on 常用 (MON_GROUP 15)
            Assert.All(Rows("CDRD_E_cn_B0300", "SELECT \"Group\" FROM \"V1.0.0.0_Enum_Error\""), r => Assert.InRange((long)r[0], 0, 3));
            Assert.NotEmpty(Rows("CDRD_E_cn_B0300", $"SELECT Num FROM \"V1.0.0.0_Prop_Monitor\" WHERE \"Group\" = {(int)MON_GROUP.常用}"));
        }

        [Fact]
        public async Task ModelCode_HasTheShapeTheEncoderAndIdWindowsParse_WithPartsFromTheShippedOptionLists()
        {
            Assert.True(await _dd.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT));
            string[] part = Encoding.ASCII.GetString(_replies[CMD.CONNECT], 16, 32).TrimEnd('\0').Split('-');

            // winidset ConverToArrayCDRD / WinEncoder.ConverToArray: the fourth part is 2 + 1 characters
            Assert.Equal(3, part[3].Length);
            string options = string.Join("\n", Rows("CDRD_E_cn_B0300", "SELECT * FROM \"V1.0.0.0_Prop_DevTypeCDRD\"").Single().Cast<string>());
            foreach (string key in new[] { part[0], part[1], part[2], part[3].Substring(0, 2), part[3].Substring(2, 1), part[4] })
            { Assert.Contains("\n" + key + ":", "\n" + options); }
            Assert.Contains(Rows("CDRD_E_cn_B0300", "SELECT Series, DevEncoder1 FROM \"V1.0.0.0_Prop_EncoderCtrl\""),
                r => (string)r[0] == part[0] && (string)r[1] == part[3].Substring(2, 1));
        }

        [Fact]
        public async Task EncoderWindow_ACapabilityRowHoldsTheByteChoicesOfTheDrivesEncoderParameters()
        {
            // WinEncoder.RefreshData: CheckByteDesc returns the hex part of the "<hex>-<text>" line of byte 1 that equals
            // the drive's byte 1 of 17 and 18; a CDRD row must carry them (0xFF: the encoder is not compared)
            await _dd.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 2, new ushort[] { 17, 18 });
            var desc = Rows("CDRD_E_cn_B0300", "SELECT Byte1 FROM \"V1.0.0.0_Prop_SvrPrm\" WHERE Addr IN (17, 18) ORDER BY Addr");
            string[] s = Enumerable.Range(0, 2).Select(i => ((string)desc[i][0]).Split('\n').Skip(1).Select(l => l.Split('-'))
                .Single(p => p.Length == 2 && Convert.ToByte(p[0], 16) == (U32(CMD.SVPRM_RD, i) >> 8 & 0xFF))[0]).ToArray();
            Assert.Contains(Rows("CDRD_E_cn_B0300", "SELECT IndexEncoder1, IndexEncoder2 FROM \"V1.0.0.0_Prop_EncoderCtrl\" WHERE Series = 'CDRD'"),
                r => (string)r[0] == s[0] && ((string)r[1] == s[1] || (string)r[1] == "0xFF"));
        }

        [Fact]
        public async Task RotorAngle_TheCurrentWrittenToWord2_IsReadBackByIndexAndLength()
        {
            // WinRotorAngle btnStartCommon writes 2# = current; its timer reads the words by index and length
            Assert.True((await _dd.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, 2, 1, 500u)).bResult);
            await _dd.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 1, 2, 0);
            Assert.Equal(new[] { 0u, 500u }, new[] { U32(CMD.MOTOR_PRM_ESTIMATE, 0), U32(CMD.MOTOR_PRM_ESTIMATE, 1) });
        }

        [Fact]
        public async Task Identification_ASettingWritten_IsReadBackAmongTheDatabaseDefaults()
        {
            uint[] words = Rows("CDRD_E_cn_B0300", "SELECT Vdef FROM \"V1.0.0.0_PrmIdent_System\" ORDER BY Address").Select(r => uint.Parse((string)r[0])).ToArray();
            words[5] = 800;

            // SysParamIdentWin writes a setting by index, then reads the 28 words
            Assert.True((await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 5, 1, 800)).bResult);
            Assert.True((await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, 28)).bResult);
            Assert.Equal(words, Enumerable.Range(0, 28).Select(i => U32(CMD.SYSTEM_PRM_IDENTIFY, i)));
        }

        [Fact]
        public async Task EepromInit_RestoresParameterDefaults()
        {
            Assert.True(await _dd.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 9, 5));

            Assert.True(await _dd.EepromReadOrWrite(EVM_CODE.INIT_EEPROM));
            await _dd.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { 9 });
            Assert.Equal(1u, U32(CMD.SVPRM_RD, 0));
        }

        [Fact]
        public async Task EncoderFaultRead_GivesTheFaultOfTheChosenEncoder()
        {
            _drive.Monitor[150] = 0x20;                                   // encoder 1's internal fault

            Assert.True(await _dd.EncoderOperation(ENCODER_CODE.FAULT_READ, ENCODER_ID.ENCODER1));
            Assert.Equal(0x20u, U32(CMD.ENCODER_CMD, 0));
        }

        [Fact]
        public async Task ServoOn_ShowsOnTheCiA402StateMonitorTheStatusPanelReads()
        {
            // MainWindow: ucServoStatus.Refresh((int)CIA402.Sta), which DorveDor casts from monitor 19
            Assert.True(await _dd.ServoCommand(SERVO_CODE.ENABLE_OPERATION, SERVO_SUBCODE.CLEAR_FLAG));
            Assert.Equal(Monitor_CiA402Sta.STA.正常运行, (Monitor_CiA402Sta.STA)await Mon(19));
        }

        [Fact]
        public async Task ObjectDictionary_AWrittenObjectIsReadBackWithItsDataType()
        {
            Assert.True(await _dd.ObjectWrite(0x2093, 0, 0, 450));                     // 点动速度, parameter 147

            // WinObjDic reads index and subindex: status, data type, value
            Assert.True(await _dd.ObjectReadEx(0x2093, 0, 0, 1));
            Assert.Equal((0, 2, 450u), (Status(CMD.OBJECT_RD), BitConverter.ToUInt16(_replies[CMD.OBJECT_RD], 14), U32(CMD.OBJECT_RD, 0)));
        }

        [Fact]
        public async Task Search_ListsTheDriveWithItsModelCode()
        {
            Assert.True(await _dd.Search(SEARCH_CODE.闪烁LED));

            // DorveDor's handler: model code, device name, protocol version
            var reply = new List<object> { new string(' ', 32), new string(' ', 16), 0u };
            ListConvert.BytesToList(_replies[CMD.SEARCH], ref reply, 12);
            Assert.Equal("CDRD-1A05-220-A11-C00", ((string)reply[0]).TrimEnd('\0'));
        }

        [Fact]
        public async Task Remark_OfSixteenChineseCharacters_ReadsBackWhole()
        {
            const string remark = "左轴一号右轴二号左轴三号右轴四号";                    // winidset allows 16 characters
            Assert.True(await _dd.IDWrite(ID_WR_CODE.REMARK, 15, remark));
            Assert.True(await _dd.IDRead());

            // the ID_RD reply laid out by the shipped ID table, as DorveDor reads it
            var fields = Rows("CDRD_E_cn_B0300", "SELECT Type, Length FROM \"V1.0.0.0_IDDataBase\" ORDER BY Num")
                .Select(r => (string)r[0] == "UINT32" ? 4 : (int)(long)r[1] * 2).ToList();
            string text = Encoding.ASCII.GetString(_replies[CMD.ID_RD], 12 + fields.Take(15).Sum(), fields[15]);
            Assert.Equal(remark, typeof(DorveDor).GetMethod("DecodingSMS", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_dd, new object[] { text.TrimEnd() }));
        }
    }
}
