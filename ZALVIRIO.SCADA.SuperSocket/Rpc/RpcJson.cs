/*
 * JSON encoding shared by RpcClient and RpcServer, always as UTF-8. The Newtonsoft settings add
 * $type where the declared and actual types differ, and keep date-like text as strings. ToObject
 * converts a token to a target type and, if the named $type cannot be used, retries with the plain
 * content.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALVIRIO.SCADA.SuperSocket.Rpc
{
    /// <summary>
    /// RPC 的 JSON 编码：声明类型与实际类型不同的值带 $type，两端都有该类型时按实际类型还原
    /// </summary>
    internal static class RpcJson
    {
        /// <summary>
        /// DateParseHandling.None keeps date-like strings as strings, so they reach ToObject
        /// unchanged and are converted by the target type.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            DateParseHandling = DateParseHandling.None
        };

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        internal static byte[] Serialize(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Settings));
        }

        internal static JObject Parse(byte[] datas)
        {
            return JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(datas), Settings);
        }

        internal static object ToObject(JToken token, Type type)
        {
            if (token == null)
            {
                return null;
            }
            try
            {
                // If this fails, the catch filter strips $type from the token and retries. Remove
                // returns false when there was no $type, so those errors still propagate; for
                // wrapped arrays the content sits under $values.
                return token.ToObject(type, Serializer);
            }
            catch (JsonSerializationException) when (token is JObject obj && obj.Remove("$type"))
            {
                // 发送方的类型在本端不存在（或不兼容）时按内容还原
                return (obj["$values"] ?? obj).ToObject(type, Serializer);
            }
        }
    }
}
