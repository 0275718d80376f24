/*
 * Converts recipes to and from the CSV layout of the configuration view's export, and compares
 * recipe values. ReadRecipe splits the text with ReadCsv and clears the recipe. It then adds one
 * record per header column from the fifth on, and one element per row from the fourth, writing
 * each cell into that record's Values at the element's index. WriteRecipe emits the same layout
 * through CsvField, so its text reads back. Compare is the scalar rule, and the array overload
 * applies it item by item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using System.Text;

namespace ZALVIRIO.SCADA.Recipe.Helper
{
    /// <summary>
    /// 配方值比较
    /// </summary>
    public static class RecipeHelper
    {
        /// <summary>
        /// 两个值都能读成数字时按数值比较（"10" 与 10.0 相等），否则按文本比较；两个都为null时相等
        /// </summary>
        public static bool Compare(object src, object des)
        {
            // A single null never equals anything, including an empty string.
            if (src == null || des == null)
            {
                return src == null && des == null;
            }
            // Invariant formatting gives both sides the same decimal point, so 10.0 becomes "10"
            // and matches the string "10".
            string s = Convert.ToString(src, CultureInfo.InvariantCulture);
            string d = Convert.ToString(des, CultureInfo.InvariantCulture);
            // Both sides must parse. NumberStyles.Float also accepts exponents, so "1e1" equals
            // 10.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double sv)
                && double.TryParse(d, NumberStyles.Float, CultureInfo.InvariantCulture, out double dv))
            {
                return sv == dv;
            }
            return s == d;
        }

        /// <summary>
        /// 长度相同且逐项相等
        /// </summary>
        public static bool Compare(object[] src, object[] des)
        {
            if (src == null || des == null)
            {
                return src == null && des == null;
            }
            // Arrays of different lengths are unequal before any item is examined.
            if (src.Length != des.Length)
            {
                return false;
            }
            for (int i = 0; i < src.Length; i++)
            {
                // Uses the scalar overload, so a numeric string in one array matches a number in
                // the other.
                if (!Compare(src[i], des[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 从配置界面导出的 CSV 文件读入配方：第一行"配方全名,描述"，第二行表头（第5列起为记录名），
        /// 第三行第5列起为记录描述，其后每行一个成分"名称,类型,关联变量,描述,各记录的值"。
        /// 空值为null，值按成分类型转换（不能转换时保留原文）。文件读不出或格式不符时返回false。
        /// </summary>
        public static bool ImportRecipe(Recipe recipe, string fileName)
        {
            try
            {
                // Read errors such as a missing file end up in the catch below and become false.
                return ReadRecipe(recipe, File.ReadAllText(fileName));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 从 CSV 文本读入配方（格式同 ImportRecipe）
        /// </summary>
        public static bool ReadRecipe(Recipe recipe, string content)
        {
            try
            {
                var lines = ReadCsv(content);
                // Four header columns with no record names is valid and yields a recipe without
                // records.
                if (lines.Count < 3 || lines[1].Length < 4)
                {
                    return false;
                }
                recipe.ClearRecipe();
                // Keeps only the last dot-separated segment, so "Recipes.Line1.Mix" becomes "Mix".
                recipe.Name = lines[0][0].Split('.').Last();
                recipe.Description = lines[0].Length > 1 ? lines[0][1] : null;
                // A header of 6 columns gives 2 records.
                int recordCount = lines[1].Length - 4;
                for (int r = 0; r < recordCount; r++)
                {
                    // Records are created before elements, and Values is sized to the element row
                    // count. The element loop then fills Records[r] by position, which relies on
                    // ClearRecipe having emptied the records.
                    recipe.AddRecipeRecord(new Record
                    {
                        Name = lines[1][4 + r],
                        Description = lines[2].Length > 4 + r ? lines[2][4 + r] : null,
                        Values = new object[lines.Count - 3]
                    });
                }
                for (int i = 3; i < lines.Count; i++)
                {
                    var cells = lines[i];
                    // The type cell must be a name Type.GetType resolves, such as "System.Double"
                    // as WriteRecipe writes it. Any other name stops the import.
                    var type = Type.GetType(cells[1]);
                    if (type == null)
                    {
                        return false;
                    }
                    recipe.AddRecipeElement(new Element
                    {
                        Name = cells[0],
                        DataType = type,
                        LinkTagFullName = cells.Length > 2 && cells[2].Length > 0 ? cells[2] : null,
                        Description = cells.Length > 3 ? cells[3] : null
                    });
                    for (int r = 0; r < recordCount; r++)
                    {
                        // A short row or an empty cell gives a null value.
                        string text = cells.Length > 4 + r && cells[4 + r].Length > 0 ? cells[4 + r] : null;
                        object value;
                        // If TryConvert fails, the raw text is stored instead.
                        recipe.Records[r].Values[i - 3] = RecipeCommand.TryConvert(text, type, out value) ? value : text;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// CSV 文本分成行与字段：双引号括起的字段中的逗号、换行照原样保留，"" 读作一个引号；空行略过
        /// </summary>
        private static List<string[]> ReadCsv(string content)
        {
            var rows = new List<string[]>();
            // TrimWhiteSpace is off, so spaces around values survive the round trip.
            using (var parser = new TextFieldParser(new StringReader(content)) { HasFieldsEnclosedInQuotes = true, TrimWhiteSpace = false })
            {
                parser.SetDelimiters(",");
                while (!parser.EndOfData)
                {
                    rows.Add(parser.ReadFields());
                }
            }
            return rows;
        }

        /// <summary>
        /// 值写成 CSV 字段：含逗号、引号或换行时加双引号，其中的引号写两次
        /// </summary>
        public static string CsvField(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            // For example, a"b is written as "a""b".
            return text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 配方写成 CSV 文本，格式与配置界面导出的相同（ImportRecipe 可读回）
        /// </summary>
        public static string WriteRecipe(Recipe recipe)
        {
            var csv = new StringBuilder();
            csv.AppendLine(recipe.FullName + "," + CsvField(recipe.Description));
            var records = recipe.Records.ToList();
            csv.AppendLine(string.Join(",", new[] { "ElementName", "ElementType", "LinkTag", "Description" }.Concat(records.Select(r => r.Name))));
            // Four empty cells align the record descriptions under the record-name columns.
            csv.AppendLine(string.Join(",", new[] { "", "", "", "" }.Concat(records.Select(r => CsvField(r.Description)))));
            for (int i = 0; i < recipe.Elements.Count; i++)
            {
                var element = recipe.Elements[i];
                // A record without a value at this index writes an empty cell, which ReadRecipe
                // reads back as null.
                var values = records.Select(r => r.Values != null && r.Values.Length > i ? CsvField(r.Values[i]) : "");
                csv.AppendLine(string.Join(",", new[] { element.Name, element.DataType?.ToString(), element.LinkTagFullName, CsvField(element.Description) }.Concat(values)));
            }
            return csv.ToString();
        }
    }
}
