/*
 * Lazily created process-wide holder of the system configuration. The constructor reads
 * SystemConfig.json from the program folder once. Save replaces the held object and rewrites the
 * file. ServerHostManager changes the returned SystemConfig in place and then passes it back to
 * Save.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.Common.SystemConfiguration
{
    /// <summary>
    /// 系统配置服务，配置保存在程序目录的 SystemConfig.json
    /// </summary>
    public class SystemConfigService
    {
        private static readonly object SyncRoot = new object();
        private static SystemConfigService _instance;

        public static string ConfigFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "SystemConfig.json"); }
        }

        public static SystemConfigService GetInstance()
        {
            lock (SyncRoot)
            {
                // Under the lock, concurrent first calls share one instance, so the file is read
                // only once.
                return _instance ?? (_instance = new SystemConfigService());
            }
        }

        /// <summary>
        /// An unreadable file gives the default configuration. Nothing is logged here, because the
        /// logger reads this configuration.
        /// </summary>
        private SystemConfigService()
        {
            try
            {
                if (File.Exists(ConfigFile))
                {
                    // A file that contains only null deserializes to null and is then replaced
                    // below, just like a missing or broken one.
                    SystemConfig = JsonConvert.DeserializeObject<SystemConfig>(File.ReadAllText(ConfigFile));
                }
            }
            catch (Exception)
            {
            }
            SystemConfig = SystemConfig ?? new SystemConfig();
        }

        public SystemConfig SystemConfig { get; private set; }

        public void Save(SystemConfig config)
        {
            SystemConfig = config;
            // Null values are written out, and any exception from the write reaches the caller
            // after the held object has already changed.
            File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(config, Formatting.Indented));
        }
    }
}
