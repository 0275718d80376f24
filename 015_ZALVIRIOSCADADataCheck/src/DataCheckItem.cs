/*
 * Check item that tests a value against the rules of its RuleTemplate, passing each rule test to
 * IDataCheckRule.Check with the item itself as context. Start stores the server and starts the
 * template rules; Stop clears the server and stops them. GetDataCheckServer returns the stored
 * server, which is null before Start and after Stop. Through the collection overrides, the item
 * presents no children and accepts any name.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Attributes;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace ZALVIRIO.SCADA.DataCheck
{
    public class DataCheckItem : BaseObjCollection<IDataCheckRule>, IDataCheckItem
    {
        private DataCheckServer _server;

        private string _tagPath;

        private bool IsStoped { get; set; }

        public RuleTemplate RuleTemplate {  get; set; }

        [JsonIgnore]
        public ITag Tag { get; set; }

        /// <summary>
        /// Cache of the template's rules, refreshed on each Check. When RuleTemplate is null, Check
        /// falls back to whatever list is held here, and with no list it returns false.
        /// </summary>
        [JsonIgnore]
        public List<IDataCheckRule> TemplateRules { get; set; }

        private ObjectCollection<IDataCheckItem, IDataCheckRule> _dataCheckRules;

        [Obsolete]
        public ObjectCollection<IDataCheckItem, IDataCheckRule> DataCheckRules
        {
            get
            {
                return _dataCheckRules ?? (_dataCheckRules = new ObjectCollection<IDataCheckItem, IDataCheckRule>());
            }
            set
            {
                _dataCheckRules = value;
            }
        }

        private DateTime _lastTriggerTime = DateTime.Now;

        public DataCheckItem()
        {
        }

        /// <summary>
        /// With no template, the method returns before any rule is started and leaves IsStoped as
        /// it was, but the server is still stored.
        /// </summary>
        public void Start(DataCheckServer server)
        {
            _server = server;
            if (RuleTemplate == null)
            {
                return;
            }
            foreach (var rule in RuleTemplate?.RulesTemplate)
            {
                rule.Start();
            }
            IsStoped = false;

        }


        public void Stop()
        {
            IsStoped = true;
            _server = null;
            if (RuleTemplate == null)
            {
                return;
            }
            foreach (var rule in RuleTemplate.RulesTemplate)
            {
                rule.Stop();
            }
        }

        /// <summary>
        /// Returns true when every template rule passes, and false when one fails or the item never
        /// had a template. The server argument is not used.
        /// </summary>
        public bool Check(object value, DataCheckServer server = null)
        {
            if (RuleTemplate != null)
            {
                TemplateRules = RuleTemplate.RulesTemplate.Values;
            }
            if (TemplateRules != null)
            {
                foreach (IDataCheckRule rule in TemplateRules)
                {
                    if (!(rule.Check(value, this)))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// This overload is chosen for a call with one argument, because C# prefers a candidate
        /// that needs no default parameter. A rule is evaluated only when it has at least one
        /// enabled child rule; rules with no children, or with only disabled children, are skipped.
        /// If no rule was evaluated, the result is false. Example: rule R1 with no children and
        /// rule R2 with one enabled child that passes give true; if R2's child were disabled too,
        /// nothing runs and the result is false.
        /// </summary>
        public bool Check(object value)
        {
            RuleTemplate template = RuleTemplate;
            if (template != null)
            {
                TemplateRules = template.RulesTemplate.Values;
            }
            if (TemplateRules != null)
            {
                bool isExecuted = false;

                foreach (IDataCheckRule rule in TemplateRules)
                {
                    if (rule.ChildRules.Values.Any())
                    {
                        if (rule.ChildRules.Values.Where(m => m.Enable).FirstOrDefault() != null)
                        {
                            isExecuted = true;
                            if (!(rule.Check(value, this)))
                            {
                                return false;
                            }
                        }
                    }
                }
                if (!isExecuted)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        internal DataCheckServer GetDataCheckServer()
        {
            return _server;
        }

        /// <summary>
        /// The item exposes no rules through the collection interface; its rules are reached
        /// through RuleTemplate.
        /// </summary>
        public override IDataCheckRule this[string name] => null;

        public override List<string> GetKeys()
        {
            return new List<string>();
        }

        public override List<IDataCheckRule> GetValues()
        {
            return new List<IDataCheckRule>();
        }

        /// <summary>
        /// Any name is accepted because the item holds no named children.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return true;
        }

        /// <summary>
        /// Tag is answered directly here; every other property name goes to the base lookup.
        /// </summary>
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Tag")
            {
                return Tag;
            }
            return base.GetPropertyValue(propertyName);
        }
    }
}
