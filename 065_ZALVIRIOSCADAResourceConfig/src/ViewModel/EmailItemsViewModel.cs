/*
 * Backs the email grid for an ObjectCollection of Email entries grouped by Contact. The
 * constructor keeps the collection in both Emails and Model, hides most toolbar buttons and loads
 * one EmailItemViewModel row per entry. SaveModel has each row save itself, then rebuilds the
 * collection from the rows in grid order. New rows are named from the selected row's name prefix,
 * or from Email when nothing is selected.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 用于“邮箱配置”
    /// </summary>
    public class EmailItemsViewModel : CustomDataGridViewModel
    {
        public ObjectCollection<Contact, Email> Emails { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public EmailItemsViewModel(ObjectCollection<Contact, Email> emails)
        {
            Emails = emails;

            Model = emails;

            // 导入
            HiddenToolBatchAddButton = true;
            // 清空
            HiddenToolClearButton = true;
            // 插入
            HiddenToolInsetButton = true;
            // 导出
            HiddenToolOutPutButton = true;
            // 保存
            HiddenToolSaveButton = true;
            // 模板导出
            HiddenToolTemplateButton = true;
            // The import button is hidden as well, leaving Add among the visible toolbar actions.
            HiddenToolInputButton = true;
            LoadModel();
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public sealed override void LoadModel()
        {
            ObjectCollection<Contact, Email> model = Model as ObjectCollection<Contact, Email>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }

            try
            {
                if (model.Count > 0)
                {
                    foreach (var item in model)
                    {
                        EmailItemViewModel emailItemViewModel = new EmailItemViewModel(item);
                        // Parent links the row to this grid before it is added.
                        emailItemViewModel.Parent = this;
                        AddChild(emailItemViewModel);
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failing row stops the loop; rows added before it remain, and the error is only
                // logged.
                Common.Log.Logger.Exception(e);
            }
            // IsModify is reset after loading so that the rows added here do not count as unsaved
            // edits.
            IsModify = false;
        }

        /// <summary>
        ///保存模型
        /// </summary>
        public override void SaveModel()
        {
            ObjectCollection<Contact, Email> model = Model as ObjectCollection<Contact, Email>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }

            // The collection is cleared, then refilled in row order, so removed rows disappear and
            // rows whose Model is not an Email are left out.
            model.Clear();
            if (this.ChildViewModels?.Count > 0)
                foreach (BaseViewModel childViewModel in ChildViewModels)
                {
                    childViewModel.SaveModel();

                    if (childViewModel.Model is Email email)
                    {
                        model.Add(email);
                    }
                }
        }

        public override bool Add()
        {
            try
            {
                // Add returns false only when creation yields null.
                EmailItemViewModel item = CreateEmail();
                if (item == null)
                {
                    Common.Log.Logger.Info("新增联系人时,新增的变量为null，不向下执行添加");
                    return false;
                }
                AddChild(item);
                return true;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private EmailItemViewModel CreateEmail()
        {
            EmailItemViewModel item;
            try
            {
                string name = string.Empty;
                if (SelectedRow != null)
                {
                    EmailItemViewModel currenSelectRow = SelectedRow as EmailItemViewModel;
                    // The prefix comes from SplitName on the selected row's name; its number
                    // output is not used.
                    SplitName(currenSelectRow.Name, out string key, out long num);
                    name = key;
                }
                else
                {
                    name = "Email";
                }

                // The suffix is one past GetMaxNum for that prefix, so numbering continues from
                // the highest value it reports.
                string itemName = GetNewName(name, GetMaxNum(name) + 1);
                // The generated name is set on the new Email, which the row then wraps as its
                // model.
                Email email = new Email() { Name = itemName };

                item = new EmailItemViewModel(email);
                item.Parent = this;
                AddChild(item);
            }
            catch (System.Exception)
            {
                throw;
            }
            return item;
        }
    }
}
