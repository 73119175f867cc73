/*
 * Wraps one MQTTnet client so callers can connect, subscribe, publish and disconnect with blocking
 * calls, and raises MessageReceived with each incoming message's topic and its payload decoded as
 * UTF-8 text. Connect must come before Subscribe or Publish. Because the session is clean, the
 * broker keeps no subscriptions from an earlier connection, so they must be made again after each
 * Connect.
 */
using System;
using System.Text;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Protocol;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// The MQTTnet client made synchronous: clean sessions, QoS 1 subscriptions and publications,
    /// UTF-8 payloads.
    /// </summary>
    public class MqttOverWebSocketConnectionWrapper : IMqttOverWebSocketConnection
    {
        private static readonly TimeSpan KeepAlivePeriod = TimeSpan.FromSeconds(60);

        private readonly IMqttClient _client = new MqttFactory().CreateMqttClient();

        public MqttOverWebSocketConnectionWrapper()
        {
            // Raised with this wrapper as sender, not the MQTTnet client; with no handler attached
            // the message is dropped.
            _client.ApplicationMessageReceived += (sender, e) => MessageReceived?.Invoke(this,
                new MessageReceivedEventArgs(e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;

        public bool IsConnected => _client.IsConnected;

        public void Connect(string url, string clientId)
        {
            var options = new MqttClientOptionsBuilder()
                .WithClientId(clientId)
                .WithWebSocketServer(url)
                .WithCleanSession()
                .WithKeepAlivePeriod(KeepAlivePeriod)
                .Build();
            // Blocking with GetAwaiter().GetResult() rethrows the client's own exception rather
            // than an AggregateException.
            _client.ConnectAsync(options).GetAwaiter().GetResult();
        }

        public void Subscribe(string topic)
        {
            _client.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtLeastOnce).GetAwaiter().GetResult();
        }

        public void Publish(string topic, string payload)
        {
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithAtLeastOnceQoS()
                .Build();
            _client.PublishAsync(message).GetAwaiter().GetResult();
        }

        public void Disconnect()
        {
            _client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}
