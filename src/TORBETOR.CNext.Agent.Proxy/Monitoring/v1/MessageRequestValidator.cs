/*
 * Checks an incoming MessageRequest and collects every problem into one ValidationResult, instead
 * of stopping at the first failure. The only exception is a null request, which returns a single
 * invalid-JSON error. Type and ParentType share one format rule: at most 16 characters, made only
 * of lowercase ASCII letters and digits. Hop validation is delegated to the injected list
 * validator.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Validation;
using Properties = TORBETOR.CNext.Agent.Proxy.Properties;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v1
{
    public class MessageRequestValidator : IValidator<MessageRequest>
    {
        private readonly IValidator<List<HopRequest>> _hopRequestsValidator;

        private const int MaxTypeValueLength = 16;
        private static readonly Regex TypeRegex = new Regex("^[a-z0-9]+$", RegexOptions.Compiled);

        public MessageRequestValidator(IValidator<List<HopRequest>> hopRequestsValidator)
        {
            _hopRequestsValidator = hopRequestsValidator;
        }

        public ValidationResult Validate(MessageRequest job)
        {
            var validationResult = new ValidationResult();

            if (job == null)
            {
                validationResult.AddError(new ValidationError(Properties.Resources.InvalidJson));
                // Returning early avoids dereferencing a null job in the checks below.
                return validationResult;
            }

            if (job.Id == Guid.Empty)
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "Id")));
            }

            validationResult.AddRange(ValidateType(nameof(job.Type), job.Type, true));
            // ParentType is required only when ParentId is set, but when a value is given its
            // format is checked either way.
            validationResult.AddRange(ValidateType(nameof(job.ParentType), job.ParentType, job.ParentId != null));

            if(job.Scope == null)
            {
                // The error message lists every Scope enum name so the caller can see the allowed
                // values.
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetFieldToPossibleValues, "Scope", string.Join(", ", Enum.GetNames(typeof(Scope))))));
            }

            if (job.Fields == null)
            {
                validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, "Fields")));
            }

            validationResult.AddRange(_hopRequestsValidator.Validate(job.Hops));

            return validationResult;
        }

        /// <summary>
        /// A blank or whitespace-only value counts as unset and is an error only when the field is
        /// required. For a non-blank value, the length and pattern checks are independent. For
        /// example, "JobTypeThatIsTooLong" has 20 characters and uppercase letters, so it gets both
        /// errors.
        /// </summary>
        private static ValidationResult ValidateType(string property, string value, bool required)
        {
            var validationResult = new ValidationResult();

            if (string.IsNullOrWhiteSpace(value))
            {
                if (required)
                {
                    validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustSetField, property)));
                }
            }
            else
            {
                if (value.Length > MaxTypeValueLength)
                {
                    validationResult.AddError(new ValidationError(string.Format(Properties.Resources.StringMustBeBetween, property, 1, MaxTypeValueLength)));
                }

                if (!TypeRegex.IsMatch(value))
                {
                    validationResult.AddError(new ValidationError(string.Format(Properties.Resources.MustMatchRegex, property, TypeRegex)));
                }
            }

            return validationResult;
        }
    }
}
