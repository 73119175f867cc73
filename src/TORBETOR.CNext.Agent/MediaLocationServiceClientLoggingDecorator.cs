/*
 * Wraps an IMediaLocationServiceClient so that every call first writes a debug line naming the
 * operation with its location, endpoint and correlation identifiers. It then forwards the same
 * arguments to the wrapped client and returns its result unchanged. No call catches or translates
 * exceptions, so failures of the wrapped client reach the caller as they are. Host reads and
 * writes go straight to the wrapped client, so the decorator keeps no state of its own beyond the
 * logger.
 */
namespace TORBETOR.CNext.Agent
{
    using System;
    using System.Net.Http;
    using Common.MediaLocationService.Client;
    using TORBETOR.Logging;

    public class MediaLocationServiceClientLoggingDecorator : IMediaLocationServiceClient, IDisposable
    {
        /// <summary>
        /// The wrapped client: every member delegates to it, and Dispose disposes it, so the
        /// decorator owns its lifetime.
        /// </summary>
        private readonly IMediaLocationServiceClient _mediaLocationServiceClient;
        private readonly ILogger _log;

        public MediaLocationServiceClientLoggingDecorator(
            IMediaLocationServiceClient mediaLocationServiceClient,
            ILoggerProvider loggerProvider)
        {
            _mediaLocationServiceClient = mediaLocationServiceClient;
            _log = loggerProvider.GetLogger(typeof(MediaLocationServiceClientLoggingDecorator));
        }

        /// <summary>
        /// Disposing the decorator disposes the wrapped client, which must implement IDisposable or
        /// the cast throws InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            _log.Debug(nameof(Dispose));
            ((IDisposable)_mediaLocationServiceClient).Dispose();
        }

        public System.Collections.Generic.List<LocationResponse> GetLocations(string correlationId = null)
        {
            // A null correlationId shows as an empty value in the log line and is still passed on
            // as null.
            _log.Debug($"{nameof(GetLocations)} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.GetLocations(correlationId);
        }

        public LocationResponse GetLocation(string locationId, string correlationId = null)
        {
            _log.Debug($"{nameof(GetLocation)} - locationId: {locationId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.GetLocation(locationId, correlationId);
        }

        public System.Collections.Generic.List<EndpointResponse> GetEndpoints(string locationId, string correlationId = null)
        {
            _log.Debug($"{nameof(GetEndpoints)} - locationId: {locationId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.GetEndpoints(locationId, correlationId);
        }

        public EndpointResponse GetEndpoint(string locationId, string endpointId, string correlationId = null)
        {
            _log.Debug($"{nameof(GetEndpoint)} - locationId: {locationId} - endpointId: {endpointId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.GetEndpoint(locationId, endpointId, correlationId);
        }

        public LocationResponse AddLocation(LocationRequest location, string correlationId = null)
        {
            // location.Name is read for the log line before delegating, so a null location throws
            // NullReferenceException here instead of reaching the wrapped client.
            _log.Debug($"{nameof(AddLocation)} - locationName: {location.Name} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.AddLocation(location, correlationId);
        }

        public EndpointResponse AddEndpoint(string locationId, EndpointRequest endpoint, string correlationId = null)
        {
            // The same holds for endpoint: a null EndpointRequest fails in the log line before the
            // call is forwarded.
            _log.Debug($"{nameof(AddEndpoint)} - locationId: {locationId} - endpointName: {endpoint.Name} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.AddEndpoint(locationId, endpoint, correlationId);
        }

        public HttpResponseMessage DeleteLocation(string locationId, string correlationId = null)
        {
            _log.Debug($"{nameof(DeleteLocation)} - locationId: {locationId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.DeleteLocation(locationId, correlationId);
        }

        public HttpResponseMessage DeleteEndpoint(string locationId, string endpointId, string correlationId = null)
        {
            _log.Debug($"{nameof(DeleteEndpoint)} - locationId: {locationId} - endpointId: {endpointId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.DeleteEndpoint(locationId, endpointId, correlationId);
        }

        public LocationResponse UpdateLocation(string locationId, LocationRequest location, string correlationId = null)
        {
            // Only the identifiers are logged, and the LocationRequest body is passed through
            // without being read, so a null location is left to the wrapped client.
            _log.Debug($"{nameof(UpdateLocation)} - locationId: {locationId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.UpdateLocation(locationId, location, correlationId);
        }

        public EndpointResponse UpdateEndpoint(string locationId, string endpointId, EndpointRequest endpoint, string correlationId = null)
        {
            _log.Debug($"{nameof(UpdateEndpoint)} - locationId: {locationId} - endpointId: {endpointId} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.UpdateEndpoint(locationId, endpointId, endpoint, correlationId);
        }

        public ContextResponse UpdateContext(ContextRequest context, string correlationId = null)
        {
            // context.Account is read for logging, so a null context throws here before
            // delegating.
            _log.Debug($"{nameof(UpdateContext)} - account: {context.Account} - correlationId: {correlationId}");
            return _mediaLocationServiceClient.UpdateContext(context, correlationId);
        }

        /// <summary>
        /// Host is not cached: a value set here is what the wrapped client stores and later
        /// reports.
        /// </summary>
        public string Host
        {
            get => _mediaLocationServiceClient.Host;
            set => _mediaLocationServiceClient.Host = value;
        }
    }
}
