/*
 * Edits the retry settings of an IRetry. The constructor stores the retry as Model and loads it.
 * LoadModel substitutes a new RetryStrategy when none was given and copies the enabled flag,
 * count, interval and the two script texts into properties that raise PropertyChanged only on real
 * changes. SaveModel, also reached through Save, copies them back into the same object.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    public class RetryViewModel : BaseViewModel
    {
        private IRetry _retry;
        private bool _Enabled;
        private int _Count;
        private int _interval;
        private string _StuffScript;
        private string _LogScript;

        public RetryViewModel(IRetry retry)
        {
            Model = retry;
            LoadModel();
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// 重试次数
        /// </summary>
        public int Count
        {
            get { return _Count; }
            set
            {
                if (_Count != value)
                {
                    _Count = value;
                    OnPropertyChanged("Count");
                }
            }
        }

        /// <summary>
        /// 重试间隔 单位ms
        /// </summary>
        public int Interval
        {
            get { return _interval; }
            set
            {
                if (_interval != value)
                {
                    // Values of 0 or less and int.MaxValue are ignored silently, without
                    // notification, so the field keeps its previous value. For example, loading an
                    // interval of -5 leaves the field at 0, and SaveModel then writes 0 back.
                    if (value <= 0 || value >= int.MaxValue)
                        return;
                    _interval = value;
                    OnPropertyChanged("Interval");
                }
            }
        }

        /// <summary>
        /// 填充脚本
        /// </summary>
        public string StuffScript
        {
            get { return _StuffScript; }
            set
            {
                if (_StuffScript != value)
                {
                    _StuffScript = value;
                    OnPropertyChanged("StuffScript");
                }
            }
        }

        /// <summary>
        /// 记录脚本
        /// </summary>
        public string LogScript
        {
            get { return _LogScript; }
            set
            {
                if (_LogScript != value)
                {
                    _LogScript = value;
                    OnPropertyChanged("LogScript");
                }
            }
        }


        /// <summary>
        /// Count and the script texts are copied as they are. Only Interval filters values.
        /// </summary>
        public override void LoadModel()
        {
            if (Model == null)
            {
                // A null Model is replaced by a fresh RetryStrategy, so SaveModel always has an
                // object to write into, and callers can read it back through Model.
                Model = new RetryStrategy();
            }
            var retry = Model as IRetry;
            if (retry != null)
            {
                this.Enabled = retry.Enabled;
                this.Count = retry.Count;
                this.Interval = retry.Interval;
                LogScript = retry.LogScript;
                StuffScript = retry.StuffScript;
            }
        }
        public override void SaveModel()
        {
            var retry = Model as IRetry;
            if (retry != null)
            {
                retry.Enabled = Enabled;
                retry.Count = Count;
                retry.Interval = Interval;
                retry.LogScript = LogScript;
                retry.StuffScript = StuffScript;
            }
        }

        /// <summary>
        /// Public entry point that only runs SaveModel.
        /// </summary>
        public void Save()
        {
            this.SaveModel();
        }
    }
}
