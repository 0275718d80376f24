/*
 * Builds an InfluxDB client from the connection fields edited in the form, and lists its
 * databases. GetClient copies DbName, ServerName, UserName, Password and Timeout into an
 * InfluxDbConnectionConfig. It then records the client and config provider type names on the
 * shared connection resource and stores the new client in DBClient. GetDatabases reads the
 * database list through that DBClient, so GetClient has to have run first for the list to match
 * this configuration.
 */
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 部分实体创建用于界面展示使用
    /// </summary>
    public class InfluxdbConfigViewModel : DatabaseConfigBase
    {
        private string _serverName;
        private DatabaseHelper dbHelper = new DatabaseHelper();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public InfluxdbConfigViewModel(ConnectionStrResource _connectionStrResource)
            : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }
        /// <summary>
        /// 获取InfluxDB客户端类
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            InfluxDbConnectionConfig config = new InfluxDbConnectionConfig();
            config.DatabaseName = DbName;
            config.ServerName = ServerName;
            config.UserName = UserName;
            config.Password = Password;
            config.Timeout = Timeout;
            // Both provider strings use the "type name,assembly file" form. They are written onto
            // the same resource object that is then passed to CreateDBClient, so the resource
            // carries the InfluxDB types together with the config.
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.InfluxDB.InfluxDbClient,ZALVIRIO.SCADA.InfluxDB.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.InfluxDB.Entities.InfluxDbConnectionConfig,ZALVIRIO.SCADA.InfluxDB.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }


        /// <summary> 
        /// 服务器IP或地址
        /// </summary> 
        [DisplayName(@"服务器")]
        [Required]
        public override string ServerName
        {
            get
            {
                // A null name is replaced by the local default on first read and stored without
                // raising PropertyChanged; an empty string is kept as it is.
                return _serverName ?? (_serverName = @"http://localhost:8086");
            }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    OnPropertyChanged("ServerName");
                }
            }
        }

        public override void GetDatabases()
        {
            // Queries through DBClient, the client last assigned by GetClient, and raises
            // PropertyChanged itself so the bound list refreshes.
            Databases = databaseHelper.GetDatabases(DBClient);
            OnPropertyChanged("Databases");
        }

        #region DbRefresh

        IUICommand _dbRefresh;
        /// <summary>
        /// 刷新表命令
        /// </summary>
        public IUICommand DbRefresh
        {
            get
            {
                return _dbRefresh;
            }
            set
            {
                if (value != _dbRefresh)
                {
                    _dbRefresh = value;
                    OnPropertyChanged("DbRefresh");
                }
            }
        }

        #endregion



    }
}
