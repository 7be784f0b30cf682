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
    /// The states the windows wait for, reached through the drive class as each window sends its commands,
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
        public async Task ControlSource_WrittenToParameter103_IsTheControllerOfMonitor16AfterASoftReset()
        {
            // WinCtrlSource: low byte of 103, then a soft reset; MainWindow takes ControlRight from monitor 16
            Assert.True(await _dd.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 103, 0x01000001));
            Assert.Equal(Monitor_SysInterSta.CONTROLER.本地, new Monitor_SysInterSta { Value = await Mon(16) }.Controler);

            Assert.True(await _dd.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2));
            Assert.Equal(Monitor_SysInterSta.CONTROLER.DriveMaster, new Monitor_SysInterSta { Value = await Mon(16) }.Controler);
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

        [Theory]
        [InlineData(500u, 0x0102u, 0u)]                              // done, succeeded
        [InlineData(0u, 0x0202u, 2u)]                                // done, failed: current too small (monitor 195's code 2)
        public async Task RotorAngle_CommonMethodFinishesWhileTheWindowPollsWord3(uint current, uint done, uint code)
        {
            // WinRotorAngle btnNormal (6# = 0, 1# = 0, 0# = 1), btnStartCommon (2# = current, 6# = 1), then its timer reads 3#
            foreach (var (index, value) in new[] { (6, 0u), (1, 0u), (0, 1u), (2, current), (6, 1u) })
            { Assert.True((await _dd.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.WRITE, index, 1, value)).bResult); }
            var status = new List<uint>();
            for (int i = 0; i < 5 && (status.LastOrDefault() & 0xFF) != 2; i++)
            {
                await _dd.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 3, 1, 0);
                status.Add(U32(CMD.MOTOR_PRM_ESTIMATE, 0));
            }
            Assert.Equal(new[] { 1u, 1u, done }, status);

            await _dd.MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW.READ, 4, 2, 0);
            Assert.Equal(code, U32(CMD.MOTOR_PRM_ESTIMATE, 0));
            Assert.Equal(code == 0 ? _drive.PoleOffset : 0, U32(CMD.MOTOR_PRM_ESTIMATE, 1));   // 5#: the angle Save writes to 37
        }

        [Fact]
        public async Task Identification_WordsStartFromTheDatabaseDefaults()
        {
            var defaults = Rows("CDRD_E_cn_B0300", "SELECT Vdef FROM \"V1.0.0.0_PrmIdent_System\" ORDER BY Address").Select(r => uint.Parse((string)r[0]));

            Assert.True((await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, 28)).bResult);
            Assert.Equal(defaults, Enumerable.Range(0, 28).Select(i => U32(CMD.SYSTEM_PRM_IDENTIFY, i)));
        }

        [Fact]
        public async Task Identification_TrialRunThenIdentificationRunTo100PercentWithResults_WrittenToTheirServoParameters()
        {
            // SysParamIdentWin: enable (0# = 1), trial run (1# = 1) until status 2, start (2# = 1) until progress 100
            async Task<uint[]> ReadAll()
            {
                await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.READ, 0, 28);
                return Enumerable.Range(0, 28).Select(i => U32(CMD.SYSTEM_PRM_IDENTIFY, i)).ToArray();
            }
            Assert.True((await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 0, 1, 1)).bResult);
            Assert.Equal(0u, (await ReadAll())[12]);
            await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 1, 1, 1);
            uint[] w = await ReadAll();
            for (int i = 0; i < 5 && w[12] != 2; i++)
            { w = await ReadAll(); }
            Assert.Equal(2u, w[12]);

            await _dd.ParamIdentify(SYSTEM_PRM_IDENTIFY_RW.WRITE, 2, 1, 1);
            for (int i = 0; i < 10 && w[13] != 100; i++)
            { w = await ReadAll(); }
            Assert.Equal(100u, w[13]);
            Assert.Equal(6u, w[12]);                                      // 辨识完成
            Assert.Equal(new[] { _drive.LoadInertiaRatio, 10 * w[11] }, new[] { w[17], w[18] });

            // BtnWriteIdent_Click: WriteSrvPrm writes each result to its servo parameter and reads it back
            foreach (var (addr, word) in new[] { (247, 11), (101, 17), (248, 18), (250, 19), (179, 22), (59, 23), (138, 24), (139, 25), (140, 26), (141, 27) })
            {
                await _dd.ServoParamaterWrite(PRM_WR_CODE.CURRENT, addr, w[word]);
                Assert.True(Status(CMD.SVPRM_WR) == 0, addr.ToString());                   // a refusal is what WriteSrvPrm stops on
                Assert.True(await _dd.ServoParamaterRead(PRM_RD_CODE.EXT_CURRENT, 1, new[] { (ushort)addr }));
                Assert.Equal(w[word], U32(CMD.SVPRM_RD, 0));
            }
        }

        [Fact]
        public async Task FaultTrace_ARaisedFaultIsStored_AndItsBlockHoldsTheConfiguredMonitor()
        {
            ushort[] chans = new ushort[14];
            chans[0] = 4;                                                 // channel 2: monitor 4, bus voltage
            Assert.True((bool)(await _dd.FaultTraceConfiguer(CFG_RW.WRITE, 2, chans, new uint[14]))[0]);
            _drive.Monitor[4] = 312;
            Assert.Equal(Monitor_SysInterSta.FAULTSAVE.故障数据记录存储中, new Monitor_SysInterSta { Value = await Mon(16) }.FaultSave);

            _drive.RaiseFault(4);                                          // as typed at the stand-in's console

            // WinFaultTrace enables Read Data on bit 6 of monitor 16, then reads the block
            Assert.Equal(Monitor_SysInterSta.FAULTSAVE.故障数据记录存储完毕, new Monitor_SysInterSta { Value = await Mon(16) }.FaultSave);
            Assert.True(await _dd.BlockDataRead(BLOCK_CODE.FAULT, BLOCK_SUBCODE.NONE));
            var frames = (List<DorveDor.CommandFrame>)typeof(DorveDor).GetMethod("SpliteBlockData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_dd, new object[] { _replies[CMD.BLOCK_DATA_READ] });
            uint[] block = frames.SelectMany(f => f.BlockValue).ToArray();
            Assert.Equal(16 * 1024 + 13, block.Length);
            Assert.Equal(312u, block[2 * 1024 + 100]);
            Assert.Equal(1u << 4, block[16 * 1024 + 1 + 3]);             // fault 4 (overload) flagged in its group 3
        }

        [Fact]
        public async Task MechanicalAnalysis_StatusStepsToDataReadyAsTheDialogPollsIt()
        {
            async Task Write(int num, object value)
            { Assert.True(await _dd.WriteAnalyzeParam(new MechAnalysisParam { Num = num, LocalValue = value })); }
            async Task<uint> Read(int num)
            {
                await _dd.ReadAnalyzeParam(new List<MechAnalysisParam> { new MechAnalysisParam { Num = num, DataType = "UINT16" } });
                return U32(CMD.MECH_ANALYSIS_PARA_RD, 0);
            }
            await Write(0, (ushort)1);                                     // Window_Initialized: analysis switch
            Assert.Equal(1u, await Read(14));
            await Write(1, 1);                                             // StartAnalysis: start switch
            var seen = new List<uint>();
            for (int i = 0; i < 20 && !seen.Contains(11u); i++)
            {
                seen.Add(await Read(14));
                if (seen.Last() == 6)
                { await Write(2, (short)1); }                              // the direction button
            }
            Assert.Equal(new uint[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, seen);
            Assert.Equal(1u, await Read(17));
            Assert.NotEqual(0u, await Read(12));                           // sampling frequency, the data's time step

            await Write(17, (ushort)0);                                    // ProcessMeasurementData after reading the blocks
            Assert.Equal(1u, await Read(14));
        }

        [Fact]
        public async Task EepromInit_RestoresParameterDefaults_AndReportsDoneOnMonitor209()
        {
            Assert.True(await _dd.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 9, 5));

            Assert.True(await _dd.EepromReadOrWrite(EVM_CODE.INIT_EEPROM));
            Assert.Equal(0x0102u, await Mon(209));                        // low byte 2: done, high byte 1: succeeded
            await _dd.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { 9 });
            Assert.Equal(1u, U32(CMD.SVPRM_RD, 0));
        }

        [Fact]
        public async Task FaultConfigReset_GivesBackTheShippedGroupsAndResetFlags()
        {
            Assert.True(await _dd.AlarmConfig(ALARM_CFG_RW.WRITE, 3, ALARM_CFG_RESETSTA.不可复位故障, 0, 1));
            Assert.True(await _dd.EepromReadOrWrite(EVM_CODE.RESET_FAULT_CONFIG));

            Assert.True(await _dd.AlarmConfig(ALARM_CFG_RW.READ, 1, ALARM_CFG_RESETSTA.不可复位故障, 0, 5));
            var shipped = Rows("CDRD_E_cn_B0300", "SELECT \"Group\" | (ProReset << 4) FROM \"V1.0.0.0_Enum_Error\" WHERE Num > 0 ORDER BY Num");
            Assert.Equal(shipped.Select(r => (ushort)(long)r[0]), Enumerable.Range(0, 5).Select(i => BitConverter.ToUInt16(_replies[CMD.ALARM_CFG], 14 + 2 * i)));
        }

        [Fact]
        public async Task EncoderCommands_ActOnTheEncodersMonitors()
        {
            _drive.Monitor[134] = 7;
            _drive.Monitor[150] = 0x20;

            Assert.True(await _dd.EncoderOperation(ENCODER_CODE.MULTI_CLEAR, ENCODER_ID.ENCODER1));
            Assert.Equal(0u, await Mon(134));
            await _dd.EncoderOperation(ENCODER_CODE.FAULT_READ, ENCODER_ID.ENCODER1);
            Assert.Equal(0x20u, U32(CMD.ENCODER_CMD, 0));
            await _dd.EncoderOperation(ENCODER_CODE.FAULT_CLEAR, ENCODER_ID.ENCODER1);
            Assert.Equal(0u, await Mon(150));
        }

        [Fact]
        public async Task ServoOn_ShowsOnTheCiA402StateMonitorTheStatusPanelReads()
        {
            // MainWindow: ucServoStatus.Refresh((int)CIA402.Sta), which DorveDor casts from monitor 19
            Assert.True(await _dd.ServoCommand(SERVO_CODE.ENABLE_OPERATION, SERVO_SUBCODE.CLEAR_FLAG));
            Assert.Equal(Monitor_CiA402Sta.STA.正常运行, (Monitor_CiA402Sta.STA)await Mon(19));
            Assert.True(await _dd.ServoCommand(SERVO_CODE.DISABLE_OPERATION, SERVO_SUBCODE.CLEAR_FLAG));
            Assert.NotEqual(Monitor_CiA402Sta.STA.正常运行, (Monitor_CiA402Sta.STA)await Mon(19));
        }

        [Fact]
        public async Task ObjectDictionary_EveryShippedObjectAnswers_AndAManufacturerObjectIsItsServoParameter()
        {
            foreach (object[] o in Rows("CDRD_E_cn_B0300", "SELECT \"Index\", SubIndex FROM \"V1.0.0.0_Prop_ObjDic\" WHERE SubIndex <> '-'"))
            {
                await _dd.ObjectReadEx(Convert.ToInt32((string)o[0], 16), Convert.ToInt32((string)o[1], 16), 0, 1);
                Assert.True(Status(CMD.OBJECT_RD) == 0, (string)o[0]);
            }

            Assert.True(await _dd.ObjectWrite(0x2093, 0, 0, 450));                     // 点动速度, parameter 147
            await _dd.ServoParamaterRead(PRM_RD_CODE.STD_CURRENT, 1, new ushort[] { 147 });
            Assert.Equal(450u, U32(CMD.SVPRM_RD, 0));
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
