/*
 * Account data from a reply, with AccountId serialized under the name "id". Value equality covers
 * all four members, and the hash chains them with multiplier 397.
 */
using System;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class AccountResponse
    {
        /// <summary>
        /// The wire name is fixed to "id", so renaming this property does not change the payload.
        /// </summary>
        [DataMember(Name="id")]
        public string AccountId { get; set; }
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public DateTimeOffset EndDateValidity { get; set; }
        [DataMember]
        public bool IsProperlyLicensed { get; set; }

        protected bool Equals(AccountResponse other)
        {
            return string.Equals(AccountId, other.AccountId) && string.Equals(DisplayName, other.DisplayName) && EndDateValidity.Equals(other.EndDateValidity) && IsProperlyLicensed == other.IsProperlyLicensed;
        }

        public override bool Equals(object obj)
        {
            // A null argument or one of a derived type returns false. Because && binds tighter
            // than ||, the reference check short-circuits first.
            return ReferenceEquals(this, obj) || obj != null && obj.GetType() == GetType() && Equals((AccountResponse)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (AccountId != null ? AccountId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ EndDateValidity.GetHashCode();
                hashCode = (hashCode * 397) ^ IsProperlyLicensed.GetHashCode();
                return hashCode;
            }
        }
    }
}
