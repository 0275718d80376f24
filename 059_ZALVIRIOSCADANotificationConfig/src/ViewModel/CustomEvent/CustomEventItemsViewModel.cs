/*
 * Presents the items of one custom event group as data-grid rows and writes them back. The
 * constructor stores the item collection and calls LoadModel at once, which wraps each
 * CustomEventItem in a CustomEventItemViewModel child. Between load and save, the grid's child
 * rows hold the working state. SaveModel then rebuilds the collection from those rows. Add and
 * Remove change only the child list, and row selection is passed up through the owning tree node.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent
{
    public class CustomEventItemsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Owning tree node, used only to pass row selection upward; it may be null, since
        /// SelectRowChanged calls it null-conditionally.
        /// </summary>
        private readonly CustomEventTreeNodeViewModel _treeNodeViewModel;

        public CustomEventItemsViewModel(ObjectCollection<CustomEventGroup, CustomEventItem> connetion, CustomEventTreeNodeViewModel treeNodeViewModel)
        {
            _treeNodeViewModel = treeNodeViewModel;
            Model = connetion;
            // These four flags hide the insert, batch-add, output and input toolbar buttons; Model
            // is assigned above because LoadModel, called last, reads it.
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }

        /// <summary>
        /// 从UMAC中加载数据模型对象
        /// </summary>
        public override void LoadModel()
        {
            if (Model is ObjectCollection<CustomEventGroup, CustomEventItem> collection)
            {
                if (collection.Count > 0)
                {
                    foreach (var dbItem in collection)
                    {
                        var item = new CustomEventItemViewModel(dbItem);
                        // Each row is linked back to this grid as its parent and appended in the
                        // collection's own order.
                        item.Parent = this;
                        AddChild(item);
                    }
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        /// <summary>
        /// 保存数据模型对象到UMAC中
        /// </summary>
        public override void SaveModel()
        {
            if (Model is ObjectCollection<CustomEventGroup, CustomEventItem> collection)
            {
                // The collection is emptied and refilled in grid order, so rows removed in the
                // grid drop out of the model and row order carries through. Each row first saves
                // its edits into its own model; rows whose model is not a CustomEventItem are left
                // out.
                collection.Clear();
                if (ChildViewModels?.Count > 0)
                {
                    foreach (BaseViewModel viewModel in ChildViewModels)
                    {
                        viewModel.SaveModel();
                        if (viewModel.Model is CustomEventItem refModel)
                        {
                            collection.Add(refModel);
                        }
                    }
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        /// <summary>
        /// 添加子节点
        /// </summary>
        public override bool Add()
        {
            try
            {
                // SelectedRow is cast directly, so a selected row of another type throws
                // InvalidCastException, which the catch rethrows unchanged; with no selection the
                // cast gives null and Creat builds a blank item.
                if (Creat((CustomEventItemViewModel)SelectedRow) == null)
                {
                    Logger.Info("新增事件时,新增的变量为null，不向下执行添加");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Builds the new row either as a clone of the reference row or around a fresh
        /// CustomEventItem. Either way it is named from the "CustomEventItem" prefix and one more
        /// than GetMaxNum reports, e.g. 3 reported gives 4. The row is only appended to the grid;
        /// the model sees it at SaveModel.
        /// </summary>
        private CustomEventItemViewModel Creat(CustomEventItemViewModel refEventItemViewModel)
        {
            CustomEventItemViewModel customEventItemViewModel;
            try
            {
                if (refEventItemViewModel != null)
                {
                    // The clone keeps the copied values, but its name is replaced so it does not
                    // carry the source row's name.
                    customEventItemViewModel = (CustomEventItemViewModel)refEventItemViewModel.Clone();
                    customEventItemViewModel.Name = GetNewName("CustomEventItem", GetMaxNum("CustomEventItem") + 1);
                }
                else
                {
                    customEventItemViewModel = new CustomEventItemViewModel(new CustomEventItem());
                    customEventItemViewModel.Name = GetNewName("CustomEventItem", GetMaxNum("CustomEventItem") + 1);
                }
                customEventItemViewModel.Parent = this;
                AddChild(customEventItemViewModel);
            }
            catch (Exception)
            {
                throw;
            }
            return customEventItemViewModel;
        }

        /// <summary>
        /// 删除子节点
        /// </summary>
        /// <param name="selectedBaseViewModel"></param>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                // Null returns false; a non-null selection that is not an item row still returns
                // true, though nothing is removed.
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                if (selectedBaseViewModel is CustomEventItemViewModel delCustomEventItemViewModel)
                {
                    RemoveChild(delCustomEventItemViewModel, true);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // Nothing happens when no tree node was given; otherwise the node forwards the row to
            // its EventServerViewModel.
            _treeNodeViewModel?.SelectRowChanged(baseViewModel);
        }
    }
}
