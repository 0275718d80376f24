/*
 * Builds a tag selection view. The passed view model becomes ViewModel and DataContext, and a
 * CustomDataGridView made from it is added to MainGrid.
 */
using ZALVIRIO.SCADA.HDAConfig.Dispatch.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;


namespace ZALVIRIO.SCADA.HDAConfig.View
{
    public partial class SelectTagsView : BaseView
    {
        SelectTagsViewModel _selectEventArgsViewModel;
        CustomDataGridView customDataGridView;
        public SelectTagsView(SelectTagsViewModel selectEventArgsViewModel)
        {
            _selectEventArgsViewModel = selectEventArgsViewModel;
            InitializeComponent();
            ViewModel = selectEventArgsViewModel;
            DataContext = selectEventArgsViewModel;
            customDataGridView = new CustomDataGridView(selectEventArgsViewModel);
            // Columns are requested for the row type SelectTagViewModel, not for the list view
            // model given to the grid's constructor; the add below needs MainGrid, which
            // InitializeComponent creates.
            customDataGridView.CreateCol<SelectTagViewModel>();
            MainGrid.Children.Add(customDataGridView);

        }


    }
}
