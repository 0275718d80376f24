/*
 * Dialog code-behind that edits a DispatchViewModel for one tag's dispatch setting. The
 * constructor subscribes to the view model's two events and maps its loaded DispatcherPattern and
 * UseAbsTime onto the ValueRB, TimerRB, RelativeRB and ProjRB controls. The two Checked handlers
 * turn the checked states of ValueRB and TimerRB back into a DispatcherPattern and enable or
 * disable the dependent inputs. Confirm writes the edits back through Save and closes with a true
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.UICore.Dispatch.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.UICore.Dispatch.View
{
    /// <summary>
    /// DispatchView.xaml 的交互逻辑
    /// </summary>
    public partial class DispatchView : System.Windows.Window
    {
        private readonly DispatchViewModel _viewModel;
        /// <summary>
        /// When false, the dead-band box stays disabled both here and in ValueRB_Checked.
        /// </summary>
        private bool _isAnalogTag;

        public DispatchView(DispatchViewModel viewModel,bool isAnalogTag=true)
        {
            _isAnalogTag = isAnalogTag;
            _viewModel = viewModel;
            DataContext = _viewModel;
            _viewModel.RelativeTimeVerification += _viewModel_RelativeTimeVerification;
            _viewModel.UseAbsTimeChange += _viewModel_UseAbsTimeChange;
            InitializeComponent();
            if (!isAnalogTag)
                DBTextBox.IsEnabled = false;
            // A setting that was not loaded (IsInitSetting false) keeps the view model's defaults
            // and only selects ProjRB.
            if (!_viewModel.IsInitSetting)
            {
                ProjRB.IsChecked = true;
                return;
            }
            if (_viewModel.DispatcherPattern==DispatcherPattern.OnDemandWithConsistentOnChange)
            {
                ValueRB.IsChecked = true;
            }
            else if (_viewModel.DispatcherPattern == DispatcherPattern.Timer)
            {
                TimerRB.IsChecked = true;
            }
            else if (_viewModel.DispatcherPattern == DispatcherPattern.OnDemandAtTimerRate)
            {
                // OnDemandAtTimerRate is the combination of both, so ValueRB and TimerRB act as
                // independent toggles here rather than one exclusive group.
                ValueRB.IsChecked = true;
                TimerRB.IsChecked = true;
            }
            if (_viewModel.UseAbsTime)
            {
                RelativeRB.IsChecked = true;
            }
            else
            {
                ProjRB.IsChecked = true;
            }
        }

        void _viewModel_UseAbsTimeChange(object sender, EventArgs e)
        {
            // The view model passes the new UseAbsTime value itself as the sender, so this cast
            // relies on that.
            bool isUseAbstime = (bool)sender;
            RelativeTime.IsEnabled = isUseAbstime;
        }

        void _viewModel_RelativeTimeVerification(object sender, EventArgs e)
        {
            // Raised when a RelativeTime is rejected; the sender carries the rejected time of day
            // in milliseconds as a string.
            string interval = sender as string;
            ScadaWorkbenchManager.ShowMessage(string.Format("绝对时间:{0}(ms) 不能大于等于 定时周期:{1}(ms)",interval, _viewModel.Interval));
        }

        private void btn_Confirm(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            this.DialogResult = true;
            Close();
        }

        private void TimerRB_Checked(object sender, RoutedEventArgs e)
        {
            if (TimerRB.IsChecked == true)
            {
                RelativeRB.IsEnabled = true;
                ProjRB.IsEnabled = true;
                TimerTextBox.IsEnabled = true;
                RTGrid.IsEnabled = true;
                // The self-assignment re-raises UseAbsTimeChange, so RelativeTime's enabled state
                // is resynced with the current flag.
                _viewModel.UseAbsTime = _viewModel.UseAbsTime;
               // Pattern from the two toggles: Value and Timer gives OnDemandAtTimerRate, Timer
               // alone gives Timer, Value alone gives OnDemandWithConsistentOnChange, neither
               // gives OnDemand; ValueRB_Checked applies the same table.
               _viewModel.DispatcherPattern= ValueRB.IsChecked == true?DispatcherPattern.OnDemandAtTimerRate
                    :DispatcherPattern.Timer;
            }
            else
            {
                RelativeRB.IsEnabled =false;
                ProjRB.IsEnabled =false;
                TimerTextBox.IsEnabled = false;
                RTGrid.IsEnabled = false;
                _viewModel.UseAbsTime = _viewModel.UseAbsTime;
                _viewModel.DispatcherPattern = ValueRB.IsChecked == true ? DispatcherPattern.OnDemandWithConsistentOnChange
                    : DispatcherPattern.OnDemand;
            }
        }

        private void ValueRB_Checked(object sender, RoutedEventArgs e)
        {
            if (ValueRB.IsChecked == true)
            {
                // The dead-band box is enabled only for analog tags.
                if (_isAnalogTag)
                {
                    DBTextBox.IsEnabled = true;
                }
                StateRecordcb.IsEnabled = true;
                _viewModel.DispatcherPattern = TimerRB.IsChecked == true ? DispatcherPattern.OnDemandAtTimerRate
                    : DispatcherPattern.OnDemandWithConsistentOnChange;
            }
            else
            {
                DBTextBox.IsEnabled = false;
                TimerTextBox.IsEnabled = true;
                _viewModel.DispatcherPattern = TimerRB.IsChecked == true ? DispatcherPattern.Timer
                    : DispatcherPattern.OnDemand;
            }
        }
    }
}
