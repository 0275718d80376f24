/*
 * Keeps a bindable list of alarm records for one gateway up to date by polling the gateway's
 * channel on a background thread. When the parent gateway's project is in StandBy, each cycle
 * fetches the alarms not yet recovered and rebuilds the list from them. Otherwise the loop keeps a
 * subscription: it subscribes again, clearing the list, whenever the gateway's current
 * subscription ids do not include SubscriID, and then merges the records returned for that id.
 * List edits run through the dispatcher given to SetDispatcher when one is set, or on the polling
 * thread when none is. Dispose removes the subscription and clears the loop flag, and the loop
 * ends the next time it checks that flag.
 */
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.UICommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayAlarmViewModel : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 获取报警线程
        /// </summary>
        private Thread GetAlarmTh;

        /// <summary>
        ///     当前对象线程
        /// </summary>
        private Dispatcher _dispatcher;

        /// <summary>
        ///     上级实施对象
        /// </summary>
        private GatewayViewModel _gatewayViewModel;

        /// <summary>
        ///     是否被选择
        /// </summary>
        private bool _IsSelected;

        /// <summary>
        /// Subscription id returned by the remote SubscribeAlarm call. It is 0 until a subscription
        /// is taken, and the polling loop fetches records only when the value is above 0.
        /// </summary>
        public long SubscriID = 0;

        /// <summary>
        ///     名称
        /// </summary>
        private string _name;
        
        /// <summary>
        ///     通信通道
        /// </summary>
        public IGatewayChannel Channel { get; set; }

        /// <summary>
        /// Returns false when there is no parent view model, which sends the polling loop down the
        /// subscription path instead of the snapshot path.
        /// </summary>
        public bool IsStandbyState()
        {
            return _gatewayViewModel?.InnerProjectState == Common.ProjectState.StandBy;
        }


        /// <summary>
        ///     是否被选择
        /// </summary>
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        ///     连接名称
        /// </summary>
        [DisplayName("设备名称")]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }


        /// <summary>
        ///     子对象集合
        /// </summary>
        public ObservableCollection<AlarmRecord> Children
        {
            // The collection is created on first read, so the getter returns null only after a
            // caller assigns null through the setter.
            get => _chiildren ?? (_chiildren = new ObservableCollection<AlarmRecord>());
            set
            {
                _chiildren = value;
                OnPropertyChanged("Children");
            }
        }

        /// <summary>
        ///     设置当前线程
        /// </summary>
        /// <param name="dispatcher"></param>
        internal void SetDispatcher(Dispatcher dispatcher)
        {
            // Until this is called, the polling thread edits Children directly. Once it is set,
            // each edit is marshalled through Invoke.
            _dispatcher = dispatcher;
        }

        #region 构造函数

        /// <summary>
        /// Loop condition for the polling thread. Only Dispose clears it.
        /// </summary>
        private bool _isAlive = true;
        private ObservableCollection<AlarmRecord> _chiildren;

        /// <summary>
        /// Init runs last, so polling starts as soon as the object exists. This can be before
        /// SetDispatcher has been called.
        /// </summary>
        public GatewayAlarmViewModel(GatewayViewModel gatewayViewModel)
        {
            _gatewayViewModel = gatewayViewModel;
            Channel = gatewayViewModel.Channel;
            Init();
        }

        /// <summary>
        ///     初始化
        /// </summary>
        private void Init()
        {
            // The first call creates and starts the thread. Later calls call Start again only for
            // the three thread states listed.
            if (GetAlarmTh == null)
            {
                GetAlarmTh = new Thread(GetAlarmList);
                GetAlarmTh.Start();
            }
            else
            {
                if (GetAlarmTh.ThreadState == ThreadState.Unstarted
                    || GetAlarmTh.ThreadState == ThreadState.Aborted
                    || GetAlarmTh.ThreadState == ThreadState.Stopped)
                {
                    GetAlarmTh.Start();
                }
            }
        }

        /// <summary>
        /// Polls once a second while _isAlive is true. An exception is logged and the next cycle
        /// runs 2 s later.
        /// </summary>
        private void GetAlarmList()
        {
            while (_isAlive)
            {
                try
                {
                    // While the channel reports no connection, nothing is requested and the loop
                    // only sleeps for 1 s.
                    if (Channel.Connection)
                    {
                        if(IsStandbyState())
                        {
                            // Snapshot path: the whole list is cleared and refilled every cycle. A
                            // null reply leaves the list as it was.
                            var alarms = GetAllAlarmRecordsNoRevoceryAlarm();
                            if (alarms != null)
                            {
                                if (_dispatcher != null)
                                {
                                    // Invoke blocks the polling thread until the dispatcher thread
                                    // has run the whole clear-and-refill, so the refill is applied
                                    // as one unit on that thread.
                                    _dispatcher?.Invoke(() =>
                                    {
                                        Children?.Clear();
                                        foreach (var item in alarms)
                                        {
                                            AnalysisAlarmRecored(item);
                                        }
                                    });
                                }
                                else
                                {
                                    Children?.Clear();
                                    foreach (var item in alarms)
                                    {
                                        AnalysisAlarmRecored(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // On the first cycle SubscriID is 0, so this branch runs unless the
                            // gateway itself lists 0. The old records are dropped before a new
                            // subscription id is stored.
                            if (!CheckSubID())
                            {
                                if (_dispatcher != null)
                                {
                                    _dispatcher?.Invoke(() =>
                                    {
                                        Children?.Clear();
                                    });
                                }
                                else
                                {
                                    Children?.Clear();
                                }
                                SubscriID = SubscribeAlarm();
                            }
                            if (SubscriID > 0)
                            {
                                // Subscription path: returned records are merged into the existing
                                // list without clearing it. An empty or null reply changes
                                // nothing.
                                var alarms = GetAlarms(SubscriID);
                                if (alarms != null && alarms.Count > 0)
                                {
                                    if (_dispatcher != null)
                                    {
                                        _dispatcher?.Invoke(() =>
                                        {
                                            foreach (var item in alarms)
                                            {
                                                AnalysisAlarmRecored(item);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        foreach (var item in alarms)
                                        {
                                            AnalysisAlarmRecored(item);
                                        }
                                    }
                                }
                            }
                        }
                        
                    }
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex.ToString());
                    Thread.Sleep(2000);
                }
            }
        }


        /// <summary>
        /// Matches an incoming record against the list by TriggerTime, AlarmType, AlarmRuleType,
        /// LinkAlarmPath and AlarmSource. With no match, the record is appended. If it matches and
        /// has status AlarmRevoceryUnknow, the old entry is removed. Any other match replaces the
        /// old entry at the same position: for example, a match at index 3 is removed and the new
        /// record is inserted at 3, so the rows do not reorder. It must run on the thread that owns
        /// Children.
        /// </summary>
        private void AnalysisAlarmRecored(AlarmRecord alarm)
        {
            var oldItem =
                Children?
                    .FirstOrDefault(p =>
                        p.TriggerTime == alarm.TriggerTime &&
                        p.AlarmType == alarm.AlarmType &&
                        p.AlarmRuleType == alarm.AlarmRuleType &&
                        p.LinkAlarmPath == alarm.LinkAlarmPath &&
                        p.AlarmSource == alarm.AlarmSource);

            if (oldItem == null)
            {
                Children.Add(alarm);
            }
            else
            {
                if (alarm.AlarmStatus == ZALVIRIO.SCADA.Alarm.Interface.AlarmStatus.AlarmRevoceryUnknow)
                {
                    Children.Remove(oldItem);
                }
                else
                {
                    var oldIndex = Children.IndexOf(oldItem);
                    Children.Remove(oldItem);
                    Children.Insert(oldIndex, alarm);
                }
            }
        }

        public long SubscribeAlarm()
        {
            // Returns the id the gateway assigns. Callers treat only values above 0 as a valid
            // subscription.
            return Channel.ExecRemoteMethod<long>("SubscribeAlarm");
        }

        public bool RemoverSubscribeAlarm(long id)
        {
            // Returns false when Channel is null. Dispose passes whatever SubscriID currently
            // holds, including 0.
            return Channel?.ExecRemoteMethod<bool>("RemoveSubcribe", new object[] { id }) ?? false;
        }

        public List<AlarmRecord> GetAlarms(long id)
        {
            var retVal= Channel.ExecRemoteMethod<List<AlarmRecord>>("GetAllAlarmRecords", new object[] { id });
            return retVal;
        }

        public List<AlarmRecord> GetAllAlarmRecordsNoRevoceryAlarm()
        {
            var retVal = Channel.ExecRemoteMethod<List<AlarmRecord>>("GetAllAlarmRecordsNoRevoceryAlarm");
            return retVal;
        }

        public bool CheckSubID()
        {
            // Lists the subscription ids the gateway currently holds.
            var subscribes = Channel.ExecRemoteMethod<List<long>>("GetCurrentSubscribeId");
            // Returns false when the gateway answers null; otherwise true if any listed id equals
            // SubscriID.
            return subscribes != null && subscribes.Any((t) => t == this.SubscriID);
        }

        /// <summary>
        /// 确认报警
        /// </summary>
        /// <returns></returns>
        public bool AckAlarm(Dictionary<string, object> keyValues)
        {
            try
            {
                // Any exception from the channel is caught and reported only as a false return
                // value.
                Channel.AckedAlarm(keyValues);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool GetManager()
        {
            // Stores the new id and reports success only when the id is above 0.
            SubscriID = SubscribeAlarm();
            return (SubscriID > 0);
        }

        #endregion

        #region 属性

        #region 报警界面展示属性

        private AlarmRecord _selectedAlarmViewModel;

        /// <summary>
        /// 报警界面当前选择报警
        /// </summary>
        public AlarmRecord SelectedAlarmViewModel
        {
            get => _selectedAlarmViewModel;
            set
            {
                _selectedAlarmViewModel = value;
                OnPropertyChanged("SelectedAlarmViewModel");
            }
        }

        #endregion
        #endregion

        #region 公开方法

        /// <summary>
        ///     返回指定报警的报警信息
        /// </summary>
        /// <param name="item">报警</param>
        /// <returns></returns>
        public Dictionary<string, object> ToStringList(AlarmRecord item)
        {
            // Holds the same five fields AnalysisAlarmRecored uses to match records, so the
            // dictionary identifies one alarm the same way the list does.
            return new Dictionary<string, object>
            {
                {"TriggerTime", item.TriggerTime},
                {"LinkAlarmPath", item.LinkAlarmPath},
                {"AlarmRuleType", item.AlarmRuleType},
                {"AlarmType", item.AlarmType},
                {"AlarmSource", item.AlarmSource}
            };
        }

        #endregion

        #region 接口实现

        public void Dispose()
        {
            // The subscription is removed before the loop flag is cleared. A cycle already in
            // progress can still finish, and the loop exits at its next check of _isAlive.
            // SubscriID keeps its value afterwards.
            RemoverSubscribeAlarm(SubscriID);
            _isAlive = false;
            Children.Clear();
            _dispatcher = null;
        }

        #endregion
    }

}
