/*
 * String tag; ConvertValue turns any incoming object into its text form with Convert.ToString.
 */
using System;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 字符串变量
    /// </summary>
    public class StringTag : ValueTag<string>
    {
        protected override string ConvertValue(object value)
        {
            return Convert.ToString(value);
        }
    }
}
