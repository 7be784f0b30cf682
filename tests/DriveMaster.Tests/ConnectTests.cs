using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// Connecting as WinConnect does (CONNECT, VER_RD, ID_RD through the engine) against the drive
    /// stand-in. DorveDor's reply handler and Global name WPF types, so the replies are read here with
    /// the program's own ListConvert into the placeholder lists the handler builds, and the ID plate
    /// by the table rows LoadDatabase reads from the file Global.SetDBFile picks for the identity.
    /// </summary>
    [Collection("COM")]
    public sealed class ConnectTests : DriveCable
    {
        private const CommunicationProtocol.CommandPriorityLevel High = CommunicationProtocol.CommandPriorityLevel.High;

        public ConnectTests() : base(new CommunicationProtocol())
        { }

        [Fact]
        public async Task Connect_GivesTheCDRDIdentity_WhoseDatabaseLaysOutTheIdPlate()
        {
            _drive.Start(B);
            Assert.True(await _com.Open(A));

            Assert.True(_com.Connect(CONNECT_ID.USB, CONNECT_REQ.CONNECT, false, 0, 0, 0, "", High));
            Assert.True(_com.VersionRead(0, 0, 0, "", High));
            Assert.True(_com.IDRead(0, 0, 0));

            // CONNECT: the handler reads the firmware branch only from a reply longer than 72 bytes
            Assert.True(_replies[CMD.CONNECT].Length > 72);
            var con = new List<object> { (ushort)0, (ushort)0, new string(' ', 32), new string(' ', 16), 0u, 0u };
            ListConvert.BytesToList(_replies[CMD.CONNECT], ref con, 12);
            Assert.Equal("CDRD-1A05-220-A11-C00", ((string)con[2]).Trim('\0').Trim());
            Assert.Equal(6u, con[5]);   // SetDBFile: model CDRD, branch 6 -> db\CDRD_E_cn_B0300.db
            // VER_RD: protocol 3.0.2.0 and ID database V1.0.0.0, so ID_RD is read by the table layout
            var ver = Enumerable.Repeat((object)0u, 16).ToList();
            ListConvert.BytesToList(_replies[CMD.VER_RD], ref ver, 12);
            Assert.Equal(0x03000200u, ver[0]);
            Assert.Equal(0x01000000u, ver[15]);

            var id = new List<object>();
            using (var c = new SQLiteConnection("Data Source = " + Path.Combine(AppContext.BaseDirectory, "db", "CDRD_E_cn_B0300.db") + "; Version = 3;"))
            {
                c.Open();
                using (var cmd = new SQLiteCommand("SELECT Type, Length FROM \"V1.0.0.0_IDDataBase\" ORDER BY Num", c))
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    { id.Add((string)r[0] == "UINT32" ? 0u : new string('\0', (int)(long)r[1] * 2)); }
                }
            }
            ListConvert.BytesToList(_replies[CMD.ID_RD], ref id, 12);
            Assert.Equal(19, id.Count);   // SetID_CDRD_E reads 19 fields
            Assert.Equal("RD2024000001", ((string)id[3]).TrimEnd('\0'));
            Assert.Equal("43445244", ((string)id[15]).TrimEnd('\0'));
            Assert.Equal("M60-0400", ((string)id[18]).TrimEnd('\0'));
        }

        [Fact]
        public void OperationLock_LetsAFunctionThroughUnlessAWindowItNamesIsOpenOnThatPortAndAxis()
        {
            var oplock = (OperationLock)RuntimeHelpers.GetUninitializedObject(typeof(OperationLock));
            oplock.lsOperLock = new List<OperationLock.OperationProp>();
            using (var c = new SQLiteConnection("Data Source = " + Path.Combine(AppContext.BaseDirectory, "db", "cmds.db") + "; Version = 3;"))
            {
                c.Open();
                using (var cmd = new SQLiteCommand("SELECT ControlID, LockIn FROM OperationLock", c))
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    { oplock.lsOperLock.Add(new OperationLock.OperationProp { ControlID = (string)r[0], LockIn = r[1] as string }); }
                }
            }
            var open = new List<WinInfoHasOpen> { new WinInfoHasOpen { winName = "WinServoParam", winPortNum = 3, winAxisNum = 0 } };
            string msg = "";

            Assert.Contains(oplock.lsOperLock, o => o.ControlID == "mnuTryRun" && o.LockIn.Contains("WinServoParam,"));
            // the refusal (same port and axis) builds its message from the resources, which need WPF
            Assert.True(oplock.Check("mnuTryRun", 3, 1, open, ref msg));      // another axis
            Assert.True(oplock.Check("mnuTryRun", 4, 0, open, ref msg));      // another port
            Assert.True(oplock.Check("mnuAlarmCode", 3, 0, open, ref msg));   // row without LockIn
            Assert.True(oplock.Check("mnuAbout", 3, 0, open, ref msg));       // no row
        }
    }
}
