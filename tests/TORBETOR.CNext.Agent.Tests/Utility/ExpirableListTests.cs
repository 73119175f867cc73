/*
 * Checks that an item added to an ExpirableList is found until it is older than the list's
 * duration, and is not found afterwards.
 */
using System;
using System.Threading;
using TORBETOR.Utility;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Utility
{
    public class ExpirableListTests
    {
        [Fact]
        public void ItemsAreForgottenOnceOlderThanTheDuration()
        {
            // The list gets 50 ms and 300 ms; the 500 ms sleep below outlasts both.
            var list = new ExpirableList<Guid>(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(300));
            var id = Guid.NewGuid();
            list.Add(id);

            Assert.True(list.Contains(id));
            Assert.False(list.Contains(Guid.NewGuid()));
            Thread.Sleep(500);
            Assert.False(list.Contains(id));
        }
    }
}
