/*
 * Contract for building a heartbeat request object without any inputs; implementations decide its
 * contents.
 */
using TORBETOR.CNext.Agent.BusMessage.Model;

namespace TORBETOR.CNext.Agent
{
    public interface IHeartbeatMessageBuilder
    {
        HeartbeatMessageRequest BuildHeartbeatMessageRequest();
    }
}
