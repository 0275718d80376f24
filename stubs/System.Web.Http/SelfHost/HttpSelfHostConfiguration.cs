// Stand-in for ASP.NET Web API self-hosting (Microsoft.AspNet.WebApi.SelfHost): the host settings.
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Formatting;

namespace System.Web.Http.SelfHost
{
    /// <summary>
    /// Base address, formatters, routes and message handlers of a self-hosted API. The handlers run
    /// in the order added, in front of the controllers.
    /// </summary>
    public class HttpSelfHostConfiguration : IDisposable
    {
        public HttpSelfHostConfiguration(string baseAddress)
        {
            BaseAddress = new Uri(baseAddress.EndsWith("/") ? baseAddress : baseAddress + "/");
        }

        public Uri BaseAddress { get; }

        public int MaxBufferSize { get; set; }

        public long MaxReceivedMessageSize { get; set; }

        public MediaTypeFormatterCollection Formatters { get; } = new MediaTypeFormatterCollection();

        public HttpRouteCollection Routes { get; } = new HttpRouteCollection();

        public Collection<DelegatingHandler> MessageHandlers { get; } = new Collection<DelegatingHandler>();

        public void Dispose()
        {
            foreach (var handler in MessageHandlers)
            {
                handler.Dispose();
            }
        }
    }
}
