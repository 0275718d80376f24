using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent
{
    /// <summary>
    /// 类型列表节点的ViewModel
    /// </summary>
    public class CustomEventTreeNodeViewModel : TreeNodeBaseViewModel
    {
        public CustomEventServer CustomEventServer { get; set; }
        public CustomEventServerViewModel CustomEventServerViewModel { get; set; }
        /// <summary>
        /// 是否是同步模式
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        public CustomEventTreeNodeViewModel(CustomEventServer eventServer)
        {
            CustomEventServer = eventServer;
            Model = eventServer;
        }

        /// <summary>
        /// Node for one custom event group; its items are edited through a
        /// CustomEventItemsViewModel.
        /// </summary>
        public CustomEventTreeNodeViewModel(CustomEventServerViewModel eventServerViewModel, CustomEventGroup group)
        {
            if (group is CustomEventGroup)
            {
                TreeItemIcon = (@"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/EventGroup.svg");
            }
            Model = group;
            this.CustomEventServerViewModel = eventServerViewModel;
            LoadModel();
            AllowMove = false;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void LoadModel()
        {
            if (Model is CustomEventGroup)
            {
                CustomEventGroup eventGroup = Model as CustomEventGroup;

                Name = eventGroup.Name;

                DataCollection = new CustomEventItemsViewModel(eventGroup.Items, this);
            }
        }
        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            DataCollection.SaveModel();
        }

        /// <summary>
        /// 添加子节点
        /// </summary>
        public override bool Add()
        {
            try
            {
                TreeNodeBaseViewModel treeNodeViewModel = CreateTreeNodeViewModel();
                // The new group is a sibling, so it takes this node's parent.
                treeNodeViewModel.Parent = Parent;
                AddChild(treeNodeViewModel, true);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 复制控件
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            CustomEventTreeNodeViewModel treeNodeViewModel = null;
            try
            {
                treeNodeViewModel = new CustomEventTreeNodeViewModel(this.CustomEventServerViewModel, new CustomEventGroup());
            }
            catch (System.Exception)
            {
                throw;
            }
            return treeNodeViewModel;
        }

        /// <summary>
        /// Copy only runs under a parent, because the copy's unique name and its placement both
        /// come from the parent.
        /// </summary>
        public override void Copy()
        {
            if (this.Parent == null)
            {
                MessageBox.MessageBox.Show("请选择节点生成模板", "警告", MessageBox.MessageBoxButtons.YesNo, MessageBox.MessageBoxImage.Warning);
                return;
            }

            // The returned name is discarded, so this call has no effect on the copy.
            this.Parent.GetNewName(this.Name, this.Parent.GetMaxNum(this.Name) + 1);

            TreeNodeBaseViewModel treeNodeViewModel = null;
            try
            {
                // A failed clone is only logged and nothing is added.
                treeNodeViewModel = (TreeNodeBaseViewModel)this.Clone();
            }
            catch (Exception exception)
            {
                Logger.Info("整体复制错误：" + exception.Message);
            }
            if (treeNodeViewModel != null)
            {
                treeNodeViewModel.Name = this.Parent.GetNewName(treeNodeViewModel.Name, this.Parent.GetMaxNum(treeNodeViewModel.Name) + 1);
                treeNodeViewModel.Parent = this.Parent;
                this.Parent.AddChild(treeNodeViewModel);
            }
        }

        public override bool Move()
        {
            try
            {
                if (!base.Move() || Parent == null)
                {
                    return false;
                }

                // Re-parents the parent: a top-level parent goes under the server view model, any
                // other one is detached.
                if (Parent.Parent != Parent)
                {
                    if (Parent != null && Parent.Parent == null)
                    {
                        Parent.Parent = CustomEventServerViewModel;
                    }
                    else
                    {
                        Parent.Parent = null;
                    }
                }

                if (Parent != null)
                {
                    Parent.Replace(this);
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("移动分组下的变量错误：" + ex.ToString());
                return false;
            }


        }

        internal void SelectRowChanged(BaseViewModel baseViewModel)
        {
            this.CustomEventServerViewModel?.SelectRowChanged(baseViewModel);
        }
    }
}
