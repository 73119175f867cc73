using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using TORBETOR.CNext.Agent.Api.Properties;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using TORBETOR.CNext.Agent.Dto.Common;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Common.TransferService.Client;
using TORBETOR.Common.TransferService.Client.Location;
using TORBETOR.Common.TransferService.Client.TestDestination;
using TORBETOR.Utility.Validation;
using TORBETOR.Utility.Web.Model;
using Microsoft.Web.Http;
using Newtonsoft.Json;
using Error = TORBETOR.Utility.Web.Model.Error;
using EndpointRequest = TORBETOR.CNext.Agent.Dto.Common.EndpointRequest;
using EndpointResponse = TORBETOR.CNext.Agent.Dto.Common.EndpointResponse;
using MediaLocationEndpointResponse = TORBETOR.Common.MediaLocationService.Client.EndpointResponse;
using MediaLocationLocationResponse = TORBETOR.Common.MediaLocationService.Client.LocationResponse;
using MediaLocationEndpointRequest = TORBETOR.Common.MediaLocationService.Client.EndpointRequest;
using MediaLocationLocationRequest = TORBETOR.Common.MediaLocationService.Client.LocationRequest;
using CtsStatusCode = TORBETOR.Common.TransferService.Client.Common.StatusCode;

namespace TORBETOR.CNext.Agent.Api.Location
{
    /// <summary>
    ///     A RESTfull API used to create, update, get and delete Locations.
    /// </summary>
    [ApiVersion("0")]
    [RoutePrefix("locations")]
    public class LocationsController : ApiController
    {
        private readonly IMediaLocationServiceClient _mediaLocationServiceClient;
        private readonly IFqnGenerator _fqnGenerator;
        private readonly IValidator<LocationRequest<EndpointRequest>> _locationRequestValidation;
        private readonly ITransferServiceClient _transferServiceClient;
        private readonly IValidator<EndpointReference> _endpointReferenceValidation;
        private readonly IValidator<IEnumerable<ImportLocationRequest>> _importLocationRequestsValidator;
        private readonly IShadowContainer _shadowContainer;
        private readonly IMessageSenderFactory _messageSenderFactory;

        /// <summary>
        ///     A constructor used by Unity for injecting this dependancy.
        /// </summary>
        /// <param name="mediaLocationServiceClient">Used to communicate with the Media Location Service API</param>
        /// <param name="fqnGenerator">Used to generate a Fully Qualified Name from given values.</param>
        /// <param name="locationRequestValidation">Used to validate the LocationRequest</param>
        /// <param name="transferServiceClient">Used to communicate with the Transfer Service API</param>
        /// <param name="endpointReferenceValidation">Used to validate the EndpointReference</param>
        /// <param name="importLocationRequestsValidator">Used to validate the ILocationRequest</param>
        /// <param name="shadowContainer">Used to send sync status with reported location</param>
        /// <param name="messageSenderFactory">Used to send messages</param>
        public LocationsController(IMediaLocationServiceClient mediaLocationServiceClient,
            IFqnGenerator fqnGenerator,
            IValidator<LocationRequest<EndpointRequest>> locationRequestValidation,
            ITransferServiceClient transferServiceClient,
            IValidator<EndpointReference> endpointReferenceValidation,
            IValidator<IEnumerable<ImportLocationRequest>> importLocationRequestsValidator,
            IShadowContainer shadowContainer, IMessageSenderFactory messageSenderFactory)
        {
            _mediaLocationServiceClient = mediaLocationServiceClient;
            _fqnGenerator = fqnGenerator;
            _locationRequestValidation = locationRequestValidation;
            _transferServiceClient = transferServiceClient;
            _endpointReferenceValidation = endpointReferenceValidation;
            _importLocationRequestsValidator = importLocationRequestsValidator;
            _shadowContainer = shadowContainer;
            _messageSenderFactory = messageSenderFactory;
        }

        /// <summary>
        ///     Updates an existing location with the data provided in the request.
        /// </summary>
        /// <param name="id">Id of the location to update</param>
        /// <param name="addOrUpdateLocationRequest">Location data to update</param>
        /// <returns>The updated location</returns>
        /// <response code="200">If the request is completed successfully.</response>
        /// <response code="400">unable to process the request, probably cause of a validation issue.</response>
        /// <response code="403">unauthorized key, you don't have permissions to process this request.</response>
        /// <response code="404">the location to update could not be found.</response>
        /// <response code="500">an internal server error has occurred.</response>
        [Route("{id}")]
        public LocationResponse Put(string id, AddOrUpdateLocationRequest addOrUpdateLocationRequest)
        {
            // Validation runs before the id is parsed, so a malformed body is reported even when
            // the id is also malformed.
            _locationRequestValidation.Validate(addOrUpdateLocationRequest).EnsureIsValid();

            // Split volume id and endpoint id, until the service provide an endpoint-only API.
            var splitIds = id.Split(':');
            // The id has the form "volumeId:endpointId". For example, "v1:e2" splits into ["v1",
            // "e2"]. Both "v1" and "a:b:c" give a length other than 2 and are rejected before any
            // service call.
            if (splitIds.Length != 2)
            {
                throw new ControllerException(new Error(ErrorCode.invalid_parameter, Resources.InvalidId));
            }
            var volumeId = splitIds[0];
            var endpointId = splitIds[1];

            // Get the existing endpoint
            var endpointFromMls = _mediaLocationServiceClient.GetEndpoint(volumeId, endpointId);
            if (endpointFromMls == null)
            {
                throw new ControllerException(new Error(ErrorCode.id_not_found,
                    string.Format(Resources.LocationNotFound, volumeId)));
            }

            // find the endpoint from the request data
            var endpointRequest = addOrUpdateLocationRequest.Endpoints.FirstOrDefault(e => e.Id == endpointId);

            // no endpoint has been found
            if (endpointRequest == null)
            {
                throw new ControllerException(new Error(ErrorCode.id_not_found,
                    string.Format(Resources.LocationNotFound, volumeId)));
            }

            // Update endpoint
            UpdateEndpoint(endpointRequest, endpointFromMls);
            // The endpoint is written before the location is read. If the location lookup below
            // fails, the endpoint change has already been saved and is not rolled back.
            _mediaLocationServiceClient.UpdateEndpoint(volumeId, endpointId, endpointFromMls);

            // Get the existing volume
            var locationFromMls = _mediaLocationServiceClient.GetLocation(volumeId);
            if (locationFromMls == null)
            {
                throw new ControllerException(new Error(ErrorCode.id_not_found,
                    string.Format(Resources.LocationNotFound, volumeId)));
            }

            // Update volume
            UpdateLocation(addOrUpdateLocationRequest, locationFromMls);
            // UpdateLocation mutates locationFromMls in place, and that same object is sent back
            // to the service.
            var updatedLocation = _mediaLocationServiceClient.UpdateLocation(volumeId, locationFromMls);

            // Get the endpoints
            var orderedEndpoints = _mediaLocationServiceClient.GetEndpoints(volumeId);

            // check returned result is not null
            if (orderedEndpoints == null || orderedEndpoints.Count == 0)
            {
                throw new ControllerException(new Error(ErrorCode.id_not_found,
                    string.Format(Resources.LocationNotFound, volumeId)));
            }

            // Only locations flagged as coming from the cloud are pushed back through the message
            // sender. After the push the reported sync status in the shadow is refreshed.
            if (addOrUpdateLocationRequest.IsFromCloud) {
                var locationsMessageSender = _messageSenderFactory.BuildLocationsMessageSender();
                var importLocationRequest = BuildImportLocationRequest(orderedEndpoints, addOrUpdateLocationRequest, volumeId);
                locationsMessageSender.PutLocation(importLocationRequest);
                _shadowContainer.UpdateReportedLocationsStatus();
            }

            // The response echoes the flag from the request rather than re-reading the cloud id
            // list the way Get does.
            return BuildLocationsResponse(updatedLocation, orderedEndpoints, addOrUpdateLocationRequest.IsFromCloud);
        }

        /// <summary>
        ///     Delete the specified location.
        /// </summary>
        /// <param name="id">Id of the location to delete</param>
        /// <response code="200">If the request is completed successfully.</response>
        /// <response code="400">unable to process the request, probably cause of a validation issue.</response>
        /// <response code="403">unauthorized key, you don't have permissions to process this request.</response>
        /// <response code="500">an internal server error has occurred.</response>
        [Route("{id}")]
        public ResponseMessageResult Delete(string id)
        {
            // This uses the same "volumeId:endpointId" format as Put. An id ending in ":" such as
            // "v1:" still splits into two parts, with an empty endpoint id. The cleanup paths in
            // AddLocations and AddOrUpdateLocation depend on that.
            var splitIds = id.Split(':');
            if (splitIds.Length != 2)
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request,
                    Resources.InvalidId));
            }
            var volumeId = splitIds[0];
            var endpointId = splitIds[1];

            // The endpoint count is read before anything is deleted, so the checks below see the
            // count as it was before this request.
            var orderedEndpoints = _mediaLocationServiceClient.GetEndpoints(volumeId);

            // Only perform this action once
            if (orderedEndpoints?.Count > 0)
            {
                _mediaLocationServiceClient.DeleteEndpoint(volumeId, endpointId);
            }

            // A count of 1 means the endpoint just deleted was the last one, so the volume is
            // removed as well. A count of 0 removes the volume without deleting any endpoint. A
            // null list skips both deletes, and the call still returns 204.
            if (orderedEndpoints?.Count == 1 || orderedEndpoints?.Count == 0)
            {
                _mediaLocationServiceClient.DeleteLocation(volumeId);
            }

            
            // This returns 204 whether or not anything was deleted.
            return ResponseMessage(new HttpResponseMessage(HttpStatusCode.NoContent));
        }

        /// <summary>
        ///     Get all registered volumes and its endpoints
        /// </summary>
        /// <response code="200">If the request is completed successfully.</response>
        /// <response code="403">unauthorized key, you don't have permissions to process this request.</response>
        /// <response code="500">an internal server error has occurred.</response>
        [Route]
        public List<LocationResponse> Get()
        {
            // Both lists are fetched once, before the parallel loop, so each location only needs
            // one GetEndpoints call.
            var locations = _mediaLocationServiceClient.GetLocations();
            var locationsMessageSender = _messageSenderFactory.BuildLocationsMessageSender();
            var locationsIds = locationsMessageSender.GetLocationIds();
            // PLINQ without AsOrdered does not keep the source order, so the returned list may be
            // ordered differently from GetLocations. The service client is also called from
            // several threads at once.
            var locationResponses = locations
                .AsParallel()
                .Select(location => {
                var endpoints = _mediaLocationServiceClient.GetEndpoints(location.Id);
                // A location counts as from the cloud exactly when its id is among the ids the
                // message sender returns.
                var isFromCloud = locationsIds.Contains(location.Id);
                return BuildLocationsResponse(location, endpoints, isFromCloud);
            }).ToList();
            return locationResponses;
        }

        private ImportLocationRequest BuildImportLocationRequest(IEnumerable<MediaLocationEndpointResponse> orderedEndpoints,
            AddOrUpdateLocationRequest addOrUpdateLocationRequest, string locationId)
        {
            // The endpoints come from the service's stored list, not from the request. The name,
            // credentials and subfolder come from the request.
            var locationRequest = new ImportLocationRequest{ Id = locationId };
            locationRequest.Endpoints = orderedEndpoints.Select(BuildEndpointResponse).ToList();
            locationRequest.Username = addOrUpdateLocationRequest.Username;
            locationRequest.Password = addOrUpdateLocationRequest.Password;
            locationRequest.Subfolder = addOrUpdateLocationRequest.Subfolder;
            locationRequest.Name = addOrUpdateLocationRequest.Name;
            // The last sync date is taken from the shadow, not from the location itself.
            locationRequest.LastSyncDate = _shadowContainer.GetLastReportedLocationSyncDate();
            return locationRequest;
        }

        private static LocationResponse BuildLocationsResponse(MediaLocationLocationResponse location,
            IEnumerable<MediaLocationEndpointResponse> orderedEndpoints, bool isFromCloud = false)
        {
            return new LocationResponse
            {
                Id = location.Id,
                Name = location.Name,
                Endpoints = orderedEndpoints.Select(BuildEndpointResponse).ToList(),
                Subfolder = string.IsNullOrWhiteSpace(location.Subfolder) ? null : location.Subfolder,
                IsFromCloud = isFromCloud
            };
        }

        private static EndpointResponse BuildEndpointResponse(MediaLocationEndpointResponse endpoint)
        {
            return new EndpointResponse
            {
                Id = endpoint.Id,
                Prefix = endpoint.Prefix,
                Protocol = ProtocolConverter.ConvertStringToProtocol(endpoint.Protocol),
                Configuration = endpoint.Configuration,
                Name = endpoint.Name,
                Description = endpoint.Description,
                Local = endpoint.Local,
                Weight = endpoint.Weight,
                Capabilities = endpoint.Capabilities ?? Capabilities.All,
                QuietPeriod = endpoint.QuietPeriod,

                //Limits
                MaximumConcurrentConnections = endpoint.Limits?.Server?.MaximumConcurrentConnections,
                MaximumConcurrentTransfers = endpoint.Limits?.Connection?.MaximumConcurrentTransfers,
                MaximumConcurrentUploads = endpoint.Limits?.Connection?.MaximumConcurrentUploads,
                MaximumConcurrentDownloads = endpoint.Limits?.Connection?.MaximumConcurrentDownloads,

                // Overwrite Policy
                OverwritePolicy = endpoint.OverwritePolicy
            };
        }


        private static void UpdateLocation(LocationRequest<EndpointRequest> locationRequest, MediaLocationLocationResponse locationResponse)
        {
            // Name is always overwritten, even when empty. Validation is expected to have enforced
            // it.
            locationResponse.Name = locationRequest.Name; //Required
            // Tell MLS that this location does not have a subfolder
            locationResponse.Subfolder = string.IsNullOrWhiteSpace(locationRequest.Subfolder)
                ? null
                : locationRequest.Subfolder;
        }

        private static  void UpdateEndpoint(EndpointRequest endpointRequest, MediaLocationEndpointResponse endpointResponse)
        {
            // Blank or absent fields keep their stored value. Only supplied values overwrite.
            if (!string.IsNullOrWhiteSpace(endpointRequest.Name))
            {
                endpointResponse.Name = endpointRequest.Name;
            }
            if (!string.IsNullOrWhiteSpace(endpointRequest.Description))
            {
                endpointResponse.Description = endpointRequest.Description;
            }

            // Protocol is always overwritten, unlike the optional fields around it.
            endpointResponse.Protocol = ProtocolConverter.ConvertProtocolToString(endpointRequest.Protocol);
            if (!string.IsNullOrWhiteSpace(endpointRequest.Prefix))
            {
                endpointResponse.Prefix = endpointRequest.Prefix;
            }
            if (endpointRequest.QuietPeriod.HasValue)
            {
                endpointResponse.QuietPeriod = endpointRequest.QuietPeriod;
            }
            if (endpointRequest.Weight.HasValue)
            {
                endpointResponse.Weight = endpointRequest.Weight;
            }
            if (endpointRequest.Local.HasValue)
            {
                endpointResponse.Local = endpointRequest.Local;
            }
            // Capabilities is always overwritten. A missing value resets it to All instead of
            // keeping the stored set.
            endpointResponse.Capabilities = endpointRequest.Capabilities ?? Capabilities.All;

            // A stored endpoint may have no limits: they are given here as CreateEndpointRequest
            // gives them, so the assignments below have their objects.
            endpointResponse.Limits = endpointResponse.Limits ?? new Limits();
            endpointResponse.Limits.Server = endpointResponse.Limits.Server ?? new EndpointServerLimits();
            endpointResponse.Limits.Connection = endpointResponse.Limits.Connection ?? new EndpointConnectionLimits();
            if (endpointRequest.MaximumConcurrentConnections.HasValue)
            {
                endpointResponse.Limits.Server.MaximumConcurrentConnections = endpointRequest.MaximumConcurrentConnections;
            }
            if (endpointRequest.MaximumConcurrentDownloads.HasValue)
            {
                endpointResponse.Limits.Connection.MaximumConcurrentDownloads = endpointRequest.MaximumConcurrentDownloads;
            }
            if (endpointRequest.MaximumConcurrentTransfers.HasValue)
            {
                endpointResponse.Limits.Connection.MaximumConcurrentTransfers = endpointRequest.MaximumConcurrentTransfers;
            }
            if (endpointRequest.MaximumConcurrentUploads.HasValue)
            {
                endpointResponse.Limits.Connection.MaximumConcurrentUploads = endpointRequest.MaximumConcurrentUploads;
            }
            //Only update Configuration if provided, do not reset it otherwise
            if (endpointRequest.Configuration != null)
            {
                endpointResponse.Configuration = endpointRequest.Configuration;
            }
            // An OverwritePolicy of 0 (the enum default, meaning not supplied) becomes Enabled.
            endpointResponse.OverwritePolicy = endpointRequest.OverwritePolicy == 0
                ? OverwritePolicies.Enabled
                : endpointRequest.OverwritePolicy;
        }

        /// <summary>
        ///     Adds a new location with enpoints to the Meadia Location Service.
        /// </summary>
        /// <param name="locationRequest">The new loction to add.</param>
        /// <response code="200">If the request is completed successfully.</response>
        /// <response code="400">unable to process the request, probably cause of a validation issue.</response>
        /// <response code="403">unauthorized key, you don't have permissions to process this request.</response>
        /// <response code="409">the instance id is already in use.</response>
        /// <response code="500">an internal server error has occurred.</response>
        [Route]
        public HttpResponseMessage Post(LocationRequest<EndpointRequest> locationRequest)
        {
            _locationRequestValidation.Validate(locationRequest).EnsureIsValid();
            // The response is 201 with the created location. A failure while adding endpoints
            // surfaces as a ControllerException from AddLocations.
            return Request.CreateResponse(HttpStatusCode.Created, AddLocations(locationRequest));
        }

        /// <summary>
        ///     Create an endpoint reference validate object all fields are correct.
        ///     Note : The path is composed by the endpoint prefix + /  + the folder formated in the request
        /// </summary>
        /// <param name="endpointReference">All fields are complete</param>
        /// <response code="200">If the request is completed successfully.</response>
        /// <response code="400">unable to process the request, probably cause of a validation issue.</response>
        /// <response code="403">unauthorized key, you don't have permissions to process this request.</response>
        /// <response code="500">an internal server error has occurred.</response>
        [Route("test")]
        public HttpResponseMessage Post(EndpointReference endpointReference)
        {
            // Only the endpoint is set on the destination. Its path is formed from the endpoint
            // prefix plus the requested folder.
            _endpointReferenceValidation.Validate(endpointReference).EnsureIsValid();
            var request = new TestDestinationRequest
            {
                Destination = new DestinationRequest
                {
                    Endpoint = endpointReference
                }
            };
            try {
                var response = _transferServiceClient.TestDestination(request);
                // The response is 201 on both success and failure. The outcome is carried in the
                // body's status, not in the HTTP code.
                return Request.CreateResponse(HttpStatusCode.Created, response);
            } catch (Exception exception) {
                // Any exception from the transfer service is turned into a Failed test result with
                // code NotFound, and the exception message is appended to the description.
                return Request.CreateResponse(HttpStatusCode.Created,
                    new TestDestinationResponse {
                        Status = new TestStatus {
                            Code = CtsStatusCode.NotFound,
                            Description = "Error while testing location: " + exception.Message,
                            State = TestStatusResponse.Failed
                        }
                    });
            }
            
        }

        /// <summary>
        /// Export all volumes and their endpoints as a JSON file
        /// </summary>
        [Route("export")]
        [HttpGet]
        public HttpResponseMessage Export()
        {
            // As in Get, the parallel select does not keep the location order. No cloud flag is
            // passed here, so every exported location has IsFromCloud false.
            var locations = _mediaLocationServiceClient
                .GetLocations()
                .AsParallel()
                .Select(location =>
                {
                    var endpoints = _mediaLocationServiceClient.GetEndpoints(location.Id);
                    return BuildLocationsResponse(location, endpoints);
                }).ToList();

            const string fileExtensions = ".json";
            // A fixed date format, so the file name holds no culture's '/' or ':'.
            var fileName = string.Format("ExportedLocations-{0:yyyy-MM-dd-HH-mm-ss}{1}", DateTime.Now, fileExtensions);
            var locationList = new ExportLocationsResponse
            {
                ExportDate = DateTimeOffset.Now, 
                Locations = locations
            };
            // The Web API formatter's settings are reused so the exported file is serialized the
            // same way as normal API responses.
            var serializer = JsonSerializer.Create(Configuration.Formatters.JsonFormatter.SerializerSettings);
            var stream = new MemoryStream();
            // Disposing the writers flushes the JSON into the MemoryStream. ToArray still works on
            // a disposed MemoryStream, so the bytes are read after the using block.
            using (var streamWriter = new StreamWriter(stream))
            using (JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
            {
                serializer.Serialize(jsonWriter, locationList);
            }

            var result = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(stream.ToArray())
            };
            result.Content.Headers.ContentDisposition =
                new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName
                };
            result.Content.Headers.ContentType =
                new MediaTypeHeaderValue("application/json");
            return result;
        }

        /// <summary>
        /// Import a JSON file with different volumes to import
        /// </summary>
        [Route("import")]
        [HttpPost]
        public async Task<HttpResponseMessage> Import()
        {
            // Check if request contains multipart/form-data.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request, string.Format(Resources.ErrorImportLocations, "this is not a multipart file")));
            }
            //Creating the provider and reading the multipart file
            var provider = new MultipartMemoryStreamProvider();
            // The whole multipart body is buffered in memory before it is inspected.
            await Request.Content.ReadAsMultipartAsync(provider);
            // All information are in Contents
            if (!provider.Contents.Any())
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request, string.Format(Resources.ErrorImportLocations, "there's no content")));
            }
            // Read the file that contains the content
            var fileContent = provider.Contents[0];
            // Check the type of the file
            if (fileContent.Headers.ContentType?.MediaType != "application/json")
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request, string.Format(Resources.ErrorImportLocations, "this is not a json format")));
            }
            ImportLocationsRequest locationsRequest;
            try
            {
                // Any deserialization failure is reported as internal_server_error, not
                // invalid_request.
                locationsRequest = JsonConvert.DeserializeObject<ImportLocationsRequest>(await fileContent.ReadAsStringAsync());
            }
            catch (Exception exception)
            {
                throw new ControllerException(new Error(ErrorCode.internal_server_error, string.Format(Resources.ErrorImportLocations, exception.Message)));
            }   

            // new Version throws if the file's Version is null or unparseable. That exception is
            // not caught here. Only an exact match with FileVersion is accepted.
            if (new System.Version(locationsRequest.Version) != ImportLocationsRequest.FileVersion)
            {
                throw new ControllerException(new Error(ErrorCode.invalid_request,
                    string.Format(Resources.ErrorImportLocations,
                        $"this is a deprecated job, you need to have {ImportLocationsRequest.FileVersion} version")));
            }

            // The whole set is validated before any location is written.
            _importLocationRequestsValidator.Validate(locationsRequest.Locations).EnsureIsValid();
            //All valid, create/update them and return result
            var response = locationsRequest.Locations.Select(AddOrUpdateLocation).ToList();
            return Request.CreateResponse(HttpStatusCode.Created, response);
        }

        [HttpGet]
        [Route("sync/status")]
        public LocationSyncStatusResponse GetLocationsSyncStatus()
        {
            var locationSyncStatus = _shadowContainer.GetLocationSyncStatus();
            return new LocationSyncStatusResponse{LocationSyncStatus = locationSyncStatus}; ;
        }

        [HttpGet]
        [Route("sync/do")]
        public HttpResponseMessage LocationSyncDo()
        {
            var locationSyncStatus = _shadowContainer.GetLocationSyncStatus();
            // A sync is refused when the shadow already reports UpToDate.
            if (locationSyncStatus == LocationSyncStatus.UpToDate)
                throw new ControllerException(new Error(ErrorCode.action_not_allowed, "Your locations are already synchronized"));

            // The export is taken before the cloud locations are applied. The returned file
            // therefore holds the local state as it was before this sync.
            var exportLocations = Export();

            var locationsMessageSender = _messageSenderFactory.BuildLocationsMessageSender(); 
            var locations = locationsMessageSender.GetLocations();
            // All cloud locations are validated before any is written.
            _importLocationRequestsValidator.Validate(locations.Items).EnsureIsValid();
            foreach (var location in locations.Items)
            {
                AddOrUpdateLocation(location);
            }

            // The reported status is updated only after every location was applied. An exception
            // earlier leaves the status unchanged.
            _shadowContainer.UpdateReportedLocationsStatus();
            
            return exportLocations;
        }

        private LocationResponse AddLocations(LocationRequest<EndpointRequest> locationRequest)
        {
            // Defaults are applied to the request objects before the MLS request is built, so the
            // service never receives null capabilities or a zero overwrite policy.
            SetDefaultValuesForEndpoints(locationRequest.Endpoints);
            // Create volume
            var locationResponse = _mediaLocationServiceClient.AddLocation(CreateLocationRequest(locationRequest));
            var endpoints = new List<MediaLocationEndpointResponse>();
            try
            {
                // Create all endpoints
                foreach (var endpointRequest in locationRequest.Endpoints)
                {
                    var epRequest = CreateEndpointRequest(endpointRequest);
                    var endpointResponse = _mediaLocationServiceClient.AddEndpoint(locationResponse.Id, epRequest);
                    endpoints.Add(endpointResponse);
                }

                // Put together the response object
                return BuildLocationsResponse(locationResponse, endpoints);
            }
            catch (Exception ex)
            {
                // Clean up: the endpoints added so far, then the location, which has none left
                endpoints.ForEach(endpoint => _mediaLocationServiceClient.DeleteEndpoint(locationResponse.Id, endpoint.Id));
                Delete(locationResponse.Id + ":");
                throw new ControllerException(
                    new Error(AgentApiErrorCode.LocationInsertionFailed,
                        Resources.IssueAddLocation + " " +  ex.Message));
            }
        }

        private LocationResponse AddOrUpdateLocation(ImportLocationRequest importLocationRequest)
        {
            // Defaults are applied before the endpoint requests are built from these objects.
            SetDefaultValuesForEndpoints(importLocationRequest.Endpoints);

            // Any existing location with the same name as the imported one is renamed by appending
            // "(1)". For example, "Archive" becomes "Archive(1)". This includes the location with
            // the same id, which AddOrUpdateLocationInMls then renames back to the imported name.
            var locations = _mediaLocationServiceClient.GetLocations();
            foreach (var location in locations)
            {
                if (location.Name == importLocationRequest.Name)
                {
                    location.Name += "(1)";
                    _mediaLocationServiceClient.UpdateLocation(location.Id, location);
                }
            }

            // The imported id is kept, so re-importing the same file updates the existing
            // locations instead of creating duplicates.
            var isNew = locations.All(location => location.Id != importLocationRequest.Id);
            var locationResponse = AddOrUpdateLocationInMls(importLocationRequest);
            var endpoints = new List<MediaLocationEndpointResponse>();
            try
            {
                // Create all endpoints
                foreach (var endpointRequest in importLocationRequest.Endpoints)
                {
                    // Endpoints are attached to the imported id, not to the id in the service's
                    // response.
                    var endpointResponse = AddOrUpdateEndpointInMls(importLocationRequest.Id, endpointRequest);
                    endpoints.Add(endpointResponse);
                }

                // Put together the response object
                return BuildLocationsResponse(locationResponse, endpoints);
            }
            catch (Exception ex)
            {
                // Clean up a location that this import added, as AddLocations does; one that
                // existed before keeps its endpoints
                if (isNew)
                {
                    endpoints.ForEach(endpoint => _mediaLocationServiceClient.DeleteEndpoint(locationResponse.Id, endpoint.Id));
                    Delete(locationResponse.Id + ":");
                }
                throw new ControllerException(
                    new Error(AgentApiErrorCode.LocationInsertionFailed,
                        Resources.IssueAddLocation + " " + ex.Message));
            }
        }

        private MediaLocationLocationRequest CreateLocationRequest<T>(LocationRequest<T> locationRequest, string id = null)
        {
            // A null or empty id means a new fully qualified name is generated. Import passes its
            // own id so that ids are preserved.
            if (string.IsNullOrEmpty(id))
            {
                id = _fqnGenerator.GetLocationFqn();
            }

            return new MediaLocationLocationRequest
            {
                Id = id,
                Name = locationRequest.Name,
                Subfolder = string.IsNullOrWhiteSpace(locationRequest.Subfolder) ? null : locationRequest.Subfolder
            };
        }

        private MediaLocationEndpointRequest CreateEndpointRequest(EndpointRequest endpointRequest, string id = null)
        {
            // This follows the same rule as CreateLocationRequest: an id is generated only when
            // none is given.
            if (string.IsNullOrEmpty(id))
            {
                id = _fqnGenerator.GetEndpointFqn();
            }

            return new MediaLocationEndpointRequest
            {
                Id = id,
                Name = endpointRequest.Name,
                Protocol = ProtocolConverter.ConvertProtocolToString(endpointRequest.Protocol),
                Prefix = endpointRequest.Prefix,
                Configuration = endpointRequest.Configuration,
                Description = endpointRequest.Description,
                Local = endpointRequest.Local,
                Weight = endpointRequest.Weight,
                Capabilities = endpointRequest.Capabilities,
                QuietPeriod = endpointRequest.QuietPeriod,
                Limits = new Limits
                {
                    Server = new EndpointServerLimits
                    {
                        MaximumConcurrentConnections = endpointRequest.MaximumConcurrentConnections,
                    },
                    Connection = new EndpointConnectionLimits
                    {
                        MaximumConcurrentTransfers = endpointRequest.MaximumConcurrentTransfers,
                        MaximumConcurrentUploads = endpointRequest.MaximumConcurrentUploads,
                        MaximumConcurrentDownloads = endpointRequest.MaximumConcurrentDownloads,
                    },
                },
                // Overwrite Policy
                OverwritePolicy = endpointRequest.OverwritePolicy
            };
        }

        private MediaLocationLocationResponse AddOrUpdateLocationInMls(ImportLocationRequest importLocationRequest)
        {
            var locationRequest = CreateLocationRequest(importLocationRequest, importLocationRequest.Id);
            try
            {
                // The result is discarded. The call only probes for existence. An id_not_found
                // error switches to add, and any other error propagates.
                _mediaLocationServiceClient.GetLocation(importLocationRequest.Id);
                return _mediaLocationServiceClient.UpdateLocation(locationRequest.Id, locationRequest);
            }
            catch (MediaLocationServiceException exception) when (exception.Code == "id_not_found")
            {
                return _mediaLocationServiceClient.AddLocation(locationRequest);
            }
        }
        private MediaLocationEndpointResponse AddOrUpdateEndpointInMls(string locationId, EndpointResponse importEndpointRequest)
        {
            // The imported endpoint id is kept, so repeated imports update the same endpoint.
            var endpointRequest = CreateEndpointRequest(importEndpointRequest, importEndpointRequest.Id);
            try
            {
                // As with locations, the get is an existence probe. Only the id_not_found code
                // falls through to add.
                _mediaLocationServiceClient.GetEndpoint(locationId, importEndpointRequest.Id);
                return _mediaLocationServiceClient.UpdateEndpoint(locationId, endpointRequest.Id, endpointRequest);
            }
            catch (MediaLocationServiceException exception) when (exception.Code == "id_not_found")
            {
                return _mediaLocationServiceClient.AddEndpoint(locationId, endpointRequest);
            }
        }

        private static void SetDefaultValuesForEndpoints(IEnumerable<EndpointRequest> endpoints)
        {
            // Set the default value for the capabilities and overwrite policy
            foreach (var endpoint in endpoints)
            {
                if (!endpoint.Capabilities.HasValue)
                {
                    endpoint.Capabilities = Capabilities.All;
                }

                // An OverwritePolicy of 0 means the policy was left at its default and is set to
                // Enabled.
                if (endpoint.OverwritePolicy == 0)
                {
                    endpoint.OverwritePolicy = OverwritePolicies.Enabled;
                }
            }
        }
    }
}
