/*
 * Key/value setting entity: the Key is the primary key and Value is capped at 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace TORBETOR.CNext.Agent.Domain
{
    public class ConfigParam
    {
        [Key]
        public string Key { get; set; }
        [StringLength(200)]
        public string Value { get; set; }
    }
}
