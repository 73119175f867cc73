using System;

namespace TORBETOR.CNext.Agent.IoTClient
{
    /// <summary>
    /// The session with the cloud could not be opened; the inner exception tells why.
    /// </summary>
    public class MqttOverWebSocketConnectionException : Exception
    {
        public MqttOverWebSocketConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
