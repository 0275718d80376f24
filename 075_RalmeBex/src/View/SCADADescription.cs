/*
 * Read-only text block that describes the current project: its name, full path, description, and
 * the names of its plug-ins joined with "、".
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common;

namespace RalmeBex.View
{
    /// <summary>
    /// 工程视图右侧信息区的默认内容：当前工程的名称、路径、描述和模组
    /// </summary>
    public class SCADADescription : UserControl
    {
        public SCADADescription()
        {
            IProject project = ServerHostManager.GetServerHost().Project;
            if (project == null)
            {
                // With no project the control stays empty. The text is built once, in the
                // constructor, and does not follow later changes to the project.
                return;
            }

            Content = new TextBlock
            {
                Margin = new Thickness(10),
                TextWrapping = TextWrapping.Wrap,
                Text = $"工程：{project.Name}\n路径：{project.ProjectFullPath}\n描述：{project.ProjectInfo?.Description}\n模组：{string.Join("、", project.PlugIns.Values.Select(p => p.Name))}"
            };
        }
    }
}
