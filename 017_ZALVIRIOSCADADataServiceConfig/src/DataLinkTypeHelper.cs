/*
 * Builds a lookup from each link type's enum name to its value, covering only Mqtt, RabbitMQ and
 * OPCUAServer.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.DataService;

namespace ZALVIRIO.SCADA.DataServiceConfig {
    public class DataLinkTypeHelper {
        public static Dictionary<string, DataLinkType> GetDataLinkTypeDic() {
            // Each call builds a new dictionary, so a caller can change its copy without affecting
            // other callers.
            var dic = new Dictionary<string, DataLinkType>() {
                {DataLinkType.Mqtt.ToString(), DataLinkType.Mqtt},
                {DataLinkType.RabbitMQ.ToString(), DataLinkType.RabbitMQ},
                {DataLinkType.OPCUAServer.ToString(), DataLinkType.OPCUAServer}
            };
            return dic;
        }
    }
}
