/*
 * Hosts a project's network services as a runner. Load reads a NetServiceGroup from a JSON file,
 * falls back to an empty group, and ties that group and a new NetServerCommand to this runner.
 * Start brings up the shared SocketApiServer, then starts each NetService in the group; Stop takes
 * them down in reverse order. Status goes INIT, STARTING, STARTED on start, and STOPING then back
 * to INIT on stop, while IsRunning makes a repeated Start or Stop return false. NetServiceGroup
 * must be set, normally by Load, before Start or Stop, since both walk its services.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.NetService.Helper;
using System;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetServer : Runner
    {
        public override string ClassType
        {
            // Yields the type's full name, a comma and the file name of the assembly's manifest
            // module; the empty setter keeps deserialized or assigned values from changing it.
            get { return typeof(NetServer).FullName + "," + typeof(NetServer).Assembly.ManifestModule.Name; }
            set { }
        }

        /// <summary>
        /// 脚本方法接口
        /// </summary>
        [JsonIgnore]
        public override IBaseCommand Command
        {
            get { return NetServerCommand; }
            // A value that is not a NetServerCommand is stored as null.
            set { NetServerCommand = value as NetServerCommand; }
        }

        [JsonIgnore]
        public NetServerCommand NetServerCommand { get; set; }
        
        SocketApiServer _socketApiServer;
        
        [JsonIgnore]
        public SocketApiServer SocketApiServer
        {
            get
            {
                // Created on first access, so Start and Stop share one instance unless the setter
                // replaces it.
                if (_socketApiServer == null)
                    _socketApiServer = new SocketApiServer();
                return _socketApiServer;
            }
            set { _socketApiServer = value; }
        }

        [Script(ScriptType = ScriptType.Collection)]
        public NetServiceGroup NetServiceGroup { get; set; }
       

        public override bool Exit()
        {
            if (IsRunning)
                Stop();
            return true;
        }

        public override bool Init()
        {
            Status = ControllerStatus.INIT;
            EventHelper.RegisterEvent();
            return true;
        }

        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(FileName);
            Repository.Load(typeof(NetServiceGroup));
            NetServiceGroup = Repository.Model as NetServiceGroup;
            if (NetServiceGroup==null)
                NetServiceGroup =new NetServiceGroup();
            NetServiceGroup.Parent = this;
            NetServerCommand = new NetServerCommand(this);
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            return Save(fileName, NetServiceGroup);
        }

        public override bool Start()
        {
            if (IsRunning) return false;

            IsRunning = true;
            Status = ControllerStatus.STARTING;
            // The socket server comes up first; a service that throws on start is logged and
            // skipped, so the rest still start.
            SocketApiServer.Start();
            foreach (var netService in NetServiceGroup.NetServices)
            {
                try
                {
                    netService.Start();
                }
                catch (Exception e)
                {
                    Logger.Warn($"start net service {netService.Name} fail, messgae{Environment.NewLine}{e.Message}");
                }
            }
            Status = ControllerStatus.STARTED;
            return true;
        }

        public override bool Stop()
        {
            if (!IsRunning) return false;
            IsRunning = false;
            Status = ControllerStatus.STOPING;
            foreach (var netService in NetServiceGroup.NetServices)
            {
                netService.Stop();
            }
            SocketApiServer.Stop();

            Status = ControllerStatus.INIT;
            return true;
        }
    }
}
