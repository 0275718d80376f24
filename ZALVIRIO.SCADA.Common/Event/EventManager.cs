/*
 * Creates one EventBusServer and exposes it both as the event server and as the event bus, so both
 * properties return the same object.
 */
using ZALVIRIO.SCADA.EventBus.Interface;

namespace ZALVIRIO.SCADA.Common.Event
{
    /// <summary>
    /// 工程的事件管理：事件服务与事件总线为同一个实例
    /// </summary>
    public class EventManager
    {
        public EventManager()
        {
            var server = new ZALVIRIO.SCADA.EventBus.EventBusServer();
            EventServer = server;
            EventBus = server;
        }

        public IEventServer EventServer { get; }

        public IEventBus EventBus { get; }
    }
}
