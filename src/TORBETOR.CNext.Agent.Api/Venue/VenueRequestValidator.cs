/*
 * Checks a venue sent by the UI, adding each broken rule to one ValidationResult instead of
 * stopping at the first.
 */
namespace TORBETOR.CNext.Agent.Api.Venue
{
    using System.Text.RegularExpressions;
    using Properties;
    using Utility.Validation;

    public class VenueRequestValidator : IValidator<VenueRequest>
    {
        /// <summary>
        /// Two decimal numbers joined by a comma, e.g. "48.85, -2.35".
        /// </summary>
        private static readonly Regex CoordinatesRegex = new Regex(@"^\s*[-+]?\d+(\.\d+)?\s*,\s*[-+]?\d+(\.\d+)?\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Name and Location are required; Coordinates may be left out, and when given must match.
        /// </summary>
        public ValidationResult Validate(VenueRequest venueRequest)
        {
            var validationResult = new ValidationResult();

            // Whitespace-only text counts as missing, since IsNullOrWhiteSpace treats it as unset.
            if (string.IsNullOrWhiteSpace(venueRequest.Name))
            {
                validationResult.AddError(new ValidationError($"{nameof(venueRequest.Name)}: {Resources.MustSetField}"));
            }

            if (string.IsNullOrWhiteSpace(venueRequest.Location))
            {
                validationResult.AddError(new ValidationError($"{nameof(venueRequest.Location)}: {Resources.MustSetField}"));
            }

            // Only null or "" skips the regex, so a whitespace-only value such as "  " is tested
            // and fails, as does "48.,2" because a dot must be followed by digits, while
            // "48.85,-2.35" passes.
            if (!string.IsNullOrEmpty(venueRequest.Coordinates) && !CoordinatesRegex.IsMatch(venueRequest.Coordinates))
            {
                validationResult.AddError(new ValidationError(string.Format(Resources.CoordinatesDontMatchRegex, venueRequest.Coordinates)));
            }

            return validationResult;
        }
    }
}
