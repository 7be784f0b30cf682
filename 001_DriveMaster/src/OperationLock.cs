/*
 * Loads operation-lock rules from the OperationLock table of db\cmds.db, beside the executable,
 * into lsOperLock when an instance is constructed. Check then decides whether a control may act.
 * It takes the first rule whose ControlID matches and reads that rule's LockIn list of window
 * names. For each currently open window that is in the list and on the same port and axis, it adds
 * a localized label. An empty result allows the action. Otherwise sRes gets a message naming the
 * windows to close. Rules are read only once per instance, so database changes need a new
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Data.SQLite;
using System.Windows.Controls;

namespace DriveMaster
{
    public class OperationLock
    {
        /// <summary>
        /// 数据库连接
        /// </summary>
        private SQLiteConnection sqlite;

        /// <summary>
        /// 构造类属性
        /// </summary>
        public List<OperationProp> lsOperLock = new List<OperationProp>();

        /// <summary>
        /// AppDomain.BaseDirectory normally ends with a separator, so this resolves to a db folder
        /// next to the application; the bool result of the load is ignored here.
        /// </summary>
        public OperationLock()
        {
            GetOperationLock(AppDomain.CurrentDomain.BaseDirectory + "db\\cmds.db");
        }

        /// <summary>
        /// Returns false only when opening, creating or executing the query throws. An error while
        /// reading rows is caught by the inner handler and written to debug output. The rows
        /// already added are kept, and true is still returned.
        /// </summary>
        private bool GetOperationLock(string dbFile)
        {
            SQLiteCommand sqlCommand = null;
            string strResult = string.Empty;
            try
            {
                sqlite = new SQLiteConnection("Data Source = " + dbFile + "; Version = 3;");
                sqlite.Open();
                // Clearing first means a repeated load replaces the rules instead of appending
                // duplicates.
                lsOperLock.Clear();
                sqlCommand = sqlite.CreateCommand();
                sqlCommand.CommandText = "SELECT * FROM [OperationLock]";
                using (SQLiteDataReader reader = sqlCommand.ExecuteReader())
                {
                    try
                    {
                        while (reader.Read())
                        {
                            OperationProp operLock = new OperationProp();
                            // Each "is string" test skips DBNull or non-text columns and leaves
                            // that property null; a null LockIn later means the control is not
                            // locked at all.
                            if (reader["Name"] is string)
                            {
                                operLock.Name = (string)reader["Name"];
                            }
                            if (reader["ControlID"] is string)
                            {
                                operLock.ControlID = (string)reader["ControlID"];
                            }
                            if (reader["WinName"] is string)
                            {
                                operLock.WinName = (string)reader["WinName"];
                            }
                            if (reader["WinModal"] is string)
                            {
                                operLock.WinModal = (string)reader["WinModal"];
                            }
                            if (reader["LockIn"] is string)
                            {
                                operLock.LockIn = (string)reader["LockIn"];
                            }
                            lsOperLock.Add(operLock);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("[GetOperationLock] " + ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // The null-conditional operators matter because the exception may come before
                // sqlCommand or the connection exists.
                MessageBox.Show(e?.StackTrace + "\r\n" + sqlCommand?.CommandText, "GetOperationLock");
                sqlite?.Close();
                return false;
            }
            // The reader has already been disposed by its using block, so closing here releases
            // the connection after a complete read.
            sqlite.Close();
            return true;
        }

        /// <summary>
        /// 检测操作状态
        /// </summary>
        public bool Check(string ControlID, int portNumber, int axis, List<WinInfoHasOpen> WinNames, ref string sRes)
        {
            // bRes starts true: with no matching rule, or with a rule that has no blocking
            // windows, the action is allowed.
            var bRes = true;
            string strNames = string.Empty;
            // Only the first rule with this ControlID is evaluated, because every path inside the
            // match returns; later rules with the same ControlID are never consulted.
            foreach (OperationProp operLock in lsOperLock)
            {
                if (operLock.ControlID != ControlID)
                    continue;

                // A rule whose LockIn column was missing or non-text places no restriction.
                if (operLock.LockIn == null)
                    return true;

                int i = -1;
                foreach (WinInfoHasOpen item in WinNames)
                {
                    i ++;
                    // Entries are matched by substring with a trailing comma, so each name in
                    // LockIn must be followed by a comma. For example, "WinSetup,WinDebug," blocks
                    // on an open WinDebug but would miss a final "WinDebug" without a comma. The
                    // comma also keeps "WinLog," from matching "WinLogin,".
                    if (!operLock.LockIn.Contains(item.winName + ","))
                        continue;
                    // A listed window open for a different port or axis does not block; only the
                    // same port and axis count.
                    if (item.winPortNum != portNumber || (item.winAxisNum != axis))
                    {
                        continue;
                    }
                    // Each known window adds its trimmed localized title plus "[axis label N]",
                    // where N is axis + 1. Axis 0 shows as 1. Labels are joined with no separator,
                    // and names not listed here add nothing, so they cannot block.
                    switch (item.winName)
                    {
                        case "WinConnect": strNames += Properties.Resources._连接.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinLogin": strNames += Properties.Resources._登陆.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinLog": strNames += Properties.Resources._日志.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinSetup": strNames += Properties.Resources._系统设置.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinAdcParam": strNames += Properties.Resources._ADC参数.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinServoParam": strNames += Properties.Resources._伺服参数.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinDevInfo": strNames += Properties.Resources._产品信息.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinAlmHis": strNames += Properties.Resources._历史故障.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinCmdTest": strNames += Properties.Resources._命令测试.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinDebug": strNames += Properties.Resources._高级调试.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinMonitor": strNames += Properties.Resources._监控数据.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinMonIO": strNames += Properties.Resources._IO状态.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        // The Trace and EEPROM entries start with a tab, which the final
                        // Trim('\t') removes only when it begins the whole string.
                        case "WinTrace": strNames += "\t[Trace],[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinTryRun": strNames += Properties.Resources._试运行.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinProdTest": strNames += Properties.Resources._生产测试.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinCtrlSource": strNames += Properties.Resources._控制权.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinEncoder": strNames += Properties.Resources._编码器控制.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinPrompt": strNames += Properties.Resources._提示窗口.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinMachineTest": strNames += Properties.Resources._整机测试.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinCmdInfo": strNames += Properties.Resources._命令信息.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinMotorMode": strNames += Properties.Resources._电机模式.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinMotorModeMultiCDRA": strNames += Properties.Resources._电机模式.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinServoControl": strNames += Properties.Resources._伺服控制.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinRotorAngle": strNames += Properties.Resources._磁极相位角检测.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinEEPROM": strNames += "\t[EEprom][" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinIDSet": strNames += Properties.Resources._ID设置.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinErrCode": strNames += Properties.Resources._故障码查询.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinAlarmCode": strNames += Properties.Resources._告警码查询.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinSysParamIdent": strNames += Properties.Resources._参数辨识1.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinMechanicalAnalysis": strNames += Properties.Res.Helper.机械特性分析.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinPrmIdent": strNames += Properties.Resources._参数辨识2.Trim('\t').Trim('\n').Trim('\r') + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "WinBandbrake": strNames += "电机抱闸测试[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        case "MainWizardsWin": strNames += Properties.Res.Helper.电机配置向导 + "[" + Properties.Res.Helper.轴 + (axis + 1) + "]"; break;
                        default: break;
                    }
                }

                // Any collected label turns the result into false, meaning the action is refused.
                bRes = (strNames == string.Empty) ? true : false;
                if (strNames != string.Empty)
                {
                    // The label list appears twice, around two localized fragments, to form the
                    // prompt shown to the user.
                    sRes = strNames.Trim('\t') + Properties.Res.Helper.窗口正在运行_请先关闭 + strNames.Trim('\t') + Properties.Res.Helper.窗口然后重试;
                }
                return bRes;
            }
            // Reached only when no rule matches ControlID, so unlisted controls are always
            // allowed.
            return true;
        }


        /// <summary>
        /// 定义操作的属性
        /// </summary>
        public class OperationProp
        {
            public string Name { get; set; }
            /// <summary>
            /// 控件ID
            /// </summary>
            public string ControlID { get; set; }
            /// <summary>
            /// WinName and WinModal are loaded from the table but not read by Check.
            /// </summary>
            public string WinName { get; set; }
            public string WinModal { get; set; }
            /// <summary>
            /// Comma-terminated list of window names that block this control while open on the same
            /// port and axis.
            /// </summary>
            public string LockIn { get; set; }
        }

    }
}
