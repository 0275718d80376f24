/*
 * Supplies the single-phase table to PW333xDevice. Each browser register name maps to one
 * measurement item code used in the query, and the static dictionary is shared by all instances.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IO.PW3335
{
    /// <summary>
    /// 日置 PW3335 单相功率计：寄存器为 PW3335 变量浏览器中的名称
    /// </summary>
    public class PW3335Device : PW.PW333xDevice
    {
        private static readonly Dictionary<string, string> _items = new Dictionary<string, string>
        {
            { "Voltag(V)", "U" },
            { "Current(A)", "I" },
            { "Frequency(FREQ)", "FREQU" },
            { "Power(W)", "P" },
            { "PowerFactor(PF)", "PF" },
            { "ElectricEnergy(WH)", "WP" },
            { "TIME", "TIME" },
            { "VoltAmpere(VA)", "S" },
        };

        protected override Dictionary<string, string> Items
        {
            get { return _items; }
        }
    }
}
