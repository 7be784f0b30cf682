/*
 * Reads drive configuration tables from a SQLite file into caller-supplied lists: servo
 * parameters, parameter units, monitor items, command status descriptions and IO bit definitions.
 * Every reader takes the shared reader lock and opens the connection held on the DorveDor context
 * through OpenDatabase. It then fills the caller's collection, and its finally block closes the
 * connection and releases the lock, so each call starts from a closed connection that OpenDatabase
 * reopens. Icon strips are cut into static lists once and reused. LoadIcon must run before servo
 * parameters are read, because their icons are picked from lsSvrProp by index.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Data.SQLite;
using System.Data.Common;
using System.Collections.Generic;
using System.Diagnostics;
using DriveMaster;
using DriveMaster.Properties.Res;

namespace DorveDor
{
    public partial class Database
    {
        /// <summary>
        /// Icon strip for servo parameters. Database_GetSvrParamProp indexes it 0 to 8 by mask
        /// type, writability and effect time, so the image must supply at least nine entries.
        /// </summary>
        public static List<BitmapSource> lsSvrProp = null;
        public static List<BitmapSource> lsSvrGroup = null;
        /// <summary>
        /// Monitor group icons, indexed by the numeric value of Enums.MON_GROUP. The list is loaded
        /// on the first Database_GetMonitorProp call rather than in LoadIcon.
        /// </summary>
        public static List<BitmapSource> lsMonGroup = null;

        public static List<BitmapSource> lsTryGroup = null;
        public static List<BitmapSource> lsTestGroup = null;
        public static List<BitmapSource> lsFirmwareSta = null;

        public static List<BitmapSource> lsDicProp = null;

        /// <summary>
        /// Cuts each icon image only while its list is still null, so repeated calls keep the lists
        /// already loaded. Always returns true; a loading failure inside ExFunctions.BitmapCut is
        /// not caught here.
        /// </summary>
        public static bool LoadIcon()
        {
            if (lsSvrProp == null)
            {
                lsSvrProp = ExFunctions.BitmapCut("Src/ServoParm/Img/SvrProp.png", 0, 0, 0, 0);
            }
            if(lsSvrGroup == null)
            {
                lsSvrGroup = ExFunctions.BitmapCut("Src/ServoParm/Img/SvrGroup.png", 0, 0, 0, 0);
            }
            if (lsFirmwareSta == null)
            {
                lsFirmwareSta = ExFunctions.BitmapCut("Src/Img/FirmwareSta.png", 0, 0, 0, 0);
            }
            return true;
        }

        /// <summary>
        /// Opens the context's own database file (_cdx.dbFile). With create set, a missing file is
        /// first created as an empty SQLite database; without it, a missing file returns false
        /// before any connection is touched. An existing connection that is already open is reused
        /// as is. Only a null or Closed connection is replaced by a new one.
        /// </summary>
        public static bool OpenDatabase(DriveMaster.DorveDor _cdx, bool create = false)
        {
            if(create)
            {
                if (!File.Exists(_cdx.dbFile))
                    SQLiteConnection.CreateFile(_cdx.dbFile);
            }

            if (!File.Exists(_cdx.dbFile))
                return false;

            // The connection string is the same in both branches; only the condition for building
            // a new connection differs.
            if (_cdx.sqlite == null)
            {
                try
                {
                    _cdx.sqlite = new SQLiteConnection("Data Source = " + _cdx.dbFile + "; Version = 3;");
                    _cdx.sqlite.Open();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "OpenDatabase Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                if (_cdx.sqlite.State == System.Data.ConnectionState.Closed)
                {
                    try
                    {
                        _cdx.sqlite = new SQLiteConnection("Data Source = " + _cdx.dbFile + "; Version = 3;");
                        _cdx.sqlite.Open();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "OpenDatabase Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
            }

            // Reports success by the final state, so a connection left in a state other than
            // Closed or Open (for example Broken) yields false without a reopen attempt.
            return _cdx.sqlite.State == System.Data.ConnectionState.Open ? true : false;
        }

        /// <summary>
        /// Same as the other overload, but opens the given file instead of _cdx.dbFile. The
        /// existing connection is still the one stored on _cdx, so whichever file was opened last
        /// is what later calls to the single-argument overload reuse while it stays open.
        /// </summary>
        public static bool OpenDatabase(DriveMaster.DorveDor _cdx, string dbFile, bool create = false)
        {
            if (create)
            {
                if (!File.Exists(dbFile))
                    SQLiteConnection.CreateFile(dbFile);
            }

            if (!File.Exists(dbFile))
                return false;
            // File.Exists has already rejected an empty path, so Substring(0, 1) always has a
            // character to read here.
            if (dbFile.Substring(0, 1) == "\\")
            {
                // A path starting with a backslash is rewritten with forward slashes before it
                // goes into the connection string. For example, \\host\share\a.db first has its
                // leading double backslash become // and then each remaining single backslash
                // become /, giving //host/share/a.db.
                dbFile = dbFile.Replace("\\\\", "//");
                dbFile = dbFile.Replace("\\", "/");
            }
            if (_cdx.sqlite == null)
            {
                try
                {
                    _cdx.sqlite = new SQLiteConnection("Data Source = " + dbFile + "; Version = 3;");
                    _cdx.sqlite.Open();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "OpenDatabase Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                if (_cdx.sqlite.State == System.Data.ConnectionState.Closed)
                {
                    try
                    {
                        _cdx.sqlite = new SQLiteConnection("Data Source = " + dbFile + "; Version = 3;");
                        _cdx.sqlite.Open();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "OpenDatabase Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
            }

            return _cdx.sqlite.State == System.Data.ConnectionState.Open ? true : false;
        }

        /// <summary>
        /// Rebuilds listCmds with one CommandInfo per name of Enums.CMD, in declaration order. Each
        /// entry receives the DescCn text of the matching CmdSetStatus row, split into one string
        /// per line. Names with no row, or a non-string DescCn, keep only their Command field.
        /// Returns false when listCmds is null, the file cannot be opened, or any query throws.
        /// </summary>
        public static bool Database_GetSetStatusDesc(DriveMaster.DorveDor _cdx, string dbFile, ref List<Property.CommandInfo> listCmds)
        {
            // Waits up to 100 ms for the shared reader lock before touching the connection.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (listCmds == null)
                    return false;
                if (!OpenDatabase(_cdx, dbFile))
                    return false;
                // i tracks the entry just added: the list was cleared, so the item for the n-th
                // enum name sits at index n.
                int i = 0;
                listCmds.Clear();

                foreach (var item in Enum.GetNames(typeof(Enums.CMD)))
                {
                    listCmds.Add(new Property.CommandInfo() { Command = item });
                    try
                    {
                        cmd = _cdx.sqlite.CreateCommand();
                        // Uses a parameter for the code, so enum names are passed as values and
                        // not spliced into the SQL.
                        cmd.CommandText = "SELECT * FROM [CmdSetStatus] WHERE Code=@code";
                        cmd.Parameters.AddWithValue("@code", item.ToString());
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                if (reader["DescCn"] is string)
                                {
                                    string str = reader["DescCn"] as string;
                                    listCmds[i].SetStatusDescription = str.Split('\n').ToList<string>();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _cdx.sqlite.Close();
                        // cmd is assigned before anything in the try can throw, so CommandText is
                        // available for the message.
                        MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetCommandFrame");
                        return false;
                    }
                    i++;
                }
            }
            finally
            {
                // Closing here means each call leaves the connection closed; the next OpenDatabase
                // call sees Closed and builds a new connection.
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// Reads every row of the named table in ascending Addr order and appends one
        /// ServoParameter per row. When clear is false, the rows are added after the existing
        /// entries. Each column is copied only when the reader returns the expected CLR type, so
        /// NULL or differently typed cells leave the item's defaults. The single-argument
        /// OpenDatabase is used, so the table is read from _cdx.dbFile or from whichever file the
        /// open connection already points at.
        /// </summary>
        public static bool Database_GetSvrParamProp(DriveMaster.DorveDor _cdx, string table, ref List<Property.ServoParameter> Svr, bool clear = true)
        {
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (Svr == null)
                {
                    return false;
                }
                if (!OpenDatabase(_cdx))
                {
                    return false;
                }
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Addr ASC";
                    // The list is cleared only after the command is built and before execution. A
                    // failing query therefore leaves it empty when clear is set.
                    if (clear)
                        Svr.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.ServoParameter item = new Property.ServoParameter();
                            if (reader["Addr"] is Int32)
                                item.Address = (Int32)reader["Addr"];
                            if (reader["Name"] is string)
                            {
                                // The database name seeds both the original and the custom name
                                // slots, so a custom name starts equal to the original.
                                item.Name[(int)Enums.SVRNAME.ORIG] = (string)reader["Name"];
                                item.Name[(int)Enums.SVRNAME.CUSTOM] = (string)reader["Name"];
                            }
                            if (reader["Index"] is string)
                                item.Index = Convert.ToUInt16("0x" + reader["Index"].ToString(), 16);
                            if (reader["SubIndex"] is Int64)
                                item.SubIndex = Convert.ToInt32(reader["SubIndex"]);
                            // Group is numeric text; it is cast to Enums.SVR_GROUP and stored as
                            // that enum member's name.
                            if (reader["Group"] is string)
                                item.Group = ((Enums.SVR_GROUP)Convert.ToInt32(reader["Group"])).ToString();
                            if (reader["Type"] is string)
                            {
                                // Any type text other than the four listed, such as lower case,
                                // falls back to INT32.
                                switch ((string)reader["Type"])
                                {
                                    case "INT32":
                                        item.Attribute.DataType = Enums.SVR_DATATYPE.INT32;
                                        break;
                                    case "UINT32":
                                        item.Attribute.DataType = Enums.SVR_DATATYPE.UINT32;
                                        break;
                                    case "INT16":
                                        item.Attribute.DataType = Enums.SVR_DATATYPE.INT16;
                                        break;
                                    case "UINT16":
                                        item.Attribute.DataType = Enums.SVR_DATATYPE.UINT16;
                                        break;
                                    default:
                                        item.Attribute.DataType = Enums.SVR_DATATYPE.INT32;
                                        break;
                                }
                            }
                            if (reader["Right"] is string)
                                item.Attribute.UserPriority = (Enums.PRO_PRIORITY)Convert.ToInt32(reader["Right"]);
                            if (reader["EffTime"] is string)
                                item.Attribute.Effect = (string)reader["EffTime"];
                            if (reader["IsWrSvrOn"] is string)
                                item.Attribute.WrSvrOn = (string)reader["IsWrSvrOn"];
                            if (reader["RW"] is string)
                                item.Attribute.RW = (string)reader["RW"];
                            if (reader["Mask"] is string)
                            {
                                // The database mask names map to SVR_MASKTYPE: RANGE to VALUE,
                                // BYTE_MASK to BYTES, BIT_MASK to BITS, and anything else to
                                // OTHERS.
                                switch ((string)reader["Mask"])
                                {
                                    case "RANGE":
                                        item.Attribute.MaskType = Enums.SVR_MASKTYPE.VALUE;
                                        break;
                                    case "BYTE_MASK":
                                        item.Attribute.MaskType = Enums.SVR_MASKTYPE.BYTES;
                                        break;
                                    case "BIT_MASK":
                                        item.Attribute.MaskType = Enums.SVR_MASKTYPE.BITS;
                                        break;
                                    default:
                                        item.Attribute.MaskType = Enums.SVR_MASKTYPE.OTHERS;
                                        break;
                                }
                            }
                            if (reader["Vdef"] is string)
                                item.DefaultValue = (Int64)ExFunctions.GetStringValue((string)reader["Vdef"], 10);
                            if (reader["Vmin"] is string)
                                item.MinimumValue = (Int64)ExFunctions.GetStringValue((string)reader["Vmin"], 10);
                            if (reader["Vmax"] is string)
                                item.MaximumValue = (Int64)ExFunctions.GetStringValue((string)reader["Vmax"], 10);
                            if (reader["Unit"] is string)
                                item.UnitText = (string)reader["Unit"];
                            if (reader["Remark"] is string)
                                item.Remark = (string)reader["Remark"];
                            if (reader["Specification"] is string)
                                item.Specification = (string)reader["Specification"];


                            if (reader["DefVer"] is Int32)
                                item.DefaultVersion = (Int32)reader["DefVer"];

                            if (reader["Byte0"] is string)
                                item.ByteDescription[0] = (string)reader["Byte0"];
                            if (reader["Byte1"] is string)
                                item.ByteDescription[1] = (string)reader["Byte1"];
                            if (reader["Byte2"] is string)
                                item.ByteDescription[2] = (string)reader["Byte2"];
                            if (reader["Byte3"] is string)
                                item.ByteDescription[3] = (string)reader["Byte3"];

                            // Icon selection works in groups of three per mask type: base 0 for
                            // VALUE, 3 for BYTES and 6 for BITS. A read-only parameter (RW not
                            // "Y") gets the base; a writable one gets base+1 when EffTime is
                            // "IMMEDIATE" or "立即", otherwise base+2. For example, a writable BITS
                            // parameter with any other effect gets 8. OTHERS masks, and rows with
                            // no Mask text, stay at 0.
                            int iconIndex = 0;
                            switch (item.Attribute.MaskType)
                            {
                                case Enums.SVR_MASKTYPE.VALUE:
                                    iconIndex = (item.Attribute.RW == "Y") ? ((item.Attribute.Effect == "IMMEDIATE" || item.Attribute.Effect == "立即") ? 1 : 2) : 0;
                                    break;
                                case Enums.SVR_MASKTYPE.BYTES:
                                    iconIndex = (item.Attribute.RW == "Y") ? ((item.Attribute.Effect == "IMMEDIATE" || item.Attribute.Effect == "立即") ? 4 : 5) : 3;
                                    break;
                                case Enums.SVR_MASKTYPE.BITS:
                                    iconIndex = (item.Attribute.RW == "Y") ? ((item.Attribute.Effect == "IMMEDIATE" || item.Attribute.Effect == "立即") ? 7 : 8) : 6;
                                    break;
                                default:
                                    break;
                            }
                            // Depends on LoadIcon having filled lsSvrProp first.
                            item.Icon = lsSvrProp[(int)iconIndex];
                            Svr.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a conversion error on a single row, aborts the whole
                    // read; rows already added stay in Svr.
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetSvrParamProp");
                    _cdx.sqlite.Close();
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
        /// Fills SvrUnit with a unit string keyed by a 16-bit code built from two hex columns,
        /// reading the table in sIndex0 order from the given dbFile. The dictionary is cleared
        /// before the read, and the method returns true even when reading stops early inside the
        /// row loop.
        /// </summary>
        public static bool Database_GetSvrParamUnit(DriveMaster.DorveDor _cdx, string dbFile, string table, ref Dictionary<ushort, string> SvrUnit)
        {

            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                // These locals live outside the loop, so a row whose column is not a string reuses
                // the previous row's value for that column.
                string sUnit = string.Empty;
                string sDesc = string.Empty;
                int index0 = 0;
                int index1 = 0;
                ushort index = 0;
                if (SvrUnit == null)
                {
                    return false;
                }
                if (!OpenDatabase(_cdx, dbFile))
                {
                    return false;
                }
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY sIndex0 ASC";
                    SvrUnit.Clear();
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                if (reader["sUnit"] is string)
                                    sUnit = (string)reader["sUnit"];
                                if (reader["sIndex0"] is string)
                                    index0 = Convert.ToInt32(reader["sIndex0"] as string, 16);
                                if (reader["sIndex1"] is string)
                                    index1 = Convert.ToInt32(reader["sIndex1"] as string, 16);
                                if (reader["sDesc"] is string)
                                    sDesc = (string)reader["sDesc"];
                                // sIndex0 is the low byte and sIndex1 the high byte. For example,
                                // sIndex0 "1A" and sIndex1 "03" give 0x1A | (0x03 << 8) = 0x031A.
                                index = (ushort)(index0 | (index1 << 8));
                                // Dictionary.Add throws on a repeated code. The inner catch below
                                // then logs the row and stops reading, keeping the entries added
                                // so far.
                                SvrUnit.Add(index, sUnit);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The logged values are the last ones parsed, which identify the row
                            // that failed.
                            Debug.WriteLine("[GetSvrParamUnit] " + ex.Message + " " + string.Format("{0} {1:X2} {2:X2} {3}", sUnit, index0, index1, sDesc));
                        }

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetSvrParamUnit");
                    _cdx.sqlite.Close();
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
        /// Replaces the contents of Mon with one MonitorData per row of the named table, in
        /// ascending Num order. Lookup tables from _cdx.Data are attached to each item, and
        /// localized group names, unit lists, refresh frequency, icon and customize flags are
        /// derived from the row. Errors show a message box; there is no return value, and items
        /// added before an error remain in Mon.
        /// </summary>
        public static void Database_GetMonitorProp(DriveMaster.DorveDor _cdx, string table, ref List<Property.MonitorData> Mon)
        {
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                if (Database.lsMonGroup == null)
                {
                    Database.lsMonGroup = ExFunctions.BitmapCut("Src/MonitorData/Img/MonGroup.png", 0, 0, 0, 0);
                }
                // The group icons are cut before the null check, so they are loaded even when no
                // list is supplied.
                if (Mon == null)
                    return;
                if (!OpenDatabase(_cdx))
                {
                    return;
                }
                // Cleared before the query runs, so a failing query leaves Mon empty.
                Mon.Clear();
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Num ASC";
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Property.MonitorData item = new Property.MonitorData();
                            item.InitCode = _cdx.Data.lsInitCode;
                            item.EnCPU2Code = _cdx.Data.lsEnCPU2Code;
                            item.ErrorCode = _cdx.Data.dicErrorCode;
                            item.SpecificMonitorAddr = _cdx.Data.dicSpecificMonitorAddr;
                            item.AlarmCode = _cdx.Data.dicAlarmCode;
                            item.HomingErrorCode = _cdx.Data.lsHomingErrorCode; 
                            item.CiA402CmdCode = _cdx.Data.lsCiA402CmdCode;
                            item.CiA402StaCode = _cdx.Data.lsCiA402StaCode;
                            item.RunMode = _cdx.Data.lsRunMode;
                            item.SyncMode = _cdx.Data.lsSyncMode;
                            item.ALStaCodeReg = _cdx.Data.lsALStaCodeReg;
                            item.NotReady = _cdx.Data.lsNotReady;
                            item.MPPAEC = _cdx.Data.lsMPPAEC;
                            item.ECFOSF = _cdx.Data.lsECFOSF;
                            item.LongmenCtrlErrCode = _cdx.Data.lsLongmenCtrlErrCode;
                            item.Svr = _cdx.Data.Svr;
                            item.NMTstatus = _cdx.Data.NMTstatus;

                            // Unlike the servo reader, these columns are checked only against
                            // DBNull and then cast directly, so a cell of an unexpected type
                            // throws and ends the read.
                            item.Number = reader["Num"] != DBNull.Value ? (int)reader["Num"] : 0;
                            item.Name[(int)Enums.MONNAME.ORIG] = reader["Name"] != DBNull.Value ? (string)reader["Name"] : "";
                            if (reader["Index"] != DBNull.Value)
                            {
                                item.Index = (ushort)ExFunctions.GetStringValue(reader["Index"] as string, 10);
                            }
                            item.User = (Enums.PRO_PRIORITY)(reader["User"] != DBNull.Value ? Convert.ToInt32(reader["User"]) : 0);
                            item.DataType = reader["Type"] != DBNull.Value ? ((string)reader["Type"]).ToUpper() : "";
                            if (reader["Units"] != DBNull.Value)
                            {
                                if(_cdx.dbName.Contains("7L"))
                                {
                                    var str = ((string)reader["Units"]).Split('\n').ToList<string>();
                                    int b = 0, e = 0;
                                    for(int k=0; k<str.Count; k++)
                                    {
                                        if (str[k].Contains("："))
                                        {
                                            if (b == 0)
                                                b = k;
                                            else
                                                e = k;
                                        }
                                        if (b != 0 && e != 0)
                                            break;
                                    }
                                    // With exactly one marker found, e stays 0 while b is set, so
                                    // the unit-error message is shown.
                                    if (b > e)
                                        MessageBox.Show(Helper.监控数据数据库 + item.Number.ToString() + Helper.单位不正确);
                                    if (b != 0 || e != 0)
                                    {
                                        // When parameter 0x33 exists and its first byte is 3,
                                        // every line outside b..e is kept: A and E in the example.
                                        if (_cdx.Data.Svr.Count > 0x33 && _cdx.Data.Svr[0x33].ByteSet[0] == 3)
                                        {
                                            //大模组，删除指定的数据
                                            for (int k = 0; k < str.Count; k++)
                                            {
                                                if (k < b || k > e)
                                                    item.UnitSet.Add(str[k]);
                                            }
                                        }
                                        else
                                        {
                                            //小模组，SN和IMODEL有特殊，有多余的单位
                                            for (int k = 0; k < e; k++)
                                            {
                                                if (k == b)
                                                    continue;
                                                item.UnitSet.Add(str[k]);
                                            }
                                        }
                                    }
                                    else
                                        item.UnitSet = ((string)reader["Units"]).Split('\n').ToList<string>();
                                }
                                else
                                    item.UnitSet = ((string)reader["Units"]).Split('\n').ToList<string>();

                                // Every unit gets a scale factor of 1, keeping ValueFactor the
                                // same length as UnitSet.
                                item.ValueFactor.Clear();
                                for (int i = 0; i != item.UnitSet.Count; i++)
                                {
                                    item.ValueFactor.Add(1);
                                }
                            }
                            string str1 = reader["Normal"] != DBNull.Value ? (string)reader["Normal"] : "";
                            // Only the exact text "Y", ignoring surrounding spaces, marks an item
                            // as Normal.
                            item.Normal = (str1.Trim() == "Y") ? true : false;
                            string str2 = reader["DispFmt"] != DBNull.Value ? (string)reader["DispFmt"] : "";
                            item.DisplayFormat = str2.Split('\n').ToList<string>();

                            // The numeric Group is cast to Enums.MON_GROUP, and its member name is
                            // turned into display text by SwitchMON_GROUP4MultiLanguage. A NULL
                            // group shows as the localized "all" label.
                            string strName = reader["Group"] != DBNull.Value ? SwitchMON_GROUP4MultiLanguage(((Enums.MON_GROUP)Convert.ToInt32(reader["Group"])).ToString()) : Helper.全部;
                            // Databases whose name contains "CCR_C" relabel the EtherCAT group as
                            // CANopen.
                            if (_cdx != null && _cdx.dbName.Contains("CCR_C") && strName == Helper.EtherCAT通讯)
                            {
                                strName = Helper.CANopen通讯;
                            }
                            item.Group = reader["Group"] != DBNull.Value ? strName : Helper.全部;
                            item.Description[(int)Enums.MONDESCRIPTION.ORIG] = reader["Desc"] != DBNull.Value ? (string)reader["Desc"] : "";
                            // RefreshType is read only for database names containing "R" or
                            // "CDLD". 实时 maps to 1, 事件 to 2 and any other text to 0. Other
                            // databases leave ReadFrequency at the item's default.
                            if ((_cdx.dbName.Contains("R")) || (_cdx.dbName.Contains("CDLD")))
                            {
                                string str8 = (string)reader["RefreshType"];
                                if (str8 == "实时")
                                {
                                    item.ReadFrequency = 1;
                                }
                                else if (str8 == "事件")
                                {
                                    item.ReadFrequency = 2;
                                }
                                else
                                {
                                    item.ReadFrequency = 0;
                                }
                            }
                            item.UnitSelect = reader["UnitSel"] != DBNull.Value ? (int)reader["UnitSel"] : 0;
                            item.LinkTable = reader["LinkTable"] != DBNull.Value ? (string)reader["LinkTable"] : "";
                            // The icon index is the numeric value of the group's enum member.
                            // Parsing the member name back gives that number, and a NULL group
                            // falls back to the 全部 member. The bounds check skips the icon when
                            // the strip has fewer images than the index needs.
                            string groupIcon = (reader["Group"] != DBNull.Value) ? ((Enums.MON_GROUP)Convert.ToInt32(reader["Group"])).ToString() : "全部";
                            int index = (int)Enum.Parse(typeof(Enums.MON_GROUP), groupIcon);
                            if (index < lsMonGroup.Count)
                                item.Icon = lsMonGroup[index];
                            // In CCR_C databases, items of the EtherCAT group get no icon,
                            // matching the relabelling above.
                            if (_cdx != null && _cdx.dbName?.Contains("CCR_C") == true && index == (int)Enums.MON_GROUP.EtherCAT通讯)
                            {
                                item.Icon = null;
                            }
                            item.TableName = table;
                            // index is reused here. LinkTable is parsed as a number, and
                            // int.TryParse sets it to 0 when the text is not numeric. Bit 0 sets
                            // Customize1 and bit 1 sets Customize2, so "3" sets both and "2" only
                            // Customize2.
                            int.TryParse(item.LinkTable, out index);
                            item.Customize1 = ((index & 1) == 1);
                            item.Customize2 = ((index & 2) == 2);
                            Mon.Add(item);
                            item.isUpdate = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetMonitorProp");
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Splits the monitor items already in _cdx.Data.Mon into two caller lists without clearing
        /// either. Items with ReadFrequency 2 go to MonRefreshOneTime. The Number of each item
        /// whose frequency equals REFRESH_FREQUENCY.ALWAYS and that is marked Normal goes to
        /// lstMonRefreshAlwaysNormalAddress. An item can land in both lists only if ALWAYS has the
        /// value 2.
        /// </summary>
        public static void Database_GetMonRefreshAlwaysAndOneTime(DriveMaster.DorveDor _cdx, ref List<Property.MonitorData> MonRefreshOneTime, ref List<int> lstMonRefreshAlwaysNormalAddress)
        {
            for (int i = 0; i < _cdx.Data.Mon.Count; i++)
            {
                if (_cdx.Data.Mon[i].ReadFrequency == 2)
                    MonRefreshOneTime.Add(_cdx.Data.Mon[i]);
                if (_cdx.Data.Mon[i].ReadFrequency == (int)Enums.REFRESH_FREQUENCY.ALWAYS
                    && _cdx.Data.Mon[i].Normal == true)
                    lstMonRefreshAlwaysNormalAddress.Add(_cdx.Data.Mon[i].Number);
            }
        }

        /// <summary>
        /// Maps a MON_GROUP member name to its localized Helper string. A name not in the list maps
        /// to an empty string.
        /// </summary>
        private static string SwitchMON_GROUP4MultiLanguage(string v)
        {
            string strName = "";
            switch (v)
            {
                case "全部":
                    strName = Helper.全部;
                    break;
                case "状态监控":
                    strName = Helper.状态监控;
                    break;
                case "位置监控":
                    strName = Helper.位置监控;
                    break;
                case "速度监控":
                    strName = Helper.速度监控;
                    break;
                case "转矩监控":
                    strName = Helper.转矩监控;
                    break;
                case "电流监控":
                    strName = Helper.电流监控;
                    break;
                case "温度监控":
                    strName = Helper.温度监控;
                    break;
                case "时间监控":
                    strName = Helper.时间监控;
                    break;
                case "电压监控":
                    strName = Helper.电压监控;
                    break;
                case "编码器监控":
                    strName = Helper.编码器监控;
                    break;
                case "EtherCAT通讯":
                    strName = Helper.EtherCAT通讯;
                    break;
                case "其它监控":
                    strName = Helper.其它监控;
                    break;
                case "基本参数":
                    strName = Helper.基本参数;
                    break;
                case "内部变量":
                    strName = Helper.内部变量;
                    break;
                case "命令状态":
                    strName = Helper.命令状态;
                    break;
                case "常用":
                    strName = Helper.常用;
                    break;
                case "自定义1":
                    strName = Helper.自定义1;
                    break;
                case "自定义2":
                    strName = Helper.自定义2;
                    break;
                default:
                    break;
            }
            return strName;
        }

        /// <summary>
        /// Replaces dataIO.IO with one BitProp per row of the named table, in ascending Bit order.
        /// When ioType is non-empty, only rows whose Type equals it are read; an empty ioType reads
        /// all rows. Integer columns are copied only when SQLite returns them as Int64 and text
        /// columns only when they are strings, so other cells keep the BitProp defaults.
        /// </summary>
        public static void Database_GetBitProp(DriveMaster.DorveDor _cdx, string table, string ioType, ref Property.Monitor_DataIO dataIO)
        {
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand cmd = null;
                string buffer = string.Empty;
                if (!OpenDatabase(_cdx))
                    return;
                try
                {
                    cmd = _cdx.sqlite.CreateCommand();
                    if (ioType.Length > 0)
                    {
                        cmd.CommandText = "SELECT * FROM [" + table + "] WHERE Type=@type ORDER BY Bit ASC";
                        cmd.Parameters.AddWithValue("@type", ioType);
                    }
                    else
                        cmd.CommandText = "SELECT * FROM [" + table + "] ORDER BY Bit ASC";

                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        // The list is cleared only after the query has executed. If the query
                        // itself fails, the previous bit definitions stay in place.
                        dataIO.IO.Clear();
                        while (reader.Read())
                        {
                            Property.Monitor_DataIO.BitProp bit = new Property.Monitor_DataIO.BitProp();
                            if (reader["Bit"] is Int64)
                                bit.Bit = Convert.ToInt32(reader["Bit"]);
                            if (reader["Size"] is Int64)
                                bit.Size = Convert.ToInt32(reader["Size"]);
                            if (reader["Name"] is string)
                            {
                                buffer = (string)reader["Name"];
                                // Multi-line cells become arrays with one element per line.
                                bit.Name = buffer.Split('\n');
                            }
                            if (reader["Value"] is string)
                            {
                                buffer = (string)reader["Value"];
                                if (buffer.Length > 0)
                                    buffer = buffer.Replace('：', ':');
                                bit.Values = buffer.Split('\n');
                            }
                            if (reader["User"] is Int64)
                                bit.User = Convert.ToInt32(reader["User"]);
                            if (reader["Remark"] is string)
                                bit.Remark = (string)reader["Remark"];
                            dataIO.IO.Add(bit);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only shown in a message box; bits read before the failure remain
                    // in dataIO.IO.
                    MessageBox.Show(ex.Message + "\r\n" + cmd.CommandText, "GetDataIoProp");
                }
            }
            finally
            {
                _cdx.sqlite?.Close();
                rwLocker.ReleaseReaderLock();
            }
        }
    }
}
