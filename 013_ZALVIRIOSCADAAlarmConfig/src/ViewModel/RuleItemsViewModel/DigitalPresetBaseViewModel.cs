/*
 * Holds the editable fields of a digital preset rule item (enabled flag, alarm level as an int
 * with its choice dictionary and text, alarm content and description) and stores the parent and
 * rule item it is given. LoadModel and SaveModel do nothing, so the properties change only through
 * their setters or through Save, which copies four of them onto another instance. Clone returns
 * null unless a derived class overrides it.
 */
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    public class DigitalPresetBaseViewModel : BaseViewModel
    {
        protected override bool IsModelMap { get; set; } = false;
        /// <summary>
        /// LoadModel is not called, so every property starts at its default: Enable false,
        /// AlarmLevel 0 and the strings null.
        /// </summary>
        public DigitalPresetBaseViewModel(DigitalPresetViewModel parent, BaseRuleItem<bool> ruleItem)
        {
            Parent = parent;
            Model = ruleItem;
            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<ZALVIRIO.SCADA.Alarm.Interface.AlarmLevel, int, string>();
        }

        private bool _Enable;
        public bool Enable
        {
            get => _Enable;
            set
            {
                if(value != _Enable)
                {
                    _Enable = value;
                    OnPropertyChanged(nameof(Enable));
                }
            }
        }
        
        private Dictionary<int, string> _DicAlarmLevel;
        public Dictionary<int, string> DicAlarmLevel
        {
            get => _DicAlarmLevel;
            set
            {
                if (value != _DicAlarmLevel)
                {
                    _DicAlarmLevel = value;
                    OnPropertyChanged(nameof(DicAlarmLevel));
                }
            }
        }
        private string _AlarmLevelText;
        public string AlarmLevelText
        {
            get => _AlarmLevelText;
            set
            {
                if (value != _AlarmLevelText)
                {
                    _AlarmLevelText = value;
                    OnPropertyChanged(nameof(AlarmLevelText));
                }
            }
        }
        /// <summary>
        /// Holds the int key of the chosen entry in DicAlarmLevel. AlarmLevelText is kept
        /// separately and is not kept in step with it here.
        /// </summary>
        private int _AlarmLevel;
        public int AlarmLevel
        {
            get => _AlarmLevel;
            set
            {
                if (value != _AlarmLevel)
                {
                    _AlarmLevel = value;
                    OnPropertyChanged(nameof(AlarmLevel));
                }
            }
        }
        private string _AlarmContent;
        public string AlarmContent
        {
            get => _AlarmContent;
            set
            {
                if (value != _AlarmContent)
                {
                    _AlarmContent = value;
                    OnPropertyChanged(nameof(AlarmContent));
                }
            }
        }

        private string _Description;
        public string Description
        {
            get => _Description;
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }

        /// <summary>
        /// Returns null in this class, so a caller must handle null unless a derived class supplies
        /// a copy.
        /// </summary>
        public virtual DigitalPresetBaseViewModel Clone()
        {
            return null;
        }
        /// <summary>
        /// Copies Enable, AlarmLevel, Description and AlarmContent, but not AlarmLevelText or Name.
        /// A null target throws NullReferenceException. Because Save is virtual, derived classes
        /// can copy further fields.
        /// </summary>
        public virtual void Save(DigitalPresetBaseViewModel viewModel)
        {
            viewModel.Enable = Enable;
            viewModel.AlarmLevel = AlarmLevel;
            viewModel.Description = Description;
            viewModel.AlarmContent = AlarmContent;
        }
    }
}
