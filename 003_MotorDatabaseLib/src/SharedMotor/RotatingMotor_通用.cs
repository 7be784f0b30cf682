/*
 * Wraps one drive-parameter object for a rotating motor; replacing it reports the change under the
 * name 驱动器参数.
 */
namespace MotorDatabaseLib.SharedMotor
{
    /// <summary>
    /// 通用型驱动器的旋转电机映射项: 其驱动器参数对象的属性是参数或 RegGroup 分组
    /// </summary>
    public class RotatingMotor_通用 : ViewModelBase
    {
        private object _驱动器参数;
        public object 驱动器参数
        {
            get
            {
                return _驱动器参数;
            }

            set
            {
                _驱动器参数 = value;
                OnPropertyChanged("驱动器参数");
            }
        }
    }

}
