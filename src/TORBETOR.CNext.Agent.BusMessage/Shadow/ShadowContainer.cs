/*
 * Holds the last desired and reported shadow sections received and compares them to decide whether
 * locations need syncing. SetShadowState replaces each section only when the incoming one is
 * present. Updates change the reported section locally and then publish it whole through the IoT
 * client. They do nothing until a reported section has been received.
 */
using System;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.IoTClient;

namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class ShadowContainer : IShadowContainer
    {
        private readonly IIotClient _iotClient;
        private ShadowSupportedValues _desired;
        private ShadowSupportedValues _reported;

        public ShadowContainer(IIotClient iotClient)
        {
            _iotClient = iotClient;
        }

        public void SetShadowState(ShadowState shadowState)
        {
            if (shadowState?.Desired != null)
            {
                _desired = shadowState.Desired;
            }

            if (shadowState?.Reported != null)
            {
                _reported = shadowState.Reported;
            }
        }

        public void UpdateReportedLocationsStatus()
        {
            if (_reported == null)
            {
                return;
            }

            if (_reported.LocationStatus == null)
            {
                _reported.LocationStatus = new LocationStatus();
            }
            // Copying the desired time makes reported equal to desired, so GetLocationSyncStatus
            // then returns UpToDate; with no desired time the current time is used.
            _reported.LocationStatus.LastSync = _desired?.LocationStatus?.LastSync ?? DateTimeOffset.Now;
            UpdateShadow();
        }

        public void UpdateLinkedAccount(ShadowCloudAccount cloudAccount)
        {
            if(_reported == null)
                return;
            _reported.LinkedAccount = cloudAccount;
            UpdateShadow();
        }

        public LocationSyncStatus GetLocationSyncStatus()
        {
            // With no desired time there is no target to compare against, so the status is
            // Unknown.
            if (_desired?.LocationStatus == null)
            {
                return LocationSyncStatus.Unknown;
            }

            if (_reported?.LocationStatus == null)
            {
                // With nothing reported, any desired time later than MinValue counts as New, and a
                // MinValue desired time counts as UpToDate.
                if (_desired.LocationStatus.LastSync > DateTimeOffset.MinValue)
                {
                    return LocationSyncStatus.New;
                }

                return LocationSyncStatus.UpToDate;
            }

            // For example, desired 10:00 and reported 09:00 gives New; equal times give UpToDate,
            // as does a reported time later than the desired one.
            if (_desired.LocationStatus.LastSync > _reported.LocationStatus.LastSync)
            {
                return LocationSyncStatus.New;
            }
            return LocationSyncStatus.UpToDate;
        }

        public DateTimeOffset GetLastReportedLocationSyncDate()
        {
            return _reported?.LocationStatus?.LastSync ?? DateTimeOffset.MinValue;
        }

        private void UpdateShadow()
        {
            // Only the reported section is sent; the desired section is not included.
            var reportedDocument = new ShadowReportedDocument
            {
                State = new ShadowReportedState
                {
                    Reported = _reported
                }
            };
            _iotClient.UpdateShadow(reportedDocument);
        }
    }
}
