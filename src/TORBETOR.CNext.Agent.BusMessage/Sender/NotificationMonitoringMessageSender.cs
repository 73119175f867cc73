/*
 * Sends a batch of notifications as one request on the monitoring/notification topic under
 * TopicBase, with no wait for a reply. Each notification is converted with the static AutoMapper
 * Mapper, which needs a Notification to NotificationMonitoringMessageRequest map configured. An
 * empty list still sends a request holding an empty collection.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.IoTClient;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    public class NotificationMonitoringMessageSender : MessageSenderBase, IMonitoringMessageSender<Notification>
    {
        private readonly IIotClient _client;
        private readonly string _topic;

        public NotificationMonitoringMessageSender(IIotClient client, IParameters parameters) : base(parameters)
        {
            _client = client;
            _topic = TopicBase + "monitoring/notification";
        }

        public void SendMonitoringMessages(List<Notification> notifications)
        {
            var notificationMonitoringMessages = new NotificationMonitoringMessagesRequest
            {
                NotificationMonitoringMessages = notifications.Select(Mapper.Map<Notification, NotificationMonitoringMessageRequest>).ToList(),
                Type = "notificationRequest",
                Id = Id
            };
            _client.SendMessage(notificationMonitoringMessages, _topic);
        }
    }
}
