/*
 * Edits a VBL10 device's protocol settings through bindable properties. LoadModel attaches to the
 * device's VBL10Config, creating a default one if none exists. It copies the device number, port
 * and two upload intervals into the properties, then clears IsModify. SaveModel copies them back
 * onto that same config object. Each data setter raises change notification and marks the view
 * model modified only when the value really changes.
 */
using ZALVIRIO.SCADA.IO.VBL10;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;


namespace ZALVIRIO.SCADA.IO.VBL10Config
{
    using VBL10Config = ZALVIRIO.SCADA.IO.VBL10.VBL10Config;

    public class VBL10ConfigViewModel : IOConfigBaseViewModel
    {
        /// <summary>
        /// Assigned only in LoadModel, so SaveModel depends on LoadModel having run first.
        /// </summary>
        private VBL10Config _VBL10ConfigModel;
        private int _deviceNo;
        private string _comPort;
        public VBL10ConfigViewModel(BaseDevice device) : base(device)
        {

        }
        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址", LanguageSourceKey = "DeviceAddress")]
        public int DeviceNo
        {
            get { return _deviceNo; }
            set
            {
                if (value == _deviceNo)
                    return;
                // Negative addresses are dropped silently: setting -1 keeps the previous value and
                // raises no notification.
                if (value < 0)
                    return;
                _deviceNo = value;
                IsModify = true;
                OnPropertyChanged(nameof(DeviceNo));
            }
        }
        [DisplayName("端口")]
        [Limitative(nameof(ComRefresh), CanEdit = true)]
        [Required]
        public string ComPort
        {
            get
            {
                return _comPort;
            }
            set
            {
                if (_comPort != value)
                {
                    _comPort = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(this.ComPort));
                }
            }
        }
        private int _WaveScanRate;
        [DisplayName("波形上传间隔(分)")]
        [Required]
        public int WaveScanRate
        {
            get
            {
                return _WaveScanRate;
            }
            set
            {
                // No range check here, unlike DeviceNo; zero or negative intervals are stored as
                // given.
                if (_WaveScanRate != value)
                {
                    _WaveScanRate = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(this.WaveScanRate));
                }
            }
        }
        private int _StatusScanRate;
        [DisplayName("状上传取间隔(分)")]
        [Required]
        public int StatusScanRate
        {
            get
            {
                return _StatusScanRate;
            }
            set
            {
                if (_StatusScanRate != value)
                {
                    _StatusScanRate = value;
                    IsModify = true;
                    OnPropertyChanged(nameof(this.StatusScanRate));
                }
            }
        }
        private IUICommand _ComRefresh;
        public IUICommand ComRefresh
        {
            get { return _ComRefresh; }
            set
            {
                // Changing the command does not set IsModify, because it is not saved to the
                // model.
                if (value != _ComRefresh)
                {
                    _ComRefresh = value;
                    OnPropertyChanged(nameof(this.ComRefresh));
                }
            }
        }
        public override void LoadModel()
        {
            
            if (Device.ProtocolConfig == null)
            {
                // A device without a protocol config gets a default VBL10Config, so the cast below
                // never sees null; any other config type makes that cast throw.
                Device.ProtocolConfig = new VBL10Config();
                _VBL10ConfigModel = (VBL10Config)Device.ProtocolConfig;
            }
            _VBL10ConfigModel = (VBL10Config)Device.ProtocolConfig;
            // Goes through the setters, so a negative stored DeviceNo is ignored and the current
            // value stays.
            DeviceNo = _VBL10ConfigModel.DeviceNo;
            ComPort = _VBL10ConfigModel.ComPort;
            StatusScanRate = _VBL10ConfigModel.StatusScanRate;
            WaveScanRate = _VBL10ConfigModel.WaveScanRate;
            // The setters above set IsModify on every real change, so clearing it here makes a
            // freshly loaded view count as unmodified.
            IsModify = false;
           
        }
        public override void SaveModel()
        {
            // Writes into the object that Device.ProtocolConfig refers to, so the device sees the
            // values without reassignment; IsModify is left as it was.
            _VBL10ConfigModel.DeviceNo = DeviceNo;
            _VBL10ConfigModel.ComPort = ComPort;
            _VBL10ConfigModel.WaveScanRate = WaveScanRate;
            _VBL10ConfigModel.StatusScanRate = StatusScanRate;
        }
    }
}
