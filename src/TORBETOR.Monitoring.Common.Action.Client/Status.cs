/*
 * Describes a failure as a code, a description and a detail list, and reduces the
 * AggregateException from a blocked task to one exception. A lone inner exception is returned as
 * it is. Several are merged into a MonitoringCommonActionException that takes its code and
 * description from the first and lists every inner exception in its details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public class Status
    {
        [DataMember]
        public StatusCode? Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public List<StatusDetail> StatusDetails { get; set; }

        public static Exception ManageAggregateException(AggregateException aggregateException)
        {
            // A null or empty inner list leaves the AggregateException itself to be thrown by the
            // caller.
            if (aggregateException.InnerExceptions == null)
            {
                return aggregateException;
            }
            if (aggregateException.InnerExceptions.Count == 0)
            {
                return aggregateException;
            }
            var innerException = aggregateException.InnerExceptions.First();
            if (aggregateException.InnerExceptions.Count == 1)
            {
                return innerException;
            }
            // For a MonitoringCommonActionException this reuses its StatusDetails list, so the
            // additions below also appear on that exception; with no list there, a new one is used.
            var error = BuildStatusFromException(innerException);
            // The first exception is listed too: with three inner exceptions and no prior details,
            // the result has three entries.
            foreach (var e in aggregateException.InnerExceptions)
            {
                error.StatusDetails.Add(BuildStatusDetailsFromInnerException(e));
            }
            return new MonitoringCommonActionException(error);
        }

        private static Status BuildStatusFromException(Exception exception)
        {
            // Any other exception becomes unhandled_exception with its own message and a fresh
            // details list.
            if (!(exception is MonitoringCommonActionException actionException))
            {
                return new Status
                {
                    Code = StatusCode.unhandled_exception,
                    Description = exception.Message,
                    StatusDetails = new List<StatusDetail>()
                };
            }
            var code = StatusCode.unhandled_exception;
            if (!string.IsNullOrEmpty(actionException.Code))
            {
                // When the string is not a member name, Enum.TryParse sets code to its default,
                // unhandled_exception, so an unknown code falls back to it.
                Enum.TryParse(actionException.Code, out code);
            }
            return new Status
            {
                Code = code,
                Description = actionException.Description,
                StatusDetails = actionException.StatusDetails ?? new List<StatusDetail>()
            };
        }

        /// <summary>
        /// Each detail is marked Error; a MonitoringCommonActionException keeps its code string,
        /// and anything else becomes unhandled_exception with its message.
        /// </summary>
        private static StatusDetail BuildStatusDetailsFromInnerException(Exception exception)
        {
            if (exception is MonitoringCommonActionException actionException)
            {
                return new StatusDetail
                {
                    Code = actionException.Code,
                    Description = actionException.Description,
                    Level = Level.Error
                };
            }
            return new StatusDetail
            {
                Code = StatusCode.unhandled_exception.ToString(),
                Description = exception.Message,
                Level = Level.Error
            };
        }
    }
}
