/*
 * Visibility levels a ScriptAttribute can assign, with Normal as the default.
 */
namespace ZALVIRIO.SCADA.Common.Script
{
    /// <summary>
    /// 脚本成员可见级别
    /// </summary>
    public enum VisibleLevel
    {
        Normal,
        Get_Set,
        Set,
        None,
        Over,
        DesignOnly,
        Operator,
        User
    }
}
