/*
 * Carries one variable's key, value, time and quality. The constructor sets only the key and
 * value, so TimeStamp starts at the default DateTime and QualityStamp at zero until they are
 * assigned.
 */
using System;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 变量值：变量全名（或对象属性的键）、值、时间戳与质量戳
    /// </summary>
    public class ValueItem
    {
        public ValueItem(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }

        public object Value { get; set; }

        public DateTime TimeStamp { get; set; }

        public ushort QualityStamp { get; set; }
    }
}
