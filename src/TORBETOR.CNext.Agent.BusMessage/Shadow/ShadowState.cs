/*
 * Desired and reported sections of a shadow; either may be absent.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowState
    {
        public ShadowSupportedValues Desired { get; set; }
        public ShadowSupportedValues Reported { get; set; }
    }
}
