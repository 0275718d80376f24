/*
 * Code-behind for a dialog that sets how archiving is dispatched: no dispatch, triggered by tag
 * values, or on a timer. The constructor binds the view model and checks the radio button that
 * matches its saved pattern. The Checked handlers then write the chosen pattern back and enable
 * only the controls that pattern uses. Confirm saves through the view model and closes.
 */
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.HDAConfig.Dispatch.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.HDAConfig.Dispatch.View
{
    /// <summary>
    /// Interaction logic for DispatchView.xaml
    /// </summary>
    public partial class DispatchView : Window
    {
        DispatchViewModel _viewModel;

        public DispatchView(DispatchViewModel viewModel)
        {
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            _viewModel.RelativeTimeVerification += _viewModel_RelativeTimeVerification;
            _viewModel.UseAbsTimeChange += _viewModel_UseAbsTimeChange;
            InitializeComponent();
            // Checking a radio button here fires its Checked handler, so the pattern and the
            // enabled controls are set by the same path as a user click. An initialised setting
            // whose pattern is neither Trigger nor Timer leaves every button unchecked.
            if (!_viewModel.IsInitSetting)
            {
                NoRB.IsChecked = true;
            }
            else
            {
                if (_viewModel.DispatcherPattern == Common.Diapatcher.DispatcherPattern.Trigger)
                {
                    ValueRB.IsChecked = true;
                }
                else if (_viewModel.DispatcherPattern == Common.Diapatcher.DispatcherPattern.Timer)
                {
                    TimerRB.IsChecked = true;
                }
            }
        }

        private void _viewModel_UseAbsTimeChange(object sender, System.EventArgs e)
        {
            var flag = (bool)sender;
        }

        private void _viewModel_RelativeTimeVerification(object sender, System.EventArgs e)
        {
        }

        private void btn_Confirm(object sender, RoutedEventArgs e)
        {
            if (_viewModel.DispatcherPattern == Common.Diapatcher.DispatcherPattern.Trigger)
            {
                // When TagNames is null the lifted comparison is false, so a missing list is
                // treated the same as an empty one.
                if (!(_viewModel?.TagNames?.Count > 0))
                {
                    // Choosing No returns without saving so the user can add tags. Yes falls
                    // through and saves a trigger setting that has no tags.
                    if (MessageBox.Show($"您选择了触发模式,但是没有关联变量,这会导致归档不会被执行\r\n点击\"是\"将保存并继续,点击\"否\"继续编辑关联变量", "警告", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }

                }
            }
            _viewModel.Save();
            // A true DialogResult tells the caller that the settings were saved.
            DialogResult = true;
            this.Close();
        }

        private void TimerRB_Checked(object sender, RoutedEventArgs e)
        {

            TimerTextBox.IsEnabled = true;
            _viewModel.UseAbsTime = _viewModel.UseAbsTime;
            _noRd = false;
            // Tag selection and clearing apply only to the trigger pattern, so both buttons are
            // disabled here.
            chose_btn.IsEnabled = false;
            ref_btn.IsEnabled = false;
            _viewModel.DispatcherPattern = Common.Diapatcher.DispatcherPattern.Timer;
        }

        private void ValueRB_Checked(object sender, RoutedEventArgs e)
        {
            TimerTextBox.IsEnabled = false;
            // The "no dispatch" option stays available while the trigger option is chosen.
            NoRB.IsEnabled = true;
            chose_btn.IsEnabled = true;
            ref_btn.IsEnabled = true;
            _noRd = false;
            _viewModel.DispatcherPattern = Common.Diapatcher.DispatcherPattern.Trigger;
        }

        private void NoRB_Checked(object sender, RoutedEventArgs e)
        {
            TimerTextBox.IsEnabled = false;
            _noRd = true;
            _viewModel.DispatcherPattern = DispatcherPattern.NoDispatch;
        }

        /// <summary>
        /// Set true by the no-dispatch button and false by the other two buttons.
        /// </summary>
        private bool _noRd = false;

        private void chose_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.OpenSelectTag();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            _viewModel?.Clear();
        }
    }
}
