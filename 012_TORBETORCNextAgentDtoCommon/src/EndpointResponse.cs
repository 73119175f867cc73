using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// A stored endpoint: the request members plus the id it is kept under.
    /// </summary>
    [DataContract]
    public class EndpointResponse : EndpointRequest
    {
        [DataMember]
        public string Id { get; set; }
    }
}
