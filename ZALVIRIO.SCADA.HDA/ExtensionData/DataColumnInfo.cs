/*
 * Column descriptions keyed by full name in DataInfos, which starts empty rather than null. Each
 * ColumnDataFormatter is a settable record with no logic of its own.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.HDA.ExtensionData
{
    /// <summary>
    /// 存储信息：按变量全名的可选列
    /// </summary>
    public class DataColumnInfo
    {
        public Dictionary<string, ColumnDataFormatter> DataInfos { get; set; } = new Dictionary<string, ColumnDataFormatter>();
    }

    /// <summary>
    /// 一列：变量全名、名称、数据类型名、是否模拟量、是否选中、是否为索引（标签）列
    /// </summary>
    public class ColumnDataFormatter
    {
        public string FullName { get; set; }

        public string Name { get; set; }

        public string DataType { get; set; }

        public bool IsAnlog { get; set; }

        public bool IsCheck { get; set; }

        public bool IsIndex { get; set; }

        public string Description { get; set; }
    }
}
