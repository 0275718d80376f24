/*
 * Shared base for the three digital preset rows. It stores the parent DigitalPresetViewModel and
 * the rule item as Model, and holds the Enable and Description values that each subclass loads
 * from and saves to its item. LoadModel, SaveModel and Clone do nothing here and are overridden by
 * the subclasses.
 */
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class DigitalPresetBaseViewModel : BaseViewModel
    {
        #region 声明
        private bool _Enable;
        private string _Description;
        protected override bool IsModelMap { get; set; }
        #endregion
        #region 构造函数
        public DigitalPresetBaseViewModel(DigitalPresetViewModel parent, BaseRuleItem<bool> ruleItem)
        {
            Parent = parent;
            Model = ruleItem;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 使能标志
        /// </summary>
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                // Change notification is raised only when the value actually changes, so assigning
                // the same value again raises nothing.
                if (value != _Enable)
                {
                    _Enable = value;
                    OnPropertyChanged("Enable");
                }
            }
        }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set
            {
                // Strings compare by value, so the same text raises nothing, while a change
                // between null and an empty string does raise a notification.
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        #endregion
        #region 方法
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }

        public virtual DigitalPresetBaseViewModel Clone()
        {
            // Returns null. DigitalPresetViewModel.Clone casts this result, so a subclass without
            // an override would leave that child null in the copy.
            return null;
        }

        /// <summary>
        /// Copies only Enable and Description into the other view model; its Name, Parent and Model
        /// stay as they were.
        /// </summary>
        public virtual void Save(DigitalPresetBaseViewModel viewModel)
        {
            viewModel.Enable = Enable;
            viewModel.Description = Description;
        }


        #endregion
    }
}
