/*
 * The settings that SystemConfigService keeps in SystemConfig.json: log targets, project file
 * choices, feature switches, interface language and the exit password. The nested sections start
 * as new objects, so ServerHostManager can read ProjectConfig without a null check unless the file
 * sets that section to null.
 */
using System;
using System.IO;

namespace ZALVIRIO.SCADA.Common.SystemConfiguration
{
    /// <summary>
    /// 系统全局配置
    /// </summary>
    public class SystemConfig
    {
        /// <summary>
        /// Keys missing from the file keep the defaults set here, such as the log folder under the
        /// program directory.
        /// </summary>
        public LogConfig LogConfig { get; set; } = new LogConfig();

        public ProjectConfig ProjectConfig { get; set; } = new ProjectConfig();

        public bool EnableMortoring { get; set; }

        public bool EnableSwagger { get; set; }

        public bool UseWPFVersion { get; set; }

        public bool RunnerExitNeedPassword { get; set; }

        /// <summary>
        /// 退出密码的 MD5
        /// </summary>
        public string RunnerExitPassword { get; set; }

        /// <summary>
        /// This defaults to zh-cn when the file leaves it out.
        /// </summary>
        public string Language { get; set; } = "zh-cn";

        /// <summary>
        /// 上传下载工程时排除的路径，以分号分隔
        /// </summary>
        public string DownOrUploadExcludePaths { get; set; }
    }

    /// <summary>
    /// 日志配置
    /// </summary>
    public class LogConfig
    {
        public bool IsPullSMOMLog { get; set; }

        public string IP { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// 本地日志文件目录
        /// </summary>
        public string LocalLogPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Log");

        /// <summary>
        /// 是否把日志发送到日志服务
        /// </summary>
        public bool IsPullMELLARIALog { get; set; }

        public string MELLARIALogServerIp { get; set; }

        public int MELLARIALogServerPort { get; set; }
    }

    /// <summary>
    /// 工程配置
    /// </summary>
    public class ProjectConfig
    {
        /// <summary>
        /// 新建工程的默认目录
        /// </summary>
        public string ProjectDirPath { get; set; }

        /// <summary>
        /// 当前打开的工程文件
        /// </summary>
        public string CurrentProject { get; set; }

        /// <summary>
        /// 默认启动的工程文件
        /// </summary>
        public string DefaultProject { get; set; }
    }
}
