/*
 * Edits the preset alarm rule of a digital tag in a dialog. The constructor picks the PRESET rule
 * out of the given list and makes it the DataContext. As in the analog dialog, Save only sets
 * IsSave. Closing the window without it disposes the preset view model, and GetRuleViewModels
 * returns it to the caller.
 */
using ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;
using ZALVIRIO.SCADA.UICommon.View;

using System.Collections.Generic;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ViewModel = ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.View
{
    /// <summary>
    /// DigitalView.xaml 的交互逻辑
    /// </summary>
    public partial class DigitalView : BaseView, ViewModel.IAlarmView
    {
        public DigitalView(List<IRuleItemViewModel> alarmRules, bool hiddenButton)
        {
            InitializeComponent();
            // A later PRESET rule replaces an earlier one, and rules of other types are ignored.
            foreach (var rule in alarmRules)
            {
                if (rule.AlarmRuleType==Alarm.Interface.AlarmRuleType.PRESET)
                {
                    DigitalPresetViewModel = rule as DigitalPresetViewModel;
                }
            }
            if (hiddenButton)
            {
                btn_Cancel.Visibility = Visibility.Collapsed;
                btn_Save.Visibility = Visibility.Collapsed;
            }

            // Null when the list holds no PRESET rule of this class.
            this.DataContext = DigitalPresetViewModel;
        }

        public bool IsSave { get; set; }
        public DigitalPresetViewModel DigitalPresetViewModel { get; set; }

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            MellariaWindowSetting window = new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 450,
                Width = 600,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
            window.Closed += CloseWindow;
            return window;
        }

        /// <summary>
        /// Disposes the preset view model only when the window closes without a prior Save.
        /// </summary>
        private void CloseWindow(object sender, System.EventArgs e)
        {
            if (!IsSave)
            {
                Close();
            }
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void Save()
        {
            IsSave = true;
        }

        public List<IRuleItemViewModel> GetRuleViewModels()
        {
            // Always returns one entry, which may be null.
            return new List<IRuleItemViewModel>() { this.DigitalPresetViewModel };
        }

        public void Close()
        {
            DigitalPresetViewModel.Dispose();
        }
    }
}
