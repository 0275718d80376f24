/*
 * Oracle variant of the connection-settings view model: it builds a SqlSugar client from an Oracle
 * connection string and adds tablespace selection to the base settings. After a test connection
 * has set DBClient, GetTableSpaces lists the user's tablespaces and GetTables lists the tables in
 * the chosen TableSpace. SaveModel and LoadModel repeat the base logic and also persist PortNo and
 * TableSpace; LoadModel additionally restores Timeout.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 部分实体创建用于界面展示使用
    /// </summary>
    public class OracleConfigViewModel : DatabaseConfigBase
    {
        private string _tableSpace;
        private List<string> _tableSpaces;
        /// <summary>
        /// GetTables binds the :tableSpace parameter from TableSpace.
        /// </summary>
        private readonly string tablesSql = @"select table_name from all_tables where TABLESPACE_NAME=:tableSpace order by TABLE_NAME";
        private readonly string tableSpaceSql = @"select TABLESPACE_NAME from user_tablespaces order by TABLESPACE_NAME";
        /// <summary>
        /// GetClient fills this with server, port, service name, user, password and timeout, in
        /// that order.
        /// </summary>
        private readonly string connectTemplete = @"Data Source = (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1}))(CONNECT_DATA = (SERVICE_NAME = {2}))); User Id = {3}; Password={4};Connection Timeout={5};";
        /// <summary>
        /// Separate from the base class's private field of the same name; only this class's
        /// LoadModel and SaveModel use it.
        /// </summary>
        private string _cachePassword;

        private DatabaseHelper dbHelper = new DatabaseHelper();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public OracleConfigViewModel(ConnectionStrResource _connectionStrResource)
            : base(_connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
        }

        public string TableSpace
        {
            get { return _tableSpace; }
            set
            {
                if (_tableSpace != value)
                {
                    _tableSpace = value;
                    OnPropertyChanged("TableSpace");
                }
            }
        }

        public override int PortNo
        {
            get
            {
                // An unset port of 0 reads as 1521 and is stored.
                if (_portNo == 0)
                {
                    _portNo = 1521;
                }
                return _portNo;
            }
            set
            {
                // The base setter raises PortNo only when the value changes; this extra call
                // raises it every time.
                base.PortNo = value;
                OnPropertyChanged("PortNo");
            }
        }

        public List<string> TableSpaces
        {
            get
            {
                return _tableSpaces ?? (_tableSpaces = new List<string>());
            }
            set
            {
                _tableSpaces = value;
                OnPropertyChanged("TableSpaces");
            }
        }

        public void GetTableSpaces()
        {
            // DBClient is null until a test connection has run, and the cast gives null for any
            // other client type. In either case the query throws, the warning is logged and
            // TableSpaces keeps its old list.
            var client = this.DBClient as MellariaOrmClient;
            try
            {
                TableSpaces = client.SqlSugarClient.Ado.SqlQuery<string>(tableSpaceSql);
            }
            catch (Exception e)
            {
                SCADA.Common.Log.Logger.Warn("获取表空间失败,异常原因:" + e.Message);
            }
            OnPropertyChanged("TableSpaces");
        }
        public override void GetTables()
        {
            var client = this.DBClient as MellariaOrmClient;
            try
            {
                // Lists only the tables in the current TableSpace. Failures are logged and Tables
                // keeps its old list.
                Tables = client.SqlSugarClient.Ado.SqlQuery<string>(tablesSql, new { tableSpace = TableSpace });
            }
            catch (Exception e)
            {
                SCADA.Common.Log.Logger.Warn("获取表失败,异常原因:" + e.Message);
            }
        }
        /// <summary>
        /// 获取客户端类
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.DbType = SqlSugar.DbType.Oracle;
            config.ConnectionString = string.Format(connectTemplete, ServerName, PortNo, DbName, UserName, Password, Timeout);
            // The provider strings name the client and config types. They are written into the
            // resource before dbHelper builds the client from the resource and the config.
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }

        public override void SaveModel()
        {
            if (Model != null)
            {
                var conResource = Model as ConnectionStrResource;
                var config = new CustConfig();
                config.ServerName = ServerName;
                config.DatabaseName = DbName;
                config.UserName = UserName;
                // Reuses the stored encrypted password as the base does, but compares against this
                // class's own cached copy.
                config.Password = Password == _cachePassword ? conResource.ConnectionConfig?.Password : ResourceHelper.DesEncrypt(Password);
                config.Timeout = Timeout;
                config.IsAdmin = UnAdmin;
                // Unlike the base, the tablespace and port are saved too.
                config.TableSpace = TableSpace;
                config.PortNo = PortNo;
                conResource.ConnectionConfig = config;
                conResource.TableName = TableName;
            }
        }


        public override void LoadModel()
        {
            if (Model == null)
            {
                Model = new ConnectionStrResource();
            }
            var conResource = Model as ConnectionStrResource;
            if (conResource?.ConnectionConfig != null)
            {
                ServerName = conResource.ConnectionConfig.ServerName;
                DbName = conResource.ConnectionConfig.DatabaseName;
                UserName = conResource.ConnectionConfig.UserName;
                var deCryptPassword = ResourceHelper.DesDecrypt(conResource.ConnectionConfig.Password);
                DisplayPassword = deCryptPassword;
                // The stored password is taken as it is, even when it holds '*'.
                Password = deCryptPassword;
                _cachePassword = deCryptPassword;
                UnAdmin = conResource.ConnectionConfig.IsAdmin;
                // The port is read after ServerName, so a port inside a "host:port" server name is
                // replaced by the stored one. A stored 0 reads back as 1521.
                PortNo = conResource.ConnectionConfig.PortNo;
                Timeout = conResource.ConnectionConfig.Timeout;
                LoginMode = conResource.LoginMode;
                TableName = conResource.TableName;
                TableSpace = conResource.ConnectionConfig.TableSpace;
                // Seeds the lists with the saved names so they show as chosen before any query
                // runs.
                Tables.Add(TableName);
                TableSpaces.Add(TableSpace);
                OnPropertyChanged("Tables");
                OnPropertyChanged("TableSpaces");
            }
        }
    }
}
