/*
 * Root of the redundancy module file: a name defaulting to RDDC, the enable flag, the
 * communication settings and the provided services. Each part is created with defaults, so none is
 * null after construction.
 */
using ZALVIRIO.SCADA.RDDC.Model.ProvidedServices;

namespace ZALVIRIO.SCADA.RDDC.Model
{
    /// <summary>
    /// 冗余模块文件的内容：是否启用工程冗余、冗余通信和本机提供的服务
    /// </summary>
    public class RDDCSettings
    {
        public string Name { get; set; } = "RDDC";

        /// <summary>
        /// 工程冗余是否启用
        /// </summary>
        public bool Enabled { get; set; }

        public CommunicationSettings Communication { get; set; } = new CommunicationSettings();

        public ServicesSettings ProvidedServices { get; set; } = new ServicesSettings();
    }
}
