/*
 * Edits the host and port of a device's FanucConfig. LoadModel binds to the device's config,
 * creating it if absent, and copies its values through the property setters. SaveModel copies them
 * back into the same object. The setters skip unchanged values, so LoadModel ends by clearing
 * IsModify.
 */
using System;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.CNC.Fanuc;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.IO.CNCConfig.Fanuc
{
    public class FanucConfigViewModel : IOConfigBaseViewModel
    {
        private FanucConfig _cncCofig;
        private string _serverHost;
        private int _remotePort;

        public FanucConfigViewModel(BaseDevice device)
          : base(device)
        {
        }
        [DisplayName("机床IP")]
        [IsIPAddress]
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
                // A negative port is silently ignored and the old value is kept. Zero passes this
                // check.
                if (this._remotePort == value || value < 0)
                    return;
                this._remotePort = value;
                this.IsModify = true;
                this.OnPropertyChanged("RemotePort");
            }
        }
        public override void LoadModel()
        {
            // Creating a default config here ensures the cast succeeds and that SaveModel later
            // has a target object.
            if (this.Device.ProtocolConfig == null)
                this.Device.ProtocolConfig = (ProtocolConfig)new FanucConfig();
            this._cncCofig = (FanucConfig)this.Device.ProtocolConfig;
            // Loading goes through the setters, so change notifications fire only when a stored
            // value differs from the current field. For example, a stored port of 0 on first load
            // matches the default field value and raises no event.
            this.ServerHost = this._cncCofig.IpAddress;
            this.RemotePort = (int)this._cncCofig.Port;
            // The setters above may have set IsModify, so it is cleared to mark the freshly loaded
            // state as unedited.
            this.IsModify = false;
        }
        public override void SaveModel()
        {
            this._cncCofig.IpAddress = this.ServerHost;
            // SaveModel writes into the device's own config object and needs LoadModel to have set
            // _cncCofig first.
            this._cncCofig.Port = this.RemotePort;
            this.IsModify = false;
        }
    }
}
