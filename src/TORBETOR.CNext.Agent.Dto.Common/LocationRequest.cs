using System.Collections.Generic;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// A location with its endpoints; T is the endpoint shape (request or stored response).
    /// These DTOs are plain classes: on the wire (cloud messages, API, export files) each member
    /// goes under its property name, as the messages' unnamed DataMembers do, and a subclass's
    /// own members go along without attributes.
    /// </summary>
    public class LocationRequest<T>
    {
        public string Name { get; set; }
        public string Subfolder { get; set; }
        public List<T> Endpoints { get; set; }
    }
}
