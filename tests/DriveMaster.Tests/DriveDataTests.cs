/*
 * Monitor reading, soft reset and control source, alarm history, fault configuration, ADC calibration and the
 * device-info file, through the drive class as the main window and its windows call it, against the drive stand-in
 * over a socat pseudo-terminal pair. DorveDor's reply handler names WPF types (Visibility, brushes, resources), so the test's
 * own handler lays each reply out as DorveDor's does and stores it where DorveDor's stores it (Data.Mon, Data.Error,
 * Data.Adc, Data.Test, Data.lsID). Global names WPF types too: its ClearRepowerOrSoftResetFlag is followed call by
 * call. File_DevInfo and File_ImportDevInfo name MessageBox, and so does ReadDevInfoFile, the SQLite file between
 * them: the device-info test runs what lies beneath, the values the export takes (GetDevInfoValues) and the texts
 * the import sets back (SetDevInfoValue), then the import window's ADC writes. The rows whose constructors set
 * brushes or resource texts (ErrorCode, AdcParameter, DevInfoExport, ProdTestData) are made bare, as the
 * database loaders would fill them.
 */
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
    [Collection("COM")]
    public sealed class DriveDataTests : DriveCable
    {
        private readonly List<int> _monitorBatches = new List<int>();
        private readonly Dictionary<HIS_CODE, List<object>> _history = new Dictionary<HIS_CODE, List<object>>();

        public DriveDataTests()
        {
            _dd.Data.Mon.AddRange(Rows("CDRD_E_cn_B0300", "SELECT Num, Type FROM \"V1.0.0.0_Prop_Monitor\" ORDER BY Num")
                .Select(r => new MonitorData { Number = Convert.ToInt32(r[0]), DataType = ((string)r[1]).ToUpper() }));
            Assert.True(_dd.OpenCOM(A).Result);
        }

        private static T Bare<T>()
        {
            return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        }

        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            var para = request as object[];
            var rsp = new List<object> { (ushort)0, (ushort)0 };
            bool hasStatus = true;
            switch (cmd)
            {
                case CMD.MONITOR:
                    rsp.AddRange(Enumerable.Repeat<object>(0u, (int)para[1]));
                    break;
                case CMD.ALARM_CFG:
                    rsp = new List<object> { (ushort)0 };
                    rsp.AddRange(Enumerable.Repeat<object>((ushort)0, (ALARM_CFG_RW)para[0] == ALARM_CFG_RW.WRITE ? 1 : (ushort)para[4]));
                    break;
                case CMD.ALM_HIS_RD:
                    rsp = (HIS_CODE)request == HIS_CODE.READ_DET_HIS_FAULT
                        ? Enumerable.Range(0, 16).SelectMany(_ => Enumerable.Repeat<object>((ushort)0, 16).Concat(Enumerable.Repeat<object>(0u, 6))).ToList()
                        : Enumerable.Repeat<object>((ushort)0, 16).ToList();
                    hasStatus = false;
                    break;
                case CMD.ADCAL_RD:
                    rsp = new List<object> { 0u };
                    rsp.AddRange(Enumerable.Repeat<object>(0f, 12));
                    hasStatus = false;
                    break;
                case CMD.TEST_RD:
                    rsp = new List<object> { 0u };
                    rsp.AddRange(Enumerable.Repeat<object>(0u, (int)para[1]));
                    break;
                case CMD.ID_RD:
                    rsp = _dd.Data.lsID.Select(id => id.DataType == "UINT32" ? (object)0u : new string('\0', id.DataLength * 2)).ToList();
                    hasStatus = false;
                    break;
            }
            ListConvert.BytesToList(reply, ref rsp, 12);
            pending.bResult = !hasStatus || Convert.ToUInt32(rsp[0]) == 0;
            if (!pending.bResult)
            {
                pending.AutoEvent.Set();
                return;
            }
            switch (cmd)
            {
                case CMD.MONITOR:
                    var ids = (ushort[])para[2];
                    for (int i = 0; i < (int)para[1]; i++)
                    { _dd.Data.Mon[ids[i]].OriginalValue = (uint)rsp[2 + i]; }
                    lock (_monitorBatches)
                    { _monitorBatches.Add((int)para[1]); }
                    break;
                case CMD.ALARM_CFG:
                    for (int i = 0; (ALARM_CFG_RW)para[0] == ALARM_CFG_RW.READ && i < (ushort)para[4]; i++)
                    {
                        _dd.Data.Error[(int)para[1] + i].Group = (ushort)rsp[1 + i] & 0x0F;
                        _dd.Data.Error[(int)para[1] + i].ProReset = ((ushort)rsp[1 + i] >> 4) & 0x01;
                    }
                    break;
                case CMD.ALM_HIS_RD:
                    _history[(HIS_CODE)request] = rsp;
                    break;
                case CMD.ADCAL_RD:
                    for (int j = 0; j < _dd.Data.Adc.Count; j++)
                    {
                        _dd.Data.Adc[j].Value = (float)rsp[1 + j];
                        _dd.Data.Adc[j].IsVaild = ((uint)rsp[0] >> j & 1) == 1;
                    }
                    break;
                case CMD.TEST_RD:
                    for (int i = 0; i < (int)para[1] && (int)para[0] + i < _dd.Data.Test.Count; i++)
                    { _dd.Data.Test[(int)para[0] + i].Value = (int)(uint)rsp[1 + i]; }
                    break;
                case CMD.ID_RD:
                    for (int i = 0; i < rsp.Count; i++)
                    { _dd.Data.lsID[i].DeviceDataBaseVerion = rsp[i] is string s ? s.Replace("\0", "").TrimEnd() : rsp[i].ToString(); }
                    break;
            }
            pending.AutoEvent.Set();
        }

        [Fact]
        public async Task MonitorReading_ReadsEveryItemOfTheTableInBatchesOf60()
        {
            Assert.True(await _dd.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT));   // the drive's monitors at rest

            Assert.True(await _dd.ReadAllMonitorData(MON_CODE.NONE));

            Assert.Equal(new[] { 60, 60, 60, 36 }, _monitorBatches);
            Assert.Equal(310u, _dd.Data.Mon[4].OriginalValue);                 // bus voltage
            Assert.Equal(63u, _dd.Data.Mon[215].OriginalValue);                // the last item, in the last batch
        }

        [Fact]
        public async Task SoftReset_TakesTheControlSourceOf103_AndSetsThePowerOnFlag_WhichTheResetFlagCodeClears()
        {
            // WinCtrlSource: low byte of 103, then a soft reset; MainWindow.WaitSoftwareReset polls monitor 16 for the
            // flag and takes ControlRight from it, then Global.ClearRepowerOrSoftResetFlag reads it with RESET_PWR_FLAG
            ushort[] sys = { 16 };
            async Task<Monitor_SysInterSta> Sys()
            {
                await _dd.Monitor(MON_CODE.NONE, 1, sys);
                return new Monitor_SysInterSta { Value = _dd.Data.Mon[16].OriginalValue };
            }
            Assert.True(await _dd.ServoParamaterWrite(PRM_WR_CODE.CURRENT, 103, 0x01000001));

            Assert.True(await _dd.SoftwareReset(SWR_CTRL.NORMAL, SWR_CPU.CPU1_2));
            Monitor_SysInterSta sta = await Sys();
            Assert.Equal((Monitor_SysInterSta.CONTROLER.DriveMaster, Monitor_SysInterSta.REBOOT.系统上电或软复位), (sta.Controler, sta.Reboot));
            Assert.True((await _dd.Monitor(MON_CODE.RESET_PWR_FLAG, 1, sys)).bResult);
            Assert.NotEqual(Monitor_SysInterSta.REBOOT.系统上电或软复位, (await Sys()).Reboot);
        }

        [Fact]
        public async Task AlarmHistory_ClearingTheFaultHistory_LeavesTheDetailedRecords()
        {
            _drive.HistoryDetail[0][0] = 4;                                    // first record: fault 4 first
            _drive.HistoryDetail[0][20] = 3600;                                // and its time
            // WinAlmHis reads the four lists; its first menu item clears the history, then it reads them again
            async Task ReadAll()
            {
                foreach (HIS_CODE code in Enum.GetValues<HIS_CODE>())
                { Assert.True(await _dd.AlarmHistoryRead(code)); }
            }
            await ReadAll();
            Assert.Equal(new object[] { (ushort)0x0101, (ushort)0x0401, (ushort)0 }, _history[HIS_CODE.READ_HIS_FAULT].Take(3));
            Assert.Equal((ushort)0x0A01, _history[HIS_CODE.READ_HIS_ALARM][0]);

            Assert.True(await _dd.AlarmHistoryClear(ALM_CLR_CODE.TRUE, ALM_CLR_CODE.FALSE, ALM_CLR_CODE.FALSE));
            await ReadAll();

            Assert.All(_history[HIS_CODE.READ_HIS_FAULT].Concat(_history[HIS_CODE.READ_HIS_ALARM]), n => Assert.Equal((ushort)0, n));
            Assert.Equal((ushort)4, _history[HIS_CODE.READ_DET_HIS_FAULT][0]);
            Assert.Equal(3600u, _history[HIS_CODE.READ_DET_HIS_FAULT][20]);    // record 0: 16 numbers, 4 durations, time
        }

        [Fact]
        public async Task FaultConfig_AGroupWrittenForOneFault_IsWhatTheWholeReadGivesForIt()
        {
            var shipped = Rows("CDRD_E_cn_B0300", "SELECT Num, \"Group\", ProReset FROM \"V1.0.0.0_Enum_Error\" ORDER BY Num");
            _dd.Data.Error = shipped.Select(r => { var e = Bare<ErrorCode>(); e.Number = Convert.ToInt32(r[0]); return e; }).ToList();

            // WinErrCode: ReadAllAlarmConfig on open; a group chosen for one fault is written alone (length 0)
            Assert.True(await _dd.ReadAllAlarmConfig());
            Assert.Equal(shipped.Skip(1).Select(r => (Convert.ToInt32(r[1]), Convert.ToInt32(r[2]))), _dd.Data.Error.Skip(1).Select(e => (e.Group, e.ProReset)));
            Assert.True(await _dd.AlarmConfig(ALARM_CFG_RW.WRITE, 2, ALARM_CFG_RESETSTA.不可复位故障, 0, 0));
            Assert.True(await _dd.ReadAllAlarmConfig());

            Assert.Equal((0, 0), (_dd.Data.Error[2].Group, _dd.Data.Error[2].ProReset));
            Assert.Equal((Convert.ToInt32(shipped[3][1]), Convert.ToInt32(shipped[3][2])), (_dd.Data.Error[3].Group, _dd.Data.Error[3].ProReset));
        }

        [Fact]
        public async Task DeviceInfo_WhatTheExportTakesFromTheDrive_TheImportWritesBack()
        {
            List<DevInfoExport> Rows()
            {
                return DriveCable.Rows("CDRD_E_cn_B0300", "SELECT Num, Addr, Name, Type, Prop FROM \"V1.0.0.0_Prop_DevInfoExport\" ORDER BY Num").Select(r =>
                {
                    var die = Bare<DevInfoExport>();
                    (die.Number, die.Addr, die.Name, die.DataType, die.Prop) = ((int)(long)r[0], (int)(long)r[1], (string)r[2], (string)r[3], (string)r[4]);
                    return die;
                }).ToList();
            }
            void Call(string name, params object[] args)
            {
                typeof(global::DorveDor.Database).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            }
            _dd.Data.DIE = Rows();
            _dd.Data.Adc = Enumerable.Range(0, 4).Select(_ => Bare<AdcParameter>()).ToList();
            _dd.Data.Test = Enumerable.Range(0, 2).Select(_ => Bare<ProdTestData>()).ToList();
            _dd.Data.lsID = DriveCable.Rows("CDRD_E_cn_B0300", "SELECT Type, Length FROM \"V1.0.0.0_IDDataBase\" ORDER BY Num")
                .Select(r => new IDInformation { DataType = (string)r[0], DataLength = (int)(long)r[1] }).ToList();
            _drive.Adc[3] = -0.5f;
            _drive.Test[1] = 7;

            // the main window's export: AdcalRead, TestRead(0, 2), IDRead, then File_DevInfo(true) takes the values
            Assert.True(await _dd.AdcalRead("CDRD_E_cn_B0300"));
            Assert.True(await _dd.TestRead(0, 2));
            Assert.True(await _dd.IDRead());
            Call("GetDevInfoValues", _dd);
            var file = _dd.Data.DIE.ToDictionary(d => d.Number, d => d.sValue);
            Assert.Equal(new[] { "DorveDor RD", "RD2024000001", "M60-0400" }, new[] { file[0], file[1], file[3] });
            Assert.Equal(new[] { "0", "7", "1", "0", "1", "-0.5" }, Enumerable.Range(5, 6).Select(n => file[n]));

            // WinDevInfoImport: the file's rows set back, and each ADC row written to the drive at its address, as
            // WinAdcParam writes a row and reads the table again
            _drive.Adc[3] = 0;
            List<DevInfoExport> imported = Rows();
            foreach (DevInfoExport die in imported)
            { Call("SetDevInfoValue", die, file[die.Number]); }
            foreach (DevInfoExport die in imported.Where(d => d.Prop == "ADC"))
            { Assert.True(await _dd.AdcalWrite((ADCAL_WR_SEL)die.Addr, die.Value)); }
            Assert.Equal(new[] { 1f, 0f, 1f, -0.5f }, _drive.Adc.Take(4));
            Assert.Equal(file[0], imported[0].sValue);
        }
    }
}
