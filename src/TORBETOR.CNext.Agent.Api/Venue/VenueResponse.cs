namespace TORBETOR.CNext.Agent.Api.Venue
{
    using System.Runtime.Serialization;
    using Cloud;

    /// <summary>
    /// A venue as the UI API answers it; LinkedAccount comes from the domain venue's Account.
    /// </summary>
    [DataContract]
    public class VenueResponse
    {
        [DataMember]
        public AccountResponse LinkedAccount { get; set; }
    }
}
