using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    /// <summary>
    /// 发送内容选择：左边可选字段，右边已选字段（按发送顺序）
    /// </summary>
    public class ContentsViewModel : UIModel
    {
        public ContentsViewModel(Dictionary<string, string> sourceContentsDic, List<string> chooseContents, bool containTitle)
        {
            ChooseContents = chooseContents?.ToList() ?? new List<string>();
            SourceContentItemsViewModel = new SourceContentItemsViewModel(sourceContentsDic, ChooseContents);
            SourceContentItemsViewModel.LoadModel();
            DesContentItemsViewModel = new DesContentItemsViewModel(sourceContentsDic, ChooseContents);
            DesContentItemsViewModel.LoadModel();
        }

        public SourceContentItemsViewModel SourceContentItemsViewModel { get; }

        public DesContentItemsViewModel DesContentItemsViewModel { get; }

        public List<string> ChooseContents { get; set; }

        /// <summary>
        /// 两边表格需刷新
        /// </summary>
        public event EventHandler RefreshDatagrid;

        /// <summary>
        /// Moves the selected fields from the available grid to the chosen one.
        /// </summary>
        public void ChooseSourceContents(IList selectedRows)
        {
            var rows = selectedRows.Cast<object>().ToList();
            DesContentItemsViewModel.AddContents(rows);
            SourceContentItemsViewModel.RemoveContents(rows);
            RefreshDatagrid?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves the selected chosen fields back to the available grid.
        /// </summary>
        public void RemoveContents(IList selectedRows)
        {
            var rows = selectedRows.Cast<object>().ToList();
            SourceContentItemsViewModel.AddContents(rows);
            DesContentItemsViewModel.RemoveContents(rows);
            RefreshDatagrid?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Moves a chosen field one place up (-1) or down (1) in the sending order.
        /// </summary>
        public void MoveContent(object row, int step)
        {
            var children = DesContentItemsViewModel.ChildViewModels;
            var index = children.IndexOf(row as BaseViewModel);
            if (index < 0 || index + step < 0 || index + step >= children.Count)
            {
                return;
            }
            children.Move(index, index + step);
            RefreshDatagrid?.Invoke(this, EventArgs.Empty);
        }

        public void SaveModel()
        {
            DesContentItemsViewModel.SaveModel();
            ChooseContents = DesContentItemsViewModel.ChooseContents;
        }
    }

    /// <summary>
    /// 一个内容字段
    /// </summary>
    public class ContentItemViewModel : BaseCustomDataGridRow
    {
        public ContentItemViewModel(string content, string displayName)
        {
            Content = content;
            Name = displayName;
        }

        [CustomDatagridCol(ColumnType.NoEditText, "内容", "Name", MinWidth = 150)]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        public string Content { get; set; }
    }
}
