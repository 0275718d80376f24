/*
 * Filters bus events by the full name of the object that raised them, compared against a list of
 * selected names.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Event;

namespace ZALVIRIO.SCADA.Event
{
    /// <summary>
    /// 通用事件参数过滤：只接受选中对象（或其下成员）触发的事件，未选时全部接受
    /// </summary>
    public class EventArgsFilter : BaseEventArgsFilter
    {
        public List<string> Args { get; set; } = new List<string>();

        public override string GetFilterDisplay()
        {
            // Joins the selected names with semicolons for display; a null list shows as an empty
            // string.
            return string.Join(";", Args ?? new List<string>());
        }

        public bool IsMatch(string fullName)
        {
            if (Args == null || Args.Count == 0)
            {
                return true;
            }
            // Matches the name itself or any path below it: with Args ["Tag1"], "Tag1" and
            // "Tag1.Value" pass but "Tag10" does not; a null fullName never passes.
            return fullName != null && Args.Any(a => fullName == a || fullName.StartsWith(a + "."));
        }
    }
}
