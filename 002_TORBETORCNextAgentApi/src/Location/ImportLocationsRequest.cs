namespace TORBETOR.CNext.Agent.Api.Location
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Dto.Common;

    /// <summary>
    /// An imported locations file; only a file of version FileVersion is accepted.
    /// </summary>
    [DataContract]
    public class ImportLocationsRequest
    {
        public static readonly System.Version FileVersion = new System.Version(1, 0);

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public List<ImportLocationRequest> Locations { get; set; }
    }
}
