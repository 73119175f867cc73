/*
 * Publishes heartbeat status messages to the device heartbeat topic without waiting for a reply.
 * The caller's request object is changed in place: its Type and Id are overwritten with the
 * heartbeat type and this sender's Id before it is sent.
 */
using System;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.IoTClient;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    public class HeartbeatMessageSender : MessageSenderBase, IHeartbeatMessageSender
    {
        private readonly IIotClient _client;
        private readonly string _topic;


        public HeartbeatMessageSender(IIotClient client, IParameters parameters) : base(parameters)
        {
            _client = client;
            _topic = TopicBaseDevice + "heartbeat/status";
        }

        public void SendHeartbeatMessage(HeartbeatMessageRequest heartbeatMessage)
        {
            heartbeatMessage.Type = "heartbeatRequest";
            heartbeatMessage.Id = Id;
            _client.SendMessage(heartbeatMessage, _topic);
        }
    }
}
