/*
 * Sends queued notifications from the database through the shared batching loop in
 * MessageManagerBase, using the notification repository. Once the loop sees a short or empty batch
 * it clears HasMessageToSend, and later Dequeue calls then return immediately. Each run gets a new
 * correlation id in the logging context and a unit of work of its own, which is disposed after the
 * loop finishes or throws.
 */
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring
{
    public class NotificationManager : MessageManagerBase<Notification>, IMessageManager<Notification>
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly ILogger _log;

        public bool HasMessageToSend { get; set; } = true;

        public NotificationManager(IParameters parameters, IIotClient client, IMessageSenderFactory messageSenderFactory, IUnitOfWorkFactory unitOfWorkFactory, ILoggerProvider loggerProvider)
            : base(parameters, client, messageSenderFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _log = loggerProvider.GetLogger(typeof(NotificationManager));
        }

        /// <inheritdoc />
        public void Dequeue()
        {
            if (!HasMessageToSend)
                return;

            using (_log.LogicalContext.Push(LoggingContextProperty.CorrelationId, System.Guid.NewGuid().ToString()))
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                Dequeue(this, unitOfWork.NotificationRepository);
            }
        }
    }
}
