/*
 * Exception built from a Status. It holds the code as its enum name, which is empty when
 * Status.Code is null. It also holds the description, used as the message too, and the same
 * details list object.
 */
using System;
using System.Collections.Generic;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public class MonitoringCommonActionException : ApplicationException
    {
        public MonitoringCommonActionException(Status error) : base(error.Description)
        {
            Code = error.Code.ToString();
            Description = error.Description;
            StatusDetails = error.StatusDetails;
        }

        public string Code { get; }
        public string Description { get; }
        public List<StatusDetail> StatusDetails { get; }
    }
}
