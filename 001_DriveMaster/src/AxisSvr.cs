/*
 * Holds the ID, name and brush of one axis button item.
 */
using System.Windows.Media;

namespace DriveMaster
{
    /// <summary>
    /// 伺服参数窗口的轴按钮项
    /// </summary>
    public class AxisSvr
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public Brush colorBrush { get; set; }
    }
}
