/*
 * Checks a JobMonitoringMessageRequest field by field and gathers every problem into one
 * ValidationResult instead of stopping at the first. A null request is the only early exit and
 * yields a single invalid-JSON error. Within each field the checks are chained with else-if, so a
 * field yields at most one error, tested in the order presence, then length, then format. Metadata
 * is optional, but each of its entries is checked and can add its own errors.
 */
using System;
using System.Text.RegularExpressions;
using TORBETOR.CNext.Agent.Proxy.Properties;
using TORBETOR.Utility.Validation;
using TORBETOR.Utility.Web.Model;
using TORBETOR.Utility.Web.Model.Hateoas;
using Microsoft.Practices.ObjectBuilder2;

namespace TORBETOR.CNext.Agent.Proxy.Monitoring.v0
{
    public class JobMonitoringMessageRequestValidator : IValidator<JobMonitoringMessageRequest>
    {
        public ValidationResult Validate(JobMonitoringMessageRequest job)
        {
            var validationResult = new ValidationResult();
            // Progress is a fraction with both ends allowed: 0 and 1 pass, while 1.5 or -0.1 fail.
            var progressRange = new { Min = decimal.Zero, Max = decimal.One };
            // Requires one or more ASCII letters or digits with no digit first: "Render2" matches,
            // while "2Render", "my_job" and an empty string do not.
            var regexOnlyAlphaNumAndNotUnderscore = new Regex("^(?![0-9])[A-Za-z0-9]+$");

            if (job == null)
            {
                validationResult.AddError(new ValidationError(Resources.InvalidJson));
                return validationResult;
            }

            // Whitespace-only counts as unset, so "   " gets the must-set error and not the length
            // one, while a 201-character id gets the 1–200 message.
            if (string.IsNullOrWhiteSpace(job.JobId))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "jobId")));
            }
            else if (job.JobId.Length > 200)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "jobId", 1, 200)));
            }

            if (string.IsNullOrWhiteSpace(job.JobType))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "jobType")));
            }
            else if (job.JobType.Length > 64)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "jobType", 1, 64)));
            }
            else if (!regexOnlyAlphaNumAndNotUnderscore.IsMatch(job.JobType))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.InvalidString, "jobType", 64)));
            }

            if (!job.CreationTimestamp.HasValue)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetFieldToValidIsoDate, "creationTimestamp")));
            }

            if (!job.Progress.HasValue)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "progress")));
            }
            else if (job.Progress.Value < progressRange.Min || job.Progress.Value > progressRange.Max)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustBeBetween, "progress", progressRange.Min, progressRange.Max)));
            }

            if (!job.Status.HasValue)
            {
                // The message lists every JobStatus name joined by ", ", built from the enum at
                // run time so it stays in step with the enum's members.
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetFieldToPossibleValues, "status", string.Join(", ", Enum.GetNames(typeof(Domain.JobStatus))))));
            }

            // Correlation fields are optional: null or blank values are accepted, and only a set
            // value longer than the limit is rejected.
            if (!string.IsNullOrWhiteSpace(job.CorrelationKey) && job.CorrelationKey.Length > 200)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "correlationKey", 1, 200)));
            }

            if (!string.IsNullOrWhiteSpace(job.CorrelationLabel) && job.CorrelationLabel.Length > 1024)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "correlationLabel", 1, 1024)));
            }

            if (string.IsNullOrWhiteSpace(job.ClientApplication))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "clientApplication")));
            }
            else if (job.ClientApplication.Length > 1024)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "clientApplication", 1, 1024)));
            }
            else if (job.ClientApplication == Domain.HopHelper.HopName)
            {
                // The application names its hop, and "cnxta" is this agent's own hop, as in v1.
                validationResult.AddError(new ValidationError("The name cnxta is reserved."));
            }

            if (string.IsNullOrWhiteSpace(job.ClientApplicationVersion))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "clientApplicationVersion")));
            }
            else if (job.ClientApplicationVersion.Length > 1024)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "clientApplicationVersion", 1, 1024)));
            }

            if (string.IsNullOrWhiteSpace(job.ClientHostname))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "clientHostname")));
            }
            else if (job.ClientHostname.Length > 1024)
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.StringMustBeBetween, "clientHostname", 1, 1024)));
            }

            // The null-conditional skips a missing Metadata dictionary; otherwise each key is
            // visited once, and every bad key or value adds its own error, so two overlong values
            // give two identical messages.
            job.Metadata?.Keys.ForEach(key =>
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    validationResult.AddError(new ValidationError(string.Format(Resources.MustSetField, "metadata key")));
                }
                else if (key.Length > 200)
                {
                    validationResult.AddError(new ValidationError(string.Format(Resources.MetadataKeyMustBeBetween, 1, 200)));
                }

                if (key != null)
                {
                    // A null value is allowed because ?. makes the comparison false instead of
                    // throwing; values may also be empty, hence the 0–1024 range in the message.
                    if (job.Metadata[key]?.Length > 1024)
                    {
                        validationResult.AddError(new ValidationError(string.Format(Resources.MetadataValueMustBeBetween, 0, 1024)));
                    }
                }
            });

            return validationResult;
        }
    }
}
