/*
 * Edits the alarm rules of an analog tag in a dialog. The constructor passes a list of rule view
 * models to Load, which sorts them by AlarmRuleType into limit, condition, deviation and rate
 * slots. For each of the first three, Load builds a data grid, and the limit and deviation rules
 * also get an AutoView for their DeadBand and DelayInterval. The add and delete buttons work on
 * the matching grid. Save only raises IsSave. Closing the window without that flag disposes every
 * rule view model, and GetRuleViewModels hands the four slots back to the caller.
 */
using ZALVIRIO.SCADA.AlarmConfig.ViewModel;
using ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ViewModel = ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.View
{
    /// <summary>
    /// AnalogsView.xaml 的交互逻辑
    /// </summary>
    public partial class AnalogsView : BaseView, IAlarmView
    {
        /// <summary>
        /// Only created in Load when a LIMIT rule is present; the add and delete handlers return
        /// early while it is null.
        /// </summary>
        public CustomDataGridView AnalogLimitView { get; set; }

        public CustomDataGridView AnalogConditionView { get; set; }

        public CustomDataGridView AnalogDeviationView { get; set; }

        /// <summary>
        /// Filled by an "as" cast, so it is null if the LIMIT rule is a different view model class.
        /// </summary>
        public AnalogLimitDatagridViewModel AnalogLimitDatagridViewModel { get; set; }
        public AnalogConditionDataGridViewModel AnalogConditionDataGridViewModel { get; set; }
        public AnalogDeviationDatagridViewModel AnalogDeviationDatagridViewModel { get; set; }
        public AnalogRateViewModel AnalogRateViewModel { get; set; }

        /// <summary>
        /// Set by Save and read by CloseWindow; a true value keeps the rule view models alive after
        /// the window closes.
        /// </summary>
        public bool IsSave { get; set; }

        /// <summary>
        /// hiddenButton collapses Save and Cancel, so a host embedding this view must call Save or
        /// Close itself.
        /// </summary>
        public AnalogsView(List<IRuleItemViewModel> alarmRules, bool hiddenButton)
        {
            InitializeComponent();
            // Load must run first, because the DataContext assignments below read the view models
            // it fills in.
            Load(alarmRules);
            view_Limit.DataContext = AnalogLimitDatagridViewModel;
            view_Deviation.DataContext =   AnalogDeviationDatagridViewModel;
            // With no RATE rule both rate panels get a null DataContext, through the
            // null-conditional access.
            grid_HighAlarm.DataContext = AnalogRateViewModel?.AnalogRateHiViewModel;
            grid_LowAlarm.DataContext = AnalogRateViewModel?.AnalogRateLowViewModel;
            
            if (hiddenButton)
            {
                Btn_Cancel.Visibility = Visibility.Collapsed;
                Btn_Save.Visibility = Visibility.Collapsed;
            }
        }

        private void Load(List<IRuleItemViewModel> alarmRules)
        {
            try
            {
                // A null or empty list builds nothing and leaves all four view models null.
                if (alarmRules == null || alarmRules.Count == 0)
                {
                    return;
                }
                // If two rules share a type, each adds its own grid, while the property keeps only
                // the last one.
                foreach (var rule in alarmRules)
                {
                    if (rule.AlarmRuleType==Alarm.Interface.AlarmRuleType.LIMIT)
                    {
                        AnalogLimitDatagridViewModel = rule as AnalogLimitDatagridViewModel;
                        AnalogLimitView = new CustomDataGridView(AnalogLimitDatagridViewModel);
                        AnalogLimitView.CreateCol<AnalogLimitViewModel>();
                        grid_Limit.Children.Add(AnalogLimitView);
                        // Shows only the DeadBand and DelayInterval properties of the view model,
                        // laid out horizontally.
                        AutoView autoView = new AutoView(AnalogLimitDatagridViewModel, AutoView.LayoutType.Layout, System.Windows.Controls.Orientation.Horizontal,
                            new string[] { "DeadBand", "DelayInterval" });
                        view_Limit.Children.Add(autoView);
                        
                    }

                    if (rule.AlarmRuleType == Alarm.Interface.AlarmRuleType.CONDITION)
                    {
                        AnalogConditionDataGridViewModel = rule as AnalogConditionDataGridViewModel;
                        AnalogConditionView = new CustomDataGridView(AnalogConditionDataGridViewModel);
                        AnalogConditionView.CreateCol<AnalogConditionViewModel>();
                        grid_Condition.Children.Add(AnalogConditionView);
                    }

                    if (rule.AlarmRuleType == Alarm.Interface.AlarmRuleType.DEVIATION)
                    {
                        AnalogDeviationDatagridViewModel = rule as AnalogDeviationDatagridViewModel;
                        AnalogDeviationView = new CustomDataGridView(AnalogDeviationDatagridViewModel);
                        AnalogDeviationView.CreateCol<AnalogDeviationViewModel>();
                        grid_Deviation.Children.Add(AnalogDeviationView);
                        AutoView autoView = new AutoView(AnalogDeviationDatagridViewModel, AutoView.LayoutType.Layout, System.Windows.Controls.Orientation.Horizontal,
                    new string[] { "DeadBand", "DelayInterval" });
                        view_Deviation.Children.Add(autoView);
                    }

                    // Rate rules get no grid; their high and low sub-view models are bound to
                    // fixed panels in the constructor.
                    if (rule.AlarmRuleType == Alarm.Interface.AlarmRuleType.RATE)
                    {
                        AnalogRateViewModel = rule as AnalogRateViewModel;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        public void Btn_Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Btn_LimitAdd_Click(object sender, RoutedEventArgs e)
        {
            if (AnalogLimitDatagridViewModel == null)
            {
                return;
            }

            if (AnalogLimitView == null)
            {
                return;
            }

            // After the row is added, the grid's last row is selected.
            this.AnalogLimitDatagridViewModel.Add();
            AnalogLimitView.SelectLastRow();
            
        }

        private void Btn_LimitDelete_Click(object sender, RoutedEventArgs e)
        {
            if (AnalogLimitView == null)
            {
                return;
            }

            AnalogLimitView.ExcuteDeleteVariable(null,null);
        }

        private void Btn_ConditionAdd_Click(object sender, RoutedEventArgs e)
        {
            if (AnalogConditionDataGridViewModel == null&&AnalogConditionView==null)
            {
                return;
            }

            this.AnalogConditionDataGridViewModel.Add();
            AnalogConditionView.SelectLastRow();
        }

        private void Btn_ConditionDelete_Click(object sender, RoutedEventArgs e)
        {
            if (AnalogConditionView == null)
            {
                return;
            }

            AnalogConditionView.ExcuteDeleteVariable(null, null);
        }

        private void Btn_DeviationAdd_Click(object sender, RoutedEventArgs e)
        {
            if (AnalogDeviationDatagridViewModel == null && AnalogDeviationView == null)
            {
                return;
            }

            this.AnalogDeviationDatagridViewModel.Add();
            AnalogDeviationView.SelectLastRow();
        }

        private void Btn_DeviationDelete_Click(object sender, RoutedEventArgs e)
        {
            if (AnalogDeviationView == null)
            {
                return;
            }

            AnalogDeviationView.ExcuteDeleteVariable(null, null);
        }
        /// <summary>
        /// Nothing is written here; the caller reads the edited rules through GetRuleViewModels
        /// once IsSave is true.
        /// </summary>
        public void Save()
        {
            IsSave = true;
        }

        /// <summary>
        /// Fixed 800 by 600 centred window that cannot be resized; the view itself is the content.
        /// </summary>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            MellariaWindowSetting window = new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 600,
                Width = 800,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };

            window.Closed += CloseWindow;
            return window;
        }

        /// <summary>
        /// Any close without Save, including from the title bar, disposes the rule view models.
        /// </summary>
        private void CloseWindow(object sender,EventArgs e)
        {
            if (!IsSave)
            {
                Close();
            }
        }

        /// <summary>
        /// Order is always limit, condition, deviation, rate; slots with no matching rule are null
        /// entries.
        /// </summary>
        public List<IRuleItemViewModel> GetRuleViewModels()
        {
            return new List<IRuleItemViewModel>
            {
                AnalogLimitDatagridViewModel,
                AnalogConditionDataGridViewModel,
                AnalogDeviationDatagridViewModel,
                AnalogRateViewModel
            };
        }

        /// <summary>
        /// Null-conditional calls let this run when only some rule types were loaded.
        /// </summary>
        public void Close()
        {
            AnalogLimitDatagridViewModel?.Dispose();
            AnalogConditionDataGridViewModel?.Dispose();
            AnalogDeviationDatagridViewModel?.Dispose();
            AnalogRateViewModel?.Dispose();
        }
    }
}
