/*
 * Backs the connection dialog. It uses the device's ConnectionStrResource as Model, keeps a table
 * of provider type strings for each database type, and puts in a new per-type sub-view
 * (DbBaseView) whenever SelectedDbType is set. Testing and exit go to the sub-view's
 * DatabaseConfigBase view model. SaveModel asks the sub-view to save, takes its model back, stamps
 * the type name on it and writes it into the device's DataBaseConfig.
 */
using ZALVIRIO.SCADA.IO.EAP.DataBase;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel;
using ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.DatabaseView;
using ZALVIRIO.SCADA.Common.Log;
using System;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig
{
    public class DbConnetionConfigViewModel : BaseViewModel
    {
        BaseDevice Device { get; set; }

        public BaseView DbBaseView { get; set; }
        public ConnectionStrResource ConnectionStrResource { get; set; }
        DatabaseHelper databaseHelper = new DatabaseHelper();
        /// <summary>
        /// Maps a DbType name to its provider strings; Init fills it and GetConfig reads it.
        /// </summary>
        Dictionary<string, DbTypeConfig> ConfigDic = new Dictionary<string, DbTypeConfig>();
        /// <summary>
        /// LoadModel runs before Init, so ConfigDic is still empty when the stored type is applied.
        /// GetConfig then changes nothing, and the provider strings read from the stored resource
        /// are kept.
        /// </summary>
        public DbConnetionConfigViewModel(BaseDevice device)
        {
            this.Device = device;
            if (device.ProtocolConfig == null)
            {
                // Gives a device with no protocol config a DataBaseConfig, so the cast below has
                // an object to read.
                device.ProtocolConfig = new DataBaseConfig();
            }
            this.ConnectionStrResource = (device.ProtocolConfig as DataBase.DataBaseConfig).ConnectionStrResource;
            if (this.ConnectionStrResource == null)
            {
                // This new resource reaches the device only when SaveModel writes Model back.
                ConnectionStrResource = new ConnectionStrResource();
            }
            Model = ConnectionStrResource;
            LoadModel();
            Init();
        }
        private void Init()
        {
            // Clearing first lets Init run again, because Dictionary.Add throws on a key that
            // already exists.
            ConfigDic.Clear();
            ConfigDic.Add("Influxdb", new DbTypeConfig
            {
                Name = "Influxdb",
                ConfigString = "ZALVIRIO.SCADA.InfluxDB.Entities.InfluxDbConnectionConfig,ZALVIRIO.SCADA.InfluxDB.dll",
                ClientString = "ZALVIRIO.SCADA.InfluxDB.InfluxDbClient,ZALVIRIO.SCADA.InfluxDB.dll"
            });
            // SqlServer, Oracle, MySql and Sqlite share the same SqlSugar strings; only Influxdb
            // differs. No entry sets LogString, so GetConfig sets LogProviderString to null.
            ConfigDic.Add("SqlServer", new DbTypeConfig
            {
                Name = "SqlServer",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
            ConfigDic.Add("Oracle", new DbTypeConfig
            {
                Name = "Oracle",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
            ConfigDic.Add("MySql", new DbTypeConfig
            {
                Name = "MySql",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
            ConfigDic.Add("Sqlite", new DbTypeConfig
            {
                Name = "Sqlite",
                ConfigString = "ZALVIRIO.SCADA.SqlSugar.ConnectionConfig,ZALVIRIO.SCADA.SqlSugar.dll",
                ClientString = "ZALVIRIO.SCADA.SqlSugar.SqlSugarClient,ZALVIRIO.SCADA.SqlSugar.dll"
            });
        }
        public override void LoadModel()
        {
            // Does nothing when Model is null or is not a ConnectionStrResource.
            ConnectionStrResource connectionStrRes = Model as ConnectionStrResource;
            if (connectionStrRes != null)
            {
                try
                {
                    this.ConfigProviderString = connectionStrRes.ConfigProviderString;
                    this.ClientProviderString = connectionStrRes.ClientProviderString;
                    this.LogProviderString = connectionStrRes.LogProviderString;
                    // A null type keeps the current SelectedDbType. An unknown name makes
                    // Enum.Parse throw, which is logged as a warning and also keeps the current
                    // type.
                    if (connectionStrRes.DbType != null)
                    {
                        try
                        {
                            this.SelectedDbType = (DbType)Enum.Parse(typeof(DbType), connectionStrRes.DbType);
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("无该数据库类型:"+ex.Message);
                        }
                        
                    }
                    // Builds the sub-view even when the setter did not run. When the setter did
                    // run, this is the second rebuild.
                    TypeSelectChanged(this.SelectedDbType);
                }
                catch (Exception ex)
                {
                    // Only the message goes into the new exception; the original exception and its
                    // stack are not kept.
                    throw new Exception(ex.Message + "加载模型出现错误");
                }
            }
        }
        /// <summary>
        /// 测试连接
        /// </summary>
        public void TestConnect()
        {
            // Does nothing if the sub-view's model is not a DatabaseConfigBase. Failures go to the
            // caller, and the dialog's TestClick shows them.
            try
            {
                (this.DbBaseView.ViewModel as DatabaseConfigBase)?.TestConnect();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        public void Exit()
        {
            (this.DbBaseView.ViewModel as DatabaseConfigBase).Exit();
        }

        #region 获取显示字符串
        /// <summary>
        /// Each provider-string setter raises a change only when the value actually differs.
        /// </summary>
        private string _clientProviderString = null;

        public string ClientProviderString
        {
            get { return _clientProviderString; }
            set
            {
                if (_clientProviderString != value)
                {
                    _clientProviderString = value;
                    OnPropertyChanged("ClientProviderString");
                }
            }
        }
        private string _configProviderString = null;

        public string ConfigProviderString
        {
            get { return _configProviderString; }
            set
            {
                if (_configProviderString != value)
                {
                    _configProviderString = value;
                    OnPropertyChanged("ConfigProviderString");
                }
            }
        }
        private string _logProviderString = null;

        public string LogProviderString
        {
            get { return _logProviderString; }
            set
            {
                if (_logProviderString != value)
                {
                    _logProviderString = value;
                    OnPropertyChanged("LogProviderString");
                }
            }
        }

        #endregion
        private DbType _dbType;
        private DbType _lastdbType;

        /// <summary>
        /// The setter runs in order: GetConfig replaces the provider strings, TypeSelectChanged
        /// rebuilds the sub-view while _lastdbType still holds the previous type, and only then is
        /// _lastdbType updated. Changing that order would change which model the sub-view edits.
        /// </summary>
        [Required]
        [DisplayName("数据库类型")]
        public DbType SelectedDbType
        {
            get
            {
                return _dbType;
            }
            set
            {
                _dbType = value;
                // Set even when the same type is chosen again.
                IsModify = true;
                GetConfig(_dbType);
                this.TypeSelectChanged(_dbType);
                _lastdbType = _dbType;
                OnPropertyChanged("SelectedDbType");
            }
        }
        public void TypeSelectChanged(DbType dbType)
        {
            var connectionStrRes = Model as ConnectionStrResource;
            // The stored model is reused only when the type matches the previous selection. For
            // example, with a model loaded as MySql, picking Oracle gives the sub-view a blank
            // resource. Picking MySql again also gives a blank one, because the previous type was
            // Oracle.
            if (_lastdbType!=this.SelectedDbType)
            {
                connectionStrRes = new ConnectionStrResource();
            }
            switch (dbType)
            {
                case DbType.Influxdb:
                    this.DbBaseView = (new DatabaseView.InfluxdbConfigView(new ViewModel.DatabaseViewModel.InfluxdbConfigViewModel(connectionStrRes)));
                    break;
                case DbType.SqlServer:
                    this.DbBaseView = (new DatabaseView.SqlServerConfigView(new ViewModel.DatabaseViewModel.SqlServerConfigViewModel(connectionStrRes)));
                    break;
                case DbType.Oracle:
                    this.DbBaseView = (new DatabaseView.OracleConfigView(new ViewModel.DatabaseViewModel.OracleConfigViewModel(connectionStrRes)));
                    break;
                case DbType.MySql:
                    this.DbBaseView = (new DatabaseView.MySqlConfigView(new ViewModel.DatabaseViewModel.MySqlConfigViewModel(connectionStrRes)));
                    break;
                case DbType.Sqlite:
                    this.DbBaseView = (new DatabaseView.SqliteConfigView(new ViewModel.DatabaseViewModel.SqliteConfigViewModel(connectionStrRes)));
                    break;
                // An unhandled value keeps the old DbBaseView, but the change event is still
                // raised.
                default:
                    break;
            }
            OnPropertyChanged("DbBaseView");
        }
        private void GetConfig(DbType dbType)
        {
            string typeName = dbType.ToString();
            // A type missing from ConfigDic, or any type before Init runs, leaves the provider
            // strings unchanged.
            if (ConfigDic.ContainsKey(typeName))
            {
                this.ClientProviderString = ConfigDic[typeName].ClientString;
                this.ConfigProviderString = ConfigDic[typeName].ConfigString;
                this.LogProviderString = ConfigDic[typeName].LogString;
            }
        }
        public override void SaveModel()
        {
            if (Model!= null)
            {
                // The sub-view saves first because its model may be the blank resource made on a
                // type change, and that object replaces Model.
                DbBaseView.SaveModel();
                // The type is stored by enum name, which is the form Enum.Parse reads back in
                // LoadModel and in the view's constructor.
                Model = DbBaseView.ViewModel.Model;
                (Model as ConnectionStrResource).DbType = Enum.GetName(typeof(DbType), this.SelectedDbType);
            }
            else
            {
                // With no Model, an empty resource with no type is written to the device.
                Model = new ConnectionStrResource();
            } 
            (Device.ProtocolConfig as DataBase.DataBaseConfig).ConnectionStrResource = Model as ConnectionStrResource;
            // Cleared after the write so the dialog no longer counts the edit as pending.
            this.IsModify = false;
        }
    }
    /// <summary>
    /// One row of ConfigDic: a display name plus "type, assembly" strings for the client, config
    /// and log providers.
    /// </summary>
    public class DbTypeConfig
    {
        public string Name { get; set; }
        public string ClientString { get; set; }
        public string ConfigString { get; set; }
        public string LogString { get; set; }
    }
}
