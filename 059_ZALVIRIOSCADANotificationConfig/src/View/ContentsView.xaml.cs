/*
 * Shows two grids of content items side by side, one built from the view model's source collection
 * and one from its chosen collection. The buttons pass the grids' current selections to the view
 * model, which copies, removes or reorders the items. Whenever the view model raises
 * RefreshDatagrid, both grids are redrawn. CreatSetting wraps the view in a fixed-size dialog
 * setting.
 */
using ZALVIRIO.SCADA.NotificationConfig.ViewModel;

using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.NotificationConfig.View
{
    /// <summary>
    /// ContentsView.xaml 的交互逻辑
    /// </summary>
    public partial class ContentsView : BaseMELLARIAUserControl
    {
        /// <summary>
        /// The same view model backs both grids and receives every button action.
        /// </summary>
        private ContentsViewModel _contentViewModel;
        private CustomDataGridView _sourceContentView;
        private CustomDataGridView _desContentView; 
        public ContentsView(ContentsViewModel contentViewModel)
        {
            _contentViewModel = contentViewModel;
            InitializeComponent();
            //创建显示数据源的datagrid控件
            _sourceContentView = new CustomDataGridView(contentViewModel.SourceContentItemsViewModel);
            // Both grids build their columns from ContentItemViewModel, so the two collections
            // share one column layout.
            _sourceContentView.CreateCol<ContentItemViewModel>();
            SourceContentControl.Content = _sourceContentView;

            //创建显示选中的datagrid控件
            _desContentView = new CustomDataGridView(contentViewModel.DesContentItemsViewModel);
            _desContentView.CreateCol<ContentItemViewModel>();
            DesContentsControl.Content = _desContentView;

            // The DataContext is set after both grids exist, so bindings in the XAML resolve
            // against this same view model.
            this.DataContext = contentViewModel;
            // The whole multi-selection is passed on, so several rows can be chosen or removed in
            // one click.
            Btn_ChooseSourceContent.Click += (s, e) => _contentViewModel.ChooseSourceContents(_sourceContentView.DataGrid.SelectedItems);
            Btn_RemoveContent.Click += (s, e) => _contentViewModel.RemoveContents(_desContentView.DataGrid.SelectedItems);
            // Only the single focused row of the chosen grid is moved; -1 moves it one place up
            // and 1 moves it one place down.
            Btn_MoveUpContent.Click += (s, e) => _contentViewModel.MoveContent(_desContentView.DataGrid.SelectedItem, -1);
            Btn_MoveDownContent.Click += (s, e) => _contentViewModel.MoveContent(_desContentView.DataGrid.SelectedItem, 1);
            // The handler is run once by hand so both grids show their data before the view model
            // first raises the event.
            _contentViewModel.RefreshDatagrid += _contentViewModel_RefreshDatagrid;
            this._contentViewModel_RefreshDatagrid(null,null);

        }

        /// <summary>
        /// Saving goes entirely through the view model.
        /// </summary>
        private void Confirm(object sender, System.Windows.RoutedEventArgs e)
        {
            _contentViewModel.SaveModel();
        }

        private void Cancel(object sender, System.Windows.RoutedEventArgs e)
        {
        }
        private void _contentViewModel_RefreshDatagrid(object sender, EventArgs e)
        {
            // Refreshing Items makes each grid re-read its collection after the view model has
            // changed it in place.
            _sourceContentView.DataGrid.Items.Refresh();
            _desContentView.DataGrid.Items.Refresh();
            // The grids' Loaded handler is called again with a null argument to redo the work each
            // grid does when it is loaded.
            _sourceContentView.UserControl_Loaded(sender, null);
            _desContentView.UserControl_Loaded(sender, null);
        }

        /// <summary>
        /// The dialog opens centered, cannot be resized, sizes itself to this view, stays out of
        /// the taskbar and shows this view as its content.
        /// </summary>
        public MellariaWindowSetting CreatSetting(string title)
        {
            return new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Title = title,
                Content = this
            };
        }
    }

}
