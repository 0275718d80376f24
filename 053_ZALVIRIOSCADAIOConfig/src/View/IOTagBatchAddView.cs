using System.Windows.Controls;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// IO变量批量添加界面：选中行（可为null）作为默认值的参考
    /// </summary>
    public class IOTagBatchAddView : BaseView
    {
        public IOTagBatchAddView(IOTagViewModel selected)
        {
            ViewModel = new IOTagBatchAddViewModel(selected);
            DataContext = ViewModel;
            Content = new AutoView(ViewModel, 1, Orientation.Vertical, "Name", "DataType", "StartIndex", "Amount", "Describe", "UseSelected");
        }
    }
}
