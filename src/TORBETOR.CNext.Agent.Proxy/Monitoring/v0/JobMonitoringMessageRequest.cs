/*
 * Carries an incoming job-monitoring report as deserialized from the request body, with every
 * property settable and none given a default. CreationTimestamp, Progress and Status are nullable
 * so an absent field stays null, which lets JobMonitoringMessageRequestValidator report it as
 * missing instead of seeing zero or the first enum value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v0
{
    public class JobMonitoringMessageRequest
    {
        [DataMember]
        public string JobId { get; set; }

        [DataMember]
        public string CorrelationKey { get; set; }

        [DataMember]
        public string CorrelationLabel { get; set; }

        [DataMember]
        public string JobType { get; set; }

        [DataMember]
        public DateTimeOffset? CreationTimestamp { get; set; }

        [DataMember]
        public decimal? Progress { get; set; }

        /// <summary>
        /// StringEnumConverter reads and writes the status by its enum name rather than its number.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public Domain.JobStatus? Status { get; set; }

        [DataMember]
        public string ClientApplication { get; set; }

        [DataMember]
        public string ClientApplicationVersion { get; set; }

        [DataMember]
        public string ClientHostname { get; set; }

        [DataMember]
        public virtual Dictionary<string, string> Metadata { get; set; }
    }
}
