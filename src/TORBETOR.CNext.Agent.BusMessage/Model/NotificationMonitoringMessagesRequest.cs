/*
 * Bus message that carries a batch of notification records in one list, in the same way as the job
 * monitoring batch.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class NotificationMonitoringMessagesRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember] public List<NotificationMonitoringMessageRequest> NotificationMonitoringMessages { get; set; }
    }
}
