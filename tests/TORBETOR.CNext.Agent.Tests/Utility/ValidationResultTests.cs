/*
 * Checks how ValidationResult reports validity and text. Warnings keep it valid and any error
 * makes it invalid. EnsureIsValid returns the same result when it is valid and otherwise throws a
 * DataValidationException that carries the result.
 */
using TORBETOR.Utility.Exceptions;
using TORBETOR.Utility.Validation;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Utility
{
    public class ValidationResultTests
    {
        [Fact]
        public void WarningsAloneKeepItValid()
        {
            var result = new ValidationResult();
            Assert.Equal("Validation Result is valid", result.ToString());

            result.AddWarning(new ValidationError("w"));
            Assert.True(result.IsValid);
            // Returning the same instance lets EnsureIsValid be chained after the result is built.
            Assert.Same(result, result.EnsureIsValid());
            Assert.Equal("Validation Result is valid but has warning(s) (w)", result.ToString());
        }

        [Fact]
        public void ErrorsMakeItInvalid_AndEnsureIsValidThrowsWithTheResult()
        {
            var result = new ValidationResult();
            result.AddError(new ValidationError("a"));
            result.AddError(new ValidationError("b"));
            Assert.False(result.IsValid);
            Assert.Equal("Validation Result is not valid (Error(s) : a,b)", result.ToString());

            // The warning is added after the errors to show that the exception message lists both,
            // errors first and joined by a dash.
            result.AddWarning(new ValidationError("w"));
            var exception = Assert.Throws<DataValidationException>(() => result.EnsureIsValid());
            Assert.Same(result, exception.ValidationResult);
            Assert.Equal("Validation Result is not valid (Error(s) : a,b)-(Warning(s) : w)", exception.Message);
        }
    }
}
