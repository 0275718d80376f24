using System;
using System.Collections.Generic;

namespace APIProxy.Dtos
{
    /// <summary>
    /// 路由表DTO
    /// </summary>
    public class RouteTableDto
    {
        /// <summary>
        /// 唯一识别符
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// 注册时客户端地址
        /// </summary>
        public string ClientAddress { get; set; }
        /// <summary>
        /// 刷新时间
        /// </summary>
        public DateTime RefreshTime { get; set; }
        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime RegisterTime { get; set; }
        /// <summary>
        /// 路由信息
        /// </summary>
        public List<RouteDto> Routes { get; set; }
    }
}
