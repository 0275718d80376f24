/*
 * Sits in the Web API pipeline as a message handler. Preflight requests are answered here without
 * reaching the controllers, other requests go on to the inner handler, and the CORS headers are
 * added to whichever response results.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.Log.WebAPI
{
    /// <summary>
    /// Lets pages of any origin call the API: a preflight OPTIONS request is answered here, and
    /// every answer carries Access-Control-Allow-Origin: *.
    /// </summary>
    public class CorsHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // An OPTIONS request without Access-Control-Request-Method is not a preflight, so it
            // goes on down the pipeline.
            bool preflight = request.Method == HttpMethod.Options && request.Headers.Contains("Access-Control-Request-Method");
            var response = preflight ? new HttpResponseMessage(HttpStatusCode.OK) : await base.SendAsync(request, cancellationToken);
            response.Headers.TryAddWithoutValidation("Access-Control-Allow-Origin", "*");
            if (preflight)
            {
                response.Headers.TryAddWithoutValidation("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                if (request.Headers.TryGetValues("Access-Control-Request-Headers", out var headers))
                {
                    // The headers the browser asked for are allowed exactly as it asked for them.
                    response.Headers.TryAddWithoutValidation("Access-Control-Allow-Headers", headers);
                }
            }
            return response;
        }
    }
}
