/*
 * Describes a stored job-monitoring record as returned to clients in HAL JSON, typed
 * "JobMonitoring" with a self link to "monitoring/jobs". It repeats the request's job fields, but
 * CreationTimestamp, Progress and Status are non-nullable here, and it adds venue details, an
 * insertion date, an agent hostname and a linked account.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Web.Model.Hateoas;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v0
{
    [HalJsonType(Type = "JobMonitoring")]
    [HalJsonLink(Link = "monitoring/jobs", Name = "self")]
    [DataContract]
    public class JobMonitoringMessageResponse : HalJsonModel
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
        public DateTimeOffset CreationTimestamp { get; set; }

        [DataMember]
        public decimal Progress { get; set; }

        /// <summary>
        /// Status is written as its enum name, not its number.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(StringEnumConverter))]
        public JobStatus Status { get; set; }

        [DataMember]
        public string ClientApplication { get; set; }

        [DataMember]
        public string ClientApplicationVersion { get; set; }

        [DataMember]
        public string ClientHostname { get; set; }

        [DataMember]
        public virtual Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// The venue fields through LinkedAccount have no counterpart in
        /// JobMonitoringMessageRequest, so whatever builds this response must fill them from
        /// something other than the request.
        /// </summary>
        [DataMember]
        public string VenueName { get; set; }

        [DataMember]
        public string VenueLocation { get; set; }

        [DataMember]
        public string VenueCoordinates { get; set; }

        [DataMember]
        public DateTimeOffset InsertionDate { get; set; }

        [DataMember]
        public string AgentHostname { get; set; }

        [DataMember]
        public Account LinkedAccount { get; set; }
    }
}
