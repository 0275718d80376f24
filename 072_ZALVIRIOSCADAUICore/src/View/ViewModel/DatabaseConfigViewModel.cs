/*
 * Wraps a DatabaseConfig for editing and splits it between two child view models.
 * DatabaseConnectConfigViewModel edits the connection settings in Config, and
 * DatabaseStrategyViewModel edits DatabaseStrategies. The constructor fills in missing parts and
 * sets the provider strings, then LoadModel copies the model into properties and creates the
 * children. SaveModel runs each child's SaveModel first and then reads the children's Model
 * objects back into the DatabaseConfig, so both children must exist before it is called. The type
 * string goes to both children: as the connection's second argument and as the strategy module
 * name.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Helper;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    public class DatabaseConfigViewModel : BaseViewModel
    {
        private string _type;
        private string _clientProviderString;
        public string ClientProviderString
        {
            get { return _clientProviderString; }
            set
            {
                if (_clientProviderString != value)
                {
                    _clientProviderString = value;
                    OnPropertyChanged(nameof(ClientProviderString));
                }
            }
        }

        public Database.Interfaces.IConnectionConfig databaseConfig { get; set; }

        private string _configProviderString;
        public string ConfigProviderString
        {
            get { return _configProviderString; }
            set
            {
                if (_configProviderString != value)
                {
                    _configProviderString = value;
                    OnPropertyChanged(nameof(ConfigProviderString));
                }
            }
        }

        public DatabaseStrategies DatabaseStrategies { get; set; }

        private string _logProviderString;
        public string LogProviderString
        {
            get { return _logProviderString; }
            set
            {
                if (_logProviderString != value)
                {
                    _logProviderString = value;
                    OnPropertyChanged(nameof(LogProviderString));
                }
            }
        }
        public DatabaseConnectConfigViewModel DatabaseConnectConfigViewModel { get; set; }
        public DatabaseStrategyViewModel DatabaseStrategyViewModel { get; set; }
        /// <summary>
        /// A null config is replaced. A config without Config gets an InfluxDB connection with a
        /// DbType and a fresh DatabaseStrategies, which replaces any strategies it had. Both
        /// provider strings are set to the InfluxDB client and config types on every call, whatever
        /// the input held.
        /// </summary>
        public DatabaseConfigViewModel(DatabaseConfig config, string type)
        {
            _type = type;
            if (config == null)
            {
                config = new DatabaseConfig();
            }
            if (config.Config == null)
            {
                config.Config = new InfluxDbConnectionConfig();
                config.Config.DbType = new InfluxDbType();
                config.DatabaseStrategies = new DatabaseStrategies();
            }
            config.ClientProviderString = "ZALVIRIO.SCADA.InfluxDB.InfluxDbClient,ZALVIRIO.SCADA.InfluxDB.dll";
            config.ConfigProviderString = "ZALVIRIO.SCADA.InfluxDB.Entities.InfluxDbConnectionConfig,ZALVIRIO.SCADA.InfluxDB.dll";
            this.Model = config;
            LoadModel();
        }

        /// <summary>
        /// Unlike the constructor, this leaves Config.DbType unset.
        /// DatabaseConnectConfigViewModel.LoadModel assigns an InfluxDbType when it finds none.
        /// </summary>
        public static DatabaseConfig CreateNewDatabaseConfigWithInfluxDb()
        {
            var ticker = new DatabaseConfig
            {
                Config = new InfluxDbConnectionConfig(),
                DatabaseStrategies = new DatabaseStrategies(),
                ClientProviderString = "ZALVIRIO.SCADA.InfluxDB.InfluxDbClient,ZALVIRIO.SCADA.InfluxDB.dll",
                ConfigProviderString = "ZALVIRIO.SCADA.InfluxDB.Entities.InfluxDbConnectionConfig,ZALVIRIO.SCADA.InfluxDB.dll"
            };
            return ticker;
        }

        /// <summary>
        /// Returns true only when the current project's modules include one named "HDA". With no
        /// server host, no project or no match, it returns false.
        /// </summary>
        public static bool ShowDatabaseCol()
        {
            var project = ServerHostManager.GetServerHost()?.Project;
            var ModuleInfos = project == null ? false : false;
            if (project == null)
                return ModuleInfos;
            var modulesInfos = InstallationHelper.Installation.GetProjectModulesInfo(project.ProjectFullPath);
            foreach (var moduleInfo in modulesInfos)
            {
                if (moduleInfo.Name == "HDA")
                {
                    return true;
                }
            }
            return ModuleInfos;
        }

        public override void LoadModel()
        {
            var model = Model as DatabaseConfig;
            ClientProviderString = model.ClientProviderString;
            databaseConfig = model.Config;
            ConfigProviderString = model.ConfigProviderString;
            LogProviderString = model.LogProviderString;
            // The connection child is created only once. Later LoadModel calls keep the existing
            // instance and its edits.
            if (DatabaseConnectConfigViewModel == null)
                DatabaseConnectConfigViewModel = new DatabaseConnectConfigViewModel(databaseConfig, _type);
            // On a reload, only RpName is copied into the existing DatabaseStrategies. The first
            // load adopts the model's instance and builds the strategy child over it.
            if (DatabaseStrategies != null)
            {
                DatabaseStrategies.RpName = model.DatabaseStrategies.RpName;
            }
            else
            {
                DatabaseStrategies = model.DatabaseStrategies;
                DatabaseStrategyViewModel = new DatabaseStrategyViewModel(DatabaseStrategies, _type);
            }


        }

        public override void SaveModel()
        {
            var model = Model as DatabaseConfig;
            // The children save first because their Model objects are read just below. The
            // connection child swaps in a new config object when its Model was not an
            // IConnectionConfig.
            DatabaseConnectConfigViewModel?.SaveModel();
            DatabaseStrategyViewModel?.SaveModel();
            model.ClientProviderString = ClientProviderString;
            model.Config = DatabaseConnectConfigViewModel.Model as Database.Interfaces.IConnectionConfig;
            model.ConfigProviderString = ConfigProviderString;
            model.DatabaseStrategies = DatabaseStrategyViewModel.Model as DatabaseStrategies;
            model.LogProviderString = LogProviderString;
            IsModify = false;
        }
    }
}
