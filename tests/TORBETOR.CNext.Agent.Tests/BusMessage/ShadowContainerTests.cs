using System;
using System.Linq;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using Xunit;
using static TORBETOR.CNext.Agent.BusMessage.Shadow.LocationSyncStatus;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    public class ShadowContainerTests
    {
        private readonly FakeIotClient _client = new FakeIotClient();
        private readonly ShadowContainer _shadow;

        public ShadowContainerTests()
        {
            _shadow = new ShadowContainer(_client);
        }

        private static ShadowSupportedValues Values(DateTimeOffset? lastSync) => new ShadowSupportedValues
        {
            LinkedAccount = new ShadowCloudAccount { Id = "a", DisplayName = "A" },
            LocationStatus = lastSync == null ? null : new LocationStatus { LastSync = lastSync.Value }
        };

        private void Set(ShadowSupportedValues desired, ShadowSupportedValues reported) =>
            _shadow.SetShadowState(new ShadowState { Desired = desired, Reported = reported });

        [Fact]
        public void SyncStatus_UnknownWithoutDesiredDate_NewOnlyWhenDesiredIsLaterThanReported()
        {
            var date = DateTimeOffset.Now;
            Assert.Equal(Unknown, _shadow.GetLocationSyncStatus());
            Set(Values(null), Values(null));
            Assert.Equal(Unknown, _shadow.GetLocationSyncStatus());
            Set(Values(DateTimeOffset.MinValue), null);
            Assert.Equal(UpToDate, _shadow.GetLocationSyncStatus());
            Set(Values(date), null);
            Assert.Equal(New, _shadow.GetLocationSyncStatus());
            Set(null, Values(date));
            Assert.Equal(UpToDate, _shadow.GetLocationSyncStatus());
            Set(Values(date.AddTicks(1)), null);
            Assert.Equal(New, _shadow.GetLocationSyncStatus());
            Assert.Equal(date, _shadow.GetLastReportedLocationSyncDate());
        }

        [Fact]
        public void ReportedUpdates_WaitForAReportedSection_ThenSendTheWholeReportedState()
        {
            var desired = DateTimeOffset.Now.AddDays(-1);
            _shadow.UpdateReportedLocationsStatus();
            _shadow.UpdateLinkedAccount(new ShadowCloudAccount());
            Assert.Empty(_client.Shadows);
            Assert.Equal(DateTimeOffset.MinValue, _shadow.GetLastReportedLocationSyncDate());

            var before = DateTimeOffset.Now;
            Set(null, Values(null));
            _shadow.UpdateReportedLocationsStatus();
            Assert.InRange(_shadow.GetLastReportedLocationSyncDate(), before, DateTimeOffset.Now);

            Set(Values(desired), null);
            _shadow.UpdateReportedLocationsStatus();
            Assert.Equal(UpToDate, _shadow.GetLocationSyncStatus());
            _shadow.UpdateLinkedAccount(null);

            Assert.Equal(3, _client.Shadows.Count);
            var reported = _client.Shadows.Cast<ShadowReportedDocument>().Last().State.Reported;
            Assert.Null(reported.LinkedAccount);
            Assert.Equal(desired, reported.LocationStatus.LastSync);
        }
    }
}
