/*
 * Drives the locations controller against real media location and transfer service client objects.
 * Each test builds a controller through Controller, creates a location with Post, and then checks
 * the stored state through the same client object. Put and Delete address an endpoint as a
 * location id, a colon and an endpoint id, and they refuse other shapes. The import tests
 * round-trip an exported file into a second client. They also check that a failing endpoint
 * removes only a location that the import itself created.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.Api.Location;
using TORBETOR.CNext.Agent.Dto.Common;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Common.TransferService.Client;
using TORBETOR.Common.TransferService.Client.Location;
using TORBETOR.Common.TransferService.Client.TestDestination;
using TORBETOR.Utility.Web.Model;
using Xunit;
using EndpointRequest = TORBETOR.CNext.Agent.Dto.Common.EndpointRequest;
using LocationResponse = TORBETOR.CNext.Agent.Api.Location.LocationResponse;

namespace TORBETOR.CNext.Agent.Tests.Api
{
    /// <summary>The controller over the two service stand-ins, without the cloud parts (shadow, senders).</summary>
    public class LocationsControllerTests
    {
        /// <summary>
        /// Each test gets its own copy of this field, because xUnit constructs the class once per
        /// test, so locations posted by one test are not seen by another.
        /// </summary>
        private readonly MediaLocationServiceClient _mls = new MediaLocationServiceClient(new Common.MediaLocationService.Client.WebApiClient());

        /// <summary>
        /// The transfer client is given the same media client, so destination checks see the
        /// endpoints that the tests stored. The last two constructor arguments are null. Request
        /// and Configuration are set so that actions which build HTTP responses have a request to
        /// build them from. A test passes its own request when the action reads an upload.
        /// </summary>
        private static LocationsController Controller(IMediaLocationServiceClient mls, HttpRequestMessage request = null)
        {
            return new LocationsController(mls, new FqnGenerator(), new LocationRequestValidator(),
                new TransferServiceClient(new Common.TransferService.Client.WebApiClient(), mls),
                new EndpointReferenceValidator(), new ImportLocationRequestsValidator(), null, null)
            {
                Request = request ?? new HttpRequestMessage(),
                Configuration = new HttpConfiguration()
            };
        }

        /// <summary>The stand-in, refusing to add an endpoint whose id is "bad".</summary>
        private class RefusingMls : MediaLocationServiceClient, IMediaLocationServiceClient
        {
            public RefusingMls() : base(new Common.MediaLocationService.Client.WebApiClient()) { }

            /// <summary>
            /// The class hides the base AddEndpoint with new and lists the interface again, so
            /// calls made through IMediaLocationServiceClient reach this method. An endpoint whose
            /// id is bad throws HttpRequestException, and every other endpoint goes on to the base.
            /// </summary>
            public new Common.MediaLocationService.Client.EndpointResponse AddEndpoint(string locationId, Common.MediaLocationService.Client.EndpointRequest endpoint, string correlationId = null) =>
                endpoint.Id == "bad" ? throw new HttpRequestException("refused") : base.AddEndpoint(locationId, endpoint, correlationId);
        }

        /// <summary>
        /// The posted endpoint sets no capabilities and no overwrite policy, so the response shows
        /// the defaults that the controller fills in. The ObjectContent value is unwrapped into the
        /// response DTO.
        /// </summary>
        private LocationResponse Post(IMediaLocationServiceClient mls = null)
        {
            var request = new LocationRequest<EndpointRequest>
            {
                Name = "Archive",
                Endpoints = new List<EndpointRequest> { new EndpointRequest { Name = "e", Protocol = Protocols.File, Prefix = Path.GetTempPath() } }
            };
            return (LocationResponse)((ObjectContent)Controller(mls ?? _mls).Post(request).Content).Value;
        }

        /// <summary>
        /// Runs the action, requires a ControllerException and returns the name of its error code,
        /// such as invalid_parameter.
        /// </summary>
        private static string Code(System.Action action) => Assert.Throws<ControllerException>(action).Error.Code.Name;

        /// <summary>
        /// Wraps the JSON as a multipart form part named file, which is the shape Import reads from
        /// the request.
        /// </summary>
        private static HttpRequestMessage Upload(string json) => new HttpRequestMessage
        {
            Content = new MultipartFormDataContent { { new StringContent(json, Encoding.UTF8, "application/json"), "file", "locations.json" } }
        };

        [Fact]
        public void PostFillsEndpointDefaults_PutAndDeleteTakeVolumeColonEndpointIds()
        {
            var created = Post();
            var endpoint = created.Endpoints.Single();
            Assert.Equal(Capabilities.All, endpoint.Capabilities);
            Assert.Equal(OverwritePolicies.Enabled, endpoint.OverwritePolicy);

            var controller = Controller(_mls);
            var update = new AddOrUpdateLocationRequest { Name = "Renamed", Endpoints = new List<EndpointRequest> { new EndpointRequest { Id = endpoint.Id, Protocol = Protocols.Sftp } } };
            // A bare location id is refused with invalid_parameter, while the same update
            // addressed as location:endpoint succeeds.
            Assert.Equal("invalid_parameter", Code(() => controller.Put(created.Id, update)));
            var updated = controller.Put(created.Id + ":" + endpoint.Id, update);
            Assert.Equal("Renamed", updated.Name);
            // The update leaves the endpoint Name unset, so the stored name e is kept while the
            // protocol changes to sftp.
            Assert.Equal(new[] { "e", "sftp" }, new[] { updated.Endpoints[0].Name, _mls.GetEndpoint(created.Id, endpoint.Id).Protocol });

            // Three colon-separated parts give invalid_request, not invalid_parameter.
            Assert.Equal("invalid_request", Code(() => controller.Delete("a:b:c")));
            controller.Delete(created.Id + ":" + endpoint.Id);
            // Deleting the only endpoint of the location leaves no locations at all.
            Assert.Empty(_mls.GetLocations());
        }

        [Fact]
        public void TestDestination_ChecksTheStoredEndpoint()
        {
            var created = Post();
            TestStatus Check(string endpointId)
            {
                var reference = new EndpointReference { LocationId = created.Id, Id = endpointId };
                return ((TestDestinationResponse)((ObjectContent)Controller(_mls).Post(reference).Content).Value).Status;
            }

            Assert.Equal(TestStatusResponse.Succeeded, Check(created.Endpoints[0].Id).State);
            // A freshly generated endpoint id is unknown to the store, which gives the NotFound
            // code.
            Assert.Equal(Common.TransferService.Client.Common.StatusCode.NotFound, Check(new FqnGenerator().GetEndpointFqn()).Code);
        }

        [Fact]
        public async Task Import_TakesBackAnExportedFile_AndRefusesAnotherVersion()
        {
            var created = Post();
            // Exports every location held by _mls as text, and then imports that file into a
            // separate client.
            var exported = await Controller(_mls).Export().Content.ReadAsStringAsync();

            var other = new MediaLocationServiceClient(new Common.MediaLocationService.Client.WebApiClient());
            Assert.Equal(HttpStatusCode.Created, (await Controller(other, Upload(exported)).Import()).StatusCode);
            // The ids survive the round trip, so the import keeps the exported ids.
            Assert.Equal(created.Id, other.GetLocations().Single().Id);
            Assert.Equal(created.Endpoints[0].Id, other.GetEndpoints(created.Id).Single().Id);

            // A file whose Version is not the current file version is refused with
            // invalid_request.
            var exception = await Assert.ThrowsAsync<ControllerException>(Controller(other, Upload("{\"Version\":\"0.9\",\"Locations\":[]}")).Import);
            Assert.Equal("invalid_request", exception.Error.Code.Name);
        }

        [Fact]
        public void Put_GivesLimitsToAStoredEndpointThatHasNone()
        {
            var created = Post();
            var endpointId = new FqnGenerator().GetEndpointFqn();
            // The endpoint is added through the client directly, without limits and without the
            // controller's defaults.
            _mls.AddEndpoint(created.Id, new Common.MediaLocationService.Client.EndpointRequest { Id = endpointId, Name = "bare", Protocol = "file" });

            var update = new AddOrUpdateLocationRequest { Name = "Archive", Endpoints = new List<EndpointRequest> { new EndpointRequest { Id = endpointId, Protocol = Protocols.File, MaximumConcurrentConnections = 3 } } };
            // The assertion reads through Limits.Server, so Put has to create those objects when
            // the stored endpoint has none.
            Controller(_mls).Put(created.Id + ":" + endpointId, update);
            Assert.Equal(3, _mls.GetEndpoint(created.Id, endpointId).Limits.Server.MaximumConcurrentConnections);
        }

        [Fact]
        public async Task Import_WhereAnEndpointFails_RemovesANewLocation_AndKeepsOneThatExisted()
        {
            var mls = new RefusingMls();
            var existing = Post(mls);
            // Single quotes are swapped for double quotes. Each location lists a good endpoint
            // followed by one whose id is bad, which RefusingMls rejects.
            string File(string id, string endpointId) => ("{'Version':'" + ImportLocationsRequest.FileVersion + "','Locations':[{'Id':'" + id + "','Name':'n','Endpoints':[" +
                "{'Id':'" + endpointId + "','Name':'e','Protocol':1,'Prefix':'/tmp'},{'Id':'bad','Name':'f','Protocol':1,'Prefix':'/tmp'}]}]}").Replace('\'', '"');

            // The first file targets the location that Post created, and the second targets a
            // location not yet stored. Both imports fail with LocationInsertionFailed.
            foreach (var file in new[] { File(existing.Id, existing.Endpoints[0].Id), File("newlocation", "newendpoint") })
            {
                var exception = await Assert.ThrowsAsync<ControllerException>(Controller(mls, Upload(file)).Import);
                Assert.Equal(AgentApiErrorCode.LocationInsertionFailed.Name, exception.Error.Code.Name);
            }
            // Afterwards newlocation is gone, and the existing location still holds exactly one
            // endpoint.
            Assert.Equal(existing.Id, mls.GetLocations().Single().Id);
            Assert.Equal(existing.Endpoints[0].Id, mls.GetEndpoints(existing.Id).Single().Id);
        }
    }
}
