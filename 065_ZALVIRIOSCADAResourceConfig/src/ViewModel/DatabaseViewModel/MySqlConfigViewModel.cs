/*
 * Builds a SqlSugar-based MySQL client from the form's fields and lists the server's databases.
 * Init supplies a default database name, and PortNo falls back to the standard port. GetClient
 * formats these into a connection string and stores the new client in DBClient. GetDatabases then
 * runs SHOW DATABASES through that client, so GetClient must run before it.
 */
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.SqlSugar;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 部分实体创建用于界面展示使用
    /// </summary>
    public class MySqlConfigViewModel : DatabaseConfigBase
    {
        private readonly string getDbSql = @"SHOW DATABASES";
        private readonly string connectTemplete = @"server={0};Database={1};Uid={2};Pwd={3};Connect Timeout={4};Port={5};";
        private DatabaseHelper dbHelper = new DatabaseHelper();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public MySqlConfigViewModel(ConnectionStrResource _connectionStrResource)
            : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }

        protected override void Init()
        {
            // Defaults to the built-in "sys" schema before base.Init runs, so whatever the base
            // initialization reads already has a name.
            if (DbName == null)
            {
                DbName = "sys";
            }
            base.Init();
        }

        public override int PortNo
        {
            get
            {
                // Zero counts as unset: reading it stores and returns 3306, so assigning 0 reads
                // back as 3306.
                if (_portNo == 0)
                {
                    _portNo = 3306;
                }
                return _portNo;
            }
            set
            {
                base.PortNo = value;
                OnPropertyChanged("PortNo");
                
            }
        }

        public override void GetDatabases()
        {
            // Expects DBClient to be the MellariaOrmClient created by GetClient; for any other
            // type the cast yields null.
            var client = this.DBClient as MellariaOrmClient;
            Databases = client.SqlSugarClient.Ado.SqlQuery<string>(getDbSql);
        }

        /// <summary>
        /// 获取客户端类
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.DbType = SqlSugar.DbType.MySql;
            // Uses Ip rather than ServerName. For example, Ip "host", DbName "sys", UserName "u",
            // Password "p", Timeout 30 and PortNo 3306 give
            // "server=host;Database=sys;Uid=u;Pwd=p;Connect Timeout=30;Port=3306;".
            config.ConnectionString = string.Format(connectTemplete, Ip, DbName, UserName, Password, Timeout, PortNo);
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }
    }
}
