/*
 * Binds an OIB device's server address and local listening port to an editor. LoadModel must run
 * first: it takes the device's existing OIBServerConfig, or attaches a new one, and copies its
 * values into the properties, whose setters raise change notifications only when a value actually
 * changes. SaveModel writes the properties back into that same config object, which the device
 * still holds. Both methods clear IsModify afterwards.
 */
using ZALVIRIO.SCADA.IO.ASM.OIB;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.ASM.OIBConfig
{
    class OIBViewModel : IOConfigBaseViewModel
    {
        private OIBServerConfig _config;
        private string _Server;

        [DisplayName("服务器地址")]
        public string Server
        {
            get { return _Server; }
            set
            {
                if (value != _Server)
                {
                    _Server = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        private int _localPort;
        [DisplayName("本地监听端口")]
        public int LocalPort
        {
            get { return _localPort; }
            set
            {
                if (value != _localPort)
                {
                    _localPort = value;
                    OnPropertyChanged("LocalPort");
                }
            }
        }


        public OIBViewModel(BaseDevice device) : base(device)
        {

        }

        public override void LoadModel()
        {
            _config = new OIBServerConfig();
            if (this.Device.ProtocolConfig != null)
                _config = (OIBServerConfig)this.Device.ProtocolConfig;
            this.Device.ProtocolConfig = _config;
            this.Server = this._config.Server;
            this.LocalPort = this._config.LocalPort;
            this.IsModify = false;
        }

        public override void SaveModel()
        {
            _config.Server = this.Server;
            this._config.LocalPort = LocalPort; 
            this.IsModify = false;
        }
    }
}
