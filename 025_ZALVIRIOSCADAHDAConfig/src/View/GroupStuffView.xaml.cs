/*
 * Shows the grouping conditions of a StuffsViewModelBase in a grid inside a fixed-size dialog;
 * CreatSetting wraps this view as the dialog content, and the Confirm handler commits the view
 * model through SaveModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.HDAConfig.ViewModel;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// GroupStuffView.xaml 的交互逻辑
    /// </summary>
    public partial class GroupStuffView : BaseMELLARIAUserControl
    {
        public string Id { get;set; }

        public string DisplayName { get; set; }
        public CustomDataGridView CustomDataGridView { get; set; }
        private StuffsViewModelBase _aggreStuffsViewModel;
        /// <summary>
        /// The same view model serves as this view's ViewModel and as the grid's source, and the
        /// grid's columns come from StuffViewModelBase.
        /// </summary>
        public GroupStuffView(StuffsViewModelBase aggreStuffsViewModel)
        {
            InitializeComponent();
            ViewModel = aggreStuffsViewModel;
            _aggreStuffsViewModel = aggreStuffsViewModel;
            CustomDataGridView = new CustomDataGridView(_aggreStuffsViewModel);
            CustomDataGridView.CreateCol<StuffViewModelBase>();
            MainGrid.Children.Add(CustomDataGridView);
        }

        /// <summary>
        /// Builds a centered, non-resizable 400 by 500 window kept out of the taskbar, with this
        /// view as its content.
        /// </summary>
        public MellariaWindowSetting CreatSetting()
        {
            var setting = new MellariaWindowSetting();
            setting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            setting.ResizeMode = ResizeMode.NoResize;
            setting.Height = 500;
            setting.Width = 400;
            setting.ShowInTaskbar = false;
            setting.Title = "分组条件配置";
            setting.Content = this;
            return setting;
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
