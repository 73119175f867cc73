/*
 * Builds absolute URLs for the UI, its REST API, the proxy API and the monitoring API from fixed
 * hosts and paths. Every getter goes through BuildUrl, which takes the scheme from the injected
 * parameters unless the caller overrides it.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using TORBETOR.CNext.Agent.DataLayer;

    public class ApiUrlProvider : IApiUrlProvider
    {
        // Base url
        private const string UiUrl = "c-next";
        private const string RestApiUiUrl = "api/" + UiUrl + "/ui";
        private const string RestApiProxyUrl = "api/" + UiUrl + "/proxy";
        private const string RestApiMonitoringUrl = "api/" + UiUrl + "/monitoring";

        // Hosts
        private const string UiHost = "localhost";
        private const string UiApiHost = "localhost";
        private const string ProxyApiHost = "+";
        private const string MonitoringApiHost = "+";
        private readonly IParameters _parameters;

        public ApiUrlProvider(IParameters parameters)
        {
            _parameters = parameters;
        }

        public string GetUiUrl()
        {
            return BuildUrl(UiHost, UiUrl);
        }

        public string GetUiApiUrl()
        {
            return BuildUrl(UiApiHost, RestApiUiUrl);
        }

        public string GetProxyApiUrl()
        {
            return BuildUrl(ProxyApiHost, RestApiProxyUrl);
        }

        public string GetMonitoringApiUrl()
        {
            return BuildUrl(MonitoringApiHost, RestApiMonitoringUrl);
        }

        public string BuildUrl(string host, string url, bool? isSecureProtocol = null)
        {
            var protocol = (isSecureProtocol ?? _parameters.UseSecureProtocol) ? "https" : "http";
            var port = protocol == "https" ? "443" : "80";

            return !string.IsNullOrEmpty(url)
                ? $"{protocol}://{host}:{port}/{url}"
                : $"{protocol}://{host}:{port}";
        }
    }
}
