/*
 * Checks a HopRequest and gathers every broken rule into one ValidationResult, not stopping at the
 * first, so the caller gets all problems at once. Name rules and detail rules run independently,
 * and each detail key is checked on its own, adding its own errors.
 */
using System.Linq;
using TORBETOR.Utility.Validation;
using Microsoft.Practices.ObjectBuilder2;
using Properties = TORBETOR.CNext.Agent.Proxy.Properties;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    public class HopRequestValidator : IValidator<HopRequest>
    {
        public ValidationResult Validate(HopRequest hopRequest)
        {
            var validationResult = new ValidationResult();

            // "cnxta" is reserved; the check is case-sensitive, so "CNXTA" is not rejected here.
            if (hopRequest.Name == Domain.HopHelper.HopName)
            {
                // This check does not end validation; a reserved name also passes the blank and
                // '.' checks, so it yields just this one error.
                validationResult.AddError(new ValidationError("The name cnxta is reserved."));
            }

            // A name is required and must not contain '.'.
            if (string.IsNullOrWhiteSpace(hopRequest.Name))
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "hop name")));
            }
            else if(hopRequest.Name.Contains('.'))
            {
                validationResult.AddError(new ValidationError("A hop name must not contains '.'."));
            }

            // At least one detail is required.
            if (hopRequest.Details == null || !hopRequest.Details.Any())
            {
                validationResult.AddError(new ValidationError("A hop detail cannot be null or empty."));
            }
            else
            {
                // Keys must be non-blank, have no '.', and be at most 200 characters; values must
                // be 1 to 1024 characters and not blank.
                hopRequest.Details.Keys.ForEach(key =>
                {
                    // A blank key skips the remaining key and value checks for that entry, so it
                    // adds only one error.
                    if (string.IsNullOrWhiteSpace(key))
                    {
                        validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "hop details key")));
                    }
                    else
                    {
                        if (key.Contains("."))
                        {
                            validationResult.AddError(new ValidationError("A hop detail key must not contains '.'."));
                        }

                        // Errors add up per key: a 250-character key containing '.' gets both the
                        // '.' error and this length error.
                        if (key.Length > 200)
                        {
                            validationResult.AddError(new ValidationError(string.Format(Properties.Resources.HopDetailKeyMustBeBetween, key, 1, 200)));
                        }

                        // A value of exactly 1024 characters passes and 1025 fails; a null value
                        // is caught by the blank test before the length test runs.
                        if (string.IsNullOrWhiteSpace(hopRequest.Details[key]) || hopRequest.Details[key]?.Length > 1024)
                        {
                            validationResult.AddError(new ValidationError(string.Format(Properties.Resources.HopDetailValueMustBeBetween, hopRequest.Details[key], 1, 1024)));
                        }
                    }
                });
            }

            // Returned even when no error was added, so the caller decides from its contents.
            return validationResult;
        }
    }
}
