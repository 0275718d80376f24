/*
 * Forms a node of the notification tree that owns child groups and notification items in two
 * separate collections. It presents both to the shared collection base as one set of names and
 * values. Name lookups check groups before items, and a name counts as unique only when neither
 * collection uses it.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 通知分组
    /// </summary>
    public class NotificationGroup : BaseObjCollection<IBaseObject>
    {
        private ObjectCollection<NotificationGroup, NotificationGroup> _groups;

        public ObjectCollection<NotificationGroup, NotificationGroup> Groups
        {
            get { return _groups ?? (_groups = new ObjectCollection<NotificationGroup, NotificationGroup>(this)); }
            set { _groups = value; }
        }

        private ObjectCollection<NotificationGroup, BaseNotificationItem> _items;

        public ObjectCollection<NotificationGroup, BaseNotificationItem> Items
        {
            get { return _items ?? (_items = new ObjectCollection<NotificationGroup, BaseNotificationItem>(this)); }
            set { _items = value; }
        }

        public override IBaseObject this[string name]
        {
            // A group wins when a group and an item share a name. The cast to IBaseObject lets ??
            // join the two element types.
            get { return (IBaseObject)Groups[name] ?? Items[name]; }
        }

        public override List<string> GetKeys()
        {
            var keys = Groups.Keys;
            keys.AddRange(Items.Keys);
            return keys;
        }

        public override List<IBaseObject> GetValues()
        {
            var values = Groups.Values.OfType<IBaseObject>().ToList();
            values.AddRange(Items.Values);
            return values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // The parent argument is not used. Uniqueness is checked only against this group's own
            // groups and items, not the whole tree.
            return this[name] == null;
        }

        /// <summary>
        /// 本组及所有子组的通知条目
        /// </summary>
        public IEnumerable<BaseNotificationItem> AllItems()
        {
            // Depth-first order: this group's items come first, then each child group's whole
            // subtree in turn.
            return Items.Concat(Groups.SelectMany(g => g.AllItems()));
        }
    }
}
