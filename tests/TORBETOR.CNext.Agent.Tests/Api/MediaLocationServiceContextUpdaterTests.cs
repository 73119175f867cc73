/*
 * Checks that MediaLocationServiceContextUpdater reads the account of the active venue from a
 * store and sends it as a context request. The context manager is marked set only after a send
 * succeeds. Store loads the data from a temporary JSON file holding one account and one venue, and
 * the test chooses the venue's Active flag.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayer.StandIn;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Utility.Web.Model;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Api
{
    public class MediaLocationServiceContextUpdaterTests
    {
        private static IUnitOfWorkFactory Store(bool active)
        {
            // A new temporary file per call, so each test reads its own data.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, JsonConvert.SerializeObject(new
            {
                Accounts = new[] { new { Id = "acc", DisplayName = "A" } },
                Venues = new[] { new { Id = 1, Name = "v", Location = "l", Active = active, AccountId = "acc" } }
            }));
            return new StandInUnitOfWorkFactory(new StandInStore(path));
        }

        [Fact]
        public void UpdateContext_SendsTheActiveVenuesAccountOnce_RetryingAfterAFailure()
        {
            var accounts = new List<string>();
            // The fake records the account of each call and throws on the first call only.
            var client = new Fake<IMediaLocationServiceClient>((name, args) =>
            {
                accounts.Add(((ContextRequest)args[0]).Account);
                return accounts.Count == 1 ? throw new HttpRequestException("down") : new ContextResponse();
            });
            var manager = new MediaLocationServiceContextManager();
            var updater = new MediaLocationServiceContextUpdater(client.Object, Store(true), manager, Fake.Log());

            // The first call fails, so the manager stays unset. The second call succeeds and sets
            // it, and the third sends nothing, as the two recorded accounts show.
            updater.UpdateContext();
            Assert.False(manager.IsSet);
            updater.UpdateContext();
            updater.UpdateContext();

            Assert.True(manager.IsSet);
            Assert.Equal(new[] { "acc", "acc" }, accounts);
        }

        [Fact]
        public void UpdateContext_WithoutActiveVenue_ThrowsAndSendsNothing()
        {
            var client = new Fake<IMediaLocationServiceClient>();
            var updater = new MediaLocationServiceContextUpdater(client.Object, Store(false), new MediaLocationServiceContextManager(), Fake.Log());

            // With no active venue, the updater throws ActiveVenueNotFound before it makes any
            // client call.
            Assert.Equal(AgentApiErrorCode.ActiveVenueNotFound, Assert.Throws<ControllerException>(updater.UpdateContext).Error.Code);
            Assert.Empty(client.Calls);
        }
    }
}
