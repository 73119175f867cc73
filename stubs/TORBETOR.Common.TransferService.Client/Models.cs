// Stand-in for the TORBETOR.Common.TransferService.Client library (not to be had here): the
// shapes of the transfer service's answers.
namespace TORBETOR.Common.TransferService.Client.Common
{
    public enum StatusCode
    {
        Ok,
        NotFound,
        AccessDenied,
        NotSupported
    }

    public class StatusDetail
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }
}

namespace TORBETOR.Common.TransferService.Client.TestDestination
{
    public class TestDestinationRequest
    {
        public DestinationRequest Destination { get; set; }
    }

    public class DestinationRequest
    {
        public EndpointReference Endpoint { get; set; }
    }

    public class TestDestinationResponse
    {
        public TestStatus Status { get; set; }
    }

    public class TestStatus
    {
        public Common.StatusCode Code { get; set; }
        public string Description { get; set; }
        public TestStatusResponse State { get; set; }
    }

    public enum TestStatusResponse
    {
        Succeeded,
        Failed
    }
}

namespace TORBETOR.Common.TransferService.Client.Protocol
{
    public class ProtocolResponse
    {
    }
}

namespace TORBETOR.Common.TransferService.Client.Transfer
{
    public class TransferPostRequest
    {
    }

    public class TransferResponse
    {
    }
}

namespace TORBETOR.Common.TransferService.Client.TransferJob
{
    public class TransferJobResponse
    {
    }
}

namespace TORBETOR.Common.TransferService.Client.Version
{
    public class VersionResponse
    {
    }
}
