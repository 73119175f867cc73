/*
 * Sends monitoring messages queued in the database by running the batching loop in
 * MessageManagerBase over the message repository. HasMessageToSend starts true, and the base loop
 * clears it once the repository returns fewer messages than requested. After that, each Dequeue
 * call returns at once until something sets the flag true again. Each run pushes a fresh
 * correlation id into the logging context and opens its own unit of work, which is disposed when
 * the run ends.
 */
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;
using Message = TORBETOR.CNext.Agent.Domain.Message;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring
{
    public class MessageManager : MessageManagerBase<Message>, IMessageManager<Message>
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly ILogger _log;

        public bool HasMessageToSend { get; set; } = true;

        public MessageManager(IParameters parameters, IIotClient client, IMessageSenderFactory messageSenderFactory, IUnitOfWorkFactory unitOfWorkFactory, ILoggerProvider loggerProvider)
            : base(parameters, client, messageSenderFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _log = loggerProvider.GetLogger(typeof(MessageManager));
        }

        /// <inheritdoc />
        public void Dequeue()
        {
            if (!HasMessageToSend)
                return;

            using (_log.LogicalContext.Push(LoggingContextProperty.CorrelationId, System.Guid.NewGuid().ToString()))
            using (IUnitOfWork unitOfWork = _unitOfWorkFactory.CreateUnitOfWork())
            {
                Dequeue(this, unitOfWork.MessageRepository);
            }
        }
    }
}
