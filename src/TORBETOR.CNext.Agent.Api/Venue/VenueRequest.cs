namespace TORBETOR.CNext.Agent.Api.Venue
{
    using System.Runtime.Serialization;
    using Cloud;

    /// <summary>
    /// A venue as the UI sends it; LinkedAccount maps to the domain venue's Account.
    /// </summary>
    [DataContract]
    public class VenueRequest
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string Coordinates { get; set; }

        [DataMember]
        public AccountResponse LinkedAccount { get; set; }
    }
}
