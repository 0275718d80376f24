/*
 * Shared serializer settings: camelCase property names for transfer, and case-insensitive property
 * matching when reading.
 */
using System.Text.Json;

namespace APIProxy.Abstractions.Utils
{
    public class JsonSerializerOptionsHelper
    {
        public static readonly JsonSerializerOptions TransferOptions = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public static readonly JsonSerializerOptions CaseInsensitive = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true
        };
    }
}
