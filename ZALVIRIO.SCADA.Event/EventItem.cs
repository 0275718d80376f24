using System;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Event.Model;

namespace ZALVIRIO.SCADA.Event
{
    /// <summary>
    /// 事件条目：监听总线上的一个事件（模块名 + 事件名），按参数过滤后以自身的级别发生
    /// </summary>
    public class EventItem : BaseObject
    {
        /// <summary>
        /// 事件源，空或 "Localhost" 为本机
        /// </summary>
        public string EventSource { get; set; }

        public string ModuleName { get; set; }

        public string EventName { get; set; }

        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public BaseEventArgsFilter EventFilter { get; set; }

        public AlarmLevel Level { get; set; }

        /// <summary>
        /// 事件发生
        /// </summary>
        public event EventHandler<EventRecord> Triggered;

        /// <summary>
        /// Called with the data of the bus event; refused (false) when the filter does not take
        /// the object that raised it.
        /// </summary>
        public bool Trigger(object eventArg)
        {
            var arg = eventArg as EventArg;
            if (EventFilter is EventArgsFilter filter && !filter.IsMatch(arg?.FullName))
            {
                return false;
            }
            var record = new EventRecord
            {
                Time = DateTime.Now,
                Name = Name,
                FullName = FullName,
                EventSource = EventSource,
                ModuleName = ModuleName,
                EventName = EventName,
                Level = Level,
                Description = Description,
                Source = arg?.FullName,
                Data = (eventArg as CustomEnventArg)?.ObjData
            };
            Triggered?.Invoke(this, record);
            return true;
        }
    }
}
