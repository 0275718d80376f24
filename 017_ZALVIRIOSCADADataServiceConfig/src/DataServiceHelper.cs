/*
 * Splits a name into a base and a trailing number, and sets the ref index to that number plus one.
 */
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.DataServiceConfig {
    public class DataServiceHelper {
        public static string GetStringName(string name, ref int index) {
            // The lazy first group stops where the rest is all digits, so "Link12" gives "Link"
            // and index 13. A one-character name or one without trailing digits does not match, so
            // it is returned whole and index is left unchanged.
            var match = Regex.Match(name, @"(^.+?)(\d+$)");
            var num = match.Groups[2].Value;
            if (!string.IsNullOrEmpty(num)) {
                int result;
                if (int.TryParse(num, out result)) {
                    index = result + 1;
                }
            }
            if (!string.IsNullOrEmpty(match.Groups[1].Value)) {
                return match.Groups[1].Value;
            }
            return name;
        }
        
    }
}
