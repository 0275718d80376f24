/*
 * Turns one received text into tag values: Parse builds a lookup from register to value for the
 * named format, and Update asks that lookup for each tag's register. A null answer, an empty
 * register or a value the tag rejects sets the tag Bad; any other answer is written with Good
 * quality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.EAP
{
    /// <summary>
    /// EAP 报文（日志文件、Socket、Web API、Web Service 收到的文本）按内容格式取值到变量。变量寄存器：
    /// Json 为路径（如 data.temp、items[0].id），Xml 为元素名或以 / 分隔的元素路径（如 Status/Temp），
    /// Csv 为列标题（取最后一行），Ini 为键或 节.键。报文中找不到或换不成变量类型的变量为 Bad
    /// </summary>
    public static class EAPContent
    {
        public static void Update(IEnumerable<IIOTag> tags, string contentType, string text)
        {
            // Parsing runs once, before the loop, so text that fails to parse or an unknown
            // contentType throws out of Update and no tag is touched.
            var find = Parse(contentType, text);
            foreach (var tag in tags)
            {
                var value = string.IsNullOrEmpty(tag.Address?.Register) ? null : find(tag.Address.Register);
                try
                {
                    if (value == null)
                    {
                        tag.UpdateQuality((ushort)DataQuality.Bad);
                    }
                    else
                    {
                        tag.UpdateValue(value, (ushort)DataQuality.Good);
                    }
                }
                catch (Exception)
                {
                    // Reached when UpdateValue throws, for instance when the text cannot become
                    // the tag's data type; only this tag turns Bad.
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
            }
        }

        private static Func<string, object> Parse(string contentType, string text)
        {
            switch (contentType)
            {
                case "Json":
                    var json = JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    // Dates stay as strings; a path ending on an object or array is not a JValue,
                    // so the answer is null.
                    return register => (json.SelectToken(register) as JValue)?.Value;
                case "Xml":
                    var xml = XDocument.Parse(text);
                    return register =>
                    {
                        var names = register.Split('/', StringSplitOptions.RemoveEmptyEntries);
                        // For Status/Temp an element matches when it is Temp and its parent is
                        // Status; the first match in document order wins, and Value joins all text
                        // inside it.
                        return xml.Descendants().FirstOrDefault(e => e.AncestorsAndSelf().Take(names.Length).Select(a => a.Name.LocalName).Reverse().SequenceEqual(names))?.Value;
                    };
                case "Csv":
                    // Splitting on '\n' with TrimEntries also strips '\r' and drops blank lines,
                    // so rows[0] is the header and rows[^1] the last data row.
                    var rows = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    var header = rows[0].Split(',', StringSplitOptions.TrimEntries);
                    var last = rows[^1].Split(',', StringSplitOptions.TrimEntries);
                    return register =>
                    {
                        var column = Array.IndexOf(header, register);
                        // With only a header row there is no value. Example: lines a,b then 1,2
                        // then 3,4 with register b give 4.
                        return rows.Length > 1 && column >= 0 && column < last.Length ? last[column] : null;
                    };
                case "Ini":
                    var ini = new Dictionary<string, string>();
                    string section = null;
                    foreach (var line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        var at = line.IndexOf('=');
                        if (line.StartsWith('[') && line.EndsWith(']'))
                        {
                            section = line[1..^1].Trim();
                        }
                        else if (at > 0)
                        {
                            ini.TryAdd(line[..at].Trim(), line[(at + 1)..].Trim());
                            // Keys are stored bare with the first occurrence kept, and as
                            // section.key with the last kept; keys before any section are stored
                            // as .key because section is still null.
                            ini[section + "." + line[..at].Trim()] = line[(at + 1)..].Trim();
                        }
                    }
                    return register => ini.TryGetValue(register, out var value) ? value : null;
                default:
                    throw new NotSupportedException("内容格式 " + contentType);
            }
        }
    }
}
