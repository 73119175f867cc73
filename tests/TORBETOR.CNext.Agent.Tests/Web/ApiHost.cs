/*
 * Hosts OWIN startups for tests on a free loopback port and gives each a client. TestStartup adds
 * a handler that turns a DataValidationException into an invalid_request error listing each
 * validation message, and it records the exception behind the last error. TestController gives the
 * startup a ping route and a route that fails on demand with a chosen error code or with a
 * validation failure.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using TORBETOR.Utility.Exceptions;
using TORBETOR.Utility.Validation;
using TORBETOR.Utility.Web;
using TORBETOR.Utility.Web.Model;
using Unity;

namespace TORBETOR.CNext.Agent.Tests.Web
{
    /// <summary>
    /// Starts a startup on a free local port; Client's base address is its URL ending with "/".
    /// </summary>
    public sealed class ApiHost<TStartup> : IDisposable
    {
        private readonly IDisposable _app;

        public ApiHost()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so that the
            // web app can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/t";
            listener.Stop();
            _app = WebApp.Start<TStartup>(url);
            // The trailing slash makes relative paths such as api/ping resolve under /t instead of
            // replacing it.
            Client.BaseAddress = new Uri(url + "/");
        }

        public HttpClient Client { get; } = new HttpClient();

        public void Dispose()
        {
            Client.Dispose();
            _app.Dispose();
        }
    }

    public class TestStartup : Startup
    {
        /// <summary>
        /// Static, so any test can read the exception behind the most recent error; each new error
        /// overwrites it.
        /// </summary>
        public static Exception LastError;

        public TestStartup()
        {
            // As the public APIs map a failed validation.
            AddExceptionHandler<DataValidationException>(e => new Error(ErrorCode.invalid_request, "Request Invalid",
                e.ValidationResult.ErrorMessages.Select(m => new StatusDetail(Level.Error, ErrorCode.invalid_parameter, m.Message)).ToList()));
        }

        /// <summary>
        /// Each startup instance gets its own new container.
        /// </summary>
        protected override IUnityContainer UnityContainer { get; } = new UnityContainer();

        protected override void OnError(Error error, Exception exception) => LastError = exception;
    }

    [RoutePrefix("api")]
    public class TestController : ApiController
    {
        [Route("ping")]
        [HttpGet, HttpPost]
        public string Ping() => "pong";

        [Route("fail/{code}")]
        public void GetFail(string code)
        {
            // The code "invalid" raises the validation failure, because EnsureIsValid throws
            // before the code is ever parsed.
            if (code == "invalid")
            {
                var result = new ValidationResult();
                result.AddError(new ValidationError("a"));
                result.AddError(new ValidationError("b"));
                result.EnsureIsValid();
            }

            // A code that is not an ErrorCode name (matched case-sensitively) throws
            // InvalidOperationException; otherwise a ControllerException carries that code.
            if (!ErrorCode.TryParse(code, false, out var statusCode)) throw new InvalidOperationException(code);
            throw new ControllerException(new Error(statusCode, code));
        }
    }
}
