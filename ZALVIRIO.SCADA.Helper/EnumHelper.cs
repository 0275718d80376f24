using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.Helper
{
    /// <summary>
    /// 枚举与下拉表的转换
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// One entry a member: the key is the member's number in TKey, or its name when TKey is
        /// string; the value is its description, else its name. Entries go into dic when given.
        /// </summary>
        public static Dictionary<TKey, TValue> ConvertEnumToDictionary<TEnum, TKey, TValue>(Dictionary<TKey, TValue> dic = null) where TEnum : struct, Enum
        {
            dic = dic ?? new Dictionary<TKey, TValue>();
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                object key = typeof(TKey) == typeof(string) ? value.ToString() : Convert.ChangeType(value, typeof(TKey));
                dic[(TKey)key] = (TValue)Convert.ChangeType(ToDescription(value), typeof(TValue));
            }
            return dic;
        }

        /// <summary>
        /// The member's [Description], else its name.
        /// </summary>
        public static string ToDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
    }
}
