/*
 * Exposes GET /status under API version 0 and returns whatever the injected builder produces.
 */
using System.Net.Http;
using System.Web.Http;
using TORBETOR.CNext.Agent.Api.Common.Status;
using Microsoft.Web.Http;

namespace TORBETOR.CNext.Agent.Proxy.Status
{
    [ApiVersion("0")]
    [RoutePrefix("status")]
    public class StatusController : ApiController
    {
        private readonly IStatusResponseBuilder _statusResponseBuilder;

        public StatusController(IStatusResponseBuilder statusResponseBuilder)
        {
            _statusResponseBuilder = statusResponseBuilder;
        }

        [Route("")]
        public StatusResponse Get()
        {
            return _statusResponseBuilder.Build();
        }
    }
}
