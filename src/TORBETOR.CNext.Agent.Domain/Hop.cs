/*
 * Entity for one property of a named hop on a Message. The key of sequence number, Name and
 * Property allows each property once per hop name per message.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace TORBETOR.CNext.Agent.Domain
{
    public class Hop
    {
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
        [StringLength(200, MinimumLength = 1)]
        public string Name { get; set; }

        [Key]
        [Column(Order = 2)]
        [Required]
        [StringLength(200, MinimumLength = 1)]
        public string Property { get; set; }

        /// <summary>
        /// Value has no length limit. Index groups the rows of one hop, as HopHelper assigns it,
        /// and is not part of the key.
        /// </summary>
        public string Value { get; set; }
        public int Index { get; set; }
    }
}
