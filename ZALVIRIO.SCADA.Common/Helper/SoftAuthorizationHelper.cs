/*
 * File extensions, without a leading dot, for fingerprint and licence files.
 */
namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 授权相关文件的扩展名：机器指纹（硬件信息）文件与授权证书文件
    /// </summary>
    public static class SoftAuthorizationHelper
    {
        public const string HardwareInfoExtension = "txt";

        public const string FingerprintCertificateExtension = "lic";
    }
}
