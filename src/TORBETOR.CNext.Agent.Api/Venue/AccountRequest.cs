/*
 * Request body holding one account id. Only the DataMember-marked property is serialized.
 */
namespace TORBETOR.CNext.Agent.Api.Venue
{
    using System.Runtime.Serialization;

    [DataContract]
    public class AccountRequest
    {
        [DataMember]
        public string AccountId { get; set; }
    }
}
