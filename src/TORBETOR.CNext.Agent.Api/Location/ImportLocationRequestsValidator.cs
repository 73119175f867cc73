namespace TORBETOR.CNext.Agent.Api.Location
{
    using System.Collections.Generic;
    using Dto.Common;
    using Properties;
    using Utility.Validation;

    public class ImportLocationRequestsValidator : IValidator<IEnumerable<ImportLocationRequest>>
    {
        /// <summary>
        /// Each imported location follows the rules of a new location, and it and each of its
        /// endpoints carry a base-32 id, since import keeps the ids. An empty set passes.
        /// </summary>
        public ValidationResult Validate(IEnumerable<ImportLocationRequest> importLocationRequests)
        {
            var validationResult = new ValidationResult();

            if (importLocationRequests == null)
            {
                validationResult.AddError(new ValidationError($"Locations: {Resources.MustSetField}"));
                return validationResult;
            }

            foreach (var location in importLocationRequests)
            {
                validationResult.AddRange(LocationRequestValidator.ValidateLocation(location));
                if (location == null)
                {
                    continue;
                }

                LocationRequestValidator.CheckId(validationResult, location.Id);
                location.Endpoints?.ForEach(endpoint => LocationRequestValidator.CheckId(validationResult, endpoint.Id));
            }

            return validationResult;
        }
    }
}
