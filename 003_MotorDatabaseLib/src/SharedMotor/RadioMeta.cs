/*
 * Declares a ByteMeta subclass whose constructor re-records the runtime type and name after
 * ByteMeta's constructor does.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class RadioMeta : ByteMeta
    {

        public RadioMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }

    }

}
