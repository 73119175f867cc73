/*
 * Validates a domain object into a ValidationResult; contravariant, so base-type validators serve
 * derived types.
 */
using System.Collections.Concurrent;

namespace TORBETOR.Utility.Validation
{
    public interface IValidator<in TDomain>
        where TDomain : class
    {
        ValidationResult Validate(TDomain domain);
    }
}
