using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 本机IP地址
    /// </summary>
    public static class AddressIPUtil
    {
        /// <summary>
        /// The first IPv4 address of a network interface that is up and not loopback; 127.0.0.1
        /// when there is none.
        /// </summary>
        public static string GetLocalIPV4()
        {
            var address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address?.Address.ToString() ?? IPAddress.Loopback.ToString();
        }
    }
}
