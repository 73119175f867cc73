/*
 * Entity for one path/value pair of a Message. It is keyed by the message's sequence number plus
 * Path, so each path appears once per message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TORBETOR.CNext.Agent.Domain
{
    public class Field
    {
        /// <summary>
        /// This is the first part of the composite key and the link to the owning message, hidden
        /// from both JSON and data contract serialization.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [ForeignKey("Message")]
        [IgnoreDataMember]
        [JsonIgnore]
        public long MessageSequenceNumber { get; set; }

        [JsonIgnore]
        [IgnoreDataMember]
        public virtual Message Message { get; set; }

        [Key]
        [Column(Order = 1)]
        [Required]
        [StringLength(1024, MinimumLength = 1)]
        public string Path { get; set; }

        [StringLength(1024, MinimumLength = 0)]
        public string Value { get; set; }

        /// <summary>
        /// Index is required for storage but, like the key link, is hidden from serialized output.
        /// </summary>
        [Required]
        [IgnoreDataMember]
        [JsonIgnore]
        public int Index { get; set; }
    }
}
