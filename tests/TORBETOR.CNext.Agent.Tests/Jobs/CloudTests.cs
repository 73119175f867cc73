using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.CNext.Agent.Proxy;
using TORBETOR.CNext.Agent.Proxy.Monitoring;
using TORBETOR.CNext.Agent.Tests.Agent;
using TORBETOR.CNext.Agent.Tests.IoTClient;
using TORBETOR.Utility;
using TORBETOR.Utility.Web.Model;
using Xunit;
using Message = TORBETOR.CNext.Agent.Domain.Message;

namespace TORBETOR.CNext.Agent.Tests.Jobs
{
    /// <summary>The agent's cloud jobs, through mosquitto and the CloudStandIn program.</summary>
    public class CloudTests : AgentTestsBase
    {
        /// <summary>
        /// The account id that stored jobs, notifications and venues are expected to carry.
        /// PublicApiTests uses it too.
        /// </summary>
        public const string AccountId = "0b7e4c1a-5d2f-4a8e-9c3b-6f1d2e3a4b5c";

        /// <summary>
        /// true brings the CloudStandIn into these tests.
        /// </summary>
        public CloudTests() : base(true)
        {
        }

        [Fact]
        public void Heartbeat_CarriesTheAgentTheActiveVenueAndItsAccount_OrOnlyTheAgentWithoutActiveVenue()
        {
            var processor = Resolve<IHeartbeatMessageProcessor>();
            processor.ProcessHeartbeatMessage();
            // The second heartbeat is sent after the venue is made inactive, so it must carry only
            // the agent.
            SetVenueActive(false);
            processor.ProcessHeartbeatMessage();

            var heartbeat = Cloud.Received("heartbeat/status");
            Assert.Equal(("heartbeatRequest", HardwareUuid.GetHardwareUuid(), Environment.MachineName, "Local venue", "Local machine", AccountId),
                ((string)heartbeat["@type"], (string)heartbeat["hardwareId"], (string)heartbeat["agentHostname"], (string)heartbeat["venueName"],
                    (string)heartbeat["venueLocation"]["name"], (string)heartbeat["linkedAccount"]["id"]));
            heartbeat = Cloud.Received("heartbeat/status");
            Assert.Equal((HardwareUuid.GetHardwareUuid(), null, JTokenType.Null), ((string)heartbeat["hardwareId"], (string)heartbeat["venueName"], heartbeat["linkedAccount"].Type));
        }

        [Fact]
        public void StoredAndPostedJobsAndNotifications_AreSentInBatchesThenDeleted_AndKeptWhileTheCloudIsUnreachable()
        {
            // With a batch size of 2, the three stored jobs plus the posted one make two batches
            // of 2. The three notifications make a batch of 2 and a batch of 1.
            Resolve<IParameters>().UpdateParameterByKey("JobNotificationsBatchSize", "2");
            using (var data = Data())
            {
                for (var i = 0; i < 3; i++)
                {
                    data.MessageRepository.Add(new Message { Id = Guid.NewGuid(), Type = "copy", AccountId = AccountId, Hops = new List<Hop>(),
                        Fields = new List<Field> { new Field { Path = "n", Value = i.ToString() } } });
                    data.NotificationRepository.Add(new Notification { Id = Guid.NewGuid(), Title = "t" + i, AccountId = AccountId });
                }
                data.Commit();
            }

            Licence.Valid = true;
            var fields = JObject.Parse("{'n':'3','files':[{'name':'a.mxf'},{'name':'b.mxf'}]}");
            // The posted job is the fourth, with n = 3, so the sent batches must read "0 1 2 3" in
            // order.
            var (code, posted) = Call(Api<StartupProxyApi>(), "jobs", new { Id = Guid.NewGuid(), Scope = "Subset", Type = "copy", Fields = fields,
                Hops = new[] { new { Name = "app", Details = new { version = "1" } } } });
            Assert.True(code == 201 && JToken.DeepEquals(fields, posted["fields"]), code + " " + posted);

            var jobs = Resolve<IMessageManager<Message>>();
            var notifications = Resolve<IMessageManager<Notification>>();
            jobs.Dequeue();
            notifications.Dequeue();

            var sent = new[] { "job", "job", "notification", "notification" }.Select(t => Cloud.Received("monitoring/" + t)).ToList();
            // The first property of each sent message holds its batch array, so this counts the
            // messages per batch.
            Assert.Equal(new[] { 2, 2, 2, 1 }, sent.Select(s => s.Properties().First().Value.Count()));
            Assert.Equal("0 1 2 3", string.Join(" ", sent.Take(2).SelectMany(s => s["jobMonitoringMessages"]).Select(m => m["fields"]["n"])));
            // The posted fields, files array included, reach the cloud unchanged as the second
            // message of the second batch.
            Assert.True(JToken.DeepEquals(fields, sent[1]["jobMonitoringMessages"][1]["fields"]));
            Assert.Equal(AccountId, (string)sent[0]["jobMonitoringMessages"][0]["accountId"]);
            using (var data = Data())
            {
                Assert.Empty(data.MessageRepository.Get());
                Assert.Empty(data.NotificationRepository.Get());
                data.MessageRepository.Add(new Message { Id = Guid.NewGuid(), Type = "copy", AccountId = AccountId });
                data.Commit();
            }

            // Once disconnected, a dequeue must fail with service_unavailable and keep the job
            // stored.
            Resolve<IIotClient>().Disconnect();
            // This job went straight into the repository, so the manager is flagged as having
            // something to send.
            jobs.HasMessageToSend = true;
            Assert.Equal(ErrorCode.service_unavailable, Assert.Throws<ControllerException>(jobs.Dequeue).Error.Code);
            using (var data = Data())
                Assert.Single(data.MessageRepository.Get());
        }

        [Fact]
        public void DesiredRenameThenUnlink_AreAppliedToTheLocalAccountAndVenue_AndReported()
        {
            // Each typed command makes the CloudStandIn change the desired state. The agent
            // answers it with a reported shadow update.
            Cloud.Type("rename Renamed account");
            Assert.Equal("Renamed account", (string)Cloud.Received("shadow/update")["state"]["reported"]["linkedAccount"]["displayName"]);
            Cloud.Type("unlink");
            Assert.Equal(JTokenType.Null, Cloud.Received("shadow/update")["state"]["reported"]["linkedAccount"].Type);

            using (var data = Data())
            {
                Assert.Equal("Renamed account", data.AccountRepository.Get(AccountId).DisplayName);
                Assert.Null(data.VenueRepository.GetActiveVenue().AccountId);
            }
        }

        [Fact]
        public void ActionsMessage_IsPostedToTheUrlOfItsApplication()
        {
            // A free local port for the HttpListener that stands in for the application. The
            // action command names this host.
            var host = "127.0.0.1:" + Mosquitto.FreePort();
            using (var application = new HttpListener())
            {
                application.Prefixes.Add($"http://{host}/");
                application.Start();
                var call = application.GetContextAsync();
                Cloud.Type($"action XSquare {host} cancel 42,43");

                // The wait is bounded at 10 s, so a missing post fails the test instead of hanging
                // it.
                Assert.True(call.Wait(10000));
                var request = call.Result.Request;
                // The expected path keeps the leading double slash exactly as it is received.
                Assert.Equal("POST //api/monitoring/v0/jobs/action/cancel", request.HttpMethod + " " + request.Url.AbsolutePath);
                // One JobId for each id in the comma list of the command, in order.
                Assert.Equal(new[] { "42", "43" }, JArray.Parse(new System.IO.StreamReader(request.InputStream).ReadToEnd()).Select(a => (string)a["JobId"]));
                // Closing the response lets the agent's post complete.
                call.Result.Response.Close();
            }
        }

        [Fact]
        public void AccountListLinkAndUnlink_RoundTripThroughTheCloud_WrongCredentialsGetItsErrorReply()
        {
            var factory = Resolve<IMessageSenderFactory>();
            var user = new User("operator", "operator-password");

            var accounts = factory.BuildAccountMessageSender().SendAccountMessageRequestAndReceiveAccounts(user);
            Assert.Equal(new[] { "Local account", "Second account" }, accounts.Select(a => a.DisplayName));
            var linked = factory.BuildLinkMessageSender().SendLinkMessageRequestAndReceiveResponse(user, accounts[1].Id);
            Assert.Equal(("7d2f9e4b-1c3a-4b6d-8e5f-2a9c0b1d3e4f", "Second account", false), (linked.Id, linked.DisplayName, linked.IsProperlyLicensed));
            factory.BuildLinkMessageSender().SendUnlinkMessageRequestAndReceiveResponse(user);
            Assert.Contains("\"linked\":false", Cloud.WaitFor("-> ", "unlinkResponse"), StringComparison.OrdinalIgnoreCase);

            // A wrong password comes back as the cloud's unauthorized error, raised as a
            // ControllerException.
            var error = Assert.Throws<ControllerException>(() => factory.BuildAccountMessageSender()
                .SendAccountMessageRequestAndReceiveAccounts(new User("operator", "wrong"))).Error;
            Assert.Equal((ErrorCode.unauthorized, "Wrong username or password"), (error.Code, error.Description));
        }
    }
}
