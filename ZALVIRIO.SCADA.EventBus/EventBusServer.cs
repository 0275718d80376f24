/*
 * An in-process event bus keyed by "module.event". Register stores an event's description under
 * that key, and Subscribe adds handlers under the same key. Trigger calls those handlers only when
 * the key has been registered. Handlers may be subscribed before registration; they run once the
 * event is registered and then triggered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.EventBus.Interface;

namespace ZALVIRIO.SCADA.EventBus
{
    /// <summary>
    /// 工程内的事件服务，事件以 "模块名.事件名" 为键
    /// </summary>
    public class EventBusServer : IEventServer, IEventBus
    {
        private readonly ConcurrentDictionary<string, IEventInfo> _eventInfos = new ConcurrentDictionary<string, IEventInfo>();

        private readonly ConcurrentDictionary<string, List<Action<IEventInfo, object>>> _handlers = new ConcurrentDictionary<string, List<Action<IEventInfo, object>>>();

        private static string GetKey(IEventInfo eventInfo)
        {
            // For example, module "Alarm" with event "Raised" gives the key "Alarm.Raised".
            return eventInfo.ModuleName + "." + eventInfo.EventName;
        }

        public void Register(IEventInfo eventInfo)
        {
            // The indexer overwrites, so registering the same key again replaces the stored info.
            _eventInfos[GetKey(eventInfo)] = eventInfo;
        }

        public void Subscribe(IEventInfo eventInfo, Action<IEventInfo, object> handler)
        {
            // GetOrAdd gives one list per key. The list itself is a plain List, so adds and copies
            // lock on it.
            var handlers = _handlers.GetOrAdd(GetKey(eventInfo), _ => new List<Action<IEventInfo, object>>());
            lock (handlers)
            {
                handlers.Add(handler);
            }
        }

        public bool Trigger(IEventInfo eventInfo, object eventArg)
        {
            var key = GetKey(eventInfo);
            if (!_eventInfos.TryGetValue(key, out var registered))
            {
                return false;
            }
            if (_handlers.TryGetValue(key, out var handlers))
            {
                Action<IEventInfo, object>[] list;
                lock (handlers)
                {
                    // Copies under the lock and calls handlers outside it, so a handler can
                    // subscribe another without blocking. The new one runs from the next trigger.
                    list = handlers.ToArray();
                }
                foreach (var handler in list)
                {
                    // Handlers receive the registered info, not the one passed in, and run in
                    // subscription order on the caller's thread. An exception from one handler
                    // stops the rest.
                    handler(registered, eventArg);
                }
            }
            // True even when no handler is subscribed.
            return true;
        }

        public List<IEventInfo> GetEventInfos()
        {
            return _eventInfos.Values.ToList();
        }
    }
}
