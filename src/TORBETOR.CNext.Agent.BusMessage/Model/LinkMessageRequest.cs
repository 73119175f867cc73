/*
 * Link request that names the account to link and carries the user's credentials.
 * ClearSensitiveData returns a copy whose password is "***".
 */
using System.Runtime.Serialization;
using UtilityMessage = TORBETOR.CNext.Agent.IoTClient;
using Utility = TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class LinkMessageRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember]
        public string AccountId { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <inheritdoc />
        public override TORBETOR.CNext.Agent.IoTClient.Message ClearSensitiveData()
        {
            // The copy is shallow, so the original instance keeps its real password.
            LinkMessageRequest message = (LinkMessageRequest)base.MemberwiseClone();

            message.Password = "***";
            return message;
        }

    }
}
