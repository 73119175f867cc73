using System;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// A stored location as imported from a file or exchanged with the cloud: it keeps its id and
    /// its endpoints' ids, with the credentials and the sync date that go with a cloud put.
    /// </summary>
    [DataContract]
    public class ImportLocationRequest : LocationRequest<EndpointResponse>
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public DateTimeOffset LastSyncDate { get; set; }
    }
}
