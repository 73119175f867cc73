/*
 * Collects validation errors and warnings in two lazily created lists; a result is valid exactly
 * when it has no errors, and warnings never affect validity. Validators fill it with AddError,
 * AddWarning or AddRange, callers read IsValid or the joined messages, and EnsureIsValid turns an
 * invalid result into a DataValidationException whose message comes from ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TORBETOR.Utility.Exceptions;

namespace TORBETOR.Utility.Validation
{
    public class ValidationResult
    {

        /// <summary>
        /// Left null until first read through the matching property, which creates and caches an
        /// empty list, so even reading IsValid allocates.
        /// </summary>
        private List<ValidationError> _errorMessages;
        private List<ValidationError> _warningMessages;

        #region Class properties

        public bool IsValid => !ErrorMessages.Any();
        public bool HasWarning => WarningMessages.Any();

        public List<ValidationError> WarningMessages => _warningMessages ?? (_warningMessages = new List<ValidationError>());
        public List<ValidationError> ErrorMessages => _errorMessages ?? (_errorMessages = new List<ValidationError>());

        #endregion


        public void AddError(ValidationError error)
        {
            ErrorMessages.Add(error);
        }

        public void AddWarning(ValidationError warning)
        {
            WarningMessages.Add(warning);
        }

        /// <summary>
        /// Appends the other result's entries after this one's in their order, keeping duplicates;
        /// a null argument throws NullReferenceException.
        /// </summary>
        public void AddRange(ValidationResult result)
        {
            ErrorMessages.AddRange(result.ErrorMessages);
            WarningMessages.AddRange(result.WarningMessages);
        }


        #region class default methods
        
        /// <summary>
        /// Joins with a bare comma and no space: errors "A" and "B" give "A,B", and no errors give
        /// an empty string.
        /// </summary>
        public string GetErrorMessageToString()
        {
            return string.Join(",", ErrorMessages.Select(error => error.Message).ToArray());
        }

        public string GetWarningMessageToString()
        {
            return string.Join(",", WarningMessages.Select(error => error.Message).ToArray());
        }

        /// <summary>
        /// Order-sensitive: counts are checked first so indexing into the other list stays in
        /// range, then each pair is compared with ValidationError equality, so errors [A,B] and
        /// [B,A] are not equal.
        /// </summary>
        public bool Equals(ValidationResult other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ErrorMessages.Count != other.ErrorMessages.Count)
            {
                return false;
            }

            if (ErrorMessages.Where((t, i) => !Equals(t, other.ErrorMessages[i])).Any())
            {
                return false;
            }

            if (WarningMessages.Count != other.WarningMessages.Count)
            {
                return false;
            }

            if (WarningMessages.Where((t, i) => !Equals(t, other.WarningMessages[i])).Any())
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Exact type match, so an instance of a subclass never equals a ValidationResult.
            if (obj.GetType() != typeof(ValidationResult))
            {
                return false;
            }

            return Equals((ValidationResult) obj);
        }

        public override int GetHashCode()
        {
            // Built from counts only, so equal results always hash alike; 2 errors and 1 warning
            // give (2*397)^1 = 795.
            return ((ErrorMessages?.Count ?? 0) * 397) ^ (WarningMessages?.Count ?? 0);
        }

        /// <summary>
        /// Picks one of four texts by whether errors and warnings exist; error A with warning W
        /// gives "Validation Result is not valid (Error(s) : A)-(Warning(s) : W)".
        /// </summary>
        public override string ToString()
        {
            if (IsValid && !WarningMessages.Any())
            {
                return "Validation Result is valid";
            }

            if (IsValid && WarningMessages.Any())
            {
                return "Validation Result is valid but has warning(s) (" + GetWarningMessageToString() + ")";
            }

            if (WarningMessages.Any())
            {
                return "Validation Result is not valid (Error(s) : " + GetErrorMessageToString() + ")-(Warning(s) : " +
                       GetWarningMessageToString() + ")";
            }
            else
            {
                return "Validation Result is not valid (Error(s) : " + GetErrorMessageToString() + ")";
            }
        }

        #endregion

        /// <summary>
        /// Returns this unchanged when valid so calls can be chained.
        /// </summary>
        public ValidationResult EnsureIsValid()
        {
            if (!IsValid)
                throw new DataValidationException(this);

            return this;
        }
    }
}
