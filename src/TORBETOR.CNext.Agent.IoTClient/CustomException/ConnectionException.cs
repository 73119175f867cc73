using System;

namespace TORBETOR.CNext.Agent.IoTClient.CustomException
{
    /// <summary>
    /// A message could not be sent because the agent has no session with the cloud.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message) : base(message)
        {
        }
    }
}
