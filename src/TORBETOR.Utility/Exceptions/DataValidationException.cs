/*
 * Exception carrying a ValidationResult, whose ToString text becomes the exception message.
 */
using TORBETOR.Utility.Validation;

namespace TORBETOR.Utility.Exceptions
{
    public class DataValidationException : AppException
    {
        public ValidationResult ValidationResult { get; }

        /// <summary>
        /// A null result throws NullReferenceException before the base constructor runs.
        /// </summary>
        public DataValidationException(ValidationResult result) : base(result.ToString())
        {
            ValidationResult = result;
        }
    }

}
