/*
 * Holds the addresses and timeouts used to reach the redundant peer. Each end starts with no IPs
 * and port 7672; the timeouts default to 5000 ms for connecting and 15000 ms per operation.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.RDDC.Model
{
    /// <summary>
    /// 冗余通信：本机与冗余机的地址，超时以毫秒计
    /// </summary>
    public class CommunicationSettings
    {
        public RddcEndPoint Local { get; set; } = new RddcEndPoint();

        public RddcEndPoint Remote { get; set; } = new RddcEndPoint();

        /// <summary>
        /// 网络冗余：两端各用第二个地址
        /// </summary>
        public bool NetworkRDDCEnabled { get; set; }

        public int ConnectTimeout { get; set; } = 5000;

        public int OperationTimeout { get; set; } = 15000;
    }

    /// <summary>
    /// 一端的地址（网络冗余时两个）和端口，系统默认端口 7672
    /// </summary>
    public class RddcEndPoint
    {
        /// <summary>
        /// ServiceManager reads only the first remote IP. An empty list means no heartbeat is sent.
        /// </summary>
        public List<string> IPs { get; set; } = new List<string>();

        public int Port { get; set; } = 7672;
    }
}
