using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TORBETOR.Logging;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.Api.Common
{
    /// <summary>
    /// Gives each request a correlation id: the one the caller sent in the X-Request-ID header (where
    /// TORBETOR's clients send it, as the action client does), or a new Guid. The id is pushed as
    /// <see cref="LoggingContextProperty.CorrelationId"/> for the whole request, so every log line it
    /// causes carries it, and is returned in the same header on the response.
    /// </summary>
    public class CorrelationHandler : DelegatingHandler
    {
        public const string CorrelationIdHeader = "X-Request-ID";

        /// <summary>
        /// Created with new before the container may be asked, so the logger is resolved on the
        /// first request.
        /// </summary>
        private readonly Lazy<ILogger> _log = new Lazy<ILogger>(() =>
            DependencyResolver.Resolve<ILoggerProvider>().GetLogger(typeof(CorrelationHandler)));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var correlationId = request.Headers.TryGetValues(CorrelationIdHeader, out var values) ? values.FirstOrDefault() : null;
            if (string.IsNullOrWhiteSpace(correlationId))
            {
                correlationId = Guid.NewGuid().ToString();
            }

            using (_log.Value.LogicalContext.Push(LoggingContextProperty.CorrelationId, correlationId))
            {
                var response = await base.SendAsync(request, cancellationToken);
                response.Headers.Add(CorrelationIdHeader, correlationId);
                return response;
            }
        }
    }
}
