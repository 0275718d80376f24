/*
 * A tree node whose children live in two lazily created collections, sub-groups and tags, each
 * constructed with this group as owner. The indexer, keys and values present them as one
 * collection with sub-groups first. Without a parent, a name counts as taken if either collection
 * holds it.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 变量组：子组与变量
    /// </summary>
    public class TagGroup : BaseObjCollection<IBaseObject>
    {
        private ObjectCollection<TagGroup, TagGroup> _tagGroups;
        private ObjectCollection<TagGroup, ITag> _tags;

        public ObjectCollection<TagGroup, TagGroup> TagGroups
        {
            // Created on first access; assigning null makes the next read create a fresh, empty
            // collection.
            get { return _tagGroups ?? (_tagGroups = new ObjectCollection<TagGroup, TagGroup>(this)); }
            set { _tagGroups = value; }
        }

        public ObjectCollection<TagGroup, ITag> Tags
        {
            get { return _tags ?? (_tags = new ObjectCollection<TagGroup, ITag>(this)); }
            set { _tags = value; }
        }

        /// <summary>
        /// A sub-group of that name first, else a tag.
        /// </summary>
        public override IBaseObject this[string name]
        {
            get { return (IBaseObject)TagGroups[name] ?? Tags[name]; }
        }

        /// <summary>
        /// The names of the sub-groups, then of the tags.
        /// </summary>
        public override List<string> GetKeys()
        {
            return TagGroups.Keys.Concat(Tags.Keys).ToList();
        }

        public override List<IBaseObject> GetValues()
        {
            // An empty result means the group has neither sub-groups nor tags, which TagCommand's
            // pruning relies on.
            return TagGroups.Cast<IBaseObject>().Concat(Tags).ToList();
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return parent != null ? parent.IsUniqueName(name, null) : this[name] == null;
        }
    }
}
