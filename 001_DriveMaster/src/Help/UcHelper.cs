using System.Reflection;
using MotorDatabaseLib.SharedMotor;

namespace DriveMaster.Help
{
    /// <summary>
    /// 电机配置映射表的辅助方法
    /// </summary>
    public static class UcHelper
    {
        /// <summary>
        /// 映射表中驱动器参数类的一个属性作为参数项: 属性名即参数名
        /// </summary>
        public static Meta GetPropertiesAsMeta(PropertyInfo property)
        {
            return new TextMeta
            {
                VarName = property.Name,
                Alias = property.Name,
                AliasName = property.Name,
                DisplayName = property.Name,
            };
        }
    }
}
