/*
 * Contract for holding shadow state: it reports location sync status and last reported sync date,
 * takes a new ShadowState, and updates locations status and the linked cloud account.
 */
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using System;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IShadowContainer
    {
        LocationSyncStatus GetLocationSyncStatus();

        DateTimeOffset GetLastReportedLocationSyncDate();

        void SetShadowState(ShadowState shadowState);

        void UpdateReportedLocationsStatus();

        void UpdateLinkedAccount(ShadowCloudAccount cloudAccount);
    }
}
