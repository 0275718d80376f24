/*
 * Binds the WebAPI host's IP address and port for editing. The constructor takes the host's
 * WebApiConfig object and copies it in through Init, and Save assigns both values back into that
 * same object.
 */
using ZALVIRIO.SCADA.Log;
using ZALVIRIO.SCADA.Log.WebAPI;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace MELLARIALogService.ViewModel
{
    public class WebApiConfigViewModel:UIModel
    {
        #region 属性

        private string _IP;
        [DisplayName("IP地址")]
        public string IP
        {
            get { return _IP; }
            set
            {
                if (value != _IP)
                {
                    _IP = value;
                    OnPropertyChanged("IP");
                }
            }
        }

        private int _Port;
        [DisplayName("端口")]
        [Range(7666,7888)]
        public int Port
        {
            get { return _Port; }
            set
            {
                // The setter accepts any int. The Range attribute only declares the allowed span
                // of 7666 to 7888 for code that reads DataAnnotations. Neither setter here sets
                // IsModify.
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }

        #endregion 属性
        private WebApiConfig _config;
        public WebApiConfigViewModel(ILogServerHost host) {
            _config = host.GetConfig().WebApiConfig;
            Init();
        }

        private void Init() {
            IP = _config.Ip;
            Port = _config.Port;
        }

        public void Save() {
            _config.Ip = IP;
            _config.Port = Port;
        }
    }
}
