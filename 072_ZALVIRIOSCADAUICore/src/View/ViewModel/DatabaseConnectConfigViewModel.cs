/*
 * Edits one IConnectionConfig through bindable properties: LoadModel copies the model in, and
 * SaveModel writes the properties back and reassigns Model. The password is held twice, as the
 * real text in Password and as a run of asterisks in DisplayPassword. The DisplayPassword setter
 * turns each edit of the masked text into a new Password through GetPassword. An empty stored
 * database name stands for the project name on both load and save. Clone makes a detached copy
 * that points back at its source through ParentViewModel, and SaveParentViewModel copies the
 * copy's edits into that source.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media.Media3D;

using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Enum;
using System.CodeDom;
using ZALVIRIO.SCADA.InfluxDB.Entities;

namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    /// <summary>
    /// 连接配置
    /// </summary>
    public class DatabaseConnectConfigViewModel : BaseViewModel
    {
        #region 服务器实例名称
        private string _serverName;
        /// <summary>
        /// 服务器实例名称
        /// </summary>
        [DisplayName("服务器名称")]
        [AutoViewProperty("服务器名称", LanguageSourceKey = "ServerName")]
        public string ServerName
        {
            get { return _serverName; }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    OnPropertyChanged("ServerName");
                }
            }
        }
        #endregion

        #region 数据库名称
        private string _databaseName;
        /// <summary>
        /// 数据库名称
        /// </summary>
        [DisplayName("数据库名称")]
        [AutoViewProperty("数据库名称", LanguageSourceKey = "DatabaseName")]
        public string DatabaseName
        {
            get { return _databaseName; }
            set
            {
                if (_databaseName != value)
                {
                    _databaseName = value;
                    OnPropertyChanged("DatabaseName");
                }
            }
        }
        #endregion

        #region 用户名
        private string _userName;
        /// <summary>
        /// 用户名
        /// </summary>
        [DisplayName("用户名")]
        [AutoViewProperty("用户名", LanguageSourceKey = "Username")]
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                }
            }
        }
        #endregion

        #region 密码

        /// <summary>
        /// Holds the real password. DisplayPassword's setter keeps it in step, SaveModel writes it
        /// to the model, and SaveParentViewModel sets it on the parent directly.
        /// </summary>
        public string Password { get; set; }

        private string _displayPassword;
        /// <summary>
        /// 密码
        /// </summary>
        [DisplayName("密码")]
        [AutoViewProperty("密码", LanguageSourceKey = "Password")]
        public string DisplayPassword
        {
            get { return _displayPassword; }
            set
            {
                if (_displayPassword != value)
                {
                    // Password must be computed before the field changes, because GetPassword
                    // builds on the current Password. The inequality check also stops an unchanged
                    // masked string, such as "***" sent again, from reaching GetPassword.
                    Password = GetPassword(value);
                    _displayPassword = EncryptPassword(value);
                    OnPropertyChanged("DisplayPassword");
                }
            }
        }
        #endregion

        #region 超时(s)
        private int _timeOut;
        /// <summary>
        /// 超时(s)
        /// </summary>
        [DisplayName("超时(s)")]
        [AutoViewProperty("超时(s)", LanguageSourceKey = "Timeout")]
        public int TimeOut
        {
            get { return _timeOut; }
            set
            {
                if (_timeOut != value)
                {
                    _timeOut = value;
                    OnPropertyChanged("TimeOut");
                }
            }
        }
        #endregion
        #region 数据库类型
        private DbType _dbType;
        [AutoViewProperty("数据库类型", LanguageSourceKey = "DatabaseType")]
        public DbType DbType
        {
            get { return _dbType; }
            set
            {
                if (_dbType != value)
                {
                    _dbType = value;
                    OnPropertyChanged("DbType");
                }
            }
        }
        #endregion

        #region 自动释放
        private bool _isAutoCloseConnection;
        /// <summary>
        /// 自动释放
        /// </summary>
        [DisplayName("自动释放")]
        public bool IsAutoCloseConnection
        {
            get { return _isAutoCloseConnection; }
            set
            {
                if (_isAutoCloseConnection != value)
                {
                    _isAutoCloseConnection = value;
                    OnPropertyChanged("IsAutoCloseConnection");
                }
            }
        }
        #endregion

        #region 线程唯一实例化
        private bool _isShardSameThread;
        /// <summary>
        /// 同一线程数据库客户端设置为同一个
        /// </summary>
        [DisplayName("线程对应唯一实例")]
        public bool IsShardSameThread
        {
            get { return _isShardSameThread; }
            set
            {
                if (_isShardSameThread != value)
                {
                    _isShardSameThread = value;
                    OnPropertyChanged("IsShardSameThread");
                }
            }
        }
        #endregion

        /// <summary>
        /// Set only by Clone. On a copy with no parent, SaveParentViewModel returns at once.
        /// </summary>
        public DatabaseConnectConfigViewModel ParentViewModel;

        /// <summary>
        /// The second argument is stored in _type, not in the DatabaseName field.
        /// </summary>
        public DatabaseConnectConfigViewModel(IConnectionConfig connectionConfig, string databaseName)
        {
            Model = connectionConfig;
            _type = databaseName;
            LoadModel();
        }

        /// <summary>
        /// Returns one '*' per character, so "abc" gives "***" and null or empty gives an empty
        /// string.
        /// </summary>
        private string EncryptPassword(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            var encryStr = string.Empty;
            foreach (var tem in value)
            {
                encryStr += '*';
            }
            return encryStr;
        }

        /// <summary>
        /// Used by Clone. With no Model, LoadModel does nothing and SaveModel creates a new
        /// InfluxDbConnectionConfig.
        /// </summary>
        public DatabaseConnectConfigViewModel()
        {
        }

        /// <summary>
        /// Input without '*' is taken as a full new password. Masked input of two or more
        /// characters appends only its last character to Password, e.g. Password "ab" and input
        /// "**c" give "abc". Deleting from the end of the masked text shortens Password; editing
        /// inside the masked text is not reflected.
        /// </summary>
        private string GetPassword(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (!value.Contains("*"))
            {
                return value;
            }
            // Example: Password "abcd" and input "**" give "ab". A masked input as long as
            // Password or longer falls through to the append step below.
            if (value.All(c => c == '*') && Password != null && value.Length < Password.Length)
            {
                return Password.Substring(0, value.Length);
            }

            // A one-character input that reaches this point is "*" with no longer Password to
            // shorten, and it is returned as the password text.
            if (value.Length > 1)
            {
                var valueStr = value.Substring(value.Length - 1, 1);
                Password += valueStr;
                return Password;
            }
            else
            {
                return value;
            }     
        }

        string _type;
        public override void LoadModel()
        {
            var connection = Model as IConnectionConfig;
            if (connection != null)
            {
                ServerName = connection.ServerName;
                // This is written to the field, so no change notification is raised for it. An
                // empty stored name shows the project name: with project "Plant1" and DatabaseName
                // "", the editor shows "Plant1". With no server host, the value is null.
                _databaseName = string.IsNullOrEmpty(connection.DatabaseName)
                    ? ServerHostManager.GetServerHost()?.Project.Name
                    : connection.DatabaseName;
                UserName = connection.UserName;
                // Loading goes through DisplayPassword, so a stored password without '*' becomes
                // Password unchanged and is shown masked.
                DisplayPassword = connection.Password;
                TimeOut = connection.Timeout;
                IsAutoCloseConnection = connection.IsAutoCloseConnection;
                IsShardSameThread = connection.IsShardSameThread;
                // A missing DbType is created on the model itself, so loading alters the model
                // before any save.
                if (connection.DbType == null)
                {
                    connection.DbType = new InfluxDbType();
                }
                // Enum.Parse throws when DbName is null or names no DbType member.
                DbType = (DbType)Enum.Parse(typeof(DbType), connection.DbType?.DbName);

            }
        }

        public override void SaveModel()
        {
            var connection = Model as IConnectionConfig;
            if (connection == null)
                connection = new InfluxDbConnectionConfig();
            connection.ServerName = ServerName;
            // Reverses the load rule: a name equal to the project name is stored as empty. For
            // example, "Plant1" under project "Plant1" saves as "", and later loads show whatever
            // the project name is then.
            connection.DatabaseName = _databaseName == ServerHostManager.GetServerHost()?.Project.Name
                ? string.Empty
                : _databaseName;
            connection.UserName = UserName;

            connection.Password = Password;
            connection.Timeout = TimeOut;
            connection.IsAutoCloseConnection = IsAutoCloseConnection;
            connection.IsShardSameThread = IsShardSameThread;
            // DbName is written only when the model already has a DbType object. If DbType is
            // null, the chosen type is not saved.
            if (connection.DbType != null)
            {
                connection.DbType.DbName = this.DbType.ToString();
            }         
            // Reassigning Model keeps the config created above when the old Model was not an
            // IConnectionConfig. DatabaseConfigViewModel.SaveModel reads it from here.
            Model = connection;
        }

        /// <summary>
        /// Values go through the setters, so DisplayPassword receives the plain Password. When that
        /// password contains no '*', the copy gets the same Password with a fresh mask. The copy
        /// has no Model.
        /// </summary>
        public object Clone()
        {
            var clone = new DatabaseConnectConfigViewModel
            {
                ParentViewModel = this,

                ServerName = ServerName,
                DatabaseName = _databaseName,
                UserName = UserName,
                DisplayPassword = Password,
                TimeOut = TimeOut,
                IsAutoCloseConnection = IsAutoCloseConnection,
                IsShardSameThread = IsShardSameThread,
                DbType=DbType,
            };
            return clone;
        }

        /// <summary>
        /// Copies edits back to the view model this one was cloned from, including DbType.
        /// </summary>
        public void SaveParentViewModel()
        {
            if (ParentViewModel == null)
                return;
            ParentViewModel.ServerName = ServerName;
            // This goes through the parent's DatabaseName setter and raises a change notification,
            // unlike the direct field write in LoadModel.
            ParentViewModel.DatabaseName = _databaseName;
            ParentViewModel.UserName = UserName;
            ParentViewModel.Password = Password;
            ParentViewModel.TimeOut = TimeOut;
            ParentViewModel.IsAutoCloseConnection = IsAutoCloseConnection;
            ParentViewModel.IsShardSameThread = IsShardSameThread;
            ParentViewModel.DbType = DbType;
        }
    }
}
