/*
 * Metadata kept for a project: creation and modification times, the creating user's name and a
 * description.
 */
using System;

namespace HMIServer.Models
{
    public class ProjectInfo
    {
        public DateTime CreateTime { get; set; }

        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        
    }
}
