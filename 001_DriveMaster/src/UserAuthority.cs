/*
 * Loads per-control permission rules from an SQLite database and applies them to WPF windows as
 * enabled, disabled or collapsed states. GetControlProp unions every table whose name starts with
 * Win into one query and turns each row into a ControlProp in lsCtlPro. UpdateUserAuthority and
 * UpdateUserOFF reload that list and resolve each entry to level 0, 1 or 2, then push the result
 * into the open windows through SetControlAuthority. In the base calculation a control's level is
 * the largest of several separate restrictions, so any one of them can raise it; a few named
 * controls are then overridden afterwards. lsCtlPro is shared state: the Set methods apply
 * whatever IsEnabled and IsVisible the last update wrote, so an update must run before them.
 */
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using NLog;
using System.Collections.Generic;
using System.Linq;
using static DorveDor.Property;
using Res = DriveMaster.Properties.Res;
using DriveProUserAuthority.Properties;

namespace DriveMaster
{
    /// <summary>
    /// Holds the rule list and the logic that turns rules plus the current drive, user level and
    /// control source into control states on the open windows.
    /// </summary>
    public class UserAuthority
    {
        /// <summary>
        /// Receives the exception when loading the permission tables fails, so the load can report
        /// false instead of throwing to the caller.
        /// </summary>
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created anew on every GetControlProp call and closed in that method's finally block, so
        /// no connection stays open between loads.
        /// </summary>
        SQLiteConnection sqlite;
        /// <summary>
        /// Rules from the most recent load, one per database row across all window tables. Each
        /// GetControlProp clears and rebuilds it, and the update methods then overwrite IsEnabled
        /// and IsVisible on every entry before SetControlAuthority reads them.
        /// </summary>
        public List<ControlProp> lsCtlPro = new List<ControlProp>();

        /// <summary>
        /// One permission row. It names a control by window type name (Dialog) and element name
        /// (Name), holds per-condition levels where 0 allows, 1 disables and 2 hides, and carries
        /// the resolved IsEnabled and IsVisible that get copied onto the real control.
        /// </summary>
        public class ControlProp
        {
            public string Dialog { get; set; }   //窗体名称
            public string Name { get; set; }     //控件名称
            public string Text { get; set; }     //控件显示内容
            public bool IsEnabled { get; set; }  //控件是否可用
            public Visibility IsVisible { get; set; }      //控件是否可见
            /// <summary>
            /// Indexed by the user level passed around as auth. Entries are appended only for
            /// Online_n columns that hold text, so a NULL column shifts every later level down one
            /// index.
            /// </summary>
            public List<int> lstOnline = new List<int>();        //在线时作用效果
            /// <summary>
            /// Same layout as lstOnline but filled from the Offline_n columns; read when the drive
            /// is offline and by OfflineControlMaxValue.
            /// </summary>
            public List<int> lstOffline = new List<int>();       //离线时作用效果
            /// <summary>
            /// Always gets six entries during loading and is indexed by Global.Main.ControlRight;
            /// index 0 has no column of its own and so stays 0 (allowed).
            /// </summary>
            public List<int> lstControlPriority = new List<int>();   //权限 0:允许 1:禁用 2:隐藏
            /// <summary>
            /// Indexed by the model position that CaculateMaxAuthorityValue derives from the
            /// drive's dbName. Like the level lists it only holds columns that were text, so
            /// positions assume no NULL columns.
            /// </summary>
            public List<int> lstDriverType = new List<int>();     //驱动器类型 0:CDS7S_E 1:CDS7S_U 2:CDS7S_P 3:CDS7L_E 4:CDS7L_U 5:CDRA 6:CDS7F_U 7:CDS7F_E 8:CDM 9:CDRD 10:CCR_C 11:MDD 12:CDLD-LP
            /// <summary>
            /// Index 0 is read when the drive reports it is outputting and index 1 when its init
            /// state is non-zero.
            /// </summary>
            public List<int> lstDriverStatus = new List<int>();   //驱动器状态权限  0:出力中  1:初始化中
            /// <summary>
            /// Consulted only when the drive reports itself as a gantry slave axis; stays 0 when
            /// the column is not text.
            /// </summary>
            public int gantrySlaveAxis = 0;    //龙门从轴权限  0:允许  1:禁用  2:隐藏
        }

        /// <summary>
        /// Loads nothing; lsCtlPro stays empty until one of the update methods calls
        /// GetControlProp.
        /// </summary>
        public UserAuthority()
        {
        }

        /// <summary>
        /// 获取控件权限信息
        /// </summary>
        /// <param name="dbFile"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private bool GetControlProp(string dbFile, string table)
        {
            // Returns true on success and false after logging any exception. On failure lsCtlPro
            // keeps its earlier rows if the error comes before the Clear call, and is empty or
            // partly filled if it comes after.
            SQLiteCommand command = null;
            string sql = string.Empty, strErr = string.Empty;
            bool bOK = true;
            try
            {
                // dbFile is used as the full path in the connection string; the callers pass a
                // path built from the application base directory.
                sqlite = new SQLiteConnection("Data Source = " + dbFile + "; Version = 3;");
                sqlite.Open();
                command = sqlite.CreateCommand();

                //查询当前数据库中是否包含窗体表"Win"，有则将整个表名加入SQL语句进行查询
                command.CommandText = @"SELECT name FROM sqlite_master WHERE name LIKE 'Win%'";
                // Each matching table adds one SELECT line followed by a UNION ALL separator.
                // SQLite only runs the union when every table has the same number of columns, so
                // all window tables must share one layout.
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        sql += "SELECT * FROM [" + (string)reader[0] + @"]
UNION ALL
";
                    }
                    // TrimEnd treats the text as a set of characters and strips any trailing run
                    // of them. The closing bracket after the last table name is not in that set,
                    // so trimming stops there and only the final separator with its line break is
                    // removed.
                    sql = sql.TrimEnd( "UNION ALL\r\n".ToCharArray());
                }

                // Cleared only after the table list is built, so the list is rebuilt from scratch
                // and earlier rows never mix with the new load.
                lsCtlPro.Clear();
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL column comes back as DBNull rather than string, so each is-string
                        // check skips it and the field keeps its default. The name indexer needs
                        // every listed column to be present in the union result.
                        ControlProp cp = new ControlProp();
                        #region 获取控件权限

                        //所属窗体
                        if (reader["Dialog"] is string)
                            cp.Dialog = (string)reader["Dialog"];

                        //所属控件
                        if (reader["Name"] is string)
                            cp.Name = (string)reader["Name"];

                        //控件文字
                        if (reader["Text"] is string)
                            cp.Text = (string)reader["Text"];


                        //在线情况下作用效果  0允许  1禁用  2隐藏
                        if (reader["Online_0"] is string)
                            cp.lstOnline.Add((string)reader["Online_0"] == "允许" ? 0 : (string)reader["Online_0"] == "禁用" ? 1 : 2);
                        // Every level column uses the same mapping: exact text 允许 gives 0, exact
                        // text 禁用 gives 1, and any other text gives 2. A misspelled value
                        // therefore hides the control instead of allowing it. lstOnline ends with
                        // at most sixteen entries.
                        if (reader["Online_1"] is string)
                            cp.lstOnline.Add((string)reader["Online_1"] == "允许" ? 0 : (string)reader["Online_1"] == "禁用" ? 1 : 2);
                        if (reader["Online_2"] is string)
                            cp.lstOnline.Add((string)reader["Online_2"] == "允许" ? 0 : (string)reader["Online_2"] == "禁用" ? 1 : 2);
                        if (reader["Online_3"] is string)
                            cp.lstOnline.Add((string)reader["Online_3"] == "允许" ? 0 : (string)reader["Online_3"] == "禁用" ? 1 : 2);
                        if (reader["Online_4"] is string)
                            cp.lstOnline.Add((string)reader["Online_4"] == "允许" ? 0 : (string)reader["Online_4"] == "禁用" ? 1 : 2);
                        if (reader["Online_5"] is string)
                            cp.lstOnline.Add((string)reader["Online_5"] == "允许" ? 0 : (string)reader["Online_5"] == "禁用" ? 1 : 2);
                        if (reader["Online_6"] is string)
                            cp.lstOnline.Add((string)reader["Online_6"] == "允许" ? 0 : (string)reader["Online_6"] == "禁用" ? 1 : 2);
                        if (reader["Online_7"] is string)
                            cp.lstOnline.Add((string)reader["Online_7"] == "允许" ? 0 : (string)reader["Online_7"] == "禁用" ? 1 : 2);
                        if (reader["Online_8"] is string)
                            cp.lstOnline.Add((string)reader["Online_8"] == "允许" ? 0 : (string)reader["Online_8"] == "禁用" ? 1 : 2);
                        if (reader["Online_9"] is string)
                            cp.lstOnline.Add((string)reader["Online_9"] == "允许" ? 0 : (string)reader["Online_9"] == "禁用" ? 1 : 2);
                        if (reader["Online_10"] is string)
                            cp.lstOnline.Add((string)reader["Online_10"] == "允许" ? 0 : (string)reader["Online_10"] == "禁用" ? 1 : 2);
                        if (reader["Online_11"] is string)
                            cp.lstOnline.Add((string)reader["Online_11"] == "允许" ? 0 : (string)reader["Online_11"] == "禁用" ? 1 : 2);
                        if (reader["Online_12"] is string)
                            cp.lstOnline.Add((string)reader["Online_12"] == "允许" ? 0 : (string)reader["Online_12"] == "禁用" ? 1 : 2);
                        if (reader["Online_13"] is string)
                            cp.lstOnline.Add((string)reader["Online_13"] == "允许" ? 0 : (string)reader["Online_13"] == "禁用" ? 1 : 2);
                        if (reader["Online_14"] is string)
                            cp.lstOnline.Add((string)reader["Online_14"] == "允许" ? 0 : (string)reader["Online_14"] == "禁用" ? 1 : 2);
                        if (reader["Online_15"] is string)
                            cp.lstOnline.Add((string)reader["Online_15"] == "允许" ? 0 : (string)reader["Online_15"] == "禁用" ? 1 : 2);

                        //离线情况下作用效果  0允许  1禁用  2隐藏
                        if (reader["Offline_0"] is string)
                            cp.lstOffline.Add((string)reader["Offline_0"] == "允许" ? 0 : (string)reader["Offline_0"] == "禁用" ? 1 : 2);
                        // The offline columns fill lstOffline in the same way, and the same auth
                        // value indexes them later, so both lists must have an entry for every
                        // user level in use.
                        if (reader["Offline_1"] is string)
                            cp.lstOffline.Add((string)reader["Offline_1"] == "允许" ? 0 : (string)reader["Offline_1"] == "禁用" ? 1 : 2);
                        if (reader["Offline_2"] is string)
                            cp.lstOffline.Add((string)reader["Offline_2"] == "允许" ? 0 : (string)reader["Offline_2"] == "禁用" ? 1 : 2);
                        if (reader["Offline_3"] is string)
                            cp.lstOffline.Add((string)reader["Offline_3"] == "允许" ? 0 : (string)reader["Offline_3"] == "禁用" ? 1 : 2);
                        if (reader["Offline_4"] is string)
                            cp.lstOffline.Add((string)reader["Offline_4"] == "允许" ? 0 : (string)reader["Offline_4"] == "禁用" ? 1 : 2);
                        if (reader["Offline_5"] is string)
                            cp.lstOffline.Add((string)reader["Offline_5"] == "允许" ? 0 : (string)reader["Offline_5"] == "禁用" ? 1 : 2);
                        if (reader["Offline_6"] is string)
                            cp.lstOffline.Add((string)reader["Offline_6"] == "允许" ? 0 : (string)reader["Offline_6"] == "禁用" ? 1 : 2);
                        if (reader["Offline_7"] is string)
                            cp.lstOffline.Add((string)reader["Offline_7"] == "允许" ? 0 : (string)reader["Offline_7"] == "禁用" ? 1 : 2);
                        if (reader["Offline_8"] is string)
                            cp.lstOffline.Add((string)reader["Offline_8"] == "允许" ? 0 : (string)reader["Offline_8"] == "禁用" ? 1 : 2);
                        if (reader["Offline_9"] is string)
                            cp.lstOffline.Add((string)reader["Offline_9"] == "允许" ? 0 : (string)reader["Offline_9"] == "禁用" ? 1 : 2);
                        if (reader["Offline_10"] is string)
                            cp.lstOffline.Add((string)reader["Offline_10"] == "允许" ? 0 : (string)reader["Offline_10"] == "禁用" ? 1 : 2);
                        if (reader["Offline_11"] is string)
                            cp.lstOffline.Add((string)reader["Offline_11"] == "允许" ? 0 : (string)reader["Offline_11"] == "禁用" ? 1 : 2);
                        if (reader["Offline_12"] is string)
                            cp.lstOffline.Add((string)reader["Offline_12"] == "允许" ? 0 : (string)reader["Offline_12"] == "禁用" ? 1 : 2);
                        if (reader["Offline_13"] is string)
                            cp.lstOffline.Add((string)reader["Offline_13"] == "允许" ? 0 : (string)reader["Offline_13"] == "禁用" ? 1 : 2);
                        if (reader["Offline_14"] is string)
                            cp.lstOffline.Add((string)reader["Offline_14"] == "允许" ? 0 : (string)reader["Offline_14"] == "禁用" ? 1 : 2);
                        if (reader["Offline_15"] is string)
                            cp.lstOffline.Add((string)reader["Offline_15"] == "允许" ? 0 : (string)reader["Offline_15"] == "禁用" ? 1 : 2);

                        //控制权限 0-本地  1-本机远程  2-EtherCAT  3-DI  4-PROFINET  5-CANopen
                        for (var i = 0; i <= 5; i++)
                            cp.lstControlPriority.Add(0);
                        // The six zeros are prefilled so that indexing by ControlRight works for
                        // values 0 to 5. Each source column then overwrites its own slot by index,
                        // and a non-text column leaves that source allowed.
                        if (reader["DriveMaster"] is string)
                            cp.lstControlPriority[1] = (string)reader["DriveMaster"] == "允许" ? 0 : (string)reader["DriveMaster"] == "禁用" ? 1 : 2;
                        if (reader["EtherCAT"] is string)
                            cp.lstControlPriority[2] = (string)reader["EtherCAT"] == "允许" ? 0 : (string)reader["EtherCAT"] == "禁用" ? 1 : 2;
                        if (reader["DI"] is string)
                            cp.lstControlPriority[3] = (string)reader["DI"] == "允许" ? 0 : (string)reader["DI"] == "禁用" ? 1 : 2;
                        if (reader["PROFINET Master"] is string)
                            cp.lstControlPriority[4] = (string)reader["PROFINET Master"] == "允许" ? 0 : (string)reader["PROFINET Master"] == "禁用" ? 1 : 2;
                        if (reader["CANopen Master"] is string)
                            cp.lstControlPriority[5] = (string)reader["CANopen Master"] == "允许" ? 0 : (string)reader["CANopen Master"] == "禁用" ? 1 : 2;


                        //驱动器类型控制权限
                        if (reader["CDS7S-E"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7S-E"] == "允许" ? 0 : (string)reader["CDS7S-E"] == "禁用" ? 1 : 2);
                        // Positions follow the order given in the comment on lstDriverType, and
                        // CaculateMaxAuthorityValue depends on that order when it maps dbName to
                        // an index.
                        if (reader["CDS7S-U"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7S-U"] == "允许" ? 0 : (string)reader["CDS7S-U"] == "禁用" ? 1 : 2);
                        if (reader["CDS7S-P"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7S-P"] == "允许" ? 0 : (string)reader["CDS7S-P"] == "禁用" ? 1 : 2);
                        if (reader["CDS7L-E"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7L-E"] == "允许" ? 0 : (string)reader["CDS7L-E"] == "禁用" ? 1 : 2);
                        if (reader["CDS7L-U"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7L-U"] == "允许" ? 0 : (string)reader["CDS7L-U"] == "禁用" ? 1 : 2);
                        if (reader["CDRA"] is string)
                            cp.lstDriverType.Add((string)reader["CDRA"] == "允许" ? 0 : (string)reader["CDRA"] == "禁用" ? 1 : 2);
                        if (reader["CDS7F-U"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7F-U"] == "允许" ? 0 : (string)reader["CDS7F-U"] == "禁用" ? 1 : 2);
                        if (reader["CDS7F-E"] is string)
                            cp.lstDriverType.Add((string)reader["CDS7F-E"] == "允许" ? 0 : (string)reader["CDS7F-E"] == "禁用" ? 1 : 2);
                        if (reader["CDM"] is string)
                            cp.lstDriverType.Add((string)reader["CDM"] == "允许" ? 0 : (string)reader["CDM"] == "禁用" ? 1 : 2);
                        if (reader["CDRD"] is string)
                            cp.lstDriverType.Add((string)reader["CDRD"] == "允许" ? 0 : (string)reader["CDRD"] == "禁用" ? 1 : 2);
                        if (reader["CCR"] is string)
                            cp.lstDriverType.Add((string)reader["CCR"] == "允许" ? 0 : (string)reader["CCR"] == "禁用" ? 1 : 2);
                        if (reader["MDD"] is string)
                            cp.lstDriverType.Add((string)reader["MDD"] == "允许" ? 0 : (string)reader["MDD"] == "禁用" ? 1 : 2);
                        if (reader["CDLD-LP"] is string)
                            cp.lstDriverType.Add((string)reader["CDLD-LP"] == "允许" ? 0 : (string)reader["CDLD-LP"] == "禁用" ? 1 : 2);

                        //驱动器状态
                        if (reader["SevroEnable"] is string)
                            cp.lstDriverStatus.Add((string)reader["SevroEnable"] == "允许" ? 0 : (string)reader["SevroEnable"] == "禁用" ? 1 : 2);
                        // SevroEnable fills index 0 and Initing index 1; if SevroEnable is NULL,
                        // the Initing value lands at index 0 and index 1 does not exist.
                        if (reader["Initing"] is string)
                        {
                            cp.lstDriverStatus.Add((string)reader["Initing"] == "允许" ? 0 : (string)reader["Initing"] == "禁用" ? 1 : 2);
                        }

                        //龙门从轴状态
                        if (reader["GantrySlaveAxis"] is string)
                            cp.gantrySlaveAxis = (string)reader["GantrySlaveAxis"] == "允许" ? 0 : (string)reader["GantrySlaveAxis"] == "禁用" ? 1 : 2;

                        #endregion
                        // Rows are added in union order; nothing removes duplicates, so two rows
                        // for the same window and control name are both applied, the later one
                        // winning.
                        lsCtlPro.Add(cp);
                    }
                }
            }
            catch (Exception ex)
            {
                // The load never throws; the update methods ignore the return value and go on with
                // whatever lsCtlPro holds.
                Logger.Error(ex, "Failed to load control permissions from " + dbFile);
                bOK = false;
            }
            finally
            {
                // Closing in finally releases the database file whether or not the reads
                // succeeded.
                sqlite.Close();
            }
            return bOK;
        }

        /// <summary>
        /// Walks every drive in the two-level dic_CDX map and reapplies permissions through the
        /// instance in Global.gUser, not through this instance. Each call reloads the database, so
        /// the file is read once per drive.
        /// </summary>
        public void UpdateUserAuthorityAll(int auth)
        {
            foreach (var grp in Global.Main.dic_CDX)
            {
                foreach (var all in grp.Value)
                {
                    Global.gUser.UpdateUserAuthority(auth, all.Value);
                }
            }
        }

        /// <summary>
        /// 根据在线或离线情况更新权限
        /// </summary>
        /// <param name="auth">用户级别</param>
        /// <param name="mcdx">驱动器对象</param>
        public void UpdateUserAuthority(int auth, DorveDor mcdx)
        {
            // The user type is read here but the level calculation below uses only the auth
            // argument.
            int userType = (int)Global.Main.gLogin.User.UserType;
            // Reloads the rules on every call from db\cmds.db beside the executable, so edits to
            // that file take effect on the next update without a restart.
            GetControlProp(System.AppDomain.CurrentDomain.BaseDirectory + "db\\cmds.db", "ControlStatus");
            foreach (var cp in lsCtlPro)
            {
                // Level 0 enables and shows, 1 disables but keeps the control visible, 2 disables
                // and collapses it; these are the only values the loader can produce.
                switch (CaculateMaxAuthorityValue(cp, mcdx, auth))
                {
                    case 0:
                        cp.IsEnabled = true;
                        cp.IsVisible = Visibility.Visible;
                        break;
                    case 1:
                        cp.IsEnabled = false;
                        cp.IsVisible = Visibility.Visible;
                        break;
                    case 2:
                        cp.IsEnabled = false;
                        cp.IsVisible = Visibility.Collapsed;
                        break;
                }

                //机械谐振分析功能对于CDRA做特殊处理，默认显示
                if (mcdx.dbName.Contains("CDRA") && mcdx.Data.lsVer[14].DeviceDataBaseVerion != "V0.0.0.0")
                {
                    if (cp.Name.Contains("btnMechanicalAnalysis") || cp.Name.Contains("mnuMechanicalAnalysis") ||
                        cp.Name.Contains("tviMechanicalAnalysis"))
                    {
                        cp.IsEnabled = true;
                        cp.IsVisible = Visibility.Visible;
                    }
                }

                // The export button rule applies only while the drive is online and overrides the
                // computed IsEnabled for that one control, leaving its visibility as computed.
                if (mcdx.isDriveProOnLine)
                {
                    if (cp.Text == "导出参数" &&
                        cp.Name == "btnExport" &&
                        cp.Dialog == "WinServoParam")
                    {
                        var initState = mcdx.Data.Mon[mcdx.Data.dicSpecificMonitorAddr["InitState"]].Value;
                        // Zero or any value at least 0x3000000 enables export; for example
                        // 0x1000000 falls between the two and disables it.
                        if (initState == 0 || initState >= 0x3000000)
                            cp.IsEnabled = true;
                        else
                            cp.IsEnabled = false;
                    }
                }
            }

            // Marks every drive online when both power and error flags are set. This runs after
            // the level loop, so the levels just written are unchanged, but SetControlAuthority
            // and later calculations see the drive as online.
            if (GlobalToolKit.PowerStatus && GlobalToolKit.ErrorState)   //驱动器上电且故障
            {
                foreach (var grp in Global.Main.dic_CDX)
                {
                    foreach (var all in grp.Value)
                    {
                        all.Value.isDriveProOnLine = true;
                    }
                }
            }

            // Pushes the resolved states to the windows: the main window always, the monitor
            // window only when no identification window exists, and each other window only when it
            // is open and shows the same axis as mcdx.
            if (Global.Main != null)
            {
                if (mcdx != null)
                {
                    // The drive's Prop is replaced with the logged-in user's device authority
                    // before any window is updated.
                    mcdx.Prop = Global.Main.gLogin.User.DevAuthority;
                }

                SetControlAuthority(Global.Main, mcdx, auth);
                // While wSysParamIdent exists the monitor window is left as it was and is not
                // refreshed.
                if (Global.Main.win.wSysParamIdent == null)
                    SetControlAuthority(Global.Main.win.wMon, mcdx, auth);

                // The axis check keeps a window that belongs to another axis from taking this
                // drive's states, since lsCtlPro holds states for mcdx only.
                if (Global.Main.win.wDebug != null && Global.Main.win.wDebug._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wDebug, mcdx, auth);
                }

                if (Global.Main.win.wAdc != null && Global.Main.win.wAdc._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wAdc, mcdx, auth);
                }

                if (Global.Main.win.wServo != null && Global.Main.win.wServo._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wServo, mcdx, auth);
                }

                if (Global.Main.win.wErrCode != null && Global.Main.win.wErrCode._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wErrCode, mcdx, auth);
                }

                if (Global.Main.win.wMonIO != null && Global.Main.win.wMonIO._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wMonIO, mcdx, auth);
                }

                if (Global.Main.win.wCtrlSource != null && Global.Main.win.wCtrlSource._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wCtrlSource, mcdx, auth);
                }

                if (Global.Main.win.wSeroCtrl != null && Global.Main.win.wSeroCtrl._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wSeroCtrl, mcdx, auth);
                }

                if (Global.Main.win.wEncoder != null && Global.Main.win.wEncoder._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wEncoder, mcdx, auth);
                }

                if (Global.Main.win.wMotorMode != null && Global.Main.win.wMotorMode._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wMotorMode, mcdx, auth);
                }

                if (Global.Main.win.wRotor != null && Global.Main.win.wRotor._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wRotor, mcdx, auth);
                }

                // These two windows hang off the drive object rather than the shared window set,
                // yet get the same axis check.
                if (mcdx.wTryRun != null && mcdx.wTryRun._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(mcdx.wTryRun, mcdx, auth);
                }

                if (mcdx.wMachineTest != null && mcdx.wMachineTest._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(mcdx.wMachineTest, mcdx, auth);
                }

                if(Global.Main.win.wIDSet != null && Global.Main.win.wIDSet._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wIDSet, mcdx, auth);
                }

                if (Global.Main.win.wServoInit != null && Global.Main.win.wServoInit._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wServoInit, mcdx, auth);
                }

                if (Global.Main.win.wSysParamIdent != null && Global.Main.win.wSysParamIdent._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wSysParamIdent, mcdx, auth);
                }
                if (Global.Main.win.wMainWizards != null && Global.Main.win.wMainWizards._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wMainWizards, mcdx, auth);
                }
            }

        }

        /// <summary>
        /// Offline counterpart of UpdateUserAuthority: levels come from OfflineControlMaxValue,
        /// every drive is then marked offline, and the states are applied through the same
        /// SetControlAuthority.
        /// </summary>
        public void UpdateUserOFF(int auth, DorveDor mcdx)
        {
            int userType = (int)Global.Main.gLogin.User.UserType;
            // Reloads the same database on every call, as in the online path.
            GetControlProp(System.AppDomain.CurrentDomain.BaseDirectory + "db\\cmds.db", "ControlStatus");
            foreach (var cp in lsCtlPro)
            {
                // Same mapping from level to enabled and visible as the online path; no
                // model-specific or export overrides follow here.
                switch (OfflineControlMaxValue(cp, mcdx, auth))
                {
                    case 0:
                        cp.IsEnabled = true;
                        cp.IsVisible = Visibility.Visible;
                        break;
                    case 1:
                        cp.IsEnabled = false;
                        cp.IsVisible = Visibility.Visible;
                        break;
                    case 2:
                        cp.IsEnabled = false;
                        cp.IsVisible = Visibility.Collapsed;
                        break;
                }
            }

            // Runs after the level loop, so the offline calculation did not depend on this flag.
            // It clears the flag for every drive, not just mcdx, and SetControlAuthority below
            // then sees all drives offline.
            foreach (var grp in Global.Main.dic_CDX)
            {
                foreach (var all in grp.Value)
                {
                    all.Value.isDriveProOnLine = false;
                }
            }

            if (Global.Main != null)
            {
                if (mcdx != null)
                {
                    mcdx.Prop = Global.Main.gLogin.User.DevAuthority;
                }

                SetControlAuthority(Global.Main, mcdx, auth);
                // Unlike the online path, the monitor window is always updated here, even while an
                // identification window exists.
                SetControlAuthority(Global.Main.win.wMon, mcdx, auth);

                if (Global.Main.win.wDebug != null && Global.Main.win.wDebug._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wDebug, mcdx, auth);
                }

                if (Global.Main.win.wAdc != null && Global.Main.win.wAdc._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wAdc, mcdx, auth);
                }

                if (Global.Main.win.wServo != null && Global.Main.win.wServo._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wServo, mcdx, auth);
                }

                if (Global.Main.win.wErrCode != null && Global.Main.win.wErrCode._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wErrCode, mcdx, auth);
                }

                if (Global.Main.win.wMonIO != null && Global.Main.win.wMonIO._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wMonIO, mcdx, auth);
                }

                if (Global.Main.win.wCtrlSource != null && Global.Main.win.wCtrlSource._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wCtrlSource, mcdx, auth);
                }

                if (Global.Main.win.wSeroCtrl != null && Global.Main.win.wSeroCtrl._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wSeroCtrl, mcdx, auth);
                }

                if (Global.Main.win.wEncoder != null && Global.Main.win.wEncoder._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wEncoder, mcdx, auth);
                }

                if (Global.Main.win.wMotorMode != null && Global.Main.win.wMotorMode._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wMotorMode, mcdx, auth);
                }

                if (Global.Main.win.wRotor != null && Global.Main.win.wRotor._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wRotor, mcdx, auth);
                }

                if (mcdx.wTryRun != null && mcdx.wTryRun._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(mcdx.wTryRun, mcdx, auth);
                }

                if (mcdx.wMachineTest != null && mcdx.wMachineTest._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(mcdx.wMachineTest, mcdx, auth);
                }

                if (Global.Main.win.wIDSet != null && Global.Main.win.wIDSet._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wIDSet, mcdx, auth);
                }

                if (Global.Main.win.wServoInit != null && Global.Main.win.wServoInit._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wServoInit, mcdx, auth);
                }

                if (Global.Main.win.wSysParamIdent != null && Global.Main.win.wSysParamIdent._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wSysParamIdent, mcdx, auth);
                }
                if (Global.Main.win.wMainWizards != null && Global.Main.win.wMainWizards._axisNum == mcdx.Axis)
                {
                    SetControlAuthority(Global.Main.win.wMainWizards, mcdx, auth);
                }
            }
        }

        /// <summary>
        /// Copies the stored IsEnabled and IsVisible of matching rules onto the controls of one
        /// window. It computes no levels except for the two trace windows, so an update method must
        /// have filled lsCtlPro first. A null window returns at once.
        /// </summary>
        public void SetControlAuthority(Window win, DorveDor mcdx, int auth)
        {
            object obj = null;
            if (win == null)
                return;

            foreach (ControlProp cp in lsCtlPro)
            {
                // Both branches apply the same test: a row is used only when its Dialog equals the
                // runtime type name of the window.
                if (mcdx.isDriveProOnLine)
                {
                    if (win.GetType().Name != cp.Dialog)
                        continue;
                }
                else
                {
                    if (win.GetType().Name != cp.Dialog)
                        continue;
                }


                // FindName only finds elements registered in the window's name scope; toolbar
                // items, group-panel children, context-menu items and tree items are searched by
                // the fallbacks below when it returns null.
                obj = win.FindName(cp.Name);

                if (obj == null)
                {
                    // The fallback is chosen by the first three characters of the control name:
                    // btn looks through the main toolbar, tvi looks through the device tree for
                    // this drive's port and axis.
                    if (win == Global.Main && cp.Name.Substring(0, 3) == "btn")
                    {
                        foreach (Object obj1 in Global.Main.tbTools.Items)
                        {
                            if (obj1 is Button)
                            {
                                if ((obj1 as Button).Name == cp.Name)
                                {
                                    obj = obj1;
                                    break;
                                }
                            }
                        }
                    }
                    else if (win == Global.Main && cp.Name.Substring(0, 3) == "tvi")
                    {
                        // The port number is passed as text because FindTreeViewItem compares it
                        // as text against each port node's drive.
                        TreeViewItem tvi = FindTreeViewItem(mcdx.Axis, mcdx.PortNumber.ToString(), cp.Name);
                        if (tvi != null)
                        {
                            obj = tvi;
                        }
                    }
                    else if (win == Global.Main.win.wMon && cp.Name.Substring(0, 3) == "btn")
                    {
                        // Monitor group buttons are matched by Name among the children of spGroup.
                        foreach (Object obj1 in Global.Main.win.wMon.spGroup.Children)
                        {
                            if (obj1 is Button)
                            {
                                if ((obj1 as Button).Name == cp.Name)
                                {
                                    obj = obj1;
                                    break;
                                }
                            }
                        }
                    }
                    else if (win == Global.Main.win.wServo)
                    {
                        // The servo window has two fallbacks: btn names search its toolbar items,
                        // and mnu names search the context menu stored under the dtgContextMenu
                        // resource key.
                        if (cp.Name.Substring(0, 3) == "btn")
                        {
                            foreach (Object obj1 in Global.Main.win.wServo.tbTools.Items)
                            {
                                if (obj1 is Button)
                                {
                                    if ((obj1 as Button).Name == cp.Name)
                                    {
                                        obj = obj1;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (cp.Name.Substring(0, 3) == "mnu")
                        {
                            // Scans the window's resource dictionary for that key; bFind ends the
                            // outer scan as soon as the menu item is found.
                            foreach (System.Collections.DictionaryEntry obj1 in Global.Main.win.wServo.Resources)
                            {
                                if (obj1.Key.ToString() == "dtgContextMenu")
                                {
                                    bool bFind = false;
                                    foreach (MenuItem obj2 in (obj1.Value as ContextMenu).Items)
                                    {
                                        if (obj2.Name == cp.Name)
                                        {
                                            obj = obj2;
                                            bFind = true;
                                            break;
                                        }
                                    }
                                    if (bFind)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (win == Global.Main.win.wFailureTrace && cp.Name.Substring(0, 3) == "btn")
                    {
                        // Trace windows handle their own buttons: the level is computed fresh from
                        // the rule and passed in, and obj stays null so none of the type branches
                        // below runs for that row.
                        Global.Main.win.wFailureTrace.UpdateButtonStatus(cp.Name, CaculateMaxAuthorityValue(cp, mcdx, auth));
                    }
                    else if (win == mcdx.wTrace && cp.Name.Substring(0, 3) == "btn")
                    {
                        // The drive's own trace window is compared with mcdx.wTrace, so only the
                        // trace window of the drive being updated is handled this way.
                        mcdx.wTrace.UpdateButtonStatus(cp.Name, CaculateMaxAuthorityValue(cp, mcdx, auth));
                    }
                }

                // Branches are tried in order by runtime type. RadioButton derives from
                // ToggleButton rather than Button, so the Button branch does not catch it and it
                // reaches its own branch.
                if (obj is MenuItem)
                {
                    MenuItem mi = obj as MenuItem;
                    if (mi == null) continue;

                    // mnuRightGrant ignores its rule entirely: it is shown only when the user's
                    // internal name equals one of three resource strings.
                    if (mi.Name == "mnuRightGrant") //权限授予禁止划分权限等级
                    {
                        var userName = Global.Main.gLogin.User.InternalName;
                        if (userName == Resources.RegEngineerAdmin || userName == Resources.RegTestAdmin || userName == Resources.DevelopersAdmin)
                        {
                            mi.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            mi.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        mi.Visibility = cp.IsVisible;
                        mi.IsEnabled = cp.IsEnabled;
                    }
                }
                else if (obj is Button)
                {
                    Button bt = obj as Button;
                    bt.IsEnabled = cp.IsEnabled;
                    bt.Visibility = cp.IsVisible;
                    // A disabled button is also dimmed to 40 percent opacity, so level 1 shows a
                    // faded but present button.
                    bt.Opacity = cp.IsEnabled == true ? 1 : 0.4;
                }
                else if (obj is TextBox)
                {
                    TextBox text = obj as TextBox;
                    text.IsEnabled = cp.IsEnabled;
                    text.Visibility = cp.IsVisible;
                    text.Opacity = cp.IsEnabled == true ? 1 : 0.4;
                }
                else if (obj is StackPanel)
                {
                    StackPanel stkpanel = obj as StackPanel;
                    // StackPanel and Expander take their visibility from IsEnabled, so level 1
                    // collapses them just as level 2 does; for example a level-1 rule gives
                    // IsEnabled false and so Collapsed.
                    stkpanel.Visibility = cp.IsEnabled == true ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (obj is Expander)
                {
                    Expander expander = obj as Expander;
                    expander.Visibility = cp.IsEnabled == true ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (obj is TabItem)
                {
                    TabItem tvi = obj as TabItem;
                    // TabItem takes only the visibility; a level-1 rule leaves the tab visible and
                    // enabled.
                    tvi.Visibility = cp.IsVisible;
                }
                else if (obj is RadioButton)
                {
                    // RadioButton takes both values but no opacity change.
                    RadioButton tvi = obj as RadioButton;
                    tvi.IsEnabled = cp.IsEnabled;
                    tvi.Visibility = cp.IsVisible;
                }
                else if (obj is TreeViewItem)
                {
                    // Tree items found through FindTreeViewItem land here and take both values.
                    TreeViewItem tvi = obj as TreeViewItem;
                    if (tvi == null) continue;
                    tvi.Visibility = cp.IsVisible;
                    tvi.IsEnabled = cp.IsEnabled;
                }
            }
            //刷新用户级别显示的文字信息以及监视信息
            if (win == Global.Main.win.wAdc)
            {
                // After the rules are applied, these windows rebuild or refresh their content so
                // that views that depend on the new states catch up.
                Global.Main.win.wAdc.UpdateButtonStatus();
            }
            else if (win == Global.Main.win.wMon)
            {
                Global.Main.win.wMon.SelectGroup(Global.Main.CurrentSelectMonGroup);
            }
            else if (win == Global.Main.win.wServo)
            {
                // The servo window is refreshed in three steps; the offline variant runs the first
                // two and omits Original_Value.
                Global.Main.win.wServo.AddGroup();
                Global.Main.win.wServo.UpdatedtgSvr(false);
                Global.Main.win.wServo.Original_Value();
            }
            else if (win == Global.Main.win.wEncoder)
            {
                Global.Main.win.wEncoder.RefreshData();
            }
        }

        /// <summary>
        /// Same application logic, but when the drive is offline rows are matched against the
        /// window type name plus the Offline suffix, so offline layouts are configured by separate
        /// rows.
        /// </summary>
        public void SetControlAuthorityOFF(Window win, DorveDor mcdx,int auth)
        {
            object obj = null;

            if (win == null)
                return;

            //离线时按离线窗体的配置进行查找
            foreach (ControlProp cp in lsCtlPro)
            {
                if (!mcdx.isDriveProOnLine)
                {
                    // For example, offline a window of type WinServoParam only takes rows whose
                    // Dialog is WinServoParamOffline; online it takes rows with Dialog
                    // WinServoParam.
                    if (win.GetType().Name + "Offline" != cp.Dialog)
                        continue;
                }
                else
                {
                    if (win.GetType().Name != cp.Dialog)
                        continue;
                }

                // The fallback searches below mirror SetControlAuthority exactly.
                obj = win.FindName(cp.Name);

                if (obj == null)
                {
                    if (win == Global.Main && cp.Name.Substring(0, 3) == "btn")
                    {
                        foreach (Object obj1 in Global.Main.tbTools.Items)
                        {
                            if (obj1 is Button)
                            {
                                if ((obj1 as Button).Name == cp.Name)
                                {
                                    obj = obj1;
                                    break;
                                }
                            }
                        }
                    }
                    else if (win == Global.Main && cp.Name.Substring(0, 3) == "tvi")
                    {
                        TreeViewItem tvi = FindTreeViewItem(mcdx.Axis, mcdx.PortNumber.ToString(), cp.Name);
                        if (tvi != null)
                        {
                            obj = tvi;
                        }
                    }
                    else if (win == Global.Main.win.wMon && cp.Name.Substring(0, 3) == "btn")
                    {
                        foreach (Object obj1 in Global.Main.win.wMon.spGroup.Children)
                        {
                            if (obj1 is Button)
                            {
                                if ((obj1 as Button).Name == cp.Name)
                                {
                                    obj = obj1;
                                    break;
                                }
                            }
                        }
                    }
                    else if (win == Global.Main.win.wServo)
                    {
                        if (cp.Name.Substring(0, 3) == "btn")
                        {
                            foreach (Object obj1 in Global.Main.win.wServo.tbTools.Items)
                            {
                                if (obj1 is Button)
                                {
                                    if ((obj1 as Button).Name == cp.Name)
                                    {
                                        obj = obj1;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (cp.Name.Substring(0, 3) == "mnu")
                        {
                            foreach (System.Collections.DictionaryEntry obj1 in Global.Main.win.wServo.Resources)
                            {
                                if (obj1.Key.ToString() == "dtgContextMenu")
                                {
                                    bool bFind = false;
                                    foreach (MenuItem obj2 in (obj1.Value as ContextMenu).Items)
                                    {
                                        if (obj2.Name == cp.Name)
                                        {
                                            obj = obj2;
                                            bFind = true;
                                            break;
                                        }
                                    }
                                    if (bFind)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (win == Global.Main.win.wFailureTrace && cp.Name.Substring(0, 3) == "btn")
                    {
                        // Even in this offline variant the trace buttons get their level from
                        // CaculateMaxAuthorityValue, which checks the online flag itself, not from
                        // OfflineControlMaxValue.
                        Global.Main.win.wFailureTrace.UpdateButtonStatus(cp.Name, CaculateMaxAuthorityValue(cp, mcdx, auth));
                    }
                    else if (win == mcdx.wTrace && cp.Name.Substring(0, 3) == "btn")
                    {
                        mcdx.wTrace.UpdateButtonStatus(cp.Name, CaculateMaxAuthorityValue(cp, mcdx, auth));
                    }
                }

                if (obj is MenuItem)
                {
                    MenuItem mi = obj as MenuItem;
                    if (mi == null) continue;

                    if (mi.Name == "mnuRightGrant") //权限授予禁止划分权限等级
                    {
                        var userName = Global.Main.gLogin.User.InternalName;
                        if (userName == Resources.RegEngineerAdmin || userName == Resources.RegTestAdmin || userName == Resources.DevelopersAdmin)
                        {
                            mi.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            mi.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        mi.Visibility = cp.IsVisible;
                        mi.IsEnabled = cp.IsEnabled;
                    }
                }
                else if (obj is Button)
                {
                    Button bt = obj as Button;
                    bt.IsEnabled = cp.IsEnabled;
                    bt.Visibility = cp.IsVisible;
                    bt.Opacity = cp.IsEnabled == true ? 1 : 0.4;
                }
                else if (obj is TextBox)
                {
                    TextBox text = obj as TextBox;
                    text.IsEnabled = cp.IsEnabled;
                    text.Visibility = cp.IsVisible;
                    text.Opacity = cp.IsEnabled == true ? 1 : 0.4;
                }
                else if (obj is StackPanel)
                {
                    StackPanel stkpanel = obj as StackPanel;
                    stkpanel.Visibility = cp.IsEnabled == true ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (obj is Expander)
                {
                    Expander expander = obj as Expander;
                    expander.Visibility = cp.IsEnabled == true ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (obj is TabItem)
                {
                    TabItem tvi = obj as TabItem;
                    tvi.Visibility = cp.IsVisible;
                }
                else if (obj is RadioButton)
                {
                    RadioButton tvi = obj as RadioButton;
                    tvi.IsEnabled = cp.IsEnabled;
                    tvi.Visibility = cp.IsVisible;
                }
                else if (obj is TreeViewItem)
                {
                    TreeViewItem tvi = obj as TreeViewItem;
                    if (tvi == null) continue;
                    tvi.Visibility = cp.IsVisible;
                    tvi.IsEnabled = cp.IsEnabled;
                }
            }
            //刷新用户级别显示的文字信息以及监视信息
            if (win == Global.Main.win.wAdc)
            {
                Global.Main.win.wAdc.UpdateButtonStatus();
            }
            else if (win == Global.Main.win.wMon)
            {
                Global.Main.win.wMon.SelectGroup(Global.Main.CurrentSelectMonGroup);
            }
            else if (win == Global.Main.win.wServo)
            {
                // The servo refresh here skips Original_Value.
                Global.Main.win.wServo.AddGroup();
                Global.Main.win.wServo.UpdatedtgSvr(false);
            }
            else if (win == Global.Main.win.wEncoder)
            {
                Global.Main.win.wEncoder.RefreshData();
            }
        }

        /// <summary>
        /// Takes the largest of five levels: user level, drive model, control source, drive state
        /// and gantry role. When the result is not 0 it also writes a reason text into
        /// mcdx.priorityInfo.
        /// </summary>
        private int CaculateMaxAuthorityValue(ControlProp cp, DorveDor mcdx, int auth)
        {
            // With no drive, a temporary drive object is used, so the reason text written at the
            // end is not kept anywhere.
            if (mcdx == null)
            {
                mcdx = new DorveDor(null, 0, 0);
            }

            int in_auth = 0;      //所属权限等级
            // The online flag decides which list auth indexes; auth must be lower than that list's
            // entry count.
            if (mcdx.isDriveProOnLine)
            {
                in_auth = cp.lstOnline[auth];
            }
            else
            {
                in_auth = cp.lstOffline[auth];
            }

            int in_drivertype = 0;   //支持的驱动器类型
            // Substrings are tested in this order and the first match wins, so a dbName containing
            // several of them takes the earliest position.
            if(mcdx.dbName.Contains("CDS7S_E"))
            {
                in_drivertype = cp.lstDriverType[0];
            }
            else if(mcdx.dbName.Contains("CDS7S_U"))
            {
                in_drivertype = cp.lstDriverType[1];
            }
            else if (mcdx.dbName.Contains("CDS7S_P"))
            {
                in_drivertype = cp.lstDriverType[2];
            }
            else if (mcdx.dbName.Contains("CDS7L_E"))
            {
                in_drivertype = cp.lstDriverType[3];
            }
            else if (mcdx.dbName.Contains("CDS7L_U"))
            {
                in_drivertype = cp.lstDriverType[4];
            }
            else if (mcdx.dbName.Contains("CDRA"))
            {
                in_drivertype = cp.lstDriverType[5];
            }
            else if (mcdx.dbName.Contains("CDS7F_U"))
            {
                in_drivertype = cp.lstDriverType[6];
            }
            else if (mcdx.dbName.Contains("CDS7F_E"))
            {
                in_drivertype = cp.lstDriverType[7];
            }
            else if (mcdx.dbName.Contains("CDM"))
            {
                in_drivertype = cp.lstDriverType[8];
            }
            else if (mcdx.dbName.Contains("CDRD"))
            {
                in_drivertype = cp.lstDriverType[9];
            }
            else if (mcdx.dbName.Contains("CCR_C"))
            {
                in_drivertype = cp.lstDriverType[10];
            }
            else if (mcdx.dbName.Contains("MDD"))
            {
                in_drivertype = cp.lstDriverType[11];
            }
            else if(mcdx.dbName.Contains("CDLD") && mcdx.dbName.Contains("P"))
            {
                // Position 12 needs both CDLD and a P somewhere in dbName.
                in_drivertype = cp.lstDriverType[12];
            }
            else
            {
                // A dbName that matches none of the substrings is treated as position 0.
                in_drivertype = cp.lstDriverType[0];
            }

            int in_ctlpriority = 0;  //所属控制权
            // ControlRight indexes the six-entry list, so values 0 to 5 are valid; 0 always yields
            // 0 because that slot is never loaded.
            in_ctlpriority = cp.lstControlPriority[Global.Main.ControlRight];

            // Maximum of the first three levels. For example in_auth 0, in_drivertype 1 and
            // in_ctlpriority 0 gives 1.
            int in_driver_pre = (in_auth > in_drivertype ? (in_auth > in_ctlpriority ? in_auth : in_ctlpriority) : (in_drivertype > in_ctlpriority ? in_drivertype : in_ctlpriority));
            int in_driver_status = 0;

            int nCCStatus = -1;     //0 代表在出力   1 代表初始化状态非0
            if (mcdx.isDriveProOnLine)
            {                
                // Outputting takes precedence over a non-zero init state. When offline, nCCStatus
                // stays -1 and the status level stays 0, so drive state never restricts an offline
                // drive.
                if (mcdx.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
                {
                    nCCStatus = 0;
                }

                else if (mcdx.Data.Mon[mcdx.Data.dicSpecificMonitorAddr["InitState"]].Value != 0)
                {
                    nCCStatus = 1;
                }
                else
                {
                    nCCStatus = -1;
                }
            }

            // Index 0 means outputting and 1 means initializing; lstDriverStatus must have both
            // entries for the second case.
            if (nCCStatus >= 0)
                in_driver_status = cp.lstDriverStatus[nCCStatus];

            int in_gantry = 0;   //龙门从轴
            // The gantry role is read from the monitor state whether or not the drive is online.
            if(mcdx.Data.MonSta.SysInter.GantryAxis == Monitor_SysInterSta.GANTRYAXIS.龙门从轴)
            {
                in_gantry = cp.gantrySlaveAxis;
            }

            //确定所给控件的实际权限
            int MaxValue;
            // Maximum of the combined level, the status level and the gantry level. Continuing the
            // example, combined 1, status 2 and gantry 0 give 2.
            MaxValue = (in_driver_pre > in_driver_status ? (in_driver_pre > in_gantry? in_driver_pre : in_gantry) : (in_driver_status > in_gantry ? in_driver_status : in_gantry));
            // The reason follows a fixed priority, not the largest value. In that example in_auth
            // is 0 and in_drivertype is 1, so the model message is chosen even though the status
            // level of 2 decided the result.
            if (MaxValue > 0)     //如果不高，修改提示信息
            {
                    if (in_auth > 0)
                    {
                        mcdx.priorityInfo = Res.Helper.用户级别不够;
                    }
                    else if (in_drivertype > 0)
                    {
                        mcdx.priorityInfo = Res.Helper.当前驱动器型号不支持;
                    }
                    else if (in_ctlpriority > 0)
                    {
                        mcdx.priorityInfo = Res.Helper.当前控制权不支持;
                    }
                    else if (in_driver_status > 0)
                    {
                        mcdx.priorityInfo = Res.Helper.当前驱动器状态不支持;
                    }
                    else if (in_gantry > 0)
                    {
                        mcdx.priorityInfo = Res.Helper.龙门从轴不支持;
                    }
                    else
                    {
                        mcdx.priorityInfo = "";
                    }
                    // The control's display text is appended after a colon, so the message reads
                    // as the reason followed by the control it concerns.
                    mcdx.priorityInfo += ":" + cp.Text;
            }
            return MaxValue;
        }

        /// <summary>
        /// Offline rule with fewer inputs: user level, model and control source only, with no drive
        /// state, no gantry role and no reason text. Only two model substrings are told apart here;
        /// every other dbName uses position 0.
        /// </summary>
        public int OfflineControlMaxValue(ControlProp cp, DorveDor mcdx,int auth)
        {
            if (mcdx == null)
            {
                mcdx = new DorveDor(null, 0, 0);
            }
            // Always uses the offline list, whatever the online flag says.
            int in_auth = cp.lstOffline[auth];   //所属权限等级
            int in_drivertype = 0;   //支持的驱动器类型
            // The CDRA test comes first, so a dbName containing both substrings takes position 5.
            if (mcdx.dbName.Contains("CDRA"))
                in_drivertype = cp.lstDriverType[5];
            else if(mcdx.dbName.Contains("CDRD"))
                in_drivertype = cp.lstDriverType[9];
            else
                in_drivertype = cp.lstDriverType[0];
            int in_ctlpriority = cp.lstControlPriority[Global.Main.ControlRight];  //所属控制权
            // Plain maximum of the three levels; for example 1, 0 and 2 gives 2, which collapses
            // the control.
            int MaxValue = new[] { in_auth, in_drivertype, in_ctlpriority }.Max(x => x);
            return MaxValue;
        }

        /// <summary>
        /// Walks three levels of trvDevs: a port node whose drive Tag matches portNumber as text,
        /// then an axis node whose drive Tag matches axis, then a child whose Name equals data.
        /// Returns the first match, or null when none is found.
        /// </summary>
        private static TreeViewItem FindTreeViewItem(int axis, String portNumber, string data)
        {
            TreeViewItem result = null;

            for (int i = 0; i < Global.Main.trvDevs.Items.Count; i++)
            {
                TreeViewItem tvi = (TreeViewItem)Global.Main.trvDevs.Items[i];
                if (tvi == null) continue;
                // Nodes whose Tag is not a drive give a null comparison result, which differs from
                // any port text, so they are skipped.
                if ((tvi.Tag as DorveDor)?.PortNumber.ToString() != portNumber) continue;

                for (int j = 0; j < tvi.Items.Count; j++)
                {
                    // The axis node is selected by its drive Tag's Axis; other children, and
                    // children that are not TreeViewItems, are skipped.
                    if (((tvi.Items[j] as TreeViewItem)?.Tag as DorveDor)?.Axis != axis) continue;

                    TreeViewItem tvi2 = (TreeViewItem)tvi.Items[j];
                    if (tvi2 == null) continue;

                    // Children at this depth are matched only by Name, so the first item with that
                    // name under the matching axis is returned.
                    for (int k = 0; k < tvi2.Items.Count; k++)
                    {
                        var item = (tvi2.Items[k]) as TreeViewItem;
                        if (item.Name == data)
                        {
                            if (!item.IsExpanded)
                            {
                                // A found item that is collapsed is expanded and its layout
                                // updated before it is returned, so the caller receives it already
                                // open.
                                item.SetValue(TreeViewItem.IsExpandedProperty, true);
                                item.UpdateLayout();
                            }
                            result = item;
                            return result;
                        }
                    }
                }
            }

            return result;
        }

    }

}
