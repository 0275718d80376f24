/*
 * Reports the tag reference held by a property. When the property's text starts with "IO." or
 * "Tag." (case-sensitive), it returns one entry at row 1, column 1 carrying that text. Otherwise
 * it returns an empty list, which is also what a null value gives, because it converts to an empty
 * string.
 */
namespace ZALVIRIO.SCADA.DataCheck.Helper
{
    using System;
    using System.Collections.Generic;

    using ZALVIRIO.SCADA.Common.Reference;

    /// <summary>
    /// 标签名引用转换
    /// </summary>
    public class DataCheckRefConverter : IRefPropertyConvert
    {
        public List<RefValue> GetRefValues(RefProperty refProperty)
        {
            List<RefValue> refValueList = new List<RefValue>();

            string tagPath = Convert.ToString(refProperty.Value);
            if (tagPath.StartsWith("IO.") || tagPath.StartsWith("Tag."))
            {
                RefValue refValue = new RefValue
                {
                    RefProperty = refProperty,
                    Value = tagPath,
                    RowValue = tagPath,
                    RowIndex = 1,
                    ColumnIndex = 1
                };

                refValueList.Add(refValue);
            }

            return refValueList;
        }
    }
}
