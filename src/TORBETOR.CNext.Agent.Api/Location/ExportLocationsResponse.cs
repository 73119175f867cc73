namespace TORBETOR.CNext.Agent.Api.Location
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The exported locations file. It carries the file version that Import requires, so it can
    /// be imported again.
    /// </summary>
    public class ExportLocationsResponse
    {
        public string Version { get; set; } = ImportLocationsRequest.FileVersion.ToString();
        public DateTimeOffset ExportDate { get; set; }
        public List<LocationResponse> Locations { get; set; }
    }
}
