/*
 * Runs the notification plug-in. It loads the notification tree from a JSON file, subscribes in
 * Init to the project's event server, and while running hands each event to every item in the tree
 * whose rules match. A one-second timer started by Start gives every item its OnTimer tick, which
 * batching items such as mail use to send. Start and Stop only switch the running flag, status and
 * timer, so events that arrive while stopped are ignored rather than queued.
 */
using System;
using System.Linq;
using System.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Event.Model;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 通知服务：工程中事件服务的事件发生时，按各通知条目的规则发邮件、短信、语音，或存入历史数据库
    /// </summary>
    public class NotificationServer : Runner
    {
        public const string RecordName = "Record";

        public override string ClassType
        {
            // Fixed to this type's full name and module name. The setter discards assigned values,
            // so loading cannot change it.
            get { return typeof(NotificationServer).FullName + "," + typeof(NotificationServer).Assembly.ManifestModule.Name; }
            set { }
        }

        private NotificationGroup _notificationGroup;

        /// <summary>
        /// Groups[0] is the root of the notification groups; Items holds the record item "Record".
        /// </summary>
        [Script(ScriptType = ScriptType.Property, VisibleLevel = VisibleLevel.Over)]
        public NotificationGroup NotificationGroup
        {
            get
            {
                // The getter repairs the tree on every read: a missing root, an empty Groups list
                // or a missing Record item is recreated. A loaded file lacking them therefore
                // still gets the Notice root group and the Record item.
                if (_notificationGroup == null)
                {
                    _notificationGroup = new NotificationGroup { Name = "Notification" };
                }
                if (_notificationGroup.Groups.Count == 0)
                {
                    _notificationGroup.Groups.Add(new NotificationGroup { Name = "Notice" });
                }
                if (_notificationGroup.Items[RecordName] == null)
                {
                    _notificationGroup.Items.Add(new RecordNotificationItem { Name = RecordName });
                }
                return _notificationGroup;
            }
            set { _notificationGroup = value; }
        }

        private Timer _timer;

        public NotificationServer()
        {
            Name = "NotificationServer";
        }

        /// <summary>
        /// Listens to the project's event server; without one nothing is notified.
        /// </summary>
        public override bool Init()
        {
            // Stays disconnected until Start sets Running.
            Status = ControllerStatus.ControllerDisconnected;
            var eventServer = ServerHostManager.GetServerHost().Project.PlugIns.OfType<EventServer>().FirstOrDefault();
            if (eventServer == null)
            {
                Logger.Warn("工程中没有事件服务，通知不会发送");
                // Returning true keeps the plug-in usable without an event server. It simply never
                // receives events.
                return true;
            }
            // Nothing here removes the handler. Stop only makes OnEventTriggered ignore events.
            eventServer.EventTriggered += OnEventTriggered;
            return true;
        }

        private void OnEventTriggered(object sender, EventRecord record)
        {
            if (!IsRunning)
            {
                return;
            }
            // Each matching item is tried separately, so one failing item is logged and the rest
            // are still notified.
            foreach (var item in NotificationGroup.AllItems().Where(i => i.IsMatch(record)))
            {
                try
                {
                    item.Notify(record);
                }
                catch (Exception ex)
                {
                    Logger.Error("通知 " + item.FullName + " 失败：" + ex.Message);
                }
            }
        }

        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(NotificationGroup));
            // If the loaded model is not a NotificationGroup, the cast gives null and the getter
            // then builds a fresh default tree.
            NotificationGroup = Repository.Model as NotificationGroup;
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            return Save<NotificationGroup>(fileName, NotificationGroup);
        }

        public override bool Start()
        {
            IsRunning = true;
            Status = ControllerStatus.Running;
            // The first tick comes after one second and then one every second. The callback runs
            // on a thread-pool thread at the same time as event handling, which is why items guard
            // their own state.
            _timer = new Timer(_ =>
            {
                var now = DateTime.Now;
                foreach (var item in NotificationGroup.AllItems())
                {
                    item.OnTimer(now);
                }
            }, null, 1000, 1000);
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            // Disposing stops further ticks, though a callback already running may still finish.
            _timer?.Dispose();
            _timer = null;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            // Exit only stops the server. The handler attached in Init stays subscribed.
            return Stop();
        }
    }
}
