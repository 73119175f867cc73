/*
 * Venue location sent in a heartbeat: a name, plus coordinates held as one string.
 */
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class LocationRequest
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Coordinates { get; set; }
    }
}
