/*
 * Base for a service module inside a NetService. Start and Stop pass through to the ModuleServer,
 * with a guard against repeats. The subscription helpers turn the parent's Config.Services entry
 * for this module type into a pull subscription: selected groups become object paths from
 * GetSubList, and no selection means a wildcard over the whole module type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.EventBus;
using IProject = ZALVIRIO.SCADA.Common.IProject;

namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    /// <summary>
    /// 服务模块
    /// </summary>
    [JsonConverter(typeof(NetServiceModuleJsonConverter))]
    public abstract class BaseServiceModule : BaseObject
    {
        [JsonIgnore]
        protected IProject _project = ServerHostManager.GetServerHost().Project;

        [JsonIgnore]
        public abstract ServiceModuleType ServiceModuleType { get; } 
        
        internal abstract List<string> GetSubList(string serviceName, List<string> groups, bool addServiceName);

        [JsonIgnore]
        protected bool IsStarted { get; set; }

        [JsonIgnore]
        public BaseModuleServer ModuleServer { get; set; }

        public virtual void Start()
        {
            if (IsStarted)//避免重复启动
            {
                return;
            }

            // IsStarted is set only after the server starts, so if ModuleServer.Start throws, a
            // later Start tries again.
            ModuleServer.Start();
            
            IsStarted = true;
        }

        public virtual void Stop()
        {
            if (IsStarted == false)//避免重复停止
            {
                return;
            }

            ModuleServer.Stop();

            IsStarted = false;
        }

        internal virtual SubSetting GetRemoteSubSetting()
        {
            PullSubSetting setting = new PullSubSetting
            {
                DataCacheMode = DataCacheMode.None
            };
            List<string> list = new List<string>();
            List<string> subGroups = this.GetSubGroups();
            if (subGroups.Count == 0)
            {
                // For example, TagModule gives "Tag.*" and IOModule gives "IO.*".
                list.Add(this.ServiceModuleType.ToString().Replace("Module", "") + ".*");
                setting.WildCardPatterns = list;
            }
            else
            {
                // Remote paths are built without the service name as a prefix.
                list.AddRange(this.GetSubList(this.Parent?.Name, subGroups, false));
                setting.ObjectPaths = list;
            }
            return setting;
        }

        /// <summary>
        /// Returns the GroupFullName of each entry marked IsUsed under this module type. A parent
        /// that is not a NetService, a missing key or a null list gives an empty list, and an
        /// exception is logged, with the names found so far returned.
        /// </summary>
        internal List<string> GetSubGroups()
        {
            List<string> list = new List<string>();
            try
            {
                NetService netService = this.Parent as NetService;
                if (netService != null)
                {
                    if (netService.Config.Services.ContainsKey(this.ServiceModuleType))
                    {
                        List<ModuleGroupInfo> list2 = netService.Config.Services[this.ServiceModuleType];
                        if (list2 == null)
                        {
                            return list;
                        }
                        foreach (ModuleGroupInfo current in list2)
                        {
                            if (current.IsUsed)
                            {
                                list.Add(current.GroupFullName);
                            }
                        }
                    }
                }
                return list;
            }
            catch (System.Exception ex)
            {
                Logger.WarnException(ex);
                return list;
            }
        }

        internal virtual SubSetting GetLocalSubSetting()
        {
            PullSubSetting setting = new PullSubSetting {DataCacheMode = DataCacheMode.None};
            List<string> list = new List<string>();
            List<string> subGroups = this.GetSubGroups();
            if (subGroups.Count == 0)
            {
                // Locally the pattern is prefixed with the parent's name: for example, parent
                // "Svc1" with TagModule gives "Svc1.Tag.*".
                list.Add(this.Parent?.Name + "." + this.ServiceModuleType.ToString().Replace("Module", "") +
                         ".*");
                setting.WildCardPatterns = list;
            }
            else
            {
                List<string> range = this.GetSubList(this.Parent?.Name, subGroups, true);
                // Unlike the remote setting, selected groups that resolve to no paths give null
                // instead of an empty subscription.
                if (range==null || range.Count <= 0) return null;
                list.AddRange(range);
                setting.ObjectPaths = list;
            }
            return setting;
        }
    }
}
