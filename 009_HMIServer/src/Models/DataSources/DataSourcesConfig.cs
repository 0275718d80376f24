/*
 * Groups the lists of data sources, nodes and scripts into one object.
 */
using System.Collections.Generic;

namespace HMIServer.Models.DataSources
{
    public class DataSourcesConfig
    {
        public List<DataSource> DataSources { get; set; }

        public List<DataSourceNode> Nodes { get; set; }

        public List<DataSourceScript> Scripts { get; set; }
    }
}
