/*
 * Manages the editable list of recipe elements together with the per-record values, where the
 * value for an element sits at that element's position in every RecordViewModel's Values. Adding
 * appends one value to every record, removing deletes the value at the removed position, and
 * clearing empties every record. All of these reach the records through the parent
 * RecipeViewModel's RecordsViewModel. Loading builds one ElementViewModel per Element of the
 * recipe, and saving asks each row to write back its own model.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方成分视图模型
    /// </summary>
    public class ElementsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// 模型是否映射
        /// </summary>
        protected override bool IsModelMap { get; set; } 

        /// <summary>
        /// 初始化配方成分视图
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="recipe">配方项目</param>
        public ElementsViewModel(RecipeViewModel parent, Recipe.Recipe recipe)
        {
            // Parent is set even for a null recipe, which leaves Model null and the list empty.
            this.Parent = parent;
            if (recipe == null)
            {
                Logger.Warn("recipe is null");
                return;
            }
            // NewTagName is the base name for rows added with nothing selected. Only the add and
            // save toolbar buttons are shown.
            NewTagName = "Element";
            Model = recipe;
            HiddenToolPanel = false;
            HiddenToolAddButton = false;
            HiddenToolInsetButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolSaveButton = false;
            HiddenToolTemplateButton = true;
            HiddenToolClearButton = true;
            LoadModel();
        }

        /// <summary>
        /// 新增配方成分(为所有配方新增该配方成分)
        /// </summary>
        /// <returns>结果</returns>
        public override bool Add()
        {
            try
            {
                bool result = true;

                // With a row selected, the new element copies that row's settings and takes its
                // name prefix with the next number. Otherwise it gets a default Element named from
                // NewTagName.
                ElementViewModel viewModel = CreateRecipeViewModel(SelectedRow as ElementViewModel);

                if (viewModel == null)
                {
                    Logger.Info("新增配方成分时,新增的配方成分为null，不向下执行添加");
                    return result = false;
                }

                

                //插入配方成分
                this.AddChild(viewModel);
                //为所有配方新增配方成分数据
                foreach (RecordViewModel lotViewModel in ((Parent as RecipeViewModel).RecordsViewModel).ChildViewModels)
                {   
                    //如果选中对象不为空，新增的数据和选中的数据相同
                    //如果选中对象为空，有的配方数据参数个数可能不一致
                    if (SelectedRow != null)
                    {
                        // Each record's new value copies the selected element's value in that
                        // record, or null when the record is too short to have one. For example,
                        // with the selection at position 1, a record holding [5, 7] becomes [5, 7,
                        // 7].
                        int indexOfSelectedRow = ChildViewModels.IndexOf(SelectedRow);

                        if (lotViewModel.Values.Count > indexOfSelectedRow)
                        {
                            lotViewModel.Values.Add(lotViewModel.Values[indexOfSelectedRow]);
                        }
                        else
                        {
                            lotViewModel.Values.Add(null);
                        }

                    }
                    else
                    {
                        lotViewModel.Values.Add(null);
                    }

                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 移除选中的配方成分和配方成分下配方数据
        /// </summary>
        /// <param name="selectedBaseViewModel">选中的配方成分</param>
        /// <returns>结果</returns>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool result = true;
                if (selectedBaseViewModel == null)
                {
                    return result = false;
                }


                // The position is read before RemoveChild, since the row is no longer found
                // afterwards. Every record must hold a value at that position, or RemoveAt throws.
                int nIndex = this.ChildViewModels.IndexOf(selectedBaseViewModel);

                this.RemoveChild(selectedBaseViewModel, true);

                foreach (BaseViewModel lotViewModel in ((Parent as RecipeViewModel).RecordsViewModel).ChildViewModels)
                {
                    (lotViewModel as RecordViewModel).Values.RemoveAt(nIndex);
                }

                return result;
            }
            catch (Exception)
            {

                throw;
            }
        }


        /// <summary>
        /// 清空所有配方成分和配方成分下配方数据
        /// </summary>
        /// <returns>执行结果</returns>
        public override bool Clear()
        {
            try
            {
                // The records themselves are kept, but their values are emptied to match an
                // element list with no rows.
                this.ClearChilds();
                foreach (BaseViewModel lotViewModel in ((Parent as RecipeViewModel).RecordsViewModel).ChildViewModels)
                {
                    (lotViewModel as RecordViewModel).Values.Clear();
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// 生成一个名称最大(数字)的配方成分视图
        /// </summary>
        /// <param name="refRecipeViewModel">参考的配方成分视图</param>
        /// <returns>配方成分视图</returns>
        private ElementViewModel CreateRecipeViewModel(ElementViewModel refRecipeViewModel)
        {
            ElementViewModel result = null;

            try
            {
                if (refRecipeViewModel != null)
                {
                    result = refRecipeViewModel.Clone() as ElementViewModel;

                    string strInMonitorName = GetIOTagFrontName(refRecipeViewModel.Name);

                    // The number is one above the highest that GetMaxNum reports for the prefix
                    // taken from the reference row's name.
                    result.Name = GetNewName(strInMonitorName, GetMaxNum(strInMonitorName) + 1);
                }
                else
                {
                    result = new ElementViewModel(new Element());
                    result.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }



        /// <summary>
        /// 加载配方成分
        /// </summary>
        public override void LoadModel()
        {
            if (Model == null)
            {
                Logger.Info("Model is null");
                return;
            }

            Recipe.Recipe recipe = Model as Recipe.Recipe;

            // Import rebuilds the rows from the recipe, and IsModify is cleared afterwards so a
            // fresh load does not count as an edit.
            this.Import(recipe);

            this.IsModify = false;
        }


        public void Import(Recipe.Recipe recipe)
        {
            // Existing rows are removed first, and a recipe with null or empty Elements leaves the
            // list empty.
            this.ClearChilds();

            if (recipe.Elements?.Count > 0)
            {
                foreach (Element element in recipe.Elements)
                {
                    this.AddChild(new ElementViewModel(element));
                }

            }
        }

        /// <summary>
        /// 保存当前允许修改UI做了修改的Tag模型
        /// </summary>
        public override void SaveModel()
        {
            if (Model == null)
            {
                Logger.Info("Model is null");
                return;
            }

            // Each row writes into its own Element model, and the recipe's Elements collection
            // itself is not rebuilt here.
            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel childViewModel in ChildViewModels)
                {
                    childViewModel.SaveModel();
                }
            }
            this.IsModify = false;
        }
    }
}
