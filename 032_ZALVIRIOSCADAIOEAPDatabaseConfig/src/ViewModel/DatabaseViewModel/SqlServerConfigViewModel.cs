/*
 * Backs the SQL Server settings form. The constructor builds a client at once, so DBClient exists
 * from the start with the current settings, and DbName defaults to master. GetClient builds the
 * server part of the connection string from Ip and PortNo when a port is set and from ServerName
 * otherwise, and maps UnAdmin onto Integrated Security. GetDatabases lists database names through
 * the cached client, and changing DbName marks the view model as modified.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// Sql server配置视图模型
    /// </summary>
    public class SqlServerConfigViewModel : DatabaseConfigBase
    {
        /// <summary>
        /// Placeholders in order are server, database, user, password, Integrated Security and
        /// timeout. A bool formats as True or False.
        /// </summary>
        private readonly string connectTemplete =
            "server ={0};database={1}; uid={2};pwd={3};Integrated Security={4};Connect Timeout={5};";
        private readonly string queryDatabase = "SELECT Name from SysDatabases ORDER BY Name";

        private DatabaseHelper dbHelper = new DatabaseHelper();
        private IUICommand _dbRefresh;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public SqlServerConfigViewModel(ConnectionStrResource _connectionStrResource) : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
            // Creates DBClient right away so GetDatabases works before any other GetClient call.
            // The client reflects the settings at construction time.
            GetClient();
        }

        /// <summary>
        /// 获取数据库
        /// </summary>
        public override void GetDatabases()
        {
            // Any exception from the query or from checking its result is caught and discarded, so
            // a failed connection leaves the list unrefreshed and raises no error.
            try
            {
                Databases = DBClient?.ShowDatabases(queryDatabase);
                // The change notice fires only when at least one name came back. An empty list is
                // stored without a notice.
                if (Databases.Any())
                {
                    OnPropertyChanged("Databases");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 获取用于连接所用的客户端
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.DbType = SqlSugar.DbType.SqlServer;
            // A nonzero port joins Ip and PortNo in SQL Server's host,port form. For example, Ip
            // db1 with PortNo 1433 gives server =db1,1433. With port 0, ServerName is used as it
            // is.
            if (PortNo != 0)
            {
                var ipPort = $"{Ip},{PortNo}";
                // UnAdmin false gives Integrated Security=True, so Windows authentication is used
                // and uid and pwd are not used to log in.
                config.ConnectionString = string.Format(connectTemplete, ipPort, DbName, UserName, Password, !UnAdmin, Timeout);
            }
            else
            {
                config.ConnectionString = string.Format(connectTemplete, ServerName, DbName, UserName, Password, !UnAdmin, Timeout);
            }
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            // The resource passed here carries the provider type names set just above.
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }

        /// <summary>
        /// Sql server数据刷新命令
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

        #region 属性
        /// <summary>
        /// 数据库名
        /// </summary>
        [DisplayName("数据库名")]
        [Limitative("DbRefresh", CanEdit = true)]
        [Required]
        public override string DbName
        {
            // Null falls back to master and is stored, so a cleared name reverts to master on the
            // next read.
            get { return _dbName ?? (_dbName = "master"); }
            set
            {
                if (_dbName != value)
                {
                    _dbName = value;
                    // Flags unsaved changes, but only when the name really differs from the
                    // current one.
                    IsModify = true;
                    OnPropertyChanged("DbName");
                }
            }
        }
        #endregion
    }
}
