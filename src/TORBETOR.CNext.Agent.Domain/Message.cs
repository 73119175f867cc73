/*
 * Persisted message keyed by its SequenceNumber, with a separate Guid Id, an optional parent
 * reference, an owning account and child hop and field rows. Actions is not mapped itself and is
 * stored through ActionsAsString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace TORBETOR.CNext.Agent.Domain
{
    public class Message
    {
        [Key]
        public long SequenceNumber { get; set; }
        [Required]
        public Guid Id { get; set; }
        [Required]
        public Scope Scope { get; set; }
        [Required]
        public string Type { get; set; }
        public string ParentType { get; set; }
        public Guid? ParentId { get; set; }

        [ForeignKey("AccountId")]
        public virtual Account Account { get; set; }
        public string AccountId { get; set; }
        public virtual List<Hop> Hops { get; set; }
        public virtual List<Field> Fields { get; set; }

        [NotMapped]
        public List<string> Actions { get; set; }
        /// <summary>
        /// Reading joins the non-empty actions with commas and writing splits them back, so a null
        /// list round-trips as null.
        /// </summary>
        public string ActionsAsString
        {
            get => Actions.Join();
            set => Actions = value.DisJoin();
        }

        /// <summary>
        /// Defaults to the local time at construction unless it is overwritten.
        /// </summary>
        public DateTimeOffset InsertionDate { get; set; } = DateTimeOffset.Now;
    }
}
