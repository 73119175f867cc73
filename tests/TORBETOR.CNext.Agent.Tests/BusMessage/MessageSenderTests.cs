/*
 * Exercises each sender that the factory builds. Answer installs a reply on the fake client, and a
 * sender call sends its request and gets the synchronous reply back as its return value. Each test
 * then reads Client.Sent for the topic, the type and the fields of every request. Error replies
 * must come back as unauthorized ControllerExceptions, and a sender that gets no reply must time
 * out.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.Dto.Common;
using TORBETOR.Utility;
using TORBETOR.Utility.Web.Model;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    /// <summary>
    /// Each request goes out through the fake client; its reply comes back through the dispatcher,
    /// the receiver of the reply topic and the factory to the waiting sender.
    /// </summary>
    public class MessageSenderTests : BusTestsBase
    {
        /// <summary>
        /// The credentials passed to every sender call, which the tests expect to find copied into
        /// the requests.
        /// </summary>
        private static readonly User User = new User("user", "secret");

        /// <summary>
        /// Resolved on each use; the factory is registered as a container singleton, so each use
        /// gets the same object.
        /// </summary>
        private static IMessageSenderFactory Factory => DependencyResolver.Resolve<IMessageSenderFactory>();

        /// <summary>Answers each request with a reply of this type carrying the body's members.</summary>
        private void Answer(string receiver, string type, object body = null)
        {
            Client.ReplyTo = receiver;
            Client.Reply = request =>
            {
                // Without a body, the reply holds only the three envelope fields set below.
                var reply = body == null ? new JObject() : JObject.FromObject(body);
                reply["@type"] = type;
                reply["@id"] = Guid.NewGuid();
                // Echoing the sent message's Id is what lets the reply find its waiting sender.
                reply["@requestId"] = request.Id;
                return reply.ToString();
            };
        }

        [Fact]
        public void AccountList_SendsTheCredentials_AndReturnsTheRepliedAccounts()
        {
            var end = new DateTimeOffset(2030, 1, 2, 0, 0, 0, TimeSpan.Zero);
            // The reply uses a lower-case id, and it still reaches account.Id.
            Answer("account", "accountResponse", new { Accounts = new[] { new { id = "a1", DisplayName = "A", EndDateValidity = end, IsProperlyLicensed = true } } });

            var account = Assert.Single(Factory.BuildAccountMessageSender().SendAccountMessageRequestAndReceiveAccounts(User));

            Assert.Equal(("a1", "A", end, true), (account.Id, account.DisplayName, account.EndDateValidity, account.IsProperlyLicensed));
            var (topic, request) = Assert.Single(Client.Sent);
            Assert.Equal(("torbetor/devices/accounts/get", "accountRequest"), (topic, request.Type));
            Assert.Equal(new AccountMessageRequest { Username = "user", Password = "secret" }, request);
        }

        [Fact]
        public void Link_ReturnsTheRepliedAccount_OrNotFoundWithoutOne_AndUnlinkWaitsForItsReply()
        {
            Answer("link", "linkResponse", new { Account = new { id = "a1", DisplayName = "A", IsProperlyLicensed = true } });
            var account = Factory.BuildLinkMessageSender().SendLinkMessageRequestAndReceiveResponse(User, "a1");
            Assert.Equal(("a1", "A", true), (account.Id, account.DisplayName, account.IsProperlyLicensed));

            // A linkResponse with no Account becomes linked_resource_not_found.
            Answer("link", "linkResponse");
            Assert.Equal(ErrorCode.linked_resource_not_found, Assert.Throws<ControllerException>(
                () => Factory.BuildLinkMessageSender().SendLinkMessageRequestAndReceiveResponse(User, "a1")).Error.Code);

            Answer("link", "unlinkResponse");
            // Returns nothing, so it only has to receive the unlinkResponse without timing out.
            Factory.BuildLinkMessageSender().SendUnlinkMessageRequestAndReceiveResponse(User);

            Assert.Equal(new[] { "linkRequest", "linkRequest", "unlinkRequest" }, Client.Sent.Select(s => s.Message.Type));
            // Link and unlink share one topic and are told apart by message type.
            Assert.All(Client.Sent, s => Assert.Equal("torbetor/devices/accounts/link", s.Topic));
            var link = (LinkMessageRequest)Client.Sent[0].Message;
            Assert.Equal(("a1", "user", "secret"), (link.AccountId, link.Username, link.Password));
        }

        [Fact]
        public void Locations_GetIdsAndPut_ReturnWhatTheirRepliesCarry()
        {
            // Protocol arrives as the string Ftp and is read into the Protocols enum.
            Answer("locations", "getLocationsResponse", new { Items = new[] { new { Id = "l1", Name = "L", Endpoints = new[] { new { Id = "e1", Protocol = "Ftp" } } } } });
            var item = Assert.Single(Factory.BuildLocationsMessageSender().GetLocations().Items);
            Assert.Equal(("l1", "L", "e1", Protocols.Ftp), (item.Id, item.Name, item.Endpoints[0].Id, item.Endpoints[0].Protocol));

            Answer("locations", "getLocationsIdResponse", new { LocationIds = new[] { "l1", "l2" } });
            Assert.Equal(new[] { "l1", "l2" }, Factory.BuildLocationsMessageSender().GetLocationIds());

            Answer("locations", "putLocationsResponse");
            // LastSyncDate and the credentials go onto the outer put request, and the location
            // itself goes into its Locations.
            var location = new ImportLocationRequest { Id = "l1", Username = "user", Password = "secret", LastSyncDate = DateTimeOffset.Now };
            Factory.BuildLocationsMessageSender().PutLocation(location);

            // The two reads use the get topic and the write uses the put topic, both under the
            // locations prefix.
            Assert.Equal(new[] { "get getLocationsRequest", "get getLocationIdsRequest", "put putLocationsRequest" },
                Client.Sent.Select(s => s.Topic.Replace("torbetor/devices/locations/", "") + " " + s.Message.Type));
            var put = (PutLocationsMessageRequest)Client.Sent[2].Message;
            Assert.Equal((location.LastSyncDate, "user", "secret"), (put.LastSyncDate, put.Username, put.Password));
            // The same reference, so the sender puts the caller's location object into the
            // request.
            Assert.Same(location, Assert.Single(put.Locations));
        }

        [Fact]
        public void ErrorReply_IsThrownAsUnauthorizedWithItsMessage()
        {
            // Each call is paired with the receiver whose topic its error reply must come back on.
            var calls = new (string Receiver, Action Call)[]
            {
                ("account", () => Factory.BuildAccountMessageSender().SendAccountMessageRequestAndReceiveAccounts(User)),
                ("link", () => Factory.BuildLinkMessageSender().SendUnlinkMessageRequestAndReceiveResponse(User)),
                ("locations", () => Factory.BuildLocationsMessageSender().GetLocations()),
            };
            foreach (var (receiver, call) in calls)
            {
                // Each error reply must map to unauthorized, with the reply's Message as the
                // description.
                Answer(receiver, "error", new { Message = "Wrong credentials", ErrorCode = 401 });
                var error = Assert.Throws<ControllerException>(call).Error;
                Assert.Equal((ErrorCode.unauthorized, "Wrong credentials"), (error.Code, error.Description));
            }
        }

        [Fact]
        public void NoReply_TimesOutEachRequest()
        {
            // Cuts the wait to 20 ms so each call times out quickly. Client.Reply is never set in
            // this test, so no reply arrives.
            T Short<T>(T sender) where T : IMessageSender
            {
                sender.Timeout = TimeSpan.FromMilliseconds(20);
                return sender;
            }

            var calls = new Action[]
            {
                () => Short(Factory.BuildAccountMessageSender()).SendAccountMessageRequestAndReceiveAccounts(User),
                () => Short(Factory.BuildLinkMessageSender()).SendLinkMessageRequestAndReceiveResponse(User, "a1"),
                () => Short(Factory.BuildLinkMessageSender()).SendUnlinkMessageRequestAndReceiveResponse(User),
                () => Short(Factory.BuildLocationsMessageSender()).GetLocations(),
                () => Short(Factory.BuildLocationsMessageSender()).GetLocationIds(),
                () => Short(Factory.BuildLocationsMessageSender()).PutLocation(new ImportLocationRequest()),
            };
            // Every sender method, including those that return nothing, reports a missing reply as
            // request_timeout.
            Assert.All(calls, call => Assert.Equal(ErrorCode.request_timeout, Assert.Throws<ControllerException>(call).Error.Code));
        }
    }
}
