/*
 * The motor table of the motor-database window: ConfigData\MotorConfig.dm2 beside the program, a zip that WaitInit
 * extracts into ProgramData\lanvabex and whose MotorConfig\CustomMotorConfigDefault.json it reads as a MapTableMate.
 * MotorDatabaseLib's objects keep the WPF dispatcher and cannot be made here, so the test reads the same JSON with
 * Json.NET's own objects and checks what WaitInit and InitMotorMeta take from it for a CDRD drive.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DriveMaster.Tests
{
    public class MotorTableTests
    {
        [Fact]
        public void ShippedMotorTableNamesDescribedCdrdParametersForTheDirectDriveBranch()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            ZipFile.ExtractToDirectory(Path.Combine(AppContext.BaseDirectory, "ConfigData", "MotorConfig.dm2"), dir);
            try
            {
                var table = JObject.Parse(File.ReadAllText(Path.Combine(dir, "MotorConfig", "CustomMotorConfigDefault.json")));
                var rows = table["RotatingMotorParam"].ToList();
                // WaitInit takes the 直驱型 branch when the first row has the series' column
                Assert.NotNull(rows.First()["CDRD"]);
                using (var c = new SQLiteConnection("Data Source = " + Path.Combine(AppContext.BaseDirectory, "db", "CDRD_E_cn.db") + "; Version = 3;"))
                {
                    c.Open();
                    foreach (var row in rows)
                    {
                        Assert.Contains((string)row["ThisTypeName"], new[] { "TextMeta", "ByteMeta" });
                        using (var cmd = c.CreateCommand())
                        {
                            // InitMotorMeta finds the parameter by the address before the "."
                            cmd.CommandText = "SELECT Name FROM \"V1.0.0.0_Prop_SvrPrm\" WHERE Addr = @addr";
                            cmd.Parameters.AddWithValue("@addr", int.Parse(((string)row["CDRD"]).Split('.')[0]));
                            Assert.Equal((string)row["ParamName"], cmd.ExecuteScalar());
                        }
                    }
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
