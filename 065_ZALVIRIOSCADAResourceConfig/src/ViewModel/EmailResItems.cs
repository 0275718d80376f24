/*
 * Presents an ObjectCollection of EmailResource items as a data grid whose rows are EamilResItem
 * view models. The constructor hides the insert, batch-add, output and input toolbar buttons,
 * stores the collection as Model and calls LoadModel, which adds one row per resource. Add and
 * Remove change only the rows. SaveModel then empties the collection, saves each row and re-adds
 * each row model that is an EmailResource. After a save, the collection holds exactly those
 * models, in row order.
 */
using System;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class EmailResItems : CustomDataGridViewModel
    {
        public EmailResItems(ObjectCollection<EmailResourceGroup, EmailResource> emails)
        {
            Model = emails;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model is ObjectCollection<EmailResourceGroup, EmailResource> emails)
            {
                // An empty collection adds no rows and returns at once.
                if (emails.Count <= 0)
                {
                    return;
                }
                foreach (EmailResource emailResource in emails)
                {
                    EamilResItem item = new EamilResItem(emailResource) { Parent = this };
                    AddChild(item);
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }

        }

        public override void SaveModel()
        {
            if (Model is ObjectCollection<EmailResourceGroup, EmailResource> emails)
            {
                // Cleared first so rows removed from the grid drop out of the collection and kept
                // ones are not added twice.
                emails.Clear();
                if (ChildViewModels?.Count > 0)
                {
                    foreach (var child in ChildViewModels)
                    {
                        // Each row writes its edits into its model before that model is re-added.
                        child.SaveModel();
                        if (child.Model is EmailResource emailResource)
                        {
                            emails.Add(emailResource);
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
        /// Returns true once Creat has produced a row. Any exception from Creat reaches the caller
        /// unchanged.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var contact = Creat();
                if (contact == null)
                {
                    Logger.Info("新增联系人时,新增的变量为null，不向下执行添加");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private EamilResItem Creat()
        {
            EamilResItem item = null;
            try
            {
                // The prefix for the new name comes from the selected row's name, or is "Email"
                // when nothing is selected.
                string prefix = string.Empty;
                if (SelectedRow != null)
                {
                    var selectedItem = SelectedRow as EamilResItem;
                    // Only the prefix from SplitName is used; the numeric part is discarded.
                    SplitName(selectedItem.Name, out string result, out long num);
                    prefix = result;
                }
                else
                {
                    prefix = "Email";
                }
                // The suffix is one more than what GetMaxNum reports for the prefix, so the new
                // name follows the highest existing number.
                var newName = GetNewName(prefix, GetMaxNum(prefix) + 1);
                EmailResource emailResource = new EmailResource();
                // With a row selected, the new resource takes that row's Ip as its ServerIP.
                if (SelectedRow != null)
                {
                    var email = (SelectedRow as EamilResItem);
                    emailResource.ServerIP = email.Ip;
                    emailResource.Description = emailResource.Description;
                }
                // The name is set on the row, not on the new resource, and the row links back to
                // this grid through Parent.
                item = new EamilResItem(emailResource)
                {
                    Name = newName,
                    Parent = this
                };
                // The row exists only in the grid until the next SaveModel copies its model into
                // the collection.
                AddChild(item);
            }
            catch
            {
                throw;
            }
            return item;
        }

        /// <summary>
        /// Returns false only for a null argument. Any other argument returns true, even when it is
        /// not an EamilResItem and nothing is removed.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                EamilResItem item = selectedBaseViewModel as EamilResItem;
                if (item != null)
                {
                    RemoveChild(item);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
       
    }
}
