/*
 * Read-only view of a bus that lists its registered events.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.EventBus.Interface
{
    /// <summary>
    /// 事件总线：列出已注册的事件
    /// </summary>
    public interface IEventBus
    {
        List<IEventInfo> GetEventInfos();
    }
}
