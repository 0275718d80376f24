using System;
using System.Windows;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.ResourceConfig.View
{
    /// <summary>
    /// 数据库连接配置：类型选择、该类型的连接设置、测试连接
    /// </summary>
    public partial class DbConnectionConfigView : BaseView
    {
        public DbConnetionConfigViewModel DbConnetionConfig { get; set; }

        public DbConnectionConfigView(DbConnetionConfigViewModel viewModel)
        {
            InitializeComponent();
            DbConnetionConfig = viewModel;
            ViewModel = viewModel;
            DataContext = viewModel;
            cbDbType.ItemsSource = Enum.GetValues(typeof(DbType));
        }

        public MellariaWindowSetting CreatSetting()
        {
            return new MellariaWindowSetting
            {
                MinWidth = 400,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Title = "数据库连接配置",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this,
            };
        }

        private void TestClick(object sender, RoutedEventArgs e)
        {
            DbConnetionConfig?.TestConnect();
        }

        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            DbConnetionConfig?.SaveModel();
        }

        public override bool SaveModel()
        {
            DbConnetionConfig?.SaveModel();
            return true;
        }
    }
}
