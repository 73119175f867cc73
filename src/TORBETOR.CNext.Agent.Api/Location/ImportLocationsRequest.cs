namespace TORBETOR.CNext.Agent.Api.Location
{
    using System.Collections.Generic;
    using Dto.Common;

    /// <summary>
    /// An imported locations file; only a file of version FileVersion is accepted.
    /// </summary>
    public class ImportLocationsRequest
    {
        public static readonly System.Version FileVersion = new System.Version(1, 0);

        public string Version { get; set; }
        public List<ImportLocationRequest> Locations { get; set; }
    }
}
