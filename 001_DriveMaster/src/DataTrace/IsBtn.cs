/*
 * Holds four bindable flags that enable or disable the data-trace buttons, with the config button
 * off and the start, read and save buttons on by default. Each setter stores the value and then
 * raises a change notification through ViewModelBase, so bound controls refresh their enabled
 * state.
 */
namespace DriveMaster.Src.DataTrace
{
    public class IsBtn : ViewModelBase
    {
        /// <summary>
        /// 字段：当前按钮是否可用
        /// </summary>
        private bool _isEnabledConfig = false;

        /// <summary>
        /// 属性：当前按钮是否可用
        /// </summary>
        public bool IsEnabledConfig
        {
            get { return _isEnabledConfig; }
            set
            {
                _isEnabledConfig = value;
                // The string must match the property name exactly, or bound controls will not pick
                // up the change; the event fires on every assignment, even when the value is
                // unchanged.
                OnPropertyChanged("IsEnabledConfig");
            }
        }

        /// <summary>
        /// 字段：当前按钮是否可用
        /// </summary>
        private bool _isEnabledStart = true;

        /// <summary>
        /// 属性：当前按钮是否可用
        /// </summary>
        public bool IsEnabledStart
        {
            get { return _isEnabledStart; }
            set
            {
                _isEnabledStart = value;
                OnPropertyChanged("IsEnabledStart");
            }
        }

        /// <summary>
        /// 字段：当前按钮是否可用
        /// </summary>
        private bool _isEnabledRead = true;

        /// <summary>
        /// 属性：当前按钮是否可用
        /// </summary>
        public bool IsEnabledRead
        {
            get { return _isEnabledRead; }
            set
            {
                _isEnabledRead = value;
                OnPropertyChanged("IsEnabledRead");
            }
        }

        /// <summary>
        /// 字段：当前按钮是否可用
        /// </summary>
        private bool _isEnabledSave = true;

        /// <summary>
        /// 属性：当前按钮是否可用
        /// </summary>
        public bool IsEnabledSave
        {
            get { return _isEnabledSave; }
            set
            {
                _isEnabledSave = value;
                OnPropertyChanged("IsEnabledSave");
            }
        }
    }
}
