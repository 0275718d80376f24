/*
 * Builds the host-command body: a two-item list holding the command name and a list of name/value
 * pairs. A null Parameters is encoded as an empty list, and null strings become empty ASCII items
 * through AddAscii.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.SECSHelper
{
    /// <summary>
    /// S2F41 主机命令：L,2 &lt;A RCMD&gt; L,n &lt;L,2 &lt;A CPNAME&gt; &lt;A CPVAL&gt;&gt;
    /// </summary>
    public class S2F41 : BaseSxFx
    {
        public string RCMD { get; set; }

        public List<Parameter> Parameters { get; set; }

        public override List<byte> Encoding()
        {
            var data = new List<byte>();
            AddList(data, 2);
            AddAscii(data, RCMD);
            AddList(data, Parameters?.Count ?? 0);
            // Iterates over an empty list when Parameters is null, so the loop matches the zero
            // count written above.
            foreach (var parameter in Parameters ?? new List<Parameter>())
            {
                AddList(data, 2);
                AddAscii(data, parameter.CPNAME);
                AddAscii(data, parameter.CPVAL);
            }
            return data;
        }
    }

    /// <summary>
    /// 命令参数
    /// </summary>
    public class Parameter
    {
        public string CPNAME { get; set; }

        public string CPVAL { get; set; }
    }
}
