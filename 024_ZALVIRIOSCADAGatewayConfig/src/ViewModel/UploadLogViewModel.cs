/*
 * Edits how many days of logs to upload. LoadModel reads the local log path from the
 * SystemConfigService instance, fills DicDays with three choices, and takes Days from LogInfo or
 * defaults it to 1. SaveModel writes Days back, creating a LogInfo first if needed. Dispose
 * releases the model and empties the dictionary.
 */
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class UploadLogViewModel:BaseViewModel
    {
        protected override bool IsModelMap { get; set; }
        public LogInfo LogInfo { get; set; }
        public Dictionary<int, string> DicDays
        {
            get => _dicDays;
            set
            {
                // This is a reference comparison, so assigning a new dictionary with the same
                // contents still raises a notification.
                if (!ReferenceEquals(_dicDays, value))
                {
                    _dicDays = value;
                    this.OnPropertyChanged(nameof(DicDays));
                }
            }
        }
        private Dictionary<int, string> _dicDays = new Dictionary<int, string>();
        private int _days;
        /// <summary>
        /// 日志天数
        /// </summary>
        public int Days
        {
            get { return _days; }
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged.
                _days = value;
                this.OnPropertyChanged(nameof(Days));
            }
        }

        private string _daysText;
        /// <summary>
        /// 日志天数
        /// </summary>
        public string DaysText
        {
            get { return _daysText; }
            set
            {
                if (_daysText != value)
                {
                    _daysText = value;
                    this.OnPropertyChanged(nameof(DaysText));
                }
            }
        }
        private string _localLogPath;
        /// <summary>
        /// 日志路径
        /// </summary>
        public string LocalLogPath
        {
            get { return _localLogPath; }
            set
            {
                if (_localLogPath != value)
                {
                    _localLogPath = value;
                    this.OnPropertyChanged(nameof(LocalLogPath));
                }
            }
        }


        public UploadLogViewModel(LogInfo logInfo)
        {
            LogInfo = logInfo;
            LoadModel();
        }

        public override void LoadModel()
        {
            this.LocalLogPath = SystemConfigService.GetInstance().SystemConfig.LogConfig.LocalLogPath;
            // Dictionary.Add throws on an existing key, so LoadModel can fill DicDays only once
            // per instance. The constructor already makes that call.
            DicDays.Add(1, "1");
            DicDays.Add(2, "2");
            // The stored Days value for this choice is the key 3; only its label differs from its
            // number.
            DicDays.Add(3, "全部");
            if (this.LogInfo != null)
            {
                // DaysText is not set in this branch, so it stays null when a LogInfo is supplied.
                this.Days = LogInfo.Days;
            }
            else
            {
                this.Days = 1;
                this.DaysText = "1";
            }
        }

        public override void SaveModel()
        {
            if (LogInfo == null)
            {
                // Creating the object here means a view model built with null still yields a
                // LogInfo after saving.
                LogInfo = new LogInfo();
            }
            LogInfo.Days = this.Days;
        }

        /// <summary>
        /// Dispose runs the base clean-up first and then drops the model and the day choices.
        /// DicDays is null afterwards, so LoadModel cannot run again on this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.LogInfo = null;
            this.DicDays?.Clear();
            this.DicDays = null;
        }
    }
}
