/*
 * Plain settable implementation of the event description used to register, subscribe to and list
 * bus events; SourceType starts as null.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.EventBus.Interface;

namespace ZALVIRIO.SCADA.EventBus
{
    /// <summary>
    /// 事件信息
    /// </summary>
    public class EventInfo : IEventInfo
    {
        public string ModuleName { get; set; }

        public string EventName { get; set; }

        public string DisplayModuleName { get; set; }

        public string EventSource { get; set; }

        public string FilterType { get; set; }

        public string FilterDevType { get; set; }

        public List<Type> SourceType { get; set; }
    }
}
