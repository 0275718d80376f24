/*
 * Builds a selection view for event arguments. The passed view model serves as the base view's
 * ViewModel and as the binding DataContext, and a CustomDataGridView made from it is placed inside
 * MainGrid.
 */
using ZALVIRIO.SCADA.HDAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    public partial class SelectEventArgsView : BaseView
    {
        SelectArgsViewModel _selectEventArgsViewModel;
        CustomDataGridView customDataGridView;
        public SelectEventArgsView(SelectArgsViewModel selectEventArgsViewModel)
        {
            _selectEventArgsViewModel = selectEventArgsViewModel;
            InitializeComponent();
            ViewModel = selectEventArgsViewModel;
            DataContext = selectEventArgsViewModel;
            customDataGridView = new CustomDataGridView(selectEventArgsViewModel);
            customDataGridView.CreateCol<SelectArgViewModel>();
            // MainGrid exists only after InitializeComponent has loaded the XAML, so this add must
            // stay after that call.
            MainGrid.Children.Add(customDataGridView);
        }


    }
}
