/*
 * Generic sender contract that sends a batch of monitoring messages of type T in one call.
 */
using System.Collections.Generic;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IMonitoringMessageSender<T> : IMessageSender
    {
        void SendMonitoringMessages(List<T> monitoringMessages);
    }
}
