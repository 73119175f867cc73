/*
 * Checks that exceptions thrown by api/fail requests come back as JSON errors. A coded exception
 * keeps its code with a matching status, a handled one gets its handler's error and details, and
 * any other becomes a 500 "unhandled_exception" whose message TestStartup.LastError records. All
 * tests share one fixture host and client.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Web
{
    public class StartupTests : IClassFixture<ApiHost<TestStartup>>
    {
        private readonly HttpClient _client;

        public StartupTests(ApiHost<TestStartup> host)
        {
            _client = host.Client;
        }

        /// <summary>
        /// Blocks on the response and body with Result, then parses every body as a JSON object, so
        /// a non-JSON reply fails at parsing.
        /// </summary>
        private (int, JObject) Get(string path)
        {
            var response = _client.GetAsync(path).Result;
            return ((int)response.StatusCode, JObject.Parse(response.Content.ReadAsStringAsync().Result));
        }

        [Theory]
        [InlineData("id_not_found", 404)]
        [InlineData("service_unavailable", 503)]
        public void ControllerExceptionIsAnsweredWithItsErrorAndTheStatusOfItsCode(string code, int status)
        {
            var (actual, error) = Get("api/fail/" + code);
            Assert.Equal(status, actual);
            Assert.Equal(code, (string)error["code"]);
        }

        [Fact]
        public void HandledExceptionIsAnsweredWithTheErrorOfItsHandler()
        {
            var (status, error) = Get("api/fail/invalid");
            Assert.Equal(400, status);
            Assert.Equal("invalid_request", (string)error["code"]);
            // Details are compared in order, each flattened to "code:description".
            Assert.Equal(new[] { "invalid_parameter:a", "invalid_parameter:b" },
                error["statusDetails"].Select(d => d["code"] + ":" + d["description"]));
        }

        [Fact]
        public void OtherExceptionIsAnUnhandledExceptionAndReachesOnError()
        {
            var (status, error) = Get("api/fail/boom");
            Assert.Equal(500, status);
            Assert.Equal("unhandled_exception", (string)error["code"]);
            Assert.Equal("boom", TestStartup.LastError.Message);
        }
    }
}
