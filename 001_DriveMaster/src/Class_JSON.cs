/*
 * Converts objects to and from JSON text using DataContractJsonSerializer over UTF-8 byte streams.
 * It can also deserialize JSON and copy the resulting values onto an existing object by
 * reflection. Each method catches any exception, writes its message to the debug output and
 * returns a fallback instead of throwing: an empty string, default(T) or false.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DriveMaster
{
    public class Class_JSON
    {
        //JSON 序列化
        public static string ObjectToJson<T>(T obj)
        {
            // Stays empty if serialization throws, so the caller receives "" rather than an
            // exception.
            string jsonString = string.Empty;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream())
                {
                    serializer.WriteObject(ms, obj);
                    ms.Position = 0;
                    // ToArray copies the stream's whole contents regardless of Position, and the
                    // bytes are decoded as UTF-8.
                    jsonString = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return jsonString;
        }

        //JSON 反序列化
        public static T JsonToObject<T>(string jsonText)
        {
            // default(T) is null for reference types and zero for value types, and it is what the
            // caller receives whenever parsing fails.
            T ret = default(T);
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                // The text is encoded to UTF-8 bytes so the serializer reads it back with the same
                // encoding ObjectToJson produced.
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonText));
                ret = (T)serializer.ReadObject(ms);
                ms.Dispose();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return ret;
        }

        /// <summary>
         /// 复制对象值（通过反射自动匹配属性）
         /// 目标对象和原始对象的类结构要相同
        /// </summary>
        /// <param name="objDes">目标对象</param>
        /// <param name="jsonText">源对象-JSON</param>
        /// <returns></returns>
        public static bool CopyJsonValue(object objDes, string jsonText)
        {
            //复制值
            try
            {
                // Deserializes into a fresh instance of objDes's runtime type and then copies its
                // members across, so objDes keeps its identity and references held elsewhere still
                // see the new values.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(objDes.GetType());
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonText));
                object obj = serializer.ReadObject(ms);
                //先匹配类变量并赋值
                foreach (var fd in obj.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                {
                    fd.SetValue(objDes, fd.GetValue(obj));
                }
                //再匹配属性并赋值
                // 获取属性信息
                System.Reflection.PropertyInfo[] ps = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.SetProperty);
                foreach (System.Reflection.PropertyInfo item in ps)
                {
                    // Read-only properties are skipped because SetValue would throw on them.
                    if (item.CanWrite)
                    {
                        item.SetValue(objDes, item.GetValue(obj, null));
                    }
                }
                ms.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }

    }
}
