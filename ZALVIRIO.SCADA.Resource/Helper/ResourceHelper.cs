/*
 * Encrypts and decrypts resource passwords with DES, storing them as Base64 text. Both directions
 * pass null or empty text through unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZALVIRIO.SCADA.Resource.Helper
{
    /// <summary>
    /// 资源密码的加密保存：DES，Base64 文本
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// DES takes an 8-byte key, and these ASCII bytes serve as both key and CBC initialization
        /// vector.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("ZvScRes1");

        public static string DesEncrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            using (var des = DES.Create())
            {
                des.Key = Key;
                var data = Encoding.UTF8.GetBytes(text);
                // With a fixed key and IV, the same password always encrypts to the same Base64
                // text.
                return Convert.ToBase64String(des.EncryptCbc(data, Key));
            }
        }

        /// <summary>
        /// Text that is not such a cipher (a password saved before it was encrypted) is returned
        /// as it is.
        /// </summary>
        public static string DesDecrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // A value that is not Base64 or fails to decrypt is returned as stored, so both plain
            // and encrypted passwords can be read.
            try
            {
                using (var des = DES.Create())
                {
                    des.Key = Key;
                    return Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String(text), Key));
                }
            }
            catch (FormatException)
            {
                return text;
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
