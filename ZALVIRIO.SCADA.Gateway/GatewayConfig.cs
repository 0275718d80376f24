/*
 * Gateway service settings read from a JSON file under the program's directory, with property
 * defaults for the ports and timeouts.
 */
using System;
using System.IO;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 网关服务配置：程序目录下 Config/GatewayConfig.json，缺少时用默认值
    /// </summary>
    public class GatewayConfig
    {
        public static string ConfigFile
        {
            // Built from AppContext.BaseDirectory, so the path follows the program's location
            // rather than the current working directory.
            get { return Path.Combine(AppContext.BaseDirectory, "Config", "GatewayConfig.json"); }
        }

        /// <summary>
        /// 组态工具连接的 RPC 端口
        /// </summary>
        public int Port { get; set; } = 7668;

        /// <summary>
        /// 组态工具上传、下载文件（工程、日志、升级包）的端口
        /// </summary>
        public int TransferPort { get; set; } = 7673;

        /// <summary>
        /// 登录令牌无操作多少分钟后失效
        /// </summary>
        public int TokenTimeoutMinutes { get; set; } = 30;

        /// <summary>
        /// 运行程序多少秒没有报告状态即视为失去响应并重启
        /// </summary>
        public int HeartBeatTimeoutSeconds { get; set; } = 30;

        public static GatewayConfig Load()
        {
            var repository = new JsonRepository(ConfigFile);
            repository.Load(typeof(GatewayConfig));
            // Falls back to a new instance (ports 7668 and 7673, both timeouts 30) when the
            // repository produced no GatewayConfig.
            return repository.Model as GatewayConfig ?? new GatewayConfig();
        }
    }
}
