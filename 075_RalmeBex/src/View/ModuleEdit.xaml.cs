using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using RalmeBex.ViewModel;

namespace RalmeBex.View
{
    /// <summary>
    /// ModuleEdit.xaml 的交互逻辑
    /// </summary>
    public partial class ModuleEdit : UserControl
    {
        private ModuleManageViewModel _viewModule;

        public ModuleManageViewModel ViewModule
        {
            get { return _viewModule; }
            set
            {
                _viewModule = value;
                this.DataContext = value;
            }
        }

        public ModuleEdit()
        {
            InitializeComponent();
            // ViewModule is read here and again whenever it is assigned, so assigning it after
            // construction also updates the DataContext.
            this.DataContext = ViewModule;
        }

        /// <summary>
        ///  创建弹窗配置
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting()
        {
            // Each call builds a new fixed-size, centered setting that hosts this same control
            // instance as its content.
            return new MellariaWindowSetting
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Title = "模组编辑",
                Height = 400,
                Width = 500,
                Content = this
            };
        }
    }
}
