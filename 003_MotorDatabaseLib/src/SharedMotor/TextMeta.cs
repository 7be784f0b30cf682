/*
 * Declares a data-contract Meta subclass that stores its runtime type and name; ByteMeta.Clone
 * copies children of this exact type.
 */
namespace MotorDatabaseLib.SharedMotor
{
    using System.Linq.Expressions;
    using Newtonsoft.Json;
    using System.Runtime.Serialization;

    [DataContract]
    public class TextMeta : Meta
    {
        public TextMeta()
        {
            ThisType = GetType();
            ThisTypeName = GetType().Name;
        }
    }

}
