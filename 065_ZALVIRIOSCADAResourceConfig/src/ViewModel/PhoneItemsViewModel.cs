/*
 * Presents the ObjectCollection of Phone items under a Contact as a data grid of
 * PhoneItemViewModel rows. The constructor stores the collection both in Phones and as Model,
 * hides seven toolbar buttons including save, clear and template, and then loads one row per
 * phone. LoadModel and SaveModel use only Model. Add appends a row for a new Phone whose name is
 * built from the "phone" prefix. SaveModel empties the collection and refills it from the rows in
 * order.
 */
using System;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class PhoneItemsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Holds the same collection as Model, but reassigning Phones later does not change Model.
        /// </summary>
        public ObjectCollection<Contact, Phone> Phones { get; set; }
        public PhoneItemsViewModel(ObjectCollection<Contact, Phone> phones)
        {
            Phones = phones;
            Model = phones;
            HiddenToolBatchAddButton = true;
            HiddenToolClearButton = true;
            HiddenToolInsetButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolSaveButton = true;
            HiddenToolTemplateButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }

        private bool CanDown()
        {
            return true;
        }

        private object ItemDown(object[] paremeters)
        {
            return null;
        }

        private bool CanUp()
        {
            return true;
        }

        private object ItemUp(object[] paremeters)
        {
            return null;
        }

        public sealed override void LoadModel()
        {
            if (Model is ObjectCollection<Contact, Phone> phones)
            {
                // An empty collection adds no rows.
                if (phones.Count <= 0)
                {
                    return;
                }
                foreach (Phone phone in phones)
                {
                    PhoneItemViewModel item = new PhoneItemViewModel(phone);
                    item.Parent = this;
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
            if (Model is ObjectCollection<Contact, Phone> phones)
            {
                // Cleared first so the collection ends up holding exactly the current rows'
                // phones, in row order.
                phones.Clear();
                if (ChildViewModels?.Count > 0)
                {
                    foreach (var child in ChildViewModels)
                    {
                        // Each row saves its edits into its Phone before that Phone is re-added.
                        child.SaveModel();
                        if (child.Model is Phone phone)
                        {
                            phones.Add(phone);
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
        /// Returns true once CreatePhone has added a row. Exceptions from CreatePhone reach the
        /// caller unchanged.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var contact = CreatePhone();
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
        private PhoneItemViewModel CreatePhone()
        {
            PhoneItemViewModel item;
            try
            {
                string prefix = "phone";
                // The name joins "phone" with one more than GetMaxNum reports for that prefix. It
                // is set on the new Phone itself, before the row is built from it.
                var newName = GetNewName(prefix, GetMaxNum(prefix) + 1);
                Phone phone = new Phone()
                {
                    Name = newName,
                };
                item = new PhoneItemViewModel(phone)
                {
                    Parent = this
                };
                // The new Phone reaches the collection only at the next SaveModel.
                AddChild(item);

            }
            catch
            {
                throw;
            }
            return item;
        }
    }
}
