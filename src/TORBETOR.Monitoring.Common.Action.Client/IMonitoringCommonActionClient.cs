/*
 * Contract for posting a named action for a list of jobs to the monitoring service at Host.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public interface IMonitoringCommonActionClient:IDisposable
    {
        string Host { get; set; }

        HttpResponseMessage PostActions(string action, List<ActionRequest> actionRequests, string correlationId = null);
    }
}
