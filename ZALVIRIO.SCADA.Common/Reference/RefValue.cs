/*
 * One reference found inside a reference property: the path it names, plus its row and column
 * position when it sits in a table.
 */
namespace ZALVIRIO.SCADA.Common.Reference
{
    /// <summary>
    /// 引用属性中的一处引用；表格内的引用带行列位置
    /// </summary>
    public class RefValue
    {
        public RefProperty RefProperty { get; set; }

        /// <summary>
        /// 引用的对象路径
        /// </summary>
        public string Value { get; set; }

        public string RowValue { get; set; }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}
