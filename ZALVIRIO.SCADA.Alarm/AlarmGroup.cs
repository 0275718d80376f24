/*
 * Holds one node of the alarm tree: sub-groups and alarm items, each collection created on first
 * read. The indexer, key list and value list present both kinds as a single set of names, with
 * groups first. Start and Stop walk the tree depth first, handling child groups before this
 * group's own items and passing the same AlarmServer down to every item.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警组: child groups and alarm items under one name space.
    /// </summary>
    public class AlarmGroup : BaseObjCollection<IBaseObject>
    {
        private ObjectCollection<AlarmGroup, AlarmGroup> _alarmGroups;

        private ObjectCollection<AlarmGroup, AlarmItem> _alarmItems;

        public ObjectCollection<AlarmGroup, AlarmGroup> AlarmGroups
        {
            // The collection is created with this group passed in, so a group loaded without
            // children still yields an empty collection rather than null.
            get => _alarmGroups ?? (_alarmGroups = new ObjectCollection<AlarmGroup, AlarmGroup>(this));
            set => _alarmGroups = value;
        }

        public ObjectCollection<AlarmGroup, AlarmItem> AlarmItems
        {
            get => _alarmItems ?? (_alarmItems = new ObjectCollection<AlarmGroup, AlarmItem>(this));
            set => _alarmItems = value;
        }

        public bool Enable { get; set; } = true;

        /// <summary>
        /// The root group (whose parent is no group) is named by its own name alone.
        /// </summary>
        public override string FullName => Parent is AlarmGroup ? Parent.FullName + "." + Name : Name;

        /// <summary>
        /// Child groups always start; Enable gates this group's own items.
        /// </summary>
        public void Start(AlarmServer server)
        {
            foreach (AlarmGroup group in AlarmGroups)
            {
                group.Start(server);
            }
            if (Enable)
            {
                foreach (AlarmItem item in AlarmItems)
                {
                    item.Start(server);
                }
            }
        }

        /// <summary>
        /// Unlike Start, Stop does not consult Enable, so items of a disabled group are stopped
        /// too. AlarmItem.Stop checks for an unbound tag and server before unhooking them.
        /// </summary>
        public void Stop()
        {
            foreach (AlarmGroup group in AlarmGroups)
            {
                group.Stop();
            }
            foreach (AlarmItem item in AlarmItems)
            {
                item.Stop();
            }
        }

        /// <summary>
        /// Groups are searched first, so a group shadows an item that has the same name.
        /// </summary>
        public override IBaseObject this[string name] => AlarmGroups[name] ?? (IBaseObject)AlarmItems[name];

        public override List<string> GetKeys()
        {
            return AlarmGroups.Keys.Concat(AlarmItems.Keys).ToList();
        }

        public override List<IBaseObject> GetValues()
        {
            return AlarmGroups.Cast<IBaseObject>().Concat(AlarmItems).ToList();
        }

        /// <summary>
        /// The parent argument is not used. A name counts as unique only when neither this group's
        /// sub-groups nor its items answer to it.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return this[name] == null;
        }
    }
}
