/*
 * Flat record of a net service's settings: each module type mapped to a string, plus the service
 * and project names, both addresses, the port and a description.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.NetService.NetServiceModules;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetServiceImportExportModel
    {
        public Dictionary<ServiceModuleType, string> ServiceModules { get; set; } = new Dictionary<ServiceModuleType, string>();

        public string ServiceName { get; set; }
        public string ProjectName { get; set; }

        public string IP { get; set; }
        public string RDDCIP { get; set; }
        public int Port { get; set; }
        public string Description { get; set; }
    }
}
