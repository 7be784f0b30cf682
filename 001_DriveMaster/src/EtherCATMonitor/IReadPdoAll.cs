using DriveMaster;
using NLog;
using System.Collections.Generic;
using System.Timers;
using System.Windows;

namespace DriveMaster.Src.EtherCATMonitor
{
    /// <summary>
    /// 定义一个EtherCAT总线数据监控的接口
    /// </summary>
    public interface IReadPdoAll
    {
        event MyEventHandler MyEvent;
        List<int> _axisAll { get; set; }
        /// <summary>
        /// 停止监控数据读取
        /// </summary>
        void Stop(DriveMaster.DorveDor buf_cd);

        AllAttributes allAttributes { get; set; }

        /// <summary>
        /// 开始监控数据读取
        /// </summary>
        void Start(DriveMaster.DorveDor buf_cd);
        void AllStop();
    }

    /// <summary>
    /// 数据监控触发事件
    /// </summary>
    /// <param name="_axis">哪个轴触发事件</param>
    /// <param name="type">触发的类型</param>
    public delegate void MyEventHandler(int _axis, int type);
}
