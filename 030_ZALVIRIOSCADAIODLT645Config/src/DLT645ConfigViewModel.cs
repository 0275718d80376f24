/*
 * Binds a device's DLT645 meter address to an editable view-model property. LoadModel reuses the
 * device's protocol config, or creates one if it is missing. It then copies the address in and
 * clears IsModify. SaveModel writes the address back zero-padded, and it depends on the model
 * field that LoadModel sets, so LoadModel must run first.
 */
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.IO.DLT645;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.DLT645Config
{
    public class DLT645ConfigViewModel : IOConfigBaseViewModel
    {
        private ZALVIRIO.SCADA.IO.DLT645.DLT645Config _dlt645ConfigModel;
        private string _MeterAddress;

        public DLT645ConfigViewModel(BaseDevice device):base(device)
        {

        }

        [DisplayName("电表地址")]
        [StringLength(12)]
        public string MeterAddress
        {
            get { return _MeterAddress; }
            set
            {
                // Change notification is raised only for a different value, so assigning the same
                // address again notifies no listeners.
                if (value != _MeterAddress)
                {
                    _MeterAddress = value;
                    OnPropertyChanged("MeterAddress");
                }
            }
        }

        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null)
            {
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.DLT645.DLT645Config();
                _dlt645ConfigModel = (ZALVIRIO.SCADA.IO.DLT645.DLT645Config)Device.ProtocolConfig;
            }
            else
            {
                _dlt645ConfigModel = (ZALVIRIO.SCADA.IO.DLT645.DLT645Config)Device.ProtocolConfig;
            }

            MeterAddress = _dlt645ConfigModel.MeterAddress;
            IsModify = false;

        }

        public override void SaveModel()
        {
            // Left-pads with '0' to 12 characters, so "1234" becomes "000000001234". A value of 12
            // or more characters is stored unchanged.
            _dlt645ConfigModel.MeterAddress = MeterAddress.PadLeft(12,'0');
            IsModify = false;

        }
    }
}
