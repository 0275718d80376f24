/*
 * Holds the editable settings for one database connection as a view model over a
 * ConnectionStrResource, and tests those settings against the server. The constructor stores the
 * resource as Model, calls LoadModel to copy its saved config into the properties, and then calls
 * Init to fill the login-mode list. SaveModel writes the properties back into a new config on the
 * same resource. TestConnect starts a background thread whose Connect polls TestConnectAsync once
 * a second for up to Timeout seconds, then raises ConnectSucess or ConnectFailure unless Exit was
 * called. Subclasses supply GetClient, and the DBClient it builds is kept for later table lookups.
 */
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 数据库连接设置的Vm基类
    /// </summary>
    public abstract class DatabaseConfigBase : BaseViewModel
    {
        #region 属性与字段

        /// <summary>
        /// 是否可编辑
        /// </summary>
        private bool _canEdit;
        /// <summary>
        /// 服务器名/地址
        /// </summary>
        private string _serverName;
        /// <summary>
        /// 数据库名称
        /// </summary>
        protected string _dbName;
        /// <summary>
        ///  用户名
        /// </summary>
        private string _userName;
        /// <summary>
        /// 数据库类型
        /// </summary>
        private DbType _dbType;
        /// <summary>
        /// 超时
        /// </summary>
        private int _timeout;
        /// <summary>
        /// 表名
        /// </summary>
        private string _tableName;
        /// <summary>
        /// 表集合
        /// </summary>
        private List<string> _tables;
        /// <summary>
        /// 数据库集合
        /// </summary>
        private List<string> _databases;
        /// <summary>
        /// 登陆方式
        /// </summary>
        private LoginMode _loginMode;
        /// <summary>
        /// 用户密码
        /// </summary>
        private string _displayPassword;
        /// <summary>
        /// 是否为低权限用户
        /// </summary>
        private bool _unAdmin;
        /// <summary>
        /// 连接状态显示
        /// </summary>
        private string _connectMessage;
        /// <summary>
        /// 终止测试
        /// </summary>
        protected bool _exit;
        /// <summary>
        /// IP
        /// </summary>
        private string _ip;
        /// <summary>
        /// 数据库交互类
        /// </summary>
        protected IDBClient DBClient;
        /// <summary>
        /// 连接字符串配置
        /// </summary>
        protected ConnectionStrResource connectionStrResource;
        /// <summary>
        /// 端口号
        /// </summary>
        protected int _portNo;
        /// <summary>
        /// 载入时的密码
        /// </summary>
        private string _cachePassword;
        /// <summary>
        /// Init fills this with each LoginMode value's integer key and its description text.
        /// </summary>
        public Dictionary<int, string> LogModeDic = new Dictionary<int, string>();
        /// <summary>
        /// 数据库功能辅助类
        /// </summary>
        protected DatabaseHelper databaseHelper = new DatabaseHelper();

        #endregion
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource"></param>
        public DatabaseConfigBase(ConnectionStrResource _connectionStrResource)
        {
            connectionStrResource = _connectionStrResource;
            Model = connectionStrResource;
            CanEdit = true;
            // LoadModel is virtual and runs here, before any subclass constructor body. Init comes
            // after it, so the login-mode list is rebuilt whatever LoadModel did.
            LoadModel();
            Init();
        }

        #endregion

        #region 事件
        /// <summary>
        /// 连接成功
        /// </summary>
        public event EventHandler ConnectSucess;
        /// <summary>
        /// 连接失败
        /// </summary>
        public event EventHandler ConnectFailure;
        #endregion
        #region 属性
        /// <summary> 
        /// 密码 
        /// </summary> 
        public string Password { get; set; }
        /// <summary> 
        /// 是否可编辑
        /// </summary> 
        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }

            set
            {
                if (_canEdit != value)
                {
                    _canEdit = value;
                    OnPropertyChanged("CanEdit");
                }
            }
        }

        /// <summary> 
        /// 表名集合
        /// </summary> 
        public List<string> Tables
        {
            get
            {
                // The list is created on first read, so LoadModel can add to it without a null
                // check.
                return _tables ?? (_tables = new List<string>());
            }
            set
            {
                _tables = value;
                OnPropertyChanged("Tables");
            }
        }

        /// <summary> 
        /// 数据库名集合
        /// </summary> 
        public List<string> Databases
        {
            get
            {
                return _databases ?? (_databases = new List<string>());
            }
            set
            {
                _databases = value;
                OnPropertyChanged("Databases");
            }
        }
        /// <summary> 
        /// 服务器IP
        /// </summary> 
        public string Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                if (_ip != value)
                {
                    _ip = value;
                    OnPropertyChanged("Ip");
                }
            }
        }
        /// <summary> 
        /// 连接消息
        /// </summary> 
        public string ConnectMessage
        {
            get
            {
                return _connectMessage;
            }
            set
            {
                if (_connectMessage != value)
                {
                    _connectMessage = value;
                    OnPropertyChanged("ConnectMessage");
                }
            }
        }
        /// <summary> 
        /// 端口号
        /// </summary> 
        public virtual int PortNo
        {
            get
            {
                return _portNo;
            }
            set
            {
                if (_portNo != value)
                {
                    _portNo = value;
                    OnPropertyChanged("PortNo");
                }
            }
        }
        /// <summary> 
        /// 服务器IP或地址
        /// </summary> 
        [DisplayName(@"服务器")]
        [Required]
        public virtual string ServerName
        {
            get
            {
                // A null server name reads back as "." and is stored, so later reads see the same
                // value.
                return _serverName ?? (_serverName = ".");
            }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    // A value with a colon is split into host and port: "db01:1521" gives Ip
                    // "db01" and PortNo 1521. Without a colon the whole text becomes Ip and PortNo
                    // is left as it was.
                    if (_serverName.Contains(":"))
                    {
                        var serverInfo = GetServerInfo(value);
                        Ip = serverInfo.Ip;
                        PortNo = serverInfo.PortNo;
                    }
                    else
                    {
                        Ip = _serverName;
                    }

                    // Changing the server marks the model modified; changes to Ip or PortNo alone
                    // do not.
                    IsModify = true;
                    OnPropertyChanged("ServerName");
                }
            }
        }

        /// <summary>
        /// Takes the text after the last colon as the port, then removes every ":port" occurrence
        /// to get the host. If that text is not a number, the warning is logged and the ServerInfo
        /// comes back without values from this text.
        /// </summary>
        private ServerInfo GetServerInfo(string value)
        {
            var result = new ServerInfo();
            try
            {
                result.PortNo = Convert.ToInt32(value.Split(':').Last());
                result.Ip = value.Replace($":{result.PortNo}", "");
            }
            catch (Exception ex)
            {
                SCADA.Common.Log.Logger.Warn($"服务器和端口格式出错{ex.Message}");
            }
            return result;
        }

        /// <summary>
        /// 登陆模式
        /// </summary>
        [DisplayName(@"登陆方式")]
        public LoginMode LoginMode
        {
            get
            {
                return _loginMode;
            }
            set
            {
                if (value != _loginMode)
                {
                    _loginMode = value;
                    // Admin login clears UnAdmin and every other mode sets it. This happens only
                    // when the mode actually changes.
                    if (_loginMode == LoginMode.Admin)
                    {
                        UnAdmin = false;
                    }
                    else
                    {
                        UnAdmin = true;
                    }

                    IsModify = true;
                    OnPropertyChanged("LoginMode");
                }
            }
        }

        /// <summary> 
        /// 低权限用户
        /// </summary> 
        public bool UnAdmin
        {
            get
            {
                return _unAdmin;
            }
            set
            {
                if (_unAdmin != value)
                {
                    _unAdmin = value;
                    OnPropertyChanged("UnAdmin");
                }
            }
        }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public virtual string DbName
        {
            get
            {
                return _dbName;
            }
            set
            {
                if (_dbName != value)
                {
                    _dbName = value;
                    IsModify = true;
                    OnPropertyChanged("DbName");
                }
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        [DisplayName(@"用户名")]
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    IsModify = true;
                    OnPropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// 超时
        /// </summary>
        [DisplayName(@"超时")]
        public int Timeout
        {

            get
            {
                // A stored 0, including one set on purpose, reads as 15 seconds. Connect uses this
                // value as its number of one-second polls.
                if (_timeout == 0)
                {
                    _timeout = 15;
                }
                return _timeout;
            }
            set
            {
                if (_timeout != value)
                {
                    _timeout = value;
                    IsModify = true;
                    OnPropertyChanged("Timeout");
                }
            }
        }
        /// <summary> 
        /// 停止测试链接
        /// </summary>
        public virtual void Exit()
        {
            // Stops the polling loop in Connect at its next check and keeps the test's outcome
            // events from being raised.
            _exit = true;
        }
        /// <summary>
        /// 密码
        /// </summary>
        [DisplayName(@"密码")]
        public string DisplayPassword
        {
            get
            {
                return _displayPassword;
            }

            set
            {
                if (_displayPassword != value)
                {
                    // Password is rebuilt from the masked text before the masked copy replaces
                    // _displayPassword. The comparison above is against that masked copy, so a row
                    // of asterisks of the same length is ignored.
                    Password = GetPassword(value);
                    _displayPassword = EncryptPassword(value);
                    OnPropertyChanged("DisplayPassword");
                }
            }
        }

        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get
            {
                return _tableName;
            }
            set
            {
                if (_tableName != value)
                {
                    _tableName = value;
                    IsModify = true;
                    OnPropertyChanged("TableName");
                }
            }
        }



        #endregion







        /// <summary>
        /// Turns what the password box now shows back into real text, using the current Password.
        /// Text with no '*' is taken as typed. All asterisks and shorter than Password means
        /// characters were deleted from the end: with Password "abcd", "**" gives "ab". Otherwise
        /// the last character is taken as newly typed and appended: with Password "ab", "**c" gives
        /// "abc".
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
            if (value.All(c => c == '*') && Password != null && value.Length < Password.Length)
            {
                return Password.Substring(0, value.Length);
            }
            if (value.Length > 1)
            {
                var tail = value.Substring(value.Length - 1, 1);
                Password += tail;
                return Password;
            }
            return value;
        }

        /// <summary>
        /// Returns one '*' per character, so "abc" shows as "***". Null or empty gives an empty
        /// string.
        /// </summary>
        private string EncryptPassword(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            var result = string.Empty;
            foreach (var c in value)
            {
                result += "*";
            }
            return result;
        }

        #region 公共函数
        /// <summary> 
        /// 初始化
        /// </summary> 
        protected virtual void Init()
        {

            // Cleared first so a repeated call does not add duplicate keys, which Dictionary.Add
            // would reject.
            LogModeDic.Clear();
            foreach (LoginMode e in Enum.GetValues(typeof(LoginMode)))//遍历枚举
            {
                LogModeDic.Add((int)e, EnumHelper.ToDescription(e));//获取描述属性
            }
        }
        /// <summary> 
        /// 获取数据库集合
        /// </summary> 
        public virtual void GetDatabases()
        {
            // The base version runs no query; it only raises the change for the current Databases
            // list.
            OnPropertyChanged("Databases");
        }

        /// <summary>
        /// Needs both DBClient, which is set only once TestConnectAsync has built a client, and a
        /// DbName. If either is missing nothing happens. Query errors are logged and Tables stays
        /// as it was.
        /// </summary>
        public virtual void GetTables()
        {
            if (DBClient != null)
            {
                try
                {
                    if (DbName != null)
                    {
                        Tables = databaseHelper.GetTableList(DBClient, DbName);
                        OnPropertyChanged("Tables");
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.Logger.Error($"获取表失败,错误信息{ex.Message}");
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
                // A test stopped earlier must not stop this one.
                _exit = false;
                // The wait in Connect blocks for up to Timeout seconds, so it runs on a background
                // thread. The events are raised on that thread with a null sender.
                new Thread(() =>
                {
                    var success = Connect();
                    // A test stopped by Exit ends without raising either event.
                    if (!_exit)
                    {
                        if (success)
                        {
                            ConnectSucess?.Invoke(null, new EventArgs());
                            return;
                        }

                        ConnectFailure?.Invoke(null, new EventArgs());
                    }
                }) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
            }
        }






        #endregion

        #region 虚函数

        /// <summary>
        /// Starts the async test and checks it once a second, counting up in ConnectMessage, for at
        /// most Timeout checks. With Timeout 15 it gives up after about 15 seconds and returns
        /// false. CanEdit is off while waiting and is restored afterwards. A test still running
        /// when the loop ends is neither awaited nor cancelled.
        /// </summary>
        private bool Connect()
        {
            var task = TestConnectAsync();
            var sec = 0;
            CanEdit = false;
            var tag = false;
            while (sec < Timeout && !_exit)
            {
                if (task.IsCompleted)
                {
                    // Reading task.Result does not block here, because IsCompleted was checked
                    // first.
                    if (task.Result)
                    {
                        tag = true;
                        break;
                    }
                    tag = false;
                    break;
                }
                ConnectMessage = $"正在连接...{sec + 1}";
                sec++;
                Thread.Sleep(1000);
            }

            CanEdit = true;
            ConnectMessage = string.Empty;
            return tag;

        }


        /// <summary> 
        /// 测试连接字符串是否可以连接数据库
        /// </summary>
        /// <returns></returns>
        public Task<bool> TestConnectAsync()
        {
            // Runs on the thread pool. The client it builds is kept in DBClient for GetTables and
            // subclass queries, even when the test fails.
            return Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    DBClient = GetClient();
                    var result = databaseHelper.TestConnect(DBClient, out var message);
                    if (!result)
                    {
                        SCADA.Common.Log.Logger.Warn("连接数据库失败:" + message);
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // A client that cannot be made or tested counts as a failed connection.
                    SCADA.Common.Log.Logger.Warn("连接数据库失败:" + ex.Message);
                    return false;
                }
            });
        }
        /// <summary> 
        /// 获取客户端 
        /// </summary> 
        /// <returns></returns> 
        protected abstract IDBClient GetClient();
        /// <summary> 
        /// 保存属性配置 
        /// </summary> 
        public override void SaveModel()
        {
            // Builds a new config each time and replaces the resource's existing one. If Password
            // still equals the text decrypted at load, the stored encrypted value is reused
            // instead of encrypting again. The flag saved as IsAdmin is taken from UnAdmin, and
            // LoadModel reads it back into UnAdmin.
            if (Model != null)
            {
                var conResource = Model as ConnectionStrResource;
                var config = new CustConfig();
                config.ServerName = ServerName;
                config.DatabaseName = DbName;
                config.UserName = UserName;
                config.Password = Password == _cachePassword
                    ? conResource.ConnectionConfig?.Password
                    : ResourceHelper.DesEncrypt(Password);
                config.Timeout = Timeout;
                config.IsAdmin = UnAdmin;
                conResource.ConnectionConfig = config;
                conResource.TableName = TableName;
            }
        }

        /// <summary> 
        /// 载入配置 
        /// </summary> 
        public override void LoadModel()
        {
            // A missing resource is replaced by an empty one, which has no ConnectionConfig, so no
            // property is loaded.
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
                // SaveModel compares Password against this value to tell whether the password
                // changed after loading.
                _cachePassword = deCryptPassword;
                UnAdmin = conResource.ConnectionConfig.IsAdmin;
                // UnAdmin was just set from the stored flag. LoginMode then recomputes UnAdmin,
                // but only if the stored mode differs from the current one.
                LoginMode = conResource.LoginMode;
                TableName = conResource.TableName;
                // The saved table and database names go into the otherwise empty lists, so they
                // show as chosen before any query runs.
                Tables.Add(TableName);
                Databases.Add(DbName);
                OnPropertyChanged("Tables");
                OnPropertyChanged("Databases");
            }
        }
        #endregion


    }
}
