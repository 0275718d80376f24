/*
 * Wraps Json.NET for serializing to and from strings and files. Every deserializing method uses
 * TypeNameHandling.Auto, so $type entries written by TransferObjectJsonSerialize with isTypeAware
 * restore the concrete member types, while JsonSerialize and JsonSerializeToFile write no type
 * names.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// JSON 序列化帮助类。类型感知方式写出的 $type 信息由 JsonDeserialize 读回。
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// One shared settings object, used for type-aware writing and for all reading.
        /// </summary>
        private static readonly JsonSerializerSettings TypeAware = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public static string JsonSerialize(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// With isTypeAware, members whose value type differs from the declared type carry
        /// their type name.
        /// </summary>
        public static string TransferObjectJsonSerialize(object obj, bool isTypeAware)
        {
            return isTypeAware ? JsonConvert.SerializeObject(obj, TypeAware) : JsonConvert.SerializeObject(obj);
        }

        public static T JsonDeserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, TypeAware);
        }

        public static object JsonDeserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type, TypeAware);
        }

        public static object JsonDeserializeFromFile(string path, Type type)
        {
            return JsonDeserializeFromFile(path, type, Encoding.UTF8);
        }

        /// <summary>
        /// File read errors propagate; the whole file is read into memory before parsing.
        /// </summary>
        public static object JsonDeserializeFromFile(string path, Type type, Encoding encoding)
        {
            return JsonDeserialize(File.ReadAllText(path, encoding), type);
        }

        public static void JsonSerializeToFile(object obj, string path, Encoding encoding)
        {
            // Writes without type names and replaces any existing file.
            File.WriteAllText(path, JsonSerialize(obj), encoding);
        }
    }
}
