/*
 * Completes link and unlink requests. It finds the waiting sender by request id, reads the type
 * with a generic parse and, where needed, parses again into the concrete reply. An "error" calls
 * NotifyError with a fixed unauthorized code and the error text, a "linkResponse" passes the reply
 * to LinkAccount, an "unlinkResponse" only signals success, and any other type throws.
 */
using System;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;
using TORBETOR.Utility.Web.Model;
using Newtonsoft.Json;

namespace TORBETOR.CNext.Agent.BusMessage.Receiver
{
    public class LinkMessageReceiver: ILinkMessageReceiver
    {
        private readonly ILogger _log;
        private readonly IMessageSenderFactory _messageSenderFactory;

        public LinkMessageReceiver(ILoggerProvider loggerProvider, IMessageSenderFactory messageSenderFactory)
        {
            _log = loggerProvider.GetLogger(typeof(LinkMessageReceiver));
            _messageSenderFactory = messageSenderFactory;
        }

        public void Process(Guid? requestId, string message)
        {
            _log.Debug($"Message received : {message}");

            var linkMessageSender = (ILinkMessageSender)_messageSenderFactory.Find(requestId);

            // The first parse only needs the common Type member; each case parses the full payload
            // again into its own type.
            var commonMessage = JsonConvert.DeserializeObject<Message>(message);
            switch (commonMessage.Type)
            {
                case "error":
                    var errorMessage = JsonConvert.DeserializeObject<ErrorMessageResponse>(message);
                    linkMessageSender.NotifyError(ErrorCode.unauthorized, errorMessage.Message);
                    break;

                case "linkResponse":
                    var linkMessage = JsonConvert.DeserializeObject<LinkMessageResponse>(message);
                    linkMessageSender.LinkAccount(linkMessage);
                    break;

                // The unlink reply body is not parsed, so its Linked flag is never read here.
                case "unlinkResponse":
                    linkMessageSender.NotifySuccess();
                    break;

                default:
                    throw new Exception($"The @type {commonMessage.Type} is not supported.");
            }
        }
    }
}
