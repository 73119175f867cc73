/*
 * Wraps an ITransferServiceClient so that each call writes a debug line with the operation and
 * correlation id, then forwards the arguments unchanged to the wrapped client and returns its
 * result. GetVersion also records the version response as JSON at info level under the
 * external-product log category. Exceptions from the wrapped client are not caught, and Host is
 * forwarded in both directions.
 */
namespace TORBETOR.CNext.Agent
{
    using System;
    using Common.TransferService.Client;
    using Common.TransferService.Client.TestDestination;
    using Logging;
    using Newtonsoft.Json;

    public class TransferServiceClientLoggingDecorator : ITransferServiceClient, IDisposable
    {
        private readonly ITransferServiceClient _transferServiceClient;
        private readonly ILogger _log;

        public TransferServiceClientLoggingDecorator(
            ITransferServiceClient transferServiceClient,
            ILoggerProvider loggerProvider)
        {
            _transferServiceClient = transferServiceClient;
            _log = loggerProvider.GetLogger(typeof(TransferServiceClientLoggingDecorator));
        }

        /// <summary>
        /// Disposes the wrapped client, which must implement IDisposable or the cast throws
        /// InvalidCastException.
        /// </summary>
        public void Dispose()
        {
            _log.Debug(nameof(Dispose));
            ((IDisposable)_transferServiceClient).Dispose();
        }

        public TestDestinationResponse TestDestination(TestDestinationRequest testDestinationRequest, string correlationId = null)
        {
            // The log line walks Destination.Endpoint, so a request with a null Destination or
            // Endpoint throws NullReferenceException before anything is forwarded.
            _log.Debug($"{nameof(TestDestination)} - locationId: {testDestinationRequest.Destination.Endpoint.LocationId} " +
                       $"- endpointId: {testDestinationRequest.Destination.Endpoint.Id} - correlationId: {correlationId}");
            return _transferServiceClient.TestDestination(testDestinationRequest, correlationId);
        }

        public System.Collections.Generic.List<Common.TransferService.Client.Protocol.ProtocolResponse> GetProtocols(string correlationId = null)
        {
            _log.Debug($"Get Protocols - correlationId: {correlationId}");
            return _transferServiceClient.GetProtocols(correlationId);
        }

        public Common.TransferService.Client.Transfer.TransferResponse PostTransfer(Common.TransferService.Client.Transfer.TransferPostRequest transferPostRequest, string correlationId = null)
        {
            _log.Debug($"Post Transfer - correlationId: {correlationId}");
            return _transferServiceClient.PostTransfer(transferPostRequest, correlationId);
        }

        public Common.TransferService.Client.TransferJob.TransferJobResponse GetTransferJob(int jobId, string correlationId = null)
        {
            // Only the correlation id is logged here; jobId is forwarded without appearing in the
            // log line.
            _log.Debug($"Get Transfer - correlationId: {correlationId}");
            return _transferServiceClient.GetTransferJob(jobId, correlationId);
        }

        public Common.TransferService.Client.TransferJob.TransferJobResponse CancelTransferJob(int jobId, string correlationId = null)
        {
            _log.Debug($"Cancel Transfer - correlationId: {correlationId}");
            return _transferServiceClient.CancelTransferJob(jobId, correlationId);
        }

        public Common.TransferService.Client.Version.VersionResponse GetVersion(string correlationId = null)
        {
            _log.Debug($"Get Version - correlationId: {correlationId}");
            // The version is fetched before the category scope opens, so only the info line below
            // is tagged as external-product.
            var versionResponse = _transferServiceClient.GetVersion(correlationId);

            // Disposing the pushed category restores the previous logging category once the line
            // is written. SerializeObject writes the whole response, or the text null if the
            // client returned null.
            using (_log.LogicalContext.PushCategory((LogCategory)LoggingCustomContext.LogCategory.ExternalProduct))
            {
                _log.Info($"Using external product : {JsonConvert.SerializeObject(versionResponse)}");
            }

            return versionResponse;
        }

        public Parameter GetParameterByKey(string key, string correlationId = null)
        {
            // Key and correlation id are quoted, so an empty value shows as '' in the log.
            _log.Debug($"Get Parameter '{key}' - correlationId: '{correlationId}'");
            return _transferServiceClient.GetParameterByKey(key, correlationId);
        }

        public Parameter PatchParameterByKey(string key, Parameter parameter, string correlationId = null)
        {
            // The null-conditional read means a null parameter logs an empty value and is still
            // forwarded as null, unlike the request objects dereferenced in other methods.
            _log.Debug($"Patch Parameter '{key}' with value '{parameter?.Value}' - correlationId: '{correlationId}'");
            return _transferServiceClient.PatchParameterByKey(key, parameter, correlationId);
        }

        public System.Collections.Generic.Dictionary<string, string> GetParameters(string correlationId = null)
        {
            _log.Debug($"Get Parameters - correlationId: '{correlationId}'");
            return _transferServiceClient.GetParameters(correlationId);
        }

        public string Host
        {
            get => _transferServiceClient.Host;
            set => _transferServiceClient.Host = value;
        }
    }
}
