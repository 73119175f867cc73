/*
 * Holds one validation message with value equality: two errors are equal when their runtime types
 * match exactly and their messages are equal.
 */
namespace TORBETOR.Utility.Validation
{
    public class ValidationError
    {
        public ValidationError(string message)
        {
            Message = message;
        }

        public string Message { get; }

        /// <summary>
        /// Compares ordinally and case-sensitively, and two null messages count as equal.
        /// </summary>
        protected bool Equals(ValidationError other)
        {
            return string.Equals(Message, other.Message);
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

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ValidationError)obj);
        }

        public override int GetHashCode()
        {
            // A null message hashes to 0, so errors that compare equal always hash alike.
            return (Message?.GetHashCode() ?? 0) * 397;
        }
    }
}
