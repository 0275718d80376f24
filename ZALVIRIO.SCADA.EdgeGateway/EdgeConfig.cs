/*
 * Model for registering the edge node with API gateway services and checking their heartbeat. Both
 * sections and the server list are created with their parent, so nested values can be read without
 * null checks on a new object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.EdgeGateway
{
    /// <summary>
    /// API网关节点配置：向网关注册的设置与心跳检测
    /// </summary>
    public class EdgeConfig
    {
        /// <summary>
        /// Created with the config, so HealCheckConfig and RegisterConfig are not null on a new
        /// instance.
        /// </summary>
        public HealCheckConfig HealCheckConfig { get; set; } = new HealCheckConfig();

        public RegisterConfig RegisterConfig { get; set; } = new RegisterConfig();
    }

    /// <summary>
    /// 心跳检测
    /// </summary>
    public class HealCheckConfig
    {
        /// <summary>
        /// 心跳间隔
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 超时次数
        /// </summary>
        public int HeartbeatTimeoutCount { get; set; }

        /// <summary>
        /// 是否重连
        /// </summary>
        public bool IsReConnect { get; set; }
    }

    /// <summary>
    /// 注册到网关
    /// </summary>
    public class RegisterConfig
    {
        /// <summary>
        /// Turns registration on or off; the settings below are kept either way.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// 注册间隔
        /// </summary>
        public int RetryInterval { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 密码（MD5）
        /// </summary>
        public string Psw { get; set; }

        /// <summary>
        /// 网关服务地址，编辑界面使用第一个；读取文件时替换默认的一项
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<ServerInfo> ServerInfos { get; set; } = new List<ServerInfo> { new ServerInfo() };
    }

    /// <summary>
    /// One gateway address; a new instance has a null Ip and Port 0.
    /// </summary>
    public class ServerInfo
    {
        public string Ip { get; set; }

        public int Port { get; set; }
    }
}
