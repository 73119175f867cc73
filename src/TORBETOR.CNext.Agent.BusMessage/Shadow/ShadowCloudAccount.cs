/*
 * Identifies the cloud account linked in the reported shadow section.
 */
namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowCloudAccount
    {
        public string DisplayName { get; set; }
        public string Id { get; set; }
    }
}
