/*
 * Edit states of an object, from creation to deletion.
 */
namespace ZALVIRIO.SCADA.Common.Object
{
    /// <summary>
    /// 对象编辑状态
    /// </summary>
    public enum ObjectStatus
    {
        New,
        Editing,
        Edited,
        Modified,
        Delete,
        Deleted
    }
}
