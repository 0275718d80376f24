/*
 * Bottom panel that lists error messages in a grid. The constructor builds the view model and a
 * grid bound to it, with columns taken from ErrorInfoViewModel's attributes. ShowInfo and
 * ClearInfo pass their work to that view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.ScriptConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ScriptConfig.View
{
	/// <summary>
	/// ErrorInfosView.xaml 的交互逻辑
	/// </summary>
	public partial class ErrorInfosView : UserControl , IBottomView
	{
		private CustomDataGridView customDataGridView;
		private ErrorInfosViewModel _viewModel;
		public ErrorInfosView()
		{
			_viewModel = new ErrorInfosViewModel();
			customDataGridView = new CustomDataGridView(_viewModel);
		    customDataGridView.CreateCol<ErrorInfoViewModel>();
			InitializeComponent();
            // MainDataGrid exists only after InitializeComponent has run, so the grid is attached
            // here.
            MainDataGrid.Children.Add(customDataGridView);
		}
	    public void ShowInfo(List<string> errors)
	    {
           _viewModel.ShowError(errors);
	    }

	    public void ClearInfo()
	    {
            _viewModel.Clear(); 
	    }

	    public void Close()
	    {
	    }
	}
}
