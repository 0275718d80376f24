/*
 * Operating system choices whose order matches the front-end enum.
 */
namespace ZALVIRIO.SCADA.GatewayConfig
{
    /// <summary>
    /// 与前端枚举类对应
    /// </summary>
    public enum OsVersions
    {
        Windows,
        Ubuntu,
        Debian,
        RedHat,
        CentOS
    }
}
