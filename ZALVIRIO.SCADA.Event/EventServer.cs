/*
 * Runs the event module. It loads the tree of event groups from a JSON file, and Init connects
 * every item in the tree both to the project's event bus and to this server's EventTriggered
 * event. Bus callbacks reach an item only while IsRunning is true. Load must come before Init for
 * the loaded items to be subscribed, and Init before Start for events to flow. Stop mutes
 * forwarding without unsubscribing anything.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.Event.Model;

namespace ZALVIRIO.SCADA.Event
{
    /// <summary>
    /// 事件服务：每个事件条目订阅工程事件总线上的事件，运行时条目发生即转发给订阅者（通知等）
    /// </summary>
    public class EventServer : Runner
    {
        public override string ClassType
        {
            get { return typeof(EventServer).FullName + "," + typeof(EventServer).Assembly.ManifestModule.Name; }
            set { }
        }

        private EventGroup _rootGroup;

        /// <summary>
        /// 根节点，工程对象表中名为 "Event"
        /// </summary>
        [Script(ScriptType = ScriptType.Property, VisibleLevel = VisibleLevel.Over)]
        public EventGroup RootGroup
        {
            // Built on first read with the "Event" name. If Load assigns null, the next read
            // builds a fresh, empty root.
            get { return _rootGroup ?? (_rootGroup = new EventGroup { Name = EventGroup.EventResName }); }
            set { _rootGroup = value; }
        }

        /// <summary>
        /// 任一事件条目发生
        /// </summary>
        public event EventHandler<EventRecord> EventTriggered;

        public EventServer()
        {
            Name = "EventServer";
        }

        /// <summary>
        /// Subscribes every item to its bus event (module and event name); an item only forwards
        /// while the server runs.
        /// </summary>
        public override bool Init()
        {
            // Items are wired up, but the server reports disconnected until Start sets Running.
            Status = ControllerStatus.ControllerDisconnected;
            var eventServer = ServerHostManager.GetServerHost().Project.EventManager.EventServer;
            foreach (var item in RootGroup.AllItems())
            {
                var eventItem = item;
                // Re-raises each item's record as this server's event, with the server as the
                // sender.
                eventItem.Triggered += (s, record) => EventTriggered?.Invoke(this, record);
                eventServer.Subscribe(new EventBus.EventInfo { ModuleName = eventItem.ModuleName, EventName = eventItem.EventName },
                    (info, arg) =>
                    {
                        if (IsRunning)
                        {
                            // The item applies its own filter; an event it refuses (false) is
                            // dropped without notice.
                            eventItem.Trigger(arg);
                        }
                    });
            }
            return true;
        }

        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(EventGroup));
            // Replaces the whole tree. Only items present when Init runs get subscribed.
            RootGroup = Repository.Model as EventGroup;
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            // Writes the current tree, which is rebuilt empty if none was loaded.
            return Save<EventGroup>(fileName, RootGroup);
        }

        public override bool Start()
        {
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            // Bus subscriptions stay in place; only the IsRunning check in each callback stops
            // forwarding.
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }
    }
}
