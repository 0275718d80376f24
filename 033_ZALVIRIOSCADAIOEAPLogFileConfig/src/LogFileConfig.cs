/*
 * Defines the configuration record for a log-file device and a view model that edits its protocol
 * settings. LoadModel must run first: it attaches or reuses the device's LogFile.LogFileConfig,
 * copies its values into change-notifying properties and subscribes to changes inside the two
 * FileConfig objects. SaveModel writes the edited values back into that same object, and
 * OtherError relies on the file configs LoadModel filled in.
 */
using ZALVIRIO.SCADA.IO.EAP.LogFile;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.EAP.LogFileConfig
{
    /// <summary>
    /// 日志设备配置信息
    /// </summary>
    public class LogFileConfigInfo : DeviceConfigInfo
    {
        /// <summary>
        /// 协议配置视图程序集
        /// </summary>
        public override string ProtocolType { get; set; } = $"{typeof(LogFileConfigView).FullName}," + $"{typeof(LogFileConfigViewModel).Assembly.GetName().Name}.dll";

        /// <summary>
        /// The empty tag and channel type strings show this device type sets no tag, local or
        /// remote channel configuration views.
        /// </summary>
        public override string IOTagConfigType { get; set; }

        public override string LocalChannelType { get; set; }

        public override string RemoteChannelType { get; set; }
    }

    /// <summary>
    /// 逻辑文件配置视图模型类
    /// </summary>
    public class LogFileConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// 逻辑文件协议设备配置
        /// </summary>
        private LogFile.LogFileConfig _logFileCofig;

        /// <summary>
        /// 逻辑文件路径
        /// </summary>
        private FileConfig _LogPath;

        /// <summary>
        /// 旧数据文件路径
        /// </summary>
        private FileConfig _OldFilePath;

        /// <summary>
        ///  读取周期（毫秒）
        /// </summary>
        private int _ReadCycle;

        /// <summary>
        /// 日志过期天数
        /// </summary>
        private int _LogExpireDay;

        /// <summary>
        /// 日志类型  EAP   2016-6-28 23:47:28   WM_DIVERT_START|DIV005.out:H
        /// </summary>
        private string _ContentType;

        public LogFileConfigViewModel(BaseDevice device) : base(device)
        {

        }

        /// <summary>
        /// 日志位置 
        /// </summary>
        [DisplayName("日志位置")]
        public FileConfig DataFileConfig
        {
            get
            {
                return _LogPath;
            }set
            {
                // A notification is raised only when the value actually differs, so assigning the
                // current value again notifies no listener.
                if (value != _LogPath)
                {
                    _LogPath = value;
                    OnPropertyChanged(nameof(DataFileConfig));
                }
            }
        }

        /// <summary>
        ///  历史日志保存位置
        /// </summary>
        [DisplayName("历史日志保存位置")]
        public FileConfig HistoryFileConfig
        {
            get
            {
                return _OldFilePath;
            }
            set
            {
                if (value != _OldFilePath)
                {
                    _OldFilePath = value;
                    OnPropertyChanged(nameof(HistoryFileConfig));
                }
            }
        }

        /// <summary>
        /// 读取周期
        /// </summary>
        [DisplayName("读取周期(ms)")]
        public int ReadCycle
        {
            get
            {
                return _ReadCycle;
            }
            set
            {
                if (value != _ReadCycle)
                {
                    _ReadCycle = value;
                    OnPropertyChanged(nameof(ReadCycle));
                }
            }
        }

        /// <summary>
        /// 日志过期天数
        /// </summary>
        [DisplayName("旧日志过期天数")]
        public int LogExpireDay
        {
            get
            {
                return _LogExpireDay;
            }
            set
            {
                if (value != _LogExpireDay)
                {
                    _LogExpireDay = value;
                    OnPropertyChanged(nameof(LogExpireDay));
                }
            }
        }

        /// <summary>
        /// 日志类型
        /// </summary>
        [DisplayName("内容格式")]
        [ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute.Limitative]
        public string ContentType
        {
            get
            {
                return _ContentType;
            }
            set
            {
                if (value != _ContentType)
                {
                    _ContentType = value;
                    OnPropertyChanged(nameof(ContentType));
                }
            }
        }

        /// <summary>
        /// 加载设备配置
        /// </summary>
        public override void LoadModel()
        {
            // A device without protocol settings gets a default LogFile.LogFileConfig attached, so
            // the fields below always have an object to read from and SaveModel has one to write
            // into.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new LogFile.LogFileConfig();
            }
            // The view model keeps this reference, which is the same object as
            // Device.ProtocolConfig, so SaveModel's writes land directly on the device's
            // configuration.
            _logFileCofig = Device.ProtocolConfig as LogFile.LogFileConfig;
            HistoryFileConfig = _logFileCofig.HistoryFileConfig;
            DataFileConfig = _logFileCofig.DataFileConfig;
            LogExpireDay = _logFileCofig.LogExpireDay;
            ReadCycle = _logFileCofig.ReadCycle;
            // The modified flag is cleared here, after four of the values are loaded but before
            // ContentType is assigned.
            IsModify = false;
            ContentType = _logFileCofig.ContentType;
            // Handlers are attached to whatever FileConfig objects were just loaded, so an edit
            // inside a file setting raises a change on the outer property.
            DataFileConfig.PropertyChanged += DataFileConfig_PropertyChanged;
            HistoryFileConfig.PropertyChanged += HistoryFileConfig_PropertyChanged;
        }

        /// <summary>
        /// 历史文件配置值改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HistoryFileConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards a change inside the history FileConfig as a change of HistoryFileConfig
            // itself, which lets listeners on the view model react to nested edits.
            OnPropertyChanged(nameof(HistoryFileConfig));
        }

        /// <summary>
        /// 数据文件配置值改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataFileConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Does the same for the data FileConfig, re-raising the change under the
            // DataFileConfig name.
            OnPropertyChanged(nameof(DataFileConfig));
        }

        /// <summary>
        /// 保存设备配置
        /// </summary>
        public override void SaveModel()
        {
            // Properties are copied back one by one, and IsModify is cleared only after all five
            // are written.
            _logFileCofig.HistoryFileConfig = HistoryFileConfig;
            _logFileCofig.DataFileConfig = DataFileConfig;
            _logFileCofig.LogExpireDay = LogExpireDay;
            _logFileCofig.ReadCycle = ReadCycle;
            _logFileCofig.ContentType = ContentType;
            IsModify = false;
        }

        /// <summary>
        /// 其它验证
        /// </summary>
        /// <returns>错误信息，无错误则返回string.Empty</returns>
        public override string OtherError()
        {
            // The check compares only LogLocation: when both locations equal the same value, the
            // message is set, otherwise the result starts as string.Empty.
            string errorString = DataFileConfig.LogLocation == HistoryFileConfig.LogLocation ? "日志文件位置和历史文件位置不能相同" : string.Empty;
            // Base errors are appended after a CRLF. If both checks fail the result is this
            // message, a line break, then the base text; if only the base fails the result starts
            // with the line break because errorString is empty.
            if (!string.IsNullOrEmpty(base.OtherError()))
            {
                return errorString + "\r\n" + base.OtherError();
            }
            return errorString;
        }
    }
}
