/*
 * Wraps the reported section so it serializes under its Reported property.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowReportedState
    {
        public ShadowSupportedValues Reported { get; set; }
    }
}
