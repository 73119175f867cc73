namespace TORBETOR.CNext.Agent.Api
{
    /// <summary>
    /// Gives the listening address of each of the agent's web endpoints.
    /// </summary>
    public interface IApiUrlProvider
    {
        string GetUiUrl();

        string GetUiApiUrl();

        string GetProxyApiUrl();

        string GetMonitoringApiUrl();

        string BuildUrl(string host, string url, bool? isSecureProtocol = null);
    }
}
