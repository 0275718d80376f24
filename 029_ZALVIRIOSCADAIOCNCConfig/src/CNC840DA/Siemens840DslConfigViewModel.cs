/*
 * Edits the machine IP of a device's protocol configuration. LoadModel attaches the view model to
 * the device's CNC840DaConfig, creating one if none exists. SaveModel writes the edited host back
 * to that object, so LoadModel must run before SaveModel.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.CNC.CNC840DA;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.IO.CNCConfig.CNC840DA
{
    public class Siemens840DslConfigViewModel : IOConfigBaseViewModel
    {
        private CNC840DaConfig _cncCofig;
        private string _serverHost;

        public Siemens840DslConfigViewModel(BaseDevice device)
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
                // The setter only acts when the value differs, using ordinal string equality, so
                // assigning the same host raises no notification and leaves IsModify unchanged.
                if (!(this._serverHost != value))
                    return;
                this._serverHost = value;
                this.IsModify = true;
                this.OnPropertyChanged("ServerHost");
            }
        }


        public override void LoadModel()
        {
            // A device with no protocol config gets a fresh default one here, so the cast below
            // and the later SaveModel always have an object to work on.
            if (this.Device.ProtocolConfig == null)
                this.Device.ProtocolConfig = (ProtocolConfig)new CNC840DaConfig();
            this._cncCofig = (CNC840DaConfig)this.Device.ProtocolConfig;
            // This assigns the backing field directly, so loading raises no ServerHost change
            // notification.
            this._serverHost = this._cncCofig.IpAddress;
            this.IsModify = false;
        }
        public override void SaveModel()
        {
            // _cncCofig refers to the device's own ProtocolConfig object, so this assignment
            // updates the device's configuration in place.
            this._cncCofig.IpAddress = this.ServerHost;
            this.IsModify = false;
        }
    }
}
