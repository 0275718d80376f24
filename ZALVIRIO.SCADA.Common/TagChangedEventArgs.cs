/*
 * Event data for a tag value change: the tag, its new value and the kind of change.
 */
using System;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 变量值变化事件参数
    /// </summary>
    public class TagChangedEventArgs : EventArgs
    {
        public ITag Tag { get; set; }

        public object Value { get; set; }

        public ValueChangedType EventType { get; set; }
    }
}
