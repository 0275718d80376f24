/*
 * Boolean tag; ConvertValue maps incoming objects with Convert.ToBoolean, so the text "True"
 * becomes true.
 */
using System;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 布尔变量
    /// </summary>
    public class BoolTag : ValueTag<bool>
    {
        protected override bool ConvertValue(object value)
        {
            return Convert.ToBoolean(value);
        }
    }
}
