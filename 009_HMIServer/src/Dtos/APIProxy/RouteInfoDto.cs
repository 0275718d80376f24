/*
 * Carries one API proxy route between client and server. UpstreamPathTemplate is the
 * case-insensitive key the proxy controller uses to find, replace, add and delete routes.
 */
using System;

namespace HMIServer.Dtos.APIProxy
{
    public class RouteInfoDto
    {
        // 上游地址
        public string UpstreamPathTemplate { get; set; }

        // 下游地址
        public string DownstreamPathTemplate { get; set; }

        // 下游服务器地址
        public string DownstreamAddress { get; set; }

        // 代理策略
        public string ProxyStrategy { get; set; }

        // 描述
        public string Description { get; set; }

        // 环境
        public string Environment { get; set; }
    }
}
