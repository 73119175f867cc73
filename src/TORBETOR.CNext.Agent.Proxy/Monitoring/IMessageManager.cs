namespace TORBETOR.CNext.Agent.Proxy.Monitoring
{
    /// <summary>
    /// Manages queued domain messages
    /// </summary>
    public interface IMessageManager<T>
    {
        /// <summary>
        /// Removes a message from the queue
        /// </summary>
        void Dequeue();

        /// <summary>
        /// Indicates whether there are queued messages to send
        /// </summary>
        bool HasMessageToSend { get; set; }

    }
}
