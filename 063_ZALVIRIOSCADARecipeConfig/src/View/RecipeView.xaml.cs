/*
 * Edits one recipe through one of two interchangeable grids. The element grid has one extra column
 * per record, and the record grid has one extra column per element. Toolbar commands import or
 * export CSV on a worker thread while the first matching base control in the window shows a
 * loading overlay. Two flags enable whichever toggle command switches to the other grid.
 * `SetDataContext` must run before any command, since all of them read the recipe view model, and
 * it always starts on the element grid. Save clicks from either grid are forwarded through
 * `SaveButtonClick`.
 */
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.RecipeConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Helper;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.RecipeConfig.View
{
    /// <summary>
    /// RecipeView.xaml 的交互逻辑
    /// </summary>
    public partial class RecipeView : UserControl, IDisposable
    {
        /// <summary>
        /// Set only by `SetDataContext`; import, export and both grid builders read it.
        /// </summary>
        private RecipeViewModel _recipeViewModel { get; set; }

        /// <summary>
        /// Assigned by the host view; when it is null, save clicks are dropped.
        /// </summary>
        public CustomDataGridView.ButtonClick SaveButtonClick { get; set; }

        private CustomDataGridView _elementDataGridView { get; set; }
        private CustomDataGridView _recordDataGridView { get; set; }

        /// <summary>
        /// Created once in the constructor and re-added to every rebuilt grid's toolbar.
        /// </summary>
        public UICommand ImportUICommand { get; set; }
        public UICommand ExportUICommand { get; set; }
        public UICommand EditElimentUICommand { get; set; }
        public UICommand EditRecordUICommand { get; set; }

        public RecipeView()
        {
            this.InitializeComponent();
            #region DATAGRIDVIEW中的自定义按钮
            // Import gets no can-execute delegate, while the other three commands are gated by
            // predicates.
            this.ImportUICommand = new UICommand(new DelegateCommand(this.ExcecuteImport), null, null, "导入") { IconType = IconType.InsertItem };
            this.ExportUICommand = new UICommand(new DelegateCommand(this.ExcecuteExport), this.CanExcecuteExport, null, "导出") { IconType = IconType.RealtyTrend };
            this.EditElimentUICommand = new UICommand(new DelegateCommand(this.ExcecuteEditEliment), this.CanExcecuteEditEliment, null, "编辑成分") { IconType = IconType.DetailsTableModel };
            this.EditRecordUICommand = new UICommand(new DelegateCommand(this.ExcecuteEditRecord), this.CanExcecuteEditRecord, null, "编辑项") { IconType = IconType.FormattedList };
            #endregion

        }

        /// <summary>
        /// Both flags are false until the first grid is built. After either edit command runs they
        /// hold opposite values, and each enables the command that switches to the grid not
        /// currently shown.
        /// </summary>
        private bool _canEditEliment { get; set; }
        bool _canEditRecord { get; set; }

        public void SetDataContext(RecipeViewModel recipeViewModel)
        {
            this._recipeViewModel = recipeViewModel;
            this.DataContext = this._recipeViewModel;
            // Always resets to the element grid and rebuilds its record columns from the current
            // data.
            this.ExcecuteEditEliment(null);
        }
        #region 按钮跳转事件
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            SaveButtonClick?.Invoke(sender, e);
        }
        #endregion

        #region 自定义按钮的实现
        private object ExcecuteImport(params object[] paremeters)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "csv|*.csv";
            ofd.Title = "导入配方";

            // `ShowDialog` returns `bool?`, so only an explicit `true` proceeds; a cancel or a
            // null result skips the import.
            if (ofd.ShowDialog() == true)
            {
                // The loading overlay belongs to the first BaseMELLARIAUserControl in the window, not
                // to this control.
                var mWin = ((DependencyObject)this).FindParentObject<Window>();
                var uc = ((DependencyObject)mWin).FindFirstVisualChild<BaseMELLARIAUserControl>() as BaseMELLARIAUserControl;

                //ListView清除现有内容，加载中...

                this.DataContext = null;
                uc.AnimationConfig.Show(); uc.AnimationConfig.MsgContent = "正在导入配方...";
                // The file is parsed on the worker thread. The results are merged into the element
                // and record view models on the UI thread.
                Thread thread = new Thread(() =>
                {
                    bool isSucceed = true;
                    try
                    {
                        Recipe.Recipe recipe = this._recipeViewModel.Import(ofd.FileName);
                        this.Dispatcher.Invoke(() =>
                        {
                            this._recipeViewModel.ElementsViewModel.Import(recipe);
                            this._recipeViewModel.RecordsViewModel.Import(recipe);
                        });
                    }
                    catch (Exception ee)
                    {
                        isSucceed = false;
                        ScadaWindowManager.ShowException(ee, "配方导入失败！");
                        Logger.Exception(ee);
                    }
                    // The success message is shown only when no exception was caught.
                    if (isSucceed)
                    {
                        ScadaWindowManager.ShowMessage("配方导入成功", null);
                    }
                    // Runs after both success and failure. It hides the overlay and calls
                    // `SetDataContext` again, which restores the data context cleared before the
                    // import and rebuilds the element grid so it gets columns for any records that
                    // were imported.
                    this.Dispatcher.Invoke(() =>
                    {
                        uc?.AnimationConfig?.Hide();
                        this.SetDataContext(this._recipeViewModel);
                    });
                });
                thread.Start();
            }
            return null;
        }

        private bool CanExcecuteExport()
        {
            // Export is disabled while the recipe has no elements, for example when the count is
            // 0.
            if (this._recipeViewModel.ElementsViewModel.ChildViewModels.Count <= 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Mirrors import, but leaves the data context and the grids untouched because exporting
        /// changes no data.
        /// </summary>
        public object ExcecuteExport(params object[] parameters)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "csv|*.csv";
            sfd.Title = "导出配方";
            if (sfd.ShowDialog() == true)
            {
                var mWin = ((DependencyObject)this).FindParentObject<Window>();
                var uc = ((DependencyObject)mWin).FindFirstVisualChild<BaseMELLARIAUserControl>() as BaseMELLARIAUserControl;
                uc.AnimationConfig.Show(); uc.AnimationConfig.MsgContent = "正在导出配方...";
                Thread thread = new Thread(() =>
                {
                    bool isSucceed = true;
                    try
                    {
                        this._recipeViewModel.Export(sfd.FileName);
                    }
                    catch (Exception ee)
                    {
                        isSucceed = false;
                        ScadaWindowManager.ShowException(ee, "配方导出失败！");
                        Logger.Exception(ee);
                    }
                    if (isSucceed)
                    {
                        ScadaWindowManager.ShowMessage("配方导出成功", null);
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        uc?.AnimationConfig?.Hide();
                    });
                });
                thread.Start();
            }
            return null;
        }

        private bool CanExcecuteEditEliment()
        {
            return _canEditEliment;
        }
        /// <summary>
        /// Switches to the element grid. It flips the flags, replaces any previous element grid,
        /// and adds toolbar buttons for import, export and switching to records.
        /// </summary>
        private object ExcecuteEditEliment(params object[] paremeters)
        {
            this._canEditEliment = false;
            this._canEditRecord = true;
            #region 成分表
            // The old grid is unhooked and disposed before it is replaced, so repeated switches do
            // not stack save handlers.
            if (this._elementDataGridView != null)
            {
                this._elementDataGridView.SaveButtonClick -= SaveClick;
                this._elementDataGridView.Dispose();
                this._elementDataGridView = null;
            }
            this._elementDataGridView = new CustomDataGridView(this._recipeViewModel.ElementsViewModel);
            this._elementDataGridView.SaveButtonClick += SaveClick;
            this._elementDataGridView.AddToolbarButton(this.ImportUICommand);
            this._elementDataGridView.AddToolbarButton(this.ExportUICommand);
            this._elementDataGridView.AddToolSeparator();
            this._elementDataGridView.AddToolbarButton(this.EditRecordUICommand);
            // Creates the element columns before any record columns are added.
            this._elementDataGridView.CreateCol<ElementViewModel>();
            #endregion
            // Adds one column per record, headed with the record's name and bound to `TmpProperty`
            // through an `ElementConverter` that is given this grid. Example: with 3 records the
            // grid gets 3 extra columns.
            foreach (var item in this._recipeViewModel.RecordsViewModel.ChildViewModels)
            {
                var colBinding = new DataGridColMulBindingTextBox(item.Name, new List<string>() { "TmpProperty" }, new ElementConverter(_elementDataGridView));
                this._elementDataGridView.AddCol(colBinding.CreateColumn(), -1);
            }
            // Clearing first keeps only one grid in the panel.
            this.grid_Datagrid.Children.Clear();
            this.grid_Datagrid.Children.Add(this._elementDataGridView);
            return null;
        }
        private bool CanExcecuteEditRecord()
        {
            return _canEditRecord;
        }
        /// <summary>
        /// Mirrors `ExcecuteEditEliment` with the roles swapped: it shows records, adds one column
        /// per element, and its toggle button leads back to the elements.
        /// </summary>
        private object ExcecuteEditRecord(params object[] paremeters)
        {
            this._canEditEliment = true;
            this._canEditRecord = false;
            if (this._recordDataGridView != null)
            {
                this._recordDataGridView.SaveButtonClick -= SaveClick;
                this._recordDataGridView.Dispose();
                this._recordDataGridView = null;
            }
            this._recordDataGridView = new CustomDataGridView(this._recipeViewModel.RecordsViewModel);
            this._recordDataGridView.SaveButtonClick += SaveClick;
            this._recordDataGridView.AddToolbarButton(this.ImportUICommand);
            this._recordDataGridView.AddToolbarButton(this.ExportUICommand);
            this._recordDataGridView.AddToolSeparator();
            this._recordDataGridView.AddToolbarButton(this.EditElimentUICommand);
            this._recordDataGridView.CreateCol<RecordViewModel>();
            foreach (var item in this._recipeViewModel.ElementsViewModel.ChildViewModels)
            {
                // Each element becomes a column bound to `TmpProperty` through a `RecordConverter`
                // that is given the record grid.
                var colBinding = new DataGridColMulBindingTextBox(item.Name, new List<string>() { "TmpProperty" }, new RecordConverter(_recordDataGridView));
                this._recordDataGridView.AddCol(colBinding.CreateColumn(), -1);
            }
            this.grid_Datagrid.Children.Clear();
            this.grid_Datagrid.Children.Add(this._recordDataGridView);
            return null;
        }
        #endregion
        /// <summary>
        /// Unhooks and disposes both grids if they exist, then drops the four commands. The recipe
        /// view model is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this._elementDataGridView != null)
            {
                this._elementDataGridView.SaveButtonClick -= SaveClick;
                this._elementDataGridView.Dispose();
                this._elementDataGridView = null;
            }
            if (this._recordDataGridView != null)
            {
                this._recordDataGridView.SaveButtonClick -= SaveClick;
                this._recordDataGridView.Dispose();
                this._recordDataGridView = null;
            }
            this.ImportUICommand = null;
            this.ExportUICommand = null;
            this.EditElimentUICommand = null;
            this.EditRecordUICommand = null;
        }
    }
}
