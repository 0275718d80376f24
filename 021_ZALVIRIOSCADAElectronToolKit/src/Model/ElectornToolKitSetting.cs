/*
 * Holds the plugin setting saved as JSON; because of opt-in serialisation, only members marked
 * JsonProperty are written. The MES URL decides whether a MesResource is built. The credentials
 * feed the ticket refresh, MesFileServer serves image uploads, and ElectornDevices maps MES device
 * IDs to device entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.ElectronToolKit.Model
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ElectornToolKitSetting: BaseObject
    {    
        public ElectornToolKitSetting():base()
        {
            this.Name = "ElectornToolKitSetting";
        }

        [JsonProperty]
        public string MesServerUrl { get; set; }
        [JsonProperty]
        public string UserName { get; set; }
        [JsonProperty]
        public string Password { get; set; }
        /// <summary>
        /// Initialised, so both the default setting and a file lacking this member give a non-null
        /// object.
        /// </summary>
        [JsonProperty]
        public FileConfig MesFileServer { get; set; } = new FileConfig();
        [JsonProperty]
        public Dictionary<string, ElectornDevice> ElectornDevices { get; set; } = new Dictionary<string, ElectornDevice>();
        /// <summary>
        /// Enabled is written even when it is false.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool Enabled { get; set; } = true;
    }
}
