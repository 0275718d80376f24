/*
 * Edits host, port, version and poll rate for a device's SyntecConfig. LoadModel binds to the
 * device's config, creating it if absent, and copies each value through its property setter.
 * SaveModel writes all four back into the same object. Each setter ignores unchanged values and
 * raises a notification otherwise, so LoadModel clears IsModify once every value is in place.
 */
using System;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.CNC.Syntec;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
namespace ZALVIRIO.SCADA.IO.CNCConfig.Syntec
{
    public class SyntecConfigViewModel : IOConfigBaseViewModel
    {
        private SyntecConfig _cncCofig;
        private string _serverHost;
        private int _remotePort;
        private CNCVersion _Version;
        private int _PollRate;

        public SyntecConfigViewModel(BaseDevice device)
          : base(device)
        {
        }
        [DisplayName("机床IP")]
        [ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute.IsIPAddress]
        [Required]
        public string ServerHost
        {
            get
            {
                return this._serverHost;
            }
            set
            {
                // Host changes set IsModify, like the other settings.
                if (!(this._serverHost != value))
                    return;
                this._serverHost = value;
                this.IsModify = true;
                this.OnPropertyChanged("ServerHost");
            }
        }
        [DisplayName("机床端口")]
        [Range(1, 65535)]
        public int RemotePort
        {
            get
            {
                return this._remotePort;
            }
            set
            {
                // Negative ports are dropped and the previous value stays. Zero is accepted here.
                if (this._remotePort == value || value < 0)
                    return;
                this._remotePort = value;
                this.IsModify = true;
                this.OnPropertyChanged("RemotePort");
            }
        }
        [DisplayName("机床本版")]
        public CNCVersion Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                if (this._Version == value)
                    return;
                // The enum is compared with zero, so any value whose underlying number is negative
                // is rejected.
                if (value < 0)
                    return;
                this._Version = value;
                this.IsModify = true;
                this.OnPropertyChanged("Version");
            }
        }
        [DisplayName("轮询周期")]
        public int PollRate
        {
            get
            {
                return this._PollRate;
            }
            set
            {
                // Negative poll rates are ignored, while zero is stored.
                if (this._PollRate == value || value < 0)
                    return;
                this._PollRate = value;
                this.IsModify = true;
                this.OnPropertyChanged("PollRate");
            }
        }

        public override void LoadModel()
        {
            if (this.Device.ProtocolConfig == null)
                this.Device.ProtocolConfig = (ProtocolConfig)new SyntecConfig();
            this._cncCofig = (SyntecConfig)this.Device.ProtocolConfig;
            // Values are loaded through the setters, so a negative port, version or poll rate
            // stored in the config leaves the view model's current value in place. A value equal
            // to the current field raises no notification.
            this.ServerHost = this._cncCofig.IpAddress;
            this.Version = this._cncCofig.Version;
            this.RemotePort = (int)this._cncCofig.Port;
            this.PollRate = this._cncCofig.PollRate;
            // Clears the flag that the setters above may have set, so the loaded state counts as
            // unedited.
            this.IsModify = false;
        }
        public override void SaveModel()
        {
            // SaveModel needs LoadModel to have set _cncCofig first. The writes update the
            // device's own config object in place.
            this._cncCofig.IpAddress = this.ServerHost;
            this._cncCofig.Port = this.RemotePort;
            this._cncCofig.Version = this.Version;
            this._cncCofig.PollRate = this.PollRate;
            this.IsModify = false;
        }
    }
}
