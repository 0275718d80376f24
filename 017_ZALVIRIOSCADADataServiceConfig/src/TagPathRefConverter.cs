/*
 * Links a TopicItemViewModel's TagPath to the reference system. GetRefValues reports the path as a
 * single value at row 1, column 1, or returns null when the property's parent is not a topic item
 * or the path is empty. Write stores each new value in the TagPath of the topic item behind its
 * key.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.DataServiceConfig.ViewModel;

namespace ZALVIRIO.SCADA.DataServiceConfig {
    /// <summary>
    /// The tag path a topic item refers to; a renamed tag is written back into the item.
    /// </summary>
    public class TagPathRefConverter : IRefPropertyConvert, IRefPropertyWriteConvert {
        /// <inheritdoc />
        public bool Write(Dictionary<RefValue, string> keyValuePairs) {
            foreach (var pair in keyValuePairs) {
                var topicItemViewModel = pair.Key.RefProperty?.Parent as TopicItemViewModel;
                // Write stops at the first key without a topic item and returns false; pairs
                // handled before it keep their new path.
                if (topicItemViewModel == null) return false;
                topicItemViewModel.TagPath = pair.Value;
            }
            return true;
        }

        /// <inheritdoc />
        List<RefValue> IRefPropertyConvert.GetRefValues(RefProperty refProperty) {
            var topicItemViewModel = refProperty.Parent as TopicItemViewModel;
            if (string.IsNullOrEmpty(topicItemViewModel?.TagPath)) return null;
            return new List<RefValue> {
                new RefValue {
                    RefProperty = refProperty,
                    Value = topicItemViewModel.TagPath,
                    RowValue = topicItemViewModel.TagPath,
                    RowIndex = 1,
                    ColumnIndex = 1
                }
            };
        }
    }
}
