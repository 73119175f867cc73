/*
 * Reply that lists full locations, delivered on "getLocationsResponse" to the locations sender's
 * ManageResponse.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Dto.Common;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class LocationsMessageResponse: MessageResponse
    {
        [DataMember]
        public List<ImportLocationRequest> Items { get; set; }
    }
}
