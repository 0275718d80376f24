/*
 * A Collection<T> that makes its owner the Parent of each item placed in it, and adds name lookup,
 * key and value snapshots, bulk add and search. Add and Insert go through InsertItem and the
 * indexer setter goes through SetItem, so each way of putting an item in sets its Parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.Collection
{
    /// <summary>
    /// 有所有者的对象集合：加入的对象以所有者为 Parent，可按名称取
    /// </summary>
    public class ObjectCollection<TOwner, TItem> : Collection<TItem>
    {
        private readonly TOwner _owner;

        public ObjectCollection()
            : this(default(TOwner))
        {
        }

        public ObjectCollection(TOwner owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The first item with that name, or default when there is none.
        /// </summary>
        public TItem this[string name]
        {
            // Items that are not IBaseObject give a null name, so looking up null can return them
            // as well as items whose Name is null.
            get { return Items.FirstOrDefault(item => (item as IBaseObject)?.Name == name); }
        }

        /// <summary>
        /// A new list on every call.
        /// </summary>
        public List<string> Keys
        {
            get { return Items.Select(item => (item as IBaseObject)?.Name).ToList(); }
        }

        /// <summary>
        /// A new list on every call.
        /// </summary>
        public List<TItem> Values
        {
            get { return Items.ToList(); }
        }

        public void AddRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public TItem Find(Predicate<TItem> match)
        {
            return Items.FirstOrDefault(item => match(item));
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            SetOwner(item);
        }

        protected override void SetItem(int index, TItem item)
        {
            base.SetItem(index, item);
            SetOwner(item);
        }

        private void SetOwner(TItem item)
        {
            // Nothing is set when the item or the owner is not an IBaseObject, for example with
            // the parameterless constructor, whose owner is default.
            if (item is IBaseObject obj && _owner is IBaseObject owner)
            {
                obj.Parent = owner;
            }
        }
    }
}
