namespace TORBETOR.CNext.Agent.Api.Location
{
    using Dto.Common;

    /// <summary>
    /// A location sent by the UI; one flagged IsFromCloud is also put to the cloud with the
    /// credentials given here.
    /// </summary>
    public class AddOrUpdateLocationRequest : LocationRequest<EndpointRequest>
    {
        public bool IsFromCloud { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
