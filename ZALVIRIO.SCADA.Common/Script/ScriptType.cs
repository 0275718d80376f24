/*
 * Categories of script-visible members.
 */
namespace ZALVIRIO.SCADA.Common.Script
{
    /// <summary>
    /// 脚本成员类别
    /// </summary>
    public enum ScriptType
    {
        Property,
        Method,
        Command,
        Collection,
        ScriptOnly,
        Eap
    }
}
