using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.SECSHelper
{
    /// <summary>
    /// S1F3 选定设备状态询问：L,n &lt;SVID&gt;，SVID 为设备 S1F12 中的原数据项；设备以 S1F4 L,n &lt;SV&gt; 按序应答
    /// </summary>
    public class S1F3 : BaseSxFx
    {
        public List<byte[]> SVIDs { get; set; }

        public override List<byte> Encoding()
        {
            var data = new List<byte>();
            AddList(data, SVIDs.Count);
            foreach (var svid in SVIDs)
            {
                data.AddRange(svid);
            }
            return data;
        }
    }
}
