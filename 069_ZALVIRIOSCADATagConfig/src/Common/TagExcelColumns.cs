using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using DataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.TagConfig.Common
{
    /// <summary>
    /// 变量导入导出的Excel列：属性、表头、导入时的规则与转换。数据类型先于范围、范围先于初始值写入行。
    /// </summary>
    public static class TagExcelColumns
    {
        public static List<ColumnInfo> Create(object[] rowConstructParameters)
        {
            var dataType = new TagDataTypeRule();
            return new List<ColumnInfo>
            {
                new ColumnInfo("Name", "变量名") { Rule = new NameRule(), ModelConstructParameters = rowConstructParameters },
                ImportOrExportHelp.GetColumnInfo("DataType", "数据类型", dataType, dataType),
                ImportOrExportHelp.GetColumnInfo("MaxValue", "最大值"),
                ImportOrExportHelp.GetColumnInfo("MinValue", "最小值"),
                ImportOrExportHelp.GetColumnInfo("Digits", "小数位"),
                ImportOrExportHelp.GetColumnInfo("InitValue", "初始值"),
                ImportOrExportHelp.GetColumnInfo("IsSaveInitValue", "保存初始值", null, new BoolConvert()),
                ImportOrExportHelp.GetColumnInfo("ExtendedDomain", "扩展域"),
                ImportOrExportHelp.GetColumnInfo("Unit", "单位"),
                ImportOrExportHelp.GetColumnInfo("Description", "描述")
            };
        }
    }

    /// <summary>
    /// 数据类型列：单元格为类型名（如 Int32），须是能建成变量的类型；读回为 DataType 的数值
    /// </summary>
    public class TagDataTypeRule : IRule, IExcelConverter
    {
        private static readonly DataType[] TagTypes =
        {
            DataType.Bool, DataType.Int64, DataType.UInt64, DataType.Double, DataType.String, DataType.SByte, DataType.Byte,
            DataType.Int16, DataType.UInt16, DataType.Int32, DataType.UInt32, DataType.Float, DataType.DateTime, DataType.Dynamic
        };

        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (string.IsNullOrWhiteSpace(value?.ToString()))
            {
                outMsg = "数据类型值为空";
                return false;
            }
            if (ConvertBack(value) == null)
            {
                outMsg = "数据类型的值非法：" + value;
                return false;
            }
            return true;
        }

        public object Convert(object value)
        {
            return value is int dataType ? EnumHelper.ToDescription((DataType)dataType) : value?.ToString();
        }

        public object ConvertBack(object value)
        {
            string text = value?.ToString().Trim();
            if (string.IsNullOrEmpty(text) || int.TryParse(text, out _) || !Enum.TryParse(text, out DataType dataType) || !TagTypes.Contains(dataType))
            {
                return null;
            }
            return (int)dataType;
        }
    }
}
