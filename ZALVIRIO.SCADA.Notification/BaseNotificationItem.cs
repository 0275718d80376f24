/*
 * Gives each notification item a set of rules that decide whether an event concerns it, plus two
 * hooks the notification server calls. One hook runs for each matching event and the other runs on
 * a one-second timer, and concrete item types override them. A JSON converter picks the concrete
 * class from the stored ClassType, so loaded items keep their subclass behaviour.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Event.Model;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 通知条目基类：事件满足任一规则时通知
    /// </summary>
    [JsonConverter(typeof(NotificationItemJsonConverter))]
    public abstract class BaseNotificationItem : BaseObject
    {
        public abstract NotificationType NotificationType { get; }

        /// <summary>
        /// 发送内容是否带字段名
        /// </summary>
        public bool ContainTitle { get; set; }

        private ObjectCollection<BaseNotificationItem, NotificationRule> _rules;

        public ObjectCollection<BaseNotificationItem, NotificationRule> Rules
        {
            // The collection is created on first read with this item as owner, so an item loaded
            // without rules, or given null, still returns an empty collection.
            get { return _rules ?? (_rules = new ObjectCollection<BaseNotificationItem, NotificationRule>(this)); }
            set { _rules = value; }
        }

        public bool IsMatch(EventRecord record)
        {
            // One matching rule is enough. An item with no rules never matches, because Any over
            // an empty collection is false.
            return Rules.Any(rule => rule.IsMatch(record));
        }

        /// <summary>
        /// 事件通知
        /// </summary>
        public virtual void Notify(EventRecord record)
        {
        }

        /// <summary>
        /// 定时检查（每秒）
        /// </summary>
        public virtual void OnTimer(DateTime now)
        {
        }
    }

    /// <summary>
    /// Creates the item class that ClassType names.
    /// </summary>
    public class NotificationItemJsonConverter : BaseJsonConverter<BaseNotificationItem>
    {
        public override BaseNotificationItem CreateObject(JObject jObject, Type objectType)
        {
            // Looks the type up in this assembly and namespace, so a ClassType of
            // "EmailNotificationItem" resolves to
            // ZALVIRIO.SCADA.Notification.EmailNotificationItem.
            var type = typeof(BaseNotificationItem).Assembly.GetType(typeof(BaseNotificationItem).Namespace + "." + jObject.GetValue("ClassType"));
            // A name that is unknown, not derived from BaseNotificationItem, or abstract is handed
            // to the base converter's CreateObject.
            return type != null && typeof(BaseNotificationItem).IsAssignableFrom(type) && !type.IsAbstract ? (BaseNotificationItem)Activator.CreateInstance(type) : base.CreateObject(jObject, objectType);
        }
    }
}
