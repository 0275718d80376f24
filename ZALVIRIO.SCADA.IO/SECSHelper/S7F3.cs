using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.SECSHelper
{
    /// <summary>
    /// S7F3 配方下发：L,2 &lt;A PPID&gt; &lt;A PPBODY&gt;，设备以 S7F4 应答
    /// </summary>
    public class S7F3 : BaseSxFx
    {
        public string PPID { get; set; }

        public string PPIBODY { get; set; }

        public override List<byte> Encoding()
        {
            var data = new List<byte>();
            AddList(data, 2);
            AddAscii(data, PPID);
            AddAscii(data, PPIBODY);
            return data;
        }
    }
}
