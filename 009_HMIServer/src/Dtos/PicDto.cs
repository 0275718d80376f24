/*
 * Describes one picture by name, URL and system flag; Index is left out of JSON.
 */
using System.Text.Json.Serialization;

namespace HMIServer.Dtos
{
    public class PicDto
    {
        public bool IsSystem { get; set; }
        public string Url  { get; set; }
        public string Name { get; set; }


        [JsonIgnore]
        public int Index { get; set; }
    }
}
