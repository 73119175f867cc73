/*
 * Appends hop property rows to a message's hop list. BuildV0Hops adds a set under the application
 * name at index 0, BuildDefaultHops adds the agent's set under cnxta, and BuildOutHop adds a later
 * out timestamp. Both cnxta builders take their index from GetIndex, so the out row joins the
 * existing cnxta group instead of starting a new one. Each builder creates a list when given null
 * and returns the list it added to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.Domain
{
    public static class HopHelper
    {
        public const string HopName = "cnxta";

        /// <summary>
        /// The creation time is written in round-trip "O" form and is stored as null when none is
        /// given.
        /// </summary>
        public static List<Hop> BuildV0Hops(List<Hop> hops, string application, string version, string hostname, DateTimeOffset? creationTimestamp)
        {
            if (hops == null) hops = new List<Hop>();
            
            hops.Add(new Hop(){Name = application, Property = "name", Value = application, Index = 0});
            hops.Add(new Hop(){Name = application, Property = "creationTimestamp", Value = creationTimestamp?.ToString("O"), Index = 0});
            hops.Add(new Hop(){Name = application, Property = "version", Value = version, Index = 0});
            hops.Add(new Hop(){Name = application, Property = "hostname", Value = hostname, Index = 0});

            return hops;
        }

        /// <summary>
        /// venue and venue.Account must be non-null. The hostname row comes from the running
        /// machine, not from the venue.
        /// </summary>
        public static List<Hop> BuildDefaultHops(List<Hop> hops, Venue venue, DateTimeOffset @in)
        {
            if (hops == null) hops = new List<Hop>();
            var index = GetIndex(hops);

            hops.Add(new Hop() {Name = HopName, Property = "name", Value = HopName, Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "venueLocation", Value = venue.Location, Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "venueCoordinates", Value = venue.Coordinates, Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "venueName", Value = venue.Name, Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "hostname", Value = Environment.MachineName, Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "account", Value = venue.Account.DisplayName, Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "accountLicenseValidity", Value = venue.Account.EndDateValidity.ToString("O") , Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "accountIsProperlyLicensed", Value = venue.Account.IsProperlyLicensed.ToString() , Index = index});

            hops.Add(new Hop() {Name = HopName, Property = "inTimestamp", Value = @in.ToString("O"), Index = index});
            hops.Add(new Hop() {Name = HopName, Property = "thingId", Value = HardwareUuid.GetHardwareUuid(), Index = index});

            return hops;
        }

        public static List<Hop> BuildOutHop(List<Hop> hops, DateTimeOffset @out)
        {
            if (hops == null) hops = new List<Hop>();
            var index = GetIndex(hops);

            hops.Add(new Hop() {Name = HopName, Property = "outTimestamp", Value = @out.ToString("O"), Index = index});

            return hops;
        }

        /// <summary>
        /// Reuses the Index of the first cnxta row if one exists, otherwise counts the distinct hop
        /// names. After BuildV0Hops alone (one name) this gives 1, and for an empty list it gives
        /// 0.
        /// </summary>
        private static int GetIndex(IReadOnlyCollection<Hop> hops)
        {
            return hops.FirstOrDefault(x => x.Name == HopName)?.Index
                   ?? hops.GroupBy(x => x.Name).Count();
        }
    }
}
