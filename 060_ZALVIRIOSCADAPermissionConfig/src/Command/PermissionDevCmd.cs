/*
 * Supplies permission names and permission records, preferring the permission configuration view
 * when it is open in the workbench and otherwise asking the "PermissionServer" plugin in the
 * server host's project. One shared instance is handed out through a lazily created, lock-guarded
 * accessor. Both query methods use the same view lookup before falling back.
 */
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.PermissionConfig.View;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.PermissionConfig.Command
{
    public class PermissionDevCmd : IPermissionDevCmd
    {
        private static readonly object obj = new object();
        private static PermissionDevCmd _instance;
        private PermissionDevCmd() { }

        public static PermissionDevCmd GetInstance()
        {
            // The outer check skips locking once the instance exists; the inner check stops two
            // threads that both passed the outer one from each creating an instance.
            if (_instance == null)
            {
                lock (obj)
                {
                    if (_instance == null)
                    {
                        _instance = new PermissionDevCmd();
                    }
                }
            }

            return _instance;
        }

        public IEnumerable<string> GetAllPermissionNames()
        {

            PermissionConfigView view = GetOpenView();

            if (view != null)
            {
                return view.GetAllPermissionNames();
            }

            // If no plugin has this name or it is not a PermissionServer, the method returns null
            // rather than an empty sequence.
            var permissionPlugin = ServerHostManager.GetServerHost().Project.PlugIns.Find(p => p.Name == "PermissionServer");
            return (permissionPlugin as ZALVIRIO.SCADA.Permission.PermissionServer)?.PermissionManager.PermissionCommand.GetAllPermissionNames();

        }

        public IEnumerable<Dictionary<string, object>> GetAllPermissions()
        {
            PermissionConfigView view = GetOpenView();

            if (view != null)
            {
                return view.GetAllPermissions();
            }

            var permissionPlugin = ServerHostManager.GetServerHost().Project.PlugIns.Find(p => p.Name == "PermissionServer");
            return (permissionPlugin as ZALVIRIO.SCADA.Permission.PermissionServer)?.PermissionManager.PermissionCommand.GetAllPermissions();
        }

        private PermissionConfigView GetOpenView()
        {
            ModuleSysInfo modInfo = ServerHostManager.GetModuleSysInfos()["PermissionServer"];
            // Any view that is missing or is not a PermissionConfigView yields null, which sends
            // callers to the plugin path.
            PermissionConfigView view = (ScadaWorkbenchManager.HasView(modInfo.DevType)
                ? ScadaWorkbenchManager.GetView(modInfo.DevType)
                : null) as PermissionConfigView;

            return view;
        }
    }
}
