/*
 * Reply that carries a list of accounts. Equality adds an element-wise comparison of the list to
 * the base response check.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class AccountsMessageResponse: MessageResponse
    {
        [DataMember]
        public List<AccountResponse> Accounts { get; set; }

        protected bool Equals(AccountsMessageResponse other)
        {
            return base.Equals(other) && Accounts.DeepEquals(other.Accounts);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AccountsMessageResponse) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Only the list count enters the hash, so replies with different accounts but the
                // same count collide, and a null list counts as 0.
                return (base.GetHashCode() * 397) ^ (Accounts != null ? Accounts.Count : 0);
            }
        }
    }
}
