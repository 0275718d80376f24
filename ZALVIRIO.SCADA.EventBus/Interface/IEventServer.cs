using System;

namespace ZALVIRIO.SCADA.EventBus.Interface
{
    /// <summary>
    /// 事件服务：注册、订阅并触发事件
    /// </summary>
    public interface IEventServer
    {
        /// <summary>
        /// Registers the event under its module and event name; a second registration replaces the first.
        /// </summary>
        void Register(IEventInfo eventInfo);

        /// <summary>
        /// Adds a handler for the event with the same module and event name.
        /// </summary>
        void Subscribe(IEventInfo eventInfo, Action<IEventInfo, object> handler);

        /// <summary>
        /// Runs the handlers of a registered event with the event data; an event that was never
        /// registered is refused and returns false.
        /// </summary>
        bool Trigger(IEventInfo eventInfo, object eventArg);
    }
}
