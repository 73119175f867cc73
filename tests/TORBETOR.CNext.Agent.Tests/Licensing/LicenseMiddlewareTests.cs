/*
 * Checks the licence middleware in front of a small ping API. With an invalid licence, a normal
 * request gets 401 but still carries CORS headers for an allowed origin, and a preflight from an
 * unlisted origin passes with 200 and no CORS header. With a valid licence the ping route answers.
 * LicensedStartup adds the middleware with one shared License object, and each test sets its Valid
 * field first because the class fixture shares the host.
 */
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.Tests.Web;
using TORBETOR.Utility.Licensing;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Licensing
{
    public class LicensedStartup : TestStartup
    {
        /// <summary>
        /// Static, so tests can change validity on the one instance the middleware was given.
        /// </summary>
        public static readonly License License = new License();

        public LicensedStartup()
        {
            // Created without running any constructor, so only CorsAllowedOrigins needs setting;
            // it is set through reflection, and every other member keeps its default value.
            var parameters = (Parameters)FormatterServices.GetUninitializedObject(typeof(Parameters));
            // Two allowed origins, separated by a comma; c.test is left out so the preflight test
            // can use an unlisted origin.
            typeof(Parameters).GetProperty(nameof(parameters.CorsAllowedOrigins)).SetValue(parameters, "http://a.test,http://b.test");
            AddMiddleware<LicenseMiddleware>(License, parameters);
        }
    }

    public class License : ILicenseValidation
    {
        public bool Valid;

        public bool IsValid() => Valid;
    }

    /// <summary>
    /// Every test in this class shares one host and the static licence, so each test sets Valid
    /// before it sends anything.
    /// </summary>
    public class LicenseMiddlewareTests : IClassFixture<ApiHost<LicensedStartup>>
    {
        private readonly HttpClient _client;

        public LicenseMiddlewareTests(ApiHost<LicensedStartup> host)
        {
            _client = host.Client;
        }

        private HttpResponseMessage Send(string method, string origin)
        {
            // The relative path resolves against the host's base address, which ends in /t/.
            var request = new HttpRequestMessage(new HttpMethod(method), "api/ping");
            request.Headers.Add("Origin", origin);
            return _client.SendAsync(request).Result;
        }

        [Fact]
        public void InvalidLicenceAnswers401WithAnUnauthorizedErrorAndCorsForAListedOrigin()
        {
            LicensedStartup.License.Valid = false;
            var response = Send("POST", "http://b.test");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            Assert.Equal("unauthorized", (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["code"]);
            // The allowed origin is echoed back even though the request itself was refused.
            Assert.Equal("http://b.test", string.Join(",", response.Headers.GetValues("Access-Control-Allow-Origin")));
        }

        [Fact]
        public void InvalidLicenceLetsAPreflightThroughWithoutCorsForAnUnlistedOrigin()
        {
            LicensedStartup.License.Valid = false;
            // An OPTIONS request from an unlisted origin still gets 200, but no
            // Access-Control-Allow-Origin header.
            var response = Send("OPTIONS", "http://c.test");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.False(response.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void ValidLicenceRunsTheApi()
        {
            LicensedStartup.License.Valid = true;
            // Ping returns a string, which comes back serialized as a quoted JSON string.
            Assert.Equal("\"pong\"", Send("POST", "http://a.test").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void WithoutTheXSecureLibraryTheLicenceIsInvalid()
        {
            // The licence class is constructed directly, with no middleware involved, and is
            // expected to report itself invalid.
            Assert.False(new XSecureLicense(41, 10).Valid);
        }
    }
}
