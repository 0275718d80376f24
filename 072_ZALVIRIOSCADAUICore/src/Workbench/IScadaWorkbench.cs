/*
 * Defines a contract for a workbench that hosts WPF FrameworkElement views keyed by string id,
 * through which callers show, find, rename, save and close them, plus an enum of dialog answers.
 */
using System.Windows;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    public interface IScadaWorkbench
    {
        /// <summary>
        /// All parameters after view are optional and default to null or false, so a call may pass
        /// just header, id and view.
        /// </summary>
        void ShowView(string header, string id, FrameworkElement view, string imagePath = null,
            bool isDisableCloseBtn = false, string parentId = null, string key = null,
            ProjectRecord projectRecord = null);

        void AddExistedView(string header, string id, FrameworkElement view, string key = null,
            ProjectRecord projectRecord = null);

        void ShowView(string id);
        FrameworkElement GetView(string id);

        ProjectRecord GetViewProjectRecord(string id);

        void Close(string id, bool directClose = false);

        bool CloseAllButThis(string id, bool directClose = false, bool isContainGateway = false);

        bool CloseAllBut(string id, bool directClose = false);

        bool SaveAll(string projectPath);

        bool CloseAll(bool isContainGateway = false);

        bool HasView(string id);
        string HasView(string headerName, string parentId);
        string HasView(string headerName, string parentId, string key);

        void ChangeHeader(string id, string newHeader);
        int GetUid();
    }

    /// <summary>
    /// Because CONFIRM shares the value 0 with yes, the two compare equal, and converting 0 to text
    /// may yield either name.
    /// </summary>
    public enum ResultString
    {
        yes = 0,
        No = 1,
        Cancel = 2,
        Save = 3,
        /// <summary>
        /// 对话框确认，与 yes 相同
        /// </summary>
        CONFIRM = yes
    }
}
