/*
 * Edits the communication mode stored in a device's HaasConfig. LoadModel binds to the device's
 * config, creating a default one if none exists, and copies the mode through the property.
 * SaveModel writes the mode back into that same object.
 */
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IO.CNC.Haas;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
namespace ZALVIRIO.SCADA.IO.CNCConfig.Haas
{
    public class HaasConfigViewModel : IOConfigBaseViewModel
    {
        private HaasConfig _cncCofig;
        private HaasCommunicationModel _CommunicationModel;

        public HaasConfigViewModel(BaseDevice device)
          : base(device)
        {
        }
        [DisplayName("模式")]
        public HaasCommunicationModel CommunicationModel
        {
            get
            {
                return this._CommunicationModel;
            }
            set
            {
                // Mode changes raise a notification and set IsModify.
                if (!(this._CommunicationModel != value))
                    return;
                this._CommunicationModel = value;
                this.IsModify = true;
                this.OnPropertyChanged("CommunicationModel");
            }
        }

        public override void LoadModel()
        {
            // With no config present, a new default HaasConfig is attached so the cast and
            // SaveModel have an object.
            if (this.Device.ProtocolConfig == null)
                this.Device.ProtocolConfig = (ProtocolConfig)new HaasConfig();
            this._cncCofig = (HaasConfig)this.Device.ProtocolConfig;
            // Going through the property raises a notification only if the stored mode differs
            // from the current field.
            this.CommunicationModel = this._cncCofig.CommunicationModel;
            // The setter may have flagged a change while loading, so IsModify is reset to show the
            // loaded state as unedited.
            this.IsModify = false;
        }

        public override void SaveModel()
        {
            this._cncCofig.CommunicationModel = this.CommunicationModel;
            this.IsModify = false;
        }
    }
}
