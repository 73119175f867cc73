/*
 * Gathers the agent's status for one call: the running release's version, whether the cloud
 * session is open, the internet check result and the clock check. The three injected sources are
 * only stored by the constructor, and Build reads each of them once per call.
 */
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.Api.Common.Status
{
    /// <summary>
    /// Asks each source afresh on every call: the cloud link, the internet and the clock.
    /// </summary>
    public class StatusResponseBuilder : IStatusResponseBuilder
    {
        private readonly IIotClient _iotClient;
        private readonly IInternetConnection _internetConnection;
        private readonly ITimeSynchronizedChecker _timeSynchronizedChecker;

        public StatusResponseBuilder(IIotClient iotClient, IInternetConnection internetConnection, ITimeSynchronizedChecker timeSynchronizedChecker)
        {
            _iotClient = iotClient;
            _internetConnection = internetConnection;
            _timeSynchronizedChecker = timeSynchronizedChecker;
        }

        public StatusResponse Build()
        {
            // Only Version comes from the running release and not from one of the injected
            // sources.
            return new StatusResponse
            {
                Version = Release.GetCurrent().Version.ToString(),
                IsConnectedToCloud = _iotClient.IsConnected(),
                InternetConnection = _internetConnection.Check(),
                IsTimeSynchronized = _timeSynchronizedChecker.IsTimeSynchronized()
            };
        }
    }
}
