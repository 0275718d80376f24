/*
 * Builds a SQL Server connection from the settings inherited from DatabaseConfigBase, creates a
 * client through DatabaseHelper, and lists the server's databases for the editor. The constructor
 * calls GetClient at once, so it uses whatever the base constructor left in the properties.
 * GetDatabases queries through the current DBClient. DbName reads as "master" until a name is set.
 */
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.Helper;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    public class SqlServerConfigViewModel : DatabaseConfigBase
    {
        private IUICommand _dbRefresh;
        /// <summary>
        /// The placeholders in order are server, database, user id, password, Integrated Security
        /// and Connect Timeout.
        /// </summary>
        private readonly string connectTemplete = "server ={0};database={1}; uid={2};pwd={3};Integrated Security={4};Connect Timeout={5};";
        private readonly string queryDatabase = "SELECT Name from SysDatabases ORDER BY Name";
        private DatabaseHelper dbHelper = new DatabaseHelper();

        public SqlServerConfigViewModel(ConnectionStrResource _connectionStrResource) : 
            base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
            GetClient();
        }

        public override void GetDatabases()
        {
            try
            {
                // Any exception from the query or the check below is swallowed, and no change
                // notice is raised.
                Databases = DBClient?.ShowDatabases(queryDatabase);

                // The change notice is raised only when at least one name came back.
                if (Databases.Any())
                {
                    OnPropertyChanged("Databases");
                }
            }
            catch (Exception)
            {
            }
        }

        protected override IDBClient GetClient()
        {
            ConnectionConfig connectionConfig = new ConnectionConfig()
            {
                DbType = SqlSugar.DbType.MsSql,
            };
            // A nonzero port is joined to Ip with a comma. For example, Ip "db01" and PortNo 1433
            // give the server "db01,1433". Otherwise ServerName is used as given.
            if (PortNo != 0)
            {
                var serverName = $"{Ip},{PortNo}";
                // Integrated Security is the inverse of UnAdmin, so UnAdmin false yields
                // "Integrated Security=True".
                connectionConfig.ConnectionString = string.Format(connectTemplete, serverName, DbName,
                    UserName, Password, !UnAdmin, Timeout);
            }
            else
            {
                connectionConfig.ConnectionString = string.Format(connectTemplete, ServerName, DbName,
                UserName, Password, !UnAdmin, Timeout);
            }
            // The provider strings are written onto the resource before CreateDBClient receives
            // it.
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, connectionConfig);
            return DBClient;
        }

        public IUICommand DbRefresh
        {
            get => _dbRefresh;
            set
            {
                if (value != _dbRefresh)
                {
                    _dbRefresh = value;
                    OnPropertyChanged("DbRefresh");
                }
            }
        }
        [System.ComponentModel.DisplayName("数据库名")]
        [LimitativeAttribute("DbRefresh",CanEdit = true)]
        [Required]
        public override string DbName
        {
            // The getter stores "master" whenever the field is null, so assigning null reverts to
            // "master" on the next read.
            get => _dbName ?? (_dbName = "master");
            set
            {
                if (_dbName != value)
                {
                    _dbName = value;
                    // IsModify is set so the edit counts as an unsaved change.
                    IsModify = true;
                    OnPropertyChanged("DbName");
                }
            }
        }
    }
}
