/*
 * Drives the proxy and monitoring APIs over HTTP through the base class's Api and Call helpers,
 * then reads the repositories back through Data to check what was stored. Each test sets
 * Licence.Valid to true first, except the last, which leaves it unset and expects every API to
 * answer 401 and store nothing. V0 jobs go to monitoring/jobs on the monitoring startup. V1 jobs
 * and notifications go to jobs and notifications on the proxy startup. Both kinds are expected to
 * be stored under AccountId.
 */
using System;
using System.Linq;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.Proxy;
using TORBETOR.CNext.Agent.Tests.Agent;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Jobs
{
    /// <summary>The proxy and monitoring APIs through their startups, on the SQL Server stand-in.</summary>
    public class PublicApiTests : AgentTestsBase
    {
        /// <summary>
        /// The account every stored message and notification is expected to carry; it is taken from
        /// CloudTests so both test classes compare against the same value.
        /// </summary>
        private const string AccountId = CloudTests.AccountId;

        /// <summary>
        /// Builds a v0 job body with every field the v0 validator requires. Tests vary only the job
        /// id, the correlation key (null leaves it out) and the client application ("cnxta" makes
        /// the post fail with 400).
        /// </summary>
        private static object V0Job(string jobId, string correlationKey = "k", string application = "app") => new
        {
            JobId = jobId, CorrelationKey = correlationKey, JobType = "copy", CreationTimestamp = DateTimeOffset.Now, Progress = 0.5, Status = "InProgress",
            ClientApplication = application, ClientApplicationVersion = "1.0", ClientHostname = "host", Metadata = new { owner = "me" }
        };

        [Fact]
        public void Status_AndTheActiveVenue_OrLinkedResourceNotFoundWithoutOne()
        {
            Licence.Valid = true;
            var proxy = Api<StartupProxyApi>();

            // Call returns the HTTP status and the parsed JSON body as a pair; with no cloud
            // connection the status is expected to report Offline.
            var (code, status) = Call(proxy, "status");
            Assert.Equal((200, false, "Offline"), (code, (bool)status["isConnectedToCloud"], (string)status["internetConnection"]));
            var (_, venue) = Call(proxy, "venue");
            Assert.Equal(("Local venue", "Local account"), ((string)venue["name"], (string)venue["linkedAccount"]["displayName"]));

            // Once the venue is inactive there is nothing to link to, so the same route is
            // expected to answer 404 with linked_resource_not_found.
            SetVenueActive(false);
            var (notFound, error) = Call(proxy, "venue");
            Assert.Equal((404, "linked_resource_not_found"), (notFound, (string)error["code"]));
        }

        [Fact]
        public void V0Job_IsStoredWithTheIdsDerivedFromItAndItsHops_AlsoWithoutCorrelationKey_AnInvalidOneIs400()
        {
            Licence.Valid = true;
            var monitoring = Api<StartupMonitoringApi>();

            // Posting id 42 twice and 43 once gives three stored messages: the two 42s share one
            // Id, and 43 gets another Id but the same ParentId. The repository checks below rely
            // on this.
            var (code, job) = Call(monitoring, "monitoring/jobs", V0Job("42"));
            Call(monitoring, "monitoring/jobs", V0Job("42"));
            Call(monitoring, "monitoring/jobs", V0Job("43"));
            Assert.Equal((201, "42", "app", "host"), (code, (string)job["jobId"], (string)job["clientApplication"], (string)job["clientHostname"]));
            // A body with only JobId fails validation, and because JobId is present the first
            // status detail names the next required field, jobType.
            var (invalid, error) = Call(monitoring, "monitoring/jobs", new { JobId = "44" });
            Assert.Equal((400, "invalid_request"), (invalid, (string)error["code"]));
            Assert.Contains("jobType", error["statusDetails"].Select(d => (string)d["description"]).First());
            // A client application named cnxta is refused, so it never reaches the store and the
            // count below stays at three.
            Assert.Equal(400, Call(monitoring, "monitoring/jobs", V0Job("46", application: "cnxta")).Status);

            using (var data = Data())
            {
                // The indexes assume Get returns messages in insertion order: 0 and 1 are the two
                // posts of job 42, and 2 is job 43.
                var stored = data.MessageRepository.Get().ToList();
                Assert.Equal(3, stored.Count);
                Assert.Equal(stored[0].Id, stored[1].Id);
                Assert.NotEqual(stored[0].Id, stored[2].Id);
                Assert.Equal(stored[0].ParentId, stored[2].ParentId);
                Assert.Equal(AccountId, stored[0].AccountId);
                // Each message's hops are the client application at index 0 followed by a cnxta
                // hop at index 1; Distinct collapses the repeats across messages before they are
                // joined.
                Assert.Equal("app:0 cnxta:1", string.Join(" ", stored[0].Hops.Select(h => h.Name + ":" + h.Index).Distinct()));
            }
            // Posted after the repository check so the extra message does not change the count of
            // three; a null correlation key is still accepted.
            Assert.Equal(201, Call(monitoring, "monitoring/jobs", V0Job("45", null)).Status);
        }

        [Fact]
        public void V1JobAndNotification_AreStoredForTheActiveVenuesAccount()
        {
            Licence.Valid = true;
            var proxy = Api<StartupProxyApi>();

            // A v1 job with one hop. The response is expected to carry the active venue's account,
            // a second hop named cnxta, and a name entry in the first hop's details equal to the
            // hop name.
            var (code, job) = Call(proxy, "jobs", new { Id = Guid.NewGuid(), Scope = "Subset", Type = "copy", Fields = new { name = "n" },
                Hops = new[] { new { Name = "app", Details = new { version = "1" } } } });
            Assert.Equal((201, AccountId, "n"), (code, (string)job["account"]["id"], (string)job["fields"]["name"]));
            Assert.Equal("app cnxta", string.Join(" ", job["hops"].Select(h => h["name"])));
            Assert.Equal("app", (string)job["hops"][0]["details"]["name"]);
            var (created, notification) = Call(proxy, "notifications", new { Id = Guid.NewGuid(), Type = "Warning", Title = "t", Message = "m",
                SourceApplication = "app", CreationTime = DateTimeOffset.Now });
            Assert.Equal((201, "t", AccountId), (created, (string)notification["title"], (string)notification["accountId"]));
            // Without Hops, the only hop is cnxta, and a nested empty object in Fields does not
            // stop the job being stored.
            var (bare, noHops) = Call(proxy, "jobs", new { Id = Guid.NewGuid(), Scope = "Subset", Type = "copy", Fields = new { name = "n", empty = new { } } });
            Assert.Equal((201, "n", "cnxta"), (bare, (string)noHops["fields"]["name"], (string)noHops["hops"].Single()["name"]));

            using (var data = Data())
            {
                // Both v1 jobs and the single notification must be stored under AccountId.
                Assert.All(data.MessageRepository.Get(), m => Assert.Equal(AccountId, m.AccountId));
                Assert.Equal(AccountId, data.NotificationRepository.Get().Single().AccountId);
            }
        }

        [Fact]
        public void WithoutTheTestsValidation_EveryApiAnswers401WithTheLicenceError()
        {
            // Licence.Valid is not set here. The empty proxy jobs body would fail validation
            // anyway, so getting 401 rather than 400 shows that the licence check comes before
            // validation.
            var calls = new[]
            {
                Call(Api<StartupUiApi>(), "locations"), Call(Api<StartupProxyApi>(), "jobs", new { }),
                Call(Api<StartupMonitoringApi>(), "monitoring/jobs", V0Job("42"))
            };

            Assert.All(calls, c => Assert.Equal((401, "unauthorized"), (c.Status, (string)c.Body["code"])));
            Assert.All(calls, c => Assert.Contains("XSecure license is invalid", (string)c.Body["description"]));
            // Nothing reached the store, so the monitoring job was refused before it could be
            // saved.
            using (var data = Data())
                Assert.Empty(data.MessageRepository.Get());
        }
    }
}
