/*
 * Reformats JSON as indented text, and XML through XDocument's default indented output. Malformed
 * input throws the parser's exception.
 */
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALVIRIO.SCADA.DataService.CommonAnalysis
{
    /// <summary>
    /// 格式文本的解析与排版；文本不合法时抛出异常
    /// </summary>
    public static class CommonAnalysis
    {
        public static string FormatJson(string text)
        {
            return JToken.Parse(text).ToString(Formatting.Indented);
        }

        public static string FormatXml(string text)
        {
            return XDocument.Parse(text).ToString();
        }
    }
}
