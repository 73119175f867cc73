/*
 * Tests the UI API's locations, version, destination test, export, import and cloud sync routes
 * over HTTP. UiApiTestsBase sets the licence valid before creating the UI client, so derived tests
 * get past the licence check. Its helpers post file-protocol locations and read back the export.
 * UiApiTests runs without the cloud. UiApiCloudTests runs with it and drives the cloud side
 * through Cloud.Type and Cloud.Received, so that a sync date exists before the sync routes are
 * called.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.Tests.Agent;
using TORBETOR.Common.TransferService.Client.TestDestination;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Jobs
{
    /// <summary>The UI API through its startup, behind the test's valid licence.</summary>
    public abstract class UiApiTestsBase : AgentTestsBase
    {
        /// <summary>
        /// Created once per test instance from the UI startup; every call in the derived tests goes
        /// through it.
        /// </summary>
        protected readonly HttpClient Ui;

        protected UiApiTestsBase(bool cloud) : base(cloud)
        {
            // Set before any call so requests pass the licence check, which otherwise answers 401,
            // as the public API tests show.
            Licence.Valid = true;
            Ui = Api<StartupUiApi>();
        }

        /// <summary>
        /// Each endpoint name becomes a File endpoint with the same prefix, so one location can
        /// carry several endpoints on one folder.
        /// </summary>
        protected static object Location(string name, string prefix, params string[] endpoints) =>
            new { Name = name, Endpoints = endpoints.Select(e => new { Name = e, Protocol = "File", Prefix = prefix }) };

        /// <summary>
        /// Posts a location on the temp folder, which exists, and asserts 201 so later steps can
        /// rely on the returned location and endpoint ids.
        /// </summary>
        protected JToken Post(string name, params string[] endpoints)
        {
            var (status, location) = Call(Ui, "locations", Location(name, Path.GetTempPath(), endpoints));
            Assert.Equal(201, status);
            return location;
        }

        /// <summary>
        /// The locations array of the export body; used to check what remains stored after deletes
        /// and imports.
        /// </summary>
        protected JToken Exported() => Call(Ui, "locations/export").Body["locations"];
    }

    public class UiApiTests : UiApiTestsBase
    {
        public UiApiTests() : base(false)
        {
        }

        [Fact]
        public void Version_IsAnsweredForV0AndV1()
        {
            // Queries the same route with both api-version values; the two bodies must be
            // identical, so v1 returns the same Version object as v0.
            var versions = new[] { "0", "1" }.Select(v => Call(Ui, "version?api-version=" + v).Body).ToList();

            Assert.Equal("Version", (string)versions[0]["_type"]);
            Assert.False(string.IsNullOrEmpty((string)versions[0]["version"]));
            Assert.Equal(versions[0].ToString(), versions[1].ToString());
        }

        [Fact]
        public void TestDestination_SucceedsOnAWritableFolder_AndFailsOnAMissingOne()
        {
            var good = Post("Good", "e");
            // Posted on a folder that does not exist; its status is not asserted because only its
            // ids are used to test the endpoint.
            var (_, bad) = Call(Ui, "locations", Location("Bad", "/no/such/folder", "e"));

            // Each test request names a location and its first endpoint. Both answer 201, and the
            // outcome is read from status.state rather than from the HTTP status.
            var tests = new[] { good, bad }.Select(l => Call(Ui, "locations/test", new { LocationId = l["id"], Id = l["endpoints"][0]["id"] }));
            Assert.Equal(new[] { (201, TestStatusResponse.Succeeded), (201, TestStatusResponse.Failed) },
                tests.Select(t => (t.Status, t.Body["status"]["state"].ToObject<TestStatusResponse>())));
        }

        [Fact]
        public void Export_IsAnAttachment_DeleteTakesAnEndpointThenTheVolumeWithItsLast_ImportCreatesThenUpdates_OtherFileVersionIs400()
        {
            var first = Post("First", "e1", "e2");
            Post("Second", "e3");
            // Fetched directly rather than through Call so the Content-Disposition header can be
            // read.
            var export = Ui.GetAsync("locations/export").Result;
            var file = JObject.Parse(export.Content.ReadAsStringAsync().Result);
            Assert.Equal("attachment", export.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal(new[] { "First", "Second" }, file["locations"].Select(l => (string)l["name"]).OrderBy(n => n));

            // Deletes each of the three endpoints by location id and endpoint id. Once a
            // location's last endpoint goes, the location is expected to go too, so the export
            // ends up empty.
            var deleted = file["locations"].SelectMany(l => l["endpoints"].Select(e => Call(Ui, $"locations/{l["id"]}:{e["id"]}", method: "DELETE").Status));
            Assert.Equal(new[] { 204, 204, 204 }, deleted);
            Assert.Empty(Exported());

            (int Status, JToken Body) Import() => Call(Ui, "locations/import", new MultipartFormDataContent
            {
                { new StringContent(file.ToString(), Encoding.UTF8, "application/json"), "file", "locations.json" }
            });
            // The first import recreates both locations from the saved export, with their original
            // ids.
            Assert.Equal(201, Import().Status);
            // Renaming in the file rather than through the API checks that a second import updates
            // by id instead of adding a copy.
            file["locations"].First(l => (string)l["id"] == (string)first["id"])["name"] = "Renamed";
            var imported = Import();

            // The import answer lists the two imported locations. The export still holds two, with
            // First renamed and keeping both its endpoints.
            Assert.Equal((201, 2), (imported.Status, imported.Body.Count()));
            var stored = Exported().Single(l => (string)l["id"] == (string)first["id"]);
            Assert.Equal(("Renamed", 2), ((string)stored["name"], stored["endpoints"].Count()));
            Assert.Equal(2, Exported().Count());
            // A file version other than the exported one is rejected with 400.
            file["version"] = "0.9";
            Assert.Equal(400, Import().Status);
        }
    }

    /// <summary>The UI API's location jobs that involve the cloud (the CloudStandIn).</summary>
    public class UiApiCloudTests : UiApiTestsBase
    {
        public UiApiCloudTests() : base(true)
        {
        }

        /// <summary>
        /// Reads locationSyncStatus as an int; the tests expect 0 before a location is put to the
        /// cloud and 1 afterwards.
        /// </summary>
        private int SyncStatus() => (int)Call(Ui, "locations/sync/status").Body["locationSyncStatus"];

        /// <summary>
        /// Sends a sync message through Cloud.Type, then takes the shadow/update the agent sends in
        /// reply, so the next calls run with a cloud sync date in place.
        /// </summary>
        private void NewCloudSyncDate()
        {
            Cloud.Type("sync");
            Cloud.Received("shadow/update");
        }

        [Fact]
        public void Locations_PostedWithEndpoints_ListedNotFromTheCloud_PutAppliesTheEndpointTheIdNames()
        {
            var a = Post("A", "e1", "e2");
            Post("B", "e3");
            // A blank name and no endpoints give exactly two status details, one per broken rule.
            var (invalid, error) = Call(Ui, "locations", new { Name = " ", Endpoints = new object[0] });
            Assert.Equal((400, 2), (invalid, error["statusDetails"].Count()));
            // Locally posted locations are listed with isFromCloud false; sorting the strings
            // keeps the check independent of list order.
            Assert.Equal("A:2:False B:1:False", string.Join(" ", Call(Ui, "locations").Body
                .Select(l => $"{l["name"]}:{l["endpoints"].Count()}:{l["isFromCloud"]}").OrderBy(n => n)));

            var (e1, e2) = (a["endpoints"][0]["id"], a["endpoints"][1]["id"]);
            // The route names endpoint e2. The response keeps e1's original name and gives only e2
            // its new name x2, so only the endpoint in the route is applied, while the location
            // name still changes to A2.
            var (status, put) = Call(Ui, $"locations/{a["id"]}:{e2}", new
            {
                Name = "A2", Endpoints = new[] { new { Id = e1, Name = "x1", Protocol = "File" }, new { Id = e2, Name = "x2", Protocol = "File" } }
            }, "PUT");
            Assert.Equal((200, "A2", "e1 x2"), (status, (string)put["name"], string.Join(" ", put["endpoints"].Select(e => e["name"]))));
        }

        [Fact]
        public void PutFromTheCloud_PutsTheLocationToTheCloud_AndReportsTheNewSyncDate()
        {
            var a = Post("A", "e");
            NewCloudSyncDate();
            // Stays 0 after the sync date arrives, until a location is put to the cloud.
            Assert.Equal(0, SyncStatus());

            // IsFromCloud with credentials makes the agent push this location to the cloud as part
            // of the PUT.
            var (status, put) = Call(Ui, $"locations/{a["id"]}:{a["endpoints"][0]["id"]}", new
            {
                Name = "A", IsFromCloud = true, Username = "operator", Password = "operator-password",
                Endpoints = new[] { new { Id = a["endpoints"][0]["id"], Protocol = "File" } }
            }, "PUT");

            Assert.Equal((200, true), (status, (bool)put["isFromCloud"]));
            // The pushed body carries the location's id. The shadow update that follows reports a
            // real lastSync date, which is checked only by its year.
            Assert.Equal(a["id"], Cloud.Received("locations/put")["locations"][0]["id"]);
            Assert.True((int)Cloud.Received("shadow/update")["state"]["reported"]["locationStatus"]["lastSync"].Value<System.DateTime>().Year > 2000);
            Assert.Equal(1, SyncStatus());
        }

        [Fact]
        public void SyncDo_IsRefusedInSync_ElseAppliesTheCloudLocations_AndAnswersTheExportOfThePreviousOnes()
        {
            Post("Local", "e");
            // Before the cloud has sent a sync date, sync/do is refused with 403.
            var (refused, error) = Call(Ui, "locations/sync/do");
            Assert.Equal((403, "action_not_allowed"), (refused, (string)error["code"]));
            NewCloudSyncDate();

            // A GET on sync/do answers an attachment holding the locations as they were before the
            // sync, here only Local.
            var previous = Ui.GetAsync("locations/sync/do").Result;
            Assert.Equal("attachment", previous.Content.Headers.ContentDisposition.DispositionType);
            Assert.Equal("Local", (string)JObject.Parse(previous.Content.ReadAsStringAsync().Result)["locations"].Single()["name"]);
            // After the sync, the cloud's location is listed beside the local one and marked as
            // coming from the cloud.
            Assert.Equal("Cloud archive:True Local:False", string.Join(" ", Call(Ui, "locations").Body.Select(l => $"{l["name"]}:{l["isFromCloud"]}").OrderBy(n => n)));
            Assert.Equal(1, SyncStatus());
        }
    }
}
