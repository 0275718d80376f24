// Stand-in for ASP.NET Web API self-hosting (Microsoft.AspNet.WebApi.SelfHost): serves the
// configuration's pipeline through System.Net.HttpListener.
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Http.SelfHost
{
    /// <summary>
    /// Listens on the configuration's base address and passes each request through its message
    /// handlers to the controllers.
    /// </summary>
    public class HttpSelfHostServer : IDisposable
    {
        private readonly HttpSelfHostConfiguration _configuration;
        private HttpListener _listener;
        private HttpMessageInvoker _invoker;

        public HttpSelfHostServer(HttpSelfHostConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Throws when the address cannot be listened on (for example a port in use).
        /// </summary>
        public Task OpenAsync()
        {
            HttpMessageHandler pipeline = new ControllerDispatcher(_configuration);
            foreach (var handler in _configuration.MessageHandlers.Reverse())
            {
                // A handler whose InnerHandler is already set is rewired here without complaint;
                // Web API's own pipeline building throws for such a handler.
                handler.InnerHandler = pipeline;
                pipeline = handler;
            }
            _invoker = new HttpMessageInvoker(pipeline, false);
            _listener = new HttpListener();
            _listener.Prefixes.Add(_configuration.BaseAddress.ToString());
            _listener.Start();
            var listener = _listener;
            Task.Run(() => AcceptLoop(listener));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops listening at once; the port is free when it returns.
        /// </summary>
        public Task CloseAsync()
        {
            if (_listener != null)
            {
                _listener.Close();
                _listener = null;
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            CloseAsync();
        }

        private async Task AcceptLoop(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    break;
                }
                _ = Task.Run(() => Process(context));
            }
        }

        private async Task Process(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url);
                if (context.Request.HasEntityBody)
                {
                    request.Content = new StreamContent(context.Request.InputStream);
                }
                foreach (string name in context.Request.Headers)
                {
                    var values = context.Request.Headers.GetValues(name);
                    if (!request.Headers.TryAddWithoutValidation(name, values))
                    {
                        request.Content?.Headers.TryAddWithoutValidation(name, values);
                    }
                }
                using (var reply = await _invoker.SendAsync(request, CancellationToken.None))
                {
                    response.StatusCode = (int)reply.StatusCode;
                    foreach (var header in reply.Headers)
                    {
                        response.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    if (reply.Content != null)
                    {
                        byte[] body = await reply.Content.ReadAsByteArrayAsync();
                        foreach (var header in reply.Content.Headers.Where(h => h.Key != "Content-Length"))
                        {
                            response.Headers[header.Key] = string.Join(", ", header.Value);
                        }
                        response.ContentLength64 = body.Length;
                        await response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
