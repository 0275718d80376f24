/*
 * Defines the MES resource kinds and file path kinds, plus the common base of MES items, which
 * stores its kind and a title flag. Each derived item sets its kind in its constructor.
 */
namespace ZALVIRIO.SCADA.Resource.MesResource
{
    /// <summary>
    /// MES资源类型
    /// </summary>
    public enum MesResourceType
    {
        /// <summary>
        /// MesUrlResource is 0 and File is 1; Url below shares value 0.
        /// </summary>
        MesUrlResource,
        File,
        /// <summary>
        /// 新增对话框中的"Url"，即 MesUrlResource
        /// </summary>
        Url = MesUrlResource
    }

    /// <summary>
    /// 文件资源的路径类型（与设备文件配置的路径类型相同）
    /// </summary>
    public enum PathType
    {
        FilePath,
        FolderPath,
        FileServerPath
    }

    /// <summary>
    /// MES资源项基类
    /// </summary>
    public class BaseMesResourceItem : BaseResource
    {
        public MesResourceType MesResourceType { get; set; }

        /// <summary>
        /// 是否包含标题
        /// </summary>
        public bool ContainTitle { get; set; }
    }

    /// <summary>
    /// 文件资源
    /// </summary>
    public class FileResource : BaseMesResourceItem
    {
        public string FilePath { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public PathType PathType { get; set; }

        public FileResource()
        {
            // Setting the kind here makes every new file resource report File without the caller
            // setting it.
            MesResourceType = MesResourceType.File;
        }
    }
}
