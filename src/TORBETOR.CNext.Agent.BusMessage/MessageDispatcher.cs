/*
 * Routes incoming cloud messages from the IoT client to their handlers. The constructor subscribes
 * to the client's two events, so handlers run on whatever thread raises them. An ordinary message
 * is parsed for its Id and dropped if that Id is already in the expirable list. Otherwise the Id
 * is recorded and the message, with its optional RequestId, goes to the IMessageReceiver resolved
 * under the name the client's topic table gives for its topic. Shadow messages are accepted only
 * from the two accepted-topic names, and their State is handed to the resolved
 * IShadowMessageReceiver.
 */
using System;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.BusMessage.Shadow;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;
using TORBETOR.Utility;
using Newtonsoft.Json;
using Message = TORBETOR.CNext.Agent.IoTClient.Message;

namespace TORBETOR.CNext.Agent.BusMessage
{
    public class MessageDispatcher : IMessageDispatcher
    {
        private readonly IIotClient _client;
        private readonly TimeSpan _cleanInterval = TimeSpan.FromMinutes(1);
        private readonly ILogger _log;
        private readonly TimeSpan _listDuration = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Ids of messages already dispatched, kept in an ExpirableList built with the one-minute
        /// clean interval and five-minute duration above; a repeated Id found here is skipped.
        /// </summary>
        private readonly ExpirableList<Guid> _messageReceivedIds;

        public MessageDispatcher(IIotClient client, ILoggerProvider loggerProvider)
        {
            client.MessageReceived += ProcessMessageReceived;
            client.ShadowMessageReceived += ProcessShadowMessageReceived;
            _client = client;
            _log = loggerProvider.GetLogger(typeof(MessageDispatcher));
            _messageReceivedIds = new ExpirableList<Guid>(_cleanInterval, _listDuration);
        }

        private void ProcessShadowMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (e.Topic == _client.ShadowUpdateAcceptedTopic || e.Topic == _client.ShadowGetAcceptedTopic)
            {
                _log.Debug("Deserialize message posted to topic " + e.Topic + ": " + e.Message);
                // Only State is forwarded, so the receiver gets the Desired and Reported sections
                // together.
                var shadowDocument = JsonConvert.DeserializeObject<ShadowDocument>(e.Message);
                DependencyResolver.Resolve<IShadowMessageReceiver>()
                    .Process(shadowDocument.State);
            }
            else
            {
                _log.Warn($"Function ProcessShadowMessageReceived received message from topic: {e.Topic}. " +
                    $"It is not supposed to. Message: {e.Message}.");
            }
        }

        private void ProcessMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // verify that the message received has not been received 
            // previously.
            var messageId = GetMessageId(e.Message);

            // Pushing the message Id as the transaction id tags every log line written inside this
            // block; the scope is removed when it is disposed.
            using (_log.LogicalContext.Push(LoggingContextProperty.TransactionId, messageId.ToString()))
            {
                _log.Debug($"Received message with id: '{messageId}'");
                if (_messageReceivedIds.Contains(messageId))
                {
                    _log.Debug($"The message with id: '{messageId}' has already been processed.");
                    return;
                }

                _log.Debug($"Process received message: '{e.Message}'");
                // The Id is recorded before processing, so a message whose handler throws still
                // counts as handled and a resent copy is skipped.
                _messageReceivedIds.Add(messageId);

                // This is parsed outside the try block, so a RequestId that is not a Guid throws
                // FormatException to the event raiser instead of being logged.
                var requestId = GetRequestIdFromMessage(e.Message);
                var messageReceiver = DependencyResolver.Resolve<IMessageReceiver>(_client.Topics[e.Topic]);

                try
                {
                    // If nothing is resolved, the message is left unprocessed without an error;
                    // exceptions from the handler are logged and swallowed.
                    messageReceiver?.Process(requestId, e.Message);
                }
                catch (Exception error)
                {
                    _log.Error($"Cannot process message received: {error.Message}");
                }
            }
        }

        private static Guid GetMessageId(string message)
        {
            // The raw JSON literal null would deserialize to a null object, so the text is checked
            // first. The throw happens before the logging scope is opened and escapes the event
            // handler.
            if (message == "null")
            {
                throw new Exception("Message from the cloud is empty");
            }

            var commonMessage = JsonConvert.DeserializeObject<Message>(message);
            return commonMessage.Id;
        }

        private static Guid? GetRequestIdFromMessage(string message)
        {
            var response = JsonConvert.DeserializeObject<MessageResponse>(message);
            // An empty or whitespace RequestId means the message carries no request to match; for
            // example, "" gives null.
            return string.IsNullOrWhiteSpace(response.RequestId) ? (Guid?)null : Guid.Parse(response.RequestId);
        }
    }
}
