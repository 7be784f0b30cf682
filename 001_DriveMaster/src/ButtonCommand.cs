/*
 * Holds the display state of one command button for data binding. Content, Visibility, IsEnabled
 * and IsChecked raise OnPropertyChanged on every set. TypeControl, Name, Tag and Tip are plain
 * values that are picked up only when the binding reads them.
 */
using System.Windows;

namespace DriveMaster
{
    /// <summary>
    /// 常用命令按钮
    /// </summary>
    public class ButtonCommand : ViewModelBase
    {
        /// <summary>
        /// Starts as "button". Its setter raises no change notification, so a later value shows
        /// only when the binding reads the property again.
        /// </summary>
        private string _TypeControl = "button";
        /// <summary>
        /// 按钮类型
        /// </summary>
        public string TypeControl
        {
            get { return _TypeControl; }
            set
            {
                _TypeControl = value;
            }
        }
        private bool _IsChecked = false;

        public bool IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; OnPropertyChanged("IsChecked"); }
        }


        public string Name { get; set; }
        private string _Content;

        public string Content
        {
            get { return _Content; }
            set { _Content = value; OnPropertyChanged("Content"); }
        }
        public object Tag { get; set; }
        private Visibility _Visibility = Visibility.Visible;

        public Visibility Visibility
        {
            get { return _Visibility; }
            set { _Visibility = value; OnPropertyChanged("Visibility"); }
        }

        private bool _IsEnabled = true;

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }

        public object Tip { get; set; }

    }
}
