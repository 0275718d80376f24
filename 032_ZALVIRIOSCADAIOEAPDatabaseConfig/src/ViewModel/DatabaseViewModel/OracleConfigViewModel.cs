/*
 * Oracle form of the base settings view model: it builds an Oracle client through a
 * connection-string template, adds a table-space choice, and lists table spaces and the tables of
 * the chosen space through raw SQL on the client held in DBClient. Both lists need a connection
 * test to have set DBClient first. PortNo defaults to 1521, and its own LoadModel and SaveModel
 * also carry PortNo, Timeout and TableSpace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// Oracle数据库配置视图模型
    /// </summary>
    public class OracleConfigViewModel : DatabaseConfigBase
    {
        /// <summary>
        /// The :tableSpace parameter is bound from TableSpace in GetTables.
        /// </summary>
        private readonly string tablesSql = "select table_name from all_tables where TABLESPACE_NAME=:tableSpace order by TABLE_NAME";
        private readonly string tableSpaceSql = "select TABLESPACE_NAME from user_tablespaces order by TABLESPACE_NAME";
        private string _tableSpace;
        private List<string> _tableSpaces;
        /// <summary>
        /// Filled by GetClient in order: ServerName as host, PortNo, DbName as service name,
        /// UserName, Password and Timeout.
        /// </summary>
        private readonly string connectTemplete = "Data Source = (DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {1}))(CONNECT_DATA = (SERVICE_NAME = {2}))); User Id = {3}; Password={4};Connection Timeout={5};";
        private DatabaseHelper dbHelper = new DatabaseHelper();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public OracleConfigViewModel(ConnectionStrResource _connectionStrResource) : base(_connectionStrResource)
        {
            // The base constructor has already run this class's LoadModel and Init by this point.
            connectionStrResource = _connectionStrResource;
        }

        /// <summary>
        /// 表空间
        /// </summary>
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

        /// <summary>
        /// A separate cache from the private one in the base class, written by this class's
        /// LoadModel and read by its SaveModel.
        /// </summary>
        private string _cachePassword;

        /// <summary>
        /// 端口
        /// </summary>
        public override int PortNo
        {
            get
            {
                // A port of 0 reads as 1521 and is stored, so a saved port of 0 loads as 1521.
                if (_portNo == 0)
                {
                    _portNo = 1521;
                }
                return _portNo;
            }

            set
            {
                // The base setter notifies only on a change; this line notifies on every set.
                base.PortNo = value;
                OnPropertyChanged("PortNo");
            }
        }

        /// <summary>
        /// 表空间集合
        /// </summary>
        public List<string> TableSpaces
        {
            get { return _tableSpaces ?? (_tableSpaces = new List<string>()); }
            set
            {
                _tableSpaces = value;
                OnPropertyChanged("TableSpaces");
            }
        }

        /// <summary>
        /// 获取表空间
        /// </summary>
        public void GetTableSpaces()
        {
            // DBClient is null before a connection test, and the cast gives null for other client
            // types; the resulting exception is logged, and the notice is raised either way.
            var sqlsugarclient = DBClient as MellariaOrmClient;
            try
            {
                TableSpaces = sqlsugarclient.SqlSugarClient.Ado.SqlQuery<string>(tableSpaceSql, null);
            }
            catch (Exception ex)
            {
                Logger.Warn("获取表空间失败,异常原因:" + ex.Message);
            }
            OnPropertyChanged("TableSpaces");
        }

        /// <summary>
        /// 获取表
        /// </summary>
        public override void GetTables()
        {
            var sqlsugarclient = DBClient as MellariaOrmClient;
            try
            {
                // The setter raises the Tables notice; on failure the list keeps its old content.
                Tables = sqlsugarclient.SqlSugarClient.Ado.SqlQuery<string>(tablesSql, new { tableSpace = TableSpace });
            }
            catch (Exception ex)
            {
                Logger.Warn("获取表失败,异常原因:" + ex.Message);
            }
        }

        /// <summary>
        /// 获取用于连接的客户端
        /// </summary>
        /// <returns></returns>
        protected override IDBClient GetClient()
        {
            ConnectionConfig config = new ConnectionConfig();
            config.DbType = SqlSugar.DbType.Oracle;
            config.ConnectionString = string.Format(connectTemplete, ServerName, PortNo, DbName, UserName, Password, Timeout);
            // The provider strings are written onto the same resource object that the base
            // constructor made the Model, so they are also part of what is saved.
            connectionStrResource.ClientProviderString = "ZALVIRIO.SCADA.SqlSugar.MellariaOrmClient,ZALVIRIO.SCADA.SqlSugar.dll";
            connectionStrResource.ConfigProviderString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll";
            DBClient = dbHelper.CreateDBClient(connectionStrResource, config);
            return DBClient;
        }

        /// <summary>
        /// 保存模型参数
        /// </summary>
        public override void SaveModel()
        {
            if (Model != null)
            {
                var config = (Model as ConnectionStrResource);
                var custConfig = new CustConfig();
                custConfig.ServerName = ServerName;
                custConfig.DatabaseName = DbName;
                custConfig.UserName = UserName;
                // Same rule as the base: only a changed password is encrypted again.
                custConfig.Password = Password == _cachePassword ? config.ConnectionConfig?.Password : ResourceHelper.DesEncrypt(Password);//为了配合现有的加密解密方式，重新利用反向密钥解密再加密
                custConfig.Timeout = Timeout;
                custConfig.IsAdmin = UnAdmin;
                // Unlike the base SaveModel, the table space and port are saved too.
                custConfig.TableSpace = TableSpace;
                custConfig.PortNo = PortNo;
                config.ConnectionConfig = custConfig;
                config.TableName = TableName;
            }
        }

        /// <summary>
        /// 加载模型数据
        /// </summary>
        public override void LoadModel()
        {
            if (Model == null)
            {
                Model = new ConnectionStrResource();
            }
            var data = Model as ConnectionStrResource;
            if (data?.ConnectionConfig != null)
            {
                ServerName = data.ConnectionConfig.ServerName;
                DbName = data.ConnectionConfig.DatabaseName;
                UserName = data.ConnectionConfig.UserName;
                var des1 = ResourceHelper.DesDecrypt(data.ConnectionConfig.Password);//使用反向密钥解密 再存入DisplayPassword中
                DisplayPassword = des1;
                // The stored password is taken as it is, even when it holds '*'.
                Password = des1;
                _cachePassword = des1;
                UnAdmin = data.ConnectionConfig.IsAdmin;
                PortNo = data.ConnectionConfig.PortNo;
                // A saved timeout of 0 reads back as 15.
                Timeout = data.ConnectionConfig.Timeout;
                // Set after UnAdmin, so a change of mode overrides the loaded IsAdmin value.
                LoginMode = data.LoginMode;
                TableName = data.TableName;
                TableSpace = data.ConnectionConfig.TableSpace;
                // Seeds the lists with the saved names; Add raises no notice, so both notices are
                // raised explicitly.
                Tables.Add(TableName);
                TableSpaces.Add(TableSpace);
                OnPropertyChanged("Tables");
                OnPropertyChanged("TableSpaces");
            }
        }
    }
}
