/*
 * Loads several kinds of test and parameter tables from the SQLite database held by a
 * DriveMaster.DorveDor instance into collections the caller supplies, and reads one version row
 * into the shared currDbVersion. Every loader follows the same sequence: take the shared rwLocker
 * reader lock, check the target collection, open the database through OpenDatabase, empty the
 * target, then build one object per row from the columns whose runtime type matches. An error
 * while reading rows is only written to Debug output, so the loader still reports success with the
 * rows added before the failure. An error creating or running the query shows a message box and
 * returns false. Each loader's finally block closes _cdx.sqlite and releases the lock on every
 * exit once the lock is held, including early returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DriveMaster.Properties.Res;
using static DorveDor.Enums;
using static DorveDor.Property;


namespace DorveDor
{
    public partial class Database
    {
        /// <summary>
        /// Turns a name into a double-quoted SQL identifier by doubling each embedded double quote,
        /// so the name cannot end the identifier early. For example, Tests becomes "Tests" and
        /// my"tbl becomes "my""tbl". A null name is treated as an empty one.
        /// </summary>
        private static string QuoteTableName(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        #region Try Run Operation

        /// <summary>
        /// Refills TryRun with one TrialRunData per row of the given table, in whatever order
        /// SQLite returns them, since the query has no ORDER BY. The bag is passed by ref, but only
        /// its contents change. A null bag returns false before the database is opened. Returns
        /// false when the database cannot be opened or the query fails, and true otherwise, even if
        /// a row-level error ended the read partway.
        /// </summary>
        public static bool Database_GetTrialRun(DriveMaster.DorveDor _cdx, string table, ref ConcurrentBag<TrialRunData> TryRun)
        {
            // The lock is taken with a 100 millisecond timeout before the try, so the finally that
            // releases it only runs after this call has returned.
            rwLocker.AcquireReaderLock(100);

            try
            {
                string tempVMin = string.Empty;

                SQLiteCommand sqlcmd = null;

                // The group icon list is a static cache, cut from the PNG on the first call only;
                // later calls reuse it for every row's Icon. It is loaded even when TryRun turns
                // out to be null.
                if (lsTryGroup == null)
                {
                    lsTryGroup = DriveMaster.ExFunctions.BitmapCut("Src/TryRunOperation/Img/TryRunGroup.png", 0, 0, 0, 0);
                }

                if (TryRun == null)
                {
                    // Returning here still runs the outer finally, which closes _cdx.sqlite and
                    // releases the reader lock.
                    return false;
                }

                if (!OpenDatabase(_cdx, false))
                {
                    return false;
                }

                try
                {
                    sqlcmd = _cdx.sqlite.CreateCommand();
                    sqlcmd.CommandText = "SELECT * FROM " + QuoteTableName(table);

                    // Drains the bag one item at a time with TryTake, so rows from an earlier load
                    // are gone before the new rows are added.
                    while (!TryRun.IsEmpty)
                    {
                        TrialRunData item;
                        TryRun.TryTake(out item);
                    }

                    using (SQLiteDataReader reader = sqlcmd.ExecuteReader())
                    {
                        try
                        {
                            // Each column is copied only when its value has the expected runtime
                            // type. SQLite integers arrive as long and text as string, so a NULL
                            // or differently typed value is skipped and the property keeps its
                            // default.
                            while (reader.Read())
                            {
                                var data = new Property.TrialRunData();

                                if (reader["Index"] is long)
                                {
                                    data.Index = Convert.ToInt32(reader["Index"]);
                                }

                                if (reader["Group"] is long)
                                {
                                    // Group is stored as an integer and kept as the name of the
                                    // matching TRIAL_RUN_GROUP member. An integer with no matching
                                    // member becomes its digits, such as "7".
                                    data.Group = ((Enums.TRIAL_RUN_GROUP)Convert.ToInt32(reader["Group"])).ToString();
                                }

                                if (reader["Name"] is string)
                                {
                                    // Only the first slot of the Name array is filled from the
                                    // row.
                                    data.Name[0] = (string)reader["Name"];
                                }

                                if (reader["User"] is long)
                                {
                                    // The User column becomes the row's PRO_PRIORITY by casting
                                    // its integer straight to the enum.
                                    data.Priority = (Enums.PRO_PRIORITY)Convert.ToInt32(reader["User"]);
                                }

                                if (reader["RW"] is string)
                                {
                                    // The match ignores case: "RW" or "rw" gives true, while "R",
                                    // "W" or any other text gives false.
                                    data.RW = ((string)reader["RW"]).ToUpper() == "RW" ? true : false;
                                }

                                if (reader["Unit"] is string)
                                {
                                    data.Unit = (string)reader["Unit"];
                                }

                                if (reader["Desc"] is string)
                                {
                                    data.Desc = (string)reader["Desc"];
                                }

                                if (reader["Type"] is string)
                                {
                                    data.DataType = (string)reader["Type"];
                                }

                                if (reader["Vmin"] is string)
                                {
                                    tempVMin = reader["Vmin"] as string;
                                    // The Vmin text is converted by ExFunctions.GetStringValue
                                    // with 10 as the second argument, then narrowed to int.
                                    data.Vmin = (int)DriveMaster.ExFunctions.GetStringValue(tempVMin, 10);
                                }

                                if (reader["Vmax"] is string)
                                {
                                    // tempVMin is reused here to hold the Vmax text; Vmin was
                                    // already stored, so nothing is lost.
                                    tempVMin = reader["Vmax"] as string;
                                    data.Vmax = (int)DriveMaster.ExFunctions.GetStringValue(tempVMin, 10);
                                }

                                if (reader["Remark"] is string)
                                {
                                    data.Remark = (string)reader["Remark"];
                                }

                                if (reader["Queue"] is long)
                                {
                                    // Queue is copied only when it arrives as an integer, as with
                                    // Index.
                                    data.Queue = Convert.ToInt32(reader["Queue"]);
                                }

                                // Parses the group name back to its integer to pick the icon. For
                                // example, Group 2 becomes the member name for 2 and parses back
                                // to 2, and a numeric name such as "7" also parses to 7. If Group
                                // holds no parseable value, Enum.Parse throws and the inner catch
                                // ends the read with the rows added so far.
                                int i = (int)Enum.Parse(typeof(TRIAL_RUN_GROUP), data.Group);
                                // The count check leaves Icon unset when the group number is
                                // beyond the cut images. For example, group 5 with five images
                                // (indices 0 to 4) gets no icon.
                                if (i < lsTryGroup.Count)
                                {
                                    data.Icon = lsTryGroup[i];
                                }

                                // Rows whose Index is 20 or 36 are flagged IsUpdate; every other
                                // row keeps the default.
                                if (data.Index == 20 || data.Index == 36)
                                {
                                    data.IsUpdate = true;
                                }

                                // Each row is added only after all its fields are set, so a row
                                // that throws partway is never added.
                                TryRun.Add(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on any row stops the loop and is only logged. Rows already
                            // added stay in TryRun, and the method still returns true.
                            Debug.WriteLine("GetTrialRun: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when creating or running the query fails. The message shows the SQL
                    // text, then the method returns false. The connection is closed here and
                    // closed again by the finally.
                    MessageBox.Show(ex.Message + "\r\n" + sqlcmd.CommandText, "GetTrialRun");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                // Runs on every exit after the lock is held, including the null-bag and
                // open-failure returns, so the connection is closed even when OpenDatabase
                // reported failure.
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Maps a PRO_PRIORITY value to its localized text from the Helper resources. A value with
        /// no case here returns an empty string.
        /// </summary>
        private static string SwitchPRO_PRIORITY4MultiLanguage(PRO_PRIORITY pRO_PRIORITY)
        {
            string retStr = "";

            switch (pRO_PRIORITY)
            {
                case PRO_PRIORITY.临时开发者:
                    retStr = Helper.临时开发者;
                    break;
                case PRO_PRIORITY.临时测试专员:
                    retStr = Helper.临时测试专员;
                    break;
                case PRO_PRIORITY.初级工程师:
                    retStr = Helper.初级工程师;
                    break;
                case PRO_PRIORITY.开发者:
                    retStr = Helper.开发者;
                    break;
                case PRO_PRIORITY.普通用户:
                    retStr = Helper.普通用户;
                    break;
                case PRO_PRIORITY.测试专员:
                    retStr = Helper.测试专员;
                    break;
                case PRO_PRIORITY.高级工程师:
                    retStr = Helper.高级工程师;
                    break;
                case PRO_PRIORITY.高级用户:
                    retStr = Helper.高级用户;
                    break;
                default:
                    break;
            }

            return retStr;
        }

        #region Production Test Operation

        /// <summary>
        /// Replaces the contents of ProdTest with one ProdTestData per row of the table, ordered by
        /// its Num column. A null list returns false before the database is opened. The other false
        /// and true results follow the trial-run loader.
        /// </summary>
        public static bool Database_GetProdTest(DriveMaster.DorveDor _cdx, string table, ref List<ProdTestData> ProdTest)
        {
            rwLocker.AcquireReaderLock(100);

            try
            {
                string tempVMin = string.Empty;
                string tempVMax = string.Empty;

                SQLiteCommand sqlcmd = null;

                if (ProdTest == null)
                {
                    return false;
                }

                if (!OpenDatabase(_cdx, false))
                {
                    return false;
                }

                try
                {
                    sqlcmd = _cdx.sqlite.CreateCommand();
                    // ORDER BY Num fixes the list order, unlike the trial-run query.
                    sqlcmd.CommandText = "SELECT * FROM " + QuoteTableName(table) + " ORDER BY Num";

                    // The list is cleared only after the database opened and the command was
                    // created, so an open failure leaves the caller's list unchanged.
                    ProdTest.Clear();

                    using (SQLiteDataReader reader = sqlcmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                var data = new Property.ProdTestData();

                                // Reset for each row so the range label below reflects only this
                                // row's Vmin and Vmax, not text left over from the previous row.
                                tempVMin = string.Empty;
                                tempVMax = string.Empty;

                                if (reader["Num"] is long)
                                {
                                    data.Number = Convert.ToInt32(reader["Num"]);
                                }

                                if (reader["Group"] is long)
                                {
                                    // Group is kept as the PROD_TEST_GROUP member name, or as its
                                    // digits when no member matches.
                                    data.Group = ((Enums.PROD_TEST_GROUP)Convert.ToInt32(reader["Group"])).ToString();
                                }

                                if (reader["Name"] is string)
                                {
                                    data.Name = (string)reader["Name"];
                                }

                                if (reader["User"] is long)
                                {
                                    // User stays a plain int here, unlike the trial-run loader,
                                    // which casts it to PRO_PRIORITY.
                                    data.User = Convert.ToInt32(reader["User"]);
                                }

                                if (reader["RW"] is string)
                                {
                                    data.RW = ((string)reader["RW"]).ToUpper() == "RW" ? true : false;
                                }

                                if (reader["Unit"] is string)
                                {
                                    data.Unit = (string)reader["Unit"];
                                }

                                if (reader["Desc"] is string)
                                {
                                    data.Desc = (string)reader["Desc"];
                                }

                                if (reader["Type"] is string)
                                {
                                    data.DataType = (string)reader["Type"];
                                }

                                if (reader["EditMode"] is string)
                                {
                                    data.EditMode = (string)reader["EditMode"];
                                }

                                if (reader["Vmin"] is string)
                                {
                                    tempVMin = reader["Vmin"] as string;
                                    // Keeps the raw text in sVmin for the range label and its
                                    // converted int in Vmin.
                                    data.sVmin = tempVMin;
                                    data.Vmin = (int)DriveMaster.ExFunctions.GetStringValue(data.sVmin, 10);
                                }

                                if (reader["Vmax"] is string)
                                {
                                    tempVMax = reader["Vmax"] as string;
                                    // Keeps the raw text in sVmax and its converted int in Vmax,
                                    // in the same way as Vmin.
                                    data.sVmax = tempVMax;
                                    data.Vmax = (int)DriveMaster.ExFunctions.GetStringValue(data.sVmax, 10);
                                }

                                // The range label is empty only when both texts are empty or
                                // absent. For example, Vmin "0" and Vmax "100" give "(0~100)", and
                                // Vmin "5" with Vmax "" gives "(5~)".
                                if (tempVMin.Length + tempVMax.Length == 0)
                                {
                                    data.sRange = string.Empty;
                                }
                                else
                                {
                                    data.sRange = $"({data.sVmin}~{data.sVmax})";
                                }

                                if (reader["Test"] is string)
                                {
                                    // The Test column fills TestType when it is text.
                                    data.TestType = (string)reader["Test"];
                                }

                                if (reader["EditMode"] is string)
                                {
                                    // EditMode is read again here, with the same rule as above,
                                    // after TestType.
                                    data.EditMode = (string)reader["EditMode"];
                                }

                                // Every row is marked IsInit. IsUpdate is set unless EditMode
                                // equals "TEXTBOX" exactly; the test is case-sensitive, so
                                // "TextBox" also gets IsUpdate.
                                data.IsInit = true;
                                if (data.EditMode != "TEXTBOX")
                                {
                                    data.IsUpdate = true;
                                }

                                ProdTest.Add(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rows added before the failure stay in ProdTest, and the method still
                            // returns true.
                            Debug.WriteLine("GetProdTest: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The query failed; the message shows the SQL text, and the method returns
                    // false.
                    MessageBox.Show(ex.Message + "\r\n" + sqlcmd.CommandText, "GetProdTest");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }

            return true;
        }

        #endregion

        #region Adc Parameter

        /// <summary>
        /// Replaces Adc with rows ordered by Num, each holding a number, name, data type and unit.
        /// The lock, open, clear and error handling match the other loaders. A null list returns
        /// false before the database is opened.
        /// </summary>
        public static bool Database_GetAdcParameter(DriveMaster.DorveDor _cdx, string table, ref List<AdcParameter> Adc)
        {
            rwLocker.AcquireReaderLock(100);

            try
            {
                SQLiteCommand sqlcmd = null;

                if (Adc == null)
                {
                    return false;
                }

                if (!OpenDatabase(_cdx, false))
                {
                    return false;
                }

                try
                {
                    sqlcmd = _cdx.sqlite.CreateCommand();
                    sqlcmd.CommandText = "SELECT * FROM " + QuoteTableName(table) + " ORDER BY Num";

                    // Cleared only after the database opened, so a failed open leaves the caller's
                    // list unchanged.
                    Adc.Clear();

                    using (SQLiteDataReader reader = sqlcmd.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                var data = new Property.AdcParameter();

                                if (reader["Num"] is long)
                                {
                                    data.Number = Convert.ToInt32(reader["Num"]);
                                }

                                if (reader["Name"] is string)
                                {
                                    data.Name = (string)reader["Name"];
                                }

                                if (reader["Type"] is string)
                                {
                                    data.DataType = (string)reader["Type"];
                                }

                                if (reader["Unit"] is string)
                                {
                                    data.Unit = (string)reader["Unit"];
                                }

                                // Each row is added even when none of its columns had the expected
                                // type, leaving an object with all defaults.
                                Adc.Add(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rows read before the failure stay in Adc, and the method still
                            // returns true.
                            Debug.WriteLine("GetAdcParameter: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\r\n" + sqlcmd.CommandText, "GetAdcParameter");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }

            return true;
        }

        #endregion

        #region ID Data Base Map

        /// <summary>
        /// Fills lstIDDBMap from tableName, pairing each row's Num with a second number read from a
        /// column chosen by the marker text that _cdx.dbName contains. The list is changed in place
        /// rather than passed by ref. Returns false for a null list, an open or query failure, or a
        /// missing required column. Returns true otherwise, including when dbName matches no marker
        /// and the list is left empty.
        /// </summary>
        internal static bool Database_IdDataBaseMap(DriveMaster.DorveDor _cdx, string tableName, List<IDDatabaseMap> lstIDDBMap)
        {
            rwLocker.AcquireReaderLock(100);

            try
            {
                SQLiteCommand sqlcmd = null;

                if (lstIDDBMap == null)
                {
                    return false;
                }

                if (!OpenDatabase(_cdx, false))
                {
                    return false;
                }

                try
                {
                    sqlcmd = _cdx.sqlite.CreateCommand();
                    sqlcmd.CommandText = "SELECT * FROM " + QuoteTableName(tableName);

                    // Cleared before a branch is chosen, so a missing column or an unmatched
                    // dbName still leaves the list empty.
                    lstIDDBMap.Clear();
                    using (SQLiteDataReader reader = sqlcmd.ExecuteReader())
                    {
                        try
                        {
                            // Markers are tested in this order, and the first one found in dbName
                            // wins. For example, a name containing "CDS7S_P" matches "7S_P" in
                            // this first branch.
                            if (_cdx.dbName.Contains("7S_P"))
                            {
                                // The column check runs before the first Read. A database without
                                // that column returns false with an empty list; the using block
                                // disposes the reader, and the finally closes the connection and
                                // releases the lock.
                                if (!CheckColumnName(reader, "CDS7SP"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        // Num becomes Num_Public; Name is copied as text.
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDS7SP"] is string)
                                    {
                                        // The literal text 0xFF leaves Num_Private at its default.
                                        // Any other text must be a decimal integer for int.Parse,
                                        // so a value such as "0x10" throws a FormatException. The
                                        // inner catch logs it and ends the read, keeping the rows
                                        // added so far.
                                        if (reader["CDS7SP"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDS7SP"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDRD_E"))
                            {
                                // Same row handling as the first branch, with the second number
                                // taken from the CDRDE column after checking that it exists.
                                if (!CheckColumnName(reader, "CDRDE"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDRDE"] is string)
                                    {
                                        if (reader["CDRDE"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDRDE"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDLD"))
                            {
                                // This branch reads the CDRDE column, the same one as the CDRD_E
                                // branch, and calls CheckColumnName on nothing before reading.
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDRDE"] is string)
                                    {
                                        if (reader["CDRDE"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDRDE"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CCR_C"))
                            {
                                // Same row handling, with the second number taken from the CCRC
                                // column.
                                if (!CheckColumnName(reader, "CCRC"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CCRC"] is string)
                                    {
                                        if (reader["CCRC"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CCRC"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDS7S_E"))
                            {
                                // Same row handling, with the second number taken from the CDS7SE
                                // column.
                                if (!CheckColumnName(reader, "CDS7SE"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDS7SE"] is string)
                                    {
                                        if (reader["CDS7SE"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDS7SE"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDS7S_U"))
                            {
                                // Same row handling, with the second number taken from the CDS7SU
                                // column.
                                if (!CheckColumnName(reader, "CDS7SU"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDS7SU"] is string)
                                    {
                                        if (reader["CDS7SU"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDS7SU"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDS7L_E"))
                            {
                                // Same row handling, with the second number taken from the CDS7LE
                                // column.
                                if (!CheckColumnName(reader, "CDS7LE"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDS7LE"] is string)
                                    {
                                        if (reader["CDS7LE"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDS7LE"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDS7L_U"))
                            {
                                // Same row handling, with the second number taken from the CDS7LU
                                // column.
                                if (!CheckColumnName(reader, "CDS7LU"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDS7LU"] is string)
                                    {
                                        if (reader["CDS7LU"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDS7LU"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDS7F_U"))
                            {
                                // Same row handling, with the second number taken from the CDS7FU
                                // column.
                                if (!CheckColumnName(reader, "CDS7FU"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDS7FU"] is string)
                                    {
                                        if (reader["CDS7FU"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDS7FU"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDM_E"))
                            {
                                // The CDM_E marker maps to a column named CDM.
                                if (!CheckColumnName(reader, "CDM"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDM"] is string)
                                    {
                                        if (reader["CDM"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDM"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                            else if (_cdx.dbName.Contains("CDRA_E"))
                            {
                                // Last marker tested. A dbName matching none of the markers skips
                                // every branch, and the list stays empty.
                                if (!CheckColumnName(reader, "CDRAE"))
                                {
                                    return false;
                                }
                                while (reader.Read())
                                {
                                    var schemaTable = reader.GetSchemaTable();
                                    var data = new IDDatabaseMap();

                                    if (reader["Num"] is long)
                                    {
                                        data.Num_Public = Convert.ToInt32(reader["Num"]);
                                    }

                                    if (reader["Name"] is string)
                                    {
                                        data.Name = (string)reader["Name"];
                                    }

                                    if (reader["CDRAE"] is string)
                                    {
                                        if (reader["CDRAE"].ToString() != "0xFF")
                                        {
                                            data.Num_Private = int.Parse(reader["CDRAE"].ToString());
                                        }
                                    }

                                    lstIDDBMap.Add(data);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rows added before a parse or read failure stay in lstIDDBMap, and
                            // the method still returns true.
                            Debug.WriteLine("Database_IdDataBaseMap: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The query failed; the message shows the SQL text, and the method returns
                    // false.
                    MessageBox.Show(ex.Message + "\r\n" + sqlcmd.CommandText, "Database_IdDataBaseMap");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }
        #endregion

        #region DB Version

        /// <summary>
        /// 检查数据库的版本，系统的版本，是否需要进行 全部参数的更新
        /// </summary>
        public static bool Database_GetDbVersion(DriveMaster.DorveDor _cdx)
        {
            // This is never assigned after this line, so every path of the method returns false.
            // The version values reach callers only through the shared currDbVersion.
            bool isNeedUpdateInitAll = false;

            rwLocker.AcquireReaderLock(100);
            try
            {
                if (!OpenDatabase(_cdx, false))
                {
                    return false;
                }

                try
                {
                    SQLiteCommand sqlcmd = _cdx.sqlite.CreateCommand();
                    // The table name is fixed, so it is written directly rather than passed
                    // through QuoteTableName.
                    sqlcmd.CommandText = "SELECT * FROM [DBVersion]";

                    using (SQLiteDataReader reader = sqlcmd.ExecuteReader())
                    {
                        try
                        {
                            // Only the first row is read. If the table is empty, currDbVersion
                            // keeps whatever values it already held.
                            if (reader.Read())
                            {
                                if (reader["KeyName"] is string)
                                {
                                    currDbVersion.KeyName = (string)reader["KeyName"];
                                }

                                if (reader["DataValue"] is string)
                                {
                                    currDbVersion.DataValue = (string)reader["DataValue"];
                                }

                                // GetValues returns the current row as a name-value collection.
                                // Its keys are used to test for the optional columns, so a
                                // DBVersion table without UpdateRecoder, UpdateDate or Comment
                                // still loads.
                                NameValueCollection names = reader.GetValues(); 
                    
                                if (names.AllKeys.Contains("UpdateRecoder"))
                                {
                                    // These casts are unguarded: a NULL in an optional column
                                    // throws here, and the inner catch leaves currDbVersion with
                                    // only the fields assigned before it.
                                    currDbVersion.UpdateRecoder = (string)reader["UpdateRecoder"];
                                }

                                if (names.AllKeys.Contains("UpdateDate"))
                                {
                                    currDbVersion.UpdateDate = (string)reader["UpdateDate"];
                                }

                                if (names.AllKeys.Contains("Comment"))
                                {
                                    currDbVersion.Comment = (string)reader["Comment"];
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine("Database_GetIDInformation: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The command text is not shown here, because sqlcmd is declared inside the
                    // try and is out of scope in this catch.
                    MessageBox.Show(ex.Message + "\r\nDBVersion");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }

            return isNeedUpdateInitAll;
        }
        #endregion


        #region ID Information

        /// <summary>
        /// Replaces Info with IDInformation rows ordered by Num. Num, Name and Type are copied when
        /// their types match. Length, Right and RW_Property are used only when the table has those
        /// columns. Returns false for a null list or an open or query failure, and true otherwise.
        /// </summary>
        public static bool Database_GetIDInformation(DriveMaster.DorveDor _cdx, string table, ref List<IDInformation> Info)
        {
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand sqlcmd = null;

                if (Info == null)
                {
                    return false;
                }

                if (!OpenDatabase(_cdx, false))
                {
                    return false;
                }

                try
                {
                    sqlcmd = _cdx.sqlite.CreateCommand();
                    sqlcmd.CommandText = "SELECT * FROM " + QuoteTableName(table) + " ORDER BY Num";

                    // Cleared only after the database opened, so a failed open leaves the caller's
                    // list unchanged.
                    Info.Clear();

                    using (SQLiteDataReader reader = sqlcmd.ExecuteReader())
                    {
                        try
                        {
                            // Column names are gathered once, before the first Read, so optional
                            // columns can be tested by name for every row.
                            List<string> columnNames = new List<string>();

                            for (int column = 0; column < reader.FieldCount; column++)
                            {
                                columnNames.Add(reader.GetName(column));
                            }

                            while (reader.Read())
                            {
                                var data = new Property.IDInformation();

                                if (reader["Num"] is long)
                                {
                                    data.Number = Convert.ToInt32(reader["Num"]);
                                }

                                if (columnNames.Contains("Length"))
                                {
                                    // Length is converted without a type check, so a NULL Length
                                    // throws and ends the read through the inner catch. Right and
                                    // RW_Property, by contrast, need both the column and the right
                                    // type.
                                    data.DataLength = Convert.ToInt32(reader["Length"]);
                                }

                                if (reader["Name"] is string)
                                {
                                    data.Name = (string)reader["Name"];
                                }

                                if (reader["Type"] is string)
                                {
                                    data.DataType = (string)reader["Type"];
                                }

                                // Right is taken only when the column exists and holds an integer;
                                // otherwise the property keeps its default.
                                if (columnNames.Contains("Right") && reader["Right"] is long)
                                {
                                    data.Right = Convert.ToInt32(reader["Right"]);
                                }

                                // RW_Property is taken only when the column exists and holds text.
                                if (columnNames.Contains("RW_Property") && reader["RW_Property"] is string)
                                {
                                    data.RW_Property = (string)reader["RW_Property"];
                                }

                                Info.Add(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rows added before the failure stay in Info, and the method still
                            // returns true.
                            Debug.WriteLine("Database_GetIDInformation: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The query failed; the message shows the SQL text, and the method returns
                    // false after closing the connection.
                    MessageBox.Show(ex.Message + "\r\n" + sqlcmd.CommandText, "Database_GetIDInformation");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }

            return true;
        }

        #endregion
    }
}
