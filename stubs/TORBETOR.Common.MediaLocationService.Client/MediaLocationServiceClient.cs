// Stand-in for the TORBETOR.Common.MediaLocationService.Client library (not to be had here): the
// client of the media location service, with the service itself kept in memory by each client
// instance (the agent holds the client as a singleton). The service's rules kept here: a location
// owns its endpoints, ids are given by the caller and unique, an unknown id is answered with
// id_not_found. The IWebApiClient only keeps the Host the agent sets; no request is sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace TORBETOR.Common.MediaLocationService.Client
{
    public interface IMediaLocationServiceClient
    {
        string Host { get; set; }
        List<LocationResponse> GetLocations(string correlationId = null);
        LocationResponse GetLocation(string locationId, string correlationId = null);
        List<EndpointResponse> GetEndpoints(string locationId, string correlationId = null);
        EndpointResponse GetEndpoint(string locationId, string endpointId, string correlationId = null);
        LocationResponse AddLocation(LocationRequest location, string correlationId = null);
        EndpointResponse AddEndpoint(string locationId, EndpointRequest endpoint, string correlationId = null);
        HttpResponseMessage DeleteLocation(string locationId, string correlationId = null);
        HttpResponseMessage DeleteEndpoint(string locationId, string endpointId, string correlationId = null);
        LocationResponse UpdateLocation(string locationId, LocationRequest location, string correlationId = null);
        EndpointResponse UpdateEndpoint(string locationId, string endpointId, EndpointRequest endpoint, string correlationId = null);
        ContextResponse UpdateContext(ContextRequest context, string correlationId = null);
    }

    public interface IWebApiClient : IDisposable
    {
        string BaseUrl { get; set; }
    }

    public class WebApiClient : IWebApiClient
    {
        public string BaseUrl { get; set; }

        public void Dispose()
        {
        }
    }

    public class MediaLocationServiceClient : IMediaLocationServiceClient, IDisposable
    {
        private class StoredLocation
        {
            public LocationResponse Location;
            public readonly List<EndpointResponse> Endpoints = new List<EndpointResponse>();
        }

        private readonly IWebApiClient _webApiClient;
        private readonly Dictionary<string, StoredLocation> _locations = new Dictionary<string, StoredLocation>();
        private ContextResponse _context;

        public MediaLocationServiceClient(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public string Host
        {
            get => _webApiClient.BaseUrl;
            set => _webApiClient.BaseUrl = value;
        }

        public List<LocationResponse> GetLocations(string correlationId = null)
        {
            lock (_locations)
            {
                return _locations.Values.Select(l => Copy<LocationResponse>(l.Location)).ToList();
            }
        }

        public LocationResponse GetLocation(string locationId, string correlationId = null)
        {
            lock (_locations)
            {
                return Copy<LocationResponse>(Find(locationId).Location);
            }
        }

        public List<EndpointResponse> GetEndpoints(string locationId, string correlationId = null)
        {
            lock (_locations)
            {
                return Find(locationId).Endpoints.Select(Copy<EndpointResponse>).ToList();
            }
        }

        public EndpointResponse GetEndpoint(string locationId, string endpointId, string correlationId = null)
        {
            lock (_locations)
            {
                return Copy<EndpointResponse>(Find(Find(locationId), endpointId));
            }
        }

        public LocationResponse AddLocation(LocationRequest location, string correlationId = null)
        {
            lock (_locations)
            {
                if (_locations.ContainsKey(location.Id))
                {
                    throw AlreadyExists("Location", location.Id);
                }

                _locations[location.Id] = new StoredLocation { Location = Copy<LocationResponse>(location) };
                return Copy<LocationResponse>(location);
            }
        }

        public EndpointResponse AddEndpoint(string locationId, EndpointRequest endpoint, string correlationId = null)
        {
            lock (_locations)
            {
                var stored = Find(locationId);
                if (stored.Endpoints.Any(e => e.Id == endpoint.Id))
                {
                    throw AlreadyExists("Endpoint", endpoint.Id);
                }

                stored.Endpoints.Add(Copy<EndpointResponse>(endpoint));
                return Copy<EndpointResponse>(endpoint);
            }
        }

        public HttpResponseMessage DeleteLocation(string locationId, string correlationId = null)
        {
            lock (_locations)
            {
                Find(locationId);
                _locations.Remove(locationId);
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
        }

        public HttpResponseMessage DeleteEndpoint(string locationId, string endpointId, string correlationId = null)
        {
            lock (_locations)
            {
                var stored = Find(locationId);
                stored.Endpoints.Remove(Find(stored, endpointId));
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
        }

        public LocationResponse UpdateLocation(string locationId, LocationRequest location, string correlationId = null)
        {
            lock (_locations)
            {
                var stored = Find(locationId);
                stored.Location = Copy<LocationResponse>(location);
                stored.Location.Id = locationId;
                return Copy<LocationResponse>(stored.Location);
            }
        }

        public EndpointResponse UpdateEndpoint(string locationId, string endpointId, EndpointRequest endpoint, string correlationId = null)
        {
            lock (_locations)
            {
                var stored = Find(locationId);
                var index = stored.Endpoints.IndexOf(Find(stored, endpointId));
                stored.Endpoints[index] = Copy<EndpointResponse>(endpoint);
                stored.Endpoints[index].Id = endpointId;
                return Copy<EndpointResponse>(stored.Endpoints[index]);
            }
        }

        public ContextResponse UpdateContext(ContextRequest context, string correlationId = null)
        {
            lock (_locations)
            {
                _context = new ContextResponse { Account = context.Account };
                return new ContextResponse { Account = _context.Account };
            }
        }

        public void Dispose()
        {
            _webApiClient.Dispose();
        }

        private StoredLocation Find(string locationId)
        {
            if (locationId == null || !_locations.TryGetValue(locationId, out var stored))
            {
                throw NotFound("Location", locationId);
            }

            return stored;
        }

        private static EndpointResponse Find(StoredLocation stored, string endpointId)
        {
            return stored.Endpoints.FirstOrDefault(e => e.Id == endpointId) ?? throw NotFound("Endpoint", endpointId);
        }

        private static MediaLocationServiceException NotFound(string resource, string id)
        {
            return new MediaLocationServiceException("id_not_found", $"{resource} {id} not found");
        }

        private static MediaLocationServiceException AlreadyExists(string resource, string id)
        {
            return new MediaLocationServiceException("invalid_parameter", $"{resource} {id} already exists");
        }

        /// <summary>
        /// Callers get and give copies, as they would over HTTP, so changing one changes no stored
        /// value.
        /// </summary>
        private static T Copy<T>(object value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }
    }
}
