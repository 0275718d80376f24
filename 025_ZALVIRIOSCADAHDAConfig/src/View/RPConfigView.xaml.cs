/*
 * Shows the retention-policy items of an RPItemsViewModel in an editable CustomDataGridView inside
 * a fixed 900 by 600 window, with columns generated from RPItemViewModel. The same view model is
 * kept in a typed field, in the base ViewModel property and as DataContext, and Confirm saves
 * through the typed field. QueryRuleConfigView opens this window for the destination database and
 * calls GetDesRpName when it returns true.
 */
using ZALVIRIO.SCADA.HDAConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// RPConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class RPConfigView : UICommon.Controls.BaseMELLARIAUserControl
    {
        /// <summary>
        /// The field has the same name as its type, so inside this class RPItemsViewModel used as a
        /// value refers to this instance.
        /// </summary>
        RPItemsViewModel RPItemsViewModel;
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public CustomDataGridView CustomDataGridView { get; set; }

        public RPConfigView(RPItemsViewModel rPItemsViewModel)
        {
            InitializeComponent();
            RPItemsViewModel = rPItemsViewModel;
            ViewModel = rPItemsViewModel;
            CustomDataGridView = new CustomDataGridView(RPItemsViewModel);
            CustomDataGridView.CreateCol<RPItemViewModel>();
            MainGrid.Children.Add(CustomDataGridView);
            this.DataContext = ViewModel;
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
                Title = "保留策略",
                Content = this
            };
        }
        private void Confirm(object sender, RoutedEventArgs e)
        {

            RPItemsViewModel.SaveModel();

        }
        private void Cancel(object sender, RoutedEventArgs e)
        {

        }
    }
}
