/*
 * Builds a SQLite connection whose DataSource is ServerName, and creates its client through
 * DatabaseHelper with the same provider strings as the SQL Server view model. The constructor does
 * not create a client, so GetClient must run before GetTables, which uses DBClient directly.
 * GetTables always raises the Tables change notice after assigning.
 */
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.SqlSugar;
using System.Linq;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    public class SqliteConfigViewModel : DatabaseConfigBase
    {
        private DatabaseHelper dbHelper = new DatabaseHelper();

        public SqliteConfigViewModel(ConnectionStrResource _connectionStrResource) : 
            base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }

        public override void GetTables()
        {
            Tables = DBClient.ShowTables("", true);
            OnPropertyChanged("Tables");
        }

        private readonly string tableSql = " select name from sqlite_master;";

        protected override IDBClient GetClient()
        {
            ConnectionConfig connectionConfig = new ConnectionConfig()
            {
                DbType = SqlSugar.DbType.Sqlite,
                ConnectionString = $"DataSource={ServerName}"
            };
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, connectionConfig);
            return DBClient;
        }
    }
}
