/*
 * One proxy route: an upstream path template mapped to a downstream address and path, with a
 * balancing strategy name, description and environment label.
 */
namespace HMIServer.Models.APIProxy
{
    public class RouteInfo
    {
        public string UpstreamPathTemplate { get; set; }

        /// <summary>
        /// 后段Path必填
        /// </summary>
        public string DownstreamPathTemplate { get; set; }
        /// <summary>
        /// 后端地址必填
        /// </summary>
        public string DownstreamAddress { get; set; }

        /// <summary>
        /// 负载策略 //RoundRobin，leastconnection，NoLoadBalance
        /// </summary>
        public string ProxyStrategy { get; set; }

        public string Description { get; set; }

        public string Environment { get; set; }
    }
}
