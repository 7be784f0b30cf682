using System.ComponentModel;

namespace DorveDor
{
    public class Enums
    {
        public Enums()
        {

        }

        #region TEST_PASSIVE
        /// <summary>
        /// 反馈命令状态
        /// </summary>
        public enum TEST_RD_STATUS
        {
            [Description("正确")]
            TRUE,
            [Description("错误，起始地址错误")]
            START_ADDR_FALSE,
            [Description("错误，读取长度错误")]
            READ_LEN_FALSE,
            [Description("错误，读取权限错误")]
            READ_RIGHT_FALSE,
        }

        /// <summary>
        /// 反馈命令状态
        /// </summary>
        public enum TEST_WR_STA
        {
            [Description("正确")]
            TRUE,
            [Description("错误，起始地址错误")]
            ADDR_FALSE,
            [Description("错误，读取权限错误")]
            RIGHT_FALSE,
            [Description("错误，数据只读")]
            READ_ONLY_FALSE,
        }
        #endregion

        #region PRM_RD_CODE
        /// <summary>
        /// 伺服参数读取标识码
        /// </summary>
        public enum PRM_RD_CODE
        {
            /// <summary>
            /// 标准参数当前值
            /// </summary>
            [Description("标准参数当前值")]
            STD_CURRENT = 0X0000,
            /// <summary>
            /// 标准参数所有信息
            /// </summary>
            [Description("标准参数所有信息")]
            STD_ALLINFO = 0X0001,

            /// <summary>
            /// 扩展参数当前值
            /// </summary>
            [Description("扩展参数当前值")]
            EXT_CURRENT = 0X0100,
            /// <summary>
            /// 扩展参数所有信息
            /// </summary>
            [Description("扩展参数所有信息")]
            EXT_ALLINFO = 0X0101,
        }
        #endregion

        #region PRM_WR_CODE
        /// <summary>
        /// 伺服参数写入标识码
        /// </summary>
        public enum PRM_WR_CODE
        {
            /// <summary>
            /// 伺服参数当前值
            /// </summary>
            [Description("伺服参数当前值")]
            CURRENT = 0X0000,
            /// <summary>
            /// 伺服参数默认值
            /// </summary>
            [Description("伺服参数默认值")]
            DEFAULT = 0X0001,
            /// <summary>
            /// 上限值
            /// </summary>
            [Description("伺服参数上限值")]
            HILIMIT = 0X0002,
            /// <summary>
            /// 下限值
            /// </summary>
            [Description("伺服参数下限值")]
            LOLIMIT = 0X0003,

            /// <summary>
            /// 伺服参数有效性
            /// </summary>
            [Description("伺服参数有效性")]
            PROP = 0X0004,
            /// <summary>
            /// 伺服参数单位
            /// </summary>
            [Description("伺服参数单位")]
            UNIT = 0x0005,
            /// <summary>
            /// 伺服参数序号
            /// </summary>
            [Description("伺服参数序号")]
            INDEX = 0x0006,
            /// <summary>
            /// 伺服参数Temp参数
            /// </summary>
            [Description("伺服参数Temp参数")]
            TEMP = 0x0008,
        }
        #endregion

        #region ALARM_CFG
        /// <summary>
        ///告警配置读写类型
        /// </summary>
        public enum ALARM_CFG_RW
        {
            [Description("读取")]
            READ,
            [Description("设定")]
            WRITE,
        }

        /// <summary>
        /// 告警复位状态
        /// </summary>
        public enum ALARM_CFG_RESETSTA
        {
            [Description("不可复位故障")]
            不可复位故障,
            [Description("可复位故障")]
            可复位故障,
        }
        #endregion

        #region 伺服通信接口
        /// <summary>
        /// 反馈命令状态
        /// </summary>
        public enum RXSTATUS
        {
            [Description("正确")]
            正确 = 0X0000,
            [Description("接收到数据全部为0,无数据返回")]
            无数据返回 = 0X1000,
            [Description("接收到的帧长度错误")]
            帧长度错误 = 0X2000,

            [Description("错误,起始符错误")]
            起始符错误 = 0X0001,
            [Description("错误,轴地址错误")]
            轴地址错误 = 0X0002,
            [Description("错误,模块地址错误")]
            模块地址错误 = 0X0004,
            [Description("错误,命令不匹配")]
            命令不匹配 = 0X0008,
            [Description("错误,数据长度错误")]
            数据长度错误 = 0X0010,
            [Description("错误,CRC错误")]
            CRC错误 = 0X0020,
            [Description("错误,结束符错误")]
            结束符错误 = 0X0040,
            [Description("错误,数据块错误")]
            数据块错误 = 0X8000,

            [Description("错误,设定失败")]
            设定失败 = 0X0001 << 16,//故障复位,增益调整写入命令情况
        }

        /// <summary>
        /// 上位机命令
        /// </summary>
        public enum CMD
        {
            /// <summary>
            /// 读取ID
            /// </summary>
            ID_RD,
            /// <summary>
            /// 读取故障/警告记录
            /// </summary>
            ALM_HIS_RD,
            /// <summary>
            /// 清除故障/警告记录
            /// </summary>
            ALM_HIS_CLR,
            /// <summary>
            /// 设置故障详细跟踪参数
            /// </summary>
            FAULT_TRACE_CONFIGURE,
            /// <summary>
            /// 搜索
            /// </summary>
            SEARCH,
            /// <summary>
            /// 软件复位
            /// </summary>
            SOFTWARE_RESET,
            /// <summary>
            /// 写入ID
            /// </summary>
            ID_WR,
            /// <summary>
            /// 读调试数据
            /// </summary>
            DEBUG_RD,
            /// <summary>
            /// 写调试数据
            /// </summary>
            DEBUG_WR,
            /// <summary>
            /// 配置信号跟踪参数
            /// </summary>
            TRACE_CONFIGURE,
            /// <summary>
            /// 启动信号跟踪
            /// </summary>
            TRACE_START,
            /// <summary>
            /// 访问对象字典
            /// </summary>
            OBJECT_RD,
            /// <summary>
            /// PDO读取
            /// </summary>
            PDO_OBJ_RD,
            /// <summary>
            /// eeprom读写命令
            /// </summary>
            EEPROM_RW,
            /// <summary>
            /// 固件程序升级
            /// </summary>
            FW_PROGRAM,
            /// <summary>
            /// 伺服命令
            /// </summary>
            SERVO_CMD,
            /// <summary>
            /// 编码器命令
            /// </summary>
            ENCODER_CMD,
            /// <summary>
            /// 监控
            /// </summary>
            MONITOR,
            /// <summary>
            /// 伺服参数读取
            /// </summary>
            SVPRM_RD,
            /// <summary>
            /// 伺服参数写入
            /// </summary>
            SVPRM_WR,
            /// <summary>
            /// 产品试验(被动)
            /// </summary>
            TEST_RD,
            /// <summary>
            ///产品试验(主动)
            /// </summary>
            TEST_WR,
            /// <summary>
            /// 伺服参数初始化
            /// </summary>
            SVPRM_INIT,
            /// <summary>
            /// AD校正数据读取
            /// </summary>
            ADCAL_RD,
            /// <summary>
            /// AD校正数据写入
            /// </summary>
            ADCAL_WR,
            /// <summary>
            /// 连接电机
            /// </summary>
            CONNECT,
            /// <summary>
            /// 写入对象字典
            /// </summary>
            OBJECT_WR,
            /// <summary>
            /// 电机参数辨识
            /// </summary>
            MOTOR_PRM_ESTIMATE,
            /// <summary>
            /// DO控制
            /// </summary>
            DO_CTRL,
            /// <summary>
            /// 软、固件程序等版本读取
            /// </summary>
            VER_RD,
            /// <summary>
            /// 试运行控制
            /// </summary>
            TRIAL_RUN,
            /// <summary>
            /// 告警配置
            /// </summary>
            ALARM_CFG,
            /// <summary>
            /// 系统参数辨识
            /// </summary>
            SYSTEM_PRM_IDENTIFY,
            /// <summary>
            /// 批量读取字典信息
            /// </summary>
            OBJECT_RD_BATCH,
            /// <summary>
            /// 读取故障信息计数
            /// </summary>
            ALM_CNT_RD,
            /// <summary>
            /// FPGA固件程序升级命令
            /// </summary>
            FPGA_PROGRAM,
            /// <summary>
            /// FPGA固件程序数据流
            /// </summary>
            FPGA_FW_DATA,
            /// <summary>
            /// 误差表参数读取
            /// </summary>
            ERRTABLE_PARA_RD,
            /// <summary>
            /// 误差表参数写入
            /// </summary>
            ERRTABLE_PARA_WR,
            /// <summary>
            /// 误差表数据读取
            /// </summary>
            ERRTABLE_DATA_RD,
            /// <summary>
            /// 误差表数据写入
            /// </summary>
            ERRTABLE_DATA_WR,

            MECH_ANALYSIS_PARA_WR,
            MECH_ANALYSIS_PARA_RD,
            MECH_ANALYSIS_DATA_RD,

            /// <summary>
            /// 数据块读取
            /// </summary>
            BLOCK_DATA_READ = 0X30,
        }

        /// <summary>
        /// CMD命令标记
        /// </summary>
        public enum CMD_FLAG
        {
            /// <summary>
            /// 无
            /// </summary>
            NULL,
            /// <summary>
            /// 伺服参数当前值恢复默认值
            /// </summary>
            SVPRM_CURR_DEF,
            /// <summary>
            /// 伺服参数所有信息初始化
            /// </summary>
            SVPRM_INIT,
            /// <summary>
            /// EEPROM初始化
            /// </summary>
            EEPROM_INIT,
            /// <summary>
            /// 软件复位
            /// </summary>
            SOFT_RESET,
            /// <summary>
            /// 恢复出厂默认值
            /// </summary>
            DEVICE_INIT,
            /// <summary>
            /// 参数导入-连接电机命令
            /// </summary>
            CONNECT,
            /// <summary>
            /// 参数导入-参数导入
            /// </summary>
            SVPRM_IMPORT,

        }

        /// <summary>
        ///通讯响应ID
        /// </summary>
        public enum CONNECT_ID
        {
            /// <summary>
            /// USB
            /// </summary>
            USB,
            /// <summary>
            /// 蓝牙
            /// </summary>
            BLUETOOTH,
        }

        /// <summary>
        ///连接请求
        /// </summary>
        public enum CONNECT_REQ
        {
            /// <summary>
            /// 连接
            /// </summary>
            CONNECT,
            /// <summary>
            /// 断开连接
            /// </summary>
            DISCONNECT,
        }

        /// <summary>
        /// 重新连接后的初始化方式(Global.DorveDor_InitAsync 的 nCode)
        /// </summary>
        public enum INIT_MODE
        {
            /// <summary>
            /// 重新加载数据库并读取数据
            /// </summary>
            USB_REBOOT = 1,
            USB_INIT = 2,
        }

        /// <summary>
        ///连接状态
        /// </summary>
        public enum CONNECT_STA
        {
            /// <summary>
            /// 连接正确
            /// </summary>
            TRUE,
            /// <summary>
            /// 不能建立连接
            /// </summary>
            FALSE,
        }

        /// <summary>
        ///辨识/告警清除 指令执行状态
        /// </summary>
        public enum SYSTEM_PRM_IDENTIFY_RW
        {
            READ,
            WRITE,
        }

        /// <summary>
        ///系统参数辨识状态
        /// </summary>
        public enum EXE_STA
        {
            TRUE,
            SERVON_FALSE,
        }

        /// <summary>
        ///误差表参数状态
        /// </summary>
        public enum ERRTABLE_WR_SEL
        {
            /// <summary>
            ///写保护开关
            /// </summary>
            WRITE_PROTECTED,
            /// <summary>
            ///起点位置
            /// </summary>
            START_POSITION,
            /// <summary>
            ///采样点数量
            /// </summary>
            SAMPLING_COUNT,
            /// <summary>
            ///测点间距
            /// </summary>
            POINT_INTERVAL,
            /// <summary>
            ///补偿单位
            /// </summary>
            COMPENSATION_UNIT,
            /// <summary>
            ///减速比分子
            /// </summary>
            DRIVE_RATIO_MOLECULE,
            /// <summary>
            ///减速比分母
            /// </summary>
            DRIVE_RATIO_DENOMINATOR,
            /// <summary>
            ///数据有效性
            /// </summary>
            DATA_VALIDATION,
            /// <summary>
            /// 功能开关
            /// </summary>
            FUNCTION_SWITCH
        }

        /// <summary>
        ///增益调整写入状态
        /// </summary>
        public enum ADCAL_WR_STA
        {
            TRUE,
            SEROVNO_FALSE,
            [Description("错误,写入失败")]
            WRITE_FALSE,
            [Description("错误,读取值未检测到改变")]
            CHECK_FALSE,
        }

        /// <summary>
        ///增益调整参数编号
        /// </summary>
        public enum ADCAL_WR_SEL
        {
            /// <summary>
            ///U相电流换算系数
            /// </summary>
            [Description("U相电流换算系数")]
            UAC_RATIO,
            /// <summary>
            ///U相电流比例偏置
            /// </summary>
            [Description("U相电流比例偏置")]
            UAC_OFFSET,
            /// <summary>
            ///V相电流换算系数
            /// </summary>
            [Description("V相电流换算系数")]
            VAC_RATIO,
            /// <summary>
            ///V相电流比例偏置
            /// </summary>
            [Description("V相电流比例偏置")]
            VAC_OFFSET,
            /// <summary>
            ///W相电流换算系数
            /// </summary>
            [Description("W相电流换算系数")]
            WAC_RATIO,
            /// <summary>
            ///W相电流比例偏置
            /// </summary>
            [Description("W相电流比例偏置")]
            WAC_OFFSET,
            /// <summary>
            ///正弦波校正-正弦幅度
            /// </summary>
            [Description("正弦波校正-正弦幅度")]
            VPN_RATIO,
            /// <summary>
            ///正弦波校正-正弦直流偏置
            /// </summary>
            [Description("正弦波校正-正弦直流偏置")]
            VPN_OFFSET,
            /// <summary>
            ///正弦波校正-正弦偏置
            /// </summary>
            [Description("正弦波校正-正弦偏置")]
            SIN_RATIO,
            /// <summary>
            ///正弦波校正-正弦周期偏置
            /// </summary>
            [Description("正弦波校正-正弦周期偏置")]
            SIN_OFFSET,
            /// <summary>
            ///正弦波校正-余弦幅度
            /// </summary>
            [Description("正弦波校正-余弦幅度")]
            COS_RATIO,
            /// <summary>
            ///正弦波校正-余弦周期偏置
            /// </summary>
            [Description("正弦波校正-余弦周期偏置")]
            COS_OFFSET,
        }

        /// <summary>
        /// 伺服参数名称 Name[] 的下标
        /// </summary>
        public enum SVRNAME
        {
            ORIG = 0,
            CUSTOM = 1,
        }

        public enum SVR_DATATYPE
        {
            /// <summary>
            /// INT32
            /// </summary>
            INT32,
            INT16,
            UINT32,
            UINT16,
        }

        public enum SVR_MASKTYPE
        {
            /// <summary>
            /// 参数特殊显示-值显示格式
            /// </summary>
            VALUE,
            /// <summary>
            /// 参数特殊显示-字节显示格式
            /// </summary>
            BYTES,
            /// <summary>
            /// 参数特殊显示-位显示格式
            /// </summary>
            BITS,
            /// <summary>
            /// 参数特殊显示-其他格式显示
            /// </summary>
            OTHERS,
        }

        public enum Fun_PRIORITY
        {
            初级用户 = 0,
            高级用户 = 1,
            保留 = 2,
            工程师 = 3,
            高级工程师 = 4,
            工程师管理员 = 5,
            测试专员 = 6,
            高级测试专员 = 7,
            测试管理员 = 8,
            开发者 = 9,
            高级开发者 = 10,
        }

        public enum PRO_PRIORITY
        {
            普通用户 = 0,
            高级用户 = 1,
            初级工程师 = 2,
            高级工程师 = 3,
            临时测试专员 = 4,
            测试专员 = 5,
            临时开发者 = 6,
            开发者 = 7,
        }

        public enum SVR_GROUP
        {
            所有 = 0,
            驱动器 = 1,
            电机 = 2,
            编码器 = 3,
            电机抱闸 = 4,
            基本控制 = 5,
            高级控制 = 6,
            停机控制 = 7,
            调节器 = 8,
            滤波器 = 9,
            位置控制 = 10,
            速度控制 = 11,
            转矩控制 = 12,
            应用功能 = 13,
            安全保护 = 14,
            振动抑制 = 15,
            通讯接口 = 16,
            其他 = 17,
        }

        public enum TRIAL_RUN_GROUP
        {
            所有参数 = 0,
            /// <summary>
            /// 标志
            /// </summary>
            标志 = 1,
            /// <summary>
            /// 编程转矩模式
            /// </summary>
            编程转矩模式 = 2,
            /// <summary>
            /// 正弦波转矩模式
            /// </summary>
            正弦波转矩模式 = 3,
            /// <summary>
            /// 编程速度模式
            /// </summary>
            编程速度模式 = 4,
            /// <summary>
            /// 正弦波速度模式
            /// </summary>
            正弦波速度模式 = 5,
            /// <summary>
            /// 点到点位置模式
            /// </summary>
            点到点位置模式 = 6,
            /// <summary>
            /// 简易速度模式
            /// </summary>
            简易速度模式 = 7,
            /// <summary>
            /// 误差补偿测量模式
            /// </summary>
            误差补偿测量模式 = 8,
            /// <summary>
            /// 寻原点/正极限/负极限模式
            /// </summary>
            寻原点模式 = 10,
        }

        public enum TRIAL_RUN_RW
        {
            READ,
            WRITE,
        }

        /// <summary>
        /// 试运行数据的序号(Data.TryRun 下标)
        /// </summary>
        public static class TRIAL_RUN_WORD
        {
            /// <summary>
            /// 试运行模式
            /// </summary>
            public const int TRIAL_RUN_MODE = 0;
            /// <summary>
            /// 试运行方向
            /// </summary>
            public const int TRIAL_RUN_FUNCTION = 1;
            /// <summary>
            /// 同试运行方向
            /// </summary>
            public const int TRIAL_RUN_SERVO_STATUS = 1;
            /// <summary>
            /// 试运行控制(伺服使能)
            /// </summary>
            public const int TRIAL_RUN_EXECUTION = 31;
        }

        /// <summary>
        /// 简易速度模式的试运行方向:序号、个数和写入值
        /// </summary>
        public static class TRY_RUN
        {
            public const int InCmdTestRun = 1;
            public const int TestRunOn = 1;
            public const int JogForwardON = 1;
            public const int JogReverseON = -1;
            public const int TestRunOFF = 0;
        }

        public enum TRIAL_RUN_STATUS
        {
            [Description("正确")]
            SUCCESS,
            [Description("错误,该软件不支持试运行")]
            NOT_DrivePRO,
            [Description("错误,试运行用户级别不满足")]
            ERR_USER,
            [Description("错误,试运行参数个数或长度错误")]
            ERR_NUMORLENGTH,
            [Description("错误,试运行参数不可写")]
            READONLY,
            [Description("错误,该状态下伺服已使能")]
            SEVRON,
            [Description("错误,试运行参数超出范围")]
            OUTRANGE,
        }

        public enum PROD_TEST_GROUP
        {
            所有参数 = 0,
            标志 = 1,
            FRAM = 2,
            SRAM = 3,
            ESC = 4,
            FPGA = 5,
            编码器电路 = 6,
            TF卡 = 7,
            实时时钟 = 8,
            蓝牙 = 9,
            PWM = 10,
            IO = 11,
            OLED = 12,
            硬件过流保护 = 13,
            短路保护 = 14,
            虚拟老化 = 15,
            虚拟过载 = 16,
            AD校正 = 17,
        }

        public enum OBJTYPE
        {
            P0C0,
            P0C1,
            P1C0B1,
            P1C0B0,
        }

        public enum OBJ_PRMTYPE
        {
            /// <summary>
            /// 对象字典
            /// </summary>
            OBJ,
            /// <summary>
            /// 伺服参数
            /// </summary>
            PRM,
        }

        public enum OBJ_OBJECTTYPE
        {
            ARRAY,
            REC,
            RECORD,
            VAR,
        }

        public enum OBJ_DATATYPE
        {
            BOOL,
            INT16,
            INT32,
            INT8,
            PDOMapping,
            STRING,
            UINT16,
            UINT32,
            UINT8,
            SPACE,
        }

        public enum OBJ_MASTER_RW
        {
            r,
            ro,
            rw,
            space
        }

        public enum OBJ_PDOMAP
        {
            NO,
            RXPDO,
            TXPDO,
        }

        public enum OBJ_MASKTYPE
        {
            VALUE,
            BYTES,
            BITS,
            OTHERS,
            DECIMAL,
            BINARY,
            HEXADECIMALBIT,
        }

        public enum OBJ_READ
        {
            RXPDO,
            TXPDO,
        }

        public enum OBJ_TYPE
        {
            READ_MON_VAL,
            READ_PDO_INDEX,
        }

        public enum OBJ_CIA402_TYPE
        {
            Commu,
            Manufacture,
            Standard,
        }

        public enum MON_GROUP
        {
            全部 = 0,
            状态监控 = 1,
            位置监控 = 2,
            速度监控 = 3,
            转矩监控 = 4,
            电流监控 = 5,
            温度监控 = 6,
            时间监控 = 7,
            电压监控 = 8,
            编码器监控 = 9,
            EtherCAT通讯 = 10,
            其它监控 = 11,
            基本参数 = 12,
            内部变量 = 13,
            命令状态 = 14,
            常用 = 15,
            自定义1 = 16,
            自定义2 = 17,
        }

        public enum MON
        {
            ErrCount = 9,//驱动器累计错误次数
            Alarm = 10,//驱动器告警代码
            Error = 11,//驱动器故障代码
            SysInit = 12,//系统初始化状态

            StdDI = 13,//数字量输入
            StdDO = 14,//数字量输出
            CPU2 = 15,//CPU2反馈
            InterSta = 16,//内部状态
            CiA402cmd = 17,//CiA402状态机命令
            InterIO = 18,//内部IO信号
        }

        /// <summary>
        /// 监控数据名称 Name[] 的下标
        /// </summary>
        public enum MONNAME
        {
            ORIG = 0,
        }

        /// <summary>
        /// 监控数据描述 Description[] 的下标
        /// </summary>
        public enum MONDESCRIPTION
        {
            ORIG = 0,
        }

        /// <summary>
        /// 监控数据刷新方式(ReadFrequency):1-实时
        /// </summary>
        public enum REFRESH_FREQUENCY
        {
            ALWAYS = 1,
        }

        public enum MON_TYPE
        {
            INT32,
            INT16,
            UINT32,
            UINT16,
            UINT64,
            INT64,
            FLOAT32,
            DOUBLE64,
        }

        public enum SVR_COMMAND
        {
            Shut_Down,
            Quick_Stop,
            Disable_Voltage,
            Switch_ON,
            Disable_Operation,
            Enable_Operation,
            Fault_Reset,
        }

        public enum ENCODER_ID
        {
            ENCODER1,
            ENCODER2,
        }

        /// <summary>
        /// 伺服命令码
        /// </summary>
        public enum SERVO_CODE
        {
            /// <summary>
            /// Shut Down伺服状态转换
            /// </summary>
            SHUT_DOWN,
            /// <summary>
            /// QuickStop伺服状态转换
            /// </summary>
            QUICK_STOP,
            /// <summary>
            /// DisableVoltage伺服状态转换
            /// </summary>
            DISABLE_VOLTAGE,
            /// <summary>
            /// SwitchON伺服状态转换
            /// </summary>
            SWITCH_ON,
            /// <summary>
            /// DisableOperation伺服状态转换
            /// </summary>
            DISABLE_OPERATION,
            /// <summary>
            /// EnableOperation伺服状态转换
            /// </summary>
            ENABLE_OPERATION,
            /// <summary>
            /// 故障复位
            /// </summary>
            FAULT_RESET,
        }

        /// <summary>
        /// 伺服命令子码
        /// </summary>
        public enum SERVO_SUBCODE
        {
            /// <summary>
            /// 无
            /// </summary>
            NONE = 0x00,
            /// <summary>
            /// 清除字典1404h与322Ah中的数据
            /// </summary>
            CLEAR_FLAG = 0X01,
            /// <summary>
            /// 清除字典603Fh中的数据
            /// </summary>
            RESET_FLAG = 0X02,
        }

        /// <summary>
        /// 搜索命令表
        /// </summary>
        public enum SEARCH_CODE
        {
            无操作 = 0,//退出搜索
            闪烁LED = 1,
        }

        /// <summary>
        /// 故障详细跟踪配置参数码
        /// </summary>
        public enum HIS_CODE
        {
            /// <summary>
            /// 读取故障详细跟踪
            /// </summary>
            READ_DET_HIS_FAULT = 0,
            /// <summary>
            /// 读取故障历史记录（故障号、出错时间、警告号、警告出现时间）
            /// </summary>
            READ_HIS_FAULT = 1,
            /// <summary>
            /// 读取警告历史记录（警告号、警告出现时间、警告消失时间）
            /// </summary>
            READ_HIS_ALARM = 2,
            /// <summary>
            /// 读取当前故障信息（故障号，警告号）
            /// </summary>
            READ_CUR_FAULT = 3,
        }

        /// <summary>
        /// 故障告警清除命令
        /// </summary>
        public enum ALM_CLR_CODE
        {
            /// <summary>
            /// 清除历史记录
            /// </summary>
            FALSE,
            /// <summary>
            /// 清除历史数据
            /// </summary>
            TRUE,
        }

        /// <summary>
        /// 配置方向
        /// </summary>
        public enum CFG_RW
        {
            /// <summary>
            /// 读取
            /// </summary>
            READ,
            /// <summary>
            /// 设定
            /// </summary>
            WRITE,
        }

        public enum BLOCK_CODE
        {
            TRACE,
            FAULT,
        }

        public enum BLOCK_SUBCODE
        {
            NONE,

            NO1 = NONE,
            NO2,
            NO3,
            NO4,
            NO5,
            NO6,
            NO7,
            NO8,
        }

        public enum DEBUG_TYPE//16进制数据
        {
            INT32 = 0,
            INT16 = 1,
            UINT32 = 2,
            UINT16 = 3,
            UINT64 = 4,
            INT64 = 5,
            FLOAT32 = 6,
            DOUBLE64 = 7,
            FLOAT64 = 8,
            IQx = 9,
            IQ0 = 9,
            IQ1 = 10,
            IQ2 = 11,
            IQ3 = 12,
            IQ4 = 13,
            IQ5 = 14,
            IQ6 = 15,
            IQ7 = 16,
            IQ8 = 17,
            IQ9 = 18,
            IQ10 = 19,
            IQ11 = 20,
            IQ12 = 21,
            IQ13 = 22,
            IQ14 = 23,
            IQ15 = 24,
            IQ16 = 25,
            IQ17 = 26,
            IQ18 = 27,
            IQ19 = 28,
            IQ20 = 29,
            IQ21 = 30,
            IQ22 = 31,
            IQ23 = 32,
            IQ24 = 33,
            IQ25 = 34,
            IQ26 = 35,
            IQ27 = 36,
            IQ28 = 37,
            IQ29 = 38,
            IQ30 = 39,
            IQ31 = 40,
        }

        /// <summary>
        /// 调试数据位宽
        /// </summary>
        public enum DEBUG_DATA_TYPE
        {
            BIT8,
            BIT16,
            BIT32,
            BIT64,
        }

        /// <summary>
        /// 触发模式
        /// </summary>
        public enum TRIG_MODE
        {
            自动模式 = 0,
            上升沿触发 = 1,
            下降沿触发 = 2,
            双边沿触发 = 3,
            //---虚拟触发--//
            超出误差带触发 = 4,
            落入误差带触发 = 5,

            外部同步输入触发 = 6,
            //---外部触发--//
        }

        public enum TRIG_BITMODE
        {
            DISABLE = 0X8,
            ENABLE = 0X1,
        }

        /// <summary>
        /// 输入-动作输出
        /// </summary>
        public enum OUT_MODE
        {
            [Description("无效")]
            无效 = 0X00,
            [Description("有效")]
            有效 = 0X01,
        }

        public enum START_CODE
        {
            /// <summary>
            /// 暂停
            /// </summary>
            STOP = 0x0000,
            /// <summary>
            /// 执行
            /// </summary>
            START = 0X0001,
        }

        public enum EVM_CODE
        {
            INIT_EEPROM = 0,
            READ_PAGE = 1,
            WRITE_WORD = 2,
            WRITE_DWORD = 3,
            CLEAR_HIS_TIME = 4,
            RESET_POS_VALUE = 5,
            RESET_FAULT_CONFIG = 6,

            Read_encoder_origin_offset = 0x0C,
            Write_encoder_origin_offset = 0x0D,
        }

        public enum EVM_STA
        {
            TRUE,
            FALSE,
        }

        /// <summary>
        /// 固件程序升级命令码
        /// </summary>
        public enum FW_PRG_CODE
        {
            CLOSE_PORT,
            REQUEST_PREPARATION,
        }

        /// <summary>
        /// 固件程序升级状态
        /// </summary>
        public enum FW_PRG_STA
        {
            TRUE,
            FALSE,
        }

        public enum CTRL_CODE
        {
            /// <summary>
            /// 伺服参数当前值恢复默认值
            /// </summary>
            伺服参数当前值恢复默认值 = 0,
            /// <summary>
            /// 伺服参数所有信息初始化
            /// </summary>
            伺服参数所有信息初始化 = 1,
        }

        public enum ENCODER_CODE
        {
            /// <summary>
            /// 通讯断开初始化
            /// </summary>
            MULTI_CLEAR,
            /// <summary>
            /// 首次配置初始化
            /// </summary>
            INIT_CONFIG,
            /// <summary>
            /// 故障清除
            /// </summary>
            FAULT_CLEAR,
            /// <summary>
            /// 故障读取
            /// </summary>
            FAULT_READ,
            /// <summary>
            /// 正常断电初始化
            /// </summary>
            SINGLE_CLEAR,
        }

        public enum ENCODER_CMD_STATUS
        {
            TURE,
            SERVON,
            ID_FALSE,
            CODR_FALSE,
        }

        /// <summary>
        /// 编码器错误码表
        /// </summary>
        public enum ENCODER_ERR_CODE
        {
            无故障 = 0x0000,
            编码器位置数据错误 = 0x0001,
            编码器温度过高 = 0x0002,
            编码器温度过低 = 0x0004,
            编码器校正数据无效 = 0x0008,
            编码器电源掉电 = 0x0010,
            编码器电池欠电压 = 0x0020,
            编码器需要重新初始化配置 = 0x0040,
            未知故障 = 0xFFFF,
        }

        public enum PRM_IDENTIFY_GROUP
        {
            所有 = 0,
            辨识命令 = 1,
            辨识参数 = 2,
            辨识状态 = 3,
            辨识数据 = 4,
        }

        public enum PRM_DIFF_CODE
        {
            /// <summary>
            /// 无差异
            /// </summary>
            NULL,
            /// <summary>
            /// 数据值不同
            /// </summary>
            VALUE,
            /// <summary>
            /// 数据版本不同
            /// </summary>
            VER,
            /// <summary>
            /// 数据值不同+ 数据版本不同
            /// </summary>
            VALUE_VER,
            /// <summary>
            /// 数据行丢失
            /// </summary>
            LOST,
        }

        public enum ESTIMATE_CTRL_CODE_RW
        {
            [Description("读取")]
            READ,
            [Description("设定")]
            WRITE,
        }

        public enum DO_SEL
        {
            MOTOR_BRAKE,//电机抱闸DO请求
            MOTOR_RELEASE,//电机松闸DO请求
            DYNAMIC_BRAKE_RELEASE,//动态制动松闸DO请求
        }

        /// <summary>
        /// 电机抱闸、电机松闸制动DO控制消息
        /// </summary>
        public enum DO_SEL_CTL
        {
            INVALID,
            EFFECTIVE,
        }

        /// <summary>
        /// 电机抱闸DO的制动类型
        /// </summary>
        public enum DO_SEL_MOTOR_BRAKE
        {
            BRAKE,
            RELEASE,
        }

        /// <summary>
        /// 动态制动松闸DO的制动类型
        /// </summary>
        public enum DO_SEL_DYNAMIC_BRAKE
        {
            RELEASE,
            ACTIVE,
        }

        public enum DO_CTRL_STA
        {
            TRUE,
            FALSE,
        }

        /// <summary>
        /// ID写入指令标识
        /// </summary>
        public enum ID_WR_CODE
        {
            DEVNAME,
            SN,
            DATE,
            ADDR,
            REMARK,
            MOTOR_TYPE,
            DEV_TYPE,
            HARD_VER,
            PROFINET_DEVICENAME,
            PROFINET_IPADDR,
            PROFINET_IP_SUBNET_MASK,
            PROFINET_GATEADDR,
            PROFINET_MACADDR,
        }

        /// <summary>
        /// ID数据在 lstIDDatabaseMap 中的序号
        /// </summary>
        public enum ID_PRIVATENUM
        {
            DEV_TYPE = 0,
            DEVNAME = 1,
            SN = 3,
            DATE = 4,
            ADDR = 5,
            HARD_VER = 6,
            REMARK = 15,
            MOTOR_TYPE = 18,
        }

        public enum MON_CODE
        {
            NONE = 0,
            RESET_PWR_FLAG = 0x8000,
        }

        /// <summary>
        /// CPU的标识
        /// </summary>
        public enum CPU
        {
            CPU1,
            CPU2
        }

        public enum SWR_CTRL
        {
            NORMAL = 0,
            TESTMODE = 1,
        }

        public enum SWR_CPU
        {
            CPU1_2 = 0,
            CPU2 = 1
        }

        /// <summary>
        /// 清除命令状态
        /// </summary>
        public enum CLR_STATUS
        {
            /// <summary>
            /// 正确
            /// </summary>
            TURE,
            /// <summary>
            /// 错误
            /// </summary>
            FALSE,
        }

        /// <summary>
        /// 写入参数操作结果
        /// </summary>
        public enum CFG_STA
        {
            /// <summary>
            /// 读\写正确
            /// </summary>
            RW_TURE,
            /// <summary>
            /// 配置采样时间命令设置值错误
            /// </summary>
            CONF_SAMPLE_TIME_FALSE,
            /// <summary>
            /// 配置的轴伺服已使能
            /// </summary>
            SERVON_CONF_FALSE,
            /// <summary>
            /// 采集数据代码设置错误
            /// </summary>
            DATA_CODE_FALSE,
            /// <summary>
            /// 采集数据地址设置错误
            /// </summary>
            DATA_ADDR_FALSE,
            /// <summary>
            /// 采集数据类型设置错误
            /// </summary>
            DATA_TYPE_FALSE,
            /// <summary>
            /// 保存配置失败
            /// </summary>
            CONF_SAVE_FALSE,
        }

        /// <summary>
        /// 控制权(MainWindow.ControlRight)
        /// </summary>
        public enum ControlSource
        {
            Coil = 1,
            DriverMotorControl = 2,
            MotorControl = 3,
            ProfinetControl = 4,
            CANopenControl = 5,
        }
        #endregion
    }
}
