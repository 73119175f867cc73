/*
 * Inbound action message. ActionMessageReceiver builds the action client's host URL from
 * ProxyHostname and ApplicationName, then posts Action together with the Actions list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class ActionMessageRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember]
        public string Action { get; set; }
        [DataMember]
        public string ProxyHostname { get; set; }
        [DataMember]
        public string ApplicationName { get; set; }
        [DataMember]
        public List<TORBETOR.Monitoring.Common.Action.Client.ActionRequest> Actions { get; set; }
    }
}
