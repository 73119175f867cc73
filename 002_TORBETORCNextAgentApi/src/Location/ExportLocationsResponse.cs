namespace TORBETOR.CNext.Agent.Api.Location
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The exported locations file. It carries the file version that Import requires, so it can
    /// be imported again.
    /// </summary>
    [DataContract]
    public class ExportLocationsResponse
    {
        [DataMember]
        public string Version { get; set; } = ImportLocationsRequest.FileVersion.ToString();

        [DataMember]
        public DateTimeOffset ExportDate { get; set; }

        [DataMember]
        public List<LocationResponse> Locations { get; set; }
    }
}
