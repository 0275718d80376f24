/*
 * Shows a tag tree and data grid for a TagServer. The constructor stores the server and calls
 * SetData, which builds the view model, wraps its CustomTreeViewModel in a CustomTreeDataGridView,
 * adds that control to mainGrid and sets DataContext.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.Runner.ViewModel;

namespace ZALVIRIO.SCADA.Runner.View
{
    /// <summary>
    /// TagTreeDataGridView.xaml 的交互逻辑
    /// </summary>
    public partial class TagTreeDataGridView : BaseView
    {
        public TagTreeDataGridViewModel ViewModel { get; set; }
        public CustomTreeDataGridView CustomTreeDataGridView { get; set; }

        private TagServer _tagServer { get; set; }

        public TagTreeDataGridView(TagServer tagServer) : base()
        {
            InitializeComponent();
            // With a null server the event is logged and the view stays empty, leaving ViewModel
            // and CustomTreeDataGridView null.
            if (tagServer == null)
            {
                Log.Logger.Info("tagServer为null");
                return;
            }
            else
            {
                _tagServer = tagServer;
                SetData(_tagServer);
            }
        }

        public void Dispose()
        {

        }

        private void SetData(object tagServerObj)
        {
            // Any argument that is not a TagServer is ignored silently.
            if (tagServerObj is TagServer tagServer)
            {
                ViewModel = new TagTreeDataGridViewModel(this, tagServer);
                CustomTreeDataGridView = new CustomTreeDataGridView(ViewModel.CustomTreeViewModel);
                // Init is called before the control is added to mainGrid.
                CustomTreeDataGridView.Init<TagDataGridViewModel, TagViewModel>(null);
                mainGrid.Children.Add(CustomTreeDataGridView);
                DataContext = ViewModel;
            }
        }
    }
}
