/*
 * Shows the notification rules of one notification item in a grid, wrapping each NotificationRule
 * in a NotificationRuleViewModel. It keeps no modified flag of its own: IsModify reads and writes
 * the parent's, so any rule change marks the owning item as modified. LoadModel builds rows from
 * the rule collection, and Add appends a new rule named from "Rule". SaveModel clears the
 * collection and refills it from the rows, which is how new and removed rules reach the model.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class NotificationRulesViewModel : CustomDataGridViewModel
    {
        private BaseViewModel _parent;

        /// <summary>
        /// Requires a non-null parent, because both accessors go straight to it.
        /// </summary>
        public override bool IsModify
        {
            get
            {
                return _parent.IsModify;
            }
            set
            {
                _parent.IsModify = value;
            }
        }

        public NotificationRulesViewModel(ObjectCollection<BaseNotificationItem, NotificationRule> items, BaseViewModel parent)
        {
            // Assigned first so IsModify has a target before any later step in the constructor
            // touches it.
            _parent = parent;
            Model = items;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;

            // The save tool is shown only when the parent is a TreeNodeRecordViewModel. Other
            // parents save the rules through their own SaveModel, as
            // NotificationEmailItemViewModel does.
            if (parent is TreeNodeRecordViewModel)
            {
                HiddenToolSaveButton = false;
            }
            else
            {
                HiddenToolSaveButton = true;//隔离规则界面新建和删除，其余界面不显示保存按钮
            }
                LoadModel();
        }

        public override void LoadModel()
        {
            var model = Model as ObjectCollection<BaseNotificationItem, NotificationRule>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            if (model.Count > 0)
            {
                foreach (var item in model)
                {
                    NotificationRuleViewModel itemViewModel = new NotificationRuleViewModel(item);
                    itemViewModel.Parent = this;
                    AddChild(itemViewModel);
                }
            }
        }
        public override void SaveModel()
        {
            var model = Model as ObjectCollection<BaseNotificationItem, NotificationRule>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            // Cleared and rebuilt in row order. Each row writes its fields first, and rows whose
            // Model is not a NotificationRule are dropped.
            model.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (var viewModel in ChildViewModels)
                {
                    viewModel.SaveModel();
                    var itemModel = viewModel.Model as NotificationRule;
                    if (itemModel != null)
                    {
                        model.Add(itemModel);
                    }
                }
            }
        }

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
        private NotificationRuleViewModel Creat()
        {
            NotificationRuleViewModel itemViewModel = null;
            try
            {
                // The name comes from GetNewName on "Rule" and one more than GetMaxNum("Rule").
                // The new rule exists only in the grid until SaveModel adds it to the collection.
                string name = GetNewName("Rule", GetMaxNum("Rule") + 1);
                itemViewModel = new NotificationRuleViewModel(new NotificationRule());
                itemViewModel.Name = name;
                itemViewModel.Parent = this;
                AddChild(itemViewModel);
            }
            catch (Exception)
            {
                throw;
            }
            return itemViewModel;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                // Returns false only for null; a selection that is not a rule row returns true
                // without removing anything.
                if (selectedBaseViewModel == null) return false;
                var itemViewModel = selectedBaseViewModel as NotificationRuleViewModel;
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

    }
}
