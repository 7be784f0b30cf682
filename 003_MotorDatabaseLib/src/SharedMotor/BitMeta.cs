/*
 * Declares a data-contract Meta subclass whose constructor records its runtime type and that
 * type's name.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class BitMeta : Meta
    {
        public BitMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }

    }

}
