/*
 * Exercises MonitoringCommonActionClient against a one-shot HttpListener on a free loopback port.
 * Post starts the listener and records the path, the X-Request-ID header and the body of the
 * single request it receives into _request. The listener answers with the given status, content
 * type and body, and Post returns whatever PostActions threw. The tests check the posted route and
 * JSON, how error bodies become a MonitoringCommonActionException's Code and Description, how an
 * unreachable host and several failures are reported, and that a blank host fails before any
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TORBETOR.Monitoring.Common.Action.Client;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.ActionClient
{
    public class MonitoringCommonActionClientTests
    {
        /// <summary>
        /// Only the listener's background task writes this, so it stays null when no request
        /// arrives; xUnit builds a new instance for each test, so every test starts with null.
        /// </summary>
        private string _request;

        /// <summary>
        /// Binding port 0 lets the system pick an unused port, and stopping frees it for
        /// HttpListener; with nothing bound to it, such a port also serves as an unreachable host.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Posts a "cancel" action to a local listener that answers as given; returns what was thrown.</summary>
        private Exception Post(int status, string contentType, string body, string host = null)
        {
            var port = FreePort();
            using (var listener = new HttpListener())
            using (var client = new MonitoringCommonActionClient(new WebApiClient()))
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                // GetContext blocks until a request comes, so the answer runs on a thread-pool
                // task while PostActions runs here; a task that never gets a request is released
                // when the using block closes the listener.
                Task.Run(() =>
                {
                    var context = listener.GetContext();
                    // The recorded form is path, space, request id, space, body.
                    using (var reader = new StreamReader(context.Request.InputStream))
                        _request = $"{context.Request.Url.AbsolutePath} {context.Request.Headers["X-Request-ID"]} {reader.ReadToEnd()}";
                    context.Response.StatusCode = status;
                    context.Response.ContentType = contentType;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                // A null host means this listener; tests pass a blank host or a port with nothing
                // listening instead.
                client.Host = host ?? $"http://127.0.0.1:{port}";
                // Record.Exception gives null when PostActions completes. _request is assigned
                // before the response is closed, so it is already set by the time the call
                // returns.
                return Record.Exception(() => client.PostActions("cancel", new List<ActionRequest> { new ActionRequest { JobId = "42", Hostname = "h" } }, "corr"));
            }
        }

        [Fact]
        public void PostsTheActionsToTheJobActionRoute()
        {
            Assert.Null(Post(200, "application/json", "{}"));
            // The action name ends the route, the correlation argument arrives as X-Request-ID,
            // and the list is sent as a JSON array with its properties in declared order.
            Assert.Equal("/api/monitoring/v0/jobs/action/cancel corr [{\"JobId\":\"42\",\"Hostname\":\"h\"}]", _request);
        }

        [Fact]
        public void JsonErrorBodyGivesItsCode_AnEmptyBodyTheReason()
        {
            var exception = Assert.IsType<MonitoringCommonActionException>(Post(404, "application/json", "{\"Code\":\"id_not_found\",\"Description\":\"no job\"}"));
            Assert.Equal("id_not_found", exception.Code);
            Assert.Equal("no job", exception.Description);
            // A JSON content type with an empty body leaves no code to read, so Description falls
            // back to the status's reason phrase, here 500's Internal Server Error.
            Assert.Equal("Internal Server Error", Assert.IsType<MonitoringCommonActionException>(Post(500, "application/json", "")).Description);
        }

        [Fact]
        public void SeveralFailures_TakeTheFirstsCode_AndAllAsDetails_EvenAfterATransportFailure()
        {
            // The connection to a port with no listener fails, and the client reports it as a
            // MonitoringCommonActionException, which is reused below as the first inner exception.
            var unreachable = Assert.IsType<MonitoringCommonActionException>(Post(200, "", "", $"http://127.0.0.1:{FreePort()}"));

            // The aggregate takes the first inner exception's code and lists one detail for each
            // inner exception; the plain Exception becomes unhandled_exception.
            var exception = Assert.IsType<MonitoringCommonActionException>(Status.ManageAggregateException(new AggregateException(unreachable, new Exception("second"))));
            Assert.Equal("service_unavailable", exception.Code);
            Assert.Equal(new[] { "service_unavailable", "unhandled_exception" }, exception.StatusDetails.Select(d => d.Code));
        }

        [Fact]
        public void HtmlServiceUnavailableOrNoServerGivesServiceUnavailable()
        {
            // An HTML 503 page and a refused connection are both reported as service_unavailable.
            Assert.Equal("service_unavailable", Assert.IsType<MonitoringCommonActionException>(Post(503, "text/html", "<html/>")).Code);
            Assert.Equal("service_unavailable", Assert.IsType<MonitoringCommonActionException>(Post(200, "", "", $"http://127.0.0.1:{FreePort()}")).Code);
        }

        [Fact]
        public void MissingHostThrowsBeforeAnyCall()
        {
            // A whitespace-only host is rejected with this message, and the null _request shows
            // that no request reached the listener.
            Assert.Equal("Host must be defined", Post(200, "", "", " ").Message);
            Assert.Null(_request);
        }
    }
}
