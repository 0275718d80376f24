/*
 * Tree node for one recipe that keeps its parent group's RecipesViewModel in step with the tree.
 * Renames and removals are passed to that collection as RecipeOperateArgs through event handlers.
 * Move up and move down reorder the matching RecipeViewModel, found by name, in the same way as
 * the tree node. Recipes accept no children, and move up refuses to pass a group, so recipes stay
 * after groups.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方模型
    /// </summary>
    public class TreeNodeRecipeViewModel : TreeNodeBaseViewModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TreeNodeRecipeViewModel(Recipe.Recipe recipe)
        {
            //如果传入的对象为空, 那么就生成一个新的对象
            if (recipe == null)
            {
                // A null recipe is replaced by a new one, so Model is never null.
                recipe = new Recipe.Recipe();
            }
            #region 初始化基本属性
            Model = recipe;
            NewGroupDefaultName = "Recipe";
            IconType = IconType.Recipe;
            //加载
            LoadModel();
            AllowAddSubNode = false;
            AllowMove = true;
            // A recipe can't be the target of a move, so nothing can be moved into it.
            AllowMoveToThisNode = false;
            ContextMenu?.Clear();
            RightContextName_DeleteCurrentNode = "删除";
            //添加右键菜单:重命名
            AddContext_ReName();
            //添加右键菜单:删除
            AddContext_DeleteCurrentNode();
            //添加右键菜单:移动节点
            AddContext_MoveNode();
            //添加右键菜单:上移
            AddContext_MoveUp();
            //添加右键菜单:下移
            AddContext_MoveDown();

            #endregion

            //namechanged后记录日志
            NameChanged += TreeNodeRecipeViewModel_NameChanged;
            //添加删除后继续处理事件
            RemoveNodeEvent += TreeNodeRecipeViewModel_RemoveNodeEvent;
        }

        /// <summary>
        /// 配方配置移除后，配方数据输出中也需要移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeNodeRecipeViewModel_RemoveNodeEvent(object sender, EventArgs e)
        {
            (ParentNode.DataCollection as RecipesViewModel).HandleRecipeChangedFromTree(new RecipeOperateArgs(this, OperateType.Delete,Name));
        }

        /// <summary>
        /// 配方配置修改或者输出配方数据表修改后，应要求实现配方名变更记录日志
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeNodeRecipeViewModel_NameChanged(object sender, NameChangedEventArgs e)
        {
            // No rename is reported when the node is not attached yet or had no previous name.
            if (Parent == null || string.IsNullOrEmpty(e.OldName))
            {
                return;
            }

            (ParentNode.DataCollection as RecipesViewModel).HandleRecipeChangedFromTree(new RecipeOperateArgs(this, OperateType.Rename, e.OldName,e.NewName));
        }

        /// <summary>
        /// Determine whether the node can be moved up
        /// </summary>
        /// <returns></returns>
        public override bool CanExecuteMoveUp()
        {
            var isCan = true;
            try
            {
                if (!base.CanExecuteMoveUp())
                {
                    return false;
                }
                var parentNodeDataCollection = ParentNode?.ChildViewModels;
                int currentIndex = parentNodeDataCollection.IndexOf(this);

                if (currentIndex <= 0)
                {
                    return false;
                }
                // A recipe may not move above a group. Any exception is logged, and the method
                // then falls back to true.
                if (parentNodeDataCollection[currentIndex - 1] is TreeNodeRecipeGroupViewModel)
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
        /// Node moves up for one level
        /// </summary>
        /// <returns></returns>
        public override object MoveUp(params object[] parameters)
        {
            // The tree node moves first, then its row in the parent group's collection is moved to
            // match.
            base.MoveUp(parameters);

            var dataCollection = ParentNode?.DataCollection as RecipesViewModel;
            if (dataCollection == null)
            {
                return null;
            }

            //找到当前项和保存它的位置
            var index = 0;
            RecipeViewModel current = null;
            foreach (BaseViewModel item in dataCollection.ChildViewModels)
            {
                if (item.Name == Name)
                {
                    current = item as RecipeViewModel;
                    index = dataCollection.ChildViewModels.IndexOf(item);
                    break;
                }
            }

            //如果已经是第一个了，那么就不用移动了
            if (index == 0)
            {
                // Index 0 means either the item is first or no name matched. Either way, nothing
                // is moved.
                return null;
            }

            //把它插入到前面, 然后把老节点删除
            dataCollection.ChildViewModels.Insert(index - 1, current);
            // The insert shifted the old entry up by one, so it is removed at index + 1. For
            // example, with [A, B, C] and C at 2: inserting at 1 gives [A, C, B, C], and removing
            // at 3 gives [A, C, B].
            dataCollection.ChildViewModels.RemoveAt(index + 1);

            return null;
        }

        /// <summary>
        /// Node moves down for one level
        /// </summary>
        /// <returns></returns>
        public override object MoveDown(params object[] parameters)
        {
            base.MoveDown(parameters);

            var dataCollection = ParentNode?.DataCollection as RecipesViewModel;
            if (dataCollection == null)
            {
                return null;
            }

            //找到当前项和保存它的位置
            var index = 0;
            RecipeViewModel current = null;
            foreach (BaseViewModel item in dataCollection.ChildViewModels)
            {
                if (item.Name == Name)
                {
                    current = item as RecipeViewModel;
                    index = dataCollection.ChildViewModels.IndexOf(item);
                    break;
                }
            }


            if (current == null)
            {
                return null;
            }
            //把它插入到后面, 然后把老节点删除
            dataCollection.ChildViewModels.Insert(index + 2, current);
            // Inserting at index + 2 before removing keeps index valid. For example, with [A, B,
            // C] and A at 0: inserting at 2 gives [A, B, A, C], and removing at 0 gives [B, A, C].
            dataCollection.ChildViewModels.RemoveAt(index);

            return null;
        }

        /// <summary>
        /// 创建默认的配方节点
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return new TreeNodeRecipeViewModel(new Recipe.Recipe());
        }

        /// <summary>
        /// 补充必要的加载逻辑
        /// </summary>
        public override void LoadModel()
        {
            Recipe.Recipe recipe = Model as Recipe.Recipe;
            // Only the name is loaded. This node sets no DataCollection of its own.
            Name = recipe.Name;
            IsModify = false;
        }

        /// <summary>
        /// 补充必要的保存逻辑
        /// </summary>
        public override void SaveModel()
        {
            DataCollection?.SaveModel();
            Recipe.Recipe recipe = DataCollection?.Model as Recipe.Recipe;
            if (recipe == null)
            {
                recipe = Model as Recipe.Recipe;
            }
            // The tree name is written back into the recipe model, so renames in the tree persist.
            recipe.Name = Name;
            Model = recipe;
            IsModify = false;
        }

        /// <summary>
        /// 资源释放
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // The handlers are detached so that a disposed node no longer sends rename or delete
            // notices.
            NameChanged -= TreeNodeRecipeViewModel_NameChanged;
            RemoveNodeEvent -= TreeNodeRecipeViewModel_RemoveNodeEvent;
        }
    }
}
