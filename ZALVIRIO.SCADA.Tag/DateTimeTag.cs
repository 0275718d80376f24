/*
 * Date-time tag; ConvertValue uses Convert.ToDateTime, which throws FormatException for text it
 * cannot parse.
 */
using System;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 时间变量
    /// </summary>
    public class DateTimeTag : ValueTag<DateTime>
    {
        protected override DateTime ConvertValue(object value)
        {
            return Convert.ToDateTime(value);
        }
    }
}
