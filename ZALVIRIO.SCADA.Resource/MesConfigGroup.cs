/*
 * Groups the MES resources, both server addresses and file resources, under one owner. Each item
 * is serialized with ResourceJsonConverter, and names must be unique within the group.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Resource.MesResource;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// MES配置组：MES地址和文件资源
    /// </summary>
    public class MesConfigGroup : BaseResource, IObjCollection
    {
        private ObjectCollection<MesConfigGroup, BaseMesResourceItem> _mesConfigs;

        /// <summary>
        /// The converter applies to each item in the collection, not to the collection itself.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(ResourceJsonConverter))]
        public ObjectCollection<MesConfigGroup, BaseMesResourceItem> MesConfigs
        {
            get => _mesConfigs ?? (_mesConfigs = new ObjectCollection<MesConfigGroup, BaseMesResourceItem>(this));
            set => _mesConfigs = value;
        }

        public List<IBaseObject> GetValues()
        {
            return MesConfigs.Cast<IBaseObject>().ToList();
        }

        public bool IsUniqueName(string name, IObjCollection parent)
        {
            // The parent argument is ignored; only item names in this group count.
            return MesConfigs[name] == null;
        }
    }
}
