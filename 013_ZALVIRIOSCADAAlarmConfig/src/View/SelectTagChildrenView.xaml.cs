/*
 * Shows the child arguments of a tag in a data grid bound to SelectTagChildrenViewModel. Whenever
 * the view model raises DataGridChange, the view reruns its Search on the UI thread.
 */
using ZALVIRIO.SCADA.AlarmConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.AlarmConfig.View
{
    /// <summary>
    /// SelectTagChildrenView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTagChildrenView : BaseView
    {
        public SelectTagChildrenView(SelectTagChildrenViewModel selectTagChildrenViewModel)
        {
            _selectTagChildrenViewModel = selectTagChildrenViewModel;
            // Subscribed before InitializeComponent, so a change raised while the grid is being
            // built still triggers a search.
            _selectTagChildrenViewModel.DataGridChange += _selectTagChildrenViewModel_DataGridChange;
            InitializeComponent();
            this.ViewModel = selectTagChildrenViewModel;
            DataContext = selectTagChildrenViewModel;
            customDataGridView = new CustomDataGridView(selectTagChildrenViewModel);
            customDataGridView.CreateCol<SelectArgViewModel>();
            MainGrid.Children.Add(customDataGridView);

        }

        private void _selectTagChildrenViewModel_DataGridChange(object sender, EventArgs e)
        {
            // Invoke runs Search on the application's UI thread, whichever thread raised the
            // event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _selectTagChildrenViewModel.Search();
            });
        }

        private SelectTagChildrenViewModel _selectTagChildrenViewModel;
        private CustomDataGridView customDataGridView;
    }
}
