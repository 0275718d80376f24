namespace HMIServer.Dtos
{
    /// <summary>
    /// Request body for creating a project, carrying the project name, user name and description.
    /// </summary>
    public class CreateProjectDto
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
}
