/*
 * Unlink reply with a Linked flag. LinkMessageReceiver only signals success on it and never parses
 * this type.
 */
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class UnlinkMessageResponse: MessageResponse
    {
        [DataMember]
        public bool Linked { get; set; }
    }
}
