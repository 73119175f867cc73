namespace TORBETOR.CNext.Agent.Api.Location
{
    using System.Runtime.Serialization;
    using Dto.Common;

    /// <summary>
    /// A stored location with its endpoints; it has the members of an imported location, so an
    /// exported file can be imported again.
    /// </summary>
    [DataContract]
    public class LocationResponse : LocationRequest<EndpointResponse>
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool IsFromCloud { get; set; }
    }
}
