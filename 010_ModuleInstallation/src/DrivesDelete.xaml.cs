using System.Windows;

namespace ModuleInstallation
{
    /// <summary>
    /// DrivesDelete.xaml 的交互逻辑：列出本次卸载的结果
    /// </summary>
    public partial class DrivesDelete : Window
    {
        public DrivesDelete(ModuleViewModel moduleViewModel)
        {
            InitializeComponent();
            DataContext = moduleViewModel;
        }
    }
}
