/*
 * Exposes a device's protocol settings for editing: the data-log and history-log file configs, the
 * read cycle in milliseconds, the days before old logs expire, and the remote IO config. LoadModel
 * must run before SaveModel or OtherError. It creates the protocol config if it is missing, caches
 * it, copies each value into a property, and subscribes to both FileConfig objects so their inner
 * edits surface as changes of this view-model. SaveModel copies the properties back into the
 * cached config. OtherError rejects a data-log location equal to the history location and appends
 * any base error. Unlike simpler setters, these raise PropertyChanged but do not set IsModify.
 */
using ZALVIRIO.SCADA.IO.SMT;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.FuJiNXTConfig
{
    public class FuJiNXTViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// This is the config cached by LoadModel and the target of SaveModel. It is null until
        /// LoadModel runs.
        /// </summary>
        private IO.FuJiNXT.FuJiNXTConfig _nxtConfig = null;
        private FileConfig _DataFileConfig;
        private FileConfig _HistoryFileConfig;
        private int _ReadCycle;
        private int _LogExpireDay;
        private RemoteIOConfig _RemoteIOConfig;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FuJiNXTViewModel(BaseDevice device) : base(device)
        {
        }

        /// <summary>
        /// 日志位置
        /// </summary>
        [DisplayName("日志位置")]
        public FileConfig DataFileConfig
        {
            get { return _DataFileConfig; }
            set
            {
                // The comparison uses the object itself, so changes made inside the same
                // FileConfig do not pass through here. The subscriptions in LoadModel cover that
                // case.
                if (value != _DataFileConfig)
                {
                    _DataFileConfig = value;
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
            get { return _HistoryFileConfig; }
            set
            {
                if (value != _HistoryFileConfig)
                {
                    _HistoryFileConfig = value;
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
        /// 远程IO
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
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new IO.FuJiNXT.FuJiNXTConfig();
            }
            _nxtConfig = (IO.FuJiNXT.FuJiNXTConfig)this.Device.ProtocolConfig;

            // These assign the config's own values rather than copies made here, so edits to a
            // FileConfig object reach the config before SaveModel runs.
            this.HistoryFileConfig = this._nxtConfig.HistoryFileConfig;
            this.DataFileConfig = this._nxtConfig.DataFileConfig;
            this.LogExpireDay = this._nxtConfig.LogExpireDay;
            this.ReadCycle = this._nxtConfig.ReadCycle;
            this.RemoteIOConfig = this._nxtConfig.RemoteIOConfig;

            // Any inner property change re-raises as a change of the whole property. This line
            // assumes the config supplies non-null file configs; otherwise it throws.
            this.DataFileConfig.PropertyChanged += (s, e) => OnPropertyChanged("DataFileConfig");
            this.HistoryFileConfig.PropertyChanged += (s, e) => OnPropertyChanged("HistoryFileConfig");

            //标注为没有修改
            this.IsModify = false;
        }

        /// <summary>
        /// 保存模型数据
        /// </summary>
        public override void SaveModel()
        {
            // Every property is written back, including ones that were not edited.
            this._nxtConfig.HistoryFileConfig = this.HistoryFileConfig;
            this._nxtConfig.DataFileConfig = this.DataFileConfig;
            this._nxtConfig.LogExpireDay = this.LogExpireDay;
            this._nxtConfig.ReadCycle = this.ReadCycle;
            this._nxtConfig.RemoteIOConfig = this.RemoteIOConfig;
            //标注为没有修改
            this.IsModify = false;
        }

        /// <summary>
        /// 验证是否内容合法：日志位置和历史位置不能相同
        /// </summary>
        public override string OtherError()
        {
            // Both file configs must be non-null here. Example: both LogLocation values are equal
            // and the base reports "X"; the result is the location message, a CRLF, then "X".
            string dataFileLocationError = this.DataFileConfig.LogLocation ==
                this.HistoryFileConfig.LogLocation ? "日志文件位置和历史文件位置不能相同" : string.Empty;
            if (!string.IsNullOrEmpty(base.OtherError()))
            {
                return dataFileLocationError + "\r\n" + base.OtherError();
            }
            // An empty result means neither check found a problem.
            return dataFileLocationError;
        }
    }
}
