/*
 * Global settings, holding the API proxy address.
 */
namespace HMIServer.Models
{
    public class Global
    {
        public string APIProxyAddress { get; set; }

        
    }
}
