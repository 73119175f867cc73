/*
 * Top-level shadow payload deserialized from accepted-topic messages; wraps the state.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowDocument
    {
        public ShadowState State { get; set; }
    }
}
