/*
 * Error reply. The receivers here read only Message and pass it on with a fixed unauthorized code,
 * so ErrorCode and Parameters go unused.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class ErrorMessageResponse: MessageResponse
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }

        [DataMember]
        public Dictionary<string, string> Parameters { get; set; }
    }
}
