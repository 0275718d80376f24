using System.Windows;

namespace ModuleInstallation
{
    /// <summary>
    /// ModulesDelete.xaml 的交互逻辑：列出本次卸载的结果
    /// </summary>
    public partial class ModulesDelete : Window
    {
        public ModulesDelete(ModuleViewModel moduleViewModel)
        {
            InitializeComponent();
            DataContext = moduleViewModel;
        }
    }
}
