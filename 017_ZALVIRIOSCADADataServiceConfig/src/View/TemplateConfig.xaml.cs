/*
 * Shows the templates of a TemplatesViewModel in a generated data grid inside a fixed-size dialog,
 * and records through IsSave whether the user chose Save or Cancel.
 */
using System.Windows;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// TemplateConfig.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateConfig : BaseView
    {
        private TemplatesViewModel _viewModel { get; }
        public bool IsSave { get; set; }
        public CustomDataGridView DataGridView { get; set; }
        public TemplateConfig(TemplatesViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = _viewModel;
            InitializeComponent();
            Init();
        }

        public void Init()
        {
            DataGridView = new CustomDataGridView(_viewModel);
            // Columns are generated from TemplateItemViewModel before the grid is placed in
            // TemplateGrid.
            DataGridView.CreateCol<TemplateItemViewModel>();
            TemplateGrid.Children.Add(DataGridView);
        }



        /// <summary>
        /// 创建编辑窗口
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // The dialog is fixed at 900 by 600, cannot be resized, stays out of the taskbar and
            // takes its title from the caller.
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 600,
                Width = 900,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // Save and Cancel only set IsSave and neither writes to the view model, so acting on
            // the choice is left to the code that reads IsSave.
            IsSave = true;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsSave = false;
        }
    }
}
