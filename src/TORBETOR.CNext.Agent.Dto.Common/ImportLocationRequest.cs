using System;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// A stored location as imported from a file or exchanged with the cloud: it keeps its id and
    /// its endpoints' ids, with the credentials and the sync date that go with a cloud put.
    /// </summary>
    public class ImportLocationRequest : LocationRequest<EndpointResponse>
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTimeOffset LastSyncDate { get; set; }
    }
}
