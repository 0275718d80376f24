/*
 * Supplies the three-phase table to PW333xDevice, built once by Create. It holds five sum and time
 * entries plus seven per-channel entries for channels 1 to 3, 26 names in all. Per-channel names
 * put the channel number before the unit, so "Power2(W)" maps to "P2".
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.PW3337
{
    /// <summary>
    /// 日置 PW3337 三相功率计：寄存器为 PW3337 变量浏览器中的名称，"Voltag2(V)" 为通道2的 U2，合计为 U123 等
    /// </summary>
    public class PW3337Device : PW.PW333xDevice
    {
        private static readonly Dictionary<string, string> _items = Create();

        protected override Dictionary<string, string> Items
        {
            get { return _items; }
        }

        private static Dictionary<string, string> Create()
        {
            var items = new Dictionary<string, string> { { "Usum", "U123" }, { "Isum", "I123" }, { "PFSum", "PF123" }, { "PSum", "P123" }, { "TIME", "TIME" } };
            for (int ch = 1; ch <= 3; ch++)
            {
                items["Voltag" + ch + "(V)"] = "U" + ch;
                items["Current" + ch + "(A)"] = "I" + ch;
                items["Frequency" + ch + "(FREQ)"] = "FREQU" + ch;
                items["Power" + ch + "(W)"] = "P" + ch;
                items["PowerFactor" + ch + "(PF)"] = "PF" + ch;
                items["ElectricEnergy" + ch + "(WH)"] = "WP" + ch;
                items["VoltAmpere" + ch + "(VA)"] = "S" + ch;
            }
            return items;
        }
    }
}
