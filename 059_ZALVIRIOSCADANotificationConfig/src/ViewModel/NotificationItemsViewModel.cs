/*
 * Lists the notification items of one NotificationGroup in a data grid and keeps them in step with
 * the group's item collection. LoadModel wraps each model item in an email, SMS or voice view
 * model chosen by its NotificationType. SaveModel clears the collection and refills it from the
 * child view models in grid order. Add opens a modal AddNotificationWindow and, if the user saves,
 * appends a new blank item of the chosen type under the entered name. Row selection is forwarded
 * to the owning TreeNodeNotificationViewModel.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using ZALVIRIO.SCADA.NotificationConfig.View;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class NotificationItemsViewModel : CustomDataGridViewModel
    {
        private readonly TreeNodeNotificationViewModel _treeNodeNotificationViewModel;

        public NotificationItemsViewModel(ObjectCollection<NotificationGroup, BaseNotificationItem> items, TreeNodeNotificationViewModel treeNodeNotificationViewModel)
        {
            _treeNodeNotificationViewModel = treeNodeNotificationViewModel;
            Model = items;

            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            IsSelectMulti = false;

            LoadModel();
           
        }

        public override void LoadModel()
        {
            var model = Model as ObjectCollection<NotificationGroup, BaseNotificationItem>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }

            if (model.Count > 0)
            {
                foreach (var item in model)
                {
                    BaseViewModel ItemViewModel = null;
                    // A NotificationType with no case here gets no view model and is skipped by
                    // the continue below. Because SaveModel rebuilds the collection only from
                    // child view models, such items are not written back.
                    switch (item.NotificationType)
                    {
                        case NotificationType.Email:
                            // If the cast fails, null is passed, and the email constructor
                            // substitutes an empty EmailNotificationItem.
                            ItemViewModel = new NotificationEmailItemViewModel(item as EmailNotificationItem);
                            break;
                        case NotificationType.SMS:
                            ItemViewModel = new NotificationSMSItemViewModel(item as SMSNotificationItem);
                            break;
                        case NotificationType.Voice:
                            ItemViewModel = new NotificationVoiceItemViewModel(item as VoiceNotificationItem);
                            break;
                    }

                    if (ItemViewModel == null) continue;
                    ItemViewModel.Parent = this;
                    AddChild(ItemViewModel);

                }
            }

        }
        public override void SaveModel()
        {
            var model = Model as ObjectCollection<NotificationGroup, BaseNotificationItem>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            // The collection is cleared first so that removed and reordered rows are reflected.
            // Each child saves its own fields before its model is re-added.
            model.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (var viewModel in ChildViewModels)
                {
                    viewModel.SaveModel();
                    // Children whose Model is not a BaseNotificationItem are left out.
                    var itemModel = viewModel.Model as BaseNotificationItem;
                    if (itemModel != null)
                    {
                        model.Add(itemModel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true even when the dialog is cancelled and nothing is added; the bool only
        /// signals that no exception occurred.
        /// </summary>
        public override bool Add()
        {
            try
            {
                Creat();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private NotificationBaseItemViewModel Creat()
        {
            NotificationBaseItemViewModel ItemViewModel = null;
            try
            {
                // The dialog is seeded with a name from GetNewName on "Notice" and one more than
                // GetMaxNum("Notice"), with email as the default type and an empty description.
                var viewModel = new AddNotificationViewModel(GetNewName("Notice", GetMaxNum("Notice") + 1), NotificationType.Email, "");

                var dialog = new AddNotificationWindow(viewModel){Owner = Application.Current.MainWindow};
                dialog.ShowDialog();
                // Only a saved dialog creates a view model. Cancelling leaves ItemViewModel null,
                // so the method returns null.
                if (viewModel.IsSave)
                {
                    switch (viewModel.NotificationType)
                    {
                        case NotificationType.Email:
                            ItemViewModel = new NotificationEmailItemViewModel(new EmailNotificationItem());
                            break;
                        case NotificationType.SMS:
                            ItemViewModel = new NotificationSMSItemViewModel(new SMSNotificationItem());
                            break;
                        case NotificationType.Voice:
                            ItemViewModel = new NotificationVoiceItemViewModel(new VoiceNotificationItem());
                            break;
                    }
                }
                if (ItemViewModel != null)
                {
                    // A name rejected by CheckNameValid is replaced by one generated from it,
                    // using the same GetNewName/GetMaxNum scheme as the default name.
                    if (!CheckNameValid(viewModel.Name))
                    {
                        viewModel.Name = GetNewName(viewModel.Name, GetMaxNum(viewModel.Name) + 1);
                    }
                    ItemViewModel.Name = viewModel.Name;
                    // An empty name returns before AddChild, so nothing is added.
                    if (string.IsNullOrEmpty(ItemViewModel.Name)) return null;
                    ItemViewModel.Description = viewModel.Description;
                    ItemViewModel.Parent = this;
                    AddChild(ItemViewModel);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ItemViewModel;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                // Returns false only for null. Any other selection returns true, but only
                // NotificationBaseItemViewModel rows are actually removed.
                if (selectedBaseViewModel == null) return false;
                var itemViewModel = selectedBaseViewModel as NotificationBaseItemViewModel;
                if (itemViewModel != null)
                {
                    RemoveChild(itemViewModel, true);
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
            // Does nothing when no tree node view model was supplied.
            _treeNodeNotificationViewModel?.SelectRowChanged(baseViewModel);
        }

    }
}
