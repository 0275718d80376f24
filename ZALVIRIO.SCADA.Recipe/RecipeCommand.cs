/*
 * Serves recipe commands by full recipe name and record name. Each lookup goes through FindRecipe,
 * which searches every recipe under the server's root group. Commands that change records lock the
 * server object, convert incoming values to each element's DataType through ConvertValues and
 * TryConvert, and then save the module file. LoadToTag and UpdateValueFromTag move values between
 * a record and the tags linked to its elements, matching elements to values by index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Attributes;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.Recipe.Helper;

namespace ZALVIRIO.SCADA.Recipe
{
    /// <summary>
    /// 配方模块的命令对象：EAP、HMI 与脚本按配方全名和记录名读写记录，并在记录与关联变量之间传值。
    /// 改动记录的命令随即保存模块文件。
    /// </summary>
    public class RecipeCommand : BaseObject, IBaseCommand
    {
        private readonly RecipeServer _server;

        public RecipeCommand(RecipeServer server)
        {
            _server = server;
            Name = "RecipeCommand";
        }

        [Script(VisibleLevel.Operator, "全部配方的全名", "返回：配方全名列表（List<string>）")]
        [API]
        public List<string> GetRecipeNames()
        {
            // Names come in AllRecipes order: a group's own recipes first, then those of each
            // sub-group in turn.
            return _server.RootGroup.AllRecipes().Select(r => r.FullName).ToList();
        }

        [Script(VisibleLevel.Operator, "配方成分名称（按顺序）", "recipeFullName：配方全名", "返回：成分名称（string[]），配方不存在时为null")]
        [API]
        public string[] GetElements(string recipeFullName)
        {
            return FindRecipe(recipeFullName)?.Elements.Select(e => e.Name).ToArray();
        }

        [Script(VisibleLevel.Operator, "配方记录的值（按成分顺序）", "recipeFullName：配方全名，recordName：记录名", "返回：值（object[]），记录不存在时为null")]
        [API]
        public object[] GetRecordValues(string recipeFullName, string recordName)
        {
            // The record's own array is returned, so changing its items changes the record in
            // memory without saving it.
            return FindRecipe(recipeFullName)?.Records[recordName]?.Values;
        }

        [Script(VisibleLevel.Operator, "新增配方记录", "recipeFullName：配方全名，recordName：记录名，values：按成分顺序的值（为null时全空），description：描述", "返回：是否成功（bool）；同名记录已存在或值与成分不符时失败")]
        [API]
        public bool AddRecord(string recipeFullName, string recordName, List<object> values, string description)
        {
            // Locking on the server makes the check-then-add sequences of the editing commands run
            // one at a time.
            lock (_server)
            {
                var recipe = FindRecipe(recipeFullName);
                // A non-null lookup means the name is already in use, so a duplicate record name
                // fails instead of adding a second record.
                if (recipe == null || string.IsNullOrEmpty(recordName) || recipe.Records[recordName] != null)
                {
                    return false;
                }
                // With no values the record gets one null slot per element; given values must
                // match the element count and types. For example, with three double elements, [1,
                // "2.5", null] becomes [1.0, 2.5, null].
                var converted = values == null ? new object[recipe.Elements.Count] : ConvertValues(recipe, values);
                if (converted == null)
                {
                    return false;
                }
                recipe.AddRecipeRecord(new Record { Name = recordName, Description = description, Values = converted });
                return _server.Save();
            }
        }

        [Script(VisibleLevel.Operator, "删除配方记录", "recipeFullName：配方全名，recordName：记录名", "返回：是否成功（bool）")]
        [API]
        public bool RemoveRecord(string recipeFullName, string recordName)
        {
            lock (_server)
            {
                var recipe = FindRecipe(recipeFullName);
                var record = recipe?.Records[recordName];
                if (record == null)
                {
                    return false;
                }
                recipe.Records.Remove(record);
                return _server.Save();
            }
        }

        [Script(VisibleLevel.Operator, "修改配方记录的值", "recipeFullName：配方全名，recordName：记录名，values：按成分顺序的值", "返回：是否成功（bool）；值的个数与成分不同或值不能转为成分类型时失败")]
        [API]
        public bool SetRecordValues(string recipeFullName, string recordName, List<object> values)
        {
            lock (_server)
            {
                var recipe = FindRecipe(recipeFullName);
                var record = recipe?.Records[recordName];
                // A missing record or a null value list both fall into the same false result as a
                // failed conversion.
                var converted = record == null || values == null ? null : ConvertValues(recipe, values);
                if (converted == null)
                {
                    return false;
                }
                record.Values = converted;
                return _server.Save();
            }
        }

        [Script(VisibleLevel.Operator, "配方记录下载到变量：每个成分的值写入其关联变量", "recipeFullName：配方全名，recordName：记录名", "返回：是否全部写入（bool）")]
        [API]
        public bool LoadToTag(string recipeFullName, string recordName)
        {
            // This command takes no lock, and it reads the record but never changes it.
            var recipe = FindRecipe(recipeFullName);
            var record = recipe?.Records[recordName];
            if (record == null)
            {
                Logger.Warn("配方 " + recipeFullName + " 记录 " + recordName + " 不存在");
                return false;
            }
            bool result = true;
            // A record with no values array behaves like an empty one, so every element is skipped
            // and the result stays true.
            var values = record.Values ?? new object[0];
            for (int i = 0; i < recipe.Elements.Count; i++)
            {
                var element = recipe.Elements[i];
                // An element without a linked tag, or without a value in this record, is skipped.
                if (string.IsNullOrEmpty(element.LinkTagFullName) || i >= values.Length || values[i] == null)
                {
                    continue;
                }
                var tag = FindTag(element.LinkTagFullName);
                object value;
                // A missing tag or a failed conversion is logged and marks the result false, but
                // the remaining elements are still written. For example, with three linked
                // elements where only the second tag is missing, the first and third tags are
                // written and the method returns false.
                if (tag == null || !TryConvert(values[i], element.DataType, out value))
                {
                    Logger.Warn("配方 " + recipeFullName + " 成分 " + element.Name + " 写入变量 " + element.LinkTagFullName + " 失败");
                    result = false;
                    continue;
                }
                tag.Value = value;
            }
            return result;
        }

        [Script(VisibleLevel.Operator, "由变量更新配方记录：每个成分取其关联变量的当前值", "recipeFullName：配方全名，recordName：记录名", "返回：是否全部取到（bool）")]
        [API]
        public bool UpdateValueFromTag(string recipeFullName, string recordName)
        {
            lock (_server)
            {
                var recipe = FindRecipe(recipeFullName);
                var record = recipe?.Records[recordName];
                if (record == null)
                {
                    Logger.Warn("配方 " + recipeFullName + " 记录 " + recordName + " 不存在");
                    return false;
                }
                bool result = true;
                var values = record.Values ?? new object[0];
                // A record with fewer values than elements is padded with nulls. For example, two
                // values and three elements give a three-slot array whose last slot is then filled
                // from its tag. A longer array keeps its extra values.
                if (values.Length < recipe.Elements.Count)
                {
                    Array.Resize(ref values, recipe.Elements.Count);
                }
                for (int i = 0; i < recipe.Elements.Count; i++)
                {
                    var element = recipe.Elements[i];
                    // Unlinked elements keep whatever value the record already had, or null in a
                    // padded slot.
                    if (string.IsNullOrEmpty(element.LinkTagFullName))
                    {
                        continue;
                    }
                    var tag = FindTag(element.LinkTagFullName);
                    if (tag == null)
                    {
                        Logger.Warn("配方 " + recipeFullName + " 成分 " + element.Name + " 的变量 " + element.LinkTagFullName + " 不存在");
                        result = false;
                        continue;
                    }
                    // The tag value is stored as it is, without converting it to the element's
                    // DataType.
                    values[i] = tag.Value;
                }
                record.Values = values;
                // The save result does not affect the return value, which only reports whether
                // every linked tag was found.
                _server.Save();
                return result;
            }
        }

        [Script(VisibleLevel.Operator, "导入配方：CSV 文本（格式同配置界面导出）第一行的配方全名指明替换哪个配方的成分与记录", "content：CSV 文本", "返回：是否成功（bool）；配方不存在或格式不符时失败")]
        [API]
        public bool ImportRecipeFromHMI(string content)
        {
            var imported = new Recipe();
            // Parsing into a separate Recipe means a malformed text fails before the live recipe
            // is touched.
            if (string.IsNullOrEmpty(content) || !RecipeHelper.ReadRecipe(imported, content))
            {
                return false;
            }
            lock (_server)
            {
                // The target name is the text before the first comma or line break. For example,
                // "Recipe.G1.R1,..." selects "Recipe.G1.R1".
                var recipe = FindRecipe(content.Split(',', '\r', '\n')[0]);
                if (recipe == null)
                {
                    return false;
                }
                recipe.Description = imported.Description;
                // The target keeps its identity and place in the tree, while its description,
                // elements and records are replaced by the parsed ones, which are added as the
                // same instances.
                recipe.ClearRecipe();
                foreach (var element in imported.Elements.ToList())
                {
                    recipe.AddRecipeElement(element);
                }
                foreach (var record in imported.Records.ToList())
                {
                    recipe.AddRecipeRecord(record);
                }
                return _server.Save();
            }
        }

        [Script(VisibleLevel.Operator, "导出配方为 CSV 文本（格式同配置界面导出）", "recipeFullName：配方全名", "返回：CSV 文本（string），配方不存在时为null")]
        [API]
        public string ExportRecipeToHMI(string recipeFullName)
        {
            var recipe = FindRecipe(recipeFullName);
            return recipe == null ? null : RecipeHelper.WriteRecipe(recipe);
        }

        private Recipe FindRecipe(string recipeFullName)
        {
            // A linear scan over all recipes; the first one with an equal full name wins, and null
            // comes back when none matches.
            return _server.RootGroup.AllRecipes().FirstOrDefault(r => r.FullName == recipeFullName);
        }

        private static ITag FindTag(string fullName)
        {
            IBaseObject obj = null;
            // Null results from a missing project, an unknown name, or an object that is not an
            // ITag.
            ServerHostManager.GetServerHost().Project?.Objects.TryGetValue(fullName, out obj);
            return obj as ITag;
        }

        /// <summary>
        /// The values converted to their elements' types; null when the count differs from the
        /// elements or a value does not convert.
        /// </summary>
        private static object[] ConvertValues(Recipe recipe, List<object> values)
        {
            // The count must match exactly, so values cannot be positioned by a partial list.
            if (values.Count != recipe.Elements.Count)
            {
                return null;
            }
            var result = new object[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // The first value that fails ends the conversion, so either every value is
                // converted or none is.
                if (!TryConvert(values[i], recipe.Elements[i].DataType, out result[i]))
                {
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// Null stays null; other values are converted with the invariant culture.
        /// </summary>
        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                return true;
            }
            try
            {
                // A null type passes the value through unchanged. Otherwise Convert.ChangeType
                // does the work: "2.5" to double gives 2.5, while "abc" to double or 300 to byte
                // throws and so yields false.
                result = type == null ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
