/*
 * Holds the module and event names shared by the server and items. It registers one event-bus
 * event under them, with "Common" filters and group and item types as sources.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.EventBus.Interface;

using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.CustomEvent
{
    public class CustomEventHelper
    {
        public const string ModuleName = "CustomEvent";
        public const string EventTrigger = "EventTrigger";
        public static void RegisterEvent()
        {
            var info = new EventBus.EventInfo
            {
                ModuleName = ModuleName,
                EventName = EventTrigger,
                FilterType = "Common",
                FilterDevType = "Common",
                SourceType = new List<Type> { typeof(CustomEventGroup), typeof(CustomEventItem) }
            };
            // Needs the server host's project to be available; CustomEventServer.Init calls this
            // before any trigger can be routed.
            ServerHostManager.GetServerHost().Project.EventManager.EventServer.Register(info);
        }

    }
}
