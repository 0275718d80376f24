/*
 * Builds a form control for an AddRpViewModelBase. The constructor sets the view model as
 * DataContext and adds to MainGrid an AutoView that shows only its Name and Duration properties.
 * CreateWindowSetting wraps this control in a centered 600 by 300 window that cannot be resized
 * and stays out of the taskbar.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.HDAConfig.View
{
    /// <summary>
    /// AddRpView.xaml 的交互逻辑
    /// </summary>
    public partial class AddRpView : UserControl
    {
        public ViewModel.AddRpViewModelBase ViewModle { get; set; }
        public AddRpView(ViewModel.AddRpViewModelBase viewModel)
        {
            InitializeComponent();
            ViewModle = viewModel;
            this.DataContext = ViewModle;

            // The string array limits the generated form to these two properties; 2 and the
            // horizontal orientation go to AutoView unchanged.
            AutoView autoView = new AutoView(viewModel, 2, Orientation.Horizontal, new string[] { "Name","Duration" });
            MainGrid.Children.Add(autoView);

        }

        public UICommon.WindowManage.Interface.MellariaWindowSetting CreateWindowSetting(string title)
        {
            return new UICommon.WindowManage.Interface.MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 300,
                Width = 600,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {

        }
        private void Confirm(object sender, RoutedEventArgs e)
        {

        }
    }
}
