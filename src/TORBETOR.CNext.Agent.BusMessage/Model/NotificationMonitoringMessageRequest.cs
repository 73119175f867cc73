/*
 * One notification record for monitoring. It holds the notification's type, title and message, the
 * application, service and object that raised it, the users and groups it targets, the actions it
 * offers, a link and the owning account. It carries data only and has no equality or behavior of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility;

namespace TORBETOR.CNext.Agent.BusMessage.Model
{
    [DataContract]
    public class NotificationMonitoringMessageRequest
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public NotificationType Type { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public string SourceApplication { get; set; }
        [DataMember] public string SourceService { get; set; }
        [DataMember] public DateTimeOffset CreationTime { get; set; }
        [DataMember] public string SourceObjectType { get; set; }
        [DataMember] public string SourceObjectId { get; set; }
        [DataMember] public string SourceObjectName { get; set; }
        /// <summary>
        /// Users and groups are kept in separate lists, so a notification can address users, groups
        /// or both.
        /// </summary>
        [DataMember] public List<string> TargetedUsers { get; set; }
        [DataMember] public List<string> TargetedGroups { get; set; }
        [DataMember] public List<string> AvailableActions { get; set; }
        [DataMember] public string Link { get; set; }
        [DataMember] public string AccountId { get; set; }
        [DataMember] public string DetailedMessage { get; set; }
        [DataMember] public bool AllowHtml { get; set; }
    }
}
