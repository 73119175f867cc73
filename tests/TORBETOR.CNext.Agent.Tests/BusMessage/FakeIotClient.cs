/*
 * SendMessage records the topic and the message. When Reply is set, it raises MessageReceived on
 * the calling thread, so a sender gets its answer before SendMessage returns. Receive finds the
 * topic for a receiver name in Topics. Shadow messages go out through a separate event on whatever
 * topic the test passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.IoTClient;

namespace TORBETOR.CNext.Agent.Tests.BusMessage
{
    /// <summary>
    /// Records what the agent sends and raises the client's events; an optional Reply answers each
    /// message sent on the topic of the receiver named by ReplyTo.
    /// </summary>
    public class FakeIotClient : IIotClient
    {
        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<MessageReceivedEventArgs> ShadowMessageReceived;

        public string ShadowUpdateAcceptedTopic => "$aws/things/thing/shadow/update/accepted";
        public string ShadowGetAcceptedTopic => "$aws/things/thing/shadow/get/accepted";

        /// <summary>
        /// Maps each topic to a receiver name. Receive reverses this map with First, so each name
        /// should appear once, and an unknown name throws InvalidOperationException.
        /// </summary>
        public IReadOnlyDictionary<string, string> Topics { get; } = new Dictionary<string, string>
        {
            ["torbetor/devices/thing/locations"] = "locations",
            ["torbetor/devices/thing/accounts"] = "account",
            ["torbetor/devices/thing/link"] = "link",
            ["torbetor/devices/thing/actions"] = "actions",
        };

        public List<(string Topic, Message Message)> Sent { get; } = new List<(string, Message)>();
        public List<object> Shadows { get; } = new List<object>();
        public string ReplyTo;
        public Func<Message, string> Reply;

        public void Connect() { }
        public bool IsConnected() => true;
        public void Disconnect() { }

        public void SendMessage(Message message, string topic)
        {
            Sent.Add((topic, message));
            // ReplyTo must be set together with Reply, or the topic lookup in Receive throws.
            if (Reply != null) Receive(ReplyTo, Reply(message));
        }

        public void UpdateShadow(object shadowDocument) => Shadows.Add(shadowDocument);

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void Receive(string receiver, string json) =>
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(Topics.First(t => t.Value == receiver).Key, json));

        public void ReceiveShadow(string topic, string json) =>
            ShadowMessageReceived?.Invoke(this, new MessageReceivedEventArgs(topic, json));
    }
}
