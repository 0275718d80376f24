using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 资源根组：联系人、邮箱、短信、数据库连接和MES配置各一组
    /// </summary>
    public class ResourceGroup : BaseResource, IObjCollection
    {
        private ObjectCollection<ResourceGroup, BaseResource> _resourceGroups;

        [JsonProperty(ItemConverterType = typeof(ResourceJsonConverter))]
        public ObjectCollection<ResourceGroup, BaseResource> ResourceGroups
        {
            get => _resourceGroups ?? (_resourceGroups = new ObjectCollection<ResourceGroup, BaseResource>(this));
            set => _resourceGroups = value;
        }

        /// <summary>
        /// The root group is named by its own name alone, so its groups are "Resource.Email",
        /// "Resource.MESConfig" and so on.
        /// </summary>
        public override string FullName => Parent is ResourceGroup ? Parent.FullName + "." + Name : Name;

        public List<IBaseObject> GetValues()
        {
            return ResourceGroups.Cast<IBaseObject>().ToList();
        }

        public bool IsUniqueName(string name, IObjCollection parent)
        {
            return ResourceGroups[name] == null;
        }
    }
}
