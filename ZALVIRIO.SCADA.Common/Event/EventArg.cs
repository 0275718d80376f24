using System;

namespace ZALVIRIO.SCADA.Common.Event
{
    /// <summary>
    /// 事件数据：FullName 为事件源对象
    /// </summary>
    public class EventArg
    {
        public string FullName { get; set; }
    }

    /// <summary>
    /// 带值类型的事件数据
    /// </summary>
    public class EventValueArg : EventArg
    {
        public string ValueType { get; set; }
    }

    /// <summary>
    /// 自定义事件数据
    /// </summary>
    public class CustomEnventArg : EventArg
    {
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// 触发时传入的 JSON 参数
        /// </summary>
        public string ObjData { get; set; }
    }
}
