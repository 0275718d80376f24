/*
 * Presents a collection of event items as grid rows and writes edits back to that collection. The
 * constructor stores the owning tree node and sets the collection as Model. It also hides the
 * insert, batch-add, output and input buttons and builds the rows at once through LoadModel. Add
 * and Remove change only the row list. The collection itself is rebuilt from the rows only when
 * SaveModel runs. Row selection changes are passed on to the tree node's SelectRowChanged.
 */
using System;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class EventItemsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Receives row-selection changes; when it is null, selection is simply not forwarded.
        /// </summary>
        private readonly TreeNodeViewModel _treeNodeViewModel;
        public EventItemsViewModel(ObjectCollection<EventGroup, EventItem> connetion, TreeNodeViewModel treeNodeViewModel) : base()
        {
            this._treeNodeViewModel = treeNodeViewModel;
            this.Model = connetion;
            this.HiddenToolInsetButton = true;
            this.HiddenToolBatchAddButton = true;
            this.HiddenToolOutPutButton = true;
            this.HiddenToolInputButton = true;
            this.LoadModel();
        }
        /// <summary>
        /// Each item gets its own EventItemViewModel whose Parent is this grid. A Model that is not
        /// an ObjectCollection&lt;EventGroup, EventItem&gt; is only logged and leaves the grid
        /// empty.
        /// </summary>
        public override void LoadModel()
        {
            ObjectCollection<EventGroup, EventItem> eventItems = Model as ObjectCollection<EventGroup, EventItem>;
            if (eventItems == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            if (eventItems.Count > 0)
            {
                foreach (var item in eventItems)
                {
                    EventItemViewModel eventItemViewModel = new EventItemViewModel(item);
                    eventItemViewModel.Parent = this;
                    this.AddChild(eventItemViewModel);
                }

            }

        }

        /// <summary>
        /// The collection is cleared and refilled from the rows in row order. Rows deleted in the
        /// grid therefore disappear from it, and new rows are added. Rows whose Model is not an
        /// EventItem are left out.
        /// </summary>
        public override void SaveModel()
        {
            ObjectCollection<EventGroup, EventItem> eventItems = Model as ObjectCollection<EventGroup, EventItem>;
            if (eventItems == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            else
            {
                eventItems.Clear();
            }

            if (this.ChildViewModels?.Count > 0)
            {
                foreach (var baseViewModel in this.ChildViewModels)
                {
                    // The row must save first so that its Model carries the edited values before
                    // it is put into the collection.
                    baseViewModel.SaveModel();
                    var eventItem = baseViewModel.Model as EventItem;
                    if (eventItem != null)
                    {
                        eventItems.Add(eventItem);
                    }
                }


            }

        }

        /// <summary>
        /// Returns false only when Creat yields null; exceptions are rethrown unchanged. The
        /// selected row is cast directly, so a selected row of any other type raises
        /// InvalidCastException, while no selection means a blank new item.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var eventItemViewModel = this.Creat((EventItemViewModel)this.SelectedRow);
                if (eventItemViewModel == null)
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
        /// With a selected row, the new row is a clone of it; otherwise it wraps a blank EventItem.
        /// Either way it is named by GetNewName from the prefix EventItem and GetMaxNum + 1, so if
        /// the highest existing number is 3, the name is built from 4. It is then appended as a
        /// child.
        /// </summary>
        private EventItemViewModel Creat(EventItemViewModel refEventItemViewModel)
        {
            EventItemViewModel eventItemViewModel;
            try
            {

                if (refEventItemViewModel != null)
                {
                    eventItemViewModel = (EventItemViewModel)refEventItemViewModel.Clone();
                    eventItemViewModel.Name = GetNewName("EventItem", GetMaxNum("EventItem") + 1);
                }
                else
                {
                    eventItemViewModel = new EventItemViewModel(new EventItem());
                    eventItemViewModel.Name = GetNewName("EventItem", GetMaxNum("EventItem") + 1);
                }
                eventItemViewModel.Parent = this;
                this.AddChild(eventItemViewModel);
            }
            catch (Exception)
            {
                throw;
            }

            return eventItemViewModel;
        }

        /// <summary>
        /// Returns false only for a null argument; an argument of another type is left in place and
        /// true is still returned.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                EventItemViewModel evenItemtViewModel = selectedBaseViewModel as EventItemViewModel;
                if (evenItemtViewModel != null)
                {
                    this.RemoveChild(evenItemtViewModel, true);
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
            this._treeNodeViewModel?.SelectRowChanged(baseViewModel);
        }








    }
}
