/*
 * Keeps a per-instance list of value type names and turns a ValueEnum value into an array of its
 * name parts.
 */
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.VariableBrowser
{
    /// <summary>
    /// 值类型的字符串集合
    /// </summary>
    public class TypeEnum
    {
        public List<string> ValueType =
            new List<string>()
                {
                    "Long",
                    "Int32",
                    "Int16",
                    "SByte",
                    "ULong",
                    "Uint32",
                    "Uint16",
                    "Byte",
                    "String",
                    "Datetime",
                    "Double",
                    "Float",
                    "Boolean",
                    "Dynamic"
                };

        /// <summary>
        /// 值类型
        /// </summary>
        public string[] GetTypeText(ValueEnum enumCollection)
        {
            // Round-trips the value through its own text, ignoring case, which yields the same
            // enum value.
            ValueEnum wvalue = (ValueEnum)Enum.Parse(typeof(ValueEnum), enumCollection.ToString(), true);
            // For a combined flags value, ToString joins names with ", ", so removing spaces and
            // splitting on commas gives one name per element; a single value gives one element.
            return wvalue.ToString().Replace(" ", "").Split(',');
        }
    }
}
