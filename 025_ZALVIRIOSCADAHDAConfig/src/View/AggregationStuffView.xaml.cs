/*
 * Shows an editable grid of aggregation entries for an AggreStuffsViewModel inside a fixed 900 by
 * 600 window. The constructor stores the view model in the base ViewModel property and also in a
 * typed field, then builds a CustomDataGridView over it. Confirm saves through the typed field.
 * QueryRuleConfigView reads the edited list back through ViewModel after the window returns true.
 */
using ZALVIRIO.SCADA.HDAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// AggregationStuffView.xaml 的交互逻辑
    /// </summary>
    public partial class AggregationStuffView : UICommon.Controls.BaseMELLARIAUserControl
    {
        AggreStuffsViewModel _aggreStuffsViewModel;
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public CustomDataGridView CustomDataGridView { get; set; }

        public AggregationStuffView(AggreStuffsViewModel aggreStuffsViewModel)
        {
            InitializeComponent();
            ViewModel = aggreStuffsViewModel;
            _aggreStuffsViewModel = aggreStuffsViewModel;
            CustomDataGridView = new CustomDataGridView(_aggreStuffsViewModel);
            // Columns come from the item type AggreStuffViewModel, not from the collection view
            // model the grid was given.
            CustomDataGridView.CreateCol<AggreStuffViewModel>();
            MainGrid.Children.Add(CustomDataGridView);
            
        }
        public ZALVIRIO.SCADA.UICommon.WindowManage.Interface.MellariaWindowSetting CreatSetting()
        {
            return new ZALVIRIO.SCADA.UICommon.WindowManage.Interface.MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 600,
                Width = 900,
                ShowInTaskbar = false,
                Title = "聚合条件配置",
                Content = this
            };
        }
        private void Confirm(object sender, RoutedEventArgs e)
        {

            _aggreStuffsViewModel.SaveModel();

        }
        private void Cancel(object sender, RoutedEventArgs e)
        {

        }
    }
}
