/*
 * Result codes: zero is Success and one is Falt.
 */
namespace ZALVIRIO.SCADA.IOCore.Error
{
    /// <summary>
    /// 错误码
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        Falt = 1
    }
}
