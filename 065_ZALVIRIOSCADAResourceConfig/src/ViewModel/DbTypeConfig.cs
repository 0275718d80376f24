/*
 * Holds one database type's name with the assembly-qualified type strings for its client,
 * connection config and log providers, used as a lookup entry.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class DbTypeConfig
    {
        public string Name
        {
            get;
            set;
        }

        public string ClientString
        {
            get;
            set;
        }

        public string ConfigString
        {
            get;
            set;
        }

        public string LogString
        {
            get;
            set;
        }
    }
}
