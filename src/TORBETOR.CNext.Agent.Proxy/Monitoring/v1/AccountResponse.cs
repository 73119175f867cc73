/*
 * Carries only the identifier of an account in monitoring responses.
 */
using System.Runtime.Serialization;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    public class AccountResponse
    {
        [DataMember]
        public string Id { get; set; }
    }
}
