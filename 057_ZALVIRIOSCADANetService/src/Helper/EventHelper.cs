using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.EventBus;

namespace ZALVIRIO.SCADA.NetService.Helper
{
    /// <summary>
    /// 网络服务事件：连接、断开
    /// </summary>
    public static class EventHelper
    {
        public const string ModuleName = "Net";

        /// <summary>
        /// Registers the events NetServiceChannel triggers when a service's link comes up or goes
        /// down; the event source is the service.
        /// </summary>
        public static void RegisterEvent()
        {
            var eventServer = ServerHostManager.GetServerHost().Project.EventManager.EventServer;
            foreach (var eventName in new[] { "Connected", "Disconnected" })
            {
                eventServer.Register(new EventInfo
                {
                    ModuleName = ModuleName,
                    EventName = eventName,
                    FilterType = "Common",
                    FilterDevType = "Common",
                    SourceType = new List<Type> { typeof(NetService) }
                });
            }
        }
    }
}
