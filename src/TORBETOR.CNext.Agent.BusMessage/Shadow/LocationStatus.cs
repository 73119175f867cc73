/*
 * Carries the time of the last location sync within a shadow section.
 */
using System;

namespace TORBETOR.CNext.Agent.BusMessage.Shadow
{
    public class LocationStatus
    {
        public DateTimeOffset LastSync { get; set; }
    }
}
