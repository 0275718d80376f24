namespace HMIServer.Interfaces
{
    /// <summary>
    /// 视图树节点（图片组与图片）
    /// </summary>
    public interface INode
    {
        string Name { get; set; }

        string RawName { get; set; }

        bool IsSystem { get; set; }

        int Index { get; set; }
    }
}
