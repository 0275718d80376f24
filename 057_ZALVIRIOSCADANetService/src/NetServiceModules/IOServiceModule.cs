/*
 * Defines the IO service module, which gets its subscription paths from the project's IOCommand.
 * Also defines the JSON converter that rebuilds service modules from the ClassType value stored
 * with each one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    public class IOServiceModule : BaseServiceModule
    {
        [JsonIgnore]
        public override ServiceModuleType ServiceModuleType => ServiceModuleType.IOModule;

        public override string ClassType { get; set; } = "IOServiceModule";
        public IOServiceModule()
        {
            Name = ServiceModuleType.ToString();
            // The two-way server is created with the module, so a module built by the converter
            // already has one.
            ModuleServer=new TwoWayModuleServer(this);
        }
         
        internal override List<string> GetSubList(string serviceName, List<string> groups, bool addServiceName)
        {
            // Calls IOCommand.GetNetServiceTagNames(serviceName, groups, addServiceName) by
            // reflection. A missing command or method, or a result that is not a List<string>,
            // gives an empty list, as does an exception once it is logged.
            try
            {
                var ioCmd = ServerHostManager.GetServerHost().Project.Objects?["IOCommand"];
                if(ioCmd!=null)
                {
                    var methodInfo = ioCmd.GetType().GetMethod("GetNetServiceTagNames");
                    if (methodInfo != null)
                    {
                        if (DynamicEmitCalls.GetMethodInvoker(methodInfo).Invoke(ioCmd, new object[] { serviceName, groups,addServiceName })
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

    public class NetServiceModuleJsonConverter : BaseJsonConverter<BaseServiceModule>
    {
        public override BaseServiceModule CreateObject(Newtonsoft.Json.Linq.JObject jObject, Type objectType)
        {
            // Each case string matches that class's ClassType default, including
            // "AlarmServiceModel"; any other value falls back to the base converter.
            switch (jObject.GetValue("ClassType").ToString())
            {
                case "TagServiceModule":
                    return new TagServiceModule();
                case "IOServiceModule":
                    return new IOServiceModule();
                case "AlarmServiceModel":
                    return new AlarmServiceModel();
                default:
                    return base.CreateObject(jObject, objectType);
            }
        }
    }
}
