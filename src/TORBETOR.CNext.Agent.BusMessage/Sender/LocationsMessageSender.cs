/*
 * Carries out three request-reply exchanges over the device locations topics: fetching full
 * locations, fetching location ids and pushing one imported location. Each call publishes a
 * request carrying this sender's Id, then blocks on the inherited wait handle for up to Timeout.
 * The two ManageResponse overloads receive the reply, store its payload in a field and signal; on
 * a null reply they record linked_resource_not_found through NotifyError. The blocked call then
 * returns the stored value or throws ControllerException. PutLocation returns nothing and is
 * released by whatever sets the handle, such as NotifySuccess or NotifyError.
 */
using System.Collections.Generic;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.BusMessage.Properties;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Dto.Common;
using TORBETOR.CNext.Agent.IoTClient;
using TORBETOR.Logging;
using TORBETOR.Utility.Web.Model;
using Error = TORBETOR.Utility.Web.Model.Error;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    public class LocationsMessageSender : MessageSenderBase, ILocationsMessageSender
    {
        private readonly IIotClient _client;

        private readonly string _getTopic;

        private readonly ILogger _log;
        private readonly string _putTopic;

        /// <summary>
        /// Starts as an empty response, so GetLocations returns an empty object if the handle is
        /// set without this field being replaced, for example by NotifySuccess.
        /// </summary>
        private LocationsMessageResponse _locationsMessageResponse = new LocationsMessageResponse();

        /// <summary>
        /// Starts empty and is replaced as a whole by the ids overload of ManageResponse, not
        /// merged.
        /// </summary>
        private List<string> _locationIds = new List<string>();

        public LocationsMessageSender(IIotClient client, ILoggerProvider loggerProvider, IParameters parameters) :
            base(parameters)
        {
            _log = loggerProvider.GetLogger(typeof(LocationsMessageSender));
            _client = client;
            _getTopic = TopicBaseDevice + "locations/get";
            _putTopic = TopicBaseDevice + "locations/put";
        }

        public LocationsMessageResponse GetLocations()
        {
            var getLocationsMessageRequest = new LocationsMessageRequest
            {
                Id = Id,
                Type = "getLocationsRequest"
            };

            // Both read requests share one topic and differ only in Type.
            _client.SendMessage(getLocationsMessageRequest, _getTopic);

            // Timeout defaults to 20 seconds in the base class; on expiry Error becomes
            // request_timeout and the method throws below.
            if (!WaitHandle.WaitOne(Timeout))
            {
                Error = new Error(ErrorCode.request_timeout, Resources.ServerTimedOut);
            }

            if (Error == null)
            {
                return _locationsMessageResponse;
            }
            _log.Error("Error : " + Error.Description);
            throw new ControllerException(Error);
        }

        public List<string> GetLocationIds()
        {
            var getLocationsMessageIdRequest = new LocationsMessageRequest
            {
                Id = Id,
                Type = "getLocationIdsRequest"
            };

            _client.SendMessage(getLocationsMessageIdRequest, _getTopic);

            if (!WaitHandle.WaitOne(Timeout))
            {
                Error = new Error(ErrorCode.request_timeout, Resources.ServerTimedOut);
            }

            if (Error == null)
            {
                return _locationIds;
            }
            _log.Error("Error : " + Error.Description);
            throw new ControllerException(Error);
        }

        public void PutLocation(ImportLocationRequest location)
        {
            // The single location is wrapped in a list, and its credentials and LastSync are
            // copied onto the envelope.
            var putLocationMessageRequest = new PutLocationsMessageRequest
            {
                Id = Id,
                Type = "putLocationsRequest",
                LastSyncDate = location.LastSyncDate,
                Locations = new List<ImportLocationRequest> { location },
                Password = location.Password,
                Username = location.Username
            };
            // Sent on the put topic, which is separate from the get topic used by the two reads.
            _client.SendMessage(putLocationMessageRequest, _putTopic);

            if (!WaitHandle.WaitOne(Timeout))
            {
                Error = new Error(ErrorCode.request_timeout, Resources.ServerTimedOut);
            }

            if (Error == null)
            {
                return;
            }
            _log.Error("Error : " + Error.Description);
            throw new ControllerException(Error);
        }

        public void ManageResponse(LocationsMessageResponse locationsMessageResponse)
        {
            if (locationsMessageResponse == null)
            {
                NotifyError(ErrorCode.linked_resource_not_found, Resources.NoLocationsFound);
                return;
            }

            // Stored before Set, so the waiting GetLocations reads the new value.
            _locationsMessageResponse = locationsMessageResponse;

            WaitHandle.Set();
        }

        public void ManageResponse(LocationsIdMessageResponse locationsMessageResponse)
        {
            if (locationsMessageResponse == null)
            {
                NotifyError(ErrorCode.linked_resource_not_found, Resources.NoLocationsFound);
                return;
            }

            // The reply's list is kept by reference; a null LocationIds inside a non-null reply is
            // returned as null.
            _locationIds = locationsMessageResponse.LocationIds;

            WaitHandle.Set();
        }
    }
}
