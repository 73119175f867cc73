/*
 * Posts job actions to the monitoring service through an injected IWebApiClient, blocking on its
 * task and turning failures into a single exception. Setting Host also sets the web client's base
 * URL, and calls fail until Host is set to a non-blank value. Disposing this client disposes the
 * injected web client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public class MonitoringCommonActionClient:IMonitoringCommonActionClient
    {
        private readonly IWebApiClient _webApiClient;
        private string _host;
        private const string Agent4XsquarePrefix = "/api/monitoring/v0/";

        public string Host
        {
            get => _host;
            set
            {
                _host = value;
                _webApiClient.BaseUrl = value + Agent4XsquarePrefix;
            }
        }

        public MonitoringCommonActionClient(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public HttpResponseMessage PostActions(string action, List<ActionRequest> actionRequests, string correlationId = null)
        {
            return Execute(c => c.Post<HttpResponseMessage>($"jobs/action/{action}", actionRequests, correlationId));
        }

        private T Execute<T>(Func<IWebApiClient, System.Threading.Tasks.Task<T>> func)
        {
            CheckHostIsDefined();
            try
            {
                // .Result blocks until the request finishes and wraps its failures in an
                // AggregateException, which is handled below.
                return func(_webApiClient).Result;
            }
            catch (AggregateException aggregateException)
            {
                throw Status.ManageAggregateException(aggregateException);
            }
        }

        private void CheckHostIsDefined()
        {
            if (string.IsNullOrWhiteSpace(Host))
            {
                throw new Exception($"Host must be defined");
            }
        }

        public void Dispose()
        {
            _webApiClient.Dispose();
        }

    }
}
