/*
 * Sends one heartbeat when the cloud IoT client reports a connection. It gets a fresh sender from
 * the factory, builds the request through IHeartbeatMessageBuilder and passes it to that sender,
 * all under a logging context keyed by the sender's id.
 */
namespace TORBETOR.CNext.Agent
{
    using BusMessage.Interfaces;
    using IoTClient;
    using Logging;
    using Properties;

    public class HeartbeatMessageProcessor : IHeartbeatMessageProcessor
    {
        private readonly ILogger _log;
        private readonly IIotClient _client;
        private readonly IHeartbeatMessageBuilder _heartbeatMessageBuilder;
        private readonly IMessageSenderFactory _messageSenderFactory;

        public HeartbeatMessageProcessor(
            IMessageSenderFactory messageSenderFactory,
            ILoggerProvider loggerProvider,
            IIotClient client,
            IHeartbeatMessageBuilder heartbeatMessageBuilder)
        {
            _messageSenderFactory = messageSenderFactory;
            _log = loggerProvider.GetLogger(typeof(HeartbeatMessageProcessor));
            _client = client;
            _heartbeatMessageBuilder = heartbeatMessageBuilder;
        }

        public void ProcessHeartbeatMessage()
        {
            // When disconnected, the method only logs a warning and returns, so nothing is built
            // or queued for later.
            if (!_client.IsConnected())
            {
                _log.Warn($"Can't send heartbeat message: {Resources.CantReachCloud}");
                return;
            }

            IHeartbeatMessageSender heartbeatMessageSender = _messageSenderFactory.BuildHeartbeatMessageSender();

            // The sender is created first because its Id becomes the correlation id. Building
            // inside this scope tags the builder's log lines with that id too, and disposing the
            // scope removes the property.
            using (_log.LogicalContext.Push(LoggingContextProperty.CorrelationId, heartbeatMessageSender.Id.ToString()))
            {
                _log.Debug("Create heartbeat message");
                var message = _heartbeatMessageBuilder.BuildHeartbeatMessageRequest();

                heartbeatMessageSender.SendHeartbeatMessage(message);
            }
        }
    }
}
