/*
 * Edit-side view model for an alarm start/stop condition. It copies an
 * AlarmStartStopConditionConfig into bindable properties and writes them back. The constructor
 * stores the config as Model and calls LoadModel, and SaveModel later writes the edited values
 * into that same Model object. Each of the start and stop ExpressionCondition values is shown as
 * three flags, one for True, one for False and one for Change, and every setter raises
 * PropertyChanged only when the value changes.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Common.Reference;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    [ReferenceAttribute]
    public class AlarmStartStopConfigViewModel : BaseAlarmConditionConfigViewModel
    {
        private string _startExpression;
        /// <summary>
        /// Starts as AlarmStartStopCondition, and LoadModel replaces it with the value stored in
        /// the config.
        /// </summary>
        public override ConditionType ConditionType { get; set; } = ConditionType.AlarmStartStopCondition;


        public AlarmStartStopConfigViewModel(BaseAlarmConditionConfig baseAlarmConditionConfig)
        {
            // With a null argument, Model is left unset and LoadModel is not called, so every
            // property keeps its default.
            if (baseAlarmConditionConfig == null)
            {
                return;
            }

            // A config of any other type makes the cast give null. Model then becomes null, and
            // LoadModel and SaveModel return without doing anything.
            AlarmStartStopConditionConfig config = baseAlarmConditionConfig as AlarmStartStopConditionConfig;
            Model = config;
            LoadModel();
        }

        [ReferenceAttribute("开始触发表达式", true)]
        public string StartExpression
        {
            get { return _startExpression; }
            set
            {
                if (_startExpression != value)
                {
                    _startExpression = value;
                    OnPropertyChanged("StartExpression");
                }
            }
        }

        private string _stopExpression;
        /// <summary>
        /// 结束触发表达式
        /// </summary>
        [ReferenceAttribute("结束触发表达式", true)]
        public string StopExpression
        {
            get { return _stopExpression; }
            set
            {
                if (_stopExpression != value)
                {
                    _stopExpression = value;
                    OnPropertyChanged("StopExpression");
                }
            }
        }

        private bool _startTrue;

        public bool StartTrue
        {
            get { return _startTrue; }
            set
            {
                if (_startTrue != value)
                {
                    _startTrue = value;
                    OnPropertyChanged("StartTrue");
                }
            }
        }

        private bool _startFalse;

        public bool StartFalse
        {
            get { return _startFalse; }
            set
            {
                if (_startFalse != value)
                {
                    _startFalse = value;
                    OnPropertyChanged("StartFalse");
                }
            }
        }

        private bool _startChange;

        public bool StartChange
        {
            get { return _startChange; }
            set
            {
                if (_startChange != value)
                {
                    _startChange = value;
                    OnPropertyChanged("StartChange");
                }
            }
        }

        private bool _stopTrue;

        public bool StopTrue
        {
            get { return _stopTrue; }
            set
            {
                if (_stopTrue != value)
                {
                    _stopTrue = value;
                    OnPropertyChanged("StopTrue");
                }
            }
        }

        private bool _stopFalse;

        public bool StopFalse
        {
            get { return _stopFalse; }
            set
            {
                if (_stopFalse != value)
                {
                    _stopFalse = value;
                    OnPropertyChanged("StopFalse");
                }
            }
        }

        private bool _stopChange;

        public bool StopChange
        {
            get { return _stopChange; }
            set
            {
                if (_stopChange != value)
                {
                    _stopChange = value;
                    OnPropertyChanged("StopChange");
                }
            }
        }

        /// <summary>
        /// Because it is sealed, no subclass override can run from the constructor's call before
        /// that subclass is set up.
        /// </summary>
        public sealed override void LoadModel()
        {
            AlarmStartStopConditionConfig config = this.Model as AlarmStartStopConditionConfig;
            if (config == null)
            {
                return;
            }

            ConditionType = config.ConditionType;
            StartExpression = config.StartExpression;
            StopExpression = config.StopExpression;
            // Only the matching flag is set to true. On a newly built view model the other two are
            // still false, so exactly one start flag is on, and any value other than False or True
            // maps to Change.
            if (config.StartAlarmCondition == ExpressionCondition.False)
            {
                StartFalse = true;
            }
            else if (config.StartAlarmCondition == ExpressionCondition.True)
            {
                StartTrue = true;
            }
            else
            {
                StartChange = true;
            }
            // The stop flags follow the same rule as the start flags, and they are set
            // independently of them.
            if (config.StopAlarmCondition == ExpressionCondition.False)
            {
                StopFalse = true;
            }
            else if (config.StopAlarmCondition == ExpressionCondition.True)
            {
                StopTrue = true;
            }
            else
            {
                StopChange = true;
            }
        }


        public override void SaveModel()
        {
            // Writes into the object that was loaded earlier, so anyone holding that config
            // reference sees the edits.
            AlarmStartStopConditionConfig config = this.Model as AlarmStartStopConditionConfig;
            if (config == null)
            {
                return;
            }

            config.ConditionType = ConditionType;
            config.StartExpression = StartExpression;
            config.StopExpression = StopExpression;
            // The flags are tested False first, then True. If StartFalse and StartTrue are both
            // set, False is saved, and if no flag is set, Change is saved.
            if (StartFalse)
            {
                config.StartAlarmCondition = ExpressionCondition.False;
            }
            else if (StartTrue)
            {
                config.StartAlarmCondition = ExpressionCondition.True;
            }
            else
            {
                config.StartAlarmCondition = ExpressionCondition.Change;
            }
            // The stop flags use the same order, so leaving all three unset stores Change.
            if (StopFalse)
            {
                config.StopAlarmCondition = ExpressionCondition.False;
            }
            else if (StopTrue)
            {
                config.StopAlarmCondition = ExpressionCondition.True;
            }
            else
            {
                config.StopAlarmCondition = ExpressionCondition.Change;
            }
        }
    }
}
