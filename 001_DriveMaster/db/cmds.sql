-- Makes cmds.db: command status texts (CmdSetStatus), windows that lock each other (OperationLock) and the control
-- authority tables (Win*: one row per named control, a cell 允许 = enabled, 禁用 = disabled, anything else = hidden).
-- made with: python3 -c "import sqlite3,sys; c=sqlite3.connect(sys.argv[1]); c.executescript(open('cmds.sql',encoding='utf-8').read())" cmds.db
PRAGMA page_size = 512;

CREATE TABLE CmdSetStatus (Code TEXT PRIMARY KEY, DescCn TEXT);
INSERT INTO CmdSetStatus SELECT column1, '成功' || char(10) || '参数错误' || char(10) || '权限不足' || char(10) || '执行失败' FROM (VALUES
 ('CONNECT'),('VER_RD'),('ID_RD'),('ID_WR'),('SVPRM_RD'),('SVPRM_WR'),('SVPRM_INIT'),('MONITOR'),('TRIAL_RUN'),('TEST_RD'),('TEST_WR'),
 ('ADCAL_RD'),('ADCAL_WR'),('OBJECT_RD'),('OBJECT_WR'),('SERVO_CMD'),('ENCODER_CMD'),('EEPROM_RW'),('SYSTEM_PRM_IDENTIFY'));

-- ControlID = name of the menu item, button or tree item clicked; LockIn = windows (type names, each followed by ",")
-- on the same port and axis that must be closed first; no LockIn = never locked
CREATE TABLE OperationLock (Name TEXT, ControlID TEXT, WinName TEXT, WinModal TEXT, LockIn TEXT);
CREATE TEMP TABLE o (n TEXT, k TEXT, w TEXT, m TEXT, l TEXT);
INSERT INTO o VALUES
 ('试运行', 'TryRun', 'WinTryRun', 'N', 'WinServoParam,WinRotorAngle,WinSysParamIdent,WinMotorMode,WinEncoder,WinBandbrake,'),
 ('伺服参数', 'ServoParam', 'WinServoParam', 'N', 'WinTryRun,WinSysParamIdent,'),
 ('磁极相位角检测', 'RotorAngle', 'WinRotorAngle', 'N', 'WinTryRun,WinSysParamIdent,'),
 ('系统参数辨识', 'PrmIdentify', 'WinSysParamIdent', 'N', 'WinTryRun,WinRotorAngle,WinServoParam,'),
 ('软复位', 'Reset', '', 'Y', 'WinTryRun,WinSysParamIdent,WinRotorAngle,WinBandbrake,');
INSERT INTO OperationLock SELECT n, p.column1 || k, w, m, l FROM o, (VALUES ('mnu'), ('btn'), ('tvi')) AS p;
DROP TABLE o;
UPDATE OperationLock SET ControlID = 'mnuSvrParam' WHERE ControlID = 'mnuServoParam';
INSERT INTO OperationLock VALUES ('电机抱闸测试', 'mnuHoldingBrakeTest', 'WinBandbrake', 'N', 'WinTryRun,WinSysParamIdent,'),
 ('所有轴软复位', 'mnutrSoftResetAll', '', 'Y', 'WinTryRun,WinSysParamIdent,WinRotorAngle,WinBandbrake,'),
 ('告警代码查询', 'mnuAlarmCode', 'WinAlarmCode', 'N', NULL);

-- Online_n/Offline_n: user level n; DriveMaster..CANopen Master: who holds control; CDS7S-E..CDLD-LP: drive model;
-- SevroEnable/Initing: servo enabled / drive initialising; GantrySlaveAxis: gantry slave axis
CREATE TABLE WinMain (Dialog TEXT, Name TEXT, Text TEXT,
 Online_0 TEXT, Online_1 TEXT, Online_2 TEXT, Online_3 TEXT, Online_4 TEXT, Online_5 TEXT, Online_6 TEXT, Online_7 TEXT,
 Online_8 TEXT, Online_9 TEXT, Online_10 TEXT, Online_11 TEXT, Online_12 TEXT, Online_13 TEXT, Online_14 TEXT, Online_15 TEXT,
 Offline_0 TEXT, Offline_1 TEXT, Offline_2 TEXT, Offline_3 TEXT, Offline_4 TEXT, Offline_5 TEXT, Offline_6 TEXT, Offline_7 TEXT,
 Offline_8 TEXT, Offline_9 TEXT, Offline_10 TEXT, Offline_11 TEXT, Offline_12 TEXT, Offline_13 TEXT, Offline_14 TEXT, Offline_15 TEXT,
 DriveMaster TEXT, EtherCAT TEXT, DI TEXT, "PROFINET Master" TEXT, "CANopen Master" TEXT,
 "CDS7S-E" TEXT, "CDS7S-U" TEXT, "CDS7S-P" TEXT, "CDS7L-E" TEXT, "CDS7L-U" TEXT, CDRA TEXT, "CDS7F-U" TEXT, "CDS7F-E" TEXT,
 CDM TEXT, CDRD TEXT, CCR TEXT, MDD TEXT, "CDLD-LP" TEXT, SevroEnable TEXT, Initing TEXT, GantrySlaveAxis TEXT);
CREATE TABLE WinServoParam AS SELECT * FROM WinMain WHERE 0;

-- rule rows: lowest user level allowed online (higher levels get 允许, lower 隐藏), offline cell for every level,
-- cell for remote control sources (EtherCAT/PROFINET/CANopen master), servo-enabled, initialising and gantry-slave cells
CREATE TEMP TABLE r (Dialog TEXT, Name TEXT, Text TEXT, lvl INTEGER, offl TEXT, bus TEXT, en TEXT, init TEXT, gantry TEXT);
INSERT INTO r VALUES
 ('MainWindow','btnConnect','连接',0,'允许','允许','允许','允许','允许'),
 ('MainWindow','btnServoParam','伺服参数',0,'禁用','允许','允许','禁用','允许'),
 ('MainWindow','mnuSvrParam','伺服参数',0,'禁用','允许','允许','禁用','允许'),
 ('MainWindow','tviServoParam','伺服参数',0,'禁用','允许','允许','禁用','允许'),
 ('MainWindow','mnuSvrParamOffLine','离线伺服参数',0,'允许','允许','允许','允许','允许'),
 ('MainWindow','btnTryRun','试运行',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','mnuTryRun','试运行',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','tviTryRun','试运行',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','btnObjDict','对象字典',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','mnuObjDict','对象字典',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','tviObjDict','对象字典',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','btnEncoder','编码器控制',0,'禁用','禁用','禁用','禁用','允许'),
 ('MainWindow','mnuEncoder','编码器控制',0,'禁用','禁用','禁用','禁用','允许'),
 ('MainWindow','tviEncoder','编码器控制',0,'禁用','禁用','禁用','禁用','允许'),
 ('MainWindow','btnRotorAngle','磁极相位角',0,'禁用','禁用','禁用','禁用','禁用'),
 ('MainWindow','mnuRotorAngle','磁极相位角',0,'禁用','禁用','禁用','禁用','禁用'),
 ('MainWindow','tviRotorAngle','磁极相位角',0,'禁用','禁用','禁用','禁用','禁用'),
 ('MainWindow','btnPrmIdentify','系统参数辨识',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','mnuPrmIdentify','系统参数辨识',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','tviPrmIdentify','系统参数辨识',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','btnMechanicalAnalysis','机械特性分析',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','mnuMechanicalAnalysis','机械特性分析',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','tviMechanicalAnalysis','机械特性分析',0,'禁用','禁用','允许','禁用','禁用'),
 ('MainWindow','btnTrace','数据追踪',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','mnuDataTrace','数据追踪',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','tviTrace','数据追踪',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','btnReset','软复位',0,'禁用','禁用','禁用','允许','允许'),
 ('MainWindow','mnuReset','软复位',0,'禁用','禁用','禁用','允许','允许'),
 ('MainWindow','tviReset','软复位',0,'禁用','禁用','禁用','允许','允许'),
 ('MainWindow','mnuErrorCode','故障代码查询',0,'允许','允许','允许','允许','允许'),
 ('MainWindow','mnuAlarmCode','告警代码查询',0,'允许','允许','允许','允许','允许'),
 ('MainWindow','mnuAdcParam','ADC参数设置',0,'禁用','允许','禁用','禁用','允许'),
 ('MainWindow','mnuIDset','ID信息设置',10,'禁用','允许','禁用','禁用','允许'),
 ('MainWindow','mnuEeprom','EEPROM数据',0,'禁用','允许','禁用','禁用','允许'),
 ('MainWindow','mnuProdTest','整机测试',0,'禁用','允许','禁用','禁用','允许'),
 ('MainWindow','mnuCommandTest','命令测试',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','mnuAdvancedDebug','高级调试',0,'禁用','允许','允许','允许','允许'),
 ('MainWindow','mnuDSPFirmwareUpgrade','DSP固件升级',0,'允许','禁用','禁用','允许','禁用'),
 ('MainWindow','mnuFPGAFirmwareUpgrade','FPGA固件升级',0,'允许','禁用','禁用','允许','禁用'),
 ('WinServoParam','btnExport','导出参数',0,'禁用','允许','允许','禁用','允许'),
 ('WinServoParam','btnImport','导入参数',0,'禁用','禁用','禁用','禁用','禁用'),
 ('WinServoParam','mnuResetDefault','恢复出厂值',0,'禁用','禁用','禁用','禁用','禁用');
INSERT INTO WinMain SELECT Dialog, Name, Text,
 iif(lvl<=0,'允许','隐藏'), iif(lvl<=1,'允许','隐藏'), iif(lvl<=2,'允许','隐藏'), iif(lvl<=3,'允许','隐藏'),
 iif(lvl<=4,'允许','隐藏'), iif(lvl<=5,'允许','隐藏'), iif(lvl<=6,'允许','隐藏'), iif(lvl<=7,'允许','隐藏'),
 iif(lvl<=8,'允许','隐藏'), iif(lvl<=9,'允许','隐藏'), iif(lvl<=10,'允许','隐藏'), iif(lvl<=11,'允许','隐藏'),
 iif(lvl<=12,'允许','隐藏'), iif(lvl<=13,'允许','隐藏'), iif(lvl<=14,'允许','隐藏'), iif(lvl<=15,'允许','隐藏'),
 offl, offl, offl, offl, offl, offl, offl, offl, offl, offl, offl, offl, offl, offl, offl, offl,
 '允许', bus, '允许', bus, bus,
 '允许', '允许', '允许', '允许', '允许', '允许', '允许', '允许', '允许', '允许', '允许', '允许', '允许', en, init, gantry
 FROM r;
INSERT INTO WinServoParam SELECT * FROM WinMain WHERE Dialog = 'WinServoParam';
DELETE FROM WinMain WHERE Dialog = 'WinServoParam';
DROP TABLE r;

VACUUM;
