/*
 * Holds one recipe as a grid row: Name and Description, plus an element grid and a record grid
 * that LoadModel builds from the same Recipe model. SaveModel writes the name and description
 * back, clears the recipe, and re-adds every element and record model after each child grid has
 * saved. Clone builds a new Recipe in a similar way, from copies. Renaming the row also renames
 * the tree node that carries the old name under the recipe group. Export writes the recipe and its
 * grids as CSV, and Import reads a file into a new, separate Recipe through RecipeHelper.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Recipe.Helper;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.IO;
using System.Text;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方
    /// </summary>
    public class RecipeViewModel : BaseCustomDataGridRow, ICloneable
    {
        private string _description;
        #region 属性

        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TextColumn, "名称", nameof(Name))]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                if (this.Name != value)
                {
                    // The old name is kept so the matching tree node can still be found after
                    // base.Name changes.
                    string saveName = this.Name;
                    base.Name = value;

                    // Tree nodes follow only a rename between two non-empty names; setting a name
                    // from or to null or empty leaves the tree alone.
                    if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(saveName))
                    {
                        // This row's Parent is the RecipesViewModel grid, whose Parent is the
                        // group tree node; the first node there with the old name takes the new
                        // one, e.g. renaming Recipe2 to Mix renames node Recipe2.
                        TreeNodeRecipeGroupViewModel treeNodeRecipeGroupViewModel = this.Parent?.Parent as TreeNodeRecipeGroupViewModel;
                        if (treeNodeRecipeGroupViewModel != null)
                        {
                            foreach (var item in treeNodeRecipeGroupViewModel.ChildViewModels)
                            {
                                if (item.Name == saveName)
                                {
                                    item.Name = value;
                                    break;
                                }
                            }
                        }

                    }
                    OnPropertyChanged(nameof(this.Name));
                }
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextColumn, "描述", nameof(Description), MinWidth = 200)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 参数列表
        /// </summary>
        public ElementsViewModel ElementsViewModel { get; set; }

        public RecordsViewModel RecordsViewModel { get; set; }

        #endregion

        #region 构造函数

        /// <summary>
        /// With a null recipe, LoadModel is not run: Model stays unset and ElementsViewModel and
        /// RecordsViewModel stay null.
        /// </summary>
        public RecipeViewModel(Recipe.Recipe recipe) : base()
        {
            if (recipe == null)
            {
                Common.Log.Logger.Info($"recipe is null");
                return;
            }

            Model = recipe;
            LoadModel();
        }
        #endregion

        #region ICloneable 成员

        /// <summary>
        /// A name passes only when the base check accepts it and the parent RecipesViewModel, when
        /// there is one, finds it neither among its rows nor in the tree.
        /// </summary>
        protected override bool CheckNameValid(string name)
        {
            if (!base.CheckNameValid(name))
            {
                return false;
            }

            RecipesViewModel recipesViewModel = this.Parent as RecipesViewModel;
            if (recipesViewModel != null && recipesViewModel.CheckExistSameName(name))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The child models are saved first, so the clone takes their current values. The Element
        /// and Record objects are copied, so the clone shares none of them with this recipe.
        /// </summary>
        public object Clone()
        {
            Recipe.Recipe recipe = new Recipe.Recipe()
            {
                Name = this.Name,
                Description = this.Description
            };
            ElementsViewModel.SaveModel();
            if (ElementsViewModel.ChildViewModels.Count > 0)
            {
                foreach (var child in ElementsViewModel.ChildViewModels)
                {
                    Recipe.Element element = child.Model as Recipe.Element;
                    recipe.AddRecipeElement(new Recipe.Element { Name = element.Name, Description = element.Description, DataType = element.DataType, LinkTagFullName = element.LinkTagFullName });
                }
            }

            RecordsViewModel.SaveModel();
            if (RecordsViewModel.ChildViewModels.Count > 0)
            {
                foreach (RecordViewModel child in RecordsViewModel.ChildViewModels)
                {
                    Recipe.Record recordForViewModel = child.Model as Recipe.Record;
                    // The copied record takes a fresh array of the row's Values, because the row's
                    // Record after SaveModel has only a name and a description.
                    recipe.AddRecipeRecord(new Recipe.Record { Name = recordForViewModel.Name, Description = recordForViewModel.Description, Values = child.Values.ToArray() });
                    // The row's own Record, new after its SaveModel, gets the values as well.
                    recordForViewModel.Values = child.Values.ToArray();
                }
            }

            return recipe;
        }
        #endregion

        #region 模型加载、保存

        /// <summary>
        /// A null Model is replaced by an empty Recipe. Name and Description go through their
        /// setters, which can set IsModify, so IsModify is reset last.
        /// </summary>
        public override void LoadModel()
        {
            //数据异常返回
            if (Model == null)
            {
                Model = new Recipe.Recipe();
            }

            //开始加载数据模型
            Recipe.Recipe recipe = Model as Recipe.Recipe;
            Name = recipe.Name;
            Description = recipe.Description;

            // Both grids get this row as Parent; RecordsViewModel reads ElementsViewModel through
            // it to size a blank record's Values to the element count.
            ElementsViewModel = new ElementsViewModel(this, recipe);
            RecordsViewModel = new RecordsViewModel(this, recipe);

            IsModify = false;
        }

        public override void SaveModel()
        {
            if (Model == null)
            {
                Model = new Recipe.Recipe();
            }
            Recipe.Recipe recipe = Model as Recipe.Recipe;
            recipe.Name = Name;
            recipe.Description = Description;
            recipe.ClearRecipe();

            // Each grid saves before its rows' models are read; for records, that save replaces
            // each row's Model with a new Record.
            ElementsViewModel.SaveModel();
            if (ElementsViewModel.ChildViewModels.Count > 0)
            {
                foreach (var child in ElementsViewModel.ChildViewModels)
                {
                    recipe.AddRecipeElement(child.Model as Recipe.Element);
                }
            }

            RecordsViewModel.SaveModel();
            if (RecordsViewModel.ChildViewModels.Count > 0)
            {
                foreach (RecordViewModel child in RecordsViewModel.ChildViewModels)
                {
                    // child.Model is the new Record the row made in its SaveModel; the row's
                    // Values are copied into it as an array.
                    Recipe.Record record = child.Model as Recipe.Record;
                    recipe.AddRecipeRecord(record);
                    record.Values = child.Values.ToArray();
                }
            }
            IsModify = false;
        }

        /// <summary>
        /// The ?. guards cover a row built from a null recipe, which has no child grids.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ElementsViewModel?.Dispose();
            RecordsViewModel?.Dispose();
        }

        #endregion

        #region csv导入/导出

        /// <summary>
        /// File.WriteAllText replaces any existing file, and I/O errors pass to the caller.
        /// </summary>
        internal void Export(string fileName)
        {
            string csvContent = GetRecipeCSV();
            File.WriteAllText(fileName, csvContent, Encoding.UTF8);
        }

        /// <summary>
        /// Example with records R1 and R2 and one element E1 linked to tag T: the lines are
        /// 'FullName,desc', 'ElementName,ElementType,LinkTag,Description,R1,R2', then ',,,,d1,d2'
        /// with the record descriptions, then 'E1,type,T,desc' followed by E1's values.
        /// </summary>
        private string GetRecipeCSV()
        {
            StringBuilder strCSV = new StringBuilder();

            // Descriptions and values holding a comma, quote or line break are written in double
            // quotes, so they keep their columns; names cannot hold those characters.
            strCSV.AppendLine($"{this.FullName},{RecipeHelper.CsvField(this.Description)}");

            System.Collections.Generic.List<string> colNames = new System.Collections.Generic.List<string>();

            System.Collections.Generic.List<string> recordNames = new System.Collections.Generic.List<string>();

            foreach (RecordViewModel recordViewModel in this.RecordsViewModel.ChildViewModels)
            {
                colNames.Add(recordViewModel.Name);
                recordNames.Add(RecipeHelper.CsvField(recordViewModel.Description));
            }

            string recordsCSVTitle = string.Join(",", colNames);
            string recordsCSVRows = string.Join(",", recordNames);

            // With no records the header keeps its four element columns, and the second line ',,,'
            // is four empty fields, so both lines have the same width.
            if (!string.IsNullOrEmpty(recordsCSVTitle))
            {
                strCSV.AppendLine($"ElementName,ElementType,LinkTag,Description,{recordsCSVTitle}");
                strCSV.AppendLine($",,,,{recordsCSVRows}");
            }
            else
            {
                strCSV.AppendLine("ElementName,ElementType,LinkTag,Description");
                strCSV.AppendLine($",,,");
            }

            foreach (ElementViewModel elementViewModel in this.ElementsViewModel.ChildViewModels)
            {
                object[] values = elementViewModel.GetValues();
                if (values == null || values.Length == 0)
                {
                    strCSV.AppendLine($"{elementViewModel.Name},{elementViewModel.DataType.ToString()},{elementViewModel.LinkTagFullName},{RecipeHelper.CsvField(elementViewModel.Description)}");
                }
                else
                {
                    // Each value goes through CsvField, as the descriptions do; element names,
                    // types and tags are written as they are.
                    strCSV.AppendLine($"{elementViewModel.Name},{elementViewModel.DataType.ToString()},{elementViewModel.LinkTagFullName},{RecipeHelper.CsvField(elementViewModel.Description)},{string.Join(",", Array.ConvertAll(values, RecipeHelper.CsvField))}");
                }
            }

            return strCSV.ToString();

        }

        /// <summary>
        /// Only a new Recipe is filled; this row and its grids stay unchanged. A false result from
        /// RecipeHelper.ImportRecipe becomes a general Exception.
        /// </summary>
        internal Recipe.Recipe Import(string fileName)
        {
            Recipe.Recipe recipe = new Recipe.Recipe();

            if (!RecipeHelper.ImportRecipe(recipe, fileName))
            {
                throw new Exception("导入文件出错");
            }

            return recipe;
        }

        #endregion

    }
}
