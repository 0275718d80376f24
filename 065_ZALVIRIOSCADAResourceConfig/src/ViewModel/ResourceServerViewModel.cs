/*
 * Builds and saves a tree view model over a ResourceServer. LoadModel creates a root node and adds
 * one child node for each recognised group in RootGroup.ResourceGroups: contacts, email, SMS,
 * connection strings and MES. Each node is locked against rename, delete, move and same-level add.
 * Contact sub groups are added recursively under the contact node. SaveModel reverses this for
 * contacts by rebuilding the ContactGroups tree from the nodes, then saves every top-level node,
 * copies the root group back and calls Save. IsModify is cleared after a load that finds a
 * RootGroup and after a save that succeeds.
 */
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.ObjectModel;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.Common.Collection;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 资源服务器视图模型对象
    /// </summary>
    public class ResourceServerViewModel :
        BaseCollectionViewModel<BaseViewModel>
    {
        /// <summary>
        /// 资源服务器属性
        /// </summary>
        public ResourceServer ResourceServer { get; set; }
        /// <summary>
        /// 资源服务器树视图模型属性
        /// </summary>
        public TreeNodeViewModel CustomTreeViewModel { get; set; }

        /// <summary>
        /// 联系人树视图模型属性
        /// </summary>
        public TreeNodeViewModel ContacTreeNodeViewModel { get; set; }

        /// <summary>
        /// 是否在保存时进行模型映射
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        #region public method

        /// <summary>
        /// 项目设置主界面模型的构造函数
        /// </summary>
        public ResourceServerViewModel(ResourceServer resourceServer)
        {
            ResourceServer = resourceServer;
            LoadModel();
        }

        /// <summary>
        /// 加载资源模型
        /// </summary>
        public override void LoadModel()
        {
            // Without a RootGroup nothing is built, and CustomTreeViewModel is not created.
            if (ResourceServer.RootGroup == null)
            {
                Logger.Info("RootGroup is Null");
                return;
            }
            CustomTreeViewModel = new TreeNodeViewModel(ResourceServer);
            foreach (var item in ResourceServer.RootGroup.ResourceGroups)
            {
                // Top-level nodes are added in the order of ResourceGroups. Groups of any other
                // type get no node.
                if (item is ContactGroup contactGroup)
                {
                    TreeNodeViewModel contactTreeNodeViewMmodel = new TreeNodeViewModel(this, item);
                    // Unlike the other four groups, the contact node does not turn off
                    // AllowAddSubNode, so it is the one node where sub groups can be added.
                    contactTreeNodeViewMmodel.AllowAddSameLevelNode = false;
                    contactTreeNodeViewMmodel.AllowReName = false;
                    contactTreeNodeViewMmodel.AllowDelete = false;
                    contactTreeNodeViewMmodel.EnableDisplayName = true;
                    contactTreeNodeViewMmodel.AllowMove = false;
                    contactTreeNodeViewMmodel.DisplayName = LanguageKeys.GetContent("Contactperson");
                    RecursionCreateTree(contactTreeNodeViewMmodel, contactGroup.ContactGroups);
                    CustomTreeViewModel.AddChild(contactTreeNodeViewMmodel);
                    // The contact node is the only one passed to the selection change, so it
                    // becomes the selected node after loading.
                    CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(contactTreeNodeViewMmodel, true);
                }
                else if (item is EmailResourceGroup emailResGroup)
                {
                    TreeNodeViewModel emailTreeNodeViewMmodel = new TreeNodeViewModel(this, item);
                    emailTreeNodeViewMmodel.AllowAddSubNode = false;
                    emailTreeNodeViewMmodel.AllowAddSameLevelNode = false;
                    emailTreeNodeViewMmodel.AllowReName = false;
                    emailTreeNodeViewMmodel.AllowDelete = false;
                    emailTreeNodeViewMmodel.AllowMove = false;
                    emailTreeNodeViewMmodel.EnableDisplayName = true;
                    emailTreeNodeViewMmodel.DisplayName = LanguageKeys.GetContent("Mail");
                    CustomTreeViewModel.AddChild(emailTreeNodeViewMmodel);
                }
                else if (item is SMSResourceGroup smsResGroup)
                {
                    TreeNodeViewModel smsTreeNodeViewMmodel = new TreeNodeViewModel(this, item);
                    smsTreeNodeViewMmodel.AllowAddSubNode = false;
                    smsTreeNodeViewMmodel.AllowAddSameLevelNode = false;
                    smsTreeNodeViewMmodel.AllowReName = false;
                    smsTreeNodeViewMmodel.AllowDelete = false;
                    smsTreeNodeViewMmodel.AllowMove = false;
                    smsTreeNodeViewMmodel.EnableDisplayName = true;
                    smsTreeNodeViewMmodel.DisplayName = LanguageKeys.GetContent("Shortmessage");
                    CustomTreeViewModel.AddChild(smsTreeNodeViewMmodel);
                }
                else if (item is ConnectionStrResourceGroup connectionStrResGroup)
                {
                    TreeNodeViewModel connectionStrTreeNodeViewMmodel = new TreeNodeViewModel(this, item);
                    connectionStrTreeNodeViewMmodel.AllowAddSubNode = false;
                    connectionStrTreeNodeViewMmodel.AllowAddSameLevelNode = false;
                    connectionStrTreeNodeViewMmodel.AllowReName = false;
                    connectionStrTreeNodeViewMmodel.AllowDelete = false;
                    connectionStrTreeNodeViewMmodel.AllowMove = false;
                    connectionStrTreeNodeViewMmodel.EnableDisplayName = true;
                    connectionStrTreeNodeViewMmodel.DisplayName = LanguageKeys.GetContent("Database");
                    CustomTreeViewModel.AddChild(connectionStrTreeNodeViewMmodel);
                }
                else if (item is MesConfigGroup mesConfigGroup)
                {
                    TreeNodeViewModel mesConfigTreeNodeViewMmodel = new TreeNodeViewModel(this, item);
                    mesConfigTreeNodeViewMmodel.AllowAddSubNode = false;
                    mesConfigTreeNodeViewMmodel.AllowAddSameLevelNode = false;
                    mesConfigTreeNodeViewMmodel.AllowReName = false;
                    mesConfigTreeNodeViewMmodel.AllowDelete = false;
                    mesConfigTreeNodeViewMmodel.AllowMove = false;
                    mesConfigTreeNodeViewMmodel.EnableDisplayName = true;
                    mesConfigTreeNodeViewMmodel.DisplayName = LanguageKeys.GetContent("MESconfiguration");
                    CustomTreeViewModel.AddChild(mesConfigTreeNodeViewMmodel);
                }
            }
            // The root node is added only after all group nodes are attached to it.
            AddChild(CustomTreeViewModel);
            IsModify = false;
        }
        private void RecursionCreateTree(TreeNodeViewModel parentTreeNode, ObjectCollection<ContactGroup, ContactGroup> childGroups)
        {
            // Walks the groups depth first and keeps collection order. For example, Contacts
            // holding A (with child A1) and B produces nodes A, A1 under A, and B.
            if (parentTreeNode == null) return;
            if (childGroups == null || childGroups.Count <= 0) return;
            foreach (var contactGroup in childGroups)
            {
                TreeNodeViewModel childTreeNode = new TreeNodeViewModel(this, contactGroup);
                parentTreeNode.AddChild(childTreeNode);
                if (contactGroup.ContactGroups?.Count > 0)
                {
                    RecursionCreateTree(childTreeNode, contactGroup.ContactGroups);
                }
            }
        }
        /// <summary>
        /// 保存资源模型
        /// </summary>
        public override void SaveModel()
        {
            //保存联系人分组的树视图模型变动
            try
            {
                foreach (var resource in ResourceServer.RootGroup.ResourceGroups)
                {
                    if (resource is ContactGroup)
                    {
                        // ChildViewModels[0] is the contact node only when the contact group is
                        // the first recognised group in ResourceGroups, because LoadModel adds
                        // nodes in that order.
                        RecursionSaveTree(resource, CustomTreeViewModel.ChildViewModels[0].ChildViewModels);
                    }
                }
                foreach (var viewModel in CustomTreeViewModel.ChildViewModels)
                {
                    viewModel.SaveModel();
                }
                //保存资源服务器的树视图模型到资源服务器模型
                ResourceServer.RootGroup = CustomTreeViewModel.ResourceServer.RootGroup;
                ResourceServer?.Save();
                IsModify = false;
            }
            catch (Exception e)
            {
                // Any failure is logged as a message only. The steps after the failing one are
                // skipped, so IsModify stays set.
                Logger.Error(e.Message);
            }
        }

        /// <summary>
        /// 保存联系人模型
        /// </summary>
        /// <param name="rootGroup"></param>
        /// <param name="childViewModels"></param>
        private void RecursionSaveTree(BaseResource rootGroup, ObservableCollection<TreeNodeBaseViewModel> childViewModels)
        {
            // Replaces the group's sub groups with the tree children's models, in tree order. An
            // empty or null child list simply clears them. For example, nodes A then B rebuild
            // ContactGroups as [A, B], and each group's Name is taken from its node.
            if (rootGroup == null) return;
            var contactGroup = rootGroup as ContactGroup;
            if (childViewModels == null || childViewModels.Count <= 0)
            {
                contactGroup.ContactGroups.Clear();
                return;
            }
            contactGroup.ContactGroups.Clear();
            foreach (TreeNodeBaseViewModel childViewModel in childViewModels)
            {
                // Each node saves before its model is read, so the group added below already holds
                // the node's edits.
                childViewModel.SaveModel();
                var childGroup = childViewModel.Model as ContactGroup;
                childGroup.Name = childViewModel.Name;
                contactGroup.ContactGroups.Add(childGroup);
                if (childViewModel.ChildViewModels?.Count > 0)
                {
                    // Recurses only when the node has children; a childless group has its stored
                    // sub groups cleared to match the tree.
                    RecursionSaveTree(childGroup, childViewModel.ChildViewModels);
                }
                else
                {
                    childGroup.ContactGroups?.Clear();
                }
            }
        }
        #endregion
    }
}
