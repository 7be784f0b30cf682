/*
 * View model for the data-tracking window. It exposes the list of trace configurations, the
 * currently selected configuration, the list of sample-count choices and the visibility of the
 * left configuration panel, each raising a change notification when replaced. The constructor
 * fills the sample-count list with four fixed entries, so a bound selector has choices as soon as
 * the view model exists.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace DriveMaster.Src.DataTrace
{
    public class WinDataTrackingViewModel : ViewModelBase
    {
        /// <summary>
        /// 字段：DataTrace配置数组
        /// </summary>
        private ObservableCollection<DataTraceConfig> _ConfigCollection = new ObservableCollection<DataTraceConfig>();

        /// <summary>
        /// 属性：DataTrace配置数组
        /// </summary>
        public ObservableCollection<DataTraceConfig> ConfigCollection
        {
            get { return _ConfigCollection; }
            set
            {
                _ConfigCollection = value;
                // Replacing the collection notifies bindings of the new instance; items added to
                // or removed from the existing collection are reported by ObservableCollection
                // itself, without going through this setter.
                this.OnPropertyChanged("ConfigCollection");
            }
        }

        /// <summary>
        /// 字段：当前选中的配置指针
        /// </summary>
        private DataTraceConfig _CurrentSelectedConfig = new DataTraceConfig(true);

        /// <summary>
        /// 属性：当前选中的配置指针
        /// </summary>
        public DataTraceConfig CurrentSelectedConfig
        {
            get { return _CurrentSelectedConfig; }
            set
            {
                // The selected configuration starts as a fresh DataTraceConfig built with true
                // rather than null, so bindings to its members have an object before any selection
                // is made.
                _CurrentSelectedConfig = value;
                OnPropertyChanged("CurrentSelectedConfig");
            }
        }

        /// <summary>
        /// 字段：采样点数数组
        /// </summary>
        private ObservableCollection<SampleDot> _lstSampleDotItem = new ObservableCollection<SampleDot>();

        /// <summary>
        /// 属性：采样点数数组
        /// </summary>
        public ObservableCollection<SampleDot> lstSampleDotItem
        {
            get { return _lstSampleDotItem; }
            set
            {
                _lstSampleDotItem = value;
                OnPropertyChanged("lstSampleDotItem");
            }
        }

        /// <summary>
        /// 字段：左侧配置窗口是否可见
        /// </summary>
        private Visibility _IsVisibleLeftPanel = Visibility.Visible;

        /// <summary>
        /// 属性：左侧配置窗口是否可见
        /// </summary>
        public Visibility IsVisibleLeftPanel
        {
            get { return _IsVisibleLeftPanel; }
            set
            {
                _IsVisibleLeftPanel = value;
                OnPropertyChanged("IsVisibleLeftPanel");
            }
        }

        /// <summary>
        ///  构造函数
        /// </summary>
        public WinDataTrackingViewModel()
        {
            // The four entries double each time, 1024, 2048, 4096 and 8192, and are stored as
            // strings for display; all start enabled, and the order they are added here is the
            // order the list shows.
            SampleDot firstSampleNum = new SampleDot();
            firstSampleNum.SampleDotNum = "1024";
            firstSampleNum.IsEnabled = true;
            lstSampleDotItem.Add(firstSampleNum);

            SampleDot secondSampleNum = new SampleDot();
            secondSampleNum.SampleDotNum = "2048";
            secondSampleNum.IsEnabled = true;
            lstSampleDotItem.Add(secondSampleNum);

            SampleDot thirdSampleNum = new SampleDot();
            thirdSampleNum.SampleDotNum = "4096";
            thirdSampleNum.IsEnabled = true;
            lstSampleDotItem.Add(thirdSampleNum);

            SampleDot fourthSampleNum = new SampleDot();
            fourthSampleNum.SampleDotNum = "8192";
            fourthSampleNum.IsEnabled = true;
            lstSampleDotItem.Add(fourthSampleNum);
        }
    }
}
