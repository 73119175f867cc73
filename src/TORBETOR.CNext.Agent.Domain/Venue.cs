/*
 * Entity for a venue belonging to an account. HopHelper copies its name, location and coordinates
 * into hops, and it also carries a bandwidth and activity flags.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TORBETOR.CNext.Agent.Domain
{
    public class Venue
    {
        [Key]
        public int Id { get; set; }

        [Required]
        [MaxLength(15)]
        public string Name { get; set; }

        [MaxLength(1024)]
        public string Description { get; set; }

        /// <summary>
        /// The int default of 0 lies outside this range, so Bandwidth must be set before a venue
        /// passes validation.
        /// </summary>
        [Range(1, 10000)]
        public int Bandwidth { get; set; }

        [Required]
        [MaxLength(50)]
        public string Location { get; set; }

        [MaxLength(100)]
        public string Coordinates { get; set; }

        public bool Active { get; set; }

        [Required]
        public bool NetworkCongestionProtection { get; set; }
        public string AccountId { get; set; }

        [ForeignKey("AccountId")]
        public virtual Account Account { get; set; }

    }
}
