// Stand-in for the TORBETOR.Common.TransferService.Client library (not to be had here): the client
// of the transfer service. Only the destination check is done, for real where the stand-in can
// (see DestinationCheck); the endpoint is looked up in the media location service, as the service
// does. The members that only the agent's logging decorator forwards throw NotSupportedException.
// The IWebApiClient only keeps the Host the agent sets; no request is sent.
using System;
using System.Collections.Generic;
using TORBETOR.Common.MediaLocationService.Client;
using TORBETOR.Common.TransferService.Client.TestDestination;

namespace TORBETOR.Common.TransferService.Client
{
    public interface ITransferServiceClient
    {
        string Host { get; set; }
        TestDestinationResponse TestDestination(TestDestinationRequest testDestinationRequest, string correlationId = null);
        List<Protocol.ProtocolResponse> GetProtocols(string correlationId = null);
        Transfer.TransferResponse PostTransfer(Transfer.TransferPostRequest transferPostRequest, string correlationId = null);
        TransferJob.TransferJobResponse GetTransferJob(int jobId, string correlationId = null);
        TransferJob.TransferJobResponse CancelTransferJob(int jobId, string correlationId = null);
        Version.VersionResponse GetVersion(string correlationId = null);
        Parameter GetParameterByKey(string key, string correlationId = null);
        Parameter PatchParameterByKey(string key, Parameter parameter, string correlationId = null);
        Dictionary<string, string> GetParameters(string correlationId = null);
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

    public class TransferServiceClient : ITransferServiceClient, IDisposable
    {
        private readonly IWebApiClient _webApiClient;
        private readonly IMediaLocationServiceClient _mediaLocationServiceClient;

        public TransferServiceClient(IWebApiClient webApiClient, IMediaLocationServiceClient mediaLocationServiceClient)
        {
            _webApiClient = webApiClient;
            _mediaLocationServiceClient = mediaLocationServiceClient;
        }

        public string Host
        {
            get => _webApiClient.BaseUrl;
            set => _webApiClient.BaseUrl = value;
        }

        /// <summary>
        /// An endpoint that the media location service does not know is answered with its error.
        /// </summary>
        public TestDestinationResponse TestDestination(TestDestinationRequest testDestinationRequest, string correlationId = null)
        {
            var reference = testDestinationRequest.Destination.Endpoint;
            EndpointResponse endpoint;
            try
            {
                endpoint = _mediaLocationServiceClient.GetEndpoint(reference.LocationId, reference.Id, correlationId);
            }
            catch (MediaLocationServiceException exception)
            {
                throw new TransferServiceException(exception.Code, exception.Description);
            }

            return new TestDestinationResponse { Status = DestinationCheck.Check(endpoint) };
        }

        public List<Protocol.ProtocolResponse> GetProtocols(string correlationId = null) => throw NotSupported();

        public Transfer.TransferResponse PostTransfer(Transfer.TransferPostRequest transferPostRequest, string correlationId = null) => throw NotSupported();

        public TransferJob.TransferJobResponse GetTransferJob(int jobId, string correlationId = null) => throw NotSupported();

        public TransferJob.TransferJobResponse CancelTransferJob(int jobId, string correlationId = null) => throw NotSupported();

        public Version.VersionResponse GetVersion(string correlationId = null) => throw NotSupported();

        public Parameter GetParameterByKey(string key, string correlationId = null) => throw NotSupported();

        public Parameter PatchParameterByKey(string key, Parameter parameter, string correlationId = null) => throw NotSupported();

        public Dictionary<string, string> GetParameters(string correlationId = null) => throw NotSupported();

        public void Dispose()
        {
            _webApiClient.Dispose();
        }

        private static NotSupportedException NotSupported()
        {
            return new NotSupportedException("The transfer service stand-in does only destination checks.");
        }
    }

    /// <summary>
    /// An error answered by the transfer service; Code is one of its error codes.
    /// </summary>
    public class TransferServiceException : Exception
    {
        public TransferServiceException(string code, string description, List<Common.StatusDetail> statusDetails = null)
            : base(description)
        {
            Code = code;
            Description = description;
            StatusDetails = statusDetails;
        }

        public string Code { get; }
        public string Description { get; }
        public List<Common.StatusDetail> StatusDetails { get; }
    }

    /// <summary>
    /// Names an endpoint of a location of the media location service.
    /// </summary>
    public class EndpointReference
    {
        public string LocationId { get; set; }
        public string Id { get; set; }
    }

    public class Parameter
    {
        public string Value { get; set; }
    }
}
