// Stand-in for the TORBETOR.Common.MediaLocationService.Client library (not to be had here): the
// shapes of the media location service's locations, endpoints, context and errors.
using System;
using System.Collections.Generic;
using TORBETOR.CNext.Agent.Dto.Common;

namespace TORBETOR.Common.MediaLocationService.Client
{
    public class LocationRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Subfolder { get; set; }
    }

    public class LocationResponse : LocationRequest
    {
    }

    public class EndpointRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Protocol { get; set; }
        public string Prefix { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
        public string Description { get; set; }
        public bool? Local { get; set; }
        public int? Weight { get; set; }
        public Capabilities? Capabilities { get; set; }
        public TimeSpan? QuietPeriod { get; set; }
        public Limits Limits { get; set; }
        public OverwritePolicies OverwritePolicy { get; set; }
    }

    public class EndpointResponse : EndpointRequest
    {
    }

    public class Limits
    {
        public EndpointServerLimits Server { get; set; }
        public EndpointConnectionLimits Connection { get; set; }
    }

    public class EndpointServerLimits
    {
        public int? MaximumConcurrentConnections { get; set; }
    }

    public class EndpointConnectionLimits
    {
        public int? MaximumConcurrentTransfers { get; set; }
        public int? MaximumConcurrentUploads { get; set; }
        public int? MaximumConcurrentDownloads { get; set; }
    }

    /// <summary>
    /// The account the service works for.
    /// </summary>
    public class ContextRequest
    {
        public string Account { get; set; }
    }

    public class ContextResponse
    {
        public string Account { get; set; }
    }

    public class Error
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// An error answered by the service; Code is one of its error codes, such as id_not_found.
    /// </summary>
    public class MediaLocationServiceException : Exception
    {
        public MediaLocationServiceException(string code, string description, IEnumerable<Error> innerErrors = null)
            : base(description)
        {
            Code = code;
            Description = description;
            InnerErrors = innerErrors;
        }

        public string Code { get; }
        public string Description { get; }
        public IEnumerable<Error> InnerErrors { get; }
    }
}
