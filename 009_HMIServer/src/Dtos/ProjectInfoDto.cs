/*
 * Project details: name, creation and modification times, a user name and a description.
 */
using System;

namespace HMIServer.Dtos
{
    public class ProjectInfoDto
    {
        public string Name { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public string UserName { get; set; }
        public string Description { get; set; }
    }
}
