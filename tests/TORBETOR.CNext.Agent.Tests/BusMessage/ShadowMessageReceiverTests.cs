using System.Linq;
using TORBETOR.CNext.Agent.BusMessage.Receiver;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using TORBETOR.CNext.Agent.DataLayer.StandIn;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    /// <summary>Desired shadow changes applied to the SQL Server stand-in and reported back.</summary>
    public class ShadowMessageReceiverTests
    {
        private const string AccountId = "0b7e4c1a-5d2f-4a8e-9c3b-6f1d2e3a4b5c";
        private readonly FakeIotClient _client = new FakeIotClient();
        private readonly StandInUnitOfWorkFactory _data = new StandInUnitOfWorkFactory(BusTestsBase.Store());
        private readonly ShadowMessageReceiver _receiver;

        public ShadowMessageReceiverTests()
        {
            _receiver = new ShadowMessageReceiver(BusTestsBase.Logger, _data, new ShadowContainer(_client));
        }

        private void Desire(string accountId, string displayName) => _receiver.Process(new ShadowState
        {
            Reported = new ShadowSupportedValues(),
            Desired = new ShadowSupportedValues
            {
                LinkedAccount = accountId == null ? null : new ShadowCloudAccount { Id = accountId, DisplayName = displayName }
            }
        });

        private ShadowCloudAccount Reported => _client.Shadows.Cast<ShadowReportedDocument>().Last().State.Reported.LinkedAccount;

        private string LocalName(string id)
        {
            using (var unitOfWork = _data.CreateUnitOfWork())
                return unitOfWork.AccountRepository.Get(id)?.DisplayName;
        }

        [Fact]
        public void NullDesiredAccount_UnlinksTheActiveVenue_AndReportsNoAccount()
        {
            Desire(null, null);
            Desire(null, null);

            using (var unitOfWork = _data.CreateUnitOfWork())
                Assert.Null(unitOfWork.VenueRepository.GetActiveVenue().AccountId);
            Assert.Equal(2, _client.Shadows.Count);
            Assert.Null(Reported);
        }

        [Fact]
        public void DesiredDisplayName_RenamesTheLocalAccount_AndIsReported_AnEmptyNameChangesNothing()
        {
            Desire(AccountId, "Renamed");
            Desire(AccountId, "");

            Assert.Equal("Renamed", LocalName(AccountId));
            Assert.Equal("Renamed", Assert.Single(_client.Shadows.Cast<ShadowReportedDocument>()).State.Reported.LinkedAccount.DisplayName);
        }

        [Fact]
        public void UnknownDesiredAccount_ChangesNoLocalAccount_ButIsReported()
        {
            Desire("unknown", "Other");

            Assert.Null(LocalName("unknown"));
            Assert.Equal("Local account", LocalName(AccountId));
            Assert.Equal("unknown", Reported.Id);
        }
    }
}
