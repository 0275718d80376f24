/*
 * Edits a device's SECS protocol settings: LoadModel copies the device number, timer values T1–T8,
 * LinkTest and the start-setup command list from the device's SECSConfig into bindable properties,
 * and SaveModel writes them back. If the device has no protocol configuration yet, LoadModel
 * attaches a new SECSConfig first. SaveModel writes through the model reference that LoadModel
 * stores in _secsConfigModel, so LoadModel has to run before it. Start-setup entries are copied
 * field by field in both directions, so the list's view models and the model's SecsStartSetupItem
 * objects remain separate instances.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZALVIRIO.SCADA.IO.SECS;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.SECSConfig {
    public class SECSConfigViewModel : IOConfigBaseViewModel {
        /// <summary>
        /// Model being edited; it is set by LoadModel, and SaveModel writes into it.
        /// </summary>
        ZALVIRIO.SCADA.IO.SECS.SECSConfig _secsConfigModel;

        public SECSConfigViewModel(BaseDevice device) : base(device)
        {
        }

        private int _deviceNo;
        [DisplayName("设备地址")]
        [AutoViewProperty("设备地址", LanguageSourceKey = "DeviceAddress")]
        public int DeviceNo {
            get { return _deviceNo; }
            // Equal values do nothing; negative values are dropped without notice, so setting -1
            // over 5 keeps 5 and raises no change event.
            set {
                if (value != _deviceNo) {
                    if (value < 0)
                        return;
                    _deviceNo = value;
                    // Of all the properties here, only DeviceNo raises the IsModify flag itself.
                    IsModify = true;
                    OnPropertyChanged(nameof(DeviceNo));
                }
            }
        }

        private double _T1;
        [DisplayName("T1")]
        [ReadOnly(true)]
        public double T1 {
            get { return _T1; }
            set {
                if (value != _T1) {
                    _T1 = value;
                    OnPropertyChanged(nameof(T1));
                }
            }
        }

        private double _T2;
        [DisplayName("T2")]
        [ReadOnly(true)]
        public double T2 {
            get { return _T2; }
            set {
                if (value != _T2) {
                    _T2 = value;
                    OnPropertyChanged(nameof(T2));
                }
            }
        }

        private double _T3;
        [DisplayName("T3")]
        public double T3 {
            get { return _T3; }
            set {
                if (value != _T3) {
                    _T3 = value;
                    OnPropertyChanged(nameof(T3));
                }
            }
        }

        private double _T4;
        [DisplayName("T4")]
        [ReadOnly(true)]
        public double T4 {
            get { return _T4; }
            set {
                if (value != _T4) {
                    _T4 = value;
                    OnPropertyChanged(nameof(T4));
                }
            }
        }

        private double _T5;
        [DisplayName("T5")]
        public double T5 {
            get { return _T5; }
            set {
                if (value != _T5) {
                    _T5 = value;
                    OnPropertyChanged(nameof(T5));
                }
            }
        }

        private double _T6;
        [DisplayName("T6")]
        public double T6 {
            get { return _T6; }
            set {
                if (value != _T6) {
                    _T6 = value;
                    OnPropertyChanged(nameof(T6));
                }
            }
        }
        private double _T7;
        [DisplayName("T7")]
        public double T7 {
            get { return _T7; }
            set {
                if (value != _T7) {
                    _T7 = value;
                    OnPropertyChanged(nameof(T7));
                }
            }
        }

        private double _T8;
        [DisplayName("T8")]
        public double T8 {
            get { return _T8; }
            set {
                if (value != _T8) {
                    _T8 = value;
                    OnPropertyChanged(nameof(T8));
                }
            }
        }

        private double _LinkTest;
        [DisplayName("LinkTest")]
        public double LinkTest {
            get { return _LinkTest; }
            set {
                if (value != _LinkTest) {
                    _LinkTest = value;
                    OnPropertyChanged(nameof(LinkTest));
                }
            }
        }

        /// <summary>
        /// Backing list is created up front, so LoadModel can add to it without a null check.
        /// </summary>
        private ObservableCollection<SecsStartSetupItemViewModel> _StartSetup = new ObservableCollection<SecsStartSetupItemViewModel>();
        public ObservableCollection<SecsStartSetupItemViewModel> StartSetup {
            get { return _StartSetup; }
            set {
                if (value != _StartSetup) {
                    _StartSetup = value;
                    OnPropertyChanged(nameof(StartSetup));
                }
            }
        }


        public override void LoadModel()
        {
            if (Device.ProtocolConfig == null) {
                Device.ProtocolConfig = new ZALVIRIO.SCADA.IO.SECS.SECSConfig();
                _secsConfigModel = Device.ProtocolConfig as ZALVIRIO.SCADA.IO.SECS.SECSConfig;
            }
            // Fetched again here so that an existing ProtocolConfig, not only a newly created one,
            // is held for SaveModel.
            _secsConfigModel = Device.ProtocolConfig as ZALVIRIO.SCADA.IO.SECS.SECSConfig;
            this.DeviceNo = _secsConfigModel.DeviceNo;
            foreach (var item in _secsConfigModel.SecsStartSetups) {
                // Items go into the backing field's current collection, so if StartSetup was
                // replaced, they are added to the new list.
                this._StartSetup.Add(new SecsStartSetupItemViewModel() {
                    Parameter = item.Parameter,
                    CommandName = item.CommandName,
                    Remark = item.Remark,
                    ExcuteDelay = item.ExcuteDelay
                });
            }
            T1 = _secsConfigModel.T1;
            T2 = _secsConfigModel.T2;
            T3 = _secsConfigModel.T3;
            T4 = _secsConfigModel.T4;
            T5 = _secsConfigModel.T5;
            T6 = _secsConfigModel.T6;
            T7 = _secsConfigModel.T7;
            T8 = _secsConfigModel.T8;
            LinkTest = _secsConfigModel.LinkTest;
            // Cleared last because assigning DeviceNo above sets IsModify whenever the loaded
            // number differs from the current one.
            IsModify = false;
        }

        public override void SaveModel()
        {
            _secsConfigModel.DeviceNo = this.DeviceNo;
            // Clearing before rebuilding makes the model list match the view list exactly in
            // content and order, with removed rows dropped.
            _secsConfigModel.SecsStartSetups.Clear();
            foreach (var item in this._StartSetup) {
                // New model items are built rather than reusing view models, so later edits in the
                // view don't reach the model until the next save.
                _secsConfigModel.SecsStartSetups.Add(new SecsStartSetupItem() {
                    Parameter = item.Parameter,
                    CommandName = item.CommandName,
                    Remark = item.Remark,
                    ExcuteDelay = item.ExcuteDelay
                });
            }
            _secsConfigModel.T1 = T1;
            _secsConfigModel.T2 = T2;
            _secsConfigModel.T3 = T3;
            _secsConfigModel.T4 = T4;
            _secsConfigModel.T5 = T5;
            _secsConfigModel.T6 = T6;
            _secsConfigModel.T7 = T7;
            _secsConfigModel.T8 = T8;
            _secsConfigModel.LinkTest = LinkTest;
        }
    }
}
