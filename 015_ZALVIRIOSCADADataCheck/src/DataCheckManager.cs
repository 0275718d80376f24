/*
 * Owns the root DataCheckGroup and a map from item full names to items. Start passes the owning
 * DataCheckServer to the root group, and that server is only found once the server's Load has set
 * Parent. Stop stops the tree and empties the map.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.DataCheck
{
    public class DataCheckManager : BaseObject

    {
        private Dictionary<string, IDataCheckItem> _alarmFullNameMap;

        private DataCheckGroup _rootGroup;

        public DataCheckGroup RootGroup
        {
            get
            {
                // The root is created lazily with the manager as its Parent; since that parent is
                // not a group, the root reports its full name as DataCheck.
                return _rootGroup ?? (_rootGroup = new DataCheckGroup
                {
                    Name = "DataCheck",
                    Parent = this
                });
            }
            set
            {
                _rootGroup = value;
            }
        }

        [JsonIgnore]
        public Dictionary<string, IDataCheckItem> AlarmFullNameMap
        {
            get
            {
                return _alarmFullNameMap ?? (_alarmFullNameMap = new Dictionary<string, IDataCheckItem>());
            }
            set
            {
                _alarmFullNameMap = value;
            }
        }

        public DataCheckManager()
        {
        }


        private void Test()
        {

        }

        public void Start()
        {
            RootGroup.Start(Parent as DataCheckServer);

        }

        /// <summary>
        /// Recursively adds every item under the given group, adding a group's own items before
        /// descending into its subgroups. If two items share a full name, the first one added is
        /// kept.
        /// </summary>
        private void InitMap(DataCheckGroup alarmGroup)
        {
            if (RootGroup == null)
            {
                return;
            }
            foreach (var item in alarmGroup.DataCheckItems)
            {
                if (!AlarmFullNameMap.ContainsKey(item.FullName))
                {
                    AlarmFullNameMap.Add(item.FullName, item);
                }
            }
            foreach (var childgroup in alarmGroup.DataCheckGroups)
            {
                InitMap(childgroup);
            }
        }

        public void Stop()
        {
            RootGroup.Stop();

            AlarmFullNameMap.Clear();

        }

        internal void Init()
        {


        }

    }
}
