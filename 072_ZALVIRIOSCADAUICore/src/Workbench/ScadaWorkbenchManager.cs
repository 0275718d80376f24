/*
 * Static entry point that forwards service registration, messages, questions and windows to
 * ScadaWindowManager. View operations go to whichever IScadaWorkbench is registered there. The
 * workbench is looked up on every call rather than cached, so a workbench registered later through
 * Register applies to all calls after it.
 */
using System;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    /// <summary>
    /// 工作台入口：服务登记、消息与窗口经 ScadaWindowManager，视图操作交给登记的 IScadaWorkbench。
    /// 没有登记工作台时：HasView 为 false，GetView、GetViewProjectRecord 为 null，关闭与显示不做事，CloseAll、CloseAllButThis、SaveAll 为 true。
    /// </summary>
    public static class ScadaWorkbenchManager
    {
        /// <summary>
        /// Read from ScadaWindowManager on each access. It is null while no workbench is
        /// registered, and the ?. calls below rely on that.
        /// </summary>
        private static IScadaWorkbench Workbench
        {
            get { return ScadaWindowManager.GetInstance<IScadaWorkbench>(); }
        }

        /// <summary>
        /// Resolved on each access, in the same way as Workbench.
        /// </summary>
        public static IReferenceAccess ReferenceAccess
        {
            get { return ScadaWindowManager.GetInstance<IReferenceAccess>(); }
        }

        /// <summary>
        /// 按接口类型登记服务实例，同一类型再次登记时替换
        /// </summary>
        public static void Register(object instance, Type interfaceType)
        {
            // interfaceType is the key that later GetInstance lookups use. Registering an instance
            // under IScadaWorkbench is what gives the view methods here something to call.
            ScadaWindowManager.Register(instance, interfaceType);
        }

        /// <summary>
        /// 登记的宿主环境是否为 SMOM；未登记时为 false
        /// </summary>
        public static bool IsSMOMEnvironment()
        {
            // With no environment registered, the null-conditional gives null, which is not equal
            // to SMOM, so the result is false.
            return ScadaWindowManager.GetInstance<MellariaEnvironment>()?.HostProcess == HostProcess.SMOM;
        }

        public static void ShowMessage(string message, string caption = null)
        {
            ScadaWindowManager.ShowMessage(message, caption);
        }

        public static void ShowException(Exception ex, string message = null)
        {
            ScadaWindowManager.ShowException(ex, message);
        }

        public static bool AskQuestion(string question, string caption = null)
        {
            return ScadaWindowManager.AskQuestion(question, caption);
        }

        /// <summary>
        /// The nullable result comes straight from ScadaWindowManager, so callers should test it
        /// against true rather than cast it.
        /// </summary>
        public static bool? ShowWindow(MellariaWindowSetting setting)
        {
            return ScadaWindowManager.ShowWindow(setting);
        }

        public static bool HasView(string id)
        {
            return Workbench?.HasView(id) ?? false;
        }

        public static void ShowView(string id)
        {
            Workbench?.ShowView(id);
        }

        public static void ShowView(string header, string id, FrameworkElement view, string imagePath = null,
            bool isDisableCloseBtn = false, string parentId = null, string key = null, ProjectRecord projectRecord = null)
        {
            // Every optional argument is passed on unchanged; the workbench decides what parentId,
            // key and projectRecord mean.
            Workbench?.ShowView(header, id, view, imagePath, isDisableCloseBtn, parentId, key, projectRecord);
        }

        public static FrameworkElement GetView(string id)
        {
            return Workbench?.GetView(id);
        }

        public static ProjectRecord GetViewProjectRecord(string id)
        {
            return Workbench?.GetViewProjectRecord(id);
        }

        public static void AddExistedView(string header, string id, FrameworkElement view, string key = null, ProjectRecord projectRecord = null)
        {
            Workbench?.AddExistedView(header, id, view, key, projectRecord);
        }

        public static void Close(string id, bool directClose = false)
        {
            Workbench?.Close(id, directClose);
        }

        public static bool CloseAll(bool isContainGateway = false)
        {
            // The ?? true makes a missing workbench look like a successful close, so callers that
            // stop on false carry on.
            return Workbench?.CloseAll(isContainGateway) ?? true;
        }

        public static bool CloseAllButThis(string id, bool directClose = false, bool isContainGateway = false)
        {
            return Workbench?.CloseAllButThis(id, directClose, isContainGateway) ?? true;
        }

        public static bool SaveAll(string projectPath)
        {
            // With no workbench there is nothing to save, which counts as saved.
            return Workbench?.SaveAll(projectPath) ?? true;
        }

        public static void ChangeHeader(string id, string newHeader)
        {
            Workbench?.ChangeHeader(id, newHeader);
        }
    }
}
