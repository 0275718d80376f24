namespace APIProxy.Dtos
{
    /// <summary>
    /// 路由DTO
    /// </summary>
    public class RouteDto
    {
        /// <summary>
        /// 上游匹配模板
        /// </summary>
        public string UpstreamPathTemplate { get; set; }
        /// <summary>
        /// 下游匹配模板
        /// </summary>
        public string DownstreamPathTemplate { get; set; }
        /// <summary>
        /// 下游Ip端口
        /// </summary>
        public string DownstreamAddress { get; set; }
        /// <summary>
        /// 代理策略
        /// </summary>
        public string ProxyStrategy { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }

    }
}
