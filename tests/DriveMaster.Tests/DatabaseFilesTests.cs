/*
 * The shipped databases (db\*.db beside the program) against what the readers of DorveDor.Database take from them.
 * The readers themselves name WPF types (MessageBox, icons, brushes), so these tests check the part beneath: the
 * tables and columns they read, the storage types their checks accept ("is Int32" for INT, "is long" for
 * INTEGER, "is string" for TEXT), and the dense numbering the program relies on when it reads by list position.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace DriveMaster.Tests
{
    /// <summary>
    /// Opens the shipped database files directly and checks the tables, column storage types,
    /// numbering and fixed texts that the program's readers rely on. It does this without running
    /// those readers.
    /// </summary>
    public class DatabaseFilesTests
    {
        /// <summary>
        /// The db folder beside the test binary, where the shipped database files are expected.
        /// </summary>
        private static readonly string Dir = Path.Combine(AppContext.BaseDirectory, "db");

        /// <summary>
        /// Checks that the file exists first, so a missing database fails with its path rather than
        /// being opened by SQLite as a new, empty file.
        /// </summary>
        private static SQLiteConnection Open(string name)
        {
            string file = Path.Combine(Dir, name + ".db");
            Assert.True(File.Exists(file), file);
            var c = new SQLiteConnection("Data Source = " + file + "; Version = 3;");
            c.Open();
            return c;
        }

        /// <summary>
        /// Reads every row into an object array through GetValues. Values keep the storage types
        /// the provider returns, such as int, long, string or DBNull, and the type test compares
        /// against exactly these.
        /// </summary>
        private static List<object[]> Rows(SQLiteConnection c, string sql)
        {
            var rows = new List<object[]>();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void TheModelFileHoldsTheTablesTheLoadReads()
        {
            // every model database Global.SetDBFile, GlobalToolKit and Bat name is made by drive.sql alike
            string[] suffixes =
            {
                "IDDataBase", "Prop_IdInfo", "Prop_VerInfo", "Prop_IdDataBaseMap", "Enum_Error", "Enum_Alarm", "Enum_SysInit",
                "Enum_EnCPU2", "Enum_HomingErrorCode", "Enum_CiA402Cmd", "Enum_CiA402Sta", "Enum_RunMode", "Enum_SynMode",
                "Enum_ALStaCodeReg", "Enum_NotReady", "Enum_MPPAEC", "Enum_ECFOSF", "Enum_Enc_Inner_Fault", "Enum_NMT",
                "Specific_Monitor_Addr", "Prop_SvrPrm", "Prop_SvrPrm_Unit", "Prop_Monitor", "Bit_StandDataIO", "Bit_InterDataIO",
                "Bit_NormalDataIO", "Bit_InterIO", "Prop_TrialRun", "Prop_ProdTest", "Prop_Adc", "Prop_DevInfoExport",
                "Prop_DevTypeCDRA", "Prop_DevTypeCDRD", "Prop_DevTypeCCR", "Prop_DevType", "PrmIdent_System", "PrmIdent_Motor",
                "Prop_EncoderCtrl", "Prop_ObjDic", "Mech_Analysis", "Mech_Fault", "Mech_Param_Map",
            };
            using (var c = Open("CDRD_E_cn_B0300"))
            {
                var names = Rows(c, "SELECT name FROM sqlite_master").Select(r => (string)r[0]).ToList();
                Assert.Empty(suffixes.Select(s => "V1.0.0.0_" + s).Append("DBVersion").Except(names));
            }
        }

        [Fact]
        public void ColumnsComeBackAsTheTypesTheReadersCheck()
        {
            // table, column, type the reader tests for (every row must pass, or the reader skips the value)
            var expected = new (string Table, string Column, Type Type)[]
            {
                ("Prop_SvrPrm", "Addr", typeof(int)), ("Prop_SvrPrm", "DefVer", typeof(int)), ("Prop_SvrPrm", "SubIndex", typeof(long)),
                ("Prop_SvrPrm", "Index", typeof(string)), ("Prop_SvrPrm", "Group", typeof(string)), ("Prop_SvrPrm", "Right", typeof(string)),
                ("Prop_Monitor", "Num", typeof(int)), ("Prop_Monitor", "UnitSel", typeof(int)), ("Prop_Monitor", "RefreshType", typeof(string)),
                ("Prop_Monitor", "Units", typeof(string)), ("Prop_Monitor", "Group", typeof(long)),
                ("IDDataBase", "Num", typeof(long)), ("IDDataBase", "Right", typeof(long)), ("Prop_VerInfo", "Num", typeof(long)),
                ("Prop_IdDataBaseMap", "Num", typeof(long)), ("Prop_IdDataBaseMap", "CDRDE", typeof(string)), ("Prop_IdDataBaseMap", "CDRAE", typeof(string)),
                ("Prop_TrialRun", "Index", typeof(long)), ("Prop_TrialRun", "Group", typeof(long)), ("Prop_TrialRun", "Vmin", typeof(string)),
                ("Prop_ProdTest", "Num", typeof(long)), ("Prop_Adc", "Num", typeof(long)), ("Bit_InterIO", "Bit", typeof(long)),
                ("Enum_Error", "Num", typeof(long)), ("Enum_Error", "Code", typeof(string)), ("Enum_Error", "Group", typeof(long)),
                ("Prop_DevInfoExport", "Addr", typeof(long)), ("PrmIdent_System", "Group", typeof(long)), ("Prop_ObjDic", "Index", typeof(string)),
            };
            using (var c = Open("CDRD_E_cn_B0300"))
            {
                foreach (var e in expected)
                {
                    // Collects every row whose runtime type differs from the expected one, so a
                    // NULL cell (DBNull) also counts as wrong. The message names the first
                    // offending type.
                    var wrong = Rows(c, $"SELECT \"{e.Column}\" FROM \"V1.0.0.0_{e.Table}\"").Where(r => r[0].GetType() != e.Type).ToList();
                    Assert.True(wrong.Count == 0, $"{e.Table}.{e.Column}: {wrong.FirstOrDefault()?[0]?.GetType().Name}");
                }
            }
        }

        [Fact]
        public void TablesReadByPositionAreDenseAndLongEnough()
        {
            // table, numbering column, highest position the program reads (Svr[324], Mon[215], TryRun.ElementAt(0x2e),
            // lsVer[15], lstIDDatabaseMap[18], PrmIdent[15], PIMotor[10], MAParam Num 26)
            var tables = new (string Table, string Column, int Highest)[]
            {
                ("Prop_SvrPrm", "Addr", 324), ("Prop_Monitor", "Num", 215), ("Prop_TrialRun", "Index", 46), ("Prop_VerInfo", "Num", 15),
                ("IDDataBase", "Num", 18), ("Prop_IdDataBaseMap", "Num", 18), ("PrmIdent_System", "Address", 15),
                ("PrmIdent_Motor", "Index", 10), ("Mech_Analysis", "Num", 26), ("Enum_Error", "Num", 1),
            };
            using (var c = Open("CDRD_E_cn_B0300"))
            {
                foreach (var t in tables)
                {
                    // Convert.ToInt32 accepts both int and long, so the same check works whichever
                    // storage type the numbering column has.
                    var numbers = Rows(c, $"SELECT \"{t.Column}\" FROM \"V1.0.0.0_{t.Table}\" ORDER BY \"{t.Column}\"").Select(r => Convert.ToInt32(r[0])).ToList();
                    // The sorted numbers must be exactly 0 to count-1, with no gaps or duplicates,
                    // so a row's list position equals its number; 0, 1, 3 fails.
                    Assert.Equal(Enumerable.Range(0, numbers.Count), numbers);
                    // The count must exceed the highest position read. For example, Prop_SvrPrm
                    // needs at least 325 rows for Svr[324].
                    Assert.True(numbers.Count > t.Highest, t.Table);
                }
            }
        }

        [Fact]
        public void SpecialMonitorsPointAtDescribedMonitorRows()
        {
            using (var c = Open("CDRD_E_cn_B0300"))
            {
                // A LEFT JOIN keeps an address with no matching monitor row and yields DBNull for
                // its name, so the assertion can catch it instead of the row silently vanishing.
                var rows = Rows(c, "SELECT a.Name, m.Name FROM \"V1.0.0.0_Specific_Monitor_Addr\" a " +
                                   "LEFT JOIN \"V1.0.0.0_Prop_Monitor\" m ON m.Num = a.Num");
                Assert.Contains(rows, r => (string)r[0] == "SystemInternalState");
                // Fails on any special monitor whose matched monitor row is missing or whose name
                // starts with the text 预留.
                Assert.All(rows, r => Assert.False(r[1] is DBNull || ((string)r[1]).StartsWith("预留"), (string)r[0]));
            }
        }

        [Fact]
        public void DeviceInfoRowsUseTheTextsTheImportWindowCompares()
        {
            using (var c = Open("CDRD_E_cn_B0300"))
            {
                var names = Rows(c, "SELECT Name FROM \"V1.0.0.0_Prop_DevInfoExport\" ORDER BY Num").Select(r => (string)r[0]).ToList();
                // The first five names in Num order must be exactly these texts, in this order.
                Assert.Equal(new[] { "设备名称", "序列号", "产品型号", "电机型号", "备注信息" }, names.Take(5));
                var adc = Rows(c, "SELECT Name FROM \"V1.0.0.0_Prop_Adc\"").Select(r => (string)r[0]);
                // Every name in Prop_Adc must also appear among the export names.
                Assert.Empty(adc.Except(names));
            }
        }

        [Fact]
        public void FaultCodeNumbersAreTheirListPositionsAndCodesAreUniqueHex()
        {
            using (var c = Open("CDRD_E_cn_B0300"))
            {
                // Codes are parsed as hexadecimal; a code that does not parse throws and fails the
                // test.
                var codes = Rows(c, "SELECT Code FROM \"V1.0.0.0_Enum_Error\" ORDER BY Num").Select(r => Convert.ToUInt32((string)r[0], 16)).ToList();
                Assert.Equal(0u, codes[0]);
                Assert.Equal(codes.Count, codes.Distinct().Count());
            }
        }

        [Fact]
        public void AuthorityTablesShareOneColumnListAndKnownCells()
        {
            using (var c = Open("cmds"))
            {
                var tables = Rows(c, "SELECT name FROM sqlite_master WHERE name LIKE 'Win%'").Select(r => (string)r[0]).ToList();
                Assert.NotEmpty(tables);
                // Joins each table's column names in declared order; a single distinct string
                // means every Win table has the same columns.
                var columns = tables.Select(t => string.Join(",", Rows(c, $"SELECT name FROM pragma_table_info('{t}')").Select(r => r[0]))).Distinct();
                Assert.Single(columns);
                foreach (string t in tables)
                {
                    // Skips the first three columns of each row. Every remaining cell must be one
                    // of the three listed texts, so a NULL or any other value fails.
                    var cells = Rows(c, $"SELECT * FROM [{t}]").SelectMany(r => r.Skip(3)).Distinct();
                    Assert.Empty(cells.Except(new object[] { "允许", "禁用", "隐藏" }));
                }
            }
        }

        [Fact]
        public void OperationLockListsEndEachWindowWithAComma()
        {
            using (var c = Open("cmds"))
            {
                // NULL entries are excluded; every remaining LockIn list must end with a comma.
                var locks = Rows(c, "SELECT LockIn FROM OperationLock WHERE LockIn IS NOT NULL").Select(r => (string)r[0]).ToList();
                Assert.NotEmpty(locks);
                Assert.All(locks, l => Assert.EndsWith(",", l));
            }
        }
    }
}
