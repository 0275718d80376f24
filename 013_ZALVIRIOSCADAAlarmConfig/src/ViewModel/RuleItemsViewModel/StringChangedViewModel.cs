/*
 * View model for a string-changed alarm rule that edits only the first child rule item through
 * bindable properties. The constructor fills the alarm level choices from the AlarmLevel enum and
 * then loads the first child item. SaveModel replaces all child rules with one new item built from
 * the current properties, and forces it off when IsSave is false. Clone builds a new editor over
 * an empty rule and copies the properties across.
 */
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// 字符串变化报警视图类
    /// </summary>
    public class StringChangedViewModel : BaseViewModel, IRuleItemViewModel
    {
        private bool _Enable;
        /// <summary>
        /// Joins the parent's name, the rule's name and this Name with dots, and null parts become
        /// empty text. With no parent, rule name "R" and Name "N", the result is ".R.N".
        /// </summary>
        public override string FullName
        {
            get
            {
                var StringChangedRule = Model as StringChangedRule;
                return Parent?.FullName + "." + StringChangedRule?.FullName+"."+Name;
            }
        }
        public bool Enable
        {
            get { return _Enable; }
            // Each setter raises the change notification only when the value actually differs.
            set { if (value != _Enable) { _Enable = value; OnPropertyChanged("Enable"); } }
        }
        private Dictionary<int, string> _DicAlarmLevel = new Dictionary<int, string>();

        public Dictionary<int, string> DicAlarmLevel
        {
            get { return _DicAlarmLevel; }
            set { if (value != _DicAlarmLevel) { _DicAlarmLevel = value; OnPropertyChanged("DicAlarmLevel"); } }
        }
        private string _AlarmLevelText;

        public string AlarmLevelText
        {
            get { return _AlarmLevelText; }
            set { if (value != _AlarmLevelText) { _AlarmLevelText = value; OnPropertyChanged("AlarmLevelText"); } }
        }
        private int _AlarmLevel;

        public int AlarmLevel
        {
            get { return _AlarmLevel; }
            set { if (value != _AlarmLevel) { _AlarmLevel = value; OnPropertyChanged("AlarmLevel"); } }
        }
        private string _AlarmContent;

        public string AlarmContent
        {
            get { return _AlarmContent; }
            set { if (value != _AlarmContent) { _AlarmContent = value; OnPropertyChanged("AlarmContent"); } }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { if (value != _Description) { _Description = value; OnPropertyChanged("Description"); } }
        }
        /// <summary>
        /// 为了属性信息展示正常，需增加Model
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 是否保存
        /// </summary>
        public bool IsSave { get; set; } = true;
        /// <summary>
        /// 规则类型
        /// </summary>
        public Alarm.Interface.AlarmRuleType AlarmRuleType { get; set; } = Alarm.Interface.AlarmRuleType.StringChanged;

        public StringChangedViewModel(IAlarmRule alarmRule)
        {
            // The level dictionary is filled before the null check, so it is populated even when
            // there is no rule.
            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<Alarm.Interface.AlarmLevel, int, string>();

            Model = alarmRule;

            if (Model == null) return;

            LoadModel();
        }

        public override void LoadModel()
        {
            // If Model is not a string-changed rule or has no child items, the properties keep
            // their current values.
            var RuleItem = this.Model as StringChangedRule;

            if (RuleItem != null)
            {
                if (RuleItem.ChildRules?.Count > 0)
                {
                    // Only the first child item is read; SaveModel later drops any others.
                    var BoolRuleItem = RuleItem.ChildRules[0] as StringChangedRuleItem;

                    this.Name = BoolRuleItem.Name;
                    this.Enable = BoolRuleItem.Enable;

                    this.AlarmLevelText = BoolRuleItem.AlarmLevel.ToString();
                    this.AlarmLevel = (int)BoolRuleItem.AlarmLevel;
                    this.Description = BoolRuleItem.Description;

                    this.AlarmContent = BoolRuleItem.AlarmContent;
                }

            }
        }

        /// <summary>
        /// A fresh item is built on every save, so any field of the old item that this view model
        /// does not hold goes back to the new item's default.
        /// </summary>
        public override void SaveModel()
        {
            if (this.Model == null) //如果没有，默认新建一个
                this.Model = new StringChangedRule();

            var RuleItem = this.Model as StringChangedRule;

            RuleItem.ChildRules.Clear();

            var BoolRuleItem = new StringChangedRuleItem();

            // The saved item is disabled while the Enable property itself is left unchanged.
            if (IsSave == false)
            {
                BoolRuleItem.Enable = false;
            }
            else
            {
                BoolRuleItem.Enable = this.Enable;
            }

            BoolRuleItem.Name = this.Name;

            BoolRuleItem.AlarmLevel = (AlarmLevel)this.AlarmLevel;
            BoolRuleItem.Description = this.Description;

            BoolRuleItem.AlarmContent = this.AlarmContent;

            RuleItem.ChildRules.Add(BoolRuleItem);
        }

        public IRuleItemViewModel Clone()
        {
            // The blank rule has no children, so LoadModel sets nothing and every value comes from
            // the initializer.
            return new StringChangedViewModel(new StringChangedRule()) { Name = this.Name, Enable = this.Enable, AlarmLevelText = AlarmLevelText, AlarmLevel = this.AlarmLevel, Description = this.Description, AlarmContent= AlarmContent };
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
