/*
 * Holds a titled group of drive parameters for a generic drive. AreaTitle names the group and
 * Childs lists its items, while derived classes add the group's parameters as further properties.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// 通用型驱动器参数分组: 标题和子项; 派生类的其余属性是组内参数
    /// </summary>
    public class RegGroup : ViewModelBase
    {
        private string _AreaTitle;
        public string AreaTitle
        {
            get
            {
                return _AreaTitle;
            }

            set
            {
                _AreaTitle = value;
                OnPropertyChanged("AreaTitle");
            }
        }

        /// <summary>
        /// Childs starts empty, not null. Replacing the list is announced; adding to it is not.
        /// </summary>
        private ObservableCollection<Meta> _Childs = new ObservableCollection<Meta>();
        public ObservableCollection<Meta> Childs
        {
            get
            {
                return _Childs;
            }

            set
            {
                _Childs = value;
                OnPropertyChanged("Childs");
            }
        }
    }

}
