/*
 * A data source script entry: name, version and file name.
 */
namespace HMIServer.Models.DataSources
{
    public class DataSourceScript
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string FileName { get; set; }
    }
}
