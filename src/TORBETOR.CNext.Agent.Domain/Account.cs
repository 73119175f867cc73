/*
 * Account entity keyed by a string Id of at most 200 characters. Two accounts count as equal when
 * their Id and DisplayName match.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TORBETOR.CNext.Agent.Domain
{
    public class Account
    {
        [Key]
        [StringLength(200)]
        public string Id { get; set; }
        
        [Required]
        [StringLength(1024)]
        public string DisplayName { get; set;}
        
        public DateTimeOffset EndDateValidity { get; set; }

        protected bool Equals(Account other)
        {
            return string.Equals(Id, other.Id) && string.Equals(DisplayName, other.DisplayName);
        }

        /// <summary>
        /// Null, same-reference and type checks run before the typed comparison, so it never
        /// receives null. EndDateValidity and IsProperlyLicensed play no part in equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is Account)) return false;
            return Equals((Account) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the same two fields as equality, with null counted as 0. For
                // example, an Id hash h and a null DisplayName give h * 397, and unchecked lets
                // that product wrap on overflow.
                return ((Id != null ? Id.GetHashCode() : 0) * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
            }
        }

        public bool IsProperlyLicensed { get; set; }
    }
}
