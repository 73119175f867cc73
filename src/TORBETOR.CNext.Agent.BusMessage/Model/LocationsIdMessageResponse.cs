/*
 * Reply to a location id query, delivered on "getLocationsIdResponse" to one of the sender's
 * ManageResponse overloads.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class LocationsIdMessageResponse: MessageResponse
    {
        [DataMember]
        public List<string> LocationIds { get; set; }
    }
}
