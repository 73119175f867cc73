namespace TORBETOR.CNext.Agent.Api.Location
{
    using System.Runtime.Serialization;
    using BusMessage.Shadow;

    [DataContract]
    public class LocationSyncStatusResponse
    {
        [DataMember]
        public LocationSyncStatus LocationSyncStatus { get; set; }
    }
}
