using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Domain
{
    public class HopHelperTests
    {
        [Fact]
        public void V0HopsTakeIndexZero_AgentHopsTheNext_AndTheOutHopReusesIt()
        {
            var venue = new Venue { Name = "v", Location = "l", Coordinates = "1,2", Account = new Account { DisplayName = "acc", IsProperlyLicensed = true } };
            var @in = DateTimeOffset.Now;

            var hops = HopHelper.BuildV0Hops(null, "app", "1.0", "host", null);
            Assert.Equal(new[] { "app", null, "1.0", "host" }, hops.Select(h => h.Value));
            Assert.All(hops, h => Assert.Equal(0, h.Index));

            hops = HopHelper.BuildOutHop(HopHelper.BuildDefaultHops(hops, venue, @in), @in.AddSeconds(1));
            var agent = hops.Where(h => h.Name == HopHelper.HopName).ToDictionary(h => h.Property);
            Assert.All(agent.Values, h => Assert.Equal(1, h.Index));
            Assert.Equal(
                new[] { "cnxta", "l", "1,2", "v", Environment.MachineName, "acc", venue.Account.EndDateValidity.ToString("O"), "True", @in.ToString("O"), HardwareUuid.GetHardwareUuid(), @in.AddSeconds(1).ToString("O") },
                new[] { "name", "venueLocation", "venueCoordinates", "venueName", "hostname", "account", "accountLicenseValidity", "accountIsProperlyLicensed", "inTimestamp", "thingId", "outTimestamp" }.Select(p => agent[p].Value));
        }

        [Fact]
        public void AgentIndexIsTheCountOfDistinctNames_UntilTheAgentHasOne()
        {
            var hops = new List<Hop> { new Hop { Name = "a", Index = 0 }, new Hop { Name = "a", Index = 0 }, new Hop { Name = "b", Index = 1 } };
            Assert.Equal(2, HopHelper.BuildOutHop(hops, DateTimeOffset.Now).Last().Index);

            hops = new List<Hop> { new Hop { Name = HopHelper.HopName, Index = 0 }, new Hop { Name = "b", Index = 1 } };
            Assert.Equal(0, HopHelper.BuildOutHop(hops, DateTimeOffset.Now).Last().Index);
        }
    }
}
