/*
 * Backs the SQLite settings form. GetClient builds a SqlSugar SQLite client whose data source is
 * ServerName and caches it in DBClient. GetTables lists tables through that cached client.
 */
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// Sqlite数据配置视图模型
    /// </summary>
    public class SqliteConfigViewModel : DatabaseConfigBase
    {
        DatabaseHelper dbHelper = new DatabaseHelper();

        private readonly string tableSql = " select name from sqlite_master;";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public SqliteConfigViewModel(ConnectionStrResource _connectionStrResource) : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }

        /// <summary>
        /// 获取表
        /// </summary>
        public override void GetTables()
        {
            // Needs GetClient to have run first, since that is where DBClient is set. The Tables
            // change is raised after the list is stored.
            Tables = DBClient.ShowTables("", true);
            OnPropertyChanged("Tables");
        }

        /// <summary>
        /// 获取用于连接数据库的客户端
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.DbType = SqlSugar.DbType.Sqlite;
            // ServerName serves as the database file location. For example, plant.db gives
            // DataSource=plant.db.
            config.ConnectionString = "DataSource=" + ServerName;
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            // CreateDBClient reads the provider type names assigned just above from the resource.
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }
    }
}
