/*
 * Pulls alarms from the remote node over a net service's channel. AlarmServiceModel subscribes to
 * one fixed alarm collection path with last-value caching. Its AlarmModuleServer runs a scan
 * thread once a second: while the channel is connected it subscribes if needed, loads the initial
 * alarms once, then fetches the subscribed message and hands any alarm data to the project's
 * AlarmCommand by reflection. Stop ends the loop, drops the subscription and clears IsInit, so the
 * next start reloads the initial alarms.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PublishSubscribe;
using ZALVIRIO.SCADA.NetService.Helper;
using System.Collections.Generic;
using System.Reflection;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    public class AlarmModuleServer : BaseModuleServer
    {
        /// <summary>
        /// Read when the server is constructed, so a server host must already exist when an alarm
        /// module is created.
        /// </summary>
        protected IProject _project = ServerHostManager.GetServerHost().Project;

        private volatile System.Threading.Thread _scanThread;

        public AlarmModuleServer(BaseServiceModule module)
        {
            this.Module = module;
        }

        public override void Start()
        {
            if (this.IsStarted)
            {
                return;
            }
            this.IsStarted = true;

            // Groups act only as a switch here: with no group marked used, the server counts as
            // started but no scan thread runs.
            if (this.Module.GetSubGroups().Count == 0)
            {
                return;
            }

            var service = this.Module.Parent as NetService;
            this.NetServiceName = service?.Name;
            // Taken from the parent service, which creates its channel before it starts its
            // modules.
            if (this.NetServiceChannel == null)
                this.NetServiceChannel = service.NetServiceChannel;
            if (this.Module.Parent is NetService)
            {
                // A new thread replaces any previous one, which then fails the thread check in
                // Scan and exits.
                _scanThread = new System.Threading.Thread(this.Scan);
                _scanThread.Start();
            }
        }

      

        public override void Stop()
        {
            if(!IsStarted)return;
            IsStarted = false;
            RemoteClient?.UnSubscribe(this.RemoteSubID);
            IsInit = false;
        }

        protected override void InitDataWhenStart()
        {
            if (!this.IsInit)
            {
                // Initial alarms are read once per start and subscription; an empty reply still
                // marks the data as loaded.
                string tag = RemoteClient.ReadInitAlarms();
                if (!string.IsNullOrEmpty(tag))
                {
                    // The reply string goes unchanged to AlarmCommand.SetIntiAlarmsFromRemote; a
                    // missing command or method is skipped silently.
                    var cmd = _project.Objects["AlarmCommand"];
                    MethodInfo method = cmd?.GetType().GetMethod("SetIntiAlarmsFromRemote");
                    if (method != null)
                        DynamicEmitCalls.GetMethodInvoker(method)?.Invoke(cmd, new object[] { tag });
                }
                this.IsInit = true;
            }
        }

        private void Scan()
        {
            while (this.IsStarted && System.Threading.Thread.CurrentThread == _scanThread)
            {
                try
                {
                    if (this.NetServiceChannel.IsConnection)
                    {
                        //订阅数据变化
                        if (this.RemoteSubID <= 0)
                        {
                            // An id of zero or less means there is no subscription; if Subscribe
                            // returns such a value, the next pass tries again.
                            SubSetting setting = this.Module.GetRemoteSubSetting();
                            this.RemoteSubID = RemoteClient.Subscribe(setting);
                        }
                        if (this.RemoteSubID > 0)
                        {
                            // Runs on every pass but reads only until IsInit is set.
                            InitDataWhenStart();
                            SubscribedMessage msg = RemoteClient.GetSubscribedMessage(this.RemoteSubID);
                            if (msg != null)
                            {
                                // A failed message means the subscription was lost (the other
                                // node restarted), so a new one is made and its id replaces the
                                // old, and the initial alarms are read again.
                                if (!msg.Succeed)
                                {
                                    this.RemoteSubID = RemoteClient.Subscribe(this.Module.GetRemoteSubSetting());
                                    this.IsInit = false;
                                }
                                else if (msg.Data != null && msg.Data.Count > 0)
                                {
                                    // Null or empty data is ignored, so AlarmCommand sees only
                                    // batches with at least one message.
                                    this.SynAlarmFromRemote(msg.Data);
                                }
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.WarnException(ex);
                }
                finally
                {
                    // The one-second pause also follows an exception, so a failing client is
                    // retried at that rate.
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }

        private void SynAlarmFromRemote(List<Msg> msgs)
        {
            var cmd = _project.Objects["AlarmCommand"];
            MethodInfo method = cmd?.GetType().GetMethod("UpdateAlarmsFromRemote");
            if (method != null)
                DynamicEmitCalls.GetMethodInvoker(method)?.Invoke(cmd, new object[]
                {
                    msgs
                });
        }
    }

    public class AlarmServiceModel : BaseServiceModule
    {
        [JsonIgnore]
        public override ServiceModuleType ServiceModuleType { get; } = ServiceModuleType.AlarmModule;

        /// <summary>
        /// Must match the string NetServiceModuleJsonConverter switches on to recreate this type.
        /// </summary>
        public override string ClassType { get; set; } = "AlarmServiceModel";

        public AlarmServiceModel()
        {
            // Name becomes "AlarmModule", the enum member's name.
            this.Name = this.ServiceModuleType.ToString();
            this.ModuleServer = new AlarmModuleServer(this);
        }

        internal override SubSetting GetRemoteSubSetting()
        {
            PullSubSetting setting = new PullSubSetting
            {
                Source = "NetService Alarm",
                ObjectPaths = this.GetSubList("", null, false),
                DataCacheMode = DataCacheMode.LastValue
            };
            return setting;
        }

        /// <summary>
        /// All arguments are ignored; the module always subscribes to the same single alarm
        /// collection path.
        /// </summary>
        internal override List<string> GetSubList(string serviceName, List<string> groups, bool addServiceName)
        {
            List<string> list = new List<string>()
            {
                "Alarm._AlarmRecordCollection._AlarmCollection"
            };
            return list;
        }
    }
}
