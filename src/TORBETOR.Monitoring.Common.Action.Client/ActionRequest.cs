/*
 * One entry of the JSON body PostActions sends: a job id and host name.
 */
using System.Net.Http;

namespace TORBETOR.Monitoring.Common.Action.Client
{
    public class ActionRequest
    {
        public ActionRequest()
        {
        }

        public string JobId { get; set; }
        public string Hostname { get; set; }
    }
}
