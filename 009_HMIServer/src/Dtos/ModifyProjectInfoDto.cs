namespace HMIServer.Dtos
{
    /// <summary>
    /// Fields sent to change a project's name, description and modify time.
    /// </summary>
    public class ModifyProjectInfoDto
    {
        // 项目名称 可修改
        public string Name { get; set; }
        // 是否修改工程最后修改时间 为 true 时 修改为当前时间
        public bool ProjectModifyTime { get; set; }
        // 描述
        public string Description { get; set; }
    }
}
