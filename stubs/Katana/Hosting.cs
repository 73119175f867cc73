// Stand-in for Katana's self host (Microsoft.Owin.Hosting with its HttpListener server; not to be
// had here): runs an OWIN startup's pipeline on System.Net.HttpListener.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Runs an OWIN startup's pipeline on System.Net.HttpListener. Start calls the startup's
    /// Configuration and builds the middleware chain, then hands it to a ListenerHost. The
    /// ListenerHost runs each request on its own task: it turns the request into an OwinContext,
    /// runs the pipeline, and copies the status, headers and body back.
    /// </summary>
    public static class WebApp
    {
        /// <summary>
        /// Builds the pipeline with <c>new TStartup().Configuration(app)</c> and serves it on
        /// <paramref name="url"/> (such as http://+:80/api or http://localhost:80/ui) until the
        /// returned handle is disposed.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new AppBuilder();
            var configuration = typeof(TStartup).GetMethod("Configuration", BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(IAppBuilder) }, null)
                ?? throw new MissingMethodException(typeof(TStartup).FullName, "Configuration(IAppBuilder)");
            try
            {
                configuration.Invoke(Activator.CreateInstance(typeof(TStartup)), new object[] { app });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }

            return new ListenerHost(url, app.Build());
        }
    }

    /// <summary>
    /// Mono's HttpListener binds a named host to its address and a wildcard to every address,
    /// and the two cannot share a port. So a named host is served, as http.sys does, on the
    /// wildcard with requests for other hosts refused; a wildcard or an IP address is served as
    /// given.
    /// </summary>
    internal sealed class ListenerHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly OwinMiddleware _pipeline;
        private readonly string _host;
        private readonly string _pathBase;

        public ListenerHost(string url, OwinMiddleware pipeline)
        {
            _pipeline = pipeline;
            var scheme = url.Substring(0, url.IndexOf("://", StringComparison.Ordinal));
            var rest = url.Substring(scheme.Length + 3);
            var slash = rest.IndexOf('/');
            var authority = slash < 0 ? rest : rest.Substring(0, slash);
            _pathBase = (slash < 0 ? "" : rest.Substring(slash)).TrimEnd('/');
            var colon = authority.LastIndexOf(':');
            var host = colon < 0 || authority.EndsWith("]") ? authority : authority.Substring(0, colon);
            var port = colon < 0 || authority.EndsWith("]") ? (scheme == "https" ? "443" : "80") : authority.Substring(colon + 1);
            var named = host != "+" && host != "*" && Uri.CheckHostName(host) == UriHostNameType.Dns;
            _host = named ? host : null;

            _listener.Prefixes.Add($"{scheme}://{(named ? "+" : host)}:{port}{_pathBase}/");
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                var unused = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext listenerContext)
        {
            var request = listenerContext.Request;
            var response = listenerContext.Response;
            try
            {
                if (_host != null && !string.Equals(request.Url.Host, _host, StringComparison.OrdinalIgnoreCase))
                {
                    response.StatusCode = 400;
                    return;
                }

                var owinRequest = new OwinRequest
                {
                    Method = request.HttpMethod,
                    Uri = request.Url,
                    PathBase = new PathString(_pathBase),
                    Path = new PathString(request.Url.AbsolutePath.Length > _pathBase.Length ? request.Url.AbsolutePath.Substring(_pathBase.Length) : ""),
                    Body = request.InputStream,
                    IsLocal = request.IsLocal
                };
                foreach (var name in request.Headers.AllKeys)
                {
                    owinRequest.Headers.Add(name, request.Headers.GetValues(name));
                }

                var context = new OwinContext(owinRequest, new OwinResponse());
                await _pipeline.Invoke(context);

                response.StatusCode = context.Response.StatusCode;
                if (context.Response.ReasonPhrase != null)
                {
                    response.StatusDescription = context.Response.ReasonPhrase;
                }

                foreach (var header in context.Response.Headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        response.ContentType = string.Join(",", header.Value);
                    }
                    else if (!new[] { "Content-Length", "Transfer-Encoding", "Connection", "Keep-Alive" }.Contains(header.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        response.Headers.Add(header.Key, string.Join(",", header.Value));
                    }
                }

                var body = context.Response.Body;
                // Unlike Katana's HttpListener server, which writes to the connection while the
                // pipeline runs, this stub sends nothing until the whole pipeline has finished. It
                // then sends the body buffered in memory, with its length as Content-Length, and
                // ignores any Content-Length header the pipeline set.
                response.ContentLength64 = body.Length;
                body.Position = 0;
                await body.CopyToAsync(response.OutputStream);
            }
            catch (Exception)
            {
                // Nothing of the response has been sent yet when the pipeline fails.
                try
                {
                    response.StatusCode = 500;
                }
                catch (Exception)
                {
                    // the connection is already gone
                }
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                    // the client went away
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
