namespace TORBETOR.CNext.Agent.Api.Location
{
    using Dto.Common;

    /// <summary>
    /// A stored location with its endpoints; it has the members of an imported location, so an
    /// exported file can be imported again.
    /// </summary>
    public class LocationResponse : LocationRequest<EndpointResponse>
    {
        public string Id { get; set; }
        public bool IsFromCloud { get; set; }
    }
}
