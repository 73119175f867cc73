using System;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// One MQTT session over a WebSocket, with text payloads. Failures raise
    /// MQTTnet.Exceptions.MqttCommunicationException.
    /// </summary>
    public interface IMqttOverWebSocketConnection
    {
        /// <summary>
        /// A message arrived on a subscribed topic.
        /// </summary>
        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        bool IsConnected { get; }

        /// <summary>
        /// Opens a clean session at the ws:// or wss:// URL, closing any earlier one.
        /// </summary>
        void Connect(string url, string clientId);

        void Subscribe(string topic);

        void Publish(string topic, string payload);

        void Disconnect();
    }
}
