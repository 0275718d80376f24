using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SCADA.Drive
{
    /// <summary>
    /// Register name rules. A name is an area prefix and an address ("SR10"); a range adds "~"
    /// and a last address, with or without the prefix ("SR0~10", "SR0~SR10").
    /// </summary>
    public static class TagExtersion
    {
        /// <summary>
        /// Splits a list of register names at commas, semicolons (also full-width), '|' and line
        /// breaks, dropping empty entries.
        /// </summary>
        public static List<string> SplitRegNames(string regNames)
        {
            return Regex.Split(regNames ?? "", @"[,，;；|\r\n]")
                .Select(t => t.Trim())
                .Where(t => t.Length > 0)
                .ToList();
        }

        /// <summary>
        /// The area prefix: everything before the first digit ("SR10" gives "SR").
        /// </summary>
        public static string AreaParse(string regNameRange)
        {
            return Regex.Match(regNameRange ?? "", @"^\D*").Value.Trim();
        }

        /// <summary>
        /// The first and last address of a name or range, read in the area's number format.
        /// </summary>
        public static RegRange RangeParse(string regNameRange, AddressType addressType)
        {
            var parts = regNameRange.Split('~');
            int min = AddrParse(parts[0], addressType);
            int max = parts.Length > 1 ? AddrParse(parts[1], addressType) : min;
            return new RegRange(min, max);
        }

        private static int AddrParse(string regName, AddressType addressType)
        {
            regName = regName.Trim();
            string number = regName.Substring(AreaParse(regName).Length);
            switch (addressType)
            {
                case AddressType.HEX:
                    return Convert.ToInt32(number, 16);
                case AddressType.OCT:
                    return Convert.ToInt32(number, 8);
                case AddressType.MixHex:
                    return Mitsubishi.MitsubishiExtersions.DataRegBitRangeParse(regName, AddressType.DEC).Min;
                default:
                    return int.Parse(number);
            }
        }

        /// <summary>
        /// The register name of an address in an area ("SR" and 10 give "SR10").
        /// </summary>
        public static string IntToAddr(int address, RegArea regArea)
        {
            switch (regArea.AddressType)
            {
                case AddressType.HEX:
                    return regArea.AreaName + address.ToString("X");
                case AddressType.OCT:
                    return regArea.AreaName + Convert.ToString(address, 8);
                case AddressType.MixHex:
                    return $"{regArea.AreaName}{address / 16}.{address % 16:X}";
                default:
                    return regArea.AreaName + address;
            }
        }
    }
}
