/*
 * Carries a received message's topic and text payload, both set once at construction; IoTClient
 * routes each message by its Topic.
 */
using System;

namespace TORBETOR.CNext.Agent.IoTClient
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string topic, string message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }

        /// <summary>
        /// The payload as text (JSON).
        /// </summary>
        public string Message { get; }
    }
}
