using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ZALVIRIO.SCADA.ScriptConfig.Helpers
{
    public static class HtmlHelper
    {
        /// <summary>
        /// 每条信息一段,文本经 HTML 转义
        /// </summary>
        public static string GenerateHtml(List<string> infos)
        {
            var sb = new StringBuilder("<html><head><meta charset=\"utf-8\"/></head><body>");
            foreach (var info in infos)
            {
                sb.Append("<p>").Append(WebUtility.HtmlEncode(info ?? string.Empty).Replace("\n", "<br/>")).Append("</p>");
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
