/*
 * Base class for the reply types here. It adds the request id that ties a reply to its request,
 * and extends the base message's equality and hash with it.
 */
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class MessageResponse: TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember(Name = "@requestId")]
        public string RequestId { get; set; }

        protected bool Equals(MessageResponse other)
        {
            return base.Equals(other) && string.Equals(RequestId, other.RequestId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MessageResponse) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (RequestId != null ? RequestId.GetHashCode() : 0);
            }
        }
    }
}
