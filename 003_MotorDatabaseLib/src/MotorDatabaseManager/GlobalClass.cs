/*
 * Holds a single shared motor-library state, reached through g: a mode string and an observable
 * motor list that DeleteSelectedMotor removes entries from.
 */
using System.Collections.ObjectModel;

namespace MotorDatabaseLib.MotorDatabaseManager
{
    /*
    * 类 名：GlobalClass
    * 描 述：电机库全局状态 (当前模式, 电机列表)
    */
    public class GlobalClass
    {
        public static GlobalClass g { get; } = new GlobalClass();

        /// <summary>
        /// "EditMode" 时允许新建/删除电机, 其它为浏览模式
        /// </summary>
        public string CurrentMode { get; set; }

        public ObservableCollection<MotorMeta> Motors { get; } = new ObservableCollection<MotorMeta>();

        /// <summary>
        /// Returns true when mm was in Motors and has been removed. Otherwise it sets err and
        /// returns false. err is left untouched on success.
        /// </summary>
        public bool DeleteSelectedMotor(MotorMeta mm, ref string err)
        {
            if (!Motors.Remove(mm))
            {
                err = $"电机 {mm?.Name} 不在电机库中";
                return false;
            }
            return true;
        }
    }
}
