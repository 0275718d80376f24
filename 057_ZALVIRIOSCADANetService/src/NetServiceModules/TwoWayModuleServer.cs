/*
 * Keeps a module's remote tags and their local copies in step on a background thread that polls
 * once a second. Start takes the service name and channel from the parent NetService and starts
 * Scan. Each pass subscribes on the remote if needed, writes remote value changes into the
 * prefixed local tags, and sends local tag changes back. _syncedValues holds the last value
 * exchanged for each local name, so a value just taken from the remote is not sent back to it.
 * Stop ends both subscriptions and clears IsInit, so the next start subscribes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.NetService.Helper;

namespace ZALVIRIO.SCADA.NetService.NetServiceModules
{
    /// <summary>
    /// Keeps the remote objects of a module and their local copies ("&lt;Service&gt;." before the
    /// remote full name) equal: remote changes are written to the local copies, local changes to
    /// the remote objects.
    /// </summary>
    public class TwoWayModuleServer : BaseModuleServer
    {
        private readonly ApiService _local = new ApiService();
        /// <summary>
        /// Keyed by local full name and written both when a remote value is applied and when a
        /// local change is sent; entries stay through Stop.
        /// </summary>
        private readonly Dictionary<string, object> _syncedValues = new Dictionary<string, object>();
        /// <summary>
        /// While this is -1, SendLocalChanges does nothing; InitDataWhenStart sets it.
        /// </summary>
        private int _localSubID = -1;
        private Thread _scanThread;

        public TwoWayModuleServer(BaseServiceModule module)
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
            var service = this.Module.Parent as NetService;
            this.NetServiceName = service?.Name;
            if (this.NetServiceChannel == null)
                this.NetServiceChannel = service?.NetServiceChannel;
            // A scan thread still ending after a quick Stop is kept instead of starting a second.
            if (this.NetServiceChannel != null && _scanThread?.IsAlive != true)
            {
                _scanThread = new Thread(this.Scan) { IsBackground = true };
                _scanThread.Start();
            }
        }

        public override void Stop()
        {
            if (!IsStarted) return;
            IsStarted = false;
            // Resetting the id to -1 makes a later Scan pass subscribe on the remote again.
            RemoteClient?.UnSubscribe(this.RemoteSubID);
            this.RemoteSubID = -1;
            _local.Close();
            _localSubID = -1;
            IsInit = false;
        }

        /// <summary>
        /// Subscribes the local copies; their values from before the first exchange are not sent.
        /// </summary>
        protected override void InitDataWhenStart()
        {
            if (this.IsInit)
            {
                return;
            }
            var setting = this.Module.GetLocalSubSetting();
            if (setting != null)
            {
                _localSubID = _local.Subscribe(setting);
                // The new subscription already holds each tag's current value, and this take
                // throws them away.
                _local.GetSubscribedMessage(_localSubID);
            }
            this.IsInit = true;
        }

        /// <summary>
        /// Runs once a second until stopped; work is done only while the channel reports a link.
        /// </summary>
        private void Scan()
        {
            while (this.IsStarted)
            {
                try
                {
                    if (this.NetServiceChannel.IsConnection)
                    {
                        // A value of zero or less covers the -1 set by Stop and a subscribe that
                        // failed.
                        if (this.RemoteSubID <= 0)
                        {
                            this.RemoteSubID = RemoteClient.Subscribe(this.Module.GetRemoteSubSetting());
                        }
                        if (this.RemoteSubID > 0)
                        {
                            InitDataWhenStart();
                            var msg = RemoteClient.GetSubscribedMessage(this.RemoteSubID);
                            // A null message means the remote did not answer and is skipped.
                            // Succeed false means the remote no longer knows the id, so it
                            // subscribes again and takes data on the next pass.
                            if (msg != null && !msg.Succeed)
                            {
                                this.RemoteSubID = RemoteClient.Subscribe(this.Module.GetRemoteSubSetting());
                            }
                            else if (msg?.Data != null)
                            {
                                // Only value messages are applied; property messages are dropped.
                                this.SetLocalValues(msg.Data.OfType<ValueMsg>());
                            }
                            this.SendLocalChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnException(ex);
                }
                finally
                {
                    // The sleep is in finally, so a pass that throws still waits a second before
                    // the next try.
                    Thread.Sleep(1000);
                }
            }
        }

        private void SetLocalValues(IEnumerable<ValueMsg> msgs)
        {
            var objects = ServerHostManager.GetServerHost().Project.Objects;
            foreach (var msg in msgs)
            {
                // For example, service "Net1" and remote name "Dev.T1" give the local name
                // "Net1.Dev.T1".
                var localName = this.NetServiceName + "." + msg.FullName;
                if (objects.TryGetValue(localName, out var obj) && obj is ITag tag)
                {
                    // A value that fails to convert throws out to Scan's catch, which also skips
                    // SendLocalChanges for that pass.
                    tag.Value = msg.Value is IConvertible && tag.ValueType != null ? Convert.ChangeType(msg.Value, tag.ValueType) : msg.Value;
                    // The converted value is stored, so when the local subscription reports it,
                    // SendLocalChanges finds it equal and does not send it back.
                    _syncedValues[localName] = tag.Value;
                }
            }
        }

        /// <summary>
        /// Local values that differ from the last value exchanged for that copy go to the remote.
        /// </summary>
        private void SendLocalChanges()
        {
            if (_localSubID <= 0)
            {
                return;
            }
            var prefix = this.NetServiceName + ".";
            var changes = new List<ValueMsg>();
            foreach (var msg in _local.GetSubscribedMessage(_localSubID).Data.OfType<ValueMsg>())
            {
                // Names without this service's prefix are skipped, and so is a value equal to the
                // last one exchanged for that name.
                if (!msg.FullName.StartsWith(prefix) || (_syncedValues.TryGetValue(msg.FullName, out var synced) && Equals(synced, msg.Value)))
                {
                    continue;
                }
                _syncedValues[msg.FullName] = msg.Value;
                // The prefix is removed, so "Net1.Dev.T1" is written as "Dev.T1".
                changes.Add(new ValueMsg { FullName = msg.FullName.Substring(prefix.Length), Value = msg.Value });
            }
            if (changes.Count > 0)
            {
                // The result is not checked. The values are already in _syncedValues, so a write
                // the remote refuses is sent again only after the local value changes.
                RemoteClient.WriteValues(changes);
            }
        }
    }
}
