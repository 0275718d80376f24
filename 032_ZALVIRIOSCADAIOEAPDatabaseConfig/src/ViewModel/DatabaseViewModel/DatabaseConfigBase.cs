/*
 * Holds the editable settings of one database connection as a bindable view model. The constructor
 * makes the given ConnectionStrResource the Model, and LoadModel copies its ConnectionConfig into
 * the properties; SaveModel builds a new CustConfig from the properties and writes it back.
 * Setters raise change notices, and most of them also set IsModify. A connection test runs on a
 * background thread that polls a task from TestConnectAsync once a second for up to Timeout
 * seconds, then raises ConnectSucess or ConnectFailure unless Exit was called. Subclasses supply
 * the client through GetClient; it is kept in DBClient and used afterwards by GetTables.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 数据库配置基类
    /// </summary>
    public abstract class DatabaseConfigBase : BaseViewModel
    {
        private string _serverName;
        /// <summary>
        /// 数据库名-不同数据库的OMS配置 数据库名称不同
        /// </summary>
        protected string _dbName;
        private string _userName;
        private DbType _dbType;
        private int _timeout;
        private string _tableName;
        private List<string> _tables;
        private List<string> _databases;
        private LoginMode _loginMode;
        private string _displayPassword;
        private bool _unAdmin;
        private bool _canEdit;
        private string _connectMessage;
        private string _ip;
        /// <summary>
        /// 连接数据库
        /// </summary>
        public event EventHandler ConnectSucess;

        /// <summary>
        /// 连接数据库异常
        /// </summary>
        public event EventHandler ConnectFailure;

        /// <summary>
        /// 强制退出
        /// </summary>
        protected bool _exit;
        /// <summary>
        /// 数据库操作辅助类
        /// </summary>
        protected IDBClient DBClient;
        /// <summary>
        /// 数据库连接资源类
        /// </summary>
        protected ConnectionStrResource connectionStrResource;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_connectionStrResource">数据库连接资源类</param>
        public DatabaseConfigBase(ConnectionStrResource _connectionStrResource)
        {
            // Model must be set before LoadModel, which reads it; LoadModel and Init are virtual,
            // so a subclass override runs here, before the subclass constructor body.
            connectionStrResource = _connectionStrResource;
            Model = connectionStrResource;
            CanEdit = true;
            LoadModel();
            Init();
        }

        #region 属性

        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool CanEdit
        {
            get { return _canEdit; }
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
        /// 表集合
        /// </summary>
        public List<string> Tables
        {
            get { return _tables ?? (_tables = new List<string>()); }
            set
            {
                _tables = value;
                OnPropertyChanged("Tables");
            }
        }
        /// <summary>
        /// 数据库集合
        /// </summary>
        public List<string> Databases
        {
            get { return _databases ?? (_databases = new List<string>()); }
            set
            {
                _databases = value;
                OnPropertyChanged("Databases");
            }
        }

        /// <summary>
        /// ip地址
        /// </summary>
        public string Ip
        {
            get { return _ip; }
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
        /// 提示信息
        /// </summary>
        public string ConnectMessage
        {
            get { return _connectMessage; }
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
        protected int _portNo;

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
        /// 服务器
        /// </summary>
        [DisplayName("服务器")]
        [Required]
        public virtual string ServerName
        {
            // A null server name reads as "." and is stored on that first read, so the getter
            // never returns null.
            get { return _serverName ?? (_serverName = "."); }
            set
            {
                if (_serverName != value)
                {
                    _serverName = value;
                    if(_serverName.Contains(":"))
                    {
                        var serverInfo = GetServerInfo(value);
                        Ip = serverInfo.Ip;
                        PortNo = serverInfo.PortNo;
                    }
                    else
                    {
                        Ip = _serverName;
                    }
                    
                    IsModify = true;
                    OnPropertyChanged("ServerName");
                }
            }
        }

        /// <summary>
        /// The port is the text after the last colon, and Ip is the value with ":port" removed;
        /// when the port text is not a number, the warning is logged and the returned ServerInfo
        /// keeps Ip null and PortNo 0.
        /// </summary>
        private ServerInfo GetServerInfo(string value)
        {
            ServerInfo serverInfo = new ServerInfo();
            try
            {
                serverInfo.PortNo = Convert.ToInt32(value.Split(':').Last());
                serverInfo.Ip = value.Replace($":{serverInfo.PortNo}", "");
            }
            catch (Exception ex)
            {
                Logger.Warn("服务器和端口格式出错" + ex.Message);
            }
            return serverInfo;
        }

        /// <summary>
        /// 登陆方式
        /// </summary>
        [DisplayName("登陆方式")]
        public LoginMode LoginMode
        {
            get { return _loginMode; }
            set
            {
                // Windows login sets UnAdmin to false; every other mode sets it to true.
                if (value != _loginMode)
                {
                    _loginMode = value;
                    if (_loginMode == LoginMode.Windows)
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
        /// Stored as IsAdmin by SaveModel and read back from IsAdmin by LoadModel, but also
        /// overwritten whenever LoginMode changes.
        /// </summary>
        public bool UnAdmin
        {
            get { return _unAdmin; }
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
        /// 数据库名
        /// </summary>
        public virtual string DbName
        {
            get { return _dbName; }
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
        [DisplayName("用户名")]
        public string UserName
        {
            get { return _userName; }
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
        [DisplayName("超时")]
        public int Timeout
        {
            get
            {
                // A timeout of 0 reads as 15 and is stored; Connect uses it as the number of
                // one-second polls.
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
        /// 强制退出
        /// </summary>
        public virtual void Exit()
        {
            // The flag ends the polling loop in Connect and stops TestConnect from raising either
            // event; TestConnect clears it again at its next start.
            _exit = true;
        }

        /// <summary>
        /// Holds the real password text, while DisplayPassword holds only asterisks.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        [DisplayName("密码")]
        public string DisplayPassword
        {
            get { return _displayPassword; }
            set
            {
                if (_displayPassword != value)
                {
                    // GetPassword works from the old Password, so it must run before the display
                    // text is replaced by one asterisk per character.
                    Password = GetPassword(value);
                    _displayPassword = EncryptPassword(value);
                    OnPropertyChanged("DisplayPassword");
                }
            }
        }

        /// <summary>
        /// 表
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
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

        /// <summary>
        /// 获取实际密码
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetPassword(string value)
        {
            // Null, empty or asterisk-free input is taken as the new password itself.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (!value.Contains("*"))
            {
                return value;
            }

            // Shortening the mask keeps the matching prefix: with Password "abc", the value "**"
            // gives "ab".
            if (value.All(c => c == '*') && Password != null && value.Length < Password.Length)
            {
                return Password.Substring(0, value.Length);
            }

            // Otherwise the last character is taken as newly typed and appended: with Password
            // "abc", the value "***d" gives "abcd".
            if (value.Length > 1)
            {
                string last = value.Substring(value.Length - 1, 1);
                Password += last;
                return Password;
            }

            // A single character that matched none of the rules above is returned unchanged.
            return value;
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string EncryptPassword(string value)
        {
            // Returns one asterisk per character, so "abc" becomes "***"; null gives an empty
            // string.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            string encryptStr = String.Empty;
            foreach (var _ in value)
            {
                encryptStr += "*";
            }
            return encryptStr;
        }
        #endregion

        /// <summary>
        /// 登陆模式集合
        /// </summary>
        public Dictionary<int, string> LogModeDic = new Dictionary<int, string>();
        /// <summary>
        /// Shared by GetTables and TestConnectAsync.
        /// </summary>
        protected DatabaseHelper databaseHelper = new DatabaseHelper();

        #region 方法

        /// <summary>
        /// 初始化
        /// </summary>
        protected virtual void Init()
        {
            // Clearing first keeps a repeated Init from adding a key twice, which Dictionary.Add
            // would reject with an exception; each LoginMode value maps to its description.
            LogModeDic.Clear();
            foreach (LoginMode name in Enum.GetValues(typeof(LoginMode)))
            {
                LogModeDic.Add((int)name, EnumHelper.ToDescription(name));
            }
        }

        /// <summary>
        /// 获取连接客户端
        /// </summary>
        /// <returns></returns>
        protected abstract IDBClient GetClient();

        /// <summary>
        /// 获取数据库
        /// </summary>
        public virtual void GetDatabases()
        {
            // Only raises the change notice; the list itself is left as it is.
            OnPropertyChanged("Databases");
        }

        /// <summary>
        /// 获取表
        /// </summary>
        public virtual void GetTables()
        {
            // DBClient is set only by a connection test, so until one has run this does nothing; a
            // failed query is logged and Tables keeps its old content.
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
                    Logger.Error("获取表失败,错误信息" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 连接数据库
        /// </summary>
        public void TestConnect()
        {
            try
            {
                // A test stopped earlier must not stop this one.
                _exit = false;
                // Connect blocks with Thread.Sleep, so it runs on its own background thread, which
                // does not keep the process alive; the events are raised on that thread with a
                // null sender.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    var result = Connect();
                    // After Exit neither event is raised, even if the connection succeeded.
                    if (!_exit)
                    {
                        if (result)
                        {
                            ConnectSucess?.Invoke(null, new EventArgs());
                            return;
                        }
                        ConnectFailure?.Invoke(null, new EventArgs());
                    }
                }));
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 连接数据库
        /// </summary>
        private bool Connect()
        {
            // The task starts at once while editing is disabled for the wait. With Timeout 15 and
            // a task that never finishes, the message counts 1 to 15, about 15 seconds pass and
            // the result is false. A completed task ends the loop with its own result.
            Task<bool> ctsTask = TestConnectAsync();
            int seconds = 0;
            CanEdit = false;
            var isConnect = false;
            while (seconds < Timeout && !_exit)
            {
                if (ctsTask.IsCompleted)
                {
                    if (ctsTask.Result)
                    {
                        isConnect = true;
                        break;
                    }
                    else
                    {
                        isConnect = false;
                        break;
                    }
                }
                else
                {
                    ConnectMessage = $"正在连接...{seconds + 1}";
                    seconds++;
                    Thread.Sleep(1000);
                }
            }
            // Reached on every way out of the loop, so editing is always re-enabled and the
            // message cleared.
            CanEdit = true;
            ConnectMessage = string.Empty;
            return isConnect;
        }

        /// <summary>
        /// 异步测试连接
        /// </summary>
        /// <returns></returns>
        public Task<bool> TestConnectAsync()
        {
            // Runs on the thread pool and replaces DBClient on each test, even when the test then
            // fails.
            return Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    DBClient = GetClient();
                    var result = databaseHelper.TestConnect(DBClient, out string errMsg);
                    if (!result)
                    {
                        Logger.Warn("连接数据库异常" + errMsg);
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // A client that cannot be made or tested counts as a failed connection.
                    Logger.Warn("连接数据库异常" + ex.Message);
                    // Because the exception is caught here, ctsTask.Result in Connect returns
                    // false instead of throwing.
                    return false;
                }
            });
        }

        /// <summary>
        /// The decrypted password from the last load; SaveModel compares against it to tell whether
        /// the password was changed.
        /// </summary>
        private string _cachePassword;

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
                // An unchanged password keeps the stored encrypted text, and a changed one is
                // encrypted again with DesEncrypt.
                custConfig.Password = Password == _cachePassword ? config.ConnectionConfig?.Password : ResourceHelper.DesEncrypt(Password); //为了配合现有的加密解密方式，重新利用反向密钥解密再加密
                custConfig.Timeout = Timeout;
                custConfig.IsAdmin = UnAdmin;
                // A new CustConfig replaces the old one, so values of the old config not copied
                // above are not kept.
                config.ConnectionConfig = custConfig;
                config.TableName = TableName;
            }
        }

        /// <summary>
        /// 加载模型参数
        /// </summary>
        public override void LoadModel()
        {
            // With no ConnectionConfig nothing is loaded, and the properties keep their defaults.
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
                // This setter runs GetPassword, which is why Password is set again directly on the
                // next line.
                DisplayPassword = des1;
                // The stored password is taken as it is, even when it holds '*'.
                Password = des1;
                // Matching the cache makes SaveModel keep the stored cipher text unless the user
                // types a new password.
                _cachePassword = des1;
                UnAdmin = data.ConnectionConfig.IsAdmin;
                // Set after UnAdmin, so a change of mode here overrides the loaded IsAdmin value.
                LoginMode = data.LoginMode;
                TableName = data.TableName;
                // Seeds the lists with the saved names so they can be shown before any query; Add
                // raises no change notice, hence the explicit ones below.
                Tables.Add(TableName);
                Databases.Add(DbName);
                OnPropertyChanged("Tables");
                OnPropertyChanged("Databases");
            }
        }
        #endregion
    }

    /// <summary>
    /// 服务器信息
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// IP地址
        /// </summary>
        public string Ip { get; set; }
        /// <summary>
        /// 端口号
        /// </summary>
        public int PortNo { get; set; }
    }
}
