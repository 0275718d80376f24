using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Event.Model;

namespace ZALVIRIO.SCADA.Notification.Helper
{
    /// <summary>
    /// 通知可发送的内容：键为事件记录的字段名，值为显示名
    /// </summary>
    public static class ContentHelper
    {
        public static Dictionary<string, string> ContentsDic { get; } = new Dictionary<string, string>
        {
            { "Time", "时间" },
            { "Name", "名称" },
            { "EventSource", "事件源" },
            { "ModuleName", "事件模组" },
            { "EventName", "事件名" },
            { "Level", "级别" },
            { "Source", "触发对象" },
            { "Data", "参数" },
            { "Description", "描述" }
        };

        /// <summary>
        /// One text for the record: each chosen field's value (after its display name when
        /// containTitle), and a key that names no field as the text itself.
        /// </summary>
        public static string GetContent(EventRecord record, List<string> contents, bool containTitle)
        {
            var parts = contents.Select(key =>
            {
                if (!ContentsDic.ContainsKey(key))
                {
                    return key;
                }
                var value = typeof(EventRecord).GetProperty(key)?.GetValue(record);
                var text = value is System.DateTime time ? time.ToString("yyyy-MM-dd HH:mm:ss") : value?.ToString();
                return containTitle ? ContentsDic[key] + "：" + text : text;
            });
            return string.Join(", ", parts);
        }
    }
}
