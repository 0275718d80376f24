/*
 * Shows the state of a RedundancyServer in three grids and lets the user force a switch. At
 * construction, Display builds the state rows, the connection rows and the service rows from the
 * server's settings, and keeps a dictionary from each row's name to its row object. Sync later
 * reads the ServiceManager's container and monitor and writes the values into those row objects on
 * the UI thread, and Stop blanks the connection fields. Switch_Click sends a forced switch through
 * ServiceManager.Switch, but only when the service manager is running, the connected row reads
 * true and no earlier switch is pending.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.RDDC;
using ZALVIRIO.SCADA.RDDC.Common;
using ZALVIRIO.SCADA.RDDC.Interface;
using ZALVIRIO.SCADA.RDDC.Model;
using ZALVIRIO.SCADA.Runner.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.Runner.View
{
    /// <summary>
    /// RDDCView.xaml 的交互逻辑
    /// </summary>
    public partial class RDDCView : UserControl
    {
        #region 固定信息
        private const string Left_IsConnected = "是否连接";
        private const string Left_ProjectState = "冗余状态";
        private const string Left_ObjectsCount = "对象数量";
        private const string Left_DefaultPrimary = "默认主机";
        private const string Left_ServiceRequset = "服务请求";
        private const string Left_SubscribeRequest = "订阅请求";
        private const string Left_ServiceResponse = "服务应答";
        private const string Left_SubscribeResponse = "订阅应答";
        private const string Left_HeartBeat = "心跳";
        private const string Left_Lock = "锁";
        private const string Left_Session = "会话";
        #endregion

        /// <summary>
        /// Maps each state name to its row, so Sync, Stop and Switch_Click can update or read a row
        /// by its constant name; DisplayLeftDg fills it.
        /// </summary>
        private Dictionary<string, StateItem> _leftDgDic = new Dictionary<string, StateItem>();
        /// <summary>
        /// True while a forced switch is pending; set in Switch_Click and cleared only in the
        /// Switch callback, so repeated clicks are ignored until then.
        /// </summary>
        private bool _isClicked = false;

        private readonly RedundancyServer _redundancyServer;
        private readonly RDDCCommand _rddcCommand;
        private readonly IProject _project;

        /// <summary>
        /// Filled by DisplayConnDg and keyed by row name; Sync and Stop look up the "HostName" row
        /// here.
        /// </summary>
        private Dictionary<string, ConnItem> _connDic;
        /// <summary>
        /// Filled by DisplayServices and keyed by service name, plus "ClockService" and "Total";
        /// Sync matches the monitor's dictionary keys against these names.
        /// </summary>
        private Dictionary<string, ServiceItem> _servicesDic;

        public RDDCView(RedundancyServer redundancyServer)
        {
            InitializeComponent();
            _redundancyServer = redundancyServer;
            _rddcCommand = _redundancyServer.Command as RDDCCommand;
            _project = redundancyServer.ModuleContext.Host;

            // Display has to run in the constructor because Sync, Stop and Switch_Click index the
            // dictionaries it creates.
            Display();
        }

        private void DisplayLeftDg()
        {
            // The order of this list sets the row order shown in LeftDg.
            List<string> stateNames = new List<string>();
            stateNames.Add(Left_IsConnected);
            stateNames.Add(Left_ProjectState);
            stateNames.Add(Left_Session);
            stateNames.Add(Left_ObjectsCount);
            stateNames.Add(Left_DefaultPrimary);
            stateNames.Add(Left_HeartBeat);
            stateNames.Add(Left_ServiceRequset);
            stateNames.Add(Left_SubscribeRequest);
            stateNames.Add(Left_ServiceResponse);
            stateNames.Add(Left_SubscribeResponse);

            var stateItems = new System.Collections.ObjectModel.ObservableCollection<StateItem>();

            foreach (var item in stateNames)
            {
                var state = new StateItem() { Name = item };
                stateItems.Add(state);
                // The indexer assignment means a repeated name replaces the earlier entry instead
                // of throwing.
                _leftDgDic[state.Name] = state;
            }

            LeftDg.ItemsSource = stateItems;
        }

        private void DisplayConnDg()
        {
            _connDic = new Dictionary<string, ConnItem>();

            var connItems = new System.Collections.ObjectModel.ObservableCollection<ConnItem>();

            // The communication settings supply the local and remote endpoints shown as the "IP",
            // "Port" and "IP2" rows.
            var res = _redundancyServer.Settings.Communication;

            // Shows the first address of each side; FirstOrDefault gives null, and so an empty
            // cell, when a list has no addresses.
            var ipItem = new ConnItem()
            {
                Name = "IP",
                Local = res.Local.IPs.FirstOrDefault(),
                Remote = res.Remote.IPs.FirstOrDefault()
            };
            connItems.Add(ipItem);

            var portItem = new ConnItem()
            {
                Name = "Port",
                Local = res.Local.Port.ToString(),
                Remote = res.Remote.Port.ToString()
            };
            connItems.Add(portItem);

            // The host name is not in the settings, so this row starts empty and Sync fills it
            // from the monitor.
            var hostnameItem = new ConnItem()
            {
                Name = "HostName"
            };
            connItems.Add(hostnameItem);

            // The second-address row appears only when NetworkRDDCEnabled is set; with a single
            // address in a list, the Count > 1 check leaves that side null.
            if (res.NetworkRDDCEnabled)
            {
                var ip2Item = new ConnItem()
                {
                    Name = "IP2",
                    Local = res.Local.IPs.Count > 1 ? res.Local.IPs[1] : null,
                    Remote = res.Remote.IPs.Count > 1 ? res.Remote.IPs[1] : null
                };
                connItems.Add(ip2Item);
            }

            ConnecDg.ItemsSource = connItems;

            // Add throws on a repeated key; the row names built above are fixed and distinct.
            foreach (var item in connItems)
            {
                _connDic.Add(item.Name, item);
            }
        }

        private void DisplayServices()
        {
            _servicesDic = new Dictionary<string, ServiceItem>();

            var serviceItems = new System.Collections.ObjectModel.ObservableCollection<ServiceItem>();

            // The module info is used only to show a friendlier name; a service with no entry
            // shows its raw name.
            var sysInfos = ServerHostManager.GetModuleSysInfos();
            foreach (var item in _redundancyServer.Settings.ProvidedServices.Services)
            {
                var serviceItem = new ServiceItem()
                {
                    DisplayName = sysInfos.ContainsKey(item) ? sysInfos[item].DisplayName : item,
                    Name = item
                };

                serviceItems.Add(serviceItem);
            }

            // The clock row takes the name "ClockService", so Sync updates it only when the
            // monitor's dictionaries use that same key.
            if (_redundancyServer.Settings.ProvidedServices.ClockSync.Enabled)
            {
                var serviceItem = new ServiceItem()
                {
                    Name = "ClockService",
                    DisplayName = "时钟同步"
                };
                serviceItems.Add(serviceItem);
            }

            // The "Total" row is always added last, which lets Sync index it directly without a
            // lookup check.
            var total = new ServiceItem()
            {
                Name = "Total",
                DisplayName = "总计"
            };
            serviceItems.Add(total);

            // Add throws ArgumentException if a configured service repeats or is named
            // "ClockService" or "Total", since these share the dictionary's key space.
            foreach (var item in serviceItems)
            {
                _servicesDic.Add(item.Name, item);
            }

            ServicesDg.ItemsSource = serviceItems;
        }

        private void Display()
        {
            DisplayLeftDg();
            DisplayConnDg();
            DisplayServices();
        }

        public void Sync()
        {
            // The update is wrapped in a delegate so it runs on the control's dispatcher thread,
            // because the grid rows are bound to the UI.
            Action sync = () =>
            {
                IContainer container = _redundancyServer.ServiceManager.GetContainer();

                // Convert.ToString on a bool gives "True" or "False"; Switch_Click compares this
                // text with Convert.ToString(true).
                _leftDgDic[Left_IsConnected].State = Convert.ToString(_redundancyServer.ServiceManager.Connected);
                // When there is no session, the null-conditional operator yields null, and the
                // cell shows empty.
                _leftDgDic[Left_Session].State = container.RddcSession?.Running.ToString();
                _leftDgDic[Left_ProjectState].State = Convert.ToString(_redundancyServer.ServiceManager.RDDCState);
                // If _project is null, the nullable count converts to an empty string.
                _leftDgDic[Left_ObjectsCount].State = Convert.ToString(_project?.Objects.Count);
                _leftDgDic[Left_DefaultPrimary].State = container.Monitor.DefaultPrimary;

                // Each monitor time is formatted as hours, minutes, seconds and milliseconds, for
                // example 14:03:07.125.
                _leftDgDic[Left_HeartBeat].State = container.Monitor.HeartBeat.ToString("HH:mm:ss.fff");
                _leftDgDic[Left_ServiceRequset].State = container.Monitor.ServiceRequest.ToString("HH:mm:ss.fff");
                _leftDgDic[Left_SubscribeRequest].State = container.Monitor.SubscribeRequest.ToString("HH:mm:ss.fff");
                _leftDgDic[Left_ServiceResponse].State = container.Monitor.ServiceResponse.ToString("HH:mm:ss.fff");
                _leftDgDic[Left_SubscribeResponse].State = container.Monitor.SubscribeResponse.ToString("HH:mm:ss.fff");

                if (_connDic.TryGetValue("HostName", out ConnItem hostItem))
                {
                    hostItem.Local = container.Monitor.LocalHostName;
                    hostItem.Remote = container.Monitor.RemoteHostName;
                }

                // With no services monitor the delegate returns early; the state and host-name
                // rows above have already been updated, but the service rows keep their last
                // values.
                var servicesMonitor = container.Monitor.ServicesMonitor;
                if (servicesMonitor == null)
                {
                    return;
                }

                // The aggregate figures go straight into the "Total" row, which DisplayServices
                // always creates.
                _servicesDic["Total"].ObjectsSerializeTime = servicesMonitor.SerializeOrDeserializeObjectsTime;
                _servicesDic["Total"].ServicesSerializeTime = servicesMonitor.SerializeOrDeserializeServicesTime;
                _servicesDic["Total"].ObjectsCount = servicesMonitor.ObjectsCount;
                _servicesDic["Total"].ServicesCallTime = servicesMonitor.ServicesTime;

                // Only keys that match a displayed service row are applied; other keys from the
                // monitor are skipped.
                foreach (var item in servicesMonitor.SerializeOrDeserializeObjectsTimeDic)
                {
                    if (_servicesDic.TryGetValue(item.Key, out ServiceItem serviceItem))
                    {
                        serviceItem.ObjectsSerializeTime = item.Value.Value;
                    }
                }

                foreach (var item in servicesMonitor.SerializeOrDeserializeServicesTimeDic)
                {
                    if (_servicesDic.TryGetValue(item.Key, out ServiceItem serviceItem))
                    {
                        serviceItem.ServicesSerializeTime = item.Value.Value;
                    }
                }

                foreach (var item in servicesMonitor.ObjectsCountDic)
                {
                    if (_servicesDic.TryGetValue(item.Key, out ServiceItem serviceItem))
                    {
                        serviceItem.ObjectsCount = item.Value.Value;
                    }
                }

                foreach (var item in servicesMonitor.ServicesTimeDic)
                {
                    if (_servicesDic.TryGetValue(item.Key, out ServiceItem serviceItem))
                    {
                        serviceItem.ServicesCallTime = item.Value.Value;
                    }
                }
            };

            // BeginInvoke queues the update and returns at once, so Sync does not wait for the
            // grid values to be written.
            Dispatcher.BeginInvoke(sync);
        }

        private void Switch_Click(object sender, RoutedEventArgs e)
        {
            // The log entry is written before the guards, so a click that is ignored is still
            // logged.
            Log.Logger.Info("冗余手动切换");
            if (!_redundancyServer.ServiceManager.Running)
            {
                return;
            }

            // This relies on the text written by Sync; before the first Sync, or after Stop sets
            // it to null, the check fails and no switch is sent.
            if (_leftDgDic[Left_IsConnected].State != Convert.ToString(true))
            {
                return;
            }

            if (_isClicked)
            {
                return;
            }
            // The flag and the disabled button together block re-entry until the switch callback
            // runs.
            _isClicked = true;

            (sender as Button).IsEnabled = false;
            // The callback uses Dispatcher.Invoke to re-enable the button and clear the flag on
            // the UI thread, whatever thread Switch calls it from.
            _redundancyServer.ServiceManager.Switch(
                (object o) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        (sender as Button).IsEnabled = true;
                        _isClicked = false;
                    }));
                },
                SwitchState.Force
            );
        }

        public void Stop()
        {
            // Stop clears only these fields and the remote host name; the other rows keep their
            // last values until the next Sync. Clearing IsConnected also makes Switch_Click refuse
            // until Sync runs again.
            _leftDgDic[Left_IsConnected].State = null;
            _leftDgDic[Left_ProjectState].State = null;

            if (_connDic.TryGetValue("HostName", out ConnItem hostItem))
            {
                hostItem.Remote = null;
            }
        }
    }
}
