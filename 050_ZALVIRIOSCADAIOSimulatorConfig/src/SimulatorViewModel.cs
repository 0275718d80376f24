/*
 * Edits a device's simulator settings (refresh cycle and lower and upper range) through bindable
 * properties. LoadModel casts the device's ProtocolConfig to SimulatorConfig and copies its values
 * in. SaveModel writes the current values back to that same object, so LoadModel must run first.
 * Each setter that accepts a change sets IsModify and raises a property-changed notification.
 */
using ZALVIRIO.SCADA.IO.Simulator;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.IOCore.Device;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IO.SimulatorConfig
{
    public class SimulatorViewModel : IOConfigBaseViewModel
    {
        public SimulatorViewModel(BaseDevice device) : base(device)
        {
        }

        ZALVIRIO.SCADA.IO.Simulator.SimulatorConfig _SimulatorConfigModel;

        int _MinValue;
        [DisplayName("下量程")]
        public int MinValue
        {
            get { return _MinValue; }
            set
            {
                // After loading, a minimum above MaxValue is dropped without notice: with MaxValue
                // 1000, setting 1500 keeps the old minimum.
                if (value == _MinValue) return;
                //启动后修改上量程不能小于下量程
                if (!_firstLoad && value > MaxValue) return;
                _MinValue = value;
                IsModify = true;
                OnPropertyChanged("MinValue");
            }
        }
        int _MaxValue = 1000;

        [DisplayName("上量程")]
        public int MaxValue
        {
            get { return _MaxValue; }
            set
            {
                if (value == _MaxValue) return;
                //启动后修改上量程不能小于下量程
                if (!_firstLoad && value < MinValue) return;
                _MaxValue = value;
                IsModify = true;
                OnPropertyChanged("MaxValue");
            }
        }

        /// <summary>
        /// Stays true until LoadModel finishes, so loaded values skip the range checks even if the
        /// stored minimum exceeds the maximum.
        /// </summary>
        private bool _firstLoad = true;
        int _Cycle = 100;
        [DisplayName("刷新周期(ms)")]
        public int Cycle
        {
            get { return _Cycle; }
            set
            {
                if (value == _Cycle) return;
                // Negative cycles are ignored without notice; zero is accepted.
                if (value < 0) return;
                _Cycle = value;
                IsModify = true;
                OnPropertyChanged("Cycle");
            }
        }



        public override void LoadModel()
        {
            _SimulatorConfigModel = (ZALVIRIO.SCADA.IO.Simulator.SimulatorConfig)Device.ProtocolConfig;
            Cycle = _SimulatorConfigModel.Cycle;
            MaxValue = _SimulatorConfigModel.MaxValue;
            MinValue = _SimulatorConfigModel.MinValue;
            _firstLoad = false;
        }

        public override void SaveModel()
        {
            _SimulatorConfigModel.Cycle = Cycle;
            _SimulatorConfigModel.MaxValue = MaxValue;
            _SimulatorConfigModel.MinValue = MinValue;
        }
    }
}
