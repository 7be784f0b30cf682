/*
 * Represents one selectable sample-count entry: the count is kept as display text, and a flag
 * controls whether the entry can be chosen. Both setters raise a change notification after storing
 * the value, so list items bound to them update.
 */
namespace DriveMaster.Src.DataTrace
{
    public class SampleDot : ViewModelBase
    {
        /// <summary>
        /// 字段：数值
        /// </summary>
        private string _SampleDotNum = "";

        /// <summary>
        /// 属性：数值
        /// </summary>
        public string SampleDotNum
        {
            get { return _SampleDotNum; }
            set
            {
                _SampleDotNum = value;
                OnPropertyChanged("SampleDotNum");
            }
        }

        /// <summary>
        /// 字段：当前频率设置是否可用
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// 属性：当前频率设置是否可用
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
