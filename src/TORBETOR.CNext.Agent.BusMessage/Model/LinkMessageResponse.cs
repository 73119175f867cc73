/*
 * Link reply that carries the linked account. LinkMessageReceiver parses it on "linkResponse" and
 * hands it to the sender's LinkAccount.
 */
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class LinkMessageResponse: MessageResponse
    {
        [DataMember]
        public AccountResponse Account { get; set; }

        protected bool Equals(LinkMessageResponse other)
        {
            // Adds a value comparison of Account, through AccountResponse.Equals, to the base
            // response comparison; two null accounts count as equal.
            return base.Equals(other) && Equals(Account, other.Account);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((LinkMessageResponse) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (Account != null ? Account.GetHashCode() : 0);
            }
        }
    }
}
