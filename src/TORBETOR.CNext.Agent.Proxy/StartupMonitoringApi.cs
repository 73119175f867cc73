/*
 * Adds nothing to StartupPublicApi; it inherits the whole pipeline setup.
 */
namespace TORBETOR.CNext.Agent.Proxy
{
    public class StartupMonitoringApi : StartupPublicApi
    {
    }
}
