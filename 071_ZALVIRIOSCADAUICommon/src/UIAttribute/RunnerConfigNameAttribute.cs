/*
 * Attribute storing one config name string, set by its constructor and changeable through a public
 * setter.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.UIAttribute
{
    public class RunnerConfigNameAttribute : Attribute
    {
        public string ConfigName
        {
            get; set;
        }

        public RunnerConfigNameAttribute(string configName)
        {
            ConfigName = configName;
        }
    }
}
