/*
 * Defines the HAL JSON shape returned for a monitoring job, with links pointing to "jobs".
 */
using System;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Web.Model.Hateoas;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    [DataContract]
    [HalJsonType(Type = "JobMonitoring")]
    [HalJsonLink(Name = "self", Link = "jobs")]
    public class JobMonitoringMessageResponse : HalJsonModel
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public Scope Scope { get; set; }
        /// <summary>
        /// The job type is serialized under the name "type" rather than the property name.
        /// </summary>
        [DataMember(Name = "type")]
        public string JobType { get; set; }
        [DataMember]
        public string ParentType { get; set; }
        [DataMember]
        public Guid? ParentId { get; set; }
        [DataMember]
        public AccountResponse Account { get; set; }
        [DataMember]
        public List<HopRequest> Hops { get; set; }
        /// <summary>
        /// Fields carries arbitrary JSON content that is passed through as a JObject.
        /// </summary>
        [DataMember]
        public virtual JObject Fields { get; set; }
        [DataMember]
        public List<string> Actions { get; set; }
    }
}
