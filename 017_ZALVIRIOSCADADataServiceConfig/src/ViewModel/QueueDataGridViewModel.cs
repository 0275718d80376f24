/*
 * Presents the items of one queue group as grid rows and writes them back into the group. The
 * constructor wraps a BaseDataServiceGroup, hides most toolbar buttons and calls LoadModel, which
 * turns each QueueItem into a QueueItemViewModel row. Add and Insert both build a new row through
 * CreateTagVariable, either blank or cloned from the selected row. SaveModel rebuilds the group's
 * Items list from the rows in their current order. The owning QueueTreeNodeViewModel is kept as
 * Parent, and JudgeExistGroupName uses it for name checks.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Queue;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Linq;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    /// <summary>
    /// 队列树形节点中数据表格
    /// </summary>
    public class QueueDataGridViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; } = true;

        #region 构造函数
        public QueueDataGridViewModel(QueueTreeNodeViewModel parent, BaseDataServiceGroup queueGroup)
        {
            Parent = parent;
            // A null group is replaced with an empty one, so LoadModel and SaveModel always have a
            // group to work on.
            if (queueGroup == null)
                queueGroup = new BaseDataServiceGroup();

            Model = queueGroup;

            //判断当前队列名是否有和兄弟队列有重复
            OtherCheckIfExistSameName = JudgeExistGroupName;

            //重新相关属性
            NewTagName = "Item";
            //相关按钮设置为隐藏

            HiddenToolBatchAddButton = true;
            HiddenToolClearButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolSaveButton = true;

            // LoadModel runs last, after Model and Parent are set, because rows are built from
            // Model and receive this grid as their parent.
            LoadModel();
        }
        #endregion

        public override void LoadModel()
        {
            BaseDataServiceGroup model = Model as BaseDataServiceGroup;
            if (model == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            // Each entry is cast to QueueItem with as, so an entry of another type reaches the row
            // constructor as null.
            foreach (var item in model.Items)
            {
                QueueItemViewModel queueItemViewModel = new QueueItemViewModel(item as QueueItem, this);
                AddChild(queueItemViewModel);
            }
        }

        public override void SaveModel()
        {
            BaseDataServiceGroup model = Model as BaseDataServiceGroup;
            if (model == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            // Items is emptied first and then refilled from the rows, so rows deleted in the grid
            // disappear from the group and the saved order follows the grid order.
            model.Items.Clear();

            foreach (var queueItemViewModel in this.ChildViewModels)
            {
                // Each row commits its edits to its own model before that model is added to the
                // list.
                queueItemViewModel.SaveModel();
                model.Items.Add(queueItemViewModel.Model as QueueItem);
            }
        }

        public override bool Insert(int insertIndex)
        {
            try
            {
                bool bResult = true;
                // With a row selected, the new row is a copy of it; otherwise a blank item is
                // created.
                QueueItemViewModel newGroupNodeViewModel = CreateTagVariable(SelectedRow as QueueItemViewModel);
                if (newGroupNodeViewModel == null)
                {
                    Logger.Trace("插入变量时,新增的变量为null，不向下执行添加");
                    return bResult = false;
                }

                // An index outside 0..Count-1 appends instead; with 3 rows, an index of 5 or -1
                // becomes 3, the end of the list.
                if (insertIndex < 0 || insertIndex >= ChildViewModels.Count)
                {
                    insertIndex = ChildViewModels.Count;
                }
                InsertChild(insertIndex, newGroupNodeViewModel);
                return bResult;
            }
            catch (Exception)
            {

                throw;
            }
        }

        public override bool Add()
        {
            try
            {
                bool bResult = true;
                QueueItemViewModel newGroupNodeViewModel = CreateTagVariable(SelectedRow as QueueItemViewModel);
                if (newGroupNodeViewModel == null)
                {
                    Logger.Trace("新增变量时,新增的变量为null，不向下执行添加");
                    return bResult = false;
                }

                AddChild(newGroupNodeViewModel);
                return bResult;
            }
            catch (Exception)
            {
                throw;
            }

        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool bResult = true;

                if (selectedBaseViewModel == null)
                {
                    // A null selection removes nothing and reports false.
                    return bResult = false;
                }

                RemoveChild(selectedBaseViewModel, true);
                return bResult;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override bool Clear()
        {
            try
            {
                ClearChilds();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a row without inserting it. Without a reference row it makes an empty QueueItem
        /// and names it from NewTagName ("Item"). With a reference row it clones that row's item
        /// and names the copy from the prefix that GetIOTagFrontName extracts from the reference
        /// name. In both cases the number appended is one more than GetMaxNum reports for that
        /// prefix.
        /// </summary>
        private QueueItemViewModel CreateTagVariable(QueueItemViewModel refTagVariableViewModel)
        {
            try
            {
                QueueItemViewModel newTagVariableViewModel = null;
                if (refTagVariableViewModel == null)
                {
                    var name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
                    QueueItem item = new QueueItem();
                    newTagVariableViewModel = new QueueItemViewModel(item, this);
                    newTagVariableViewModel.Name = name;
                }
                else
                {
                    var item = refTagVariableViewModel.Clone();
                    var radix = GetIOTagFrontName(refTagVariableViewModel.Name);
                    newTagVariableViewModel = new QueueItemViewModel(item, this);
                    newTagVariableViewModel.Name = GetNewName(radix, GetMaxNum(radix) + 1);
                }
                return newTagVariableViewModel;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 判断是否存在相同的组名
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool JudgeExistGroupName(string name)
        {
            bool result = false;
            // Parent is the tree node that owns this grid; if it is not a QueueTreeNodeViewModel,
            // the check finds no duplicate.
            QueueTreeNodeViewModel queueTreeNodeViewModel = Parent as QueueTreeNodeViewModel;
            if (queueTreeNodeViewModel != null)
            {
                if (queueTreeNodeViewModel.ChildViewModels?.Count > 0)
                {
                    // Compares against the names of the parent node's child tree nodes and stops
                    // at the first exact match.
                    foreach (var item in queueTreeNodeViewModel.ChildViewModels)
                    {
                        if (item.Name == name)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
