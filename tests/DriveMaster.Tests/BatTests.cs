/*
 * The batch restore's failure rule (Bat.WriteAllServoParameter): an axis fails only when a write fails to a
 * parameter that the database marks writable. Bat is a Window, so every path through it names WPF types and
 * cannot run here; this test takes the part beneath it: the restore's writes of every address, made with
 * DorveDor's own ServoParamaterWrite against the drive stand-in, and the RW column of the parameter table that
 * the restore's drive object loads (CDRA_E_cn.db, read directly: DorveDor's loader names WPF types). The reply
 * handler is the test's own and passes a write whose status word is 0, as DorveDor's SVPRM_WR handler does.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    [Collection("COM")]
    public sealed class BatTests : DriveCable
    {
        protected override void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            pending.bResult = BitConverter.ToUInt16(reply, 12) == 0;
            pending.AutoEvent.Set();
        }

        [Fact]
        public async Task Restore_TheDriveRefusesOnlyAddressesTheDatabaseMarksNotWritable()
        {
            var rw = new Dictionary<int, string>();
            using (var c = new SQLiteConnection("Data Source = " + Path.Combine(AppContext.BaseDirectory, "db", "CDRA_E_cn.db") + "; Version = 3;"))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = "SELECT Addr, RW FROM [V1.0.0.0_Prop_SvrPrm] ORDER BY Addr ASC";
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        { rw[r.GetInt32(0)] = r.GetString(1); }
                    }
                }
            }
            Assert.True(await _dd.OpenCOM(A));

            var refused = new List<int>();
            foreach (int addr in rw.Keys)
            {
                if (!await _dd.ServoParamaterWrite(PRM_WR_CODE.CURRENT, addr, 1))
                { refused.Add(addr); }
            }

            Assert.NotEmpty(refused);                                     // folding every write would fail each axis
            Assert.All(refused, a => Assert.NotEqual("Y", rw[a]));        // the rule counts none of them
            Assert.Contains(rw.Keys, a => rw[a] == "Y");                  // while the writable ones were all written
        }
    }
}
