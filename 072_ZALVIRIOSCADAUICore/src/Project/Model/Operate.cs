/*
 * Lists the project operations a listener can be asked to perform, plus the handler signature that
 * carries them.
 */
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
        ChangeProjectHeader,
        // 宿主处理事件时使用的名称
        Open = OpenProject,
        New = CreateProject,
        Close = CloseProjectNeedSave,
        Delete = CloseProjectWithoutSave,
        Run = RunProject,
        Rename = ChangeProjectHeader
    }

    public  delegate void OperateProjectEventHandler(object sender,OperateProjectEventArgs e);
}
