/*
 * Holds the alarm module's group tree and rule templates, creating empty defaults on first read,
 * and starts or stops them as a unit for one AlarmServer. Templates start before the groups, since
 * each alarm item looks up its template in DicRuleTemplate when it starts. On Stop, the templates
 * are stopped after the groups.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// Owns the group tree and the templates of the alarm module.
    /// </summary>
    public class AlarmManager : BaseObject
    {
        private AlarmGroup _rootGroup;

        private AlarmTemplate _alarmTemplate;

        private Dictionary<string, RuleTemplate> _dicRuleTemplate;

        public AlarmManager()
        {
            Name = "AlarmManager";
        }

        public AlarmGroup RootGroup
        {
            // The default root is named Alarm and has the manager as its parent. That parent is no
            // AlarmGroup, so the root's FullName is just Alarm, and a child group Pumps becomes
            // Alarm.Pumps.
            get => _rootGroup ?? (_rootGroup = new AlarmGroup { Name = "Alarm", Parent = this });
            set => _rootGroup = value;
        }

        public AlarmTemplate AlarmTemplate
        {
            get => _alarmTemplate ?? (_alarmTemplate = new AlarmTemplate { Parent = this });
            set => _alarmTemplate = value;
        }

        /// <summary>
        /// The templates by name; built from AlarmTemplate when first read, the editor keeps both
        /// the same.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, RuleTemplate> DicRuleTemplate
        {
            // When several templates share a name, only the first is kept; for example, templates
            // A, B, A give the keys A and B, mapped to the earlier A.
            get => _dicRuleTemplate ?? (_dicRuleTemplate = AlarmTemplate.Templates.GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First()));
            set => _dicRuleTemplate = value;
        }

        public void Start(AlarmServer server)
        {
            foreach (var template in DicRuleTemplate.Values)
            {
                template.Start();
            }
            RootGroup.Start(server);
        }

        public void Stop()
        {
            RootGroup.Stop();
            foreach (var template in DicRuleTemplate.Values)
            {
                template.Stop();
            }
        }
    }
}
