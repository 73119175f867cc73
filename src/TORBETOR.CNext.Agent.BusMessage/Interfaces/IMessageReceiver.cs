/*
 * Receiver contract: it handles one raw message string tagged with an optional request id.
 */
using System;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IMessageReceiver
    {
        void Process(Guid? requestId, string message);
    }
}
