/*
 * Edits an NPM device's protocol settings through bindable properties. LoadModel fetches the
 * device's NPMConfig, creating one if it is missing, and copies its values into the properties.
 * SaveModel writes them back into that same object, so it needs LoadModel to have run first.
 * OtherError adds a check that the log location and the history location differ.
 */
using System.ComponentModel;
using ZALVIRIO.SCADA.IO.NPM;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.SMT;

namespace ZALVIRIO.SCADA.IO.NPMConfig
{
    public class NPMConfigViewModel : ZALVIRIO.SCADA.IOConfig.IOConfigBaseViewModel
    {
        /// <summary>
        /// Set only by LoadModel; SaveModel writes through it, so calling SaveModel before
        /// LoadModel dereferences null.
        /// </summary>
        NPM.NPMConfig _nxtCofig;

        FileConfig _LogPath;

        FileConfig _OldFilePath;

        int _ReadCycle;

        int _LogExpireDay;

        RemoteIOConfig _RemoteIOConfig;

       

        public NPMConfigViewModel(ZALVIRIO.SCADA.IOCore.Device.BaseDevice device) : base(device)
        {

        }

        [DisplayName("日志位置")]
        public FileConfig DataFileConfig
        {
            get
            {
                return _LogPath;
            }
            set
            {
                // The equality guard means assigning the current value again raises no
                // notification.
                if (value != _LogPath)
                {
                    _LogPath = value;
                    OnPropertyChanged("DataFileConfig");
                }
            }
        }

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
                    OnPropertyChanged("HistoryFileConfig");
                }
            }
        }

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
                    OnPropertyChanged("ReadCycle");
                }
            }
        }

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
                    OnPropertyChanged("LogExpireDay");
                }
            }
        }

        public RemoteIOConfig RemoteIOConfig
        {
            get { return _RemoteIOConfig; }
            set 
            {
                if (value != _RemoteIOConfig)
                {
                    _RemoteIOConfig = value;
                    OnPropertyChanged("RemoteIOConfig");
                }
            }
        }

        public override void LoadModel()
        {
            // Creating a config when none exists means the cast below always has an object to work
            // on after a load.
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new NPM.NPMConfig();
            }
            _nxtCofig = (NPM.NPMConfig)Device.ProtocolConfig;

            HistoryFileConfig = _nxtCofig.HistoryFileConfig;
            DataFileConfig = _nxtCofig.DataFileConfig;
            LogExpireDay = _nxtCofig.LogExpireDay;
            ReadCycle = _nxtCofig.ReadCycle;

            // Cleared after the setters above have raised their notifications, so the freshly
            // loaded values start out unmodified.
            IsModify = false;
            // Assigned to the field rather than the property, so loading raises no RemoteIOConfig
            // notification.
            _RemoteIOConfig = _nxtCofig.RemoteIOConfig;
            // Edits made inside either FileConfig are re-raised as a change of the owning property
            // on this view model.
            DataFileConfig.PropertyChanged += DataFileConfig_PropertyChanged;
            HistoryFileConfig.PropertyChanged += HistoryFileConfig_PropertyChanged;
        }

        void HistoryFileConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("HistoryFileConfig");
        }

        void DataFileConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("DataFileConfig");
        }

        public override void SaveModel()
        {
            // This updates the object that Device.ProtocolConfig already references, so the device
            // sees the values without being assigned a new config.
            _nxtCofig.HistoryFileConfig = HistoryFileConfig;
            _nxtCofig.DataFileConfig = DataFileConfig;
            _nxtCofig.LogExpireDay = LogExpireDay;  
            _nxtCofig.ReadCycle= ReadCycle;
            _nxtCofig.RemoteIOConfig = _RemoteIOConfig;

            IsModify = false;
        }

        public override string OtherError()
        {
            // Equal LogLocation values produce the message; otherwise error is empty.
            string error = DataFileConfig.LogLocation == HistoryFileConfig.LogLocation ? "日志文件位置和历史文件位置不能相同" : string.Empty;

            if (!string.IsNullOrEmpty(base.OtherError()))
            {
                // The base error is appended after CRLF, so when locations differ the result
                // begins with a bare line break.
                return error + "\r\n" + base.OtherError();
            }
            return error;
        }
    }
}
