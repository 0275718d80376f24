/*
 * Shows the records of one recipe as grid rows, owned by a RecipeViewModel that becomes Parent
 * before anything else. Rows are built from the Recipe's Records on load. Add clones the selected
 * record under a new numbered name, or makes a blank one with one null value per element of the
 * owner's element grid. SaveModel only lets each row save, and the owning recipe row then gathers
 * the new Record objects from them.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    public class RecordsViewModel : CustomDataGridViewModel
    {

        /// <summary>
        /// A plain auto-property override, so it starts false and holds whatever is assigned.
        /// </summary>
        protected override bool IsModelMap { get; set; }

        public RecordsViewModel(RecipeViewModel parent, Recipe.Recipe recipe)
            : base()
        {
            // Parent is set before the null check, so even a grid without a recipe keeps its
            // owning row.
            this.Parent = parent;
            if (recipe == null)
            {
                Logger.Warn($"recipe is null");
                return;
            }
            // 配方项
            this.NewTagName = "Record";

            this.Model = recipe;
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

        #region 重写方法

        /// <summary>
        /// 添加记录项
        /// </summary>
        /// <returns></returns>
        public override bool Add()
        {
            try
            {
                bool result = true;
                // 生成需要添加的配方项
                RecordViewModel recordViewModel = CreateRecipeViewModel((RecordViewModel)SelectedRow);
                if (recordViewModel == null)
                {
                    Common.Log.Logger.Info($"新增配方项时,新增的配方项为null，不向下执行添加");
                    return result = false;
                }

                AddChild(recordViewModel);

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 移除配方项
        /// </summary>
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

                RemoveChild(selectedBaseViewModel);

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

                ClearChilds();

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion


        /// <summary>
        /// 创建 配方项
        /// </summary>
        /// <param name="refRecordViewModel"></param>
        /// <returns></returns>
        private RecordViewModel CreateRecipeViewModel(RecordViewModel refRecordViewModel)
        {
            RecordViewModel recipeViewModel = null;
            try
            {
                if (refRecordViewModel != null)
                {
                    // The clone keeps the name, description and value references. Its name is then
                    // replaced with the prefix and one more than the highest number GetMaxNum
                    // reports.
                    recipeViewModel = (RecordViewModel)refRecordViewModel.Clone();
                    //名称不重复
                    string frontName = GetIOTagFrontName(refRecordViewModel.Name);
                    recipeViewModel.Name = GetNewName(frontName, GetMaxNum(frontName) + 1);
                }
                else
                {
                    recipeViewModel = new RecordViewModel(new Recipe.Record());
                    recipeViewModel.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);

                    // A blank record gets one null per element in the owner's element grid, e.g. 3
                    // elements give Values [null, null, null]. Parent must be a RecipeViewModel
                    // whose ElementsViewModel is set.
                    int cnt = (Parent as RecipeViewModel).ElementsViewModel.ChildViewModels.Count;
                    if (cnt > 0)
                    {
                        for (int i = 0; i < cnt; i++)
                        {
                            recipeViewModel.Values.Add(null);
                        }
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return recipeViewModel;
        }

        #region 模型加载、保存

        /// <summary>
        /// A null Model, left by a null recipe in the constructor, is logged and no rows load.
        /// </summary>
        public override void LoadModel()
        {
            if (Model == null)
            {
                Logger.Info($"Model is null");
                return;
            }

            //开始加载数据模型
            Recipe.Recipe recipe = Model as Recipe.Recipe;

            Import(recipe);

            IsModify = false;
        }

        /// <summary>
        /// Rows are cleared first, then one row is made per Record, each using that Record as its
        /// Model until the row saves. Model itself is not changed, and a null recipe throws.
        /// </summary>
        public void Import(Recipe.Recipe recipe)
        {
            ClearChilds();
            if (recipe.Records?.Count > 0)
            {
                foreach (var record in recipe.Records)
                {
                    AddChild(new RecordViewModel(record));
                }
            }
        }

        /// <summary>
        /// Each row swaps its Model for a new Record. The Recipe itself is not touched here, so its
        /// records change only when the owning RecipeViewModel collects the rows' models.
        /// </summary>
        public override void SaveModel()
        {
            if (Model == null)
            {
                Logger.Info($"Model is null");
                return;
            }
            if (ChildViewModels?.Count > 0)
            {
                foreach (var child in ChildViewModels)
                {
                    child.SaveModel();
                }
            }
            IsModify = false;
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
