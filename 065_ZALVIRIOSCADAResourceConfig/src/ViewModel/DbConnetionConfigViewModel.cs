/*
 * Drives the database connection dialog for one ConnectionStrResource. Choosing a database type
 * fills the client and config provider strings from a fixed table and replaces DbBaseView with the
 * type-specific configuration view, whose own view model edits the connection details. LoadModel
 * reads the stored provider strings and type from the model. SaveModel saves the type-specific
 * view first, adopts that view model's Model and stamps the selected type's name on it. The
 * constructor runs LoadModel before Init, which fills the provider table.
 */
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.ResourceConfig.View;
using ZALVIRIO.SCADA.ResourceConfig.View.DatabaseView;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class DbConnetionConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// DbBaseView
        /// </summary>
        public BaseView DbBaseView { get; set; }

        /// <summary>
        /// ConnectionStrResource
        /// </summary>
        public ConnectionStrBase  ConnectionStrResource { get; set; }

        private string _clientProviderString;
        /// <summary>
        /// 客户端提供方字符串
        /// </summary>
        public string ClientProviderString
        {
            get
            {
                return _clientProviderString;
            }
            set
            {
                if (_clientProviderString != value)
                {
                    _clientProviderString = value;
                    OnPropertyChanged("ClientProviderString");
                }
            }
        }

        private string _configProviderString;
        /// <summary>
        /// 配置提供方字符串
        /// </summary>
        public string ConfigProviderString
        {
            get
            {
                return _configProviderString;
            }
            set
            {
                if (_configProviderString != value)
                {
                    _configProviderString = value;
                    OnPropertyChanged("ConfigProviderString");
                }
            }
        }

        private string _logProviderString;
        /// <summary>
        /// 日志提供方字符串
        /// </summary>
        public string LogProviderString
        {
            get
            {
                return _logProviderString;
            }
            set
            {
                if (_logProviderString != value)
                {
                    _logProviderString = value;
                    OnPropertyChanged("LogProviderString");
                }
            }
        }

        DatabaseHelper databaseHelper = new DatabaseHelper();
        /// <summary>
        /// Maps a database type name, in the form DbType.ToString produces, to its provider type
        /// strings; filled by Init.
        /// </summary>
        Dictionary<string, DbTypeConfig> ConfigDic = new Dictionary<string, DbTypeConfig>();

        private DbType _dbType;
        /// <summary>
        /// Holds the type chosen before the current assignment, so TypeSelectChanged can tell a
        /// real type change from a repeat of the same type.
        /// </summary>
        private DbType _lastdbType;
        /// <summary>
        /// 数据库类型
        /// </summary>
        [DisplayName("数据库类型")]
        [Required]
        public DbType SelectedDbType
        {
            get
            {
                return _dbType;
            }
            set
            {
                // Every assignment, even of the same value, marks the dialog modified and rebuilds
                // the configuration view. _lastdbType is updated only after TypeSelectChanged, so
                // that call still sees the previous type.
                _dbType = value;
                IsModify = true;
                GetConfig(_dbType);
                TypeSelectChanged(_dbType);
                _lastdbType = _dbType;
                OnPropertyChanged("SelectedDbType");
            }
        }

        /// <summary>
        /// 数据库类型选择改变
        /// </summary>
        public void TypeSelectChanged(DbType dbType)
        {
            ConnectionStrResource connectionStrResource = Model as ConnectionStrResource;
            // When the type changed, the new view edits a fresh empty resource instead of Model,
            // so settings of the old type do not carry over. Example: Model is stored as MySql and
            // the user picks Sqlite; the Sqlite view gets a new resource, and SaveModel later
            // makes that resource the Model.
            if (_lastdbType != SelectedDbType)
            {
                connectionStrResource = new ConnectionStrResource();
            }
            switch (dbType)
            {
                case DbType.Influxdb:
                    DbBaseView = new InfluxdbConfigView(new InfluxdbConfigViewModel(connectionStrResource));
                    break;
                case DbType.SqlServer:
                    DbBaseView = new SqlServerConfigView(new SqlServerConfigViewModel(connectionStrResource));
                    break;
                case DbType.Oracle:
                    DbBaseView = new OracleConfigView(new OracleConfigViewModel(connectionStrResource));
                    break;
                case DbType.MySql:
                    DbBaseView = new MySqlConfigView(new MySqlConfigViewModel(connectionStrResource));
                    break;
                case DbType.Sqlite:
                    DbBaseView = new SqliteConfigView(new SqliteConfigViewModel(connectionStrResource));
                    break;
                // An unlisted type leaves DbBaseView as it was.
                default:
                    break;
            }

            OnPropertyChanged("DbBaseView");
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DbConnetionConfigViewModel(ConnectionStrResource connectionStrResource)
        {
            if (connectionStrResource == null)
            {
                connectionStrResource = new ConnectionStrResource();
            }

            Model = connectionStrResource;
            LoadModel();
            // Init runs after LoadModel, so during loading ConfigDic is still empty and GetConfig
            // keeps the provider strings read from the model; only later type selections overwrite
            // them from the table.
            Init();
        }

        private void Init()
        {

            ConfigDic.Clear();
            // SqlServer, Oracle, MySql and Sqlite share one pair of type strings, and Influxdb has
            // its own. No entry sets LogString, so GetConfig sets LogProviderString to null. Keys
            // must equal the DbType names.
            ConfigDic.Add("Influxdb", new DbTypeConfig()
            {
                Name = "Influxdb",
                ConfigString = "ZALVIRIO.SCADA.InfluxDB.Entities.InfluxDbConnectionConfig,ZALVIRIO.SCADA.InfluxDB.dll",
                ClientString = "ZALVIRIO.SCADA.InfluxDB.InfluxDbClient,ZALVIRIO.SCADA.InfluxDB.dll"
            });
            ConfigDic.Add("SqlServer", new DbTypeConfig()
            {
                Name = "SqlServer",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
            ConfigDic.Add("Oracle", new DbTypeConfig()
            {
                Name = "Oracle",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
            ConfigDic.Add("MySql", new DbTypeConfig()
            {
                Name = "MySql",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
            ConfigDic.Add("Sqlite", new DbTypeConfig()
            {
                Name = "Sqlite",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadModel()
        {
            var model = Model as ConnectionStrResource;
            if (model != null)
            {
                try
                {
                    ConfigProviderString = model.ConfigProviderString;
                    ClientProviderString = model.ClientProviderString;
                    LogProviderString = model.LogProviderString;

                    // A name that Enum.Parse rejects is logged as a warning, and SelectedDbType
                    // keeps its current value.
                    if (model.DbType != null)
                    {
                        try
                        {
                            // The assignment runs GetConfig and TypeSelectChanged. On first load
                            // _lastdbType still holds its default, so a stored type other than
                            // that default builds a view on a fresh resource here, which the next
                            // call replaces.
                            SelectedDbType = (DbType)Enum.Parse(typeof(DbType), model.DbType);
                        }
                        catch (Exception e)
                        {
                            ZALVIRIO.SCADA.Common.Log.Logger.Warn("无该数据库类型:" + e.Message);
                        }
                    }
                    // This call comes after the setter has updated _lastdbType, so the view is
                    // rebuilt on Model itself. When the model has no type, it builds the view for
                    // the current SelectedDbType.
                    TypeSelectChanged(SelectedDbType);
                }
                catch (Exception ex)
                {
                    // Any other failure is rethrown as a plain Exception whose message ends with a
                    // loading-error note.
                    throw new Exception(ex.Message + "加载模型出现错误");
                }
            }
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        public void TestConnect()
        {
            try
            {
                // Testing is forwarded only when the type-specific view model derives from
                // DatabaseConfigBase.
                if (DbBaseView.ViewModel is DatabaseConfigBase viewModel)
                {
                    viewModel.TestConnect();
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// 退出
        /// </summary>
        public void Exit()
        {
            (DbBaseView.ViewModel as DatabaseConfigBase).Exit();
        }

        /// <summary>
        /// 选择数据库类型改变时，数据库配置字符串改变
        /// </summary>
        /// <param name="dbType"></param>
        private void GetConfig(DbType dbType)
        {
            // The enum name is the lookup key, so a name missing from ConfigDic leaves all three
            // provider strings unchanged.
            var dbName = dbType.ToString();
            if (ConfigDic.ContainsKey(dbName))
            {
                ClientProviderString = ConfigDic[dbName].ClientString;
                ConfigProviderString = ConfigDic[dbName].ConfigString;
                LogProviderString = ConfigDic[dbName].LogString;
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            if (Model != null)
            {
                // The type-specific view saves first, so its view model's Model holds the edited
                // details before it replaces this Model.
                DbBaseView.SaveModel();
                Model = DbBaseView.ViewModel.Model;
                var connetionStr = Model as ConnectionStrResource;
                // The type is stored as its enum name, the same form that LoadModel parses back.
                connetionStr.DbType = Enum.GetName(typeof(DbType), SelectedDbType);
            }
            else
            {
                // With no Model, saving only creates an empty resource; the type view is not
                // saved.
                Model = new ConnectionStrResource();
            }
        }
    }
}
