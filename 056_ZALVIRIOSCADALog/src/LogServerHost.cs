using System;
using System.IO;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Log.Server;

namespace ZALVIRIO.SCADA.Log
{
    /// <summary>
    /// 日志服务器服务宿主: runs one LogServer on the configuration kept in a JSON file. A missing
    /// file gives the default configuration; SaveConfig writes the file and makes the given
    /// configuration current, and it applies from the next Start or Restart.
    /// </summary>
    public class LogServerHost : ILogServerHost
    {
        private static readonly object _instanceLock = new object();
        private static LogServerHost _instance;
        private readonly string _configFile;
        private readonly LogServer _logServer;

        /// <summary>
        /// The file GetInstance reads: Config/LogServerConfig.json in the program folder unless set
        /// before the first GetInstance.
        /// </summary>
        public static string ConfigFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "Config", "LogServerConfig.json");

        public static LogServerHost GetInstance()
        {
            lock (_instanceLock)
            {
                return _instance ?? (_instance = new LogServerHost(ConfigFile));
            }
        }

        public LogServerHost(string configFile)
        {
            _configFile = configFile;
            Config = File.Exists(configFile) ? JsonHelper.JsonDeserialize<LogServerConfig>(File.ReadAllText(configFile)) : new LogServerConfig();
            _logServer = new LogServer(this);
        }

        public LogServerConfig Config { get; private set; }

        public bool IsStarted
        {
            get { return _logServer.IsStarted; }
        }

        /// <summary>
        /// The record folder is created first, so the daily files can be written.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(Config.LogRecordPath);
            _logServer.Start();
        }

        /// <summary>
        /// Stops whatever runs, even after a start whose log port could not be bound, then starts
        /// on the current configuration.
        /// </summary>
        public void Restart()
        {
            _logServer.Stop();
            Start();
        }

        public void Stop()
        {
            _logServer.Stop();
        }

        public LogServerConfig GetConfig()
        {
            return Config;
        }

        public void SaveConfig(LogServerConfig config)
        {
            Config = config;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_configFile)));
            File.WriteAllText(_configFile, JsonHelper.JsonSerialize(config));
        }
    }
}
