/*
 * Connection settings of one net service. By default both addresses are the local IPv4 address and
 * the port is 7674. Services maps each module type to its groups, which GetSubGroups filters by
 * IsUsed.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.NetService.NetServiceModules;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetServiceConfig
    {
        public string ProjectName { get; set; }
        public string IP { get; set; }
        public string RDDCIP { get; set; }
        public int Port { get; set; }

        public Dictionary<ServiceModuleType, List<ModuleGroupInfo>> Services { get; set; }

        public NetServiceConfig()
        {
            IP = AddressIPUtil.GetLocalIPV4();
            RDDCIP = AddressIPUtil.GetLocalIPV4();
            Port = 7674;
            Services = new Dictionary<ServiceModuleType, List<ModuleGroupInfo>>();
        }
    }

    
}
