/*
 * Access modes; Read has the same value as ReadOnly.
 */
namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 读写模式
    /// </summary>
    public enum ReadWriteMode
    {
        ReadOnly,
        WriteOnly,
        ReadWrite,
        Read = ReadOnly
    }
}
