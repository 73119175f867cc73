/*
 * Account request that carries a username and password as data-contract members.
 * ClearSensitiveData returns a copy with the password masked, and equality compares only these two
 * credentials.
 */
using System.Runtime.Serialization;
using Utility = TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class AccountMessageRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <inheritdoc />
        public override TORBETOR.CNext.Agent.IoTClient.Message ClearSensitiveData()
        {
            // MemberwiseClone makes a shallow copy, so masking the copy's password leaves this
            // instance's password unchanged.
            AccountMessageRequest message = (AccountMessageRequest)base.MemberwiseClone();

            message.Password = "***";
            return message;
        }

        protected bool Equals(AccountMessageRequest other)
        {
            return string.Equals(Username, other.Username) && string.Equals(Password, other.Password);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AccountMessageRequest) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The two fields are mixed with multiplier 397, and a null field adds 0; if both
                // fields are null, the hash is (0*397)^0 = 0.
                return ((Username != null ? Username.GetHashCode() : 0) * 397) ^ (Password != null ? Password.GetHashCode() : 0);
            }
        }
    }
}
