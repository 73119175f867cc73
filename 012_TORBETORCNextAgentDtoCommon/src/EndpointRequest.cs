using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// An endpoint of a location as the UI and the cloud send it; nullable members are optional.
    /// </summary>
    [DataContract]
    public class EndpointRequest
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public Protocols Protocol { get; set; }
        [DataMember]
        public string Prefix { get; set; }
        /// <summary>
        /// Protocol-specific settings, such as host or port.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Configuration { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public bool? Local { get; set; }
        [DataMember]
        public int? Weight { get; set; }
        [DataMember]
        public Capabilities? Capabilities { get; set; }
        [DataMember]
        public TimeSpan? QuietPeriod { get; set; }
        [DataMember]
        public int? MaximumConcurrentConnections { get; set; }
        [DataMember]
        public int? MaximumConcurrentTransfers { get; set; }
        [DataMember]
        public int? MaximumConcurrentUploads { get; set; }
        [DataMember]
        public int? MaximumConcurrentDownloads { get; set; }
        [DataMember]
        public OverwritePolicies OverwritePolicy { get; set; }
    }
}
