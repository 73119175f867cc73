/*
 * Checks locations sent to the API, adding each broken rule to one ValidationResult so the caller
 * gets every error at once. Validate serves a single request, while the import validator calls the
 * static ValidateLocation and CheckId directly to also check the ids of each imported location and
 * its endpoints. Only a null location or an empty endpoint list ends the checks early.
 */
namespace TORBETOR.CNext.Agent.Api.Location
{
    using System;
    using System.Text.RegularExpressions;
    using Dto.Common;
    using Properties;
    using Utility.Validation;

    public class LocationRequestValidator : IValidator<LocationRequest<EndpointRequest>>
    {
        private const int MaxStringLength = 256;

        /// <summary>
        /// Ids are base 32 (RFC 4648 letters, either case), the form the id generator gives.
        /// </summary>
        private static readonly Regex IdRegex = new Regex("^[a-z2-7]+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public ValidationResult Validate(LocationRequest<EndpointRequest> locationRequest)
        {
            return ValidateLocation(locationRequest);
        }

        /// <summary>
        /// A location needs a name and at least one endpoint; every endpoint needs a known
        /// protocol; names, subfolder, prefixes and descriptions are at most 256 characters. All
        /// errors are gathered.
        /// </summary>
        internal static ValidationResult ValidateLocation<T>(LocationRequest<T> locationRequest) where T : EndpointRequest
        {
            var validationResult = new ValidationResult();

            if (locationRequest == null)
            {
                validationResult.AddError(new ValidationError($"Location: {Resources.MustSetField}"));
                return validationResult;
            }

            if (string.IsNullOrWhiteSpace(locationRequest.Name))
            {
                validationResult.AddError(new ValidationError($"{nameof(locationRequest.Name)}: {Resources.MustSetField}"));
            }

            // CheckLength skips null, because null?.Length compared with 256 is false, so a
            // missing Name gives only the MustSetField error, while a blank name over 256
            // characters gives both errors.
            CheckLength(validationResult, locationRequest.Name);
            CheckLength(validationResult, locationRequest.Subfolder);

            // Returning here skips the endpoint loop, so a location with no endpoints reports only
            // this error and any name or subfolder errors.
            if (locationRequest.Endpoints == null || locationRequest.Endpoints.Count == 0)
            {
                validationResult.AddError(new ValidationError(Resources.MustContainItems));
                return validationResult;
            }

            foreach (var endpoint in locationRequest.Endpoints)
            {
                // Enum.IsDefined rejects the unset value 0 and any number outside 1 to 4, so an
                // endpoint that left out its protocol fails here.
                if (!Enum.IsDefined(typeof(Protocols), endpoint.Protocol))
                {
                    validationResult.AddError(new ValidationError(string.Format(Resources.InvalidField, nameof(endpoint.Protocol))));
                }

                CheckLength(validationResult, endpoint.Name);
                CheckLength(validationResult, endpoint.Prefix);
                CheckLength(validationResult, endpoint.Description);
            }

            return validationResult;
        }

        /// <summary>
        /// Adds an error unless the id is set and in base 32.
        /// </summary>
        internal static void CheckId(ValidationResult validationResult, string id)
        {
            // The regex needs at least one character, so an empty id fails just as a null one
            // does: "abc234" passes, while "abc18" fails on the 1 and the 8.
            if (id == null || !IdRegex.IsMatch(id))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.IdDoesntMatchRegex, id)));
            }
        }

        private static void CheckLength(ValidationResult validationResult, string value)
        {
            if (value?.Length > MaxStringLength)
            {
                validationResult.AddError(new ValidationError(Resources.StringLenghtIsTooBig));
            }
        }
    }
}
