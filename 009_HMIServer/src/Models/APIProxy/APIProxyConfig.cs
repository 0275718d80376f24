/*
 * Holds the list of API proxy routes.
 */
using System.Collections.Generic;

namespace HMIServer.Models.APIProxy
{
    public class APIProxyConfig
    {
        public List<RouteInfo> RouteTableInfo { get; set; }
    }
}
