using System;
using System.Security.Cryptography;
using System.Text;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 加密帮助类：DES 加解密（Base64 文本）与 MD5 摘要
    /// </summary>
    public static class SafetyUtil
    {
        /// <summary>
        /// DES (CBC, PKCS7) over the UTF-8 text; the key and the IV are the first 8 bytes of
        /// their UTF-8 text. Returns Base64.
        /// </summary>
        public static string DesEncrypt(string content, string key, string iv)
        {
            using (var des = CreateDes(key, iv))
            using (var encryptor = des.CreateEncryptor())
            {
                var data = Encoding.UTF8.GetBytes(content);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// The reverse of DesEncrypt; throws on text that was not encrypted with that key.
        /// </summary>
        public static string DesDecrypt(string content, string key, string iv)
        {
            using (var des = CreateDes(key, iv))
            using (var decryptor = des.CreateDecryptor())
            {
                var data = Convert.FromBase64String(content);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// MD5 of the text in that encoding, as 32 lower-case hex digits.
        /// </summary>
        public static string MD5(string content, Encoding encoding)
        {
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(encoding.GetBytes(content ?? string.Empty))).ToLowerInvariant();
        }

        private static DES CreateDes(string key, string iv)
        {
            var des = DES.Create();
            des.Key = FirstBytes(key);
            des.IV = FirstBytes(iv);
            return des;
        }

        private static byte[] FirstBytes(string text)
        {
            var bytes = new byte[8];
            var source = Encoding.UTF8.GetBytes(text);
            Array.Copy(source, bytes, Math.Min(8, source.Length));
            return bytes;
        }
    }
}
