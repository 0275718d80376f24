using HMIServer.Interfaces;

namespace HMIServer.Models
{
    /// <summary>
    /// Image node; Index is its position and IsSystem marks built-in images.
    /// </summary>
    public class Pic : INode
    {
        /// <summary>
        /// 系统
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 原始名称
        /// </summary>
        public string RawName { get; set; }

        /// <summary>
        /// 原始路径
        /// </summary>
        public string ProfileName { get; set; }

        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; set; }
    }
}
