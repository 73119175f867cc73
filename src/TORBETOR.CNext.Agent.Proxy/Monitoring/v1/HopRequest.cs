/*
 * One named hop with free-form string details attached to it.
 */
using System.Collections.Generic;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    public class HopRequest
    {
        public string Name { get; set; }
        public Dictionary<string, string> Details { get; set; }
    }
}
