/*
 * Base exception for the application, adding constructors that run string.Format on a format
 * string and arguments before passing the message on, plus the protected serialization constructor
 * that Serializable exception types need.
 */
using System;
using System.Runtime.Serialization;

namespace TORBETOR.Utility
{
    [Serializable]
    public class AppException : Exception
    {
        public AppException()
            : base()
        { }
        public AppException(string message) : base(message)
        { }
        /// <summary>
        /// string.Format throws FormatException here if the format refers to more arguments than
        /// are given.
        /// </summary>
        public AppException(string format, params object[] args) : base(string.Format(format, args))
        { }
        public AppException(string message, Exception innerException) : base(message, innerException)
        { }
        public AppException(string format, Exception innerException, params object[] args) : base(string.Format(format, args), innerException)
        { }
        protected AppException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
