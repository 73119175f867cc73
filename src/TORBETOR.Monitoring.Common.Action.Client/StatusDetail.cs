/*
 * One entry of a Status detail list: a code string, text and a severity.
 */
using System.Runtime.Serialization;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public class StatusDetail
    {
        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Level Level { get; set; }
    }
}
