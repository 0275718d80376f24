using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Reference;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// A linked template name refers to the template "AlarmTemplate.&lt;name&gt;".
    /// </summary>
    public class AlarmTemplateRefConverter : IRefPropertyConvert
    {
        public List<RefValue> GetRefValues(RefProperty refProperty)
        {
            var refValues = new List<RefValue>();
            string name = Convert.ToString(refProperty.Value);
            if (!string.IsNullOrEmpty(name))
            {
                refValues.Add(new RefValue { RefProperty = refProperty, Value = "AlarmTemplate." + name, RowValue = name, RowIndex = 1, ColumnIndex = 1 });
            }
            return refValues;
        }
    }
}
