/*
 * A node in a tree of data service groups. Each group holds its subgroups and topic items in
 * collections created with the group as their owner, so the tree can be walked recursively from
 * any group.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 数据服务分组：主题项与子分组
    /// </summary>
    public class BaseDataServiceGroup : BaseObject
    {
        public BaseDataServiceGroup()
        {
            Groups = new ObjectCollection<BaseDataServiceGroup, BaseDataServiceGroup>(this);
            Items = new ObjectCollection<BaseDataServiceGroup, TopicItem>(this);
        }

        public ObjectCollection<BaseDataServiceGroup, BaseDataServiceGroup> Groups { get; set; }

        public ObjectCollection<BaseDataServiceGroup, TopicItem> Items { get; set; }

        /// <summary>
        /// 数据列表是否排序
        /// </summary>
        public bool IsSort { get; set; }
    }
}
