/*
 * Edits an Omron AOI device's protocol settings through bindable properties that mirror an
 * OmronAOIConfig object. LoadModel takes the device's ProtocolConfig, creating one if it is null.
 * It copies each setting into a property whose setter raises PropertyChanged, subscribes to the
 * two FileConfig objects and clears IsModify. SaveModel copies the properties back into that same
 * config object, so LoadModel must run first, or the stored reference is still null. OtherError
 * adds a check that the log and history locations differ to whatever the base class reports.
 */
using ZALVIRIO.SCADA.IO.SMT;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.OmronAOIConfig
{
    public class OmronAOIViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Holds the config object that LoadModel got from the device; SaveModel writes into this
        /// reference and never reassigns Device.ProtocolConfig.
        /// </summary>
        private IO.OmronAOI.OmronAOIConfig _nxtCofig = null;
        private FileConfig _OKImagePath;
        private FileConfig _NGImagePath;
        private FileConfig _LogPath;
        private FileConfig _OldFilePath;
        private int _ReadCycle;
        private int _LogExpireDay;
        private bool _IsEnableRevise;
        private RemoteIOConfig _RemoteIOConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        public OmronAOIViewModel(ZALVIRIO.SCADA.IOCore.Device.BaseDevice device) : base(device)
        {
        }
        /// <summary>
        /// OK图片位置
        /// </summary>
        [DisplayName("OK图片位置")]
        public FileConfig OKImagePath
        {
            get { return _OKImagePath; }
            set
            {
                // Every setter in this class follows this pattern: assigning a value that is not
                // != to the current one does nothing, so no PropertyChanged is raised for it.
                if (value != _OKImagePath)
                {
                    _OKImagePath = value;
                    this.OnPropertyChanged("OKImagePath");
                }
            }
        }
        /// <summary>
        /// NG图片位置
        /// </summary>
        [DisplayName("NG图片位置")]
        public FileConfig NGImagePath
        {
            get { return _NGImagePath; }
            set
            {
                if (value != _NGImagePath)
                {
                    _NGImagePath = value;
                    this.OnPropertyChanged("NGImagePath");
                }
            }
        }
        /// <summary>
        /// 日志位置
        /// </summary>
        [DisplayName("日志位置")]
        public FileConfig DataFileConfig
        {
            // DataFileConfig is backed by _LogPath and HistoryFileConfig by _OldFilePath, and each
            // raises notifications under the property name rather than the field name.
            get { return _LogPath; }
            set
            {
                if (value != _LogPath)
                {
                    _LogPath = value;
                    this.OnPropertyChanged("DataFileConfig");
                }
            }
        }
        /// <summary>
        /// 历史数据保存位置
        /// </summary>
        [DisplayName("历史日志保存位置")]
        public FileConfig HistoryFileConfig
        {
            get { return _OldFilePath; }
            set
            {
                if (value != _OldFilePath)
                {
                    _OldFilePath = value;
                    this.OnPropertyChanged("HistoryFileConfig");
                }
            }
        }
        /// <summary>
        /// 读取周期
        /// </summary>
        [DisplayName("读取周期(ms)")]
        public int ReadCycle
        {
            get { return _ReadCycle; }
            set
            {
                if (value != _ReadCycle)
                {
                    _ReadCycle = value;
                    this.OnPropertyChanged("ReadCycle");
                }
            }
        }

        /// <summary>
        /// 旧日志清除时间
        /// </summary>
        [DisplayName("旧日志过期天数")]
        public int LogExpireDay
        {
            get { return _LogExpireDay; }
            set
            {
                if (value != _LogExpireDay)
                {
                    _LogExpireDay = value;
                    this.OnPropertyChanged("LogExpireDay");
                }
            }
        }
        /// <summary>
        /// 是否启用复判
        /// </summary>
        [DisplayName("启用人工复判")]
        public bool IsEnableRevise
        {
            get
            {
                return _IsEnableRevise;
            }
            set
            {
                if (value != _IsEnableRevise)
                {
                    _IsEnableRevise = value;
                    this.OnPropertyChanged("IsEnableRevise");
                }
            }
        }

        /// <summary>
        /// 返修远程
        /// </summary>
        public RemoteIOConfig RemoteIOConfig
        {
            get { return _RemoteIOConfig; }
            set
            {
                if (value != _RemoteIOConfig)
                {
                    _RemoteIOConfig = value;
                    this.OnPropertyChanged("RemoteIOConfig");
                }
            }
        }


        /// <summary>
        /// 加载视图数据
        /// </summary>
        public override void LoadModel()
        {
            // A device with no protocol settings gets a fresh OmronAOIConfig with its default
            // values, so the copies below have a source object to read from.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new IO.OmronAOI.OmronAOIConfig();
            }

            //赋值
            _nxtCofig = (IO.OmronAOI.OmronAOIConfig)this.Device.ProtocolConfig;

            // The cast throws InvalidCastException if the device holds a protocol config of
            // another type, and each assignment that follows goes through a setter and may raise
            // PropertyChanged.
            this.HistoryFileConfig = this._nxtCofig.HistoryFileConfig;
            this.DataFileConfig = this._nxtCofig.DataFileConfig;
            this.LogExpireDay = this._nxtCofig.LogExpireDay;
            this.ReadCycle = this._nxtCofig.ReadCycle;
            this.OKImagePath = this._nxtCofig.OKImagePath;
            this.NGImagePath = this._nxtCofig.NGImagePath;
            this.RemoteIOConfig = this._nxtCofig.RemoteIOConfig;
            this.IsEnableRevise = this._nxtCofig.IsEnableRevise;
            
            //添加属性值改变的事件
            this.DataFileConfig.PropertyChanged += DataFileConfig_PropertyChanged;
            // The setters do not see edits made inside either FileConfig object, so the two
            // handlers below re-raise those edits as a change of the whole DataFileConfig or
            // HistoryFileConfig property.
            this.HistoryFileConfig.PropertyChanged += HistoryFileConfig_PropertyChanged;
            
            //标注为没有修改
            this.IsModify = false;

        }

        /// <summary>
        /// Forwards a property change of any name on the history FileConfig as a HistoryFileConfig
        /// change.
        /// </summary>
        private void HistoryFileConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("HistoryFileConfig");
        }

        /// <summary>
        /// Forwards a property change of any name on the log FileConfig as a DataFileConfig change.
        /// </summary>
        private void DataFileConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("DataFileConfig");
        }

        /// <summary>
        /// 保存模型数据
        /// </summary>
        public override void SaveModel()
        {
            // Writes each edited value back into the object loaded by LoadModel; the FileConfig
            // values are the instances handed out at load time unless a setter replaced them.
            this._nxtCofig.HistoryFileConfig = this.HistoryFileConfig;
            this._nxtCofig.DataFileConfig = this.DataFileConfig;
            this._nxtCofig.LogExpireDay = this.LogExpireDay;
            this._nxtCofig.ReadCycle = this.ReadCycle;
            this._nxtCofig.RemoteIOConfig = this.RemoteIOConfig;
            this._nxtCofig.OKImagePath = this.OKImagePath;
            this._nxtCofig.NGImagePath = this.NGImagePath;
            this._nxtCofig.IsEnableRevise = this.IsEnableRevise;
            //标注为没有修改
            this.IsModify = false;
        }
        /// <summary>
        /// 验证是否内容合法
        /// </summary>
        public override string OtherError()
        {

            //判断日志位置和历史位置是否相同
            string dataFileLocationError = this.DataFileConfig.LogLocation ==
                this.HistoryFileConfig.LogLocation ? "日志文件位置和历史文件位置不能相同" : string.Empty;


            // The location comparison runs first, and when the base class reports an error the
            // result is the location message, a CRLF and then the base message; for example, equal
            // locations and a base error "X" give "日志文件位置和历史文件位置不能相同\r\nX".
            if (!string.IsNullOrEmpty(base.OtherError()))
            {
                // base.OtherError() is evaluated a second time here instead of reusing the result
                // of the check above.
                return dataFileLocationError + "\r\n" + base.OtherError();
            }
            //其他错误
            return dataFileLocationError;

        }



    }
}
