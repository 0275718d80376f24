/*
 * Newtonsoft.Json converter for reading any type assignable to T. It loads the JSON object, lets
 * CreateObject choose the instance, and then fills that instance's properties from the same JSON.
 * Writing falls back to the serializer's default handling because CanWrite is false.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALVIRIO.SCADA.Common.Repository
{
    /// <summary>
    /// 读取时按 JSON 内容创建具体对象再填充属性；写出按默认方式
    /// </summary>
    public class BaseJsonConverter<T> : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // The object is buffered as a JObject so that CreateObject can inspect it and Populate
            // can then read it a second time.
            var jObject = JObject.Load(reader);
            var target = CreateObject(jObject, objectType);
            // When CreateObject gives null, as it does here for an interface or abstract type, the
            // JSON is dropped and null is returned.
            if (target != null)
            {
                serializer.Populate(jObject.CreateReader(), target);
            }
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The serializer does not call this, because CanWrite is false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates the requested type when it is concrete; an interface or abstract type gives
        /// null.
        /// </summary>
        public virtual T CreateObject(JObject jObject, Type objectType)
        {
            // CreateObject is virtual, so a subclass can pick a concrete type from jObject instead
            // of failing on these types.
            if (objectType.IsInterface || objectType.IsAbstract)
            {
                return default(T);
            }
            return (T)Activator.CreateInstance(objectType);
        }
    }
}
