/*
 * Shows the recipes of one RecipeGroup as grid rows and keeps them in step with the group's tree
 * node, which is this grid's Parent. Add clones the selected recipe, or makes a blank one, under a
 * fresh numbered name. It then adds both a row and a TreeNodeRecipeViewModel over the same Recipe
 * object. Remove and Clear drop rows together with the tree nodes of the same names. Changes made
 * on the tree come in through HandleRecipeChangedFromTree and are applied to the rows. Name checks
 * look at both the rows and the tree nodes, and SaveModel rebuilds the group's Recipes list from
 * the rows.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    public class RecipesViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// With a null group nothing else is set and no rows load. Otherwise only the add and save
        /// buttons show, and NewTagName 'Recipe' is the prefix for the names of blank recipes.
        /// </summary>
        public RecipesViewModel(Recipe.RecipeGroup recipeGroup)
            : base ()
        {
            if (recipeGroup == null)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Warn($"recipeGroup is null");
                return;
            }
            // 创建配方
            this.NewTagName = "Recipe";

            this.Model = recipeGroup;
            this.HiddenToolPanel = false;
            this.HiddenToolAddButton = false;
            this.HiddenToolInsetButton = true;
            this.HiddenToolInputButton = true;
            this.HiddenToolOutPutButton = true;
            this.HiddenToolBatchAddButton = true;
            this.HiddenToolSaveButton = false;
            this.HiddenToolTemplateButton = true;
            this.HiddenToolClearButton = true;

            LoadModel();
        }

        #region 重写

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="insertIndex">插入的索引</param>
        /// <returns></returns>
        public override bool Insert(int insertIndex)
        {
            try
            {
                bool result = true;
                // 生成需要添加的配方
                RecipeViewModel recipeViewModel = CreateRecipeViewModel((RecipeViewModel)SelectedRow);
                if (recipeViewModel == null)
                {
                    Common.Log.Logger.Info($"插入配方时,新增的配方为null，不向下执行添加");
                    return result = false;
                }
                if (insertIndex < 0 || insertIndex >= ChildViewModels.Count)
                {
                    insertIndex = ChildViewModels.Count;
                }
                InsertChild(insertIndex, recipeViewModel);
                return result;
            }
            catch (Exception)
            {
                // The catch rethrows unchanged, so exceptions still reach the caller with their
                // stack trace.
                throw;
            }
        }

        /// <summary>
        /// 新增Recipe
        /// </summary>
        /// <returns></returns>
        public override bool Add()
        {
            try
            {
                bool result = true;
                // 生成需要添加的配方
                RecipeViewModel recipeViewModel = CreateRecipeViewModel((RecipeViewModel)SelectedRow);

                AddRecipeViewModel(recipeViewModel);
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="selectedBaseViewModel"></param>
        /// <returns></returns>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool result = true;
                if (selectedBaseViewModel == null)
                {
                    return result = false;
                }

                RemoveRecipeViewModel(new List<RecipeViewModel>() { selectedBaseViewModel as RecipeViewModel });

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 清空
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            try
            {

                List<RecipeViewModel> recipeViewModels = new List<RecipeViewModel>();
                foreach (var child in ChildViewModels)
                {
                    recipeViewModels.Add(child as RecipeViewModel);

                }

                RemoveRecipeViewModel(recipeViewModels);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        #endregion

        #region 添加/删除/生成

        /// <summary>
        /// 添加RecipeViewModel
        /// </summary>
        /// <param name="recipeViewModel"></param>
        /// <returns></returns>
        private bool AddRecipeViewModel(RecipeViewModel recipeViewModel)
        {
            try
            {
                bool result = true;
                if (recipeViewModel == null)
                {
                    Common.Log.Logger.Info($"新增配方时,新增的配方为null，不向下执行添加");
                    return result = false;
                }
                AddChild(recipeViewModel);

                TreeNodeRecipeGroupViewModel parent = this.Parent as TreeNodeRecipeGroupViewModel;

                TreeNodeRecipeViewModel node = new TreeNodeRecipeViewModel(recipeViewModel.Model as Recipe.Recipe)
                {
                    Name = recipeViewModel.Name
                };

                parent.AddChild(node);

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="recipeViewModels"></param>
        /// <returns></returns>
        private bool RemoveRecipeViewModel(List<RecipeViewModel> recipeViewModels)
        {
            if (recipeViewModels == null || recipeViewModels.Count <= 0)
            {
                return false;
            }

            foreach (RecipeViewModel recipeViewModel in recipeViewModels)
            {
                RemoveChild(recipeViewModel);

                TreeNodeRecipeGroupViewModel parent = this.Parent as TreeNodeRecipeGroupViewModel;

                foreach (TreeNodeBaseViewModel node in parent.ChildViewModels)
                {
                    if (node.Name == recipeViewModel.Name)
                    {
                        parent.RemoveChild(node);
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 创建Recipe
        /// </summary>
        /// <param name="refRecipeViewModel">参考配方</param>
        /// <returns></returns>
        private RecipeViewModel CreateRecipeViewModel(RecipeViewModel refRecipeViewModel)
        {
            RecipeViewModel recipeViewModel = null;
            try
            {
                if (refRecipeViewModel != null)
                {
                    // Clone saves the reference row's element and record grids before it copies
                    // them.
                    Recipe.Recipe recipe = (Recipe.Recipe)refRecipeViewModel.Clone();

                    // Cloned recipes go through the virtual GetItemViewModelFromItem, while blank
                    // ones below are made directly.
                    recipeViewModel = GetItemViewModelFromItem(recipe);

                    //名称不重复
                    string frontName = GetIOTagFrontName(refRecipeViewModel.Name);
                    recipeViewModel.Name = GetNewName(frontName, GetMaxNum(frontName) + 1);
                }
                else
                {
                    recipeViewModel = new RecipeViewModel(new Recipe.Recipe());
                    recipeViewModel.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
                }
            }
            catch (Exception)
            {

                throw;
            }

            return recipeViewModel;
        }

        #endregion

        /// <summary>
        /// 处理来自树的变化
        /// </summary>
        /// <param name="recipeOperateArgs"></param>
        public void HandleRecipeChangedFromTree(RecipeOperateArgs recipeOperateArgs)
        {
            switch (recipeOperateArgs.OperateType)
            {
                case OperateType.Add:
                    RecipeViewModel recipeViewModel = new RecipeViewModel(recipeOperateArgs.Obj.Model as Recipe.Recipe)
                    {
                        Name = recipeOperateArgs.Name
                    };
                    AddChild(recipeViewModel);
                    break;
                case OperateType.Delete:
                    foreach (var child in ChildViewModels)
                    {
                        if (child.Name == recipeOperateArgs.Name)
                        {
                            RemoveChild(child);
                            return;
                        }
                    }
                    break;
                case OperateType.Rename:
                    foreach (var child in ChildViewModels)
                    {
                        if (child.Name == recipeOperateArgs.Name)
                        {
                            // This runs RecipeViewModel's Name setter, which also renames the
                            // first tree node still carrying the old name, if there is one.
                            child.Name = recipeOperateArgs.NewName;
                            return;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 检测是否存在同名的Recipe
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool CheckExistSameName(string name)
        {
            bool result = false;
            try
            {
                //当前数据表中
                if (base.CheckExistSameName(name))
                {
                    return result = true;
                }

                //树节点
                if (this.Parent != null && (this.Parent as TreeNodeRecipeGroupViewModel).ContainsName(name))
                {
                    return result = true;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }


        /// <summary>
        /// Adds one row per recipe in the group's list, in list order; a null or empty list adds
        /// none. Rows already present are not cleared here.
        /// </summary>
        public override void LoadModel()
        {
            if (Model == null)
            {
                Logger.Info($"Model is null");
                return;
            }

            var mode = Model as Recipe.RecipeGroup;
            if (mode.Recipes?.Count > 0)
            {
                foreach (var recipe in mode.Recipes)
                {
                    AddChild(new RecipeViewModel(recipe));
                }
            }

            IsModify = false;
        }

        /// <summary>
        /// The group's list is emptied and refilled in row order with each row's Model after that
        /// row saves. Removed rows therefore drop out, and the list takes the grid's order. A null
        /// Recipes list throws at Clear.
        /// </summary>
        public override void SaveModel()
        {
            if (Model == null)
            {
                Logger.Info($"Model is null");
                return;
            }

            RecipeGroup mode = Model as RecipeGroup;

            mode.Recipes.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel child in ChildViewModels)
                {
                    child.SaveModel();
                    mode.Recipes.Add(child.Model as Recipe.Recipe);
                }
            }
            IsModify = false;
        }

        /// <summary>
        /// A null recipe is replaced by an empty one, so the row always gets a model.
        /// </summary>
        public virtual RecipeViewModel GetItemViewModelFromItem(Recipe.Recipe recipe)
        {
            if (recipe == null)
            {
                recipe = new Recipe.Recipe();
            }
            return new RecipeViewModel(recipe);
        }


        #region Dispose

        public override void Dispose()
        {
            base.Dispose();
        }


        #endregion
    }

    /// <summary>
    /// Describes one change on the tree for HandleRecipeChangedFromTree: Obj supplies the model for
    /// Add, Name finds the row for Delete and Rename, and only Rename uses NewName.
    /// </summary>
    public class RecipeOperateArgs
    {
        public RecipeOperateArgs(BaseViewModel obj, OperateType operateType, string name)
        {
            Obj = obj;
            OperateType = operateType;
            Name = name;
        }

        /// <summary>
        /// NewName is set only by this overload; the other constructor leaves it null.
        /// </summary>
        public RecipeOperateArgs(BaseViewModel obj, OperateType operateType, string name, string newName) : this(obj, operateType, name)
        {
            this.NewName = newName;
        }

        /// <summary>
        /// 配方
        /// </summary>
        public BaseViewModel Obj { get; set; }

        /// <summary>
        /// 操作类型：增删改
        /// </summary>
        public OperateType OperateType { get; set; }

        /// <summary>
        /// 配方名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 配方新名称
        /// </summary>
        public string NewName { get; set; }
    }
}
