using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// Grid of the deviation items of one AnalogDeviationRule, with the rule's dead band and
    /// delay; built-in rows cannot be removed.
    /// </summary>
    public class AnalogDeviationDatagridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        private bool _isEndit;
        private double _deadBand;
        private int _delayInterval;

        public AnalogDeviationDatagridViewModel(IAlarmRule alarmRule)
        {
            AlarmRule = alarmRule ?? new AnalogDeviationRule();
            Model = AlarmRule;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolSaveButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            LoadModel();
        }

        protected override bool IsModelMap { get; set; } = true;

        public IAlarmRule AlarmRule { get; set; }

        public AlarmRuleType AlarmRuleType { get; set; } = AlarmRuleType.AnalogDeviation;

        public bool IsSave { get; set; } = true;

        public bool IsEndit
        {
            get => _isEndit;
            set
            {
                if (value != _isEndit)
                {
                    _isEndit = value;
                    OnPropertyChanged("IsEndit");
                }
            }
        }

        [DisplayName("死区")]
        [Range(0, double.MaxValue)]
        public double DeadBand
        {
            get => _deadBand;
            set
            {
                if (value != _deadBand && value >= 0)
                {
                    _deadBand = value;
                    OnPropertyChanged("DeadBand");
                }
            }
        }

        [DisplayName("延迟(秒)")]
        [Range(0, double.MaxValue)]
        public int DelayInterval
        {
            get => _delayInterval;
            set
            {
                if (value != _delayInterval && value >= 0)
                {
                    _delayInterval = value;
                    OnPropertyChanged("DelayInterval");
                }
            }
        }

        public override void LoadModel()
        {
            if (!(AlarmRule is AnalogDeviationRule rule))
            {
                return;
            }
            Name = rule.Name;
            DeadBand = rule.DeadBand;
            DelayInterval = rule.DelayInterval;
            foreach (var item in rule.ChildRules.OfType<DeviationRuleItem>())
            {
                AddChild(new AnalogDeviationViewModel(this, item) { IsSysRule = item.IsSysRule, IsSysRuleEdit = !item.IsSysRule });
            }
            IsEndit = JudegAnalogDeviationEdit();
        }

        /// <summary>
        /// Rebuilds the rule's items from the rows in grid order; with IsSave false every item is
        /// saved disabled.
        /// </summary>
        public override void SaveModel()
        {
            var rule = AlarmRule as AnalogDeviationRule;
            rule.DeadBand = DeadBand;
            rule.DelayInterval = DelayInterval;
            rule.ChildRules.Clear();
            foreach (var row in ChildViewModels)
            {
                row.SaveModel();
                var item = row.Model as DeviationRuleItem;
                if (!IsSave)
                {
                    item.Enable = false;
                }
                rule.ChildRules.Add(item);
            }
        }

        public override bool Add()
        {
            try
            {
                var row = new AnalogDeviationViewModel(this, new DeviationRuleItem()) { IsSysRule = false, IsSysRuleEdit = true };
                row.Name = GetNewName("Deviation", GetMaxNum("Deviation") + 1);
                row.Enable = true;
                AddChild(row);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            if (!(selectedBaseViewModel is AnalogDeviationViewModel row) || row.IsSysRule)
            {
                return false;
            }
            RemoveChild(selectedBaseViewModel, true);
            IsEndit = JudegAnalogDeviationEdit();
            return true;
        }

        /// <summary>
        /// True when any row is enabled.
        /// </summary>
        public bool JudegAnalogDeviationEdit()
        {
            return ChildViewModels.OfType<AnalogDeviationViewModel>().Any(m => m.Enable);
        }

        public IRuleItemViewModel Clone()
        {
            var clone = new AnalogDeviationDatagridViewModel(null) { Name = Name, DeadBand = DeadBand, DelayInterval = DelayInterval, IsEndit = IsEndit };
            foreach (AnalogDeviationViewModel row in ChildViewModels)
            {
                var copy = row.Clone();
                copy.Parent = null;
                copy.Name = row.Name;
                copy.LimitValue = row.LimitValue;
                copy.IsSysRule = row.IsSysRule;
                clone.AddChild(copy);
            }
            return clone;
        }
    }
}
