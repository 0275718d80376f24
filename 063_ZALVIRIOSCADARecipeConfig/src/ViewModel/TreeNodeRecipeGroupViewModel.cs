/*
 * Builds and edits the recipe tree, in which group nodes wrap RecipeGroup models and recipe nodes
 * wrap Recipe models. The RecipeServer constructor makes an invisible holder whose single child is
 * the locked root group. The RecipeGroup constructor loads the group's subgroups and recipes
 * recursively and adds context-menu commands. Each group node also owns a RecipesViewModel of its
 * recipes as its DataCollection. Tree edits keep that collection in step, and the code keeps every
 * child group ahead of any sibling recipe when adding, loading, moving and checking moves.
 * SaveTree writes the tree back: each group rebuilds its subgroup list from its child nodes, and
 * the holder stores the root group on the server.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方组模型
    /// </summary>
    public class TreeNodeRecipeGroupViewModel : TreeNodeBaseViewModel
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="recipeServer"></param>
        public TreeNodeRecipeGroupViewModel(RecipeServer recipeServer)
        {
            //如果传入的对象为空
            if (recipeServer == null)
            {
                // With no server, the node stays empty and no move handler is attached.
                Logger.Info("传入的RecipeServer为null");
                return;
            }

            #region 初始化基本属性

            Model = recipeServer;

            #endregion

            InitTree();

            // Moving nodes between parents must also move the matching data rows, which this
            // handler does.
            AfterMoveNodeEvent += TreeNodeRecipeGroupViewModel_AfterMoveNodeEvent;



        }

        private void TreeNodeRecipeGroupViewModel_AfterMoveNodeEvent(object sender, MoveNodeEventArgs e)
        {
            // For a moved recipe, its RecipeViewModel is found by name in the old group's
            // collection and transferred to the target group's collection. With duplicate names,
            // the first match is moved.
            if (e.MovingNode is TreeNodeRecipeViewModel)
            {
                RecipeViewModel recipeViewModel = null;
                foreach (BaseViewModel item in (e.OldParentNode.DataCollection as RecipesViewModel).ChildViewModels)
                {
                    if (item.Name == e.MovingNode.Name)
                    {
                        recipeViewModel = item as RecipeViewModel;
                        break;
                    }
                }
                (e.OldParentNode.DataCollection as RecipesViewModel).RemoveChild(recipeViewModel);
                (e.TargetNode.DataCollection as RecipesViewModel).AddChild(recipeViewModel);
                return;
            }

            //上移到配方之前
            var loc = e.TargetNode.ChildViewModels.IndexOf(e.MovingNode);
            // A group already first, or not found, needs no reordering.
            if (loc <= 0)
            {
                return;
            }
            // Moves the moved group up past every recipe right above it, so groups stay before
            // recipes. For example, with children [G1, R1, R2, Gmoved], loc 3 moves up twice and
            // stops under G1.
            for (; loc >= 1 && e.TargetNode.ChildViewModels[loc - 1] is TreeNodeRecipeViewModel; loc--)
            {
                e.MovingNode.MoveUp();
            }
        }

        /// <summary>
        /// 初始化配方树
        /// </summary>
        private void InitTree()
        {
            RecipeServer recipeServer = Model as RecipeServer;
            if (recipeServer.RootGroup == null)
            {
                Logger.Info("RecipeServer.RootGroup为null");
                return;
            }
            // The root group may not be renamed, deleted, moved or given siblings, so the tree
            // always keeps a single root.
            TreeNodeRecipeGroupViewModel treeNodeRecipeGroupViewModel = new TreeNodeRecipeGroupViewModel(recipeServer.RootGroup);
            treeNodeRecipeGroupViewModel.AllowAddSameLevelNode = false;
            treeNodeRecipeGroupViewModel.AllowReName = false;
            treeNodeRecipeGroupViewModel.AllowDelete = false;
            treeNodeRecipeGroupViewModel.AllowMove = false;
            AddChild(treeNodeRecipeGroupViewModel);

            ChangeTreeViewSelectedItemToNewTreeNode(treeNodeRecipeGroupViewModel);
        }

        /// <summary>
        /// 在关闭前检测整棵树的IsModify，需要Save
        /// </summary>
        public void SaveTree()
        {
            // Index 0 is the root group node that InitTree added, so InitTree must have succeeded
            // before this is called.
            ChildViewModels[0].SaveModel();
            RecipeGroup recipeGroup = ChildViewModels[0].Model as RecipeGroup;
            if (recipeGroup == null)
            {
                Logger.Info("RootGroup为null");
                return;
            }
            (Model as RecipeServer).RootGroup = recipeGroup;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="recipeGroup"></param>
        public TreeNodeRecipeGroupViewModel(RecipeGroup recipeGroup)
        {
            //如果传入的对象为空, 那么就生成一个新的对象
            if (recipeGroup == null)
            {
                //如果传入的组对象为null，新建一个
                recipeGroup = new RecipeGroup();
            }

            #region 初始化基本属性

            Model = recipeGroup;

            //加载
            LoadModel();

            AllowMove = true;

            //清除默认的快捷菜单
            ContextMenu?.Clear();

            //添加子组
            AddContext_AddChildNode();
            //添加同级组
            AddContext_AddSameLevelNode();

            //添加右键菜单:添加配方
            AddContextMenu("添加配方", IconType.Recipe, AddRecipe, CanExecuteAddRecipe);

            //添加右键菜单:重命名
            AddContext_ReName();
            //添加右键菜单:删除
            AddContext_DeleteCurrentNode();
            //添加右键菜单:移动组
            AddContext_MoveNode();
            //添加右键菜单:上移
            AddContext_MoveUp();
            //添加右键菜单:下移
            AddContext_MoveDown();
            #endregion
        }

        /// <summary>
        /// 创建默认的树配方节点
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            // Used by the add commands, which set Parent and Name afterwards.
            return new TreeNodeRecipeGroupViewModel(new RecipeGroup());
        }

        /// <summary>
        /// 添加同级节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object AddSameLevelNode(params object[] parameters)
        {
            try
            {
                NewGroupDefaultName = "Group";

                TreeNodeBaseViewModel currenNode = CreateTreeNodeViewModel();

                if (currenNode == null)
                {
                    return null;
                }

                // The new group shares this node's parent, so it becomes a sibling.
                currenNode.Parent = Parent;
                currenNode.Name = GetNewGroupName(NewGroupDefaultName);
                // The new group is inserted after the existing groups, not appended after the
                // recipes.
                AddRecipeGroupBeforeRecipe(currenNode);

                //让新建文本进入编辑状态
                currenNode.IsEditing = true;
                ChangeTreeViewSelectedItemToNewTreeNode(currenNode);

                //标识修改
                IsModify = true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex);
                ScadaWorkbenchManager.ShowMessage(ex.Message + ex.StackTrace);
            }
            // Failures are logged and shown to the user, not rethrown. The return value is always
            // null.
            return null;
        }

        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object AddChildNode(params object[] parameters)
        {
            try
            {
                NewGroupDefaultName = "Group";

                TreeNodeBaseViewModel currenNode = CreateTreeNodeViewModel();

                //让新建文本进入编辑状态
                currenNode.IsEditing = true;

                // Parent is set before insertion, which reads ParentNode.
                currenNode.Parent = this as BaseViewModel;
                currenNode.Name = currenNode.GetNewGroupName(NewGroupDefaultName);
                //添加
                AddRecipeGroupBeforeRecipe(currenNode);
                ChangeTreeViewSelectedItemToNewTreeNode(currenNode);

                //标识修改
                IsModify = true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex);
                ScadaWorkbenchManager.ShowMessage(ex.Message + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// 是否可以执行添加配方命令
        /// </summary>
        /// <returns></returns>
        public bool CanExecuteAddRecipe()
        {
            // Adding recipes follows the same permission as adding subnodes.
            return AllowAddSubNode;
        }

        /// <summary>
        /// 添加配方节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object AddRecipe(params object[] parameters)
        {
            try
            {
                NewGroupDefaultName = "Recipe";
                TreeNodeBaseViewModel currenNode = new TreeNodeRecipeViewModel(new Recipe.Recipe());
                if (currenNode == null)
                {
                    return null;
                }
                currenNode.IsEditing = true;

                currenNode.Parent = this as BaseViewModel;
                currenNode.Name = currenNode.GetNewGroupName(NewGroupDefaultName);
                // Appending is enough here, because recipes belong after all groups.
                AddChild(currenNode);

                (DataCollection as RecipesViewModel).HandleRecipeChangedFromTree(new RecipeOperateArgs(currenNode, OperateType.Add, currenNode.Name));

                ChangeTreeViewSelectedItemToNewTreeNode(currenNode);


                //设置状态
                DataCollection?.SetSelfAndChildrenState(ObjectStatus.Editing);
                //标识修改
                IsModify = true;

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowMessage(ex.Message + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Counts the leading run of group children and inserts there. For example, [G1, G2, R1]
        /// gives index 2, resulting in [G1, G2, new, R1]. An empty parent gives 0.
        /// </summary>
        private void AddRecipeGroupBeforeRecipe(TreeNodeBaseViewModel currentNode)
        {
            var index = 0;
            var parentNode = currentNode.ParentNode;
            if (parentNode.ChildViewModels.Count > 0)
            {
                foreach (TreeNodeBaseViewModel child in parentNode.ChildViewModels)
                {
                    if (!(child is TreeNodeRecipeGroupViewModel))
                    {
                        break;
                    }

                    index++;
                }
            }

            parentNode.InsertChild(index, currentNode);
        }

        /// <summary>
        /// 判断是否能够向下移动节点
        /// </summary>
        /// <returns></returns>
        public override bool CanExecuteMoveDown()
        {
            var isCan = true;
            try
            {
                if (!base.CanExecuteMoveDown())
                {
                    return false;
                }
                var parentNodeDataCollection = ParentNode?.ChildViewModels;
                var currentNodeIndex = parentNodeDataCollection.IndexOf(this);
                // A group may not move below a recipe. Any exception is logged, and the method
                // then falls back to true.
                if (parentNodeDataCollection[currentNodeIndex + 1] is TreeNodeRecipeViewModel)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            return isCan;
        }

        /// <summary>
        /// 补充必要的加载逻辑
        /// </summary>
        public override void LoadModel()
        {
            RecipeGroup recipeGroup = Model as RecipeGroup;
            Name = recipeGroup.Name;
            //这里就不能重新new，不然会丢失引用，后面保存组模型会为null
            DataCollection = new RecipesViewModel(recipeGroup);
            DataCollection.SetSelfAndChildrenState(ObjectStatus.Editing);
            //刷新子模型
            if (recipeGroup.RecipeGroups?.Count > 0)
            {
                // Subgroups are added before recipes, which sets up the groups-first order on
                // load.
                foreach (RecipeGroup group in recipeGroup.RecipeGroups)
                {
                    AddChild(new TreeNodeRecipeGroupViewModel(group));
                }
            }
            if (recipeGroup.Recipes?.Count > 0)
            {
                foreach (Recipe.Recipe recipe in recipeGroup.Recipes)
                {
                    AddChild(new TreeNodeRecipeViewModel(recipe));
                }
            }

            // Cleared last, so a freshly loaded node starts unmodified.
            IsModify = false;
        }

        /// <summary>
        /// 补充必要的保存逻辑
        /// </summary>
        public override void SaveModel()
        {
            // The recipe collection is saved first. Its model, or this node's model if absent, is
            // the group that receives the name and subgroups.
            DataCollection?.SaveModel();
            RecipeGroup recipeGroup = DataCollection?.Model as RecipeGroup;
            if (recipeGroup == null)
            {
                recipeGroup = Model as RecipeGroup;
            }

            recipeGroup.Name = Name;
            // Only the RecipeGroups list is rebuilt here, from child group nodes in tree order.
            // This method does not touch Recipes.
            recipeGroup.RecipeGroups.Clear();
            if (ChildViewModels?.Count >= 0)
            {
                foreach (var item in ChildViewModels)
                {
                    if (item is TreeNodeRecipeGroupViewModel)
                    {
                        item.SaveModel();
                        RecipeGroup group = item.Model as RecipeGroup;
                        recipeGroup.RecipeGroups.Add(group);
                    }
                }
            }
            Model = recipeGroup;

            IsModify = false;
        }
    }
}
