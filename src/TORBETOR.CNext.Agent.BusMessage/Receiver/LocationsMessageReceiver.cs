/*
 * Completes location requests. The waiting sender is found by request id, the type is read from a
 * generic parse, and the message is parsed again into the matching reply. Full location lists and
 * id lists both go to ManageResponse, with the overload chosen by the parsed type. A
 * "putLocationsResponse" only signals success, an "error" calls NotifyError with a fixed
 * unauthorized code, and unknown types throw.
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
    public class LocationsMessageReceiver: ILocationsMessageReceiver
    {
        private readonly ILogger _log;
        private readonly IMessageSenderFactory _messageSenderFactory;

        public LocationsMessageReceiver(ILoggerProvider loggerProvider, IMessageSenderFactory messageSenderFactory)
        {
            _log = loggerProvider.GetLogger(typeof(LocationsMessageReceiver));
            _messageSenderFactory = messageSenderFactory;
        }

        public void Process(Guid? requestId, string message)
        {
            _log.Debug($"Message received : {message}");

            // The cast runs before the type is checked, so an id that belongs to another kind of
            // sender throws here even for a valid message.
            var locationsMessageSender = (ILocationsMessageSender) _messageSenderFactory.Find(requestId);

            var commonMessage = JsonConvert.DeserializeObject<Message>(message);
            switch (commonMessage.Type)
            {
                case "error":
                    var errorMessage = JsonConvert.DeserializeObject<ErrorMessageResponse>(message);
                    locationsMessageSender.NotifyError(ErrorCode.unauthorized, errorMessage.Message);
                    break;

                case "getLocationsResponse":
                    var locationsMessage = JsonConvert.DeserializeObject<LocationsMessageResponse>(message);
                    locationsMessageSender.ManageResponse(locationsMessage);
                    break;

                // The static type LocationsIdMessageResponse makes overload resolution pick the
                // id-list ManageResponse.
                case "getLocationsIdResponse":
                    var locationsIdMessage = JsonConvert.DeserializeObject<LocationsIdMessageResponse>(message);
                    locationsMessageSender.ManageResponse(locationsIdMessage);
                    break;

                case "putLocationsResponse":
                    locationsMessageSender.NotifySuccess();
                    break;

                default:
                    throw new Exception($"The @type {commonMessage.Type} is not supported.");
            }
        }
    }
}
