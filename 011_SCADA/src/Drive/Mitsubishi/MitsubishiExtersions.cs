using System;
using System.Text.RegularExpressions;

namespace SCADA.Drive.Mitsubishi
{
    public static class MitsubishiExtersions
    {
        /// <summary>
        /// A bit of a data register, "D100.A": the word address read in the parent area's format,
        /// then the bit as one hex digit. Min and Max are word * 16 + bit, so Min % 16 is the bit.
        /// </summary>
        public static RegRange DataRegBitRangeParse(string regName, AddressType addressType)
        {
            var match = Regex.Match(regName, @"^\D*([0-9A-Fa-f]+)\.([0-9A-Fa-f])$");
            if (!match.Success)
            {
                throw new FormatException(regName + " 不是字的位地址");
            }
            int fromBase = addressType == AddressType.HEX ? 16 : addressType == AddressType.OCT ? 8 : 10;
            int address = Convert.ToInt32(match.Groups[1].Value, fromBase) * 16 + Convert.ToInt32(match.Groups[2].Value, 16);
            return new RegRange(address, address);
        }
    }
}
