/*
 * Bus message that carries a batch of job monitoring records in one list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class JobMonitoringMessagesRequest : TORBETOR.CNext.Agent.IoTClient.Message
    {
        [DataMember] public List<JobMonitoringMessageRequest> JobMonitoringMessages { get; set; }
    }
}
