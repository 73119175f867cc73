/*
 * Validates a whole list of hops by combining a list-level uniqueness rule with the per-hop
 * validator.
 */
using System.Collections.Generic;
using System.Linq;
using TORBETOR.Utility.Validation;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    public class HopRequestsValidator : IValidator<List<HopRequest>>
    {
        private readonly IValidator<HopRequest> _hopRequestValidator;

        public HopRequestsValidator(IValidator<HopRequest> hopRequestValidator)
        {
            _hopRequestValidator = hopRequestValidator;
        }

        public ValidationResult Validate(List<HopRequest> hopRequests)
        {
            ValidationResult validationResult = new ValidationResult();

            // A null list counts as valid and yields no errors.
            if (hopRequests == null)
            {
                return validationResult;
            }

            // Any number of repeated names produces a single error. Hops with null names group
            // together, so two unnamed hops also count as duplicates.
            if (hopRequests.GroupBy(h => h.Name).Where(g => g.Count() > 1).Select(x => x.Key).Any())
            {
                validationResult.AddError(new ValidationError("Hop name must be unique."));
            }

            foreach (HopRequest hopRequest in hopRequests)
            {
                // Errors from every hop are collected together; validation never stops at the
                // first failure.
                validationResult.AddRange(_hopRequestValidator.Validate(hopRequest));
            }

            return validationResult;
        }
    }
}
