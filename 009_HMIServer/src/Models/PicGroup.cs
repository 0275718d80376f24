using System;
using System.Collections.Generic;
using HMIServer.Interfaces;

namespace HMIServer.Models
{
    /// <summary>
    /// Group of images; Index is its position and IsSystem marks the system default group.
    /// </summary>
    public class PicGroup : INode
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 原始名称
        /// </summary>
        public string RawName { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public List<Pic> Pics { get; set; }
        

        /// <summary>
        /// 系统默认
        /// </summary>
        public bool IsSystem { get; set; }

        /// <summary>
        /// 索引
        /// </summary>
        public int Index { get; set; }
    }
}
