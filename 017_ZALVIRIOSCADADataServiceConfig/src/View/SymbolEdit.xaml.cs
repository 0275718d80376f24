/*
 * Edits the separator symbols of a SymbolViewModel in a small fixed window. The constructor
 * generates the editors, CreateWindowSetting wraps the control for display, and the confirm button
 * writes the values back to the source through SaveModel.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    /// SymbolEdit.xaml 的交互逻辑
    /// </summary>
    public partial class SymbolEdit : UserControl
    {
        public SymbolViewModel ViewModel { get; set; }

        public SymbolEdit(SymbolViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            DataContext = ViewModel;
            AutoView av;
            // The message separator editor appears only when the view model already holds one. Its
            // setter accepts only a single character, so a source with a missing or invalid
            // message separator gets just the variable and key-value editors.
            if (!string.IsNullOrEmpty(ViewModel.MessageSplitSymbol))
                av = new AutoView(ViewModel, 1, Orientation.Vertical,
                nameof(ViewModel.MessageSplitSymbol),
                nameof(ViewModel.VariableSymbol),
                nameof(ViewModel.KeyValueSymbol)
                );
            else
                av = new AutoView(ViewModel, 1, Orientation.Vertical,
                nameof(ViewModel.VariableSymbol),
                nameof(ViewModel.KeyValueSymbol)
                );
 
            MainGrid.Children.Add(av);
        }

        /// <summary>
        /// 创建编辑窗口
        /// </summary>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting()
        {
            // The window is fixed at 350 by 180, centred and not resizable.
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "编辑变量标识符",
                Height = 180,
                Width = 350,
                Content = this
            };
        }

        private void Button_Click_Comfirm(object sender, RoutedEventArgs e)
        {
            // Copies the three edited values back into the source ISymbolViewModel.
            ViewModel.SaveModel();
        }
    }
}
