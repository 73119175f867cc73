/*
 * Values held in a shadow section: the linked account and location sync status.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowSupportedValues
    {
        public ShadowCloudAccount LinkedAccount { get; set; }
        public LocationStatus LocationStatus { get; set; }
    }
}
