/*
 * Contract for a receiver that handles a ShadowState passed to Process.
 */
using TORBETOR.CNext.Agent.BusMessage.Shadow;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IShadowMessageReceiver
    {
        void Process(ShadowState state);
    }
}
