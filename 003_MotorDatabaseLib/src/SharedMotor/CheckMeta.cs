/*
 * Declares a data-contract Meta subclass whose constructor stores its runtime type and that type's
 * name.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class CheckMeta : Meta
    {
        public CheckMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }
    }

}
