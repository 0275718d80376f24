/*
 * Provides static helpers that encrypt and decrypt strings with a fixed key and IV through
 * SafetyUtil, and that list the IPv4 addresses of the machine's network interfaces. One address
 * list is limited to adapters whose registry entry marks them as PCI devices; the other takes
 * every interface that is neither loopback nor down.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.GatewayConfig.Helper
{
    public class GatewayHelper
    {
        /// <summary>
        /// Key and Iv go unchanged to both SafetyUtil calls below, so text encrypted here decrypts
        /// only with the same pair.
        /// </summary>
        private const string Key = "KEY_HERE";
        private const string Iv = "IV_PLACEHOLDER_24_CHARS_";


        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string DesDecrypt(string content)
        {
            // Null and empty input is returned as is instead of being passed to SafetyUtil.
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            return SafetyUtil.DesDecrypt(content, Key, Iv);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string DesEncrypt(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            return SafetyUtil.DesEncrypt(content, Key, Iv);
        }

        public static IList<string> GetPhysicsNetworkCardIP()
        {
            var nicIPList = new List<string>();
            //查询注册表中的PnpInstanceID
            var nifs = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nif in nifs)
            {
                var keyPath = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\" +
                              nif.Id + @"\Connection";
                // Interfaces without this registry key are skipped.
                var key = Registry.LocalMachine.OpenSubKey(keyPath, false);
                if (key == null)
                    continue;
                var pnpinstanceID = key.GetValue("PnpInstanceID", "").ToString();
                var mediaSubType = Convert.ToInt32(key.GetValue("MediaSubType", 0));
                // Only a PnpInstanceID that starts with PCI and has more text after it qualifies,
                // so an ID beginning PCI\ is kept while USB or ROOT IDs, or exactly "PCI", are
                // skipped; MediaSubType is read but not used.
                if (pnpinstanceID.Length > 3 && pnpinstanceID.Substring(0, 3) == "PCI")
                {
                    var properties = nif.GetIPProperties();
                    foreach (var add in properties.UnicastAddresses)
                    {
                        // Only IPv4 addresses are collected; IPv6 entries are skipped.
                        if (add.Address.AddressFamily != AddressFamily.InterNetwork)
                            continue;
                        nicIPList.Add(add.Address.ToString());
                    }
                    continue;
                }
            }

            return nicIPList;
        }

        public static IList<string> GetAllNetworkCardIP()
        {
            var nicIPList = new List<string>();
            var nifs = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nif in nifs)
            {
                // There is no registry check here, so virtual and USB adapters are included;
                // interfaces in states other than Down, such as Unknown or Dormant, also pass.
                if (nif.NetworkInterfaceType == NetworkInterfaceType.Loopback || nif.OperationalStatus == OperationalStatus.Down)
                    continue;
                var properties = nif.GetIPProperties();
                foreach (var add in properties.UnicastAddresses)
                {
                    if (add.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    nicIPList.Add(add.Address.ToString());
                }
            }

            return nicIPList;
        }
    }
}
