/*
 * Backs the grid that lists every connection-string resource of an ObjectCollection. LoadModel
 * wraps each resource in a ConnectStrItemViewModel linked to this grid as its parent. Add creates
 * a row with a generated name, Remove drops the selected row, and SaveModel has each row write
 * itself back before rebuilding the collection from the rows. The collection itself changes only
 * when SaveModel runs.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 连接字符串集合控件ViewModel
    /// </summary>
    public class ConnectStrItemsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// 声明构造函数
        /// </summary>
        public ConnectStrItemsViewModel(ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource> connetion)
        {
            Model = connetion;
            // The insert, batch add, export and import toolbar buttons are hidden, leaving Add as
            // the way to create rows.
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource> model = Model as ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            if (model.Count > 0)
                foreach (ConnectionStrResource resource in model)
                {
                    ConnectStrItemViewModel connectStrItemViewModel = new ConnectStrItemViewModel(resource);
                    // Parent is set so that the row's name checks can see its siblings.
                    connectStrItemViewModel.Parent = this;
                    AddChild(connectStrItemViewModel);
                }
        }

        public override void SaveModel()
        {
            ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource> model = Model as ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource>;
            if (model == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            // The collection is cleared and then re-added in row order, so removed rows drop out
            // and the collection order follows the grid. Rows whose Model is not a
            // ConnectionStrResource are left out.
            model.Clear();
            if (this.ChildViewModels?.Count > 0)
                foreach (BaseViewModel childViewModel in ChildViewModels)
                {
                    childViewModel.SaveModel();

                    if (childViewModel.Model is ConnectionStrResource connectionStrResource)
                    {
                        model.Add(connectionStrResource);
                    }
                }
        }

        public override bool Add()
        {
            try
            {
                var item = Creat();
                if (item == null)
                {
                    Common.Log.Logger.Info("新增连接字符串时,新增的变量为null，不向下执行添加");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private ConnectStrItemViewModel Creat()
        {
            ConnectStrItemViewModel item;
            try
            {
                // The suffix is GetMaxNum("ConnectionStr") plus one; for example, a maximum of 3
                // builds the new name from 4.
                string itemName = GetNewName("ConnectionStr", GetMaxNum("ConnectionStr") + 1);
                item = new ConnectStrItemViewModel(new ConnectionStrResource());
                // The name is assigned before Parent is linked to this grid.
                item.Name = itemName;
                item.Parent = this;
                AddChild(item);
            }
            catch (Exception)
            {
                throw;
            }
            return item;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                // A selection of any other type is ignored but still reports true; only null
                // returns false.
                if (selectedBaseViewModel is ConnectStrItemViewModel viewModel)
                {
                    RemoveChild(viewModel, true);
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
