using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// A location with its endpoints; T is the endpoint shape (request or stored response).
    /// </summary>
    [DataContract]
    public class LocationRequest<T>
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Subfolder { get; set; }
        [DataMember]
        public List<T> Endpoints { get; set; }
    }
}
