/*
 * Contract to load from a named file and save back; both return a bool.
 */
namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 从文件加载并保存回文件
    /// </summary>
    public interface IPersistence
    {
        bool Load(string fileName);

        bool Save();
    }
}
