/*
 * Models of the IOT platform, as returned by its search API and kept in the IOT service module
 * file.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Diapatcher;

namespace ZALVIRIO.SCADA.IOTService
{
    /// <summary>
    /// IOT平台的实体（模型）及其属性
    /// </summary>
    public class EntityEto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string FriendlyName { get; set; }

        public string Desc { get; set; }

        public DispatcherSetting DispatcherConfig { get; set; } = new DispatcherSetting();

        /// <summary>
        /// Each property becomes one MQTT report item in IOTServiceManage.CreateLink.
        /// </summary>
        public List<Property> Properties { get; set; } = new List<Property>();
    }

    /// <summary>
    /// 实体的属性：关联的变量与推送方式
    /// </summary>
    public class Property
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string FriendlyName { get; set; }

        public string Desc { get; set; }

        public string Unit { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// CreateLink reports the tag at this path under the property's Id as the JSON key, using
        /// this property's DispatcherConfig.
        /// </summary>
        public string TagPath { get; set; }

        public DispatcherSetting DispatcherConfig { get; set; } = new DispatcherSetting();
    }
}
