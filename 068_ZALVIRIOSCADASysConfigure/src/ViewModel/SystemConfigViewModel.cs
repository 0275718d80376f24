/*
 * Copies a SystemConfig into bindable properties on construction and copies them back in Save,
 * which then hands the object to SystemConfigService. Most setters raise OnPropertyChanged only
 * when the value differs. IP rejects anything that is not a dotted IPv4 address, and Port ignores
 * values of zero or less. The exit password is held as RunnerExitPassword for editing,
 * CachePassword for the loaded value, and RunnerExitSrcPassword. Save uses CancelSavePassWord, set
 * by the view's confirm handler, to choose between the edited and the cached value.
 */
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.UICommon;
using System.Windows;

namespace ZALVIRIO.SCADA.SysConfigure.ViewModel
{
    public class SystemConfigViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Config object read by Init and written by Save; the view model keeps it for its whole
        /// lifetime.
        /// </summary>
        private SystemConfig _config;

        private string _settingTitle;
        public string SettingTitle
        {
            get { return _settingTitle; }
            set
            {
                if (value != _settingTitle)
                {
                    _settingTitle = value;
                    OnPropertyChanged("SettingTitle");
                }
            }
        }

        private UIElement _settingContent;
        public UIElement SettingContent
        {
            get { return _settingContent; }
            set
            {
                if (value != _settingContent)
                {
                    _settingContent = value;
                    OnPropertyChanged("SettingContent");
                }
            }
        }

        /// <summary>
        /// Unlike most properties here, this setter raises the change notification even when the
        /// value is unchanged.
        /// </summary>
        private bool _isPullToSMOM;
        public bool IsPullToSMOM
        {
            get { return _isPullToSMOM; }
            set
            {
                _isPullToSMOM = value;
                OnPropertyChanged("IsPullToSMOM");
            }
        }

        private string _ip;
        public string IP
        {
            get { return _ip; }
            set
            {
                // A rejected address shows a message box and returns before assignment, so _ip
                // keeps its previous value. That value is null if the first value from Init is
                // invalid.
                if (value != _ip)
                {
                    if (!IsValid(value))
                    {
                        System.Windows.Forms.MessageBox.Show("IP地址非法", "提示");
                        return;
                    }
                    _ip = value;
                    OnPropertyChanged("IP");
                }
            }
        }

        private int _port;
        public int Port
        {
            get { return _port; }
            set
            {
                // Zero and negative ports are ignored silently, and no upper limit is checked, so
                // 70000 is accepted.
                if (_port != value && value > 0)
                {
                    _port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        /// <summary>
        /// ProjectDirPath and LocalLogPath notify on every set, even when the folder dialog returns
        /// the same path.
        /// </summary>
        private string _projectDirPath;
        public string ProjectDirPath
        {
            get { return _projectDirPath; }
            set
            {
                _projectDirPath = value;
                OnPropertyChanged("ProjectDirPath");
            }
        }
        private string _localLogPath;
        public string LocalLogPath
        {
            get { return _localLogPath; }
            set
            {
                _localLogPath = value;
                OnPropertyChanged("LocalLogPath");
            }
        }

        private bool _enableSwagger;
        public bool EnableSwagger
        {
            get { return _enableSwagger; }
            set
            {
                if (value != _enableSwagger)
                {
                    _enableSwagger = value;
                    OnPropertyChanged("EnableSwagger");
                }
            }
        }

        private bool _enableMortoring;
        public bool EnableMortoring
        {
            get { return _enableMortoring; }
            set
            {
                if (value != _enableMortoring)
                {
                    _enableMortoring = value;
                    OnPropertyChanged("EnableMortoring");
                }
            }
        }

        private bool _useWPFVersion;
        public bool UseWPFVersion
        {
            get { return _useWPFVersion; }
            set
            {
                if (value != _useWPFVersion)
                {
                    _useWPFVersion = value;
                    OnPropertyChanged("UseWPFVersion");
                }
            }
        }

        private bool _RunnerExitNeedPassword;
        public bool RunnerExitNeedPassword
        {
            get { return _RunnerExitNeedPassword; }
            set
            {
                if (value != _RunnerExitNeedPassword)
                {
                    _RunnerExitNeedPassword = value;
                    // Turning the requirement off clears the editable password through its setter,
                    // which also sets IsModify. Turning it on leaves the password as it was.
                    if (!value)
                    {
                        RunnerExitPassword = string.Empty;
                    }
                    OnPropertyChanged("RunnerExitNeedPassword");
                }
            }
        }

        /// <summary>
        /// Holds the value loaded from the config. Save writes it back unchanged when
        /// CancelSavePassWord is false, and the view compares the MD5 of the edited password
        /// against it.
        /// </summary>
        public string CachePassword { get; set; }

        public bool CancelSavePassWord { get; set; }

        private string _RunnerExitPassword;

        public string RunnerExitPassword
        {
            get { return _RunnerExitPassword; }
            set
            {
                if (value != _RunnerExitPassword)
                {
                    // Only values shorter than 32 characters are stored and flag IsModify. A value
                    // of 32 or more characters is dropped, but the change notification still
                    // fires. Init bypasses this limit by writing the field directly.
                    if (value.Length < 32)
                    {
                        _RunnerExitPassword = value;
                        IsModify = true;
                    }
                    OnPropertyChanged("RunnerExitPassword");
                }
            }
        }

        /// <summary>
        /// Set from the config in Init, and set nowhere else in this class.
        /// </summary>
        private string _runnerExitSrcPassword = "";

        public string RunnerExitSrcPassword
        {
            get { return _runnerExitSrcPassword; }
            set
            {
                if (value != _runnerExitSrcPassword)
                {
                    _runnerExitSrcPassword = value;
                    OnPropertyChanged("RunnerExitSrcPassword");
                }
            }
        }

        private bool _isPullMELLARIALog;
        public bool IsPullMELLARIALog
        {
            get{ return _isPullMELLARIALog;}
            set
            {
                if (value != _isPullMELLARIALog)
                {
                    _isPullMELLARIALog = value;
                    OnPropertyChanged("IsPullMELLARIALog");
                }
            }
        }

        private string _MELLARIALogServerIp;
        public string MELLARIALogServerIp
        {
            get { return _MELLARIALogServerIp; }
            set
            {
                if (value != _MELLARIALogServerIp)
                {
                    _MELLARIALogServerIp = value;
                    OnPropertyChanged("MELLARIALogServerIp");
                }
            }
        }

        private int _MELLARIALogServerPort;
        public int MELLARIALogServerPort
        {
            get { return _MELLARIALogServerPort; }
            set
            {
                if (value != _MELLARIALogServerPort)
                {
                    _MELLARIALogServerPort = value;
                    OnPropertyChanged("MELLARIALogServerPort");
                }
            }
        }

        private string _Language;
        public string Language
        {
            get { return _Language; }
            set
            {
                if (value != _Language)
                {
                    _Language = value;
                    OnPropertyChanged("Language");
                }
            }
        }

        public SystemConfigViewModel(SystemConfig config)
        {
            _config = config;
            Init();
        }

        private void Init()
        {
            IsPullToSMOM = _config.LogConfig.IsPullSMOMLog;
            // An invalid stored IP triggers the setter's message box during construction.
            IP = _config.LogConfig.IP;
            Port = _config.LogConfig.Port;
            LocalLogPath = _config.LogConfig.LocalLogPath;
            ProjectDirPath = _config.ProjectConfig.ProjectDirPath;
            EnableMortoring = _config.EnableMortoring;
            EnableSwagger = _config.EnableSwagger;
            UseWPFVersion = _config.UseWPFVersion;
            // RunnerExitNeedPassword is set before the password field, so the setter's clearing
            // step cannot wipe the value loaded next. The field is written directly because the
            // RunnerExitPassword setter would refuse a stored value of 32 or more characters.
            RunnerExitNeedPassword = _config.RunnerExitNeedPassword;
            _RunnerExitPassword = _config.RunnerExitPassword;
            CachePassword = _config.RunnerExitPassword;
            RunnerExitSrcPassword = _config.RunnerExitPassword;
            IsPullMELLARIALog = _config.LogConfig.IsPullMELLARIALog;
            MELLARIALogServerIp = _config.LogConfig.MELLARIALogServerIp;
            MELLARIALogServerPort = _config.LogConfig.MELLARIALogServerPort;
            Language = _config.Language;
        }

        internal void Save()
        {
            _config.LogConfig.IsPullSMOMLog = this.IsPullToSMOM;
            _config.LogConfig.IP = this.IP;
            _config.LogConfig.Port = this.Port;
            _config.LogConfig.LocalLogPath = this.LocalLogPath;
            _config.ProjectConfig.ProjectDirPath = this.ProjectDirPath;
            _config.EnableSwagger = this.EnableSwagger;
            _config.EnableMortoring = this.EnableMortoring;
            _config.UseWPFVersion = this.UseWPFVersion;
            _config.RunnerExitNeedPassword = this.RunnerExitNeedPassword;
            _config.Language = this.Language;
            // When true, the edited password is stored: values longer than 31 characters are saved
            // as they are, and shorter ones are hashed with MD5 over UTF-8. Example: abc is
            // hashed, while an unchanged 32-character stored value is saved as is. When false,
            // CachePassword is written back and any edit is discarded.
            if (CancelSavePassWord)
            {
                _config.RunnerExitPassword = RunnerExitPassword.Length > 31
                    ? RunnerExitPassword
                    : Common.Helper.SafetyUtil.MD5(RunnerExitPassword, System.Text.Encoding.UTF8);
            }
            else
            {
                _config.RunnerExitPassword = CachePassword;
            }
            _config.LogConfig.IsPullMELLARIALog = IsPullMELLARIALog;
            _config.LogConfig.MELLARIALogServerIp = MELLARIALogServerIp;
            _config.LogConfig.MELLARIALogServerPort = MELLARIALogServerPort;

            // Every field above is copied before this call, so the service receives the complete
            // edited state.
            SystemConfigService.GetInstance().Save(_config);
        }

        private bool IsValid(string value)
        {
            if (!string.IsNullOrEmpty(value) && System.Text.RegularExpressions.Regex.IsMatch(value, @"^(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])\.(25[0-5]|2[0-4][0-9]|1[0-9][0-9]|[1-9]?[0-9])$"))
            {
                return true;
            }
            return false;
        }
    }
}
