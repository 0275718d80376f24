using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;

namespace ZALVIRIO.SCADA.Helper.ExcellHelper
{
    /// <summary>
    /// Reads and writes rows as the first sheet of an .xlsx file, one column per ColumnInfo with its
    /// DisplayName as header.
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
            error = string.Empty;
            try
            {
                using (var book = new XLWorkbook(fileName))
                {
                    var sheet = book.Worksheets.First();
                    var headers = sheet.Row(1).CellsUsed().ToDictionary(c => c.GetString().Trim(), c => c.Address.ColumnNumber);
                    var result = new List<T>();
                    int lastRow = sheet.LastRowUsed()?.RowNumber() ?? 1;
                    for (int row = 2; row <= lastRow; row++)
                    {
                        if (sheet.Row(row).IsEmpty())
                        {
                            continue;
                        }
                        var item = (T)Activator.CreateInstance(typeof(T), columnInfos.FirstOrDefault()?.ModelConstructParameters);
                        foreach (var column in columnInfos)
                        {
                            object value = null;
                            if (headers.TryGetValue(column.DisplayName, out int col))
                            {
                                string text = sheet.Cell(row, col).GetString();
                                value = string.IsNullOrEmpty(text) ? null : text;
                            }
                            if (column.Rule != null && !column.Rule.IsValidValue(value, out string message))
                            {
                                error = $"第{row}行[{column.DisplayName}]: {message}";
                                return null;
                            }
                            if (column.Converter != null)
                            {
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

        public static bool Export<T>(string fileName, IEnumerable<T> items, List<ColumnInfo> columnInfos, out string error)
        {
            error = string.Empty;
            try
            {
                using (var book = new XLWorkbook())
                {
                    var sheet = book.Worksheets.Add("Sheet1");
                    for (int col = 0; col < columnInfos.Count; col++)
                    {
                        sheet.Cell(1, col + 1).Value = columnInfos[col].DisplayName;
                    }
                    int row = 2;
                    foreach (var item in items)
                    {
                        for (int col = 0; col < columnInfos.Count; col++)
                        {
                            var property = item?.GetType().GetProperty(columnInfos[col].PropertyName, BindingFlags.Public | BindingFlags.Instance);
                            object value = property?.GetValue(item);
                            if (columnInfos[col].Converter != null)
                            {
                                value = columnInfos[col].Converter.Convert(value);
                            }
                            sheet.Cell(row, col + 1).Value = value == null || value == DBNull.Value ? string.Empty : value.ToString();
                        }
                        row++;
                    }
                    book.SaveAs(fileName);
                }
                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        private static void SetValue(object item, string propertyName, object value)
        {
            var property = item.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite || value == null)
            {
                return;
            }
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            if (type == typeof(object) || type.IsInstanceOfType(value))
            {
                property.SetValue(item, value);
            }
            else if (type.IsEnum)
            {
                property.SetValue(item, value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value));
            }
            else
            {
                property.SetValue(item, Convert.ChangeType(value, type));
            }
        }
    }
}
