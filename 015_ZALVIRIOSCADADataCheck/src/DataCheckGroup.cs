/*
 * Node of the check tree: each group owns child groups and DataCheckItem objects, both created on
 * first access with the group as their owner. Start and Stop walk the tree depth-first, handling
 * child groups before the group's own items. The collection overrides present groups and items
 * together as one keyed set.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.DataCheck
{
    public class DataCheckGroup : BaseObjCollection<IBaseObject>
    {
        private ObjectCollection<DataCheckGroup, DataCheckGroup> _dataCheckGroups;

        private DataCheckCollection _dataChecks;

        [JsonIgnore]
        public override string FullName
        {
            get
            {
                // The topmost group, whose Parent is the manager rather than a group, is always
                // named DataCheck in paths whatever its Name is; a group A directly under it
                // yields DataCheck.A.
                if (!(Parent is DataCheckGroup))
                {
                    return "DataCheck";
                }
                return Parent.FullName + "." + this.Name;
            }
        }

        public ObjectCollection<DataCheckGroup, DataCheckGroup> DataCheckGroups
        {
            get
            {
                return _dataCheckGroups ?? (_dataCheckGroups = new ObjectCollection<DataCheckGroup, DataCheckGroup>(this));
            }
            set
            {
                _dataCheckGroups = value;
            }
        }

        public DataCheckCollection DataCheckItems
        {
            get
            {
                return _dataChecks ?? (_dataChecks = new DataCheckCollection(this));
            }
            set
            {
                _dataChecks = value;
            }
        }
        public bool Enable { get; set; } = true;

        /// <summary>
        /// Child groups are started whatever this group's Enable is, so disabling a group only
        /// skips its own items, not the items of nested groups.
        /// </summary>
        public void Start(DataCheckServer server)
        {
            foreach (DataCheckGroup check in DataCheckGroups)
            {
                check.Start(server);
            }
            if (Enable)
            {
                foreach (DataCheckItem check in DataCheckItems)
                {
                    check.Start(server);
                }
            }
        }

        /// <summary>
        /// Stop ignores Enable and stops every item, including items that were never started.
        /// </summary>
        public void Stop()
        {
            foreach (DataCheckGroup check in DataCheckGroups)
            {
                check.Stop();
            }
            foreach (DataCheckItem check in DataCheckItems)
            {
                check.Stop();
            }
        }

        /// <summary>
        /// Groups are searched first, so a group wins over an item with the same name.
        /// </summary>
        public override IBaseObject this[string name] => DataCheckGroups[name] ?? (IBaseObject)DataCheckItems[name];

        /// <summary>
        /// Keys list the groups first and then the items, the same order that GetValues uses.
        /// </summary>
        public override List<string> GetKeys()
        {
            List<string> strings = DataCheckGroups.Keys;
            strings.AddRange(DataCheckItems.Keys);
            return strings;
        }

        public override List<IBaseObject> GetValues()
        {
            List<IBaseObject> objs = DataCheckGroups.Values.OfType<IBaseObject>().ToList();
            objs.AddRange(DataCheckItems.Values.OfType<IBaseObject>().ToList());
            return objs;
        }


        /// <summary>
        /// An Identity of long.MinValue marks a probe group. When the parent argument is such a
        /// probe, the name is checked against this group's own children. Any other call is passed
        /// to the given parent with a fresh probe, so the name is tested against its siblings. With
        /// no parent, every name is accepted.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            if (parent != null && parent.Identity == long.MinValue)
            {
                return DataCheckGroups?[name] == null && DataCheckItems?[name] == null;
            }
            return parent?.IsUniqueName(name, new DataCheckGroup { Identity = long.MinValue }) ?? true;
        }
    }
}
