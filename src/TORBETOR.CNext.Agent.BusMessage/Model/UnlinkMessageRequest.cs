/*
 * Unlink request that carries only credentials. ClearSensitiveData returns a shallow copy whose
 * password is "***", and leaves this instance untouched.
 */
using System.Runtime.Serialization;
using UtilityMessage = TORBETOR.CNext.Agent.IoTClient;
using Utility = TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class UnlinkMessageRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string Password { get; set; }

        /// <inheritdoc />
        public override TORBETOR.CNext.Agent.IoTClient.Message ClearSensitiveData()
        {
            // The copy takes the same field values, so only the copy's Password is replaced.
            UnlinkMessageRequest message = (UnlinkMessageRequest)base.MemberwiseClone();

            message.Password = "***";
            return message;
        }
    }
}
