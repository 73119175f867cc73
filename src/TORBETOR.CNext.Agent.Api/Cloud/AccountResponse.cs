namespace TORBETOR.CNext.Agent.Api.Cloud
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A cloud account as the UI API shows it; mapped to and from the domain account.
    /// </summary>
    [DataContract]
    public class AccountResponse
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public DateTimeOffset EndDateValidity { get; set; }

        [DataMember]
        public bool IsProperlyLicensed { get; set; }
    }
}
