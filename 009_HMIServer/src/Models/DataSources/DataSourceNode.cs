/*
 * A data source node identified only by name.
 */
namespace HMIServer.Models.DataSources
{
    public class DataSourceNode
    {
        public string Name { get; set; }
    }
}
