/*
 * Wraps one location sync status so the API answers it as an object.
 */
namespace TORBETOR.CNext.Agent.Api.Location
{
    using BusMessage.Shadow;

    public class LocationSyncStatusResponse
    {
        public LocationSyncStatus LocationSyncStatus { get; set; }
    }
}
