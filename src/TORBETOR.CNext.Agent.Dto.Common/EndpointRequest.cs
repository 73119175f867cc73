using System;
using System.Collections.Generic;

namespace TORBETOR.CNext.Agent.Dto.Common
{
    /// <summary>
    /// An endpoint of a location as the UI and the cloud send it; nullable members are optional.
    /// Id is empty for a new endpoint.
    /// </summary>
    public class EndpointRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Protocols Protocol { get; set; }
        public string Prefix { get; set; }
        /// <summary>
        /// Protocol-specific settings, such as host or port.
        /// </summary>
        public Dictionary<string, string> Configuration { get; set; }
        public string Description { get; set; }
        public bool? Local { get; set; }
        public int? Weight { get; set; }
        public Capabilities? Capabilities { get; set; }
        public TimeSpan? QuietPeriod { get; set; }
        public int? MaximumConcurrentConnections { get; set; }
        public int? MaximumConcurrentTransfers { get; set; }
        public int? MaximumConcurrentUploads { get; set; }
        public int? MaximumConcurrentDownloads { get; set; }
        public OverwritePolicies OverwritePolicy { get; set; }
    }
}
