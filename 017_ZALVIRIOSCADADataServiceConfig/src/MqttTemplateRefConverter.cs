/*
 * Resolves an MQTT topic item's template reference into a single reference value. The path is the
 * first two dot-separated segments of the topic's full name, followed by ".Templates." and the
 * template name. Write accepts any input and reports true. GetRefValues returns null when the
 * reference does not belong to a topic item or the full name is too short.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig {
    public class MqttTemplateRefConverter : IRefPropertyConvert, IRefPropertyWriteConvert {
        /// <inheritdoc />
        public bool Write(Dictionary<RefValue, string> keyValuePairs) {
            return true;
        }

        /// <inheritdoc />
        List<RefValue> IRefPropertyConvert.GetRefValues(RefProperty refProperty) {
            var refValues = new List<RefValue>();
            var topicItemViewModel = refProperty.Parent as TopicItemViewModel;
            // Null is returned when the owner is not a topic item, not an empty list.
            if (topicItemViewModel == null) return null;
            var templateName = topicItemViewModel.TemplateName;
            var split = topicItemViewModel.FullName.Split('.');
            // A full name with no dot has only one segment and yields null.
            if (split.Length < 2) return null;
            // Example: full name "A.B.C.D" with template "T" gives path "A.B" and value
            // "A.B.Templates.T". Both Value and RowValue hold that same string.
            var path = string.Join(".", split, 0, 2);
            var refValue = new RefValue() {
                RefProperty = refProperty,
                Value = $"{path}.Templates.{templateName}",
                RowValue = $"{path}.Templates.{templateName}",
                RowIndex = 1,
                ColumnIndex = 1
            };
            refValues.Add(refValue);
            return refValues;
        }
    }
}
