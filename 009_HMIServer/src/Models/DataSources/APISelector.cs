/*
 * Pairs a method name with an API proxy item name.
 */
namespace HMIServer.Models.DataSources
{
    public class APISelector
    {
        public string Method { get; set; }

        public string APIProxyItem { get; set; }
    }
}
