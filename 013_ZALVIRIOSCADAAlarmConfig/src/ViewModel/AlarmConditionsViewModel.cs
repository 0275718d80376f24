using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// The condition dialog: picking a kind gives a fresh editor of that kind, or none for
    /// ConditionType.None; the editor the dialog opened with is kept while its kind is chosen.
    /// </summary>
    public class AlarmConditionsViewModel : BaseViewModel
    {
        private readonly BaseAlarmConditionConfigViewModel _original;

        private BaseAlarmConditionConfigViewModel _baseAlarmConditionConfigViewModel;

        protected override bool IsModelMap { get; set; } = false;

        public AlarmConditionsViewModel(BaseAlarmConditionConfigViewModel baseAlarmConditionConfigViewModel)
        {
            _original = baseAlarmConditionConfigViewModel;
            _baseAlarmConditionConfigViewModel = baseAlarmConditionConfigViewModel;
        }

        public BaseAlarmConditionConfigViewModel BaseAlarmConditionConfigViewModel
        {
            get => _baseAlarmConditionConfigViewModel;
            private set
            {
                _baseAlarmConditionConfigViewModel = value;
                OnPropertyChanged("BaseAlarmConditionConfigViewModel");
            }
        }

        public ConditionType ConditionType
        {
            get => BaseAlarmConditionConfigViewModel?.ConditionType ?? ConditionType.None;
            set
            {
                if (value == ConditionType)
                {
                    return;
                }
                if (_original != null && _original.ConditionType == value)
                {
                    BaseAlarmConditionConfigViewModel = _original;
                }
                else if (value == ConditionType.AlarmExpression)
                {
                    BaseAlarmConditionConfigViewModel = new AlarmExpressionConfigViewModel(new AlarmExpressionConditionConfig());
                }
                else if (value == ConditionType.AlarmStartStopCondition)
                {
                    BaseAlarmConditionConfigViewModel = new AlarmStartStopConfigViewModel(new AlarmStartStopConditionConfig());
                }
                else
                {
                    BaseAlarmConditionConfigViewModel = null;
                }
                OnPropertyChanged("ConditionType");
            }
        }

        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
            BaseAlarmConditionConfigViewModel?.SaveModel();
        }
    }
}
