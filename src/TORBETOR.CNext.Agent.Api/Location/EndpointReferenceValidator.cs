/*
 * Validates an endpoint reference by collecting every error into one result rather than stopping
 * at the first. A null reference gives a single must-set error at once, and otherwise the shared
 * id check of LocationRequestValidator runs on each id.
 */
namespace TORBETOR.CNext.Agent.Api.Location
{
    using TORBETOR.Common.TransferService.Client;
    using Properties;
    using Utility.Validation;

    public class EndpointReferenceValidator : IValidator<EndpointReference>
    {
        /// <summary>
        /// Both the location id and the endpoint id must be set and in base 32.
        /// </summary>
        public ValidationResult Validate(EndpointReference endpointReference)
        {
            var validationResult = new ValidationResult();

            if (endpointReference == null)
            {
                validationResult.AddError(new ValidationError($"Endpoint: {Resources.MustSetField}"));
                return validationResult;
            }

            // Both checks run even when the first fails, so a reference with two bad ids reports
            // two errors.
            LocationRequestValidator.CheckId(validationResult, endpointReference.LocationId);
            LocationRequestValidator.CheckId(validationResult, endpointReference.Id);

            return validationResult;
        }
    }
}
