/*
 * Holds the configuration of extended-domain archiving as a tree. A group keeps items and child
 * groups. Each item names a domain, a storage column, a trigger setting with its tags, a condition
 * script and device details. These classes only carry the data that the history configuration file
 * stores; nothing here runs the archiving.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.HDA.ExtensionData
{
    /// <summary>
    /// 扩展域归档组
    /// </summary>
    public class ExtionItemGroup : BaseObject
    {
        public ExtionItemGroup()
        {
            // Both collections are created in the constructor with this group passed in, so a
            // newly built group has non-null collections until a setter replaces them.
            ExtionItems = new ObjectCollection<ExtionItemGroup, ExtionItem>(this);
            ExtionGroups = new ObjectCollection<ExtionItemGroup, ExtionItemGroup>(this);
        }

        public ObjectCollection<ExtionItemGroup, ExtionItem> ExtionItems { get; set; }

        public ObjectCollection<ExtionItemGroup, ExtionItemGroup> ExtionGroups { get; set; }

        /// <summary>
        /// 清空组内的项与子组
        /// </summary>
        public void Clear()
        {
            // Only this group's own two collections are emptied; Clear is not called on the child
            // groups before they are dropped.
            ExtionItems.Clear();
            ExtionGroups.Clear();
        }
    }

    /// <summary>
    /// 扩展域归档项：扩展域下所选变量（存储信息）在触发条件与条件脚本满足时归档，带设备信息
    /// </summary>
    public class ExtionItem : BaseObject
    {
        public string ExtendedDomain { get; set; }

        public DataColumnInfo DataColumnInfo { get; set; }

        public ExtionDispatcherSetting ExtionDispatcherSetting { get; set; }

        public string ConditionScript { get; set; }

        /// <summary>
        /// 触发变量
        /// </summary>
        public List<SelectTag> TagFullName { get; set; }

        public string AssetCode { get; set; }

        public string DeviceFullName { get; set; }
    }

    /// <summary>
    /// 扩展域归档的触发设置：分发设置与触发变量
    /// </summary>
    public class ExtionDispatcherSetting : DispatcherSetting
    {
        /// <summary>
        /// The setting keeps its own TagFullName list beside the item's list of the same name; they
        /// are separate lists and nothing here keeps them in step.
        /// </summary>
        public List<SelectTag> TagFullName { get; set; }
    }

    /// <summary>
    /// 可选变量
    /// </summary>
    public class SelectTag
    {
        public string Name { get; set; }

        public string FullName { get; set; }

        public bool IsCheck { get; set; }
    }
}
