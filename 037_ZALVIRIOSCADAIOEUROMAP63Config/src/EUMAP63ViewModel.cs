/*
 * Edits the EUROMAP63 protocol settings of one device through four bindable properties. LoadModel
 * takes the device's existing EUROMAP63Config, or a new one if it has none, attaches it to the
 * device and copies its values into the properties. SaveModel copies the properties back into that
 * same object, so LoadModel has to run first: only LoadModel sets the model field. Each setter
 * flags IsModify only when the value actually changes.
 */
using ZALVIRIO.SCADA.IO.EUROMAP63;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace ZALVIRIO.SCADA.IO.EUROMAP63Config
{
    internal class EUMAP63ViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// This object is shared with Device.ProtocolConfig and stays null until LoadModel runs.
        /// </summary>
        private ZALVIRIO.SCADA.IO.EUROMAP63.EUROMAP63Config _eu63DeviceConfigModel;
        private bool _IsAlarme;
        private string _DataFileType = "*.dat";
        /// <summary>
        /// The default equals the lower bound of the Range attribute on CycleTime.
        /// </summary>
        private int _CycleTime=10;
        private string _ShareFloder = @"";
        public EUMAP63ViewModel(BaseDevice device) : base(device) { }

        #region Properties


        [DisplayName("数据文件类型")]
        public string DataFileType
        {
            get { return _DataFileType; }
            set
            {
                // Comparing first means that assigning the current value again leaves IsModify and
                // change notification untouched.
                if (value != _DataFileType)
                {
                    _DataFileType = value;
                    IsModify = true;
                    OnPropertyChanged("StringFormat");
                }
            }
        }

        /// <summary>
        /// Range declares 10 as the smallest valid cycle, but the setter itself stores any value.
        /// </summary>
        [DisplayName("报告周期(S)")]
        [Range(10, int.MaxValue)]
        public int CycleTime
        {
            get { return _CycleTime; }
            set
            {
                if (value != _CycleTime)
                {
                    _CycleTime = value;
                    IsModify = true;
                    OnPropertyChanged("StringFormat");
                }
            }
        }


        [DisplayName("是否检测报警")]
        public bool isAlarm
        {
            get { return _IsAlarme; }
            set
            {
                if (value != _IsAlarme)
                {
                    _IsAlarme = value;
                    IsModify = true;
                    OnPropertyChanged("StringFormat");
                }
            }
        }

        [DisplayName("会话目录")]
        public string ShareFolder
        {
            get { return _ShareFloder; }
            set
            {
                if (value != _ShareFloder)
                {
                    _ShareFloder = value;
                    IsModify = true;
                    OnPropertyChanged("StringFormat");
                }
            }
        }



        #endregion

        #region Methods

        public override void LoadModel()
        {
            _eu63DeviceConfigModel = new ZALVIRIO.SCADA.IO.EUROMAP63.EUROMAP63Config();
            // If ProtocolConfig holds some other type, the cast below throws InvalidCastException.
            if (Device.ProtocolConfig != null)
            {
                _eu63DeviceConfigModel = (ZALVIRIO.SCADA.IO.EUROMAP63.EUROMAP63Config)Device.ProtocolConfig;
            }
            // Writing the object back gives a device that had no config the new default one, so
            // later SaveModel edits reach the device.
            Device.ProtocolConfig = _eu63DeviceConfigModel;

            this.DataFileType = _eu63DeviceConfigModel.DataFileType;
            this.ShareFolder = _eu63DeviceConfigModel.ShareFolder;
            this.CycleTime = _eu63DeviceConfigModel.CycleTime;
            this.isAlarm = _eu63DeviceConfigModel.IsAlarm;
            // The four assignments above set IsModify through the setters, so it is cleared here
            // and freshly loaded values count as unchanged.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _eu63DeviceConfigModel.DataFileType = this.DataFileType;
            _eu63DeviceConfigModel.ShareFolder = this.ShareFolder;
            _eu63DeviceConfigModel.CycleTime = this.CycleTime;
            _eu63DeviceConfigModel.IsAlarm = this.isAlarm;
            // Values go into the object the device already holds, so Device.ProtocolConfig needs
            // no reassignment.
            IsModify = false;
        }

        #endregion
    }
}
