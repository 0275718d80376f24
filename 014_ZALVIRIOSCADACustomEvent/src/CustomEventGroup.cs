/*
 * Forms a tree node for custom events. Each group holds child groups and event items in two lazily
 * created collections, and the base-class enumeration merges both. The name indexer, however,
 * searches child groups only. IsUniqueName passes a throwaway group whose Identity is
 * long.MinValue as a marker, so a group asks its parent whether a sibling group already has the
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.CustomEvent
{
    /// <summary>
    /// 自定义事件分组
    /// </summary>
    public class CustomEventGroup : BaseObjCollection<IBaseObject>
    {
        #region property 属性
        /// <summary>
        /// 事件模块资源名称
        /// </summary>
        public const string EventResName = "CustomEvent";
        /// <summary>
        ///   分组组合
        /// </summary>
        private ObjectCollection<CustomEventGroup, CustomEventGroup> _eventGroups;

        /// <summary>
        ///   分组成员集合
        /// </summary>
        public ObjectCollection<CustomEventGroup, CustomEventGroup> Groups
        {
            // Created on first read with this group as owner, so a deserialized group lacking the
            // collection still yields an empty one.
            get { return _eventGroups ?? (_eventGroups = new ObjectCollection<CustomEventGroup, CustomEventGroup>(this)); }
            set { _eventGroups = value; }
        }

        private ObjectCollection<CustomEventGroup, CustomEventItem> _items;

        /// <summary>
        ///   事件成员集合
        /// </summary>
        public ObjectCollection<CustomEventGroup, CustomEventItem> Items
        {
            get { return _items ?? (_items = new ObjectCollection<CustomEventGroup, CustomEventItem>(this)); }
            set { _items = value; }
        }
        #endregion

        #region implementation IBaseObject
        /// <summary>
        /// Only child groups are searched; an item's name is not looked up here.
        /// </summary>
        public override IBaseObject this[string name]
        {
            get { return Groups[name]; }
        }

        public override List<string> GetKeys()
        {
            var listName = Groups.Keys;
            // Group names come first, then item names, so groups A, B and item C give A, B, C.
            listName.AddRange(Items.Keys);
            return listName;

        }
        public override List<IBaseObject> GetValues()
        {
            var listRet = Groups.Values.OfType<IBaseObject>().ToList();
            listRet.AddRange(Items.Values.OfType<IBaseObject>().ToList());
            return listRet;

        }
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            if (parent != null)
            {
                // The marker identity means the call came from a child, so this group checks its
                // own child groups for the name.
                if (parent.Identity == long.MinValue)
                {
                    return Groups[name] == null;
                }
                // For a child X of P, this calls P.IsUniqueName(name, marker), which returns
                // whether P has no child group with that name.
                return parent.IsUniqueName(name, new CustomEventGroup{Identity = long.MinValue});
            }
            // With no parent, as for the root, every name counts as unique.
            return true;
        }
        #endregion
        public void Start()
        {
        }

        public void Stop()
        {
            
        }
    }
}
