/*
 * Backs the InfluxDB connection settings form. GetClient copies the inherited settings and
 * ServerName into an InfluxDbConnectionConfig, points the shared connection resource at the
 * InfluxDB client and config types, and lets a DatabaseHelper build the client, which it caches in
 * DBClient. GetDatabases then reads the database list through that cached client, so GetClient
 * must run first. The setters raise change notices only when the value actually changes.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.InfluxDB;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 时序数据库配置视图模型
    /// </summary>
    public class InfluxdbConfigViewModel : DatabaseConfigBase
    {
        private string _serverName;
        private DatabaseHelper dbHelper = new DatabaseHelper();
        private IUICommand _dbRefresh;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public InfluxdbConfigViewModel(ConnectionStrResource _connectionStrResource) : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }

        /// <summary>
        /// 获取用于连接的客户端
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            InfluxDbConnectionConfig influxDbConnectionConfig = new InfluxDbConnectionConfig();
            influxDbConnectionConfig.DatabaseName = DbName;
            influxDbConnectionConfig.ServerName = ServerName;
            influxDbConnectionConfig.UserName = UserName;
            influxDbConnectionConfig.Password = Password;
            influxDbConnectionConfig.Timeout = Timeout;
            // CreateDBClient receives connectionStrResource, so these type and assembly names must
            // be set before that call. They overwrite whatever provider the shared resource held
            // before.
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.InfluxDB.InfluxDbClient,ZALVIRIO.SCADA.InfluxDB.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.InfluxDB.Entities.InfluxDbConnectionConfig,ZALVIRIO.SCADA.InfluxDB.dll";
            // The new client is cached in DBClient for GetDatabases and is also returned.
            DBClient = dbHelper.CreateDBClient(connectionStrResource, influxDbConnectionConfig);
            return DBClient;
        }

        /// <summary>
        /// 服务器
        /// </summary>
        [DisplayName("服务器")]
        [Required]
        public override string ServerName
        {
            // A null backing field is replaced by the local default URL and stored, so assigning
            // null brings the default back on the next read.
            get { return _serverName ?? (_serverName = "http://localhost:8086"); }
            set
            {
                // Compares against the raw field, so explicitly setting the default URL while the
                // field is still null still raises a change.
                if (_serverName != value)
                {
                    _serverName = value;
                    OnPropertyChanged("ServerName");
                }
            }
        }

        /// <summary>
        /// 获取数据库
        /// </summary>
        public override void GetDatabases()
        {
            // Uses the client from the last GetClient call, so the list reflects the settings as
            // they were then, not any later edits.
            Databases = databaseHelper.GetDatabases(DBClient);
            OnPropertyChanged("Databases");
        }

        /// <summary>
        /// 数据库刷新命令
        /// </summary>
        public IUICommand DbRefresh
        {
            get { return _dbRefresh; }
            set
            {
                if (value != _dbRefresh)
                {
                    _dbRefresh = value;
                    OnPropertyChanged("DbRefresh");
                }
            }
        }
    }
}
