/*
 * Edits the NTP settings of a gateway. The constructor stores an NTPInfo and copies its two enable
 * flags and its server address into notifying properties. SaveModel copies them back and creates
 * an NTPInfo first when none was supplied. Callers therefore read NTPInfo after saving to get the
 * object that holds the result.
 */
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class NTPSettingViewModel : BaseViewModel
    {
        protected override bool IsModelMap { get; set; }

        private bool _enableNTPServer;
        /// <summary>
        /// 启用NTP服务
        /// </summary>
        public bool EnableNTPServer
        {
            get { return _enableNTPServer; }
            set
            {
                if (_enableNTPServer != value)
                {
                    _enableNTPServer = value;
                    OnPropertyChanged("EnableNTPServer");
                }
            }
        }

        private bool _enableNTPClient;
        /// <summary>
        /// 启用此网关外的NTP服务
        /// </summary>
        public bool EnableNTPClient
        {
            get { return _enableNTPClient; }
            set
            {
                if (_enableNTPClient != value)
                {
                    _enableNTPClient = value;
                    OnPropertyChanged("EnableNTPClient");
                }
            }
        }

        /// <summary>
        /// Because of this initializer, the field reads as an empty string rather than null until a
        /// model value is loaded.
        /// </summary>
        private string _ntpServerIP = "";
        /// <summary>
        /// NTP服务器的IP地址
        /// </summary>
        public string NTPServerIP
        {
            get { return _ntpServerIP; }
            set
            {
                if (_ntpServerIP != value)
                {
                    _ntpServerIP = value;
                    OnPropertyChanged("NTPServerIP");
                }
            }
        }

        public NTPInfo NTPInfo { get; set; }

        public NTPSettingViewModel(NTPInfo ntpInfo)
        {
            NTPInfo = ntpInfo;
            LoadModel();
        }

        public override void LoadModel()
        {
            // With no model, the properties keep their defaults of false, false and "".
            if (this.NTPInfo == null)
                return;
            this.EnableNTPServer = this.NTPInfo.EnableNTPServer;
            this.EnableNTPClient = this.NTPInfo.EnableNTPClient;
            // A null server address in the model replaces the empty-string default.
            NTPServerIP = this.NTPInfo.NTPServerIP;
        }

        public override void SaveModel()
        {
            // Creating the object here lets a view model built with null still produce a populated
            // NTPInfo when saved.
            if (this.NTPInfo == null)
            {
                NTPInfo = new NTPInfo();
            }

            NTPInfo.EnableNTPServer = this.EnableNTPServer;
            NTPInfo.EnableNTPClient = this.EnableNTPClient;
            NTPInfo.NTPServerIP = NTPServerIP;
        }
    }
}
