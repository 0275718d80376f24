/*
 * One network service: a collection of service modules with a connection channel to a remote node.
 * Start creates the NetServiceChannel from Config and ConnectionPath, starts it, then starts each
 * module, and Stop reverses that order. The keys and values used for browsing are not the modules
 * but this service's tags, fetched by reflection from the project's TagCommand and IOCommand
 * objects by the service's Name. The indexer, by contrast, resolves a name to a module.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.NetService.NetServiceModules;
using ZALVIRIO.SCADA.Tag;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetService: BaseObjCollection<IBaseObject>,IController
    {
        private ObjectCollection<NetService, BaseServiceModule> _serviceModules;
        public ObjectCollection<NetService, BaseServiceModule> ServiceModules
        {
            get { return _serviceModules??(_serviceModules = new ObjectCollection<NetService, BaseServiceModule>(this)); }
            set { _serviceModules = value; }
        }

        private NetServiceConfig _config;

        public NetServiceConfig Config
        {
            get { return _config ?? (_config = new NetServiceConfig()); }
            set { _config = value; }
        }

        private string _connectionPath;
        /// <summary>
        /// Path of a project object; when it names a BoolTag, the channel keeps that tag set to the
        /// connection state. Change notification fires only on an actual change.
        /// </summary>
        [Reference("关联变量", false)]
        public string ConnectionPath
        {
            get { return _connectionPath; }
            set
            {
                if (_connectionPath != value)
                {
                    _connectionPath = value;
                    OnPropertyChanged("ConnectionPath");
                }
            }
        }
        [JsonIgnore]
        public NetServiceChannel NetServiceChannel { get; set; }

        [JsonIgnore]
        public bool IsRunning { get; protected set; }
        [JsonIgnore]
        public ControllerStatus Status { get; protected set; }

        public bool Exit()
        {
            if (IsRunning)
                Stop();
            return true;
        }

        public bool Init()
        {
            return true;
        }
        public bool Start()
        {
            // A repeated Start returns true and does nothing. The channel is made on the first
            // start only and reused afterwards, so later changes to Config or ConnectionPath do
            // not reach it.
            if (IsRunning) return true;
            IsRunning = true;
            if (NetServiceChannel == null)
                NetServiceChannel = new NetServiceChannel(Config, ConnectionPath, this);
            NetServiceChannel.Start();
            // Modules start after the channel, so a module server that reads NetServiceChannel
            // from its parent finds it set.
            foreach (var serviceModule in ServiceModules)
            {
                serviceModule.Start();
            }
            return true;
        }

        public bool Stop()
        {
            if (!IsRunning) return true;
            IsRunning = false;
            // Modules stop before the channel disposes the client they read through.
            foreach (var serviceModule in ServiceModules)
            {
                serviceModule.Stop();
            }
            NetServiceChannel.Stop();
            return true;
        }

        public override IBaseObject this[string name] => ServiceModules[name];

        /// <summary>
        /// Tag names come first, from TagCommand.GetNetTagGroup(Name), then IO tag names from
        /// IOCommand.GetNetIOTagGroup(Name); a missing object, method or group skips that part. Any
        /// exception is swallowed and the names gathered so far are returned, so an empty list can
        /// mean either no tags or a failure.
        /// </summary>
        public override List<string> GetKeys()
        {
            var list = new List<string>();
            try
            {
                var tagCmd = ServerHostManager.GetServerHost().Project.Objects?["TagCommand"];
                if (tagCmd != null)
                {
                    var methodInfo = tagCmd.GetType().GetMethod("GetNetTagGroup");
                    if (methodInfo != null)
                    {
                        var tagGp = DynamicEmitCalls.GetMethodInvoker(methodInfo).Invoke(tagCmd, new object[] { Name }) as TagGroup;
                        if (tagGp != null)
                            list.AddRange(tagGp.GetKeys());
                    }
                }
                var ioCmd = ServerHostManager.GetServerHost().Project.Objects?["IOCommand"];
                if (ioCmd != null)
                {
                    var methodInfo = ioCmd.GetType().GetMethod("GetNetIOTagGroup");
                    if (methodInfo != null)
                    {
                        var ioGp = DynamicEmitCalls.GetMethodInvoker(methodInfo).Invoke(ioCmd, new object[] { Name }) as TagGroup;
                        if (ioGp != null)
                            list.AddRange(ioGp.GetKeys());
                    }
                }
            }
            catch { }

            return list;
        }

        /// <summary>
        /// Same lookup as GetKeys, returning the tag objects in the same order: general tags, then
        /// IO tags.
        /// </summary>
        public override List<IBaseObject> GetValues()
        {
            var list = new List<IBaseObject>();
            try
            {
                var tagCmd = ServerHostManager.GetServerHost().Project.Objects?["TagCommand"];
                if (tagCmd != null)
                {
                    var methodInfo = tagCmd.GetType().GetMethod("GetNetTagGroup");
                    if (methodInfo != null)
                    {
                        var tagGp = DynamicEmitCalls.GetMethodInvoker(methodInfo).Invoke(tagCmd, new object[] { Name }) as TagGroup;
                        if (tagGp != null)
                            list.AddRange(tagGp.GetValues());
                    }
                }
                var ioCmd = ServerHostManager.GetServerHost().Project.Objects?["IOCommand"];
                if (ioCmd != null)
                {
                    var methodInfo = ioCmd.GetType().GetMethod("GetNetIOTagGroup");
                    if (methodInfo != null)
                    {
                        var ioGp = DynamicEmitCalls.GetMethodInvoker(methodInfo).Invoke(ioCmd, new object[] { Name }) as TagGroup;
                        if (ioGp != null)
                            list.AddRange(ioGp.GetValues());
                    }
                }
            }
            catch (Exception) { }

            return list;
        }

        /// <summary>
        /// With a parent, the check is handed to that parent with no further parent; otherwise a
        /// name counts as unique when the module lookup returns null.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return parent != null ? parent.IsUniqueName(name, null) : ServiceModules[name] == null;
        }
    }
}
