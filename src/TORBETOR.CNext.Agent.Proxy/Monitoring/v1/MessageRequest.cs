/*
 * Defines the incoming JSON body for a monitoring message, which MessageRequestValidator checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Domain;
using Newtonsoft.Json.Linq;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    public class MessageRequest
    {
        [DataMember]
        public Guid Id { get; set; }
        /// <summary>
        /// Nullable so that a missing scope can be detected and reported instead of defaulting
        /// silently.
        /// </summary>
        [DataMember]
        public Scope? Scope { get; set; }
        [DataMember]
        public string Type { get; set; }
        [DataMember]
        public Guid? ParentId { get; set; }
        [DataMember]
        public string ParentType { get; set; }
        [DataMember]
        public List<HopRequest> Hops { get; set; }
        [DataMember]
        public List<string> Actions { get; set; }
        /// <summary>
        /// Declared as JToken, so any JSON value is accepted here; only null is rejected by the
        /// validator.
        /// </summary>
        [DataMember]
        public virtual JToken Fields { get; set; }
    }
}
