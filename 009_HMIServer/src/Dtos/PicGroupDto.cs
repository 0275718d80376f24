/*
 * Describes a named picture group with its pictures and system flag. Index is left out of JSON, so
 * clients neither see nor set it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HMIServer.Dtos
{
    public class PicGroupDto
    {
        public string Name { get; set; }
        public bool IsSystem { get; set; }
        public List<PicDto> Pics { get; set; }


        [JsonIgnore]
        public int Index { get; set; }
    }
}
