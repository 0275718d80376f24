/*
 * Static helpers that copy object data in three ways. The first is a reflection mapper that copies
 * same-named, same-typed properties into a new instance of another type. The second is a
 * BinaryFormatter round trip through a Base64 string, and the third is a deep clone made by
 * serializing to JSON and reading it back as the object's runtime type. The methods share no state
 * and can be called in any order.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.TaskScheduler.Helper
{
    public class ClassClone
    {
        /// <summary>
        /// to 映射 from 
        /// </summary>
        /// <param name="S">from</param>
        /// <returns></returns>
        public static D Mapper<D, S>(S s)
        {
            // D needs a public parameterless constructor, or CreateInstance throws here. This call
            // is outside the try, so that exception reaches the caller.
            D d = Activator.CreateInstance<D>();

            try
            {
                // GetType gives the runtime type, so properties of a derived source class are
                // matched too. A null s throws here, and the outer catch then returns d with
                // default values.
                Type Stype = s.GetType();
                Type Dtype = typeof(D);

                var arrSProperty = Stype.GetProperties();

                foreach (var propertyS in arrSProperty)
                {
                    // The destination property list is fetched again for every source property, so
                    // n source and m destination properties cost n×m comparisons.
                    var arrDProperty = Dtype.GetProperties();
                    foreach (var propertyD in arrDProperty)
                    {
                        if (propertyD.Name != "Error" && propertyD.Name != "Item")
                        {
                            // Name and exact type must both match, so a source int LotNo is not
                            // copied into a destination int? LotNo. Destination properties named
                            // Error or Item are never written.
                            if (propertyD.Name == propertyS.Name && propertyD.PropertyType == propertyS.PropertyType)
                            {
                                // A failing getter or setter, such as a read-only destination
                                // property, skips only that property, and the rest are still
                                // copied.
                                try
                                {
                                    propertyD.SetValue(d, propertyS.GetValue(s, null), null);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // The new instance is returned even if copying stopped early, so it may be only partly
            // filled.
            return d;
        }
        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static string Serializable(object target)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, target);
                // The stream bytes are Base64-encoded so the result can travel as text, and
                // Derializable reverses this.
                return Convert.ToBase64String(stream.ToArray());
            }
        }
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T Derializable<T>(string target)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(target)))
            {
                // Bad Base64 throws FormatException from FromBase64String, and the cast throws
                // InvalidCastException if the decoded object is not a T.
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>
        /// 深度复制
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public static T DeepClone<T>(T t)
        {
            //把对象进行Json序列化，然后再反序列化（按对象的实际类型），此时反回来的对象就不是同一个对象了
            return (T)JsonHelper.JsonDeserialize(JsonHelper.TransferObjectJsonSerialize(t, true), t.GetType());
        }
    }
}
