namespace TORBETOR.CNext.Agent.Api.Location
{
    using System.Runtime.Serialization;
    using Dto.Common;

    /// <summary>
    /// A location sent by the UI; one flagged IsFromCloud is also put to the cloud with the
    /// credentials given here.
    /// </summary>
    [DataContract]
    public class AddOrUpdateLocationRequest : LocationRequest<EndpointRequest>
    {
        [DataMember]
        public bool IsFromCloud { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }
}
