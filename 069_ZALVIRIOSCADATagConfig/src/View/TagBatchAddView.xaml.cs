namespace ZALVIRIO.SCADA.TagConfig.View
{
    using ZALVIRIO.SCADA.TagConfig.ViewModel;
    using ZALVIRIO.SCADA.UICommon.AutoUI;
    using ZALVIRIO.SCADA.UICommon.View;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// TagBatchAddView.xaml 的交互逻辑
    /// </summary>
    public partial class TagBatchAddView : BaseView
    {
        private TagBatchAddViewModel tagBatchAddViewModel;

        public TagBatchAddView(TagDataGridViewModel tagListViewModel)
        {
            this.InitializeComponent();
            // 数据绑定Model
            this.tagBatchAddViewModel = new TagBatchAddViewModel(tagListViewModel);
            // 自定义布局
            string[] propertyNames = { "Name", "DataType", "Amount", "Describe", "UseSelected" };
            // 设置ViewModel属性
            this.ViewModel = this.tagBatchAddViewModel;
            // 设置datacontext属性,用于数据绑定
            this.DataContext = this.ViewModel;
            // The property-name array limits and orders the generated fields. Amount is not
            // declared in TagBatchAddViewModel, so it comes from BaseBatchAddViewModel.
            this.Grid_Main.Children.Add(new AutoView(this.ViewModel, 1, Orientation.Vertical, propertyNames));
        }
    }
}
