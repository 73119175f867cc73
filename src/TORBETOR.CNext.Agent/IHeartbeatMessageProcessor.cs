/*
 * Contract for one parameterless operation that handles heartbeat messages and returns nothing.
 */
namespace TORBETOR.CNext.Agent
{
    public interface IHeartbeatMessageProcessor
    {
        void ProcessHeartbeatMessage();
    }
}
