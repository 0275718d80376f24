using ZALVIRIO.SCADA.NotificationConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.NotificationConfig.View
{
    /// <summary>
    /// 事件参数选择：勾选可作为事件源的对象
    /// </summary>
    public class SelectEventArgsView : BaseView
    {
        private readonly SelectEventArgsViewModel _viewModel;

        public SelectEventArgsView(SelectEventArgsViewModel viewModel)
        {
            _viewModel = viewModel;
            ViewModel = viewModel;
            var dataGridView = new CustomDataGridView(viewModel);
            dataGridView.CreateCol<SelectEventArgViewModel>();
            Content = dataGridView;
            DataContext = viewModel;
        }

        public override bool SaveModel()
        {
            _viewModel.SaveModel();
            return true;
        }
    }
}
