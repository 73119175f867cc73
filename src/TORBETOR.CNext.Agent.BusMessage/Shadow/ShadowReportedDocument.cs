/*
 * Outgoing shadow payload that carries only the reported state section.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowReportedDocument
    {
        public ShadowReportedState State { get; set; }
    }
}
