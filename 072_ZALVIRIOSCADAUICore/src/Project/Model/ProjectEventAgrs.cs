namespace ZALVIRIO.SCADA.UICore.Project.Model
{
    /// <summary>
    /// Operation requested from project-event listeners.
    /// </summary>
    public enum Operate
    {
        OpenProject,
        CreateProject,
        CloseProjectNeedSave,
        CloseProjectWithoutSave,
        RunProject,
        ChangeProjectHeader
    }

    public  delegate void OperateProjectEventHandler(object sender,OperateProjectEventArgs e);
}
