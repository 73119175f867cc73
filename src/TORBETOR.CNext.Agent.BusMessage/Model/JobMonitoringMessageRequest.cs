/*
 * One job monitoring record: its identity, scope and type, an optional parent link, the owning
 * account, its hops, free-form JSON fields, its actions and a sequence number.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility;
using Newtonsoft.Json.Linq;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class JobMonitoringMessageRequest
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Scope Scope { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public string ParentType { get; set; }
        [DataMember] public Guid? ParentId { get; set; }
        [DataMember] public string AccountId { get; set; }
        [DataMember] public List<Hop> Hops { get; set; }
        /// <summary>
        /// Fields holds raw JSON as a JObject, so this class does not fix the shape of that data.
        /// </summary>
        [DataMember] public virtual JObject Fields { get; set; }
        [DataMember] public List<string> Actions { get; set; }
        [DataMember] public long SequenceNumber { get; set; }
    }
}
