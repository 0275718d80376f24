/*
 * Hosts the permission module as a runner. Load and SaveAs move PermissionManager to and from a
 * JSON file, Command exposes the current manager's PermissionCommand, and Init, Start, Stop and
 * Exit only change status flags.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Permission
{
    /// <summary>
    /// 权限模块：模块文件保存 PermissionManager（用户组、用户、权限）
    /// </summary>
    public class PermissionServer : Runner
    {
        public PermissionServer()
        {
            Name = "PermissionServer";
            PermissionManager = new PermissionManager { Parent = this };
        }

        public PermissionManager PermissionManager { get; set; }

        public override IBaseCommand Command
        {
            // The getter reads the current manager, so after Load commands go to the loaded one;
            // the setter ignores its value.
            get => PermissionManager?.PermissionCommand;
            set { }
        }

        /// <summary>
        /// A missing or unreadable file gives an empty module.
        /// </summary>
        public override bool Load(string fileName)
        {
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(PermissionManager));
            // When the file gives no model or one of another type, an empty manager is used, so
            // PermissionManager is never null after Load.
            PermissionManager = Repository.Model as PermissionManager ?? new PermissionManager();
            // The loaded manager is a new object, so its parent link to this server is set here.
            PermissionManager.Parent = this;
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            // Repository now refers to this file and to the current manager.
            Repository = new JsonRepository(fileName, PermissionManager, isIgnoreEmptyVal: false);
            Repository.Save();
            return true;
        }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        public override bool Start()
        {
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            // Exit only stops the module and saves nothing.
            return Stop();
        }
    }
}
