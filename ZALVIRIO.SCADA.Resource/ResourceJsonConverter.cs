using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// Creates the resource class that ClassType names (its short name, in this assembly).
    /// </summary>
    public class ResourceJsonConverter : BaseJsonConverter<BaseResource>
    {
        public override BaseResource CreateObject(JObject jObject, Type objectType)
        {
            var name = (string)jObject.GetValue("ClassType");
            var type = typeof(BaseResource).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(BaseResource).IsAssignableFrom(t) && !t.IsAbstract);
            return type != null ? (BaseResource)Activator.CreateInstance(type) : base.CreateObject(jObject, objectType);
        }
    }
}
