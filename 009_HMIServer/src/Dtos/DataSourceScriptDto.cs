/*
 * Request body naming a data source script and its version.
 */
namespace HMIServer.Dtos
{
    public class DataSourceScriptDto
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
