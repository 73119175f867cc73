/*
 * Sender contract that sends one heartbeat request and returns nothing to the caller.
 */
using TORBETOR.CNext.Agent.BusMessage.Model;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IHeartbeatMessageSender : IMessageSender
    {
        void SendHeartbeatMessage(HeartbeatMessageRequest heartbeatMessage);
    }
}
