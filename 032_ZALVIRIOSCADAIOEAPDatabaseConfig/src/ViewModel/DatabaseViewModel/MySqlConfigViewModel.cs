/*
 * Backs the MySQL settings form. Init fills in a default database name and PortNo defaults to
 * 3306. GetClient formats these values into a MySQL connection string for a SqlSugar-based client
 * and caches that client. GetDatabases runs SHOW DATABASES on the cached client.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// MySql数据库配置视图模型
    /// </summary>
    public class MySqlConfigViewModel : DatabaseConfigBase
    {
        private readonly string getDbSql = "SHOW DATABASES";
        /// <summary>
        /// Placeholders in order are host Ip, database, user, password, timeout and port. For
        /// example, Ip db1, DbName sys and port 3306 give server=db1;Database=sys;...;Port=3306;.
        /// </summary>
        private readonly string connectTemplete = "server={0};Database={1};Uid={2};Pwd={3};Connect Timeout={4};Port={5};";
        private DatabaseHelper dbHelper = new DatabaseHelper();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public MySqlConfigViewModel(ConnectionStrResource _connectionStrResource) : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void Init()
        {
            // Only a null name is replaced and an empty string is kept. The default is set before
            // base.Init so that call already sees a database name.
            if (DbName == null)
            {
                DbName = "sys";
            }
            base.Init();
        }

        /// <summary>
        /// 端口
        /// </summary>
        public override int PortNo
        {
            get
            {
                // Zero means unset. The first read stores 3306, so assigning 0 shows 3306 again on
                // the next read.
                if (_portNo == 0)
                {
                    _portNo = 3306;
                }
                return _portNo;
            }

            set
            {
                // Stores the value through the base setter, then raises PortNo here too.
                base.PortNo = value;
                OnPropertyChanged("PortNo");
            }
        }

        /// <summary>
        /// 获取数据库
        /// </summary>
        public override void GetDatabases()
        {
            // The cast expects the client that GetClient built. SHOW DATABASES returns one row per
            // database, read here as a list of names.
            var sqlsugarclient = DBClient as MellariaOrmClient;
            Databases = sqlsugarclient.SqlSugarClient.Ado.SqlQuery<string>(getDbSql, null);
        }

        /// <summary>
        /// 获取客户端
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.DbType = SqlSugar.DbType.MySql;
            config.ConnectionString = string.Format(connectTemplete, Ip, DbName, UserName, Password, Timeout,PortNo);
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }
    }
}
