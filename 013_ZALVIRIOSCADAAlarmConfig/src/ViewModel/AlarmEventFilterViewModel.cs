/*
 * Builds a checkbox grid of alarm groups and alarm items from every registered reference object,
 * and uses it to edit an alarm filter. The constructor keeps the incoming filter only when it is
 * an AlarmFilter. LoadModel then copies that filter's alarm paths, rule types and levels into
 * SelectedFullPaths, ChildRules and ChildLevels before it builds the rows, so rows whose path is
 * already selected start checked. Each row writes its check state back into the shared
 * SelectedFullPaths list. SaveModel turns the current selections into a new AlarmFilter, which
 * GetFilter then returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class AlarmEventFilterViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// The filter being edited. It stays null when the constructor receives another filter
        /// type, and SaveModel replaces it with a new instance on every call.
        /// </summary>
        private AlarmFilter _alarmFilter;
        private ObservableCollection<string> _childRules;
        private ObservableCollection<AlarmLevel> _childLevels;

        /// <summary>
        /// Display labels of all known rule types, offered as choices. ChildRules holds the chosen
        /// labels, not the enum values.
        /// </summary>
        public List<string> RuleTypes { get; set; }

        public ObservableCollection<string> ChildRules
        {
            get { return _childRules ?? (_childRules = new ObservableCollection<string>()); }
            set
            {
                _childRules = value; OnPropertyChanged("ChildRules");
            }
        }

        public List<AlarmLevel> LevelTypes { get; set; }

        public ObservableCollection<AlarmLevel> ChildLevels
        {
            get { return _childLevels ?? (_childLevels = new ObservableCollection<AlarmLevel>()); }
            set
            {
                _childLevels = value; OnPropertyChanged("ChildLevels");
            }
        }

        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// Full paths of the checked rows. This list is shared with every SelectEventArgViewModel
        /// row, and each row's IsCheck setter adds and removes entries here.
        /// </summary>
        public List<string> SelectedFullPaths { get; set; } = new List<string>();

        public AlarmEventFilterViewModel(BaseEventArgsFilter filter)
		{
            HiddenToolPanel = true;
            if (filter is AlarmFilter aFilter)
            {
                _alarmFilter = aFilter;
            }
            RuleTypes = AlarmFilterHelper.AlarmRuleTypeDic.Values.ToList();
            LevelTypes = AlarmFilterHelper.GetAlarmLevels();
            LoadModel();
        }

        public override void LoadModel()
        {
            if (_alarmFilter != null)
            {
                // Filled before the rows are built, because HandleModel looks in this list to
                // pre-check matching rows.
                SelectedFullPaths.AddRange(_alarmFilter.Alarms);
                foreach (var ruleType in _alarmFilter.AlarmRuleTypes)
                {
                    // Rule types without a label in the helper dictionary are dropped, so they are
                    // not written out by the next SaveModel.
                    if (AlarmFilterHelper.AlarmRuleTypeDic.ContainsKey(ruleType))
                    {
                        ChildRules.Add(AlarmFilterHelper.AlarmRuleTypeDic[ruleType]);
                    }
                }

                foreach (var level in _alarmFilter.AlarmLevels)
                {
                    ChildLevels.Add(level);
                }
            }

            var allRefObjects = ScadaWindowManager.GetInstance<IReferenceAccess>().GetAllRefObjects();

            if (allRefObjects == null || allRefObjects.Count <= 0)
            {
                return;
            }
            foreach (var refObject in allRefObjects)
            {
                // Entries with an empty key or a null value are skipped. Values that are neither
                // BaseObject nor BaseViewModel fall through the switch and are ignored.
                if (string.IsNullOrEmpty(refObject.Key) || refObject.Value == null)
                {
                    continue;
                }
                switch (refObject.Value)
                {
                    // For a plain model, the reference key serves as the row's full path.
                    case BaseObject baseObject:
                        HandleModel(baseObject, baseObject.Name, refObject.Key, baseObject.Description);
                        break;
                    case BaseViewModel viewModel:
                        HandleViewModel(viewModel);
                        break;
                }
            }
        }

        private void HandleModel(BaseObject model, string name, string fullName, string description)
        {
            // Only alarm groups and alarm items become rows; every other model type is skipped.
            if (model is AlarmGroup || model is AlarmItem)
            {
                var selectEventArgViewModel = new SelectEventArgViewModel(this, model);
                selectEventArgViewModel.Name = name;
                selectEventArgViewModel.FullPathName = fullName;
                selectEventArgViewModel.Description = description;
                // Setting IsCheck runs its setter, which adds the path only if it is absent, so
                // this adds no duplicate entry.
                if (SelectedFullPaths.Contains(fullName))
                {
                    selectEventArgViewModel.IsCheck = true;
                }
                AddChild(selectEventArgViewModel);
            }
        }

        private void HandleViewModel(BaseViewModel viewModel)
        {
            if (!(viewModel.Model is BaseObject model))
            {
                return;
            }

            string description = string.Empty;
            try
            {
                // Read through dynamic at run time, so any view model type that exposes
                // Description works. When the property is absent, the binder exception is
                // swallowed and the description stays empty.
                description = ((dynamic)viewModel).Description;
            }
            catch (Exception)
            {
            }
            HandleModel(model, viewModel.Name, viewModel.FullName, description);
        }

		public override void SaveModel()
        {
            _alarmFilter = new AlarmFilter();
			_alarmFilter.Alarms.AddRange(SelectedFullPaths);
			foreach (var level in ChildLevels)
			{
				_alarmFilter.AlarmLevels.Add(level);
			}

			// Labels are mapped back to enum values by walking the dictionary. Rule types
			// therefore come out in dictionary order, not selection order, and this depends on
			// every label being distinct.
			foreach (var keyValuePair in AlarmFilterHelper.AlarmRuleTypeDic)
			{
				if (ChildRules.Contains(keyValuePair.Value))
				{
                    _alarmFilter.AlarmRuleTypes.Add(keyValuePair.Key);
				}
			}
        }

		/// <summary>
		/// Returns the filter passed to the constructor until SaveModel runs, or null if that
		/// filter was not an AlarmFilter.
		/// </summary>
		public BaseEventArgsFilter GetFilter()
		{
			return _alarmFilter;
		}
    }
}
