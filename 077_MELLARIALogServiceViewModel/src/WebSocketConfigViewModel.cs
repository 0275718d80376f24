/*
 * Binds the WebSocket listening port for editing. The constructor copies the port from the host's
 * WebSocketConfig, and Save writes it back into that same object.
 */
using ZALVIRIO.SCADA.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace MELLARIALogService.ViewModel
{
    public class WebSocketConfigViewModel:UIModel
    {
        #region 属性
        private int _Port;
        [DisplayName("端口")]
        [Range(7666,7888)]
        public int Port
        {
            get { return _Port; }
            set
            {
                // Any int is stored. The Range attribute of 7666 to 7888 is only metadata for
                // validators and is not enforced in this setter.
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                }
            }
        }
        #endregion 属性
        private WebSocketConfig _config;
        public WebSocketConfigViewModel(ILogServerHost host) {
            _config = host.GetConfig().WebSocketConfig;
            Init();
        }

        private void Init() {
            Port = _config.Port;
        }

        public void Save() {
            _config.Port = Port;
        }
    }
}
