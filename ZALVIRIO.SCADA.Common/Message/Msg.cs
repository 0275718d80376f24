/*
 * Each message names its object by FullName; ValueMsg adds only the new value, while PropertyMsg
 * also names the changed property.
 */
namespace ZALVIRIO.SCADA.Common.Message
{
    /// <summary>
    /// 订阅消息：对象全名及其变化
    /// </summary>
    public class Msg
    {
        public string FullName { get; set; }
    }

    /// <summary>
    /// 变量值变化
    /// </summary>
    public class ValueMsg : Msg
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// 对象属性变化
    /// </summary>
    public class PropertyMsg : Msg
    {
        public string PropertyName { get; set; }

        public object Value { get; set; }
    }
}
