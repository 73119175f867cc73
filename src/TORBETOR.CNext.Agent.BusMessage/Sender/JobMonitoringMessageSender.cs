/*
 * Sends a batch of job monitoring messages to the monitoring/job topic, which sits under TopicBase
 * rather than the per-device prefix. Each message's hops are rebuilt before the messages are
 * mapped to request DTOs with the static AutoMapper Mapper. The whole batch goes out in one
 * request, with no wait for a reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.IoTClient;
using Message = TORBETOR.CNext.Agent.Domain.Message;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    public class JobMonitoringMessageSender : MessageSenderBase, IMonitoringMessageSender<Message>
    {
        private readonly IIotClient _client;
        private readonly string _topic;

        public JobMonitoringMessageSender(IIotClient client, IParameters parameters) : base(parameters)
        {
            _client = client;
            _topic = TopicBase + "monitoring/job";
        }

        public void SendMonitoringMessages(List<Message> jobMonitoringMessages)
        {
            var monitoringMessages = new JobMonitoringMessagesRequest();
            // Captured once, so every message in the batch gets the same outgoing hop time.
            var wsDateTime = DateTimeOffset.Now;

            foreach (var message in jobMonitoringMessages)
            {
                // This changes the caller's messages, whose Hops stay replaced after the call
                // returns.
                message.Hops = HopHelper.BuildOutHop(message.Hops, wsDateTime);
            }

            // Needs a Message to JobMonitoringMessageRequest map in the static Mapper
            // configuration, or mapping throws.
            var messagesRequested = jobMonitoringMessages.Select(Mapper.Map<Message, JobMonitoringMessageRequest>)
                .ToList();

            monitoringMessages.JobMonitoringMessages = messagesRequested;
            monitoringMessages.Type = "jobMonitoringRequest";
            monitoringMessages.Id = Id;

            _client.SendMessage(monitoringMessages, _topic);
        }
    }
}
