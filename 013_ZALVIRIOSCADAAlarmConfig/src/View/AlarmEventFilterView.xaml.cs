/*
 * Sets up a WPF view for alarm event filtering. The constructor binds the given view model as
 * DataContext, builds a CustomDataGridView in code and adds it to the XAML-defined MainGrid.
 */
using ZALVIRIO.SCADA.AlarmConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.AlarmConfig.View
{
    /// <summary>
    /// Interaktionslogik für AlarmEventFilterView.xaml
    /// </summary>
    public partial class AlarmEventFilterView : BaseView
    {

        #region constructor
        CustomDataGridView customDataGridView;
        AlarmEventFilterViewModel _selectEventArgsViewModel;

        public AlarmEventFilterView(AlarmEventFilterViewModel selectEventArgsViewModel)
        {
            _selectEventArgsViewModel = selectEventArgsViewModel;
            // This must run before MainGrid is used, because MainGrid is created from the XAML.
            InitializeComponent();

            ViewModel = selectEventArgsViewModel;
            DataContext = selectEventArgsViewModel;
            customDataGridView = new CustomDataGridView(selectEventArgsViewModel);
            // The grid's columns are built for the SelectEventArgViewModel type.
            customDataGridView.CreateCol<SelectEventArgViewModel>();
            customDataGridView.SetDataContext(selectEventArgsViewModel);

            MainGrid.Children.Add(customDataGridView);
        }

        #endregion constructor
    }
}
