using System;
using ZALVIRIO.SCADA.Alarm.Interface;

namespace ZALVIRIO.SCADA.Event.Model
{
    /// <summary>
    /// 一次事件发生的记录：由事件条目在其总线事件触发时生成
    /// </summary>
    public class EventRecord
    {
        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// 事件条目名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 事件条目全路径
        /// </summary>
        public string FullName { get; set; }

        public string EventSource { get; set; }

        public string ModuleName { get; set; }

        public string EventName { get; set; }

        public AlarmLevel Level { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// 触发事件的对象全路径（事件数据的 FullName）
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 事件数据所带的参数（自定义事件的 ObjData）
        /// </summary>
        public string Data { get; set; }
    }
}
