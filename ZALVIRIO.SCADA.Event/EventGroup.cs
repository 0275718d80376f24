/*
 * A node in the tree of event configuration. Each group holds child groups and event items in two
 * collections created on demand. To the shared object-collection base it presents both as one
 * view, by name, by key list and by value list, and AllItems flattens the whole subtree for
 * callers such as the event server.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Event
{
    /// <summary>
    /// 事件分组
    /// </summary>
    public class EventGroup : BaseObjCollection<IBaseObject>
    {
        /// <summary>
        /// 事件模块资源名称
        /// </summary>
        public const string EventResName = "Event";

        private ObjectCollection<EventGroup, EventGroup> _groups;

        public ObjectCollection<EventGroup, EventGroup> Groups
        {
            // Built on first read with this group passed in, so a group loaded without any groups
            // still returns an empty collection.
            get { return _groups ?? (_groups = new ObjectCollection<EventGroup, EventGroup>(this)); }
            set { _groups = value; }
        }

        private ObjectCollection<EventGroup, EventItem> _items;

        public ObjectCollection<EventGroup, EventItem> Items
        {
            get { return _items ?? (_items = new ObjectCollection<EventGroup, EventItem>(this)); }
            set { _items = value; }
        }

        public override IBaseObject this[string name]
        {
            // Child groups are searched first, so a name used by both a group and an item resolves
            // to the group.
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
            // Groups are cast up to IBaseObject so that both kinds of child fit one list, groups
            // before items.
            var values = Groups.Values.OfType<IBaseObject>().ToList();
            values.AddRange(Items.Values);
            return values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // A name is unique when neither a child group nor an item of this group uses it; the
            // parent argument is not consulted.
            return this[name] == null;
        }

        /// <summary>
        /// 本组及所有子组的事件条目
        /// </summary>
        public IEnumerable<EventItem> AllItems()
        {
            // Depth-first: this group's own items come first, then each child group's whole
            // subtree, in collection order.
            return Items.Concat(Groups.SelectMany(g => g.AllItems()));
        }
    }
}
