using System;
using System.Collections.Generic;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// The agent's link to its cloud: an MQTT session on a WebSocket, the reply topics it listens
    /// to, and the device shadow.
    /// </summary>
    public interface IIotClient
    {
        /// <summary>
        /// A message arrived on one of the reply topics of <see cref="Topics"/>.
        /// </summary>
        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// A message arrived on a shadow topic.
        /// </summary>
        event EventHandler<MessageReceivedEventArgs> ShadowMessageReceived;

        string ShadowUpdateAcceptedTopic { get; }

        string ShadowGetAcceptedTopic { get; }

        /// <summary>
        /// Reply topic to the name of the receiver that handles it.
        /// </summary>
        IReadOnlyDictionary<string, string> Topics { get; }

        /// <summary>
        /// Opens the session, subscribes to the reply and shadow topics and asks for the shadow.
        /// </summary>
        void Connect();

        bool IsConnected();

        void Disconnect();

        void SendMessage(Message message, string topic);

        /// <summary>
        /// Publishes the document, serialized as JSON, on the shadow update topic.
        /// </summary>
        void UpdateShadow(object shadowDocument);
    }
}
