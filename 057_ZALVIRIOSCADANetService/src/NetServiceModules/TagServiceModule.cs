/*
 * Tag service module: its subscription paths come from the project's TagCommand, and a
 * TwoWayModuleServer is attached when the module is constructed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    public class TagServiceModule : BaseServiceModule
    {
        [JsonIgnore]
        public override ServiceModuleType ServiceModuleType => ServiceModuleType.TagModule;

        public override string ClassType { get; set; } = "TagServiceModule";


        public TagServiceModule()
        {
            // Name becomes "TagModule", which GetRemoteSubSetting turns into the wildcard "Tag.*"
            // when no group is selected.
            Name = ServiceModuleType.ToString();
            ModuleServer = new TwoWayModuleServer(this);
        }

        /// <summary>
        /// Calls TagCommand.GetNetServiceTagNames(serviceName, groups, addServiceName) by
        /// reflection. A missing object or method, or a result that is not a List&lt;string&gt;,
        /// gives an empty list, and an exception is logged and also gives an empty list.
        /// </summary>
        internal override List<string> GetSubList(string serviceName,List<string> groups, bool addServiceName)
        {
            try
            {
                var tagCmd = ServerHostManager.GetServerHost().Project.Objects?["TagCommand"];
                if (tagCmd != null)
                {
                    var methodInfo = tagCmd.GetType().GetMethod("GetNetServiceTagNames");
                    if (methodInfo != null)
                    {
                        if (DynamicEmitCalls.GetMethodInvoker(methodInfo).Invoke(tagCmd, new object[] { serviceName, groups, addServiceName })
                            is List<string> tags)
                            return tags;
                    }
                }
                return new List<string>();
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
                return new List<string>();
            }
        }
    }
}
