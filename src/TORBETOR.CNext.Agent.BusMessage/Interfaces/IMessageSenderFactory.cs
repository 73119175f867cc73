/*
 * Builds each kind of sender. Find maps the request id of an incoming message back to a sender,
 * and each receiver casts the result to the sender type it expects.
 */
using System;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IMessageSenderFactory
    {
        IAccountMessageSender BuildAccountMessageSender();

        IMessageSender Find(Guid? requestId);
        ILinkMessageSender BuildLinkMessageSender();
        
        IMonitoringMessageSender<T> BuildMonitoringMessageSender<T>();

        IHeartbeatMessageSender BuildHeartbeatMessageSender();
        ILocationsMessageSender BuildLocationsMessageSender();
    }
}
