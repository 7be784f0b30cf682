-- Parameter database of the drive models this edition serves (CDRA, CDRD, CDLD). This one file makes every
-- model database the program may open, all with the same rows:
--   CDRA_E_cn.db CDRA_E_en.db CDRA_E_cn_B0200.db CDRA_E_cn_B0300.db
--   CDRD_E_cn.db CDRD_E_en.db CDRD_E_cn_B0100.db CDRD_E_cn_B0200.db CDRD_E_cn_B0300.db CDRD_E_en_B0300.db
--   CDRD_E_cn_B0301.db CDRD_E_cn_B0400.db CDRD_E_cn_B0500.db CDRD_E_cn_B0600.db CDRD_E_cn_B0700.db
--   CDRD_E_en_B0700.db CDRD_E_cn_C01.db CDLD_E_cn_E.db CDLD_E_cn_P.db
-- made with: python3 -c "import sqlite3,sys; c=sqlite3.connect(sys.argv[1]); c.executescript(open('drive.sql',encoding='utf-8').read())" X.db
-- Tables are read by list position (parameter address, monitor number, ...), so those numbers run densely from 0;
-- rows not described here are reserved ("预留") and only shown to developers.
-- Column types follow the readers: INT columns come back as Int32, INTEGER as Int64, TEXT as string.
PRAGMA page_size = 512;

CREATE TABLE DBVersion (KeyName TEXT, DataValue TEXT, UpdateRecoder TEXT, UpdateDate TEXT, Comment TEXT);
INSERT INTO DBVersion VALUES ('DataBaseVersion', 'V1.0.0.0', 'DriveMaster', '2024-06-01', 'CDRA/CDRD/CDLD');

-- ID plate (layout of the ID_RD reply) and version rows
CREATE TABLE "V1.0.0.0_IDDataBase" (Num INTEGER PRIMARY KEY, Name TEXT, Type TEXT, Length INTEGER, Right INTEGER, RW_Property TEXT);
INSERT INTO "V1.0.0.0_IDDataBase" VALUES
 (0,'产品型号','STRING',16,0,'RW'),(1,'设备名称','STRING',8,0,'RW'),(2,'产品编码','UINT32',2,0,'R'),
 (3,'序列号','STRING',16,0,'RW'),(4,'生产日期','UINT32',2,0,'RW'),(5,'站地址','UINT32',2,0,'RW'),
 (6,'硬件版本','STRING',8,0,'RW'),(7,'软件版本1','STRING',8,0,'R'),(8,'软件版本2','STRING',8,0,'R'),
 (9,'固件信息1','STRING',16,3,'R'),(10,'固件信息2','STRING',16,3,'R'),(11,'协处理器协议版本','UINT32',2,3,'R'),
 (12,'协处理器固件版本','UINT32',2,3,'R'),(13,'设备描述文件版本','UINT32',2,3,'R'),(14,'PCB版本','UINT32',2,3,'R'),
 (15,'备注信息','STRING',48,0,'RW'),(16,'编码器1型号','STRING',8,0,'R'),(17,'编码器2型号','STRING',8,0,'R'),
 (18,'电机型号','STRING',16,0,'RW');
CREATE VIEW "V1.0.0.0_Prop_IdInfo" AS SELECT * FROM "V1.0.0.0_IDDataBase";
CREATE TABLE "V1.0.0.0_Prop_VerInfo" (Num INTEGER PRIMARY KEY, Name TEXT, Type TEXT, Length INTEGER, Right INTEGER);
INSERT INTO "V1.0.0.0_Prop_VerInfo" VALUES
 (0,'通讯协议版本','UINT32',2,0),(1,'标准伺服参数版本','UINT32',2,0),(2,'对象字典版本','UINT32',2,0),
 (3,'EEPROM版本','UINT32',2,3),(4,'生产测试版本','UINT32',2,3),(5,'监控数据版本','UINT32',2,0),(6,'IO数据版本','UINT32',2,0),
 (7,'内部IO版本','UINT32',2,3),(8,'初始化状态版本','UINT32',2,0),(9,'故障码版本','UINT32',2,0),(10,'自定义参数版本','UINT32',2,3),
 (11,'试运行版本','UINT32',2,0),(12,'系统辨识版本','UINT32',2,0),(13,'电机辨识版本','UINT32',2,0),(14,'机械特性分析版本','UINT32',2,0),
 (15,'ID数据库版本','UINT32',2,0);
-- ID write targets: public number -> private number per model column ("0xFF" = none)
CREATE TABLE "V1.0.0.0_Prop_IdDataBaseMap" (Num INTEGER PRIMARY KEY, Name TEXT, CDS7SP TEXT, CDS7SE TEXT, CDS7SU TEXT,
 CDS7LE TEXT, CDS7LU TEXT, CDS7FU TEXT, CDM TEXT, CCRC TEXT, CDRAE TEXT, CDRDE TEXT);
INSERT INTO "V1.0.0.0_Prop_IdDataBaseMap" SELECT Num, Name, Num, Num, Num, Num, Num, Num, Num, Num, Num, Num FROM "V1.0.0.0_IDDataBase";
UPDATE "V1.0.0.0_Prop_IdDataBaseMap" SET CDRAE = '0xFF' WHERE Num = 17;

-- fault, alarm and status codes (Code = hexadecimal text)
CREATE TABLE "V1.0.0.0_Enum_Error" (Num INTEGER PRIMARY KEY, Code TEXT, Name TEXT, ProClr TEXT, ProShield TEXT, ProDistribut TEXT,
 ProReset INTEGER, "Group" INTEGER, Cause TEXT, Treatment TEXT);
INSERT INTO "V1.0.0.0_Enum_Error" VALUES
 (0,'0000','无故障','N','N','N',0,0,'',''),
 (1,'0101','过流','Y','N','Y',0,1,'输出短路或电流环参数不当','检查电机接线和电流环参数'),
 (2,'0201','过压','Y','N','Y',1,2,'母线电压过高','检查输入电压和制动电阻'),
 (3,'0202','欠压','Y','N','Y',1,2,'母线电压过低','检查输入电压'),
 (4,'0301','过载','Y','Y','Y',1,3,'负载过大','减小负载或加大加减速时间'),
 (5,'0401','编码器通讯故障','Y','N','Y',0,3,'编码器线缆断开','检查编码器线缆');
CREATE TABLE "V1.0.0.0_Enum_Alarm" (Num INTEGER PRIMARY KEY, Code TEXT, Name TEXT, Cause TEXT, Treatment TEXT);
INSERT INTO "V1.0.0.0_Enum_Alarm" VALUES (0,'0000','无告警','',''),
 (1,'0A01','过载预警','负载率超过预警值','减小负载'),(2,'0A02','编码器电池电压低','电池电量不足','更换编码器电池');
CREATE TABLE "V1.0.0.0_Enum_SysInit" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_SysInit" VALUES ('01000000','参数加载中'),('02010000','编码器XXX初始化中'),('02030000','编码器XXX配置中'),
 ('0B020000','通讯从站XXX初始化中'),('0B040000','通讯从站XXX配置中');
CREATE TABLE "V1.0.0.0_Enum_EnCPU2" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_EnCPU2" VALUES ('0000','未使能'),('0001','已使能');
CREATE TABLE "V1.0.0.0_Enum_HomingErrorCode" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_HomingErrorCode" VALUES ('0000','无错误'),('0001','回零超时'),('0002','未找到原点信号');
CREATE TABLE "V1.0.0.0_Enum_CiA402Cmd" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_CiA402Cmd" VALUES ('0000','无命令'),('0006','关闭'),('0007','启动'),('000F','使能运行'),('0080','故障复位');
CREATE TABLE "V1.0.0.0_Enum_CiA402Sta" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_CiA402Sta" VALUES ('0000','未就绪'),('0040','禁止启动'),('0021','准备启动'),('0023','已启动'),
 ('0027','运行使能'),('0008','故障');
CREATE TABLE "V1.0.0.0_Enum_RunMode" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_RunMode" VALUES ('0000','无'),('0001','轮廓位置模式'),('0003','轮廓速度模式'),('0004','轮廓转矩模式'),('0006','回零模式');
CREATE TABLE "V1.0.0.0_Enum_SynMode" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_SynMode" VALUES ('0000','自由运行'),('0001','SM同步'),('0002','DC同步');
CREATE TABLE "V1.0.0.0_Enum_ALStaCodeReg" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_ALStaCodeReg" VALUES ('0000','无错误'),('0011','无效的状态切换请求'),('001B','同步看门狗超时');
CREATE TABLE "V1.0.0.0_Enum_NotReady" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_NotReady" VALUES ('0000','已就绪'),('0001','主回路未上电'),('0002','存在故障');
CREATE TABLE "V1.0.0.0_Enum_MPPAEC" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_MPPAEC" VALUES ('0000','无错误'),('0001','寻相电流不足');
CREATE TABLE "V1.0.0.0_Enum_ECFOSF" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_ECFOSF" VALUES ('0000','无错误'),('0001','编码器无应答');
CREATE TABLE "V1.0.0.0_Enum_NMT" (Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_NMT" VALUES ('0000','初始化'),('0004','停止'),('0005','运行'),('007F','预运行');
CREATE TABLE "V1.0.0.0_Enum_Enc_Inner_Fault" (EncPort TEXT, EncNumber INTEGER, Code TEXT, "Desc" TEXT);
INSERT INTO "V1.0.0.0_Enum_Enc_Inner_Fault" VALUES ('1st',1,'00000001','编码器1计数错误'),('2nd',1,'00000001','编码器2计数错误');
CREATE TABLE "V1.0.0.0_Specific_Monitor_Addr" (Name TEXT, Num INTEGER);
INSERT INTO "V1.0.0.0_Specific_Monitor_Addr" VALUES ('ErrorCount',9),('AlarmCode',10),('ErrorCode',11),('InitState',12),
 ('StandardInput',13),('StandardOutput',14),('Cpu2SysEnableState',15),('SystemInternalState',16),('CiA402CmdCode',17),
 ('InternalIOState',18),('CiA402StaCode',19),('RunModeCode',21),('SyncModeCode',23),('ServoNotReadyCode',24),
 ('HomingErrorCode',25),('FirstEncoderInternalFault',150),('SecondEncoderInternalFault',151),('MPPAEC',152),('ECFOSF',153),
 ('ALStateReg',154),('ALControlReg',155),('ALStaCodeReg',156),('Port0RxErrorCount',157),('Port1RxErrorCount',158),
 ('PortForwardingRxErrorCount',159),('PdiErrorCount',160),('DLControlReg',161),('NMTstatus',162),
 ('FaultCodeOfPoleLocationError',195),('InternalDigitalInputStatus',211),('InternalDigitalOutputStatus',212),
 ('GeneralDigitalInputStatus',213),('GeneralDigitalOutputStatus',214);

-- servo parameters: addresses 0..330
CREATE TABLE "V1.0.0.0_Prop_SvrPrm" (Addr INT PRIMARY KEY, Name TEXT, "Index" TEXT, SubIndex INTEGER, "Group" TEXT, Type TEXT,
 Right TEXT, EffTime TEXT, IsWrSvrOn TEXT, RW TEXT, Mask TEXT, Vdef TEXT, Vmin TEXT, Vmax TEXT, Unit TEXT, Remark TEXT,
 Specification TEXT, DefVer INT, Byte0 TEXT, Byte1 TEXT, Byte2 TEXT, Byte3 TEXT);
WITH RECURSIVE n(a) AS (SELECT 0 UNION ALL SELECT a + 1 FROM n WHERE a < 330)
INSERT INTO "V1.0.0.0_Prop_SvrPrm" SELECT a, '预留', printf('%04X', a), 0, '17', 'UINT16', '7', NULL, NULL, 'N', 'RANGE',
 NULL, NULL, NULL, '', NULL, NULL, 0, NULL, NULL, NULL, NULL FROM n;
INSERT OR REPLACE INTO "V1.0.0.0_Prop_SvrPrm" VALUES
 (0,'控制模式选择','0000',0,'5','UINT32','0','重上电','N','Y','BYTE_MASK','0x00000100','0','0xFFFFFFFF','',NULL,'切换后需重新上电',0,
  '字节0:控制模式'||char(10)||'0x00-位置模式'||char(10)||'0x01-速度模式'||char(10)||'0x02-转矩模式','字节1:指令来源'||char(10)||'0x00-外部'||char(10)||'0x01-内部',NULL,NULL),
 (9,'多段位置段数','0009',0,'10','UINT16','0','立即','Y','Y','RANGE','1','1','16','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (10,'多段位置1位移','000A',0,'10','INT32','0','立即','Y','Y','RANGE','10000','-1000000','1000000','Unit','第1段位移',NULL,0,NULL,NULL,NULL,NULL),
 (11,'多段位置1速度','000B',0,'10','UINT16','0','立即','Y','Y','RANGE','500','1','6000','rpm','第1段最高速度',NULL,0,NULL,NULL,NULL,NULL),
 (12,'多段位置1加减速','000C',0,'10','UINT16','0','立即','Y','Y','RANGE','100','1','10000','ms','第1段加减速时间',NULL,0,NULL,NULL,NULL,NULL),
 (17,'编码器1类型','0011',0,'3','UINT32','2','重上电','N','Y','BYTE_MASK','0x00000100','0','0xFFFFFFFF','',NULL,NULL,0,
  '字节0:通讯协议'||char(10)||'0x00-串行绝对值','字节1:编码器型号'||char(10)||'0x00-无'||char(10)||'0x01-17位绝对值',NULL,NULL),
 (18,'编码器2类型','0012',0,'3','UINT32','2','重上电','N','Y','BYTE_MASK','0','0','0xFFFFFFFF','',NULL,NULL,0,
  '字节0:通讯协议'||char(10)||'0x00-串行绝对值','字节1:编码器型号'||char(10)||'0x00-无'||char(10)||'0x01-17位绝对值',NULL,NULL),
 (20,'电机每转位置单位数','0014',0,'10','UINT32','0','重上电','N','Y','RANGE','10000','1','1000000','Unit/rev',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (25,'故障屏蔽设置','0019',0,'14','UINT16','2','立即','Y','Y','BIT_MASK','0','0','65535','',NULL,NULL,0,
  '故障屏蔽'||char(10)||'Bit00:过载故障屏蔽'||char(10)||'Bit01:欠压故障屏蔽',NULL,NULL,NULL),
 (26,'DI输入极性','001A',0,'13','UINT16','0','重上电','N','Y','BIT_MASK','0','0','65535','',NULL,NULL,0,
  'DI极性'||char(10)||'Bit00:DI1取反'||char(10)||'Bit01:DI2取反',NULL,NULL,NULL),
 (37,'寻相电流','0025',0,'2','UINT16','0','立即','Y','Y','RANGE','2000','0','10000','mA',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (47,'电机额定电流','002F',0,'2','UINT32','0','重上电','N','Y','RANGE','3000','0','100000','mA',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (48,'最大电流倍数','0030',0,'2','UINT16','0','重上电','N','Y','RANGE','3000','0','5000','0.1%',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (59,'辨识数据23','003B',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','65535','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (101,'负载惯量比','0065',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','10000','%',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (103,'电机运行模式','0067',0,'5','UINT32','0','立即','N','Y','BYTE_MASK','0x01000000','0','0xFFFFFFFF','',NULL,NULL,0,
  '字节0:保留',NULL,NULL,'字节3:运行模式'||char(10)||'0x00-无'||char(10)||'0x01-位置'||char(10)||'0x02-速度'),
 (138,'辨识数据24','008A',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','65535','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (139,'辨识数据25','008B',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','65535','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (140,'辨识数据26','008C',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','65535','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (141,'辨识数据27','008D',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','65535','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (147,'点动速度','0093',0,'11','UINT16','0','立即','Y','Y','RANGE','300','0','6000','rpm',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (162,'驱动器额定电流','00A2',0,'1','UINT32','0','立即','N','N','RANGE','5000','0','100000','mA',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (179,'速度积分时间','00B3',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','10000','0.1ms',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (247,'刚度设定值','00F7',0,'8','UINT16','0','立即','Y','Y','RANGE','12','1','31','',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (248,'速度环增益','00F8',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','10000','Hz',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (250,'位置环增益','00FA',0,'8','UINT16','0','立即','Y','Y','RANGE','0','0','10000','1/s',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (310,'电机额定转速','0136',0,'2','UINT16','0','重上电','N','Y','RANGE','3000','0','6000','rpm',NULL,NULL,0,NULL,NULL,NULL,NULL),
 (324,'点动加减速时间','0144',0,'11','UINT16','0','立即','Y','Y','RANGE','100','1','10000','ms',NULL,NULL,0,NULL,NULL,NULL,NULL);
CREATE TABLE "V1.0.0.0_Prop_SvrPrm_Unit" (sUnit TEXT, sIndex0 TEXT, sIndex1 TEXT, sDesc TEXT);
INSERT INTO "V1.0.0.0_Prop_SvrPrm_Unit" VALUES ('','00','00','无单位'),('rpm','01','00','转速'),('ms','02','00','时间'),
 ('mA','03','00','电流'),('Unit/rev','04','00','每转位置单位'),('0.1%','05','00','千分比'),('Hz','06','00','频率'),
 ('%','07','00','百分比'),('1/s','08','00','增益'),('0.1ms','09','00','时间');

-- monitors: numbers 0..215
CREATE TABLE "V1.0.0.0_Prop_Monitor" (Num INT PRIMARY KEY, Name TEXT, "Index" TEXT, User INTEGER, Type TEXT, Units TEXT, Normal TEXT,
 DispFmt TEXT, "Group" INTEGER, "Desc" TEXT, RefreshType TEXT, UnitSel INT, LinkTable TEXT);
WITH RECURSIVE n(a) AS (SELECT 0 UNION ALL SELECT a + 1 FROM n WHERE a < 215)
INSERT INTO "V1.0.0.0_Prop_Monitor" SELECT a, '预留监控' || a, a, 7, 'UINT16', '[-]', 'N', '0', 13, NULL, '', 0, '' FROM n;
INSERT OR REPLACE INTO "V1.0.0.0_Prop_Monitor" (Num, Name, "Index", User, Type, Units, Normal, DispFmt, "Group", RefreshType, UnitSel, LinkTable) VALUES
 (0,'电机转速',0,0,'INT32','[r/min]','Y','0',15,'实时',0,'1'),(1,'速度指令',1,0,'INT32','[r/min]','Y','0',3,'实时',0,''),
 (2,'转矩指令',2,0,'INT16','[%]','Y','0.0',4,'实时',0,'2'),(3,'相电流有效值',3,0,'UINT16','[A]','Y','0.00',15,'实时',0,''),
 (4,'母线电压',4,0,'UINT16','[VDC]','Y','0',8,'实时',0,''),(5,'驱动器温度',5,0,'INT16','[℃]','Y','0',6,'实时',0,''),
 (6,'位置反馈',6,0,'INT32','[Inc]','Y','0',15,'实时',0,''),(7,'位置偏差',7,0,'INT32','[Inc]','Y','0',2,'实时',0,''),
 (8,'累计运行时间',8,0,'UINT32','[sec]'||char(10)||'[hour]=[sec]/3600','N','0'||char(10)||'0.0',7,'事件',0,''),
 (9,'累计故障次数',9,0,'UINT16','[-]','Y','0',1,'实时',0,''),(10,'告警代码',10,0,'UINT16','[-]','Y','0',1,'实时',0,''),
 (11,'故障代码',11,0,'UINT16','[-]','Y','0',15,'实时',0,''),(12,'初始化状态',12,0,'UINT32','[-]','Y','0',1,'实时',0,''),
 (13,'数字量输入',13,0,'UINT32','[Bit]','Y','0',1,'实时',0,''),(14,'数字量输出',14,0,'UINT32','[Bit]','Y','0',1,'实时',0,''),
 (15,'CPU2使能状态',15,3,'UINT16','[-]','N','0',1,'事件',0,''),(16,'系统内部状态',16,0,'UINT32','[-]','Y','0',1,'实时',0,''),
 (17,'CiA402控制字',17,0,'UINT16','[-]','Y','0',14,'实时',0,''),(18,'内部IO状态',18,3,'UINT32','[-]','Y','0',13,'实时',0,''),
 (19,'CiA402状态字',19,0,'UINT16','[-]','Y','0',14,'实时',0,''),(20,'伺服状态标志',20,0,'UINT32','[Bit]','Y','0',1,'实时',0,''),
 (21,'运行模式',21,0,'UINT16','[-]','N','0',12,'事件',0,''),(22,'试运行状态',22,0,'UINT16','[-]','Y','0',14,'实时',0,''),
 (23,'同步模式',23,0,'UINT16','[-]','N','0',12,'事件',0,''),(24,'伺服未就绪原因',24,0,'UINT16','[-]','Y','0',1,'实时',0,''),
 (25,'回零错误码',25,0,'UINT16','[-]','Y','0',1,'实时',0,''),(26,'控制模式',26,0,'UINT16','[-]','Y','0',12,'实时',0,''),
 (58,'速度反馈',58,0,'FLOAT32','[pu]'||char(10)||'[r/min]=[pu]*[MON176]','Y','0.000'||char(10)||'0',3,'实时',1,''),
 (71,'试运行位置',71,0,'INT32','[Inc]','Y','0',2,'实时',0,''),(87,'相电流标幺值',87,3,'FLOAT32','[pu]','Y','0.000',5,'实时',0,''),
 (105,'轴地址',105,0,'UINT16','[-]','N','0',12,'事件',0,''),(133,'编码器1单圈位置',133,0,'UINT32','[EncInc]','Y','0',9,'实时',0,''),
 (134,'编码器1多圈位置',134,0,'INT32','[Rev]','Y','0',9,'实时',0,''),(140,'寻相状态',140,0,'UINT16','[-]','N','0',9,'事件',0,''),
 (141,'编码器2单圈位置',141,0,'UINT32','[EncInc]','Y','0',9,'实时',0,''),(150,'编码器1内部故障',150,0,'UINT32','[-]','Y','0',9,'实时',0,''),
 (151,'编码器2内部故障',151,0,'UINT32','[-]','Y','0',9,'实时',0,''),(152,'磁极位置检测错误码',152,0,'UINT16','[-]','N','0',9,'事件',0,''),
 (153,'编码器通讯故障原因',153,0,'UINT16','[-]','N','0',9,'事件',0,''),(154,'AL状态寄存器',154,0,'UINT16','[-]','Y','0',10,'实时',0,''),
 (155,'AL控制寄存器',155,0,'UINT16','[-]','Y','0',10,'实时',0,''),(156,'AL状态码',156,0,'UINT16','[-]','Y','0',10,'实时',0,''),
 (157,'端口0接收错误计数',157,0,'UINT16','[-]','N','0',10,'实时',0,''),(158,'端口1接收错误计数',158,0,'UINT16','[-]','N','0',10,'实时',0,''),
 (159,'转发接收错误计数',159,0,'UINT32','[-]','N','0',10,'实时',0,''),(160,'PDI错误计数',160,0,'UINT16','[-]','N','0',10,'实时',0,''),
 (161,'DL控制寄存器',161,0,'UINT32','[-]','N','0',10,'实时',0,''),(162,'NMT状态',162,0,'UINT16','[-]','N','0',10,'实时',0,''),
 (173,'编码器位数',173,3,'UINT16','[-]','N','0',13,'事件',0,''),(174,'编码器每转脉冲数',174,3,'UINT32','[EncInc/Rev]','N','0',13,'事件',0,''),
 (176,'电机额定转速',176,3,'UINT16','[r/min]','N','0',13,'事件',0,''),(177,'电机额定转矩',177,3,'UINT16','[Nm]','N','0',13,'事件',0,''),
 (179,'速度基值',179,3,'UINT16','[r/min]','N','0',13,'事件',0,''),(180,'电机最大转速',180,3,'UINT16','[r/min]','N','0',13,'事件',0,''),
 (181,'额定推力',181,3,'UINT16','[N]','N','0',13,'事件',0,''),(182,'电机额定电流',182,3,'UINT16','[A]','N','0',13,'事件',0,''),
 (183,'电压基值',183,3,'UINT16','[mV]','N','0',13,'事件',0,''),(184,'功率基值',184,3,'UINT16','[kW]','N','0',13,'事件',0,''),
 (185,'交流电压基值',185,3,'UINT16','[VAC]','N','0',13,'事件',0,''),(195,'寻相错误码',195,0,'UINT16','[-]','N','0',9,'事件',0,''),
 (209,'EEPROM操作结果',209,3,'UINT16','[-]','N','0',13,'事件',0,''),(211,'内部DI状态',211,3,'UINT32','[Bit]','Y','0',13,'实时',0,''),
 (212,'内部DO状态',212,3,'UINT32','[Bit]','Y','0',13,'实时',0,''),(213,'通用DI状态',213,0,'UINT32','[Bit]','Y','0',13,'实时',0,''),
 (214,'通用DO状态',214,0,'UINT32','[Bit]','Y','0',13,'实时',0,''),(215,'电流环周期',215,3,'UINT16','[us]','N','0',13,'事件',0,'');
UPDATE "V1.0.0.0_Prop_Monitor" SET "Desc" = '1-寻相超时' || char(10) || '2-寻相电流过小' || char(10) || '3-寻相方向错误' WHERE Num = 195;

-- IO bits
CREATE TABLE "V1.0.0.0_Bit_StandDataIO" (Type TEXT, Bit INTEGER, Size INTEGER, Name TEXT, Value TEXT, User INTEGER, Remark TEXT);
INSERT INTO "V1.0.0.0_Bit_StandDataIO" VALUES ('DI',0,1,'DI1','0:无效'||char(10)||'1:有效',0,'伺服使能'),('DI',1,1,'DI2','0:无效'||char(10)||'1:有效',0,'故障复位'),
 ('DO',0,1,'DO1','0:无效'||char(10)||'1:有效',0,'伺服准备好'),('DO',1,1,'DO2','0:无效'||char(10)||'1:有效',0,'故障输出');
CREATE TABLE "V1.0.0.0_Bit_InterDataIO" (Type TEXT, Bit INTEGER, Size INTEGER, Name TEXT, Value TEXT, User INTEGER, Remark TEXT);
INSERT INTO "V1.0.0.0_Bit_InterDataIO" SELECT * FROM "V1.0.0.0_Bit_StandDataIO";
CREATE TABLE "V1.0.0.0_Bit_NormalDataIO" (Type TEXT, Bit INTEGER, Size INTEGER, Name TEXT, Value TEXT, User INTEGER, Remark TEXT);
INSERT INTO "V1.0.0.0_Bit_NormalDataIO" SELECT * FROM "V1.0.0.0_Bit_StandDataIO";
CREATE TABLE "V1.0.0.0_Bit_InterIO" (Type TEXT, Bit INTEGER, Size INTEGER, Name TEXT, Value TEXT, User INTEGER, Remark TEXT);
INSERT INTO "V1.0.0.0_Bit_InterIO" VALUES ('IO',0,1,'伺服使能','0:否'||char(10)||'1:是',0,''),('IO',1,1,'抱闸输出','0:闭合'||char(10)||'1:打开',0,'');

-- trial run: Index 0..47
CREATE TABLE "V1.0.0.0_Prop_TrialRun" ("Index" INTEGER PRIMARY KEY, "Group" INTEGER, Name TEXT, User INTEGER, RW TEXT, Unit TEXT,
 "Desc" TEXT, Type TEXT, Vmin TEXT, Vmax TEXT, Remark TEXT, Queue INTEGER);
WITH RECURSIVE n(a) AS (SELECT 0 UNION ALL SELECT a + 1 FROM n WHERE a < 47)
INSERT INTO "V1.0.0.0_Prop_TrialRun" SELECT a, 1, '预留' || a, 7, 'RW', '', NULL, 'INT32', '-2147483648', '2147483647', NULL, a FROM n;
INSERT OR REPLACE INTO "V1.0.0.0_Prop_TrialRun" VALUES
 (0,1,'试运行模式',0,'RW','','0:停止'||char(10)||'1:点动'||char(10)||'2:编程转矩'||char(10)||'3:正弦波转矩'||char(10)||'4:编程速度'||char(10)||'5:正弦波速度'||char(10)||'6:点到点位置'||char(10)||'7:简易速度','UINT16','0','7',NULL,0),
 (1,1,'试运行命令',0,'RW','','1:正转'||char(10)||'0:停止'||char(10)||'-1:反转','INT16','-1','1',NULL,1),
 (2,7,'点动速度',0,'RW','rpm',NULL,'INT32','0','6000',NULL,2),(3,7,'点动加减速时间',0,'RW','ms',NULL,'UINT16','1','10000',NULL,3),
 (10,2,'转矩幅值',0,'RW','0.1%',NULL,'INT16','-3000','3000',NULL,10),(11,2,'转矩持续时间',0,'RW','ms',NULL,'UINT16','1','10000',NULL,11),
 (15,3,'正弦转矩幅值',0,'RW','0.1%',NULL,'INT16','0','3000',NULL,15),(16,3,'正弦转矩频率',0,'RW','Hz',NULL,'UINT16','1','1000',NULL,16),
 (20,1,'试运行状态',0,'RO','','0:空闲'||char(10)||'1:运行中'||char(10)||'2:完成','UINT16','0','2',NULL,20),
 (25,4,'编程速度1',0,'RW','rpm',NULL,'INT32','-6000','6000',NULL,25),(26,4,'编程速度时间1',0,'RW','ms',NULL,'UINT16','1','10000',NULL,26),
 (27,4,'编程速度循环次数',0,'RW','',NULL,'UINT16','1','1000',NULL,27),(30,5,'正弦速度幅值',0,'RW','rpm',NULL,'INT32','0','6000',NULL,30),
 (31,1,'试运行执行',0,'RW','','0:停止'||char(10)||'1:执行','UINT16','0','1',NULL,31),
 (36,1,'试运行位置反馈',0,'RO','Unit',NULL,'INT32','-2147483648','2147483647',NULL,36),
 (37,6,'点到点起始位置',0,'RW','Unit',NULL,'INT32','-1000000','1000000',NULL,37),(38,6,'点到点终点位置',0,'RW','Unit',NULL,'INT32','-1000000','1000000',NULL,38),
 (39,6,'点到点速度',0,'RW','rpm',NULL,'UINT16','1','6000',NULL,39),(46,6,'点到点循环次数',0,'RW','',NULL,'UINT16','1','1000',NULL,46);

-- production test, ADC, device-info export
CREATE TABLE "V1.0.0.0_Prop_ProdTest" (Num INTEGER PRIMARY KEY, "Group" INTEGER, Name TEXT, User INTEGER, RW TEXT, Unit TEXT, "Desc" TEXT,
 Type TEXT, EditMode TEXT, Vmin TEXT, Vmax TEXT, Test TEXT);
INSERT INTO "V1.0.0.0_Prop_ProdTest" VALUES
 (0,17,'AD校正状态',3,'RO','','0:未校正'||char(10)||'1:已校正','UINT16','SELECT','0','1','读取'),
 (1,17,'AD零漂检测',3,'RO','','0:正常'||char(10)||'1:超限','UINT16','SELECT','0','1','读取'),
 (2,2,'FRAM读写测试',3,'RW','','0:停止'||char(10)||'1:开始','UINT16','SELECT','0','1','手动'),
 (3,15,'老化时间',3,'RW','min',NULL,'UINT32','TEXTBOX','0','10000','手动');
CREATE TABLE "V1.0.0.0_Prop_Adc" (Num INTEGER PRIMARY KEY, Name TEXT, Type TEXT, Unit TEXT);
INSERT INTO "V1.0.0.0_Prop_Adc" VALUES (0,'U相电流换算系数','FLOAT32',''),(1,'U相电流比例偏置','FLOAT32',''),
 (2,'V相电流换算系数','FLOAT32',''),(3,'V相电流比例偏置','FLOAT32','');
-- Addr: ID row number (ID), production test number (TEST) or ADC number (ADC); the import writes them in this order
CREATE TABLE "V1.0.0.0_Prop_DevInfoExport" (Num INTEGER PRIMARY KEY, Addr INTEGER, Name TEXT, Type TEXT, Unit TEXT, Prop TEXT);
INSERT INTO "V1.0.0.0_Prop_DevInfoExport" VALUES (0,1,'设备名称','String','','ID'),(1,3,'序列号','String','','ID'),
 (2,0,'产品型号','String','','ID'),(3,18,'电机型号','String','','ID'),(4,15,'备注信息','String','','ID'),
 (5,0,'AD校正状态','UINT16','','TEST'),(6,1,'AD零漂检测','UINT16','','TEST');
INSERT INTO "V1.0.0.0_Prop_DevInfoExport" SELECT Num + 7, Num, Name, Type, Unit, 'ADC' FROM "V1.0.0.0_Prop_Adc";

-- device type options (key:text per line)
CREATE TABLE "V1.0.0.0_Prop_DevTypeCDRA" (Series TEXT, Axis TEXT, Power TEXT, Voltage TEXT, EncoderType TEXT, SafeBrake TEXT,
 CustomNumber TEXT, Additional TEXT);
INSERT INTO "V1.0.0.0_Prop_DevTypeCDRA" VALUES ('CDRA:多轴伺服', '2:双轴'||char(10)||'4:四轴', '04:400W'||char(10)||'07:750W',
 '220:220V', 'A:绝对值编码器', '0:无'||char(10)||'1:安全抱闸', 'C00:标准', '2:'||char(10)||'4:');
CREATE TABLE "V1.0.0.0_Prop_DevTypeCDRD" (Series TEXT, AxisOutputCurrentType TEXT, Voltage TEXT, EncoderType TEXT, SafeBrake TEXT,
 CustomNumber TEXT, Additional TEXT);
INSERT INTO "V1.0.0.0_Prop_DevTypeCDRD" VALUES ('CDRD:总线伺服', '1A05:1轴5A'||char(10)||'2A05:2轴5A', '220:220V'||char(10)||'380:380V',
 'A1:17位绝对值编码器'||char(10)||'I1:增量编码器', '1:无安全抱闸'||char(10)||'2:安全抱闸', 'C00:标准'||char(10)||'C01:定制1',
 '1A05:'||char(10)||'2A05:');
CREATE TABLE "V1.0.0.0_Prop_DevTypeCCR" (Series TEXT, AxisOutputCurrentType TEXT, Voltage TEXT, NetType TEXT, CustomNumber TEXT, Additional TEXT);
INSERT INTO "V1.0.0.0_Prop_DevTypeCCR" VALUES ('CCR:通用控制器', '1A05:1轴5A', '220:220V', 'C:CANopen', 'C00:标准', '1A05:');
CREATE TABLE "V1.0.0.0_Prop_DevType" (Series TEXT, "Current" TEXT, Voltage TEXT, Encoder1 TEXT, Encoder2 TEXT, NetType TEXT,
 Option1 TEXT, Option2 TEXT, Special TEXT, Additional TEXT);
INSERT INTO "V1.0.0.0_Prop_DevType" VALUES ('CDS7S:单轴伺服', '05:5A', '2:220V', 'A:绝对值', '0:无', 'E:EtherCAT', '0:无', '0:无', '0:无', '05:');

-- parameter identification (system: Address 0..27, motor: Index 0..10) and encoder control
CREATE TABLE "V1.0.0.0_PrmIdent_System" (Address INTEGER PRIMARY KEY, "Group" INTEGER, Name TEXT, Priority TEXT, RW TEXT, Unit TEXT,
 Spec TEXT, Type TEXT, Vdef TEXT, Vmin TEXT, Vmax TEXT);
WITH RECURSIVE n(a) AS (SELECT 0 UNION ALL SELECT a + 1 FROM n WHERE a < 27)
INSERT INTO "V1.0.0.0_PrmIdent_System" SELECT a, 4, '辨识数据' || a, '0', 'RO', '', NULL, 'UINT16', '0', '0', '65535' FROM n;
INSERT OR REPLACE INTO "V1.0.0.0_PrmIdent_System" VALUES
 (0,1,'辨识使能','0','RW','',NULL,'UINT16','0','0','2'),(1,1,'试运行命令','0','RW','',NULL,'UINT16','0','0','1'),
 (2,1,'辨识命令','0','RW','',NULL,'UINT16','0','0','1'),(3,2,'电机类型','0','RW','',NULL,'UINT16','1','1','2'),
 (4,2,'运行距离','0','RW','0.01r',NULL,'UINT16','100','1','10000'),(5,2,'规划速度','0','RW','rpm',NULL,'UINT16','500','1','6000'),
 (6,2,'加速时间','0','RW','ms',NULL,'UINT16','100','1','10000'),(7,2,'直线运行距离','0','RW','mm',NULL,'UINT16','100','1','10000'),
 (8,2,'直线规划速度','0','RW','mm/s',NULL,'UINT16','100','1','5000'),(9,2,'直线加速时间','0','RW','ms',NULL,'UINT16','100','1','10000'),
 (10,2,'负载惯量比起始值','0','RW','%',NULL,'UINT16','100','0','10000'),(11,2,'刚度设定值','0','RW','',NULL,'UINT16','12','1','31'),
 (12,3,'辨识状态','0','RO','',NULL,'UINT16','0','0','7'),(13,3,'辨识进度','0','RO','%',NULL,'UINT16','0','0','100'),
 (14,3,'辨识告警','0','RO','',NULL,'UINT16','0','0','7'),(15,3,'辨识故障','0','RO','',NULL,'UINT16','0','0','3'),
 (17,4,'负载惯量比','0','RO','%',NULL,'UINT16','0','0','10000'),(18,4,'速度环增益','0','RO','Hz',NULL,'UINT16','0','0','10000'),
 (19,4,'位置环增益','0','RO','1/s',NULL,'UINT16','0','0','10000'),(22,4,'速度积分时间','0','RO','0.1ms',NULL,'UINT16','0','0','10000');
CREATE TABLE "V1.0.0.0_PrmIdent_Motor" ("Index" INTEGER PRIMARY KEY, "Group" TEXT, Name TEXT, User INTEGER, RW TEXT, Unit TEXT, Type TEXT,
 "Desc" TEXT, Vmin TEXT, Vmax TEXT, Vdef TEXT, Remark TEXT, Queue INTEGER);
INSERT INTO "V1.0.0.0_PrmIdent_Motor" VALUES
 (0,'命令','辨识命令',0,'RW','','UINT16','0:停止'||char(10)||'1:开始','0','1','0',NULL,0),
 (1,'状态','辨识状态',0,'RO','','UINT16','0:空闲'||char(10)||'1:进行中'||char(10)||'2:完成','0','2','0',NULL,1),
 (2,'参数','磁极相位角',0,'RW','0.1deg','UINT16',NULL,'0','3600','0',NULL,2),
 (3,'参数','辨识模式',0,'RW','','UINT16','0:磁极相位角检测'||char(10)||'1:电机参数辨识','0','1','0',NULL,3),
 (4,'结果','相电阻',0,'RO','mΩ','UINT32',NULL,'0','100000','0',NULL,4),(5,'结果','相电感',0,'RO','uH','UINT32',NULL,'0','100000','0',NULL,5),
 (6,'结果','反电势系数',0,'RO','mV/rpm','UINT32',NULL,'0','100000','0',NULL,6),
 (7,'参数','检测电流',0,'RW','%','UINT16',NULL,'0','300','100',NULL,7),(8,'参数','相序检测电流',0,'RW','%','UINT16',NULL,'0','300','100',NULL,8),
 (9,'参数','检测阈值',0,'RW','','FLOAT32',NULL,'0','10','1',NULL,9),
 (10,'参数','检测开关',0,'RW','','UINT16','0:关'||char(10)||'1:开','0','1','0',NULL,10);
CREATE TABLE "V1.0.0.0_Prop_EncoderCtrl" (Series TEXT, DevEncoder1 TEXT, DevEncoder2 TEXT, SvrEncoder1 TEXT, SvrEncoder2 TEXT,
 IndexEncoder1 TEXT, IndexEncoder2 TEXT, IsErrClear TEXT, IsErrRead TEXT, IsSingleClear TEXT, IsMultiClear TEXT, IsInitSet TEXT);
INSERT INTO "V1.0.0.0_Prop_EncoderCtrl" VALUES ('CDRD','1','','1','0','0x01','0xFF','Y','Y','Y','Y','Y'),
 ('CDRA','A','','1','0','0x01','0xFF','Y','Y','N','Y','Y');

-- object dictionary (SubIndex "-" = header row of an array/record)
CREATE TABLE "V1.0.0.0_Prop_ObjDic" (Num INTEGER PRIMARY KEY, CiAType TEXT, ObjID TEXT, PrmType TEXT, "Index" TEXT, SubIndex TEXT,
 ObjType TEXT, Name TEXT, DataType TEXT, DirWR TEXT, Mask TEXT, User INTEGER, RW TEXT, PDOMap TEXT, DevType TEXT, "Desc" TEXT,
 Vmin TEXT, Vmax TEXT, Unit TEXT);
INSERT INTO "V1.0.0.0_Prop_ObjDic" VALUES
 (0,'Commu','','OBJ','1000','0x00','VAR','设备类型','UINT32','ro','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (1,'Commu','','OBJ','1018','-','REC','标识对象','-','ro','DECIMAL',0,'N','NO','','','0','0',''),
 (2,'Commu','','OBJ','1018','0x00','VAR','子索引数','UINT8','ro','DECIMAL',0,'Y','NO','','','0','4',''),
 (3,'Commu','','OBJ','1018','0x01','VAR','厂商ID','UINT32','ro','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (4,'Commu','','OBJ','1018','0x02','VAR','产品代码','UINT32','ro','DECIMAL',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (5,'Commu','','OBJ','1018','0x03','VAR','版本号','UINT32','ro','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (6,'Commu','','OBJ','1018','0x04','VAR','序列号','UINT32','ro','DECIMAL',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (7,'Commu','','OBJ','1600','-','REC','RxPDO映射1','PDO Mapping','rw','DECIMAL',0,'N','NO','','','0','0',''),
 (8,'Commu','','OBJ','1600','0x00','VAR','映射对象数','UINT8','rw','DECIMAL',0,'Y','NO','','','0','8',''),
 (9,'Commu','','OBJ','1600','0x01','VAR','映射对象1','UINT32','rw','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (10,'Commu','','OBJ','1600','0x02','VAR','映射对象2','UINT32','rw','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (11,'Commu','','OBJ','1A00','-','REC','TxPDO映射1','PDO Mapping','rw','DECIMAL',0,'N','NO','','','0','0',''),
 (12,'Commu','','OBJ','1A00','0x00','VAR','映射对象数','UINT8','rw','DECIMAL',0,'Y','NO','','','0','8',''),
 (13,'Commu','','OBJ','1A00','0x01','VAR','映射对象1','UINT32','rw','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (14,'Commu','','OBJ','1A00','0x02','VAR','映射对象2','UINT32','rw','HEXADECIMALBIT',0,'Y','NO','','','0','0xFFFFFFFF',''),
 (15,'Manufacture','147','PRM','2093','0x00','VAR','点动速度','UINT16','rw','DECIMAL',0,'Y','NO','','','0','6000','rpm'),
 (16,'Manufacture','310','PRM','2136','0x00','VAR','电机额定转速','UINT16','rw','DECIMAL',0,'Y','NO','','','0','6000','rpm'),
 (17,'Standard','','OBJ','6040','0x00','VAR','控制字','UINT16','rw','BINARY',0,'Y','RXPDO','','','0','65535',''),
 (18,'Standard','','OBJ','6041','0x00','VAR','状态字','UINT16','ro','BINARY',0,'Y','TXPDO','','','0','65535',''),
 (19,'Standard','','OBJ','6060','0x00','VAR','运行模式','INT8','rw','DECIMAL',0,'Y','RXPDO','','','-128','127',''),
 (20,'Standard','','OBJ','6061','0x00','VAR','运行模式显示','INT8','ro','DECIMAL',0,'Y','TXPDO','','','-128','127','');

-- mechanical analysis (parameters Num 0..26)
CREATE TABLE "V1.0.0.0_Mech_Analysis" (Num INTEGER PRIMARY KEY, Name TEXT, Type TEXT, Vmin TEXT, Vmax TEXT, RW TEXT, "Desc" TEXT, Unit TEXT);
WITH RECURSIVE n(a) AS (SELECT 0 UNION ALL SELECT a + 1 FROM n WHERE a < 26)
INSERT INTO "V1.0.0.0_Mech_Analysis" SELECT a, '预留' || a, 'UINT16', '0', '65535', 'RO', NULL, '' FROM n;
INSERT OR REPLACE INTO "V1.0.0.0_Mech_Analysis" VALUES
 (0,'分析开关','UINT16','0','1','RW','0:关'||char(10)||'1:开',''),(1,'启动开关','UINT16','0','1','RW',NULL,''),
 (2,'运行方向','UINT16','0','1','RW',NULL,''),(3,'错误码','UINT16','0','65535','RO',NULL,''),
 (4,'目标系统','UINT16','0','11','RW',NULL,''),(6,'扫描范围','UINT16','0','3','RW',NULL,''),
 (7,'激励幅值','UINT16','0','1000','RW',NULL,'0.1%'),(8,'激励偏置','INT16','-1000','1000','RW',NULL,'0.1%'),
 (9,'运行极性','UINT16','0','1','RW',NULL,''),(10,'采样次数','UINT16','1','64','RW',NULL,''),
 (11,'允许转动圈数','UINT16','1','100','RW',NULL,'r'),(12,'采样频率','UINT32','0','100000','RO',NULL,'Hz'),
 (14,'分析状态','UINT16','0','3','RO',NULL,''),(15,'实际运行极性','UINT16','0','1','RO',NULL,''),
 (16,'当前采样次数','UINT16','0','64','RO',NULL,''),(17,'准备就绪','UINT16','0','1','RO',NULL,''),
 (20,'速度激励幅值','UINT16','0','1000','RW',NULL,'0.1%'),(21,'速度激励偏置','INT16','-1000','1000','RW',NULL,'0.1%'),
 (22,'位置激励幅值','UINT16','0','1000','RW',NULL,'0.1%'),(23,'位置激励偏置','INT16','-1000','1000','RW',NULL,'0.1%'),
 (24,'允许转动角度','UINT16','1','3600','RW',NULL,'deg'),(25,'电机类型','UINT16','0','1','RO',NULL,''),
 (26,'安全模式','UINT16','0','1','RW',NULL,'');
CREATE TABLE "V1.0.0.0_Mech_Fault" (Num INTEGER PRIMARY KEY, Name TEXT, Suggest TEXT);
INSERT INTO "V1.0.0.0_Mech_Fault" VALUES (0,'无故障',''),(1,'转动超限','减小激励幅值或增大允许转动圈数'),(2,'伺服未使能','先使能伺服');
CREATE TABLE "V1.0.0.0_Mech_Param_Map" (Name TEXT, Num INTEGER);
INSERT INTO "V1.0.0.0_Mech_Param_Map" SELECT Name, Num FROM "V1.0.0.0_Mech_Analysis" WHERE Name NOT LIKE '预留%';

VACUUM;
