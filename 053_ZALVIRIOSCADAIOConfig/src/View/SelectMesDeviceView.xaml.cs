/*
 * Shows a grid of devices for a SelectMesDevicesViewModel and lets the user filter it and reload
 * it. The constructor makes the view model the DataContext, builds a CustomDataGridView whose
 * columns come from SelectMesDeviceViewModel, and adds that grid to MainGrid. When the view model
 * raises DataGridChange, the view re-runs the view model's search on the UI dispatcher. The
 * refresh button asks the view model to fetch the device data again.
 */
using ZALVIRIO.SCADA.IOConfig.ViewModel.SelectMesDevice;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.IOCore.Tag;
namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// SelectMesDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectMesDeviceView : UICommon.View.BaseView
    {
        #region ViewModel
        SelectMesDevicesViewModel _selectEventArgsViewModel;
        #endregion 
        public SelectMesDeviceView(SelectMesDevicesViewModel selectEventArgsViewModel)
        {
            _selectEventArgsViewModel = selectEventArgsViewModel;
            // The handler only calls into the view model, so it is safe to attach it before the
            // XAML parts are created.
            _selectEventArgsViewModel.DataGridChange += _selectEventArgsViewModel_DataGridChange;
            InitializeComponent();
            ViewModel = selectEventArgsViewModel;
            this.DataContext = selectEventArgsViewModel;
            // The grid is built in code, so this must follow InitializeComponent: MainGrid exists
            // only after that call.
            customDataGridView = new UICommon.View.CustomDataGridView(selectEventArgsViewModel);
            customDataGridView.CreateCol<SelectMesDeviceViewModel>();
            customDataGridView.MouseDoubleClick += CustomDataGridView_MouseDoubleClick;
            MainGrid.Children.Add(customDataGridView);
        }

        private void _selectEventArgsViewModel_DataGridChange(object sender, EventArgs e)
        {
            //重绘dataGrid
            Application.Current.Dispatcher.Invoke(() =>
            {
                _selectEventArgsViewModel.Serche();
            }); 

        }
        private CustomDataGridView customDataGridView;
        private void CustomDataGridView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        private void Init()
        {
            textBox.GotFocus += TextBoxGetFocus;
        }
        private void SearchVariableName(string Name)
        {
            // With no view model the search text is simply dropped.
            if (_selectEventArgsViewModel != null)
            {
                _selectEventArgsViewModel.SearchName = Name;
            }
        }
        private void TextBoxGetFocus(object sender, RoutedEventArgs e)
        {
            // The text is cleared only when it is exactly the placeholder, so text the user typed
            // survives when the box gets focus again.
            if (textBox.Text == "搜索...")
                textBox.Text = "";
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when there is no view model.
            _selectEventArgsViewModel?.GetMesDeviceData(true);
        }
    }
}
