using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TORBETOR.Logging;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.Api.Common
{
    /// <summary>
    /// Logs each request's method and URI at Debug, then its response status and duration.
    /// </summary>
    public class LoggingHandler : DelegatingHandler
    {
        /// <summary>
        /// Created with new before the container may be asked, so the logger is resolved on the
        /// first request.
        /// </summary>
        private readonly Lazy<ILogger> _log = new Lazy<ILogger>(() =>
            DependencyResolver.Resolve<ILoggerProvider>().GetLogger(typeof(LoggingHandler)));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _log.Value.Debug($"{request.Method} {request.RequestUri}");
            var stopwatch = Stopwatch.StartNew();
            var response = await base.SendAsync(request, cancellationToken);
            _log.Value.Debug($"{request.Method} {request.RequestUri} answered {(int)response.StatusCode} {response.StatusCode} in {stopwatch.ElapsedMilliseconds} ms");
            return response;
        }
    }
}
