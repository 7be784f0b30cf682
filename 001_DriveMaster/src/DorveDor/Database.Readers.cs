/*
 * Reads lookup tables from the drive's SQLite database into in-memory lists and dictionaries, and
 * writes and reads two kinds of backup file (product info *.dev and servo parameters *.svr) that
 * are themselves SQLite databases. The table readers share one pattern: take the static reader
 * lock with a 100 ms timeout, open the connection through OpenDatabase, clear the target
 * collection, and select from a table whose name is spliced into brackets. Each column is copied
 * only when its cell has the expected SQLite type (long for INTEGER, string for TEXT). On an
 * exception they show a MessageBox and return false, and a finally block closes the connection and
 * releases the lock. RefreshSVRToObj and RefreshPropToObj post-process the list that
 * Database_GetObjectProp fills, so they must run after it. The file functions remember the last
 * folder used in the registry and otherwise fall back to a Config folder under the application
 * directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;

namespace DorveDor
{
    public partial class Database
    {
        /// <summary>
        /// 各数据库读取共用的读写锁
        /// </summary>
        public static ReaderWriterLock rwLocker = new ReaderWriterLock();

        /// <summary>
        /// 当前数据库版本(DBVersion表)
        /// </summary>
        public static Property.DbVersionInfo currDbVersion = new Property.DbVersionInfo();

        /// <summary>
        /// 编码器内部故障列表(所有轴共用)
        /// </summary>
        public static List<EncInnerFault> lsencInnerFaults = new List<EncInnerFault>();

        /// <summary>
        /// 寻相错误故障码说明，每行"n-说明"
        /// </summary>
        public static string lsFaultCodeOfPoleLocationError = string.Empty;

        /// <summary>
        /// 故障码对应的序号和名称
        /// </summary>
        public class ErrInfo
        {
            /// <summary>
            /// Taken from the Num column of the error table row; Database_GetErrorCode stores one
            /// ErrInfo per hex code in dicErrorCode.
            /// </summary>
            public int Number { get; set; }
            /// <summary>
            /// Copied from name slot 0 of the same row, so it is the name as written in the
            /// database.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// 编码器内部故障：端口("1st"/"2nd")、编码器类型号、故障码、说明
        /// </summary>
        public class EncInnerFault
        {
            public string EncPort { get; set; }
            /// <summary>
            /// Filled from the integer EncNumber column and left at 0 when the cell is NULL or not
            /// an integer.
            /// </summary>
            public int EncNumber { get; set; }
            /// <summary>
            /// Parsed from hex text in the Code column, so a cell "1F" gives 31.
            /// </summary>
            public uint Code { get; set; }
            public string Desc { get; set; }
        }

        /// <summary>
        /// 检查读取结果中是否有指定的列
        /// </summary>
        public static bool CheckColumnName(SQLiteDataReader reader, string columnName)
        {
            // Scans every column of the current result set; a reader with no columns returns
            // false.
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Plain == comparison, so the match is exact and case-sensitive: "num" does not
                // match a column named "Num".
                if (reader.GetName(i) == columnName)
                    return true;
            }
            return false;
        }

        #region 表名

        /// <summary>
        /// 查找"版本号+后缀"形式的表中版本最高的表名，没有时返回""
        /// </summary>
        public static string Database_GetMaxVerTableName(DriveMaster.DorveDor _cdx, string suffix)
        {
            // Returns "" when no table qualifies, when the database cannot be opened or when the
            // query fails, so callers must test for an empty result before using it as a table
            // name.
            string tableName = string.Empty;
            Version maxVer = null;
            // AcquireReaderLock throws ApplicationException if the lock is not granted within 100
            // ms. Because the call sits before the try, the finally that releases the lock is not
            // entered on that path. Every reader in this file uses the same pattern.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                // Returning here still runs the outer finally, so the connection is closed and the
                // lock released on this path as well.
                if (!OpenDatabase(_cdx))
                    return tableName;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    // The LIKE pattern is only a coarse pre-filter. SQLite's LIKE ignores ASCII
                    // case and treats '_' or '%' inside the suffix as wildcards, so every returned
                    // name is checked again in the loop.
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name LIKE @suffix";
                    cmd.Parameters.AddWithValue("@suffix", "V%" + suffix);
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader["name"] as string;
                            Version ver;
                            // EndsWith is case-sensitive, so this drops names that LIKE matched
                            // only through case folding or wildcards.
                            if (name == null || !name.EndsWith(suffix))
                                continue;
                            // Strips the leading character and the suffix: with suffix "_Prm",
                            // "V1.2.3_Prm" leaves "1.2.3". Version.TryParse needs at least
                            // major.minor, so "V3_Prm" leaves "3" and the table is skipped.
                            if (!Version.TryParse(name.Substring(1, name.Length - suffix.Length - 1), out ver))
                                continue;
                            // Version compares numerically field by field, so V1.10 beats V1.9,
                            // which a string compare would rank the other way. On equal versions
                            // the table seen first is kept.
                            if (maxVer == null || ver > maxVer)
                            {
                                maxVer = ver;
                                tableName = name;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetMaxVerTableName");
                }
            }
            finally
            {
                // Closes the connection in every path, including after an early return.
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return tableName;
        }

        /// <summary>
        /// 数据库中是否有该表
        /// </summary>
        public static bool Database_TableExists(DriveMaster.DorveDor _cdx, string table)
        {
            // The table name goes in as a bound parameter, so quotes or brackets in it need no
            // escaping. False is also returned when the database cannot be opened or the query
            // throws, so false alone does not prove that the table is absent.
            bool exists = false;
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@name";
                    cmd.Parameters.AddWithValue("@name", table);
                    // count(*) comes back as a long; any count above zero means the table exists.
                    exists = Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "TableExists");
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return exists;
        }

        #endregion

        #region 故障/告警/状态码

        /// <summary>
        /// 读取故障码表，同时建立故障码到序号的字典
        /// </summary>
        public static bool Database_GetErrorCode(DriveMaster.DorveDor _cdx, string table, ref List<Property.ErrorCode> Error)
        {
            // Rebuilds both the caller's list and the shared dicErrorCode in one pass so they stay
            // in step. If a row throws partway, both keep the rows read so far and the method
            // returns false.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (Error == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    // The table name cannot be a SQLite parameter, so it is bracketed into the
                    // text. ORDER BY Num gives the list its numbering order.
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    Error.Clear();
                    _cdx.Data.dicErrorCode.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.ErrorCode err = new Property.ErrorCode();
                            // SQLite returns INTEGER cells as long and TEXT cells as string. A
                            // NULL or differently typed cell fails the is-test and leaves that
                            // field at its default, which is how optional columns are tolerated.
                            if (reader["Num"] is long)
                                err.Number = Convert.ToInt32(reader["Num"]);
                            if (reader["Code"] is string)
                            {
                                err.sIndex = (string)reader["Code"];
                                // Convert.ToInt32 with base 16 accepts an optional "0x" prefix, so
                                // "0x1A" and "1A" both give 26. Non-hex text throws
                                // FormatException, which the catch below turns into a false
                                // return.
                                err.Index = Convert.ToInt32(err.sIndex, 16);
                            }
                            if (reader["Name"] is string)
                                err.Name[0] = (string)reader["Name"];
                            if (reader["ProClr"] is string)
                                err.ProClr = (string)reader["ProClr"];
                            if (reader["ProShield"] is string)
                                err.ProShield = (string)reader["ProShield"];
                            if (reader["ProDistribut"] is string)
                                err.ProDistribut = (string)reader["ProDistribut"];
                            if (reader["ProReset"] is long)
                                err.ProReset = Convert.ToInt32(reader["ProReset"]);
                            if (reader["Group"] is long)
                                err.Group = Convert.ToInt32(reader["Group"]);
                            if (reader["Cause"] is string)
                                err.Cause = (string)reader["Cause"];
                            if (reader["Treatment"] is string)
                                err.Treatment = (string)reader["Treatment"];
                            Error.Add(err);
                            // The dictionary indexer overwrites, so when two rows share a Code the
                            // list keeps both but the dictionary keeps the later row. The uint
                            // cast keeps the bit pattern, so "FFFFFFFF" (int -1) becomes the key
                            // 0xFFFFFFFF.
                            _cdx.Data.dicErrorCode[(uint)err.Index] = new ErrInfo() { Number = err.Number, Name = err.Name[0] };
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetErrorCode");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取告警码表，同时建立告警码到名称的字典
        /// </summary>
        public static bool Database_GetAlarmCode(DriveMaster.DorveDor _cdx, string table, ref List<Property.AlarmCode> Alarm)
        {
            // Same flow as Database_GetErrorCode, but the shared dicAlarmCode maps each hex code
            // to its name only.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (Alarm == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    // Sorting by Num fixes the order in which the alarm list is shown; the
                    // dictionary does not depend on it.
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    Alarm.Clear();
                    _cdx.Data.dicAlarmCode.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.AlarmCode alm = new Property.AlarmCode();
                            if (reader["Num"] is long)
                                alm.Number = Convert.ToInt32(reader["Num"]);
                            if (reader["Code"] is string)
                            {
                                alm.sIndex = (string)reader["Code"];
                                // Hex text to int, as for error codes; "0x1A" or "1A" gives 26.
                                alm.Index = Convert.ToInt32(alm.sIndex, 16);
                            }
                            if (reader["Name"] is string)
                                alm.Name[0] = (string)reader["Name"];
                            if (reader["Cause"] is string)
                                alm.Cause = (string)reader["Cause"];
                            if (reader["Treatment"] is string)
                                alm.Treatment = (string)reader["Treatment"];
                            Alarm.Add(alm);
                            // A duplicate code overwrites the earlier name, while both rows stay
                            // in the Alarm list.
                            _cdx.Data.dicAlarmCode[(uint)alm.Index] = alm.Name[0];
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetAlarmCode");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取状态码表(Code为十六进制文本，Desc为说明)
        /// </summary>
        public static bool Database_GetSysEnumSta(DriveMaster.DorveDor _cdx, string table, ref Dictionary<UInt32, string> EnumSta)
        {
            // Fills a dictionary keyed by hex code. There is no ORDER BY because the dictionary
            // keeps no order.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (EnumSta == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    // The caller's dictionary is emptied first, so a failed read leaves only the
                    // entries read before the error.
                    EnumSta.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row is kept only when both Code and Desc are text; otherwise it is
                            // skipped without error. Convert.ToUInt32 base 16 covers codes up to
                            // FFFFFFFF, and a repeated code keeps the later description.
                            if (reader["Code"] is string && reader["Desc"] is string)
                                EnumSta[Convert.ToUInt32((string)reader["Code"], 16)] = (string)reader["Desc"];
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetSysEnumSta");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 系统初始化状态码，与其它状态码表同一格式
        /// </summary>
        public static bool Database_GetSysInitSta(DriveMaster.DorveDor _cdx, string table, ref Dictionary<UInt32, string> InitCode)
        {
            // Delegates to Database_GetSysEnumSta because the init-status table has the same
            // Code/Desc layout.
            return Database_GetSysEnumSta(_cdx, table, ref InitCode);
        }

        /// <summary>
        /// NMT运行状态，与其它状态码表同一格式
        /// </summary>
        public static bool Database_GetNMTstatus(DriveMaster.DorveDor _cdx, string table, ref Dictionary<UInt32, string> NMTstatus)
        {
            // Same delegation: NMT status tables use the Code/Desc layout too.
            return Database_GetSysEnumSta(_cdx, table, ref NMTstatus);
        }

        /// <summary>
        /// 读取编码器内部故障表
        /// </summary>
        public static bool Database_GetEncEnumSta(DriveMaster.DorveDor _cdx, string table, List<EncInnerFault> EncFaults)
        {
            // EncFaults is passed without ref, so the method clears and fills the caller's own
            // list instance in place.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (EncFaults == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    EncFaults.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            EncInnerFault fault = new EncInnerFault();
                            if (reader["EncPort"] is string)
                                fault.EncPort = (string)reader["EncPort"];
                            if (reader["EncNumber"] is long)
                                fault.EncNumber = Convert.ToInt32(reader["EncNumber"]);
                            // Hex text becomes the uint fault code, for example "0x0103" gives
                            // 259.
                            if (reader["Code"] is string)
                                fault.Code = Convert.ToUInt32((string)reader["Code"], 16);
                            if (reader["Desc"] is string)
                                fault.Desc = (string)reader["Desc"];
                            // Each row is added even when cells are empty, unlike the status
                            // readers, which skip incomplete rows.
                            EncFaults.Add(fault);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetEncEnumSta");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取特定监控项的名称与序号
        /// </summary>
        public static bool Database_GetSpecificMonitorAddr(DriveMaster.DorveDor _cdx, string table, ref Dictionary<string, int> MonitorAddr)
        {
            // Builds a Name-to-Num lookup; rows missing either value are skipped, and a repeated
            // Name keeps the Num of the later row.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (MonitorAddr == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    MonitorAddr.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Both checks must pass before the entry is written, so NULL cells
                            // never reach the dictionary.
                            if (reader["Name"] is string && reader["Num"] is long)
                                MonitorAddr[(string)reader["Name"]] = Convert.ToInt32(reader["Num"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetSpecificMonitorAddr");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        #endregion

        #region 对象字典

        /// <summary>
        /// 读取对象字典。SubIndex为"0x.."的行是子项，"-"为数组/记录的标题行
        /// </summary>
        public static bool Database_GetObjectProp(DriveMaster.DorveDor _cdx, string table, ref List<Property.ObjectData> Obj, bool clear = true)
        {
            // With clear set to false the rows are appended to what the list already holds, which
            // lets a caller merge several tables into one list; duplicates are not filtered.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (Obj == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    if (clear)
                        Obj.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.ObjectData item = new Property.ObjectData();
                            Enums.OBJ_MASKTYPE mask;
                            if (reader["Num"] is long)
                                item.Num = Convert.ToUInt16(reader["Num"]);
                            if (reader["CiAType"] is string)
                                item.CiAType = (string)reader["CiAType"];
                            if (reader["ObjID"] is string)
                                item.ObjID = (string)reader["ObjID"];
                            if (reader["PrmType"] is string)
                                item.PrmType = (string)reader["PrmType"];
                            if (reader["Index"] is string)
                                item.Index = Convert.ToUInt16((string)reader["Index"], 16);
                            // A missing SubIndex becomes "-", the same marker that header rows
                            // carry, so RefreshPropToObj later treats such a row as a header.
                            item.sSubIndex = reader["SubIndex"] is string ? (string)reader["SubIndex"] : "-";
                            // Only text of four or more characters is parsed as hex: "0x01" gives
                            // 1, and "-" leaves subIndex at its default. RefreshPropToObj uses the
                            // same length test to tell sub-items from headers.
                            if (item.sSubIndex.Length >= 4)
                                item.subIndex = Convert.ToByte(item.sSubIndex, 16);
                            if (reader["ObjType"] is string)
                                item.ObjType = (string)reader["ObjType"];
                            if (reader["Name"] is string)
                                item.Name[0] = (string)reader["Name"];
                            if (reader["DataType"] is string)
                                item.DataType = (string)reader["DataType"];
                            if (reader["DirWR"] is string)
                                item.DirWR = (string)reader["DirWR"];
                            // Unknown mask names leave MaskType unchanged; Enum.TryParse also
                            // accepts numeric text.
                            if (reader["Mask"] is string && Enum.TryParse((string)reader["Mask"], out mask))
                                item.MaskType = mask;
                            // The integer is cast straight to PRO_PRIORITY, so whatever number the
                            // cell holds becomes the priority value.
                            if (reader["User"] is long)
                                item.User = (Enums.PRO_PRIORITY)Convert.ToInt32(reader["User"]);
                            if (reader["RW"] is string)
                                item.RW = (string)reader["RW"];
                            if (reader["PDOMap"] is string)
                                item.PDOMap = (string)reader["PDOMap"];
                            if (reader["DevType"] is string)
                                item.DevType = (string)reader["DevType"];
                            if (reader["Desc"] is string)
                                item.Desc = (string)reader["Desc"];
                            // Limits are parsed from text by GetStringValue with 10 as the second
                            // argument. For PRM rows they may later be replaced by the servo
                            // limits in RefreshSVRToObj.
                            if (reader["Vmin"] is string)
                                item.Vmin = (int)DriveMaster.ExFunctions.GetStringValue((string)reader["Vmin"], 10);
                            if (reader["Vmax"] is string)
                                item.Vmax = (int)(long)DriveMaster.ExFunctions.GetStringValue((string)reader["Vmax"], 10);
                            if (reader["Unit"] is string)
                                item.sUnit = (string)reader["Unit"];
                            // The row is added even if every optional column was empty.
                            Obj.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetObjectProp");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 对象字典中映射伺服参数的项(PrmType为PRM，ObjID为参数地址)取伺服参数的名称、范围和单位
        /// </summary>
        public static void RefreshSVRToObj(ref List<Property.ObjectData> Obj, ref List<Property.ServoParameter> Svr)
        {
            // Must run after both lists are filled. It uses the list position in Svr as the
            // parameter address, so it relies on Svr[i] being the parameter at address i.
            int addr;
            foreach (Property.ObjectData item in Obj)
            {
                // Skips rows that are not PRM rows, whose ObjID is not decimal text, or whose
                // address is out of range. For example, ObjID "25" with 20 parameters is skipped,
                // and "0x19" fails int.TryParse and is skipped.
                if (item.PrmType != Enums.OBJ_PRMTYPE.PRM.ToString() || !int.TryParse(item.ObjID, out addr) || addr < 0 || addr >= Svr.Count)
                    continue;
                // Only name slot 0 is replaced, with the parameter's original name; the limits are
                // cast to int.
                item.Name[0] = Svr[addr].Name[(int)Enums.SVRNAME.ORIG];
                item.Vmin = (int)Svr[addr].MinimumValue;
                item.Vmax = (int)Svr[addr].MaximumValue;
                item.sUnit = Svr[addr].UnitText;
            }
        }

        /// <summary>
        /// 设置对象字典的树形显示：数组/记录的标题行可展开，子项(子索引大于0)先收起
        /// </summary>
        public static void RefreshPropToObj(ref List<Property.ObjectData> Obj)
        {
            // Sets tree-display fields in place. A header row is one whose sSubIndex is null or
            // shorter than four characters, such as "-". Each header scans the whole list, so the
            // work grows with the square of the list length.
            foreach (Property.ObjectData item in Obj)
            {
                if (item.sSubIndex == null || item.sSubIndex.Length < 4)
                {
                    var index = item.Index;
                    // Counts sub-rows with the same Index and a parsed SubIndex above 0. A header
                    // for 0x1018 with rows 0x00 to 0x04 gets ChildCount 4, because 0x00 is not
                    // counted.
                    item.ChildCount = Obj.Count(x => x.Index == index && x.sSubIndex?.Length >= 4 && x.subIndex > 0);
                    item.HasChildren = item.ChildCount > 0;
                    // A header with children becomes an expandable parent with a visible expander;
                    // one without stays a plain row with the expander collapsed.
                    item.PCBType = item.HasChildren ? Enums.OBJTYPE.P1C0B0 : Enums.OBJTYPE.P0C0;
                    item.IsParent = item.HasChildren ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (item.subIndex > 0 && Obj.Any(x => x.Index == item.Index && (x.sSubIndex == null || x.sSubIndex.Length < 4)))
                {
                    // Sub-rows are indented and start hidden only when a header row with their
                    // Index exists. Rows with subIndex 0, and sub-rows with no header, keep the
                    // display values they were loaded with.
                    item.PCBType = Enums.OBJTYPE.P0C1;
                    item.MarginLeft = 30;
                    item.IsVisible = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region 设备型号/产品导出

        /// <summary>
        /// 读取数据库中CDRD/CDLD的DevType类型信息
        /// </summary>
        public static bool Database_GetDevTypeCDRDParameter(DriveMaster.DorveDor _cdx, string table, ref List<Property.DBDevTypeCDRD> DTypeCDRD)
        {
            // Each multi-line cell becomes a list of lines. Additional lines of the form
            // "key:value" are also collected into AddInfoCollection.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (DTypeCDRD == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    DTypeCDRD.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.DBDevTypeCDRD dev = new Property.DBDevTypeCDRD();
                            if (reader["Series"] is string)
                                dev.Series = (string)reader["Series"];
                            // SplitLines gives an empty list for a NULL cell, so these lists are
                            // never null.
                            dev.AxisOutputCurrentType = SplitLines(reader["AxisOutputCurrentType"]);
                            dev.VoltageLeval = SplitLines(reader["Voltage"]);
                            dev.EncoderType = SplitLines(reader["EncoderType"]);
                            dev.SafeBrake = SplitLines(reader["SafeBrake"]);
                            dev.CustomNum = SplitLines(reader["CustomNumber"]);
                            dev.AdditionalInfo = SplitLines(reader["Additional"]);
                            // AddInfoCollection belongs to the new object, so it holds only this
                            // row's pairs.
                            AddInfo(dev.AdditionalInfo, dev.AddInfoCollection);
                            DTypeCDRD.Add(dev);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "Database_GetDevTypeCDRDParameter");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取数据库中CCR的DevType类型信息
        /// </summary>
        public static bool Database_GetDevTypeCCRParameter(DriveMaster.DorveDor _cdx, string table, ref List<Property.DBDevTypeCCR> DTypeCCR)
        {
            // Same flow as the CDRD reader, but this table has a NetType column instead of
            // EncoderType and SafeBrake.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (DTypeCCR == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    DTypeCCR.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.DBDevTypeCCR dev = new Property.DBDevTypeCCR();
                            if (reader["Series"] is string)
                                dev.Series = (string)reader["Series"];
                            dev.AxisOutputCurrentType = SplitLines(reader["AxisOutputCurrentType"]);
                            dev.VoltageLeval = SplitLines(reader["Voltage"]);
                            dev.NetType = SplitLines(reader["NetType"]);
                            dev.CustomNum = SplitLines(reader["CustomNumber"]);
                            dev.AdditionalInfo = SplitLines(reader["Additional"]);
                            // Pairs from the Additional lines go into this row's own collection,
                            // as in the CDRD reader.
                            AddInfo(dev.AdditionalInfo, dev.AddInfoCollection);
                            DTypeCCR.Add(dev);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "Database_GetDevTypeCCRParameter");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 多行文本按行拆开(去掉\r)，非文本为空表
        /// </summary>
        private static List<string> SplitLines(object text)
        {
            // "A\r\nB" gives ["A","B"], an empty string gives a single empty line, and a non-text
            // value such as DBNull gives an empty list.
            return text is string ? ((string)text).Replace("\r", "").Split('\n').ToList() : new List<string>();
        }

        /// <summary>
        /// "键:附加信息"行加入字典
        /// </summary>
        private static void AddInfo(List<string> lines, Dictionary<string, string> collection)
        {
            foreach (string line in lines)
            {
                // Splits at every colon and keeps only lines with exactly one. "K: v" adds K→"v",
                // while "K:1:2" and lines without a colon are dropped. Keys and values are
                // trimmed, and a repeated key keeps the later value.
                string[] tmp = line.Split(':');
                if (tmp.Length == 2)
                    collection[tmp[0].Trim()] = tmp[1].Trim();
            }
        }

        /// <summary>
        /// 读取产品信息导出项(ID、生产测试、ADC)
        /// </summary>
        public static bool Database_GetDevInfoExport(DriveMaster.DorveDor _cdx, string table, ref List<Property.DevInfoExport> DIE)
        {
            // Defines the export items in Num order. GetDevInfoValues, the .dev writer and the
            // import matching all walk this list.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (DIE == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    DIE.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.DevInfoExport data = new Property.DevInfoExport();
                            if (reader["Num"] is long)
                                data.Number = Convert.ToInt32(reader["Num"]);
                            if (reader["Addr"] is long)
                                data.Addr = Convert.ToInt32(reader["Addr"]);
                            if (reader["Name"] is string)
                                data.Name = (string)reader["Name"];
                            if (reader["Type"] is string)
                                data.DataType = (string)reader["Type"];
                            if (reader["Unit"] is string)
                                data.Unit = (string)reader["Unit"];
                            // Prop decides where the value comes from ("ID", "TEST" or "ADC") and
                            // whether it is handled as text or number.
                            if (reader["Prop"] is string)
                                data.Prop = (string)reader["Prop"];
                            DIE.Add(data);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetDevInfoExport");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        #endregion

        #region 参数辨识/编码器控制

        /// <summary>
        /// 读取系统参数辨识参数，组名按界面语言显示
        /// </summary>
        public static bool Database_GetPrmIdentSystem(DriveMaster.DorveDor _cdx, string table, ref List<Property.ParameterIdentify> PrmIdent, bool clear = true)
        {
            // Rows come back sorted by Address; clear works as in Database_GetObjectProp.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (PrmIdent == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Address ASC";
                    if (clear)
                        PrmIdent.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.ParameterIdentify item = new Property.ParameterIdentify();
                            if (reader["Address"] is long)
                                item.Address = Convert.ToInt32(reader["Address"]);
                            // The stored integer is mapped to a label in the current UI language,
                            // so the Group text depends on the language active at load time.
                            if (reader["Group"] is long)
                                item.Group = SwitchPRM_IDENTIFY_GROUP4MultiLanguage((Enums.PRM_IDENTIFY_GROUP)Convert.ToInt32(reader["Group"]));
                            if (reader["Name"] is string)
                                item.Name[0] = (string)reader["Name"];
                            if (reader["Priority"] is string)
                                item.Priority = (string)reader["Priority"];
                            if (reader["RW"] is string)
                                item.RW = (string)reader["RW"];
                            if (reader["Unit"] is string)
                                item.sUnit = (string)reader["Unit"];
                            if (reader["Spec"] is string)
                                item.Spec = (string)reader["Spec"];
                            if (reader["Type"] is string)
                                item.Type = (string)reader["Type"];
                            // Default and limits are parsed from text by GetStringValue in the
                            // same way as in the object dictionary reader.
                            if (reader["Vdef"] is string)
                                item.Vdef = (int)DriveMaster.ExFunctions.GetStringValue((string)reader["Vdef"], 10);
                            if (reader["Vmin"] is string)
                                item.Vmin = (int)DriveMaster.ExFunctions.GetStringValue((string)reader["Vmin"], 10);
                            if (reader["Vmax"] is string)
                                item.Vmax = (int)(long)DriveMaster.ExFunctions.GetStringValue((string)reader["Vmax"], 10);
                            PrmIdent.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetPrmIdentSystem");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// Returns the localized label for each of the four named groups; any other value,
        /// including numbers outside the enum, gets the "all" label.
        /// </summary>
        private static string SwitchPRM_IDENTIFY_GROUP4MultiLanguage(Enums.PRM_IDENTIFY_GROUP group)
        {
            switch (group)
            {
                case Enums.PRM_IDENTIFY_GROUP.辨识命令:
                    return DriveMaster.Properties.Res.Helper.辨识命令;
                case Enums.PRM_IDENTIFY_GROUP.辨识参数:
                    return DriveMaster.Properties.Res.Helper.辨识参数;
                case Enums.PRM_IDENTIFY_GROUP.辨识状态:
                    return DriveMaster.Properties.Res.Helper.辨识状态;
                case Enums.PRM_IDENTIFY_GROUP.辨识数据:
                    return DriveMaster.Properties.Res.Helper.辨识数据;
                default:
                    return DriveMaster.Properties.Res.Helper.所有;
            }
        }

        /// <summary>
        /// 读取电机参数辨识(磁极相位角检测)参数
        /// </summary>
        public static bool Database_GetPrmIdentMotor(DriveMaster.DorveDor _cdx, string table, ref List<Property.MotorPrmIdentData> PIMotor, bool clear = true)
        {
            // Index is bracketed because INDEX is an SQL keyword; rows come back sorted by it.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (PIMotor == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY [Index] ASC";
                    if (clear)
                        PIMotor.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.MotorPrmIdentData item = new Property.MotorPrmIdentData();
                            if (reader["Index"] is long)
                                item.Index = Convert.ToInt32(reader["Index"]);
                            if (reader["Group"] is string)
                                item.Group = (string)reader["Group"];
                            if (reader["Name"] is string)
                                item.Name[0] = (string)reader["Name"];
                            if (reader["User"] is long)
                                item.Priority = (Enums.PRO_PRIORITY)Convert.ToInt32(reader["User"]);
                            // True only when the text is "RW" ignoring case, so "R" or "W" alone
                            // gives false.
                            if (reader["RW"] is string)
                                item.RW = ((string)reader["RW"]).ToUpper() == "RW";
                            if (reader["Unit"] is string)
                                item.Unit = (string)reader["Unit"];
                            if (reader["Type"] is string)
                                item.DataType = (string)reader["Type"];
                            if (reader["Desc"] is string)
                                item.Desc = (string)reader["Desc"];
                            // Both the raw text and the parsed value are kept for each limit and
                            // the default, so the text can be shown exactly as stored.
                            if (reader["Vmin"] is string)
                            {
                                item.sVmin = (string)reader["Vmin"];
                                item.Vmin = DriveMaster.ExFunctions.GetStringValue(item.sVmin, 10);
                            }
                            if (reader["Vmax"] is string)
                            {
                                item.sVmax = (string)reader["Vmax"];
                                item.Vmax = DriveMaster.ExFunctions.GetStringValue(item.sVmax, 10);
                            }
                            if (reader["Vdef"] is string)
                            {
                                item.sVdef = (string)reader["Vdef"];
                                item.Vdef = DriveMaster.ExFunctions.GetStringValue(item.sVdef, 10);
                            }
                            if (reader["Remark"] is string)
                                item.Remark = (string)reader["Remark"];
                            // Queue is copied only when the cell is an integer.
                            if (reader["Queue"] is long)
                                item.Queue = Convert.ToInt32(reader["Queue"]);
                            PIMotor.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetPrmIdentMotor");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取编码器控制表：各系列编码器允许的操作(Y/N)
        /// </summary>
        public static bool Database_GetEncoderCtlParameter(DriveMaster.DorveDor _cdx, string table, ref List<Property.EncoderControl> EncoderCtl)
        {
            // Every column is read with as string, so NULL or non-text cells become null; code
            // using these Y/N flags must handle null.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (EncoderCtl == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    EncoderCtl.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.EncoderControl enc = new Property.EncoderControl();
                            // No is-test here: a missing value becomes null instead of keeping a
                            // default.
                            enc.Series = reader["Series"] as string;
                            enc.DevEncoder1 = reader["DevEncoder1"] as string;
                            enc.DevEncoder2 = reader["DevEncoder2"] as string;
                            enc.SvrEncoder1 = reader["SvrEncoder1"] as string;
                            enc.SvrEncoder2 = reader["SvrEncoder2"] as string;
                            enc.IndexEncoder1 = reader["IndexEncoder1"] as string;
                            enc.IndexEncoder2 = reader["IndexEncoder2"] as string;
                            enc.IsErrClear = reader["IsErrClear"] as string;
                            enc.IsErrRead = reader["IsErrRead"] as string;
                            enc.IsSingleClear = reader["IsSingleClear"] as string;
                            enc.IsMultiClear = reader["IsMultiClear"] as string;
                            enc.IsInitSet = reader["IsInitSet"] as string;
                            EncoderCtl.Add(enc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetEncoderCtlParameter");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        #endregion

        #region 机械特性分析

        /// <summary>
        /// 读取机械特性分析参数
        /// </summary>
        public static bool Database_MechAnalysis(DriveMaster.DorveDor _cdx, string table, List<Property.MechAnalysisParam> MAParam)
        {
            // The limits are kept as text and not parsed, unlike the parameter identification
            // readers.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (MAParam == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    MAParam.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.MechAnalysisParam item = new Property.MechAnalysisParam();
                            if (reader["Num"] is long)
                                item.Num = Convert.ToInt32(reader["Num"]);
                            // Text columns become null when their cell is NULL.
                            item.Name = reader["Name"] as string;
                            item.DataType = reader["Type"] as string;
                            item.UpperLimit = reader["Vmax"] as string;
                            item.LowerLimit = reader["Vmin"] as string;
                            item.RWAttributes = reader["RW"] as string;
                            item.Description = reader["Desc"] as string;
                            item.Unit = reader["Unit"] as string;
                            MAParam.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "MechAnalysis");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取机械特性分析故障说明
        /// </summary>
        public static bool Database_MechFault(DriveMaster.DorveDor _cdx, string table, List<Property.MechAnalysisFault> MAFault)
        {
            // Reads each fault name together with its suggested action, in Num order.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (MAFault == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    MAFault.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.MechAnalysisFault item = new Property.MechAnalysisFault();
                            if (reader["Num"] is long)
                                item.Num = Convert.ToInt32(reader["Num"]);
                            item.FaultName = reader["Name"] as string;
                            item.Suggest = reader["Suggest"] as string;
                            MAFault.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "MechFault");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取机械特性分析参数名称与序号的对应
        /// </summary>
        public static bool Database_MAParamMap(DriveMaster.DorveDor _cdx, string table, Dictionary<string, int> MAParamMap)
        {
            // Same Name-to-Num mapping as Database_GetSpecificMonitorAddr; incomplete rows are
            // skipped and a repeated Name keeps the later Num.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (MAParamMap == null)
                    return false;
                if (!OpenDatabase(_cdx))
                    return false;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "]";
                    MAParamMap.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (reader["Name"] is string && reader["Num"] is long)
                                MAParamMap[(string)reader["Name"]] = Convert.ToInt32(reader["Num"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "MAParamMap");
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        #endregion

        #region 产品信息备份文件

        /// <summary>
        /// 导出/导入产品信息备份文件(SQLite，表DevInfoExport)。导出时取ID、生产测试和ADC的当前值，
        /// 导入时按序号填回_cdx.Data.DIE并标记Import
        /// </summary>
        public static bool File_DevInfo(bool IsExport, DriveMaster.DorveDor _cdx, ref string fileName)
        {
            // fileName returns the chosen path. The method returns false on cancel, failed
            // validation or error, and the last-used folder is saved only when it reaches the end.
            String error = String.Empty;
            SQLiteCommand sqlite_cmd = null;
            if (_cdx == null) return false;
            string path = String.Empty;
            // The last-used folder is read from the registry. The Config folder is created first
            // so that the fallback path always exists.
            DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "DevInfo", ref path);
            if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
            {
                Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
            }
            // An empty, null or no-longer-existing folder falls back to Config.
            if (path == string.Empty || path == null || !Directory.Exists(path))
            {
                path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
            }
            if (IsExport)
            {
                //导出
                if (_cdx.Data.Info.ID.DeviceName.Value.Length == 0)
                    error = DriveMaster.Properties.Res.Helper.设备名称不可为空;
                // When both fields are empty this second assignment replaces the first, so only
                // the serial-number message is shown.
                if (_cdx.Data.Info.ID.SerialNumber.Value.Length == 0)
                    error = DriveMaster.Properties.Res.Helper.序列号不可为空;
                if (error.Length > 0)
                {
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.导出设备信息提示 + "\r\n" + error,
                         DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK);
                    return false;
                }
                // Suggests a name built from the device name, SN and current date; an empty result
                // means the dialog was cancelled.
                fileName = DriveMaster.ExFunctions.CreateFile(_cdx.Data.Info.ID.DeviceName.Value
                    + "_" + _cdx.SN + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".dev", "dev", path);
                if (fileName.Length == 0)
                    return false;
                // The values are refreshed before the file is opened, so the file holds current
                // readings.
                GetDevInfoValues(_cdx);
                try
                {
                    if (!OpenDatabase(_cdx, fileName, true))
                        return false;
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    // IF NOT EXISTS lets the export write into an existing .dev file. With Num as
                    // primary key, REPLACE overwrites rows with the same Num and keeps the others.
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS [DevInfoExport] (Num INTEGER PRIMARY KEY, Addr INTEGER, sName TEXT, sType TEXT, sProp TEXT, sValue TEXT)";
                    sqlite_cmd.ExecuteNonQuery();
                    // BEGIN and COMMIT put all rows in one transaction. If an insert throws,
                    // COMMIT is skipped and the connection is closed in the catch, so SQLite
                    // discards the uncommitted rows.
                    sqlite_cmd.CommandText = "BEGIN;";
                    sqlite_cmd.ExecuteNonQuery();
                    foreach (Property.DevInfoExport die in _cdx.Data.DIE)
                    {
                        sqlite_cmd.CommandText = "REPLACE INTO [DevInfoExport](Num, Addr, sName, sType, sProp, sValue) VALUES (@Num, @Addr, @sName, @sType, @sProp, @sValue)";
                        // The same command object is reused, so its parameters are cleared each
                        // time; otherwise AddWithValue would stack duplicate names.
                        sqlite_cmd.Parameters.Clear();
                        sqlite_cmd.Parameters.AddWithValue("@Num", die.Number);
                        sqlite_cmd.Parameters.AddWithValue("@Addr", die.Addr);
                        sqlite_cmd.Parameters.AddWithValue("@sName", die.Name);
                        sqlite_cmd.Parameters.AddWithValue("@sType", die.DataType);
                        sqlite_cmd.Parameters.AddWithValue("@sProp", die.Prop);
                        sqlite_cmd.Parameters.AddWithValue("@sValue", die.sValue);
                        sqlite_cmd.ExecuteNonQuery();
                    }
                    // Cleared so that no row parameters remain bound to the COMMIT statement.
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.CommandText = "COMMIT;";
                    sqlite_cmd.ExecuteNonQuery();

                    MessageBox.Show(DriveMaster.Properties.Res.Helper.提示导出成功 + "\r\n" + fileName,
                         DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex?.StackTrace + "\r\n" + sqlite_cmd?.CommandText, "File_DevInfo");
                    _cdx.sqlite.Close();
                    return false;
                }
                _cdx.sqlite.Close();
            }
            else
            {
                //导入
                fileName = DriveMaster.ExFunctions.SelectFile(_cdx.Data.Info.ID.DeviceName.Value
                    + "_" + _cdx.SN + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".dev", path, "dev");
                // An empty name means the open dialog was cancelled.
                if (fileName.Length == 0)
                    return false;
                List<Property.DevInfoExport> lsFile = ReadDevInfoFile(_cdx, fileName);
                // ReadDevInfoFile has already shown its message when it returns null.
                if (lsFile == null)
                    return false;
                // Each item gets its Import flag: true when the file has a row with the same
                // Number, false otherwise. Values of unmatched items are left as they were, and
                // file rows with no matching Number are ignored.
                foreach (Property.DevInfoExport die in _cdx.Data.DIE)
                {
                    Property.DevInfoExport data = lsFile.Find(x => x.Number == die.Number);
                    die.Import = data != null;
                    if (data != null)
                        SetDevInfoValue(die, data.sValue);
                }
            }
            // Stores the folder of the file just used, for export and import alike.
            DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "DevInfo", System.IO.Path.GetDirectoryName(fileName));
            return true;
        }

        /// <summary>
        /// 离线时读取产品信息备份文件，返回其中各项
        /// </summary>
        public static List<Property.DevInfoExport> File_ImportDevInfo(DriveMaster.DorveDor _cdx, ref string fileName)
        {
            // Offline variant: it leaves _cdx.Data.DIE untouched and returns the file rows. Cancel
            // and an unreadable file both yield an empty list, never null; fileName stays empty
            // only on cancel.
            string path = String.Empty;
            DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "DevInfo", ref path);
            if (path == string.Empty || path == null || !Directory.Exists(path))
            {
                path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
            }
            fileName = DriveMaster.ExFunctions.SelectFile("*.dev", path, "dev");
            if (fileName.Length == 0)
                return new List<Property.DevInfoExport>();
            List<Property.DevInfoExport> lsFile = ReadDevInfoFile(_cdx, fileName);
            if (lsFile == null)
                return new List<Property.DevInfoExport>();
            // The folder is remembered only after the file has been read.
            DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "DevInfo", System.IO.Path.GetDirectoryName(fileName));
            return lsFile;
        }

        /// <summary>
        /// 产品信息导出项取当前值：ID项取ID行(Addr为ID序号)，TEST项取生产测试值，ADC项取ADC值
        /// </summary>
        private static void GetDevInfoValues(DriveMaster.DorveDor _cdx)
        {
            // Fills values for export by Prop. "ID" takes the text from lsID[Addr], and "TEST" and
            // "ADC" take the Value of the entry at Addr. An Addr past the end of its list leaves
            // the previous value, and other Prop values are not touched.
            foreach (Property.DevInfoExport die in _cdx.Data.DIE)
            {
                switch (die.Prop)
                {
                    case "ID":
                        if (die.Addr < _cdx.Data.lsID.Count)
                            die.sValue = _cdx.Data.lsID[die.Addr].DeviceDataBaseVerion?.Trim('\0').Trim();
                        break;
                    case "TEST":
                        if (die.Addr < _cdx.Data.Test.Count)
                            die.Value = _cdx.Data.Test[die.Addr].Value;
                        break;
                    case "ADC":
                        if (die.Addr < _cdx.Data.Adc.Count)
                            die.Value = _cdx.Data.Adc[die.Addr].Value;
                        break;
                }
            }
        }

        /// <summary>
        /// 数值项经Value(按数据类型格式化)，文本项直接写sValue
        /// </summary>
        private static void SetDevInfoValue(Property.DevInfoExport die, string value)
        {
            if (die.Prop == "ID")
                die.sValue = value;
            else
                die.Value = (float)Convert.ToDouble(value);
        }

        /// <summary>
        /// 读取产品信息备份文件，格式不对时提示并返回null
        /// </summary>
        private static List<Property.DevInfoExport> ReadDevInfoFile(DriveMaster.DorveDor _cdx, string fileName)
        {
            // Returns null on failure, not an empty list, so callers can tell an unreadable file
            // from one with no rows.
            List<Property.DevInfoExport> lsFile = new List<Property.DevInfoExport>();
            SQLiteCommand sqlite_cmd = null;
            try
            {
                if (!OpenDatabase(_cdx, fileName, false))
                    return null;
                sqlite_cmd = _cdx.sqlite.CreateCommand();
                // Reads back the table layout that File_DevInfo writes: Num, Addr, sName, sType,
                // sProp, sValue.
                sqlite_cmd.CommandText = "SELECT * FROM [DevInfoExport] ORDER BY Num";
                using (SQLiteDataReader SQLite_Reader = sqlite_cmd.ExecuteReader())
                    while (SQLite_Reader.Read())
                    {
                        Property.DevInfoExport die = new Property.DevInfoExport();
                        if (SQLite_Reader["Num"] is Int64)
                            die.Number = Convert.ToInt32(SQLite_Reader["Num"]);
                        if (SQLite_Reader["Addr"] is Int64)
                            die.Addr = Convert.ToInt32(SQLite_Reader["Addr"]);
                        die.Name = SQLite_Reader["sName"] as string;
                        die.DataType = SQLite_Reader["sType"] as string;
                        // Prop must be set before SetDevInfoValue, because that method chooses
                        // text or number by Prop.
                        die.Prop = SQLite_Reader["sProp"] as string;
                        SetDevInfoValue(die, SQLite_Reader["sValue"] as string);
                        // Every row read from the file is marked as imported.
                        die.Import = true;
                        lsFile.Add(die);
                    }
            }
            catch (Exception Exp)
            {
                // Any exception, such as a missing table or a non-numeric value, is reported as a
                // wrong file format.
                MessageBox.Show(DriveMaster.Properties.Res.Helper.文件格式不正确 + "\r\n" + sqlite_cmd?.CommandText, "File_DevInfo");
                _cdx.sqlite?.Close();
                return null;
            }
            _cdx.sqlite.Close();
            return lsFile;
        }

        #endregion

        #region 伺服参数文件

        /// <summary>
        /// 导出伺服参数文件(*.svr，SQLite)：表DeviceInfo存设备名称、产品型号、参数版本和固件分支号，
        /// 表ServoParameter存各参数。sFile为空时选择文件，否则覆盖写入sFile
        /// </summary>
        public static bool ServoParam_Export(ref List<Property.ServoParameter> Svr, string devName, List<string> lsID, object svrVersion, ref string sFile, DriveMaster.DorveDor _cdx)
        {
            // When sFile is given the method writes to it without a dialog; otherwise it asks for
            // a file. The registry folder is updated only on success.
            SQLiteCommand sqlite_cmd = null;
            if (Svr == null || _cdx == null) return false;
            if (sFile == null || sFile.Length == 0)
            {
                string path = String.Empty;
                DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "ServoParameter", ref path);
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
                }
                if (path == string.Empty || path == null || !Directory.Exists(path))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
                }
                // Suggests devName plus the date with a .svr extension; an empty result means the
                // dialog was cancelled.
                sFile = DriveMaster.ExFunctions.CreateFile(devName + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".svr", "svr", path);
                if (sFile.Length == 0)
                    return false;
            }
            try
            {
                if (!OpenDatabase(_cdx, sFile, true))
                    return false;
                sqlite_cmd = _cdx.sqlite.CreateCommand();
                // Both tables use IF NOT EXISTS and writes use REPLACE, so an existing file is
                // updated row by row by key.
                sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS [DeviceInfo](sName TEXT PRIMARY KEY, sValue TEXT)";
                sqlite_cmd.ExecuteNonQuery();
                sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS [ServoParameter] (Addr INTEGER PRIMARY KEY, Name TEXT, [Index] TEXT, SubIndex INTEGER, [Type] TEXT, Mask TEXT, RW TEXT, Value TEXT, [Group] TEXT, DefVer INTEGER)";
                sqlite_cmd.ExecuteNonQuery();
                sqlite_cmd.CommandText = "BEGIN;";
                sqlite_cmd.ExecuteNonQuery();
                // Four fixed keys, in the same order that ServoParam_Import reads them back into
                // lsInfo.
                string[] names = { "DeviceName", "ProductType", "ServoParameterVersion", "FirmwareBranchNumber" };
                // Each value falls back when lsID is short. For example, with two entries
                // FirmwareBranchNumber is written as "", and with none the device name is devName.
                string[] values = { lsID.Count > 0 ? lsID[0] : devName, lsID.Count > 1 ? lsID[1] : "", Convert.ToString(svrVersion), lsID.Count > 2 ? lsID[2] : "" };
                for (int i = 0; i < names.Length; i++)
                {
                    sqlite_cmd.CommandText = "REPLACE INTO [DeviceInfo](sName, sValue) VALUES (@sName, @sValue)";
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.Parameters.AddWithValue("@sName", names[i]);
                    // Null values are stored as "", so import never sees NULL here.
                    sqlite_cmd.Parameters.AddWithValue("@sValue", values[i] ?? "");
                    sqlite_cmd.ExecuteNonQuery();
                }
                foreach (Property.ServoParameter item in Svr)
                {
                    sqlite_cmd.CommandText = "REPLACE INTO [ServoParameter](Addr, Name, [Index], SubIndex, [Type], Mask, RW, Value, [Group], DefVer) " +
                                             "VALUES (@Addr, @Name, @Index, @SubIndex, @Type, @Mask, @RW, @Value, @Group, @DefVer)";
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.Parameters.AddWithValue("@Addr", item.Address);
                    sqlite_cmd.Parameters.AddWithValue("@Name", item.Name[(int)Enums.SVRNAME.ORIG] ?? "");
                    // Index is written as four-digit uppercase hex, so 0x1A gives "001A"; import
                    // parses it back with base 16.
                    sqlite_cmd.Parameters.AddWithValue("@Index", item.Index.ToString("X4"));
                    sqlite_cmd.Parameters.AddWithValue("@SubIndex", item.SubIndex);
                    // Enums are stored by name so that Enum.TryParse on import restores them.
                    sqlite_cmd.Parameters.AddWithValue("@Type", item.Attribute.DataType.ToString());
                    sqlite_cmd.Parameters.AddWithValue("@Mask", item.Attribute.MaskType.ToString());
                    sqlite_cmd.Parameters.AddWithValue("@RW", item.Attribute.RW ?? "");
                    // Import reads Value back with Convert.ToInt64, so the round trip works while
                    // ToString produces integer text.
                    sqlite_cmd.Parameters.AddWithValue("@Value", item.Value.ToString());
                    sqlite_cmd.Parameters.AddWithValue("@Group", item.Group ?? "");
                    // With Addr as primary key, a later item with the same Address overwrites the
                    // earlier row.
                    sqlite_cmd.Parameters.AddWithValue("@DefVer", item.DefaultVersion);
                    sqlite_cmd.ExecuteNonQuery();
                }
                sqlite_cmd.Parameters.Clear();
                sqlite_cmd.CommandText = "COMMIT;";
                sqlite_cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex?.StackTrace + "\r\n" + sqlite_cmd?.CommandText, "ServoParam_Export");
                _cdx.sqlite?.Close();
                return false;
            }
            // Closed only after COMMIT; the error path closes in the catch.
            _cdx.sqlite.Close();
            DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "ServoParameter", System.IO.Path.GetDirectoryName(sFile));
            return true;
        }

        /// <summary>
        /// 导入伺服参数文件(*.svr)。lsInfo返回设备名称、产品型号、参数版本和固件分支号。
        /// IsCheck为true时产品型号(末段取前三位)须与devType相同，否则禁止导入
        /// </summary>
        public static bool ServoParam_Import(bool IsCheck, string devType, ref List<Property.ServoParameter> Svr, ref List<string> lsInfo, ref string sFile)
        {
            // Uses its own connection instead of _cdx. lsInfo and Svr are refilled, and the method
            // returns false on cancel, model mismatch or error.
            SQLiteCommand sqlite_cmd = null;
            if (Svr == null || lsInfo == null) return false;
            string path = String.Empty;
            DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "ServoParameter", ref path);
            if (path == string.Empty || path == null || !Directory.Exists(path))
            {
                path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
            }
            sFile = DriveMaster.ExFunctions.SelectFile("*.svr", path, "svr");
            if (sFile.Length == 0)
                return false;
            // The using block disposes the connection on every path, including the returns inside
            // it.
            using (SQLiteConnection sqlite = new SQLiteConnection("Data Source = " + sFile + "; Version = 3;"))
            {
                try
                {
                    sqlite.Open();
                    sqlite_cmd = sqlite.CreateCommand();
                    lsInfo.Clear();
                    // lsInfo always gets four entries in this order, with "" for a missing key, so
                    // lsInfo[1] below always exists.
                    foreach (string name in new string[] { "DeviceName", "ProductType", "ServoParameterVersion", "FirmwareBranchNumber" })
                    {
                        sqlite_cmd.CommandText = "SELECT sValue FROM [DeviceInfo] WHERE sName=@sName";
                        sqlite_cmd.Parameters.Clear();
                        sqlite_cmd.Parameters.AddWithValue("@sName", name);
                        lsInfo.Add(sqlite_cmd.ExecuteScalar() as string ?? "");
                    }
                    sqlite_cmd.Parameters.Clear();
                    // The check comes before Svr.Clear, so a rejected file leaves Svr unchanged,
                    // although lsInfo already holds the file's info.
                    if (IsCheck && ProductModel(lsInfo[1]) != ProductModel(devType))
                    {
                        MessageBox.Show(DriveMaster.Properties.Res.Helper.该文件的产品型号与设备产品型号不一致禁止导入,
                            DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK);
                        return false;
                    }
                    sqlite_cmd.CommandText = "SELECT * FROM [ServoParameter] ORDER BY Addr";
                    // Once cleared, a row that throws leaves Svr partly filled while the method
                    // returns false.
                    Svr.Clear();
                    using (SQLiteDataReader reader = sqlite_cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.ServoParameter item = new Property.ServoParameter();
                            Enums.SVR_DATATYPE dataType;
                            Enums.SVR_MASKTYPE maskType;
                            if (reader["Addr"] is long)
                                item.Address = Convert.ToInt32(reader["Addr"]);
                            if (reader["Name"] is string)
                            {
                                // The stored name goes into both the original and the custom name
                                // slots.
                                item.Name[(int)Enums.SVRNAME.ORIG] = (string)reader["Name"];
                                item.Name[(int)Enums.SVRNAME.CUSTOM] = (string)reader["Name"];
                            }
                            if (reader["Index"] is string)
                                item.Index = Convert.ToUInt16((string)reader["Index"], 16);
                            if (reader["SubIndex"] is long)
                                item.SubIndex = Convert.ToInt32(reader["SubIndex"]);
                            // Unknown type or mask names keep the attribute defaults.
                            if (reader["Type"] is string && Enum.TryParse((string)reader["Type"], out dataType))
                                item.Attribute.DataType = dataType;
                            if (reader["Mask"] is string && Enum.TryParse((string)reader["Mask"], out maskType))
                                item.Attribute.MaskType = maskType;
                            if (reader["RW"] is string)
                                item.Attribute.RW = (string)reader["RW"];
                            if (reader["Group"] is string)
                                item.Group = (string)reader["Group"];
                            if (reader["DefVer"] is long)
                                item.DefaultVersion = Convert.ToInt32(reader["DefVer"]);
                            // Non-integer text throws here, and the catch reports it as a wrong
                            // file format.
                            if (reader["Value"] is string)
                                item.Value = Convert.ToInt64((string)reader["Value"]);
                            Svr.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any error, such as missing tables, gets the wrong-format message.
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.文件格式不正确 + "\r\n" + sqlite_cmd?.CommandText, "ServoParam_Import");
                    return false;
                }
            }
            // Only reached after a full read.
            DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "ServoParameter", System.IO.Path.GetDirectoryName(sFile));
            return true;
        }

        /// <summary>
        /// 产品型号比较用：末段只取前三位(定制编号)
        /// </summary>
        private static string ProductModel(string type)
        {
            // Null becomes "", then NUL characters and whitespace are trimmed, and the text is
            // split on '-'. Split always returns at least one element, so the last index is valid.
            string[] parts = (type ?? "").Trim('\0').Trim().Split('-');
            // The last segment is cut to three characters, so "AB-12-34567" becomes "AB-12-345"
            // while "AB-12-34" stays as it is. Two types that differ only after the third
            // character of the last segment compare equal.
            if (parts[parts.Length - 1].Length > 3)
                parts[parts.Length - 1] = parts[parts.Length - 1].Substring(0, 3);
            return string.Join("-", parts);
        }

        #endregion
    }
}
