using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.TagConfig.Common;
using ZALVIRIO.SCADA.TagConfig.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    /// <summary>
    /// 一个变量组的变量表格：每行一个 TagViewModel，保存时写回组的 Tags
    /// </summary>
    public class TagDataGridViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Created on first read of ColumnInfos.
        /// </summary>
        private List<ColumnInfo> _columnInfos;

        public TagDataGridViewModel(TagTreeNodeViewModel treeNode, TagGroup tagGroup)
        {
            Parent = treeNode;
            TagGroup = tagGroup;
            Model = tagGroup;
            BatchAddUIType = typeof(TagBatchAddView);
            BatchAddUIConstructorParameters = new object[] { this };
            // Rows are built from the group's current tags at construction, so the grid starts
            // unmodified.
            LoadModel();
        }

        public TagGroup TagGroup { get; set; }

        /// <summary>
        /// 保存时收集的变量历史归档设置（变量全名, 设置）
        /// </summary>
        public List<KeyValuePair<string, DispatcherSetting>> DataBaseList { get; } = new List<KeyValuePair<string, DispatcherSetting>>();

        /// <summary>
        /// 导入导出的列；导入的行先不挂到表格，重名在加入时处理
        /// </summary>
        public List<ColumnInfo> ColumnInfos => _columnInfos ?? (_columnInfos = TagExcelColumns.Create(new object[] { null, null }));

        public override void LoadModel()
        {
            if (TagGroup == null)
            {
                return;
            }
            foreach (var tag in TagGroup.Tags)
            {
                AddChild(new TagViewModel(this, tag));
            }
            // Adding the rows sets IsModify, so it is reset here to leave a freshly loaded group
            // unmodified.
            IsModify = false;
        }

        public override void SaveModel()
        {
            if (TagGroup == null)
            {
                return;
            }
            // Both lists are rebuilt from the rows, so row order becomes tag order and deleted
            // rows drop out of the group.
            DataBaseList.Clear();
            TagGroup.Tags.Clear();
            // Null when Parent is not a TreeNodeBaseViewModel; keys then start with ".".
            var groupPath = (Parent as TreeNodeBaseViewModel)?.GetFullPathNameToRoot();
            foreach (var row in ChildViewModels.OfType<TagViewModel>())
            {
                // The row writes its edits into Model first, so the tag added below carries the
                // edited values.
                row.SaveModel();
                TagGroup.Tags.Add((ITag)row.Model);
                if (row.Setting != null)
                {
                    // The key is the group path plus "." plus the tag name, e.g. path P and name
                    // Tag3 give "P.Tag3".
                    DataBaseList.Add(new KeyValuePair<string, DispatcherSetting>(groupPath + "." + row.Name, row.Setting));
                }
            }
            IsModify = false;
        }

        public override bool Add()
        {
            AddChild(NewRow());
            return base.Add();
        }

        public override bool Insert(int insertIndex)
        {
            InsertChild(insertIndex, NewRow());
            return base.Insert(insertIndex);
        }

        /// <summary>
        /// 批量新增：名称、类型、描述取自批量添加界面，参考选中项时复制选中的变量
        /// </summary>
        public override bool BatchAdd(BaseBatchAddViewModel batchAddViewModel, BaseViewModel referenceBaseViewModel, ref int count, Dispatcher dispatcher)
        {
            var batch = batchAddViewModel as TagBatchAddViewModel;
            if (batch == null)
            {
                return false;
            }
            for (int i = 0; i < batch.Amount; i++)
            {
                // Only when UseSelected is set and the reference is a TagViewModel is a clone
                // made; otherwise a new row takes the batch data type.
                var row = batch.UseSelected && referenceBaseViewModel is TagViewModel reference
                    ? (TagViewModel)reference.Clone()
                    : new TagViewModel(this, null) { DataType = (int)batch.DataType };
                row.Description = batch.Describe;
                // GetMaxNum is read again on each pass. The previous row is already added because
                // Invoke is synchronous, so the numbers keep rising.
                row.Name = GetNewName(batch.Name, GetMaxNum(batch.Name) + 1);
                // AddChild runs on the given dispatcher because BatchAdd may run off the UI
                // thread.
                dispatcher.Invoke(() => AddChild(row));
                count++;
            }
            return base.BatchAdd(batchAddViewModel, referenceBaseViewModel, ref count, dispatcher);
        }

        /// <summary>
        /// 从 Excel 导入变量追加到本组：有一格不合列规则则不导入；与已有变量重名（或名称不合法）的改用新名称
        /// </summary>
        public override bool Import(string fileName, out string error)
        {
            var list = ImportAndExportHelper.Import<TagViewModel>(fileName, ColumnInfos, out error);
            if (list == null)
            {
                return false;
            }
            foreach (var row in list)
            {
                // Each row is added before the next is checked, so two imported rows with the same
                // name get distinct names.
                if (string.IsNullOrEmpty(row.Name) || CheckExistSameName(row.Name))
                {
                    // An empty name takes the NewTagName prefix; a clashing name keeps its own
                    // prefix.
                    string front = string.IsNullOrEmpty(row.Name) ? NewTagName : GetIOTagFrontName(row.Name);
                    row.Name = GetNewName(front, GetMaxNum(front) + 1);
                }
                AddChild(row);
            }
            // On success, error carries the row count; the base error text is discarded.
            error = "共" + list.Count + "行";
            return base.Import(fileName, out _);
        }

        public override bool Export(string fileName, out string error)
        {
            return ImportAndExportHelper.Export(fileName, ChildViewModels.OfType<TagViewModel>(), ColumnInfos, out error);
        }

        /// <summary>
        /// 新行：类型随选中行，名称为 Tag 加下一个序号
        /// </summary>
        private TagViewModel NewRow()
        {
            var row = new TagViewModel(this, null);
            if (SelectedRow is TagViewModel selected)
            {
                row.DataType = selected.DataType;
            }
            // The new name is the next number after the highest existing one with the NewTagName
            // prefix.
            row.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
            return row;
        }
    }
}
