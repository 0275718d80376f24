/*
 * Moves lists of objects to and from the first sheet of an Excel workbook through NPOI. A .xls
 * extension selects the old binary format; anything else selects the XML format. Import maps the
 * header text in row 0 to column indexes. For each later non-blank row, it creates a T, checks
 * each ColumnInfo's Rule, applies its Converter's ConvertBack and writes the value into the named
 * property through SetValue. Export writes a header row of DisplayNames in ColumnInfo order, then
 * one row of text per item, passing each property value through Converter.Convert. Both methods
 * report failure through the error out parameter instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace ZALVIRIO.SCADA.Helper.ExcellHelper
{
    /// <summary>
    /// Reads and writes rows as the first sheet of an .xls (Excel 97-2003) or .xlsx file, as its
    /// extension says, one column per ColumnInfo with its DisplayName as header.
    /// </summary>
    public static class ImportAndExportHelper
    {
        /// <summary>
        /// One row object per sheet row, built with the first column's ModelConstructParameters.
        /// Columns are found by header; a cell that fails its column's rule stops the import with
        /// the row and column in error, and gives null.
        /// </summary>
        public static List<T> Import<T>(string fileName, List<ColumnInfo> columnInfos, out string error)
        {
            // error stays empty on success. Any exception below, from opening the file to a failed
            // type conversion in SetValue, is caught and returned as its message with a null
            // result.
            error = string.Empty;
            try
            {
                using (var stream = File.OpenRead(fileName))
                using (IWorkbook book = IsXls(fileName) ? new HSSFWorkbook(stream) : new XSSFWorkbook(stream))
                {
                    var sheet = book.GetSheetAt(0);
                    // Cells are read as the text Excel would display. Formula cells give their
                    // last cached result and are not evaluated here.
                    var formatter = new DataFormatter { UseCachedValuesForFormulaCells = true };
                    Func<ICell, string> text = c => formatter.FormatCellValue(c);
                    // Maps trimmed header text to its column index and skips blank headers. A
                    // missing header row gives an empty map. Two headers with the same text make
                    // ToDictionary throw, which ends the import through the catch.
                    var headers = (sheet.GetRow(0)?.Cells ?? new List<ICell>()).Where(c => text(c).Trim() != string.Empty).ToDictionary(c => text(c).Trim(), c => c.ColumnIndex);
                    var result = new List<T>();
                    // row is the 1-based row number Excel shows, and it is also used in the error
                    // text. Sheet row row - 1 is what gets read. For example, LastRowNum 3 reads
                    // sheet rows 1 to 3, reported as rows 2 to 4.
                    for (int row = 2; row <= sheet.LastRowNum + 1; row++)
                    {
                        // Missing rows, and rows whose every cell shows empty text, are skipped,
                        // so blank lines inside the sheet create no items. A cell holding only
                        // spaces still counts as content.
                        if (sheet.GetRow(row - 1)?.Cells.All(c => text(c) == string.Empty) ?? true)
                        {
                            continue;
                        }
                        // Every item is built with the first ColumnInfo's
                        // ModelConstructParameters, so T needs a constructor matching them. An
                        // empty columnInfos passes null, which selects the parameterless
                        // constructor.
                        var item = (T)Activator.CreateInstance(typeof(T), columnInfos.FirstOrDefault()?.ModelConstructParameters);
                        foreach (var column in columnInfos)
                        {
                            object value = null;
                            // A column whose DisplayName matches no header keeps value null. Its
                            // Rule still runs on that null and can reject the row.
                            if (headers.TryGetValue(column.DisplayName, out int col))
                            {
                                string cell = text(sheet.GetRow(row - 1).GetCell(col));
                                // Empty cell text becomes null rather than an empty string, so
                                // Rules, Converters and SetValue all see a blank cell as null.
                                value = string.IsNullOrEmpty(cell) ? null : cell;
                            }
                            if (column.Rule != null && !column.Rule.IsValidValue(value, out string message))
                            {
                                // The message names the 1-based Excel row and the column's
                                // DisplayName. The items already built are dropped, not returned.
                                error = $"第{row}行[{column.DisplayName}]: {message}";
                                return null;
                            }
                            if (column.Converter != null)
                            {
                                // ConvertBack runs after validation, so the Rule always sees the
                                // raw cell text rather than the converted value.
                                value = column.Converter.ConvertBack(value);
                            }
                            SetValue(item, column.PropertyName, value);
                        }
                        result.Add(item);
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds the whole workbook in memory and opens the target file only at the end, so a
        /// failure before that point leaves an existing file untouched. Returns false with error
        /// set when anything throws.
        /// </summary>
        public static bool Export<T>(string fileName, IEnumerable<T> items, List<ColumnInfo> columnInfos, out string error)
        {
            error = string.Empty;
            try
            {
                using (IWorkbook book = IsXls(fileName) ? new HSSFWorkbook() : new XSSFWorkbook())
                {
                    var sheet = book.CreateSheet("Sheet1");
                    var header = sheet.CreateRow(0);
                    for (int col = 0; col < columnInfos.Count; col++)
                    {
                        header.CreateCell(col).SetCellValue(columnInfos[col].DisplayName);
                    }
                    // Data starts at sheet row 1, directly under the header, which is where Import
                    // starts reading.
                    int row = 1;
                    foreach (var item in items)
                    {
                        var cells = sheet.CreateRow(row);
                        for (int col = 0; col < columnInfos.Count; col++)
                        {
                            // The property is looked up on each item's runtime type, so derived
                            // types expose their own public properties. A null item or an unknown
                            // property name gives a null value and an empty cell.
                            var property = item?.GetType().GetProperty(columnInfos[col].PropertyName, BindingFlags.Public | BindingFlags.Instance);
                            object value = property?.GetValue(item);
                            if (columnInfos[col].Converter != null)
                            {
                                value = columnInfos[col].Converter.Convert(value);
                            }
                            // Every value is written as its ToString text, so numbers and dates
                            // arrive in Excel as strings. Null and DBNull become empty cells.
                            cells.CreateCell(col).SetCellValue(value == null || value == DBNull.Value ? string.Empty : value.ToString());
                        }
                        row++;
                    }
                    // Creates the folder of the target file first, so a path into a directory that
                    // does not exist yet still works.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
                    using (var stream = File.Create(fileName))
                    {
                        book.Write(stream);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Only a .xls extension, in any letter case, selects the binary HSSF format. Every other
        /// extension, or none at all, is treated as .xlsx.
        /// </summary>
        private static bool IsXls(string fileName)
        {
            return string.Equals(Path.GetExtension(fileName), ".xls", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes value into a public instance property, converting it to the property's type. A
        /// missing or read-only property, or a null value, leaves the property as the constructor
        /// set it.
        /// </summary>
        private static void SetValue(object item, string propertyName, object value)
        {
            var property = item.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite || value == null)
            {
                return;
            }
            // Nullable properties are converted to their underlying type; for example, an int?
            // property receives an int parsed from the cell text.
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(object) || type.IsInstanceOfType(value))
            {
                property.SetValue(item, value);
            }
            else if (type.IsEnum)
            {
                // Text is parsed by enum name or by numeric text, case-sensitively, e.g. "Running"
                // or "2". Non-string values go through Enum.ToObject.
                property.SetValue(item, value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value));
            }
            else
            {
                // All other types go through Convert.ChangeType with the current culture, so "3.5"
                // becomes a double. Unparsable text throws, and Import reports that as its error.
                property.SetValue(item, Convert.ChangeType(value, type));
            }
        }
    }
}
