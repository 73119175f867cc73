/*
 * Drains a message repository in capped batches. Each batch is sent through a monitoring sender
 * and then deleted. The loop stops when the queue runs empty or the per-run total reaches
 * MaxJobNotificationsPerSeconds. Callers pass in their own IMessageManager so the loop can clear
 * that manager's HasMessageToSend flag.
 */
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Utility.Web.Model;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring
{
    public class MessageManagerBase<T> where T : class
    {
        private readonly IParameters _parameters;
        private readonly IIotClient _client;
        private readonly IMessageSenderFactory _messageSenderFactory;

        public MessageManagerBase(IParameters parameters, IIotClient client, IMessageSenderFactory messageSenderFactory)
        {
            _parameters = parameters;
            _client = client;
            _messageSenderFactory = messageSenderFactory;
        }

        protected void Dequeue(IMessageManager<T> messageManager, IMessageRepository<T> messageRepository)
        {
            int messageNumberToSend = 0;
            do
            {
                messageRepository.CleanOldMessage();

                int messageToTake = MessageNumberToTake(messageNumberToSend);
                List<T> messagesToSend = messageRepository.Get().Take(messageToTake).ToList();

                // The connection is checked after the fetch but before the send, so an offline
                // client throws service_unavailable and the fetched messages stay queued.
                if (!_client.IsConnected())
                {
                    throw new ControllerException(new Error(ErrorCode.service_unavailable, Properties.Resources.CantReachCloud));
                }

                // A short batch means the queue is drained. The batch is still sent, but the flag
                // stops the next Dequeue call from running.
                if (messagesToSend.Count < messageToTake)
                {
                    messageManager.HasMessageToSend = false;
                }

                if (messagesToSend.Count == 0)
                {
                    messageManager.HasMessageToSend = false;
                    return;
                }

                messageNumberToSend += messagesToSend.Count;

                _messageSenderFactory.BuildMonitoringMessageSender<T>().SendMonitoringMessages(messagesToSend);

                // Deletion comes only after the send, so a send that throws leaves the batch
                // queued for a later run.
                messageRepository.DeleteSentMessages(messagesToSend);
            } while (messageNumberToSend < _parameters.MaxJobNotificationsPerSeconds);
        }
        #region Private Methods

        /// <summary>
        /// Keeps the run total from passing MaxJobNotificationsPerSeconds. With a max of 100 and a
        /// batch size of 30, successive calls return 30, 30, 30, then 10.
        /// </summary>
        private int MessageNumberToTake(int messageNumberToSend)
        {
            if (_parameters.MaxJobNotificationsPerSeconds - messageNumberToSend <= _parameters.JobNotificationsBatchSize)
            {
                return _parameters.MaxJobNotificationsPerSeconds - messageNumberToSend;
            }

            return _parameters.JobNotificationsBatchSize;
        }
        #endregion
    }
}
