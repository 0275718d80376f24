/*
 * Names a database kind by a settable string instead of an enum.
 */
namespace ZALVIRIO.SCADA.Database.Enum
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public interface IDbType
    {
        string DbName { get; set; }
    }
}
