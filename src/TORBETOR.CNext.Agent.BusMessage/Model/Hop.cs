/*
 * A named step with free-form string details, listed in a job monitoring record.
 */
using System.Collections.Generic;


namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    public class Hop
    {
        public string Name { get; set; }
        public Dictionary<string, string> Details { get; set; }
    }
}
