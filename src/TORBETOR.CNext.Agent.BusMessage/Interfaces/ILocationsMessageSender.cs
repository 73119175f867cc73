/*
 * Locations sender: it fetches either full locations or only their ids, and pushes one location.
 * The two reply kinds come back through the ManageResponse overloads, which
 * LocationsMessageReceiver calls.
 */
using System.Collections.Generic;
using TORBETOR.CNext.Agent.BusMessage.Model;
using TORBETOR.CNext.Agent.Dto.Common;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface ILocationsMessageSender : IMessageSender
    {
        LocationsMessageResponse GetLocations();
        List<string> GetLocationIds();
        void PutLocation(ImportLocationRequest location);
        void ManageResponse(LocationsMessageResponse locationsMessageResponse);
        void ManageResponse(LocationsIdMessageResponse locationsMessageResponse);
    }
}
