/*
 * Turns a format string into text by replacing variables, written between two symbols, with values
 * from a lookup the caller supplies. BaseFormat scans the text and splits each variable at the
 * key-value symbol into a path and a name before calling the lookup. XmlFormat also escapes each
 * value it writes. JsonFormat first parses the format as JSON, so a string that is wholly one
 * variable keeps the value's number or boolean type. FormatJsonConverter picks the class to build
 * from the FormatType field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.DataService.Templates
{
    /// <summary>
    /// 数据格式类型
    /// </summary>
    public enum FormatType
    {
        Custom,
        Json,
        Xml
    }

    /// <summary>
    /// 消息（或主题）格式：以变量标识符括起的变量，如 $Value$、$Tag.T1#Value$（路径#属性）
    /// </summary>
    [JsonConverter(typeof(FormatJsonConverter))]
    public interface IFormat
    {
        FormatType FormatType { get; set; }

        string Format { get; set; }

        char VariableSymbol { get; set; }

        char KeyValueSymbol { get; set; }

        char MessageSplitSymbol { get; set; }

        /// <summary>
        /// The format with each variable replaced by the value getValue gives for it: (null, name)
        /// for "$name$", (path, property) for "$path#property$". A variable that gets null stays as
        /// written.
        /// </summary>
        string Fill(Func<string, string, object> getValue);
    }

    /// <summary>
    /// 格式基类：文本中的变量按文本替换
    /// </summary>
    public abstract class BaseFormat : IFormat
    {
        public abstract FormatType FormatType { get; set; }

        public string Format { get; set; }

        /// <summary>
        /// The same character both opens and closes a variable.
        /// </summary>
        public char VariableSymbol { get; set; } = '$';

        public char KeyValueSymbol { get; set; } = '#';

        public char MessageSplitSymbol { get; set; }

        public virtual string Fill(Func<string, string, object> getValue)
        {
            return Replace(Format, getValue, ToText);
        }

        /// <summary>
        /// Times use a fixed millisecond pattern and other values use invariant-culture text, so
        /// the output does not depend on the machine's culture.
        /// </summary>
        protected virtual string ToText(object value)
        {
            return value is DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss.fff") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        protected object GetValue(string variable, Func<string, string, object> getValue)
        {
            // Only the first key-value symbol splits the variable. "Tag.T1#Value" gives path
            // "Tag.T1" and name "Value", while "a#b#c" gives path "a" and name "b#c".
            var split = variable.IndexOf(KeyValueSymbol);
            return split < 0 ? getValue(null, variable) : getValue(variable.Substring(0, split), variable.Substring(split + 1));
        }

        /// <summary>
        /// Replaces "$name$" pieces of text; an unmatched symbol is kept.
        /// </summary>
        protected string Replace(string text, Func<string, string, object> getValue, Func<object, string> toText)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var result = new StringBuilder();
            var start = 0;
            while (start < text.Length)
            {
                var open = text.IndexOf(VariableSymbol, start);
                var close = open < 0 ? -1 : text.IndexOf(VariableSymbol, open + 1);
                if (close < 0)
                {
                    result.Append(text, start, text.Length - start);
                    break;
                }
                result.Append(text, start, open - start);
                // Two adjacent symbols ("$$") give an empty name. It is treated like an unknown
                // variable, and the lookup is not called.
                var value = close > open + 1 ? GetValue(text.Substring(open + 1, close - open - 1), getValue) : null;
                if (value == null)
                {
                    // Not a variable: keep the first symbol and look again from the second.
                    result.Append(VariableSymbol);
                    // Example: for "a$b$Value$" where b is unknown, "a$" is written and scanning
                    // restarts at "b$Value$". The scan then fills "$Value$", giving "a$b" followed
                    // by the value.
                    start = open + 1;
                    continue;
                }
                result.Append(toText(value));
                start = close + 1;
            }
            return result.ToString();
        }
    }

    public class CustomFormat : BaseFormat
    {
        public CustomFormat()
        {
            MessageSplitSymbol = ',';
            Format = "$Value$";
        }

        public override FormatType FormatType { get; set; } = FormatType.Custom;
    }

    /// <summary>
    /// JSON 格式：值为单个变量的字符串按变量值的类型写出（数值、布尔），其余文本按文本替换
    /// </summary>
    public class JsonFormat : BaseFormat
    {
        public JsonFormat()
        {
            // Each variable in the default format sits in its own quoted string, so the Fill
            // override below can replace it with a typed value.
            Format = "{\"name\":\"$Key$\",\"value\":\"$Value$\",\"quality\":\"$QualityStamp$\",\"time\":\"$TimeStamp$\"}";
        }

        public override FormatType FormatType { get; set; } = FormatType.Json;

        public override string Fill(Func<string, string, object> getValue)
        {
            JToken root;
            try
            {
                root = JToken.Parse(Format);
            }
            catch (JsonReaderException)
            {
                // A format that is not valid JSON falls back to plain text replacement.
                return base.Fill(getValue);
            }
            // A format that is a single JSON value has no container, so the root itself is the
            // only candidate.
            var tokens = root is JContainer container ? container.DescendantsAndSelf() : new[] { root };
            foreach (var token in tokens.OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            {
                var text = (string)token.Value;
                // A string counts as one whole variable when it is longer than two characters,
                // starts with the symbol and has its next symbol as the last character. "$Value$"
                // qualifies; "$a$ $b$" does not and is filled as text.
                var value = text.Length > 2 && text[0] == VariableSymbol && text.IndexOf(VariableSymbol, 1) == text.Length - 1
                    ? GetValue(text.Substring(1, text.Length - 2), getValue) : null;
                // Example: "$Value$" becomes the number 12.5 for a value of 12.5, or the boolean
                // true for true. A DateTime stays a string in the fixed pattern. A null value, or
                // a string that is not wholly one variable, gets text replacement instead.
                var replacement = value == null ? new JValue(Replace(text, getValue, ToText)) : value is DateTime ? new JValue(ToText(value)) : JToken.FromObject(value);
                // A root token has no parent and cannot be replaced in place, so its replacement
                // is returned directly.
                if (token == root)
                {
                    return replacement.ToString(Formatting.None);
                }
                token.Replace(replacement);
            }
            return root.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// XML 格式：变量值按 XML 转义后写入
    /// </summary>
    public class XmlFormat : BaseFormat
    {
        public XmlFormat()
        {
            Format = "<Data><Name>$Key$</Name><Value>$Value$</Value><Quality>$QualityStamp$</Quality><Time>$TimeStamp$</Time></Data>";
        }

        public override FormatType FormatType { get; set; } = FormatType.Xml;

        protected override string ToText(object value)
        {
            // Escapes &, <, >, quotes and apostrophes in each value. The text of the format itself
            // is left as written.
            return SecurityElement.Escape(base.ToText(value));
        }
    }

    /// <summary>
    /// 按 FormatType 创建格式对象
    /// </summary>
    public class FormatJsonConverter : BaseJsonConverter<IFormat>
    {
        public override IFormat CreateObject(JObject jObject, Type objectType)
        {
            var type = jObject["FormatType"];
            // FormatType may be a name such as "Json" or a number. A missing field gives Custom,
            // and so does any value other than Xml or Json.
            var formatType = type == null ? FormatType.Custom : type.Type == JTokenType.String ? Enum.Parse<FormatType>((string)type) : (FormatType)(int)type;
            switch (formatType)
            {
                case FormatType.Xml:
                    return new XmlFormat();
                case FormatType.Json:
                    return new JsonFormat();
                default:
                    return new CustomFormat();
            }
        }
    }
}
