using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.NotificationConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 通知规则行：选中的事件模块和级别
    /// </summary>
    public class NotificationRuleViewModel : BaseCustomDataGridRow
    {
        public NotificationRuleViewModel(NotificationRule rule)
        {
            ChooseFilterCmd = new UICommand(new DelegateCommand(ChooseFilter), () => { return true; }, null, "...") { DisplayMode = DisplayMode.PannelMode };
            Model = rule ?? new NotificationRule();
            LoadModel();
        }

        public IUICommand ChooseFilterCmd { get; set; }

        public bool ReadOnly { get; set; } = true;

        public List<string> Modules { get; set; } = new List<string>();

        public List<AlarmLevel> Levels { get; set; } = new List<AlarmLevel>();

        [CustomDatagridCol(ColumnType.EditText, "名称", "Name")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = IsUnique(value) ? value : base.Name; }
        }

        private string _filterDisplay;
        [CustomDatagridCol(ColumnType.ButtonTextDialog, "事件模组", "FilterDisplay", MinWidth = 200, ChooseButtonCommand = "ChooseFilterCmd", IsReadOnlySource = "ReadOnly", DataGridColTextDialogEditable = false)]
        public string FilterDisplay
        {
            get { return _filterDisplay; }
            set
            {
                if (_filterDisplay != value)
                {
                    _filterDisplay = value;
                    OnPropertyChanged("FilterDisplay");
                }
            }
        }

        private string _levelDisplay;
        [CustomDatagridCol(ColumnType.NoEditText, "级别", "LevelDisplay", MinWidth = 150)]
        public string LevelDisplay
        {
            get { return _levelDisplay; }
            set
            {
                if (_levelDisplay != value)
                {
                    _levelDisplay = value;
                    OnPropertyChanged("LevelDisplay");
                }
            }
        }

        private string _description;
        [CustomDatagridCol(ColumnType.EditText, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }

        public override void LoadModel()
        {
            var rule = Model as NotificationRule;
            if (rule == null) return;
            Name = rule.Name;
            Modules = rule.Modules.ToList();
            Levels = rule.Levels.ToList();
            Description = rule.Description;
            UpdateDisplay();
        }

        public override void SaveModel()
        {
            var rule = Model as NotificationRule;
            if (rule == null) return;
            rule.Name = Name;
            rule.Modules = Modules.ToList();
            rule.Levels = Levels.ToList();
            rule.Description = Description;
        }

        private void UpdateDisplay()
        {
            FilterDisplay = Modules.Count > 0 ? NotificationFilterViewModel.GetModuleDisplay(Modules) : string.Empty;
            LevelDisplay = string.Join(";", Levels);
        }

        private object ChooseFilter(object[] paremeters)
        {
            var filterViewModel = new NotificationFilterViewModel(this);
            var filterView = new NotificationFilterView(filterViewModel) { Owner = Application.Current.MainWindow };
            if (filterView.ShowDialog() == true)
            {
                filterViewModel.SaveModel();
                UpdateDisplay();
                IsModify = true;
            }
            return null;
        }

        private bool IsUnique(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            var parent = Parent as NotificationRulesViewModel;
            if (parent == null) return true;
            return parent.ChildViewModels.OfType<NotificationRuleViewModel>().All(item => item.Name != value);
        }
    }
}
