/*
 * Moves drive data between the in-memory model of a DriveMaster.DorveDor instance and SQLite
 * files, and reads lookup tables from the program's own database. The two File_ methods are
 * bidirectional: with IsExport true they write ADC values or error-code settings to a new file,
 * and otherwise they read a user-chosen file back into the model or the caller's list. The
 * Database_ methods hold rwLocker's reader lock while they open the default database through
 * OpenDatabase and fill a caller-supplied object or list. Every method works through the single
 * shared connection _cdx.sqlite, which it opens before querying and closes before returning.
 */
using Dbg = System.Diagnostics.Debug;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using System.Data.SQLite;
using System.Linq;

namespace DorveDor
{
    public partial class Database
    {
        #region ADC输入
        /// <summary>
        /// Import/Export SQLiteDB数据库传送ADC设置
        /// </summary>
        /// <param name="IsExport">导入/导出 参数设置</param>
        /// <param name="axis">轴</param>
        /// <returns>成功返回true；失败flase</returns>
        public static bool File_ADCData(bool IsExport, int axis, DriveMaster.DorveDor _cdx)
        {
            // sqlite_cmd is declared outside the try so the catch block can show the last SQL text
            // that ran.
            String fileName = String.Empty, error = String.Empty, filename = String.Empty, name = String.Empty;
            SQLiteCommand sqlite_cmd = null;
            // An axis of -1 or a missing DorveDor instance ends the call with false before any UI
            // or file work.
            if (axis == -1) return false;
            if (_cdx == null) return false;
            if (IsExport)
            {
                //导出
                if (_cdx.Data.Info.ID.DeviceName.Value.Length == 0)
                    error = DriveMaster.Properties.Res.Helper.设备名称不可为空;
                // Both checks write to the same error variable, so when both fields are empty only
                // the serial-number message is shown.
                if (_cdx.Data.Info.ID.SerialNumber.Value.Length == 0)
                    error = DriveMaster.Properties.Res.Helper.序列号不可为空;
                if (error.Length > 0)
                {
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.导出设备信息提示 + "\r\n" + error,
                         DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK);
                    return false;
                }
                string path = String.Empty;
                // The registry value "ADC" holds the directory of the last successful transfer. It
                // is written back after a successful export or import, so the dialog reopens where
                // the user last worked.
                DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "ADC", ref path);
                // The Config folder under the application directory is created first so the
                // fallback path below always exists.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
                }
                // An empty or stale remembered path falls back to the Config folder.
                if (path == string.Empty || path == null || !Directory.Exists(path))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
                }
                // The suggested name is device name, serial number and the current date in
                // yyyy-MM-dd form, so a device "X" with serial "S" yields "X_S_<date>.adc". When
                // GlobalToolKit.lafter is set, the connection's LafterDeviceName replaces the ID
                // device name.
                fileName = DriveMaster.ExFunctions.CreateFile((DriveMaster.GlobalToolKit.lafter ? _cdx.Data.Info.Connection.LafterDeviceName :
                    _cdx.Data.Info.ID.DeviceName.Value)
                + "_" + _cdx.SN + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".adc", "adc", path);
                // An empty file name ends the export before any database is opened.
                if (fileName.Length == 0)
                    return false;
                try
                {
                    // The third argument is true here and false on import. From here on, the catch
                    // and the normal exit both close _cdx.sqlite.
                    if (!OpenDatabase(_cdx, fileName, true))
                        return false;
                    string tablename = "ADC";
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    #region 创建表
                    // Addr is the primary key, so the REPLACE statements below overwrite a row
                    // that has the same address. Exporting again into an existing file updates its
                    // rows rather than duplicating them.
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS [" + tablename + "] (Addr INTEGER PRIMARY KEY , sName TEXT, sValue TEXT)";
                    sqlite_cmd.ExecuteNonQuery();
                    #endregion
                    // All row writes are wrapped in one explicit transaction that the COMMIT below
                    // ends, so SQLite commits once instead of once per row.
                    sqlite_cmd.CommandText = "BEGIN;";
                    sqlite_cmd.ExecuteNonQuery();
                    for (int i = 0; i < _cdx.Data.Adc.Count; i++)
                    {
                        // Entries whose IsVaild flag is false are left out of the file.
                        if (!_cdx.Data.Adc[i].IsVaild)
                            continue;
                        sqlite_cmd.CommandText = String.Format("REPLACE INTO [{0}](Addr, sName, sValue) " +
                                                                    "VALUES (@Addr, @sName, @sValue)", tablename);
                        // AddWithValue appends to the collection, so the parameters are cleared on
                        // every pass. Otherwise the previous row's @Addr, @sName and @sValue would
                        // pile up on the command.
                        sqlite_cmd.Parameters.Clear();
                        // Every value is bound as text. Because the Addr column has INTEGER
                        // affinity, SQLite stores numeric text such as "12" as an integer, which
                        // the import relies on when it tests for Int64.
                        sqlite_cmd.Parameters.AddWithValue("@Addr", Convert.ToString((object)_cdx.Data.Adc[i].Number));
                        sqlite_cmd.Parameters.AddWithValue("@sName", Convert.ToString((object)_cdx.Data.Adc[i].Name));
                        sqlite_cmd.Parameters.AddWithValue("@sValue", Convert.ToString((object)_cdx.Data.Adc[i].sValue));
                        sqlite_cmd.ExecuteNonQuery();
                    }
                    // The parameters are cleared before COMMIT so that no bindings are left on the
                    // reused command.
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.CommandText = "COMMIT;";
                    sqlite_cmd.ExecuteNonQuery();

                    MessageBox.Show(DriveMaster.Properties.Res.Helper.导出ADC成功 + "\r\n" + fileName,
                         DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    // On failure the stack trace and the statement that was running are shown, and
                    // the connection is closed before returning false.
                    MessageBox.Show(ex?.StackTrace + "\r\n" + sqlite_cmd.CommandText, "File_ADCData");
                    _cdx.sqlite.Close();
                    return false;
                }
                _cdx.sqlite.Close();
                // Only the directory part of the chosen file is remembered, under the same "ADC"
                // value that was read above.
                DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "ADC", System.IO.Path.GetDirectoryName(fileName));
                return true;
            }
            else
            {
                //导入
                string path = String.Empty;
                // The import resolves its directory the same way as the export: remembered path
                // first, then the Config folder.
                DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "ADC", ref path);
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
                }
                if (path == string.Empty || path == null || !Directory.Exists(path))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
                }
                // The suggested name is built from the ID device name even when lafter is set, so
                // it can differ from the name the export suggested.
                fileName = DriveMaster.ExFunctions.SelectFile((_cdx.Data.Info.ID.DeviceName.Value)
                    + "_" + _cdx.SN + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".adc", path, "adc");
                if (fileName.Length == 0)
                    return false;
                try
                {
                    // The file is opened with false as the third argument, unlike the export.
                    if (!OpenDatabase(_cdx, fileName, false))
                        return false;
                    //构建命令对象并执行SQL脚本
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    //第一步、读取参数
                    string tablename = "ADC";
                    // The whole ADC table is read, and each row updates one entry of
                    // _cdx.Data.Adc.
                    sqlite_cmd.CommandText = "SELECT * FROM [" + tablename + "]";
                    using (SQLiteDataReader SQLite_Reader = sqlite_cmd.ExecuteReader())
                        while (SQLite_Reader.Read())
                        {
                            Property.AdcParameter adc = new Property.AdcParameter();
                            // The column names are gathered so that files using the alternate
                            // columns sNum and sDesc are also accepted. Addr is preferred over
                            // sNum, and sName over sDesc.
                            List<string> list = new List<string>();
                            for (var i = 0; i < SQLite_Reader.FieldCount; i++)
                            {
                                list.Add(SQLite_Reader.GetName(i));
                            }
                            // System.Data.SQLite returns INTEGER columns as Int64, which is why
                            // Addr is matched against Int64 and then narrowed with
                            // Convert.ToInt32.
                            if (list.Contains("Addr") && SQLite_Reader["Addr"] is Int64)
                            {
                                adc.Number = Convert.ToInt32(SQLite_Reader["Addr"]);
                            }
                            else if (list.Contains("sNum"))
                            {
                                adc.Number = Convert.ToInt32(SQLite_Reader["sNum"]);
                            }
                            if (list.Contains("sName") && SQLite_Reader["sName"] is string)
                            {
                                adc.Name = (string)SQLite_Reader["sName"];
                            }
                            else if (list.Contains("sDesc") && SQLite_Reader["sDesc"] is string)
                            {
                                adc.Name = (string)SQLite_Reader["sDesc"];
                            }
                            if (SQLite_Reader["sValue"] is string)
                            {
                                adc.Value = (float)Convert.ToDouble((string)SQLite_Reader["sValue"]);
                            }
                            // The row's number is used directly as the index into _cdx.Data.Adc,
                            // so the file's addresses must match positions in that collection.
                            _cdx.Data.Adc[adc.Number].sValue = adc.sValue;
                        }
                }
                catch (Exception Exp)
                {
                    // A read or parse failure shows a resource message plus the last SQL text,
                    // then closes the connection.
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.文件格式不正确 + "\r\n" + sqlite_cmd.CommandText, "ServoParam_Import");
                    _cdx.sqlite.Close();
                    return false;
                }
                _cdx.sqlite.Close();
                // A successful import also updates the remembered ADC directory.
                DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "ADC", System.IO.Path.GetDirectoryName(fileName));
                return true;
            }
        }
        #endregion
        #region ErrCfg故障配置信息
        /// <summary>
        /// Import/Export SQLiteDB数据库传送 故障信息类型配置
        /// </summary>
        /// <param name="IsExport">导入/导出 参数设置</param>
        /// <param name="axis">轴</param>
        /// <returns>成功返回true；失败flase</returns>
        public static bool File_ErrCfgData(bool IsExport, int axis, ref List<Property.ErrorCode> Err, DriveMaster.DorveDor _cdx)
        {
            // This follows the same layout as File_ADCData: export to a new file, or import from a
            // chosen file. On import the rows are appended to Err rather than written into
            // _cdx.Data.
            String fileName = String.Empty, error = String.Empty, filename = String.Empty, name = String.Empty;
            SQLiteCommand sqlite_cmd = null;
            if (axis == -1) return false;
            if (_cdx == null) return false;
            if (IsExport)
            {
                //导出
                if (_cdx.Data.Info.ID.DeviceName.Value.Length == 0)
                    error = DriveMaster.Properties.Res.Helper.设备名称不可为空;
                // Only the device name is required here. The serial number is not checked, because
                // this file name carries the error-code version instead.
                if (error.Length > 0)
                {
                    MessageBox.Show(DriveMaster.Properties.Res.Helper.导出故障配置信息提示 + "\r\n" + error,
                         DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK);
                    return false;
                }
                string path = String.Empty;
                // This uses its own registry value, "ErrCfg", so ADC and error-configuration files
                // each remember their own directory.
                DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "ErrCfg", ref path);
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
                }
                if (path == string.Empty || path == null || !Directory.Exists(path))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
                }
                // The suggested name is device name, DbVersion.SystemErrorCode and the date, for
                // example "X_<version>_<date>.errcfg", with the lafter device name used when that
                // flag is set.
                fileName = DriveMaster.ExFunctions.CreateFile((DriveMaster.GlobalToolKit.lafter ? _cdx.Data.Info.Connection.LafterDeviceName
                   : _cdx.Data.Info.ID.DeviceName.Value) + "_" +
                    _cdx.Data.Info.DbVersion.SystemErrorCode + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".errcfg", "errcfg", path);
                if (fileName.Length == 0)
                    return false;
                try
                {
                    if (!OpenDatabase(_cdx, fileName, true))
                        return false;
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    #region 创建表
                    // DevInfo is a key/value table keyed by sName. The two REPLACE statements keep
                    // exactly one DevVersion row and one DevName row. They run before BEGIN, so
                    // each is committed on its own.
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS [DevInfo](sName TEXT PRIMARY KEY, sValue TEXT)";
                    sqlite_cmd.ExecuteNonQuery();
                    sqlite_cmd.CommandText = "REPLACE INTO [DevInfo](sName, sValue) VALUES (@sName, @sValue)";
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.Parameters.AddWithValue("@sName", "DevVersion");
                    sqlite_cmd.Parameters.AddWithValue("@sValue", Convert.ToString((object)_cdx.Data.Info.DbVersion.SystemErrorCode));
                    sqlite_cmd.ExecuteNonQuery();
                    sqlite_cmd.CommandText = "REPLACE INTO [DevInfo](sName, sValue) VALUES (@sName, @sValue)";
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.Parameters.AddWithValue("@sName", "DevName");
                    sqlite_cmd.Parameters.AddWithValue("@sValue", Convert.ToString((object)_cdx.Data.Info.ID.DeviceName.Value));
                    sqlite_cmd.ExecuteNonQuery();
                    // The parameters are cleared so that the CREATE TABLE statement that follows
                    // runs without leftover bindings.
                    sqlite_cmd.Parameters.Clear();
                    string tablename = "ErrCfg";
                    // Group is quoted because it is an SQL keyword, and the INSERT below quotes it
                    // the same way.
                    sqlite_cmd.CommandText = "CREATE TABLE IF NOT EXISTS [" + tablename + "] (Addr INTEGER PRIMARY KEY , sName TEXT, ProClr TEXT, ProReset INTEGER, ProDistribut TEXT, 'Group' INTEGER)";
                    sqlite_cmd.ExecuteNonQuery();
                    #endregion
                    sqlite_cmd.CommandText = "BEGIN;";
                    sqlite_cmd.ExecuteNonQuery();
                    // Unlike the ADC export, every entry in Data.Error is written, with no
                    // validity filter.
                    for (int i = 0; i < _cdx.Data.Error.Count; i++)
                    {
                        sqlite_cmd.CommandText = String.Format("REPLACE INTO [{0}](Addr, sName, ProClr, ProReset, ProDistribut, 'Group' ) " +
                                                                    "VALUES (@Addr, @sName, @ProClr, @ProReset, @ProDistribut, @Group )",
                        tablename);
                        sqlite_cmd.Parameters.Clear();
                        sqlite_cmd.Parameters.AddWithValue("@Addr", Convert.ToString((object)_cdx.Data.Error[i].Number));
                        // Only the first element of Name is stored in sName.
                        sqlite_cmd.Parameters.AddWithValue("@sName", Convert.ToString((object)_cdx.Data.Error[i].Name[0]));
                        sqlite_cmd.Parameters.AddWithValue("@ProClr", Convert.ToString((object)_cdx.Data.Error[i].ProClr));
                        // ProReset and Group are bound as text, but their INTEGER columns make
                        // SQLite store numeric strings as integers. This matches the Int64 checks
                        // on import.
                        sqlite_cmd.Parameters.AddWithValue("@ProReset", Convert.ToString((object)_cdx.Data.Error[i].ProReset));
                        sqlite_cmd.Parameters.AddWithValue("@ProDistribut", Convert.ToString((object)_cdx.Data.Error[i].ProDistribut));
                        sqlite_cmd.Parameters.AddWithValue("@Group", Convert.ToString((object)_cdx.Data.Error[i].Group));
                        sqlite_cmd.ExecuteNonQuery();
                    }
                    sqlite_cmd.Parameters.Clear();
                    sqlite_cmd.CommandText = "COMMIT;";
                    sqlite_cmd.ExecuteNonQuery();

                    MessageBox.Show(DriveMaster.Properties.Res.Helper.导出故障配置信息成功 + "\r\n" + fileName,
                         DriveMaster.Properties.Res.Helper.操作提示, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    // The stack trace and the last statement are shown, and the connection is
                    // closed.
                    MessageBox.Show(ex?.StackTrace + "\r\n" + sqlite_cmd.CommandText, "File_ErrCfgData");
                    _cdx.sqlite.Close();
                    return false;
                }
                _cdx.sqlite.Close();
                // Only a successful export updates the remembered ErrCfg directory.
                DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "ErrCfg", System.IO.Path.GetDirectoryName(fileName));
                return true;
            }
            else
            {
                //导入
                string path = String.Empty;
                DriveMaster.ExFunctions.ReadRegistry(@"Software\SOLNOZO\DrivePro\Path", "ErrCfg", ref path);
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Config"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + @"Config");
                }
                if (path == string.Empty || path == null || !Directory.Exists(path))
                {
                    path = AppDomain.CurrentDomain.BaseDirectory + @"Config";
                }
                // As with the ADC import, the suggested name uses the ID device name whatever the
                // lafter setting.
                fileName = DriveMaster.ExFunctions.SelectFile((_cdx.Data.Info.ID.DeviceName.Value)
                        + "_" + _cdx.Data.Info.DbVersion.SystemErrorCode + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".errcfg", path, "errcfg");
                if (fileName.Length == 0)
                    return false;
                try
                {
                    if (!OpenDatabase(_cdx, fileName, false))
                        return false;
                    //构建命令对象并执行SQL脚本
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    string tablename = "ErrCfg";
                    // Only the ErrCfg table is read. The DevInfo rows written on export are not
                    // consulted here.
                    sqlite_cmd.CommandText = "SELECT * FROM [" + tablename + "]";
                    using (SQLiteDataReader SQLite_Reader = sqlite_cmd.ExecuteReader())
                        while (SQLite_Reader.Read())
                        {
                            // Each row becomes a new ErrorCode appended to Err. The list is not
                            // cleared first, so imported rows follow whatever the caller already
                            // had. If an exception occurs, the rows added so far remain.
                            Property.ErrorCode err = new Property.ErrorCode();
                            // A column that is NULL or of another type leaves the new ErrorCode's
                            // default value in place for that field.
                            if (SQLite_Reader["Addr"] is Int64)
                            {
                                err.Number = Convert.ToInt32(SQLite_Reader["Addr"]);
                            }
                            if (SQLite_Reader["sName"] is string)
                            {
                                err.Name[0] = (string)SQLite_Reader["sName"];
                            }
                            if (SQLite_Reader["ProClr"] is string)
                            {
                                err.ProClr = (string)SQLite_Reader["ProClr"];
                            }
                            if (SQLite_Reader["ProDistribut"] is string)
                            {
                                err.ProDistribut = (string)SQLite_Reader["ProDistribut"];
                            }
                            // Group and ProReset come back as Int64 because of their INTEGER
                            // columns and are narrowed to int.
                            if (SQLite_Reader["Group"] is Int64)
                            {
                                err.Group = Convert.ToInt32(SQLite_Reader["Group"]);
                            }
                            if (SQLite_Reader["ProReset"] is Int64)
                            {
                                err.ProReset = Convert.ToInt32(SQLite_Reader["ProReset"]);
                            }
                            Err.Add(err);
                        }
                }
                catch (Exception Exp)
                {
                    // Unlike the ADC import, this catch shows the stack trace rather than the
                    // format message, then closes the connection.
                    MessageBox.Show(Exp?.StackTrace + "\r\n" + sqlite_cmd.CommandText, "File_ErrCfgData");
                    _cdx.sqlite.Close();
                    return false;
                }
                _cdx.sqlite.Close();
                DriveMaster.ExFunctions.SaveRegistry(@"Software\SOLNOZO\DrivePro\Path", "ErrCfg", System.IO.Path.GetDirectoryName(fileName));
                return true;
            }
        }
        #endregion

        /// <summary>
        /// 访问数据库，读取参数的Description
        /// </summary>
        /// <param name="table">参数表的名字,在destable.dbo中查找对应的名字</param>
        /// <param name="Svr">请保证结构体中的Address有正确的值</param>
        /// <returns></returns>
        public static bool Database_GetSvrParamDesc(DriveMaster.DorveDor _cdx, string table, ref Property.ServoParameter Svr)
        {
            // The reader lock is requested with a 100 ms timeout before the try. ReaderWriterLock
            // throws if the lock is not granted in time, and that exception goes to the caller
            // without reaching the finally.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand sqlite_cmd = null;
                // A null Svr returns false, but the finally still closes the connection and
                // releases the lock.
                if (Svr == null)
                    return false;
                // This two-argument overload opens the connection without a file name, unlike the
                // file transfers.
                if (!OpenDatabase(_cdx, false))
                    return false;
                try
                {
                    //构建命令对象并执行SQL脚本
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    // The table name and Svr.Address are put straight into the SQL text, so only
                    // rows whose Addr equals the given address are returned.
                    sqlite_cmd.CommandText = "SELECT * FROM [" + table + "] WHERE [Addr] = " + Svr.Address.ToString();
                    using (SQLiteDataReader SQLite_Reader = sqlite_cmd.ExecuteReader())
                        while (SQLite_Reader.Read())
                        {
                            // Each row is read into a fresh ServoParameter first, so any column
                            // that is NULL or not text contributes that type's default value.
                            Property.ServoParameter local = new Property.ServoParameter();
                            if (SQLite_Reader["Addr"] is int)
                            {
                                local.Address = (int)SQLite_Reader["Addr"];
                            }
                            if (SQLite_Reader["Byte0"] is string)
                            {
                                local.ByteDescription[0] = (string)SQLite_Reader["Byte0"];
                            }
                            if (SQLite_Reader["Byte1"] is string)
                            {
                                local.ByteDescription[1] = (string)SQLite_Reader["Byte1"];
                            }
                            if (SQLite_Reader["Byte2"] is string)
                            {
                                local.ByteDescription[2] = (string)SQLite_Reader["Byte2"];
                            }
                            if (SQLite_Reader["Byte3"] is string)
                            {
                                local.ByteDescription[3] = (string)SQLite_Reader["Byte3"];
                            }
                            if (SQLite_Reader["Specification"] is string)
                            {
                                local.Specification = (string)SQLite_Reader["Specification"];
                            }
                            if (SQLite_Reader["Remark"] is string)
                            {
                                local.Remark = (string)SQLite_Reader["Remark"];
                            }
                            // The row's values are copied into Svr field by field. A NULL column
                            // therefore overwrites Svr with the default rather than keeping its
                            // earlier value. If several rows match, the last one wins. If none
                            // match, Svr is left unchanged and the method still returns true.
                            Svr.ByteDescription[0] = local.ByteDescription[0];
                            Svr.ByteDescription[1] = local.ByteDescription[1];
                            Svr.ByteDescription[2] = local.ByteDescription[2];
                            Svr.ByteDescription[3] = local.ByteDescription[3];
                            Svr.Specification = local.Specification;
                            Svr.Remark = local.Remark;
                        }
                }
                catch (Exception Exp)
                {
                    MessageBox.Show(Exp?.StackTrace + "\r\n" + sqlite_cmd.CommandText, "GetSvrParamProp");
                    _cdx.sqlite.Close();
                    return false;
                }
            }
            finally
            {
                // The finally closes the connection and releases the reader lock on every path
                // that got past the lock, including the early returns above.
                _cdx.sqlite.Close();
                rwLocker.ReleaseReaderLock();
            }
            return true;
        }

        /// <summary>
        /// 读取数据库中的DevType类型信息
        /// </summary>
        /// <param name="table"></param>
        /// <param name="DType"></param>
        /// <returns></returns>
        public static bool Database_GetDevTypeParameter(DriveMaster.DorveDor _cdx, string table, ref List<Property.DBDevType> DType)
        {
            // The lock and connection handling is the same as in Database_GetSvrParamDesc: a 100
            // ms reader lock, the default database, and close plus release in the finally.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand sqlite_cmd = null;
                if (DType == null)
                    return false;
                if (!OpenDatabase(_cdx, false))
                    return false;
                try
                {
                    //构建命令对象并执行SQL脚本
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    sqlite_cmd.CommandText = "SELECT * FROM [" + table + "]";
                    // DType is cleared before reading, so afterwards it holds only this table's
                    // rows, or the rows read before an error.
                    DType.Clear();
                    using (SQLiteDataReader SQLite_Reader = sqlite_cmd.ExecuteReader())
                    {
                        try
                        {
                            // The ordinal of Additional is looked up once, before the rows are
                            // read, and is checked before that column is used.
                            var addInfoOrdinal = SQLite_Reader.GetOrdinal("Additional");
                            while (SQLite_Reader.Read())
                            {
                                Property.DBDevType dev = new Property.DBDevType();
                                if (SQLite_Reader["Series"] is string)
                                {
                                    dev.Series = (string)SQLite_Reader["Series"];
                                }
                                if (SQLite_Reader["Current"] is string)
                                {
                                    // Multi-line cells are normalised by removing carriage returns
                                    // and splitting on line feeds. For example, "5A\r\n10A"
                                    // becomes ["5A","10A"], while a trailing newline, as in
                                    // "5A\r\n", gives ["5A",""] with an empty last element.
                                    string current = SQLite_Reader["Current"].ToString();
                                    current = current.Replace("\r", "");
                                    dev.Current = current.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Voltage"] is string)
                                {
                                    string voltage = SQLite_Reader["Voltage"].ToString();
                                    voltage = voltage.Replace("\r", "");
                                    dev.Voltage = voltage.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Encoder1"] is string)
                                {
                                    string encoder1 = SQLite_Reader["Encoder1"].ToString();
                                    encoder1 = encoder1.Replace("\r", "");
                                    dev.Encoder1 = encoder1.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Encoder2"] is string)
                                {
                                    string encoder2 = SQLite_Reader["Encoder2"].ToString();
                                    encoder2 = encoder2.Replace("\r", "");
                                    dev.Encoder2 = encoder2.Split('\n').ToList();
                                }
                                if (SQLite_Reader["NetType"] is string)
                                {
                                    string netType = SQLite_Reader["NetType"].ToString();
                                    netType = netType.Replace("\r", "");
                                    dev.NetType = netType.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Option1"] is string)
                                {
                                    string option1 = SQLite_Reader["Option1"].ToString();
                                    option1 = option1.Replace("\r", "");
                                    dev.Option1 = option1.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Option2"] is string)
                                {
                                    string option2 = SQLite_Reader["Option2"].ToString();
                                    option2 = option2.Replace("\r", "");
                                    dev.Option2 = option2.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Special"] is string)
                                {
                                    string special = SQLite_Reader["Special"].ToString();
                                    special = special.Replace("\r", "");
                                    dev.Special = special.Split('\n').ToList();
                                }
                                if (addInfoOrdinal >= 0)
                                {
                                    if (SQLite_Reader["Additional"] is string)
                                    {
                                        string additional = SQLite_Reader["Additional"].ToString();
                                        string[] tmp;
                                        // Each line of Additional is expected to look like
                                        // "key:value".
                                        additional = additional?.Replace("\r", "");
                                        if (additional != null)
                                            additional.Split('\n').ToList().ForEach(new Action<string>((t) =>
                                            {
                                                // A line must split on ':' into exactly two parts.
                                                // "Fan : Yes" adds the trimmed pair "Fan"/"Yes",
                                                // while "a:b:c" and lines without a colon are
                                                // skipped.
                                                tmp = t.Split(':');
                                                if (tmp?.Length == 2)
                                                {
                                                    dev.AddInfoCollection.Add(tmp[0].Trim(), tmp[1].Trim());
                                                }
                                            }));
                                    }
                                }
                                // Every row is added, even one whose columns were all NULL and
                                // left the defaults.
                                DType.Add(dev);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while reading rows is only written to debug output. The
                            // method returns false, and DType keeps the devices added before the
                            // failure.
                            Dbg.WriteLine("Database_GetDevTypeParameter: " + ex.Message);
                            return false;
                        }
                    }
                        
                }
                catch (Exception Exp)
                {
                    // Errors that occur before the reader exists, such as a missing table, are
                    // shown in a message box with the SQL text.
                    MessageBox.Show(Exp?.StackTrace + "\r\n" + sqlite_cmd.CommandText, "Database_GetDevTypeParameter");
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

        /// <summary>
        /// This reads a device-type table into DTypeCDRA the same way Database_GetDevTypeParameter
        /// does, with a different column set: Axis, Power, Voltage, EncoderType, SafeBrake and
        /// CustomNumber map to AxisNum, PowerType, VoltageLeval, EncoderType, SafeBrake and
        /// CustomNum. It also parses the optional Additional column.
        /// </summary>
        public static bool Database_GetDevTypeCDRAParameter(DriveMaster.DorveDor _cdx, string table, ref List<Property.DBDevTypeCDRA> DTypeCDRA)
        {
            // The locking and connection lifetime match the other lookup readers, and the finally
            // closes and releases.
            rwLocker.AcquireReaderLock(100);
            try
            {
                SQLiteCommand sqlite_cmd = null;
                if (DTypeCDRA == null)
                    return false;
                if (!OpenDatabase(_cdx, false))
                    return false;
                try
                {
                    //构建命令对象并执行SQL脚本
                    sqlite_cmd = _cdx.sqlite.CreateCommand();
                    sqlite_cmd.CommandText = "SELECT * FROM [" + table + "]";
                    // The caller's list is emptied so that it reflects only the table being read.
                    DTypeCDRA.Clear();
                    using (SQLiteDataReader SQLite_Reader = sqlite_cmd.ExecuteReader())
                    {
                        try
                        {
                            // The Additional ordinal is checked before the column is read, as in
                            // the non-CDRA version.
                            var addInfoOrdinal = SQLite_Reader.GetOrdinal("Additional");
                            while (SQLite_Reader.Read())
                            {
                                Property.DBDevTypeCDRA dev = new Property.DBDevTypeCDRA();
                                if (SQLite_Reader["Series"] is string)
                                {
                                    dev.Series = (string)SQLite_Reader["Series"];
                                }
                                if (SQLite_Reader["Axis"] is string)
                                {
                                    // Like the other list columns, Axis is split into one entry
                                    // per line after carriage returns are removed. For example,
                                    // "1\r\n2" gives ["1","2"].
                                    string axisnum = SQLite_Reader["Axis"].ToString();
                                    axisnum = axisnum.Replace("\r", "");
                                    dev.AxisNum = axisnum.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Power"] is string)
                                {
                                    string powertype = SQLite_Reader["Power"].ToString();
                                    powertype = powertype.Replace("\r", "");
                                    dev.PowerType = powertype.Split('\n').ToList();
                                }
                                if (SQLite_Reader["Voltage"] is string)
                                {
                                    string voltageleval = SQLite_Reader["Voltage"].ToString();
                                    voltageleval = voltageleval.Replace("\r", "");
                                    dev.VoltageLeval = voltageleval.Split('\n').ToList();
                                }
                                if (SQLite_Reader["EncoderType"] is string)
                                {
                                    string encodertype = SQLite_Reader["EncoderType"].ToString();
                                    encodertype = encodertype.Replace("\r", "");
                                    dev.EncoderType = encodertype.Split('\n').ToList();
                                }
                                if (SQLite_Reader["SafeBrake"] is string)
                                {
                                    string safebrake = SQLite_Reader["SafeBrake"].ToString();
                                    safebrake = safebrake.Replace("\r", "");
                                    dev.SafeBrake = safebrake.Split('\n').ToList();
                                }
                                if (SQLite_Reader["CustomNumber"] is string)
                                {
                                    string customnum = SQLite_Reader["CustomNumber"].ToString();
                                    customnum = customnum.Replace("\r", "");
                                    dev.CustomNum = customnum.Split('\n').ToList();
                                }
                                if (addInfoOrdinal >= 0)
                                {
                                    if (SQLite_Reader["Additional"] is string)
                                    {
                                        string additional = SQLite_Reader["Additional"].ToString();
                                        string[] tmp;
                                        additional = additional?.Replace("\r", "");
                                        if (additional != null)
                                            additional.Split('\n').ToList().ForEach(new Action<string>((t) =>
                                            {
                                                // Lines are split on ':' and kept only when they
                                                // yield exactly two parts. Both parts are trimmed
                                                // before being added.
                                                tmp = t.Split(':');
                                                if (tmp?.Length == 2)
                                                {
                                                    dev.AddInfoCollection.Add(tmp[0].Trim(), tmp[1].Trim());
                                                }
                                            }));
                                    }
                                }
                                // Each row is added in table order, whether or not its columns
                                // were filled.
                                DTypeCDRA.Add(dev);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A row-reading failure is written to debug output and returns false,
                            // leaving in DTypeCDRA the entries read so far.
                            Dbg.WriteLine("Database_GetDevTypeParameter: " + ex.Message);
                            return false;
                        }
                    }
                        
                }
                catch (Exception Exp)
                {
                    // Failures before or during ExecuteReader show the stack trace and the SQL
                    // text, then close the connection.
                    MessageBox.Show(Exp?.StackTrace + "\r\n" + sqlite_cmd.CommandText, "Database_GetDevTypeCDRAParameter");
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
    }
}
