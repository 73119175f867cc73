using System.Collections.Generic;
using TORBETOR.CNext.Agent.Domain;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Domain
{
    public class PropertyExtensionTests
    {
        [Fact]
        public void Join_KeepsNullApartFromEmpty_AndDropsEmptyEntries()
        {
            Assert.Null(((List<string>)null).Join());
            Assert.Equal("", new List<string>().Join());
            Assert.Equal("a,b", new[] { "a", "", null, "b" }.Join());
        }

        [Fact]
        public void DisJoin_KeepsNullApartFromEmpty_AndDropsEmptyPieces()
        {
            Assert.Null(((string)null).DisJoin());
            Assert.Empty("".DisJoin());
            Assert.Equal(new[] { "a", "b" }, "a,,b".DisJoin());
        }
    }
}
