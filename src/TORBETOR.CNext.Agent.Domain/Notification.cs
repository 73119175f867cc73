/*
 * Persisted notification owned by an account, with a severity type, title, message text, source
 * details and targeting. None of the three string lists is mapped directly. Each companion
 * AsString property stores its list as one comma-joined column and rebuilds the list when set.
 * CreationTime is supplied by the source, while InsertionDate records when the object was built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace TORBETOR.CNext.Agent.Domain
{
    public class Notification
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        public NotificationType Type { get; set; }

        [Required]
        public string Title { get; set; }

        [Required]
        public string Message { get; set; }

        [Required]
        public string SourceApplication { get; set; }

        public string SourceService { get; set; }

        [Required]
        public DateTimeOffset CreationTime { get; set; }

        public string SourceObjectType { get; set; }

        public string SourceObjectId { get; set; }

        public string SourceObjectName { get; set; }

        [NotMapped]
        public List<string> TargetedUsers { get; set; }

        /// <summary>
        /// Joining drops null and empty user names. A name that contains a comma comes back as
        /// separate entries after a round trip.
        /// </summary>
        public string TargetedUsersAsString
        {
            get => TargetedUsers.Join();
            set => TargetedUsers = value.DisJoin();
        }

        [NotMapped]
        public List<string> TargetedGroups { get; set; }
        /// <summary>
        /// Same comma-joined storage as the targeted users, so an empty list is stored as an empty
        /// string and read back as an empty list.
        /// </summary>
        public string TargetedGroupsAsString
        {
            get => TargetedGroups.Join();
            set => TargetedGroups = value.DisJoin();
        }

        [NotMapped]
        public List<string> AvailableActions { get; set; }

        /// <summary>
        /// Available actions follow the same rules: a null list is stored as null, and empty
        /// entries are lost on save.
        /// </summary>
        public string AvailableActionsAsString
        {
            get => AvailableActions.Join();
            set => AvailableActions = value.DisJoin();
        }

        public string DetailedMessage { get; set; }

        public bool AllowHtml { get; set; }

        [ForeignKey("AccountId")]
        public virtual Account Account { get; set; }

        public string AccountId { get; set; }

        /// <summary>
        /// Set to the local time at construction, independent of the required CreationTime.
        /// </summary>
        public DateTimeOffset InsertionDate { get; set; } = DateTimeOffset.Now;
    }
}
