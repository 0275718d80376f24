using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.HDA.Common
{
    /// <summary>
    /// 各模块向历史数据模块登记、读取自己的数据源。The lookups give false (and null) when there
    /// is no HDA module or no source of that module.
    /// </summary>
    public static class HDAConfigHelper
    {
        /// <summary>
        /// A source for a module that writes its own records; its config gets a strategy object
        /// when it has none.
        /// </summary>
        public static DataSource CreateNewDataSourcebyModuleSubscribe(string moduleName, DatabaseConfig databaseConfig)
        {
            if (databaseConfig != null && databaseConfig.DatabaseStrategies == null)
            {
                databaseConfig.DatabaseStrategies = new DatabaseStrategies();
            }
            return new DataSource { ModuleName = moduleName, DatabaseConfig = databaseConfig };
        }

        /// <summary>
        /// A source whose tags (by full name) the HDA module records; of repeated names the last
        /// setting counts.
        /// </summary>
        public static DataSource CreateNewDataSource(IEnumerable<KeyValuePair<string, DispatcherSetting>> tagSettings, string moduleName, DatabaseConfig databaseConfig)
        {
            var dataSource = CreateNewDataSourcebyModuleSubscribe(moduleName, databaseConfig);
            foreach (var setting in tagSettings ?? Enumerable.Empty<KeyValuePair<string, DispatcherSetting>>())
            {
                dataSource.TagSettings[setting.Key] = setting.Value;
            }
            return dataSource;
        }

        /// <summary>
        /// Replaces the module's source; saves the HDA module file when isSave.
        /// </summary>
        public static bool AddDataSource(DataSource dataSource, HDAServer hdaServer, bool isSave)
        {
            if (dataSource == null || hdaServer?.HDAConfig == null)
            {
                return false;
            }
            hdaServer.HDAConfig.DataSources.RemoveAll(s => s.ModuleName == dataSource.ModuleName);
            hdaServer.HDAConfig.DataSources.Add(dataSource);
            return !isSave || hdaServer.Save();
        }

        public static bool TryGetDataSource(HDAServer hdaServer, string moduleName, out DataSource dataSource)
        {
            dataSource = hdaServer?.HDAConfig?.DataSources.FirstOrDefault(s => s.ModuleName == moduleName);
            return dataSource != null;
        }

        public static bool TryGetDatabaseConfig(HDAServer hdaServer, string moduleName, out DatabaseConfig databaseConfig)
        {
            TryGetDataSource(hdaServer, moduleName, out DataSource dataSource);
            databaseConfig = dataSource?.DatabaseConfig;
            return databaseConfig != null;
        }

        public static bool TryGetTagDispatcherSettings(HDAServer hdaServer, string moduleName, out IEnumerable<KeyValuePair<string, DispatcherSetting>> settings)
        {
            TryGetDataSource(hdaServer, moduleName, out DataSource dataSource);
            settings = dataSource?.TagSettings;
            return settings != null;
        }
    }
}
