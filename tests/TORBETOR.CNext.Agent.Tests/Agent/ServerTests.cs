/*
 * Starts the agent's Server on its real URLs. Over HTTP, the test checks that the UI page is
 * served with caching turned off, and that a proxy API call with no credentials is answered 401
 * with the code unauthorized. It also checks that the media-location context gets set, and that
 * port 80 can be bound again after Dispose.
 */
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using TORBETOR.CNext.Agent.Api;
using TORBETOR.CNext.Agent.RestApi;
using Xunit;

namespace TORBETOR.CNext.Agent.Tests.Agent
{
    public class ServerTests : AgentTestsBase
    {
        /// <summary>The only test on the agent's own URLs (port 80); the cloud is unreachable.</summary>
        [Fact]
        public void Start_ServesTheUiAndTheApisBehindTheLicence_RunsTheContextLoop_DisposeFreesPort80()
        {
            AutoMapper.Mapper.Reset();
            var server = Resolve<Server>();
            server.Start();
            try
            {
                using (var client = new HttpClient())
                {
                    var page = client.GetAsync("http://localhost/c-next/").Result;
                    Assert.Contains("<html", page.Content.ReadAsStringAsync().Result);
                    var cache = page.Headers.CacheControl;
                    Assert.True(cache.NoCache && cache.NoStore && cache.MustRevalidate);
                    Assert.Equal(("no-cache", "-1"), (string.Join(",", page.Headers.Pragma), string.Join(",", page.Content.Headers.GetValues("Expires"))));

                    var api = client.PostAsync("http://localhost/api/c-next/proxy/jobs", new StringContent("{}")).Result;
                    Assert.Equal(HttpStatusCode.Unauthorized, api.StatusCode);
                    Assert.Equal("unauthorized", (string)JObject.Parse(api.Content.ReadAsStringAsync().Result)["code"]);
                }

                var context = Resolve<IMediaLocationServiceContextManager>();
                // The context is set in the background, so the test polls every 100 ms for at most
                // 50 tries, about five seconds.
                for (var wait = 0; !context.IsSet && wait < 50; wait++) Thread.Sleep(100);
                Assert.True(context.IsSet);
            }
            finally
            {
                // The finally block disposes the server even when an assert fails, so a failing
                // run does not leave port 80 held.
                server.Dispose();
            }

            // TcpListener.Start throws if the port is still in use, so this succeeds only if
            // Dispose released port 80.
            var port80 = new TcpListener(IPAddress.Any, 80);
            port80.Start();
            port80.Stop();
        }
    }
}
